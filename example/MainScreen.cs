using System.Drawing;
using System.Threading;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace TpuExample
{
	/// <summary>
	/// The example's screen: its title, menu and texts come from Resources/TpuExample.xml; the menu
	/// opens a popup and a child window, logs the service user in and out and switches language.
	/// </summary>
	public class MainScreen : TpuWindowBase
	{
		private readonly TpuLabel m_Info = new TpuLabel();
		private readonly TpuButton m_Popup = new TpuButton();
		private readonly TpuCheckbox m_Option = new TpuCheckbox();
		private readonly TpuListBox m_Colors = new TpuListBox();

		public MainScreen()
		{
			m_Info.Name = "lblInfo";
			m_Info.Bounds = new Rectangle(10, 10, 600, 40);
			m_Info.SetTpuCanFocus(false);
			m_Popup.Name = "btnPopup";
			m_Popup.Bounds = new Rectangle(10, 60, 200, 32);
			m_Popup.TabIndex = 1;
			m_Popup.OnEnter += (button, key) => TpuShowPopup(new ExamplePopup());
			m_Option.Name = "chkOption";
			m_Option.Bounds = new Rectangle(10, 100, 200, 32);
			m_Option.TabIndex = 2;
			m_Colors.Name = "lstColors";
			m_Colors.Bounds = new Rectangle(10, 140, 200, 32);
			m_Colors.TabIndex = 3;
			Controls.AddRange(new System.Windows.Forms.Control[] { m_Info, m_Popup, m_Option, m_Colors });
		}

		/// <summary>
		/// Runs on the worker thread: the list's entries, as if read from the robot.
		/// </summary>
		protected override object TpuInitializeData()
		{
			Thread.Sleep(300);
			return new[] { "Red", "Green", "Blue" };
		}

		protected override void TpuInitializeDataFinished(object data)
		{
			m_Colors.Items.Clear();
			m_Colors.AddFrom((string[])data);
			m_Colors.TpuInvalidate();
		}

		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
			ExampleUas uas = ((MainForm)TpuApplication).Uas;
			switch (sender.ID)
			{
				case "Popup":
					TpuShowPopup(new ExamplePopup());
					break;
				case "Child":
					TpuShowWindow(new ChildScreen());
					break;
				case "Login":
					uas.Service = !uas.Service;
					TpuShowMessage(GetString(uas.Service ? "LoggedIn" : "LoggedOut"));
					break;
				case "Language":
					TpuApplication.Language = new Language(TpuApplication.Language.Name == "de" ? "en" : "de");
					break;
				case "Service":
					TpuShowMessage(GetString("ServiceStarted"));
					break;
			}
		}
	}
}
