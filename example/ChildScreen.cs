using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace TpuExample
{
	/// <summary>
	/// A child window shown over the main screen; Back or its Close key returns.
	/// </summary>
	public class ChildScreen : TpuWindowBase
	{
		public ChildScreen()
		{
			Dock = DockStyle.Fill;
			TpuLabel label = new TpuLabel();
			label.Name = "lblChild";
			label.Bounds = new Rectangle(10, 10, 600, 40);
			TpuTextBox text = new TpuTextBox();
			text.Name = "txtChild";
			text.Bounds = new Rectangle(10, 60, 300, 100);
			text.TabIndex = 1;
			Controls.AddRange(new Control[] { label, text });
		}

		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
			if (sender.ID == "Close")
			{
				TpuFinishWindow();
			}
		}
	}
}
