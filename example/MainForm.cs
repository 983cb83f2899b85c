/*
 * Hosts one TPU screen between a status label at the top and a 40-pixel shortcut bar at the
 * bottom, and serves as the library's application object. ProcessCmdKey and OnKeyUp turn keyboard
 * keys into TPU keys: F1 to F5 go only to the bar, and the other mapped keys go to the screen as a
 * key down followed by a key char. Bar commands go to whichever window is the active child when
 * the command fires. All library messages pass through SetStatus into the one status line, and
 * finishing any window closes the whole form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace TpuExample
{
	/// <summary>
	/// The host's part: one screen above a bar of five soft keys, a status line for the library's
	/// messages, the keyboard mapped to TPU keys and the bar's commands handed to the active window.
	/// </summary>
	public class MainForm : Form, ITpuApplication
	{
		/// <summary>
		/// The one top-level screen; ActiveScreen always returns it, and child windows are reached
		/// only through it.
		/// </summary>
		private readonly TpuWindowBase m_Screen;
		private readonly TpuShortcutBar m_Bar = new TpuShortcutBar();
		private readonly Label m_Status = new Label();
		private readonly WorkerThread m_WorkerThread = new WorkerThread();
		/// <summary>
		/// TPU keys between their down and their up; a HashSet, so key repeat adds no duplicates.
		/// </summary>
		private readonly HashSet<enumKeys> m_Pressed = new HashSet<enumKeys>();
		/// <summary>
		/// Holds only the constructor's screen, matching ActivateScreen, which accepts index 0
		/// alone.
		/// </summary>
		private readonly ArrayList m_Screens = new ArrayList();
		private readonly ExampleUas m_Uas = new ExampleUas();

		public MainForm(TpuWindowBase screen)
		{
			m_Screen = screen;
			m_Screens.Add(screen);
			ClientSize = new Size(640, 480);
			// Lets the form's OnKeyUp see key releases before the focused control does.
			KeyPreview = true;
			m_Status.Dock = DockStyle.Top;
			m_Bar.Dock = DockStyle.Bottom;
			m_Bar.Height = 40;
			screen.Dock = DockStyle.Fill;
			Controls.Add(screen);
			Controls.Add(m_Bar);
			Controls.Add(m_Status);

			// ActiveChildScreen is read on each command, so a child window opened later receives
			// the bar's commands instead of the screen.
			m_Bar.OnCommand += (menu, shortcut) => ActiveChildScreen.OnTpuCommand(shortcut);
			m_Bar.OnUasNotGranted += (menu, shortcut) => ActiveChildScreen.OnUasNotGranted(shortcut);
			DRAVEVIO.Robotics.Paint.TPU.Skin.Skin skin = new DRAVEVIO.Robotics.Paint.TPU.Skin.Skin();
			m_Bar.SetSkin(skin);
			SetMenuUas(m_Uas);
			screen.Initialize(this, null);
			screen.SetSkin(skin);
			// Runs last, after Initialize and SetSkin, so the title and menu are read from an
			// initialized, skinned window.
			ChildWindowChanged(screen);
		}

		public ExampleUas Uas { get { return m_Uas; } }

		public TpuShortcutBar ShortcutBar { get { return m_Bar; } }

		public string Status { get { return m_Status.Text; } }

		#region Keyboard
		/// <summary>
		/// Keys without a TPU meaning give None, which callers hand back to Windows; F1 to F5
		/// become the soft keys D1 to D5.
		/// </summary>
		private static enumKeys Map(Keys key)
		{
			switch (key)
			{
				case Keys.Up: return enumKeys.Up;
				case Keys.Down: return enumKeys.Down;
				case Keys.Left: return enumKeys.Left;
				case Keys.Right: return enumKeys.Right;
				case Keys.Enter: return enumKeys.Enter;
				case Keys.Back: return enumKeys.Back;
				case Keys.F1: return enumKeys.D1;
				case Keys.F2: return enumKeys.D2;
				case Keys.F3: return enumKeys.D3;
				case Keys.F4: return enumKeys.D4;
				case Keys.F5: return enumKeys.D5;
				case Keys.ShiftKey: return enumKeys.Shift;
			}
			return enumKeys.None;
		}

		private static bool IsSoftKey(enumKeys key)
		{
			// Range test over enumKeys, so it also covers any member declared between D1 and D5.
			return key >= enumKeys.D1 && key <= enumKeys.D5;
		}

		/// <summary>
		/// Takes the mapped keys before Windows uses them to move its own focus.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Masking drops the modifier bits so that Shift+F2 still maps to D2; the Shift bit
			// travels separately as the event's shift flag.
			enumKeys key = Map(keyData & Keys.KeyCode);
			if (key == enumKeys.None)
			{
				// Unmapped keys keep their Windows handling, such as Tab moving the focus.
				return base.ProcessCmdKey(ref msg, keyData);
			}
			m_Pressed.Add(key);
			TpuKeyEventArgs tpuKey = new TpuKeyEventArgs(key, (keyData & Keys.Shift) != 0);
			if (IsSoftKey(key))
			{
				m_Bar.OnTpuKeyDown(tpuKey);
				// Returning true keeps Windows from also acting on the key.
				return true;
			}
			TpuKeyDown(tpuKey);
			TpuKeyChar(tpuKey);
			return true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// KeyEventArgs.KeyCode already excludes modifiers, so no mask is needed here.
			enumKeys key = Map(e.KeyCode);
			if (key == enumKeys.None)
			{
				base.OnKeyUp(e);
				return;
			}
			e.Handled = true;
			m_Pressed.Remove(key);
			TpuKeyEventArgs tpuKey = new TpuKeyEventArgs(key, e.Shift);
			if (IsSoftKey(key))
			{
				m_Bar.OnTpuKeyUp(tpuKey);
				return;
			}
			TpuKeyUp(tpuKey);
		}

		/// <summary>
		/// Key events always go to the top-level screen, whichever child window is active.
		/// </summary>
		public void TpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			m_Screen.TpuKeyChar(tpuKey);
		}

		public void TpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			m_Screen.TpuKeyDown(tpuKey);
		}

		public void TpuKeyUp(TpuKeyEventArgs tpuKey)
		{
			m_Screen.TpuKeyUp(tpuKey);
		}

		public bool TpuKeyPressed(enumKeys tpuKey)
		{
			return m_Pressed.Contains(tpuKey);
		}
		#endregion

		#region Windows and menus
		public TpuWindowBase ActiveScreen { get { return m_Screen; } }

		public TpuWindowBase ActiveChildScreen { get { return m_Screen.TpuGetActiveChildWindow(); } }

		public ArrayList Screens { get { return m_Screens; } }

		/// <summary>
		/// Activates the window that is now on top, if it is not yet, and shows its title and menu;
		/// the title follows the window's later changes.
		/// </summary>
		public void ChildWindowChanged(object tpuWindow)
		{
			// The argument is ignored; the window is asked for anew from the screen.
			TpuWindowBase window = ActiveChildScreen;
			if (!window.TpuIsActive)
			{
				window.Activate();
			}
			// Removing before adding keeps one subscription when the same window comes back on
			// top; earlier windows stay subscribed, which is why WindowTitleChanged checks the
			// window.
			window.TpuWindowTitleChanged -= WindowTitleChanged;
			window.TpuWindowTitleChanged += WindowTitleChanged;
			Text = window.GetWindowTitle();
			UpdateShortcutMenu();
		}

		private void WindowTitleChanged(TpuWindowBase window, string title)
		{
			if (window == ActiveChildScreen)
			{
				this.InvokeIfNeeded(value => Text = value, title);
			}
		}

		public void UpdateShortcutMenu()
		{
			// The bar follows the active window's menu; a menu set through SetShortcutMenu lasts
			// only until the next update.
			m_Bar.Menu = ActiveChildScreen.Menu;
		}

		public void SetShortcutMenu(TpuShortcutBar.TpuShortcutMenu menu)
		{
			m_Bar.Menu = menu;
		}

		public void SetMenuUas(IMenuUas menuUas)
		{
			m_Bar.SetMenuUas(menuUas);
		}

		public void TpuFinishWindow(TpuWindowBase tpuWindow)
		{
			tpuWindow.Deactivate();
			tpuWindow.Done();
			// Closing the form ends Application.Run in Program, so finishing any window ends the
			// example.
			Close();
		}

		public void TpuShow(TpuWindowBase tpuWindow, string xml)
		{
			// New windows are opened by the active child rather than by the top-level screen.
			ActiveChildScreen.TpuShowWindow(tpuWindow, xml);
		}

		public void TpuShow(TpuWindowBase tpuWindow)
		{
			TpuShow(tpuWindow, "");
		}

		public bool ActivateScreen(int Index)
		{
			return Index == 0;
		}
		#endregion

		#region Resources and work
		/// <summary>
		/// A new language reloads the resource files and the active window's texts and menu.
		/// </summary>
		public Language Language
		{
			get { return ResourceManager.Instance.Language; }
			set
			{
				// The manager reloads every loaded set before the window rereads its texts and
				// title from it; when the language is unchanged, the manager skips the reload but
				// the window still rereads.
				ResourceManager.Instance.Language = value;
				TpuWindowBase window = ActiveChildScreen;
				window.LoadResources();
				window.SetWindowTitle(window.GetWindowName());
			}
		}

		public DRAVEVIO.Robotics.Paint.Resources.Resources LoadResources(object consumerObject)
		{
			// Sets come from the shared singleton, which loads each assembly's set once.
			return ResourceManager.Instance.LoadResources(consumerObject);
		}

		public WorkerThread WorkerThread { get { return m_WorkerThread; } }
		#endregion

		#region Messages
		private void SetStatus(string text)
		{
			// Every message method ends here, so the status line shows only the latest text.
			m_Status.InvokeIfNeeded(value => m_Status.Text = value, text);
		}

		public void TpuShowMessage(string message)
		{
			SetStatus(message);
		}

		public void TpuShowMessage(string message, enumIndicatorType type)
		{
			// For example, a progress of 40 shows as "40 %" below, while here the indicator type's
			// name prefixes the message.
			SetStatus(type + ": " + message);
		}

		public void TpuShowWaitingMessage(enumIndicatorText type)
		{
			SetStatus(type + "...");
		}

		public void TpuSetProgress(int progress)
		{
			SetStatus(progress + " %");
		}

		public void TpuHideMessage()
		{
			// An empty text clears the status line.
			SetStatus("");
		}

		public void SetInfoText(string text)
		{
			SetStatus(text);
		}
		#endregion

		#region Not used by the example
		public bool ScreenSave { get; set; }
		public object Hardware { get { return null; } }
		public DRAVEVIO.Robotics.Paint.Data.DataManager DataManager { get { return null; } }
		public IEnumerable DataObjects { get { return null; } }
		public ITpuStartup TpuStartup { get { return null; } }
		public void ShowMenu() { }
		public T GetObject<T>(string type) { return default(T); }
		public T GetObject<T>(string type, string assembly) { return default(T); }
		public Bitmap GenerateScreenDump() { return null; }
		/// <summary>
		/// The plug-in is initialized with this host but not kept.
		/// </summary>
		public void AddPlugIn(ITpuPlugIn plugIn) { plugIn.Initialize(this); }
		public IEnumerable<KeyValuePair<string, int>> GetKeyPressData() { return new KeyValuePair<string, int>[0]; }
		#endregion
	}
}
