/*
 * Test doubles for the TPU control library. TestScreen is a window that records by name each
 * lifecycle hook the framework calls on it, the threads its data hooks ran on and the shortcut
 * commands it gets, and it makes protected base members public. Tests can block data
 * initialization with InitializeGate and run code during deinitialization through Deinitialize.
 * Static helpers press keys through the example host, tap controls, render controls to bitmaps to
 * inspect pixels and pump UI messages until a condition holds. KeyControl and TestPopup record
 * keys, deactivations and finished popups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
		/// <summary>
		/// Both stay -1 until their hook runs; tests compare them with ManagedThreadId values to
		/// see which thread ran each hook.
		/// </summary>
		public int InitializeThread = -1;
		public int FinishedThread = -1;
		public object FinishedData;
		public Action Deinitialize;
		/// <summary>
		/// When set, TpuInitializeData blocks on it, so a test can act while initialization is
		/// still open.
		/// </summary>
		public ManualResetEvent InitializeGate;
		public readonly List<string> Commands = new List<string>();
		/// <summary>
		/// Holds hook names in call order. It is locked on every add and count, so hooks on any
		/// thread and a test reading counts do not race.
		/// </summary>
		private readonly List<string> m_Hooks = new List<string>();

		public TestScreen(params Control[] controls)
		{
			Label.Name = "lblTest";
			Controls.Add(Label);
			Controls.AddRange(controls);
		}

		/// <summary>
		/// How often the named hook ran.
		/// </summary>
		public int Hook(string name)
		{
			lock (m_Hooks) return m_Hooks.Count(hook => hook == name);
		}

		private void Record(string name)
		{
			lock (m_Hooks) m_Hooks.Add(name);
		}

		protected override void TpuActivate()
		{
			base.TpuActivate();
			Record("Activate");
		}

		protected override void TpuDeactivate()
		{
			base.TpuDeactivate();
			Record("Deactivate");
		}

		protected override void TpuDone()
		{
			Record("Done");
		}

		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			base.TpuPopupFinished(tpuPopup);
			Record("PopupFinished");
		}

		protected override object TpuInitializeData()
		{
			InitializeThread = Thread.CurrentThread.ManagedThreadId;
			// The thread id is stored before the wait, so it is set even while the gate is closed.
			// The hook is recorded only after the gate opens.
			if (InitializeGate != null) InitializeGate.WaitOne();
			Record("InitializeData");
			return "data";
		}

		protected override void TpuInitializeDataFinished(object data)
		{
			FinishedThread = Thread.CurrentThread.ManagedThreadId;
			FinishedData = data;
			Record("InitializeDataFinished");
		}

		protected override void TpuDeinitializeData()
		{
			Record("DeinitializeData");
			if (Deinitialize != null) Deinitialize();
		}

		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
			Commands.Add(sender.ID);
		}

		public void Queue(Action<object> job, object user)
		{
			// Wraps the Action in a lambda of the delegate type QueueJob takes.
			QueueJob(value => job(value), user);
		}

		public void Queue2(Action<object, object> job, object user1, object user2)
		{
			QueueJob2((value1, value2) => job(value1, value2), user1, user2);
		}

		public DRAVEVIO.Robotics.Paint.Resources.Resources Texts { get { return Resources; } }

		public void Background(Image image)
		{
			SetBackground(image);
		}

		public void Message(string message)
		{
			TpuShowMessage(message);
		}

		public void Progress(int progress)
		{
			TpuSetProgress(progress);
		}

		/// <summary>
		/// A TPU key pressed and released, as the host hands it on.
		/// </summary>
		public static void Press(TpuExample.MainForm host, enumKeys key, int times = 1)
		{
			for (int i = 0; i < times; i++)
			{
				// Each repetition sends down, char and up in that order, so times = 2 gives six
				// calls.
				host.TpuKeyDown(new TpuKeyEventArgs(key));
				host.TpuKeyChar(new TpuKeyEventArgs(key));
				host.TpuKeyUp(new TpuKeyEventArgs(key));
			}
		}

		/// <summary>
		/// A tap on a control of this screen, at the point or else in its middle, as the touch
		/// panel gives it.
		/// </summary>
		public void Tap(Control control, Point? point = null)
		{
			// The point is in the control's client coordinates; a 200 by 32 control with no point
			// gets (100, 16). The system cursor is moved before the click is raised.
			Cursor.Position = control.PointToScreen(point ?? new Point(control.Width / 2, control.Height / 2));
			InvokeOnClick(control, EventArgs.Empty);
		}

		public static Bitmap Draw(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
			return bitmap;
		}

		public static bool HasColour(Control control, Color colour)
		{
			using (Bitmap bitmap = Draw(control))
			{
				// Compares ToArgb values, so alpha must match too. The first hit returns true, and
				// the using block still disposes the bitmap.
				for (int x = 0; x < bitmap.Width; x++)
					for (int y = 0; y < bitmap.Height; y++)
						if (bitmap.GetPixel(x, y).ToArgb() == colour.ToArgb()) return true;
			}
			return false;
		}

		public static bool Same(Bitmap a, Bitmap b)
		{
			// Iterates over a's size only, so b must be at least as large; pixels of b beyond that
			// size are never compared.
			for (int x = 0; x < a.Width; x++)
				for (int y = 0; y < a.Height; y++)
					if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
			return true;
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
			// Checks once more after the loop, so a condition met during the last pump still gives
			// true. Otherwise it gives false after about five seconds.
			return condition();
		}
	}

	/// <summary>
	/// A control that records the keys it gets.
	/// </summary>
	public class KeyControl : TpuControlBase
	{
		public readonly List<string> Keys = new List<string>();

		public KeyControl(int tabIndex, bool lockable)
		{
			TabIndex = tabIndex;
			m_bTpuFocusLockable = lockable;
		}

		public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			// The key is recorded before the base sees it, so it is listed whether or not the base
			// handles it.
			Keys.Add("Down " + tpuKey.KeyData);
			return base.OnTpuKeyDown(tpuKey);
		}

		public override bool OnTpuKeyUp(TpuKeyEventArgs tpuKey)
		{
			Keys.Add("Up " + tpuKey.KeyData);
			return base.OnTpuKeyUp(tpuKey);
		}
	}

	/// <summary>
	/// A popup that records its deactivations and the popups it opened that finished.
	/// </summary>
	public class TestPopup : TpuPopupBase
	{
		public readonly KeyControl Control = new KeyControl(0, false);
		public int Deactivations;
		public readonly List<TpuPopupBase> Finished = new List<TpuPopupBase>();

		public TestPopup()
		{
			Size = new Size(200, 100);
			Controls.Add(Control);
		}

		protected override void TpuDeactivate()
		{
			Deactivations++;
		}

		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			Finished.Add(tpuPopup);
			base.TpuPopupFinished(tpuPopup);
		}
	}
}
