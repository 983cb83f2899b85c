using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace TpuExample
{
	/// <summary>
	/// A popup with a text and an OK button; Back or OK closes it.
	/// </summary>
	public class ExamplePopup : TpuPopupBase
	{
		public ExamplePopup()
		{
			Size = new Size(320, 120);
			BackColor = Color.White;
			TpuLabel label = new TpuLabel();
			label.Name = "lblPopup";
			label.Bounds = new Rectangle(10, 10, 300, 40);
			label.SetTpuCanFocus(false);
			TpuButton ok = new TpuButton();
			ok.Name = "btnOk";
			ok.Bounds = new Rectangle(110, 70, 100, 32);
			ok.TabIndex = 1;
			ok.OnEnter += (button, key) => TpuFinishPopup();
			Controls.AddRange(new Control[] { label, ok });
		}
	}
}
