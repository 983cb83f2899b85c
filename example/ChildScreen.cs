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
		private readonly TpuTextBox m_Text = new TpuTextBox();

		public ChildScreen()
		{
			Dock = DockStyle.Fill;
			TpuLabel label = new TpuLabel();
			label.Name = "lblChild";
			label.Bounds = new Rectangle(10, 10, 600, 40);
			m_Text.Name = "txtChild";
			m_Text.Bounds = new Rectangle(10, 60, 300, 50);
			m_Text.TabIndex = 1;
			Controls.AddRange(new Control[] { label, m_Text });
		}

		/// <summary>
		/// The text box takes no TPU focus, so the keys the screen does not use go to it: Up and
		/// Down scroll a line, Left and Right a page.
		/// </summary>
		protected override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			return base.OnTpuKeyChar(tpuKey) || m_Text.OnTpuKeyChar(tpuKey);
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
