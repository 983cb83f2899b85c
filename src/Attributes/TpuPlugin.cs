/*
 * Declares an empty attribute that carries no data and adds no behavior.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU.Attributes
{
	public class TpuPlugin:Attribute
	{
		public TpuPlugin()
		{
		}
	}
}
