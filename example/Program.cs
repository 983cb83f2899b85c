/*
 * Runs the host form around the example's main screen until it closes.
 */
using System;
using System.Windows.Forms;

namespace TpuExample
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm(new MainScreen()));
		}
	}
}
