using System.Diagnostics;

namespace DRAVEVIO.Robotics.Paint.Logging
{
	/// <summary>
	/// Writes log lines to the trace listeners. It is called from catch blocks and paint code, so
	/// it never throws.
	/// </summary>
	public static class Log
	{
		public enum Severity
		{
			DEBUG, DEBUG_DESCRIPTIVE, DEBUG_FALSE, DEBUG_WARNING, Informational, WARNING, Error
		}

		public static void Exception(System.Exception ex)
		{
			Msg(Severity.Error, ex == null ? "null exception" : ex.ToString());
		}

		public static void Msg(Severity severity, string text)
		{
			try
			{
				Trace.WriteLine(severity + ": " + text);
			}
			catch
			{
			}
		}
	}
}
