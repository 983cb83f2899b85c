using System;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Threading
{
	/// <summary>
	/// A background thread that runs the queued jobs one after another, in the order they were
	/// added.
	/// </summary>
	public class WorkerThread
	{
		/// <summary>
		/// One unit of work; Main runs on the worker thread.
		/// </summary>
		public abstract class JobBase
		{
			public abstract void Main();
		}

		private readonly Queue<JobBase> m_Jobs = new Queue<JobBase>();

		public WorkerThread()
		{
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Name = "WorkerThread";
			thread.Start();
		}

		public void AddJob(JobBase job)
		{
			lock (m_Jobs)
			{
				m_Jobs.Enqueue(job);
				Monitor.Pulse(m_Jobs);
			}
		}

		private void Run()
		{
			while (true)
			{
				JobBase job;
				lock (m_Jobs)
				{
					while (m_Jobs.Count == 0)
					{
						Monitor.Wait(m_Jobs);
					}
					job = m_Jobs.Dequeue();
				}
				try
				{
					job.Main();
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
			}
		}
	}
}
