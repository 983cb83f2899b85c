/*
 * Declares an empty attribute class with no properties, fields or behavior.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU.Attributes
{
	public class TpuScreen:Attribute
	{
		public TpuScreen()
		{
		}
	}
}
