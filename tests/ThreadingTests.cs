/*
 * Checks the screen's worker thread: jobs given to Queue must run in the order queued and never on
 * the test's thread, and a deinitialization that hangs must be aborted once its time limit has
 * passed.
 */
using System.Collections.Generic;
using System.Threading;
using TpuExample;
using Xunit;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	public class ThreadingTests
	{
		[Fact]
		public void QueuedJobsRunInOrderOffTheUiThread()
		{
			TestScreen screen = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				List<int> order = new List<int>();
				List<int> threads = new List<int>();
				for (int i = 0; i < 5; i++)
				{
					screen.Queue(value =>
					{
						// The lock guards both lists against the worker while the test thread
						// reads the count.
						lock (order)
						{
							order.Add((int)value);
							threads.Add(Thread.CurrentThread.ManagedThreadId);
						}
					}, i);
				}
				Assert.True(TestScreen.PumpUntil(() => { lock (order) return order.Count == 5; }));
				Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
				Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);
			}
		}

		[Fact]
		public void DeinitializeDataIsAbortedAfterTheTimeLimit()
		{
			TestScreen screen = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				ManualResetEvent started = new ManualResetEvent(false);
				ManualResetEvent aborted = new ManualResetEvent(false);
				screen.Deinitialize = () =>
				{
					try
					{
						started.Set();
						Thread.Sleep(Timeout.Infinite);
					}
					catch (ThreadAbortException)
					{
						aborted.Set();
					}
				};
				screen.Deactivate();
				// The job must start within a second, must not be aborted during the next three
				// seconds, and must be aborted within four seconds after that, so the limit falls
				// between three and seven seconds after it starts.
				Assert.True(started.WaitOne(1000));
				Assert.False(aborted.WaitOne(3000));
				Assert.True(aborted.WaitOne(4000));
			}
		}
	}
}
