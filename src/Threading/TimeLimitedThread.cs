using System;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Threading
{
	/// <summary>
	/// Runs Main on a thread of its own and aborts it when it has not ended within the time limit.
	/// </summary>
	public abstract class TimeLimitedThread
	{
		/// <summary>
		/// Milliseconds Main may run.
		/// </summary>
		private const int TimeLimit = 5000;

		protected abstract void Main();

		/// <summary>
		/// Starts Main and returns at once.
		/// </summary>
		protected void Start()
		{
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Name = GetType().Name;
			thread.Start();
			ThreadPool.QueueUserWorkItem(delegate
			{
				if (!thread.Join(TimeLimit))
				{
					Log.Msg(Log.Severity.WARNING, GetType().ToString() + "::Main() exceeded " + TimeLimit + " ms, aborted");
					thread.Abort();
				}
			});
		}

		private void Run()
		{
			try
			{
				Main();
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}
	}
}
