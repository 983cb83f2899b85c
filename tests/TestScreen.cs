using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// A screen that records what the framework calls on it; its texts come from
	/// Resources/DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.xml.
	/// </summary>
	public class TestScreen : TpuWindowBase
	{
		public readonly TpuLabel Label = new TpuLabel();
		public int InitializeThread = -1;
		public int FinishedThread = -1;
		public object FinishedData;
		public Action Deinitialize;
		public readonly List<string> Commands = new List<string>();

		public TestScreen()
		{
			Label.Name = "lblTest";
			Controls.Add(Label);
		}

		protected override object TpuInitializeData()
		{
			InitializeThread = Thread.CurrentThread.ManagedThreadId;
			return "data";
		}

		protected override void TpuInitializeDataFinished(object data)
		{
			FinishedThread = Thread.CurrentThread.ManagedThreadId;
			FinishedData = data;
		}

		protected override void TpuDeinitializeData()
		{
			if (Deinitialize != null) Deinitialize();
		}

		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
			Commands.Add(sender.ID);
		}

		public void Queue(Action<object> job, object user)
		{
			QueueJob(value => job(value), user);
		}

		/// <summary>
		/// Runs the UI thread's messages until the condition holds or five seconds pass.
		/// </summary>
		public static bool PumpUntil(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return condition();
		}
	}
}
