/*
 * TestAccessibility is a settable accessibility handler that raises its change event on each Set.
 * BlockedAccessibility starts blocked, and BlockedScreen names it by type name in a TpuAccessible
 * attribute. FrameworkTests hosts TestScreen instances in MainForm and checks the screen
 * framework: lifecycle hooks counted by screen.Hook, and title, icon and background from
 * resources. It also covers key routing among child windows, popups and the focused control, arrow
 * navigation, focus locking, child and internal windows, and popups disabling and restoring
 * controls. Further tests cover accessibility, background drawing behind transparent controls, and
 * work queued to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TpuExample;
using Xunit;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.TestScreen;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	public class TestAccessibility : ITpuAccessibility
	{
		/// <summary>
		/// A new handler allows access, with an empty restriction text.
		/// </summary>
		private AccessibilityState m_State = AccessibilityState.Access;
		private string m_strText = "";

		public event Handler<ITpuAccessibility> AccessibilityChanged;

		public AccessibilityState Accessible { get { return m_State; } }

		public string RestrictionText { get { return m_strText; } }

		/// <summary>
		/// Stores both values and raises AccessibilityChanged every time, even when the state is
		/// unchanged; the test at 527 relies on the screen itself ignoring such repeats.
		/// </summary>
		public void Set(AccessibilityState state, string text)
		{
			m_State = state;
			m_strText = text;
			if (AccessibilityChanged != null) AccessibilityChanged(this);
		}
	}

	public class BlockedAccessibility : TestAccessibility
	{
		public BlockedAccessibility()
		{
			// Set runs in the constructor before anyone can subscribe, so no change event reaches
			// anyone and the handler simply starts Blocked.
			Set(AccessibilityState.Blocked, "blocked");
		}
	}

	/// <summary>
	/// The attribute names the handler by its full type name, which must match
	/// BlockedAccessibility's namespace and class. The test at 531 expects a screen carrying it to
	/// report Blocked with the text "blocked".
	/// </summary>
	[TpuAccessible("DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.BlockedAccessibility")]
	public class BlockedScreen : TestScreen
	{
	}

	/// <summary>
	/// Its resource entry names Lock.gif as icon and background.
	/// </summary>
	public class PictureScreen : TestScreen
	{
	}

	/// <summary>
	/// The screen framework, driven by the example host's calls.
	/// </summary>
	public class FrameworkTests
	{
		[Fact]
		public void ScreenLifecycleRunsEachHookOnceWithTheBusyMessage()
		{
			TestScreen screen = new TestScreen();
			// The closed gate keeps InitializeData waiting, so the busy message "Initializing..."
			// can be seen before Set lets the load finish.
			screen.InitializeGate = new ManualResetEvent(false);
			using (MainForm host = new MainForm(screen))
			{
				Assert.True(TestScreen.PumpUntil(() => host.Status == "Initializing..."));
				screen.InitializeGate.Set();
				// Finishing the data load also clears the status line.
				Assert.True(TestScreen.PumpUntil(() => screen.Hook("InitializeDataFinished") == 1 && host.Status == ""));
				// DeinitializeData is polled for, so the test does not require it to run inside
				// Deactivate.
				screen.Deactivate();
				Assert.True(TestScreen.PumpUntil(() => screen.Hook("DeinitializeData") == 1));
				screen.Done();
				Assert.False(screen.Visible);
				// After the whole cycle, each hook has run exactly once.
				foreach (string hook in new[] { "Activate", "InitializeData", "InitializeDataFinished", "Deactivate", "DeinitializeData", "Done" })
				{
					Assert.Equal(1, screen.Hook(hook));
				}
			}
		}

		[Fact]
		public void IconAndBackgroundComeFromTheResourceFileAndTheConfiguration()
		{
			PictureScreen screen = new PictureScreen();
			using (MainForm host = new MainForm(screen))
			{
				// The title and the 12 by 14 image come from PictureScreen's resource entry, which
				// names Lock.gif.
				Assert.Equal("Pictures", screen.GetWindowTitle());
				Assert.Equal(new Size(12, 14), screen.GetImage().Size);
				Assert.True(screen.HasBackground);

				TestScreen child = new TestScreen();
				// The configuration string passed to TpuShowWindow gives the child an icon and a
				// background in the same way.
				screen.TpuShowWindow(child, "<Screen Icon=\"Lock.gif\" Background=\"Lock.gif\" />");
				Assert.NotNull(child.GetImage());
				Assert.True(child.HasBackground);
			}
		}

		[Fact]
		public void KeysGoToTheActiveChildElseThePopupElseTheFocusedControl()
		{
			KeyControl control = new KeyControl(1, false);
			TestScreen screen = new TestScreen(control);
			using (MainForm host = new MainForm(screen))
			{
				// With no popup or child window, Enter goes to the focused control, which logs a
				// key-down and a key-up.
				Press(host, enumKeys.Enter);
				Assert.Equal(new[] { "Down Enter", "Up Enter" }, control.Keys);

				TestPopup popup = new TestPopup();
				// An open popup takes the keys, and Back closes it again before the child window
				// is shown.
				screen.TpuShowPopup(popup);
				Press(host, enumKeys.Enter);
				Assert.Equal(new[] { "Down Enter", "Up Enter" }, popup.Control.Keys);
				Press(host, enumKeys.Back);

				KeyControl childControl = new KeyControl(1, false);
				// Now the active child window takes the keys, and control still has only its first
				// two entries.
				screen.TpuShowWindow(new TestScreen(childControl));
				Press(host, enumKeys.Enter);
				Assert.Equal(new[] { "Down Enter", "Up Enter" }, childControl.Keys);
				Assert.Equal(2, control.Keys.Count);
			}
		}

		[Fact]
		public void ArrowsMoveTheFocusByTabIndexOrByNavigationTargets()
		{
			KeyControl first = new KeyControl(1, false), second = new KeyControl(2, false), third = new KeyControl(3, false);
			// Right from first then goes to TabIndex 3 instead of the next tab index.
			first.TpuNavigateRight = 3;
			using (MainForm host = new MainForm(new TestScreen(first, second, third)))
			{
				Assert.True(first.TpuFocused);
				Press(host, enumKeys.Down);
				Assert.True(second.TpuFocused);
				// The second of these presses finds third already last, and the focus stays there;
				// likewise the extra Up keeps the focus on first.
				Press(host, enumKeys.Down);
				Press(host, enumKeys.Down);
				Assert.True(third.TpuFocused);
				Press(host, enumKeys.Up);
				Press(host, enumKeys.Up);
				Press(host, enumKeys.Up);
				Assert.True(first.TpuFocused);
				Assert.False(second.TpuFocused);
				// Left from first has no target and leaves the focus on first.
				Press(host, enumKeys.Left);
				Assert.True(first.TpuFocused);
				Press(host, enumKeys.Right);
				Assert.True(third.TpuFocused);
				Assert.False(first.TpuFocused);
			}
		}

		[Fact]
		public void EnterLocksAndBackUnlocksALockableControl()
		{
			KeyControl lockable = new KeyControl(1, true), other = new KeyControl(2, false);
			TestScreen screen = new TestScreen(lockable, other);
			using (MainForm host = new MainForm(screen))
			{
				// Enter locks lockable; while it is locked, Down keeps the focus on it, and Back
				// releases it so Down can move on.
				Press(host, enumKeys.Enter);
				Assert.True(lockable.TpuFocusLocked);
				Press(host, enumKeys.Down);
				Assert.True(lockable.TpuFocused);
				Press(host, enumKeys.Back);
				Assert.False(lockable.TpuFocusLocked);
				Press(host, enumKeys.Down);
				Assert.True(other.TpuFocused);
			}
		}

		[Fact]
		public void KeyUpReachesTheFocusedControlOnce()
		{
			KeyControl control = new KeyControl(1, false);
			using (MainForm host = new MainForm(new TestScreen(control)))
			{
				// Sent straight to the host without a key-down, the key-up reaches the control
				// exactly once.
				host.TpuKeyUp(new TpuKeyEventArgs(enumKeys.Play));
				Assert.Equal(new[] { "Up Play" }, control.Keys);
			}
		}

		[Fact]
		public void ChildWindowShowsOverTheScreenAndBackReturnsToIt()
		{
			TestScreen screen = new TestScreen();
			TestScreen child = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				// Showing a child makes it the visible, active child screen and deactivates the
				// parent.
				Assert.True(screen.TpuShowWindow(child));
				Assert.True(child.Visible);
				Assert.True(child.TpuIsActive);
				Assert.False(screen.TpuIsActive);
				Assert.Same(child, host.ActiveChildScreen);
				Assert.True(TestScreen.PumpUntil(() => child.Hook("InitializeDataFinished") == 1));

				// Back finishes the child: it runs its closing hooks once and is removed from its
				// parent. The parent is then shown and activated a second time, with its menu back
				// on the shortcut bar.
				Press(host, enumKeys.Back);
				Assert.True(TestScreen.PumpUntil(() => child.Hook("DeinitializeData") == 1));
				Assert.Equal(1, child.Hook("Deactivate"));
				Assert.Equal(1, child.Hook("Done"));
				Assert.Null(child.Parent);
				Assert.True(screen.Visible);
				Assert.True(screen.TpuIsActive);
				Assert.Equal(2, screen.Hook("Activate"));
				Assert.Same(screen.Menu, host.ShortcutBar.Menu);

				// A late second finish of the closed child leaves the screen hosting the next one.
				child.TpuFinishWindow();
				TestScreen next = new TestScreen();
				Assert.True(screen.TpuShowWindow(next));
				Assert.Equal(0, screen.Hook("Done"));
				Assert.True(screen.Visible);
				Assert.Same(next, host.ActiveChildScreen);
			}
		}

		[Fact]
		public void NestedChildReturnsToItsParentChild()
		{
			TestScreen screen = new TestScreen(), child = new TestScreen(), grandChild = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				screen.TpuShowWindow(child);
				// Each level hides its parent, and finishing the grandchild brings back the child,
				// not the top screen.
				child.TpuShowWindow(grandChild);
				Assert.True(grandChild.Visible);
				Assert.False(child.Visible);
				grandChild.TpuFinishWindow();
				Assert.True(child.Visible);
				Assert.True(child.TpuIsActive);
				Assert.Same(child, host.ActiveChildScreen);
				Assert.Equal(1, grandChild.Hook("Done"));
			}
		}

		[Fact]
		public void InternalChildKeepsItsParentShownAndActive()
		{
			TestScreen screen = new TestScreen(), child = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				// An internal window shows inside its parent, which stays active; finishing the
				// child neither deactivates nor reactivates the parent.
				screen.TpuShowWindowAsInternal(child);
				Assert.True(screen.TpuIsActive);
				Assert.True(child.Visible);
				Assert.True(screen.ShowingInternalWindow);
				child.TpuFinishWindow();
				Assert.False(screen.ShowingInternalWindow);
				Assert.Equal(0, screen.Hook("Deactivate"));
				Assert.Equal(1, screen.Hook("Activate"));
			}
		}

		[Fact]
		public void PopupDisablesTheWindowAndBackRestoresEachControl()
		{
			KeyControl enabled = new KeyControl(1, false), disabled = new KeyControl(2, false);
			disabled.Enabled = false;
			TestScreen screen = new TestScreen(enabled, disabled);
			TestPopup popup = new TestPopup();
			using (MainForm host = new MainForm(screen))
			{
				// A bottom popup sits at x 0 and y equal to screen height minus popup height. It
				// is added to the screen's controls, which are disabled along with the menu.
				screen.TpuShowPopup(popup, TpuPopupLocation.Bottom);
				Assert.Equal(new Point(0, screen.Height - popup.Height), popup.Location);
				Assert.Contains(popup, screen.Controls.Cast<Control>());
				Assert.False(enabled.Enabled);
				Assert.False(screen.Menu.Enabled);

				// Back removes the popup and re-enables only the controls that were enabled before
				// it opened, so disabled stays disabled.
				Press(host, enumKeys.Back);
				Assert.DoesNotContain(popup, screen.Controls.Cast<Control>());
				Assert.True(enabled.Enabled);
				Assert.False(disabled.Enabled);
				Assert.True(screen.Menu.Enabled);
				Assert.Equal(1, screen.Hook("PopupFinished"));
				Assert.Equal(1, popup.Deactivations);

				TestPopup centered = new TestPopup();
				screen.TpuShowPopup(centered);
				// Centring halves the free space with a shift: a 640 by 480 screen and a 200 by
				// 100 popup give (220, 190).
				Assert.Equal(new Point((screen.Width - centered.Width) >> 1, (screen.Height - centered.Height) >> 1), centered.Location);
				centered.TpuFinishPopup();
				// The finish count is polled, so the finish need not complete inside
				// TpuFinishPopup.
				Assert.True(TestScreen.PumpUntil(() => screen.Hook("PopupFinished") == 2));
				Assert.Equal(1, centered.Deactivations);
			}

			KeyControl control = new KeyControl(1, false);
			using (MainForm host = new MainForm(new ScreenWithoutMenu(control)))
			{
				// Without a menu, the popup still disables the screen's controls.
				host.ActiveScreen.TpuShowPopup(new TestPopup());
				Assert.Null(host.ActiveScreen.Menu);
				Assert.False(control.Enabled);
			}
		}

		/// <summary>
		/// A screen whose LoadResources builds no menu.
		/// </summary>
		private class ScreenWithoutMenu : TestScreen
		{
			public ScreenWithoutMenu(params Control[] controls) : base(controls) { }

			/// <summary>
			/// Returns success without calling the base, so this screen ends up with no menu.
			/// </summary>
			public override bool LoadResources()
			{
				return true;
			}
		}

		[Fact]
		public void NestedPopupFinishesIntoThePopupThatOpenedIt()
		{
			TestScreen screen = new TestScreen();
			TestPopup outer = new TestPopup(), inner = new TestPopup();
			using (MainForm host = new MainForm(screen))
			{
				int finished = 0;
				outer.OnPopupFinished += (sender, e) => finished++;
				screen.TpuShowPopup(outer);
				// A popup opened from another popup is still added to the screen's controls. Back
				// finishes inner into outer, which records it, raises OnPopupFinished once and
				// stays the active popup.
				outer.TpuShowPopup(inner);
				Assert.Contains(inner, screen.Controls.Cast<Control>());
				Press(host, enumKeys.Back);
				Assert.DoesNotContain(inner, screen.Controls.Cast<Control>());
				Assert.Equal(new TpuPopupBase[] { inner }, outer.Finished);
				Assert.Equal(1, finished);
				Assert.Equal(1, inner.Deactivations);
				Assert.Same(outer, screen.TpuGetActivePopupWindow());
			}
		}

		[Fact]
		public void AccessibilityHandlersDecideTheStateAndReportChanges()
		{
			TestScreen screen = new TestScreen();
			TestAccessibility first = new TestAccessibility(), second = new TestAccessibility();
			List<AccessibilityState> changes = new List<AccessibilityState>();
			screen.AccessibilityChanged += (sender, state) => changes.Add(state);
			// With two handlers, the screen reports the state and text of the one that blocks.
			screen.AddAccessibilityHandler(first);
			screen.AddAccessibilityHandler(second);
			Assert.Equal(AccessibilityState.Access, screen.Accessible);

			second.Set(AccessibilityState.BlockedByUAS, "no grant");
			Assert.Equal(AccessibilityState.BlockedByUAS, screen.Accessible);
			Assert.Equal("no grant", screen.RestrictionText);
			// Only state changes are reported: this call changes only the text and adds nothing to
			// changes.
			second.Set(AccessibilityState.BlockedByUAS, "still no grant");
			second.Set(AccessibilityState.Access, "");
			Assert.Equal(new[] { AccessibilityState.BlockedByUAS, AccessibilityState.Access }, changes.ToArray());

			// BlockedScreen needs no host; its attribute alone supplies the blocking handler.
			BlockedScreen blocked = new BlockedScreen();
			Assert.Equal(AccessibilityState.Blocked, blocked.Accessible);
			Assert.Equal("blocked", blocked.RestrictionText);
		}

		[Fact]
		public void TitleIconAndBackgroundAreSetAndDrawn()
		{
			TestScreen screen = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				string title = null;
				Image icon = null;
				screen.TpuWindowTitleChanged += (sender, value) => title = value;
				screen.ImageChanged += (sender, e) => icon = e.Value;
				screen.SetWindowTitle("New title");
				Bitmap image = new Bitmap(100, 100);
				screen.SetIcon(image);
				Assert.Equal("New title", title);
				Assert.Same(image, icon);

				using (Graphics graphics = Graphics.FromImage(image))
				{
					graphics.FillRectangle(Brushes.Red, 0, 0, 50, 100);
					graphics.FillRectangle(Brushes.Blue, 50, 0, 50, 100);
				}
				// The 100 by 100 image is red on its left half and blue on its right; drawn on a
				// screen of the same size, the point (10, 90) lies in the red half.
				screen.Size = new Size(100, 100);
				screen.Background(image);
				Assert.True(screen.HasBackground);
				using (Bitmap drawn = new Bitmap(100, 100))
				{
					screen.DrawToBitmap(drawn, new Rectangle(0, 0, 100, 100));
					Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(10, 90).ToArgb());
				}
			}
		}

		[Fact]
		public void TransparentControlShowsTheScreensStretchedBackgroundBehindIt()
		{
			// The control sits at (300, 180) over a 40 by 30 background that is red, with a blue
			// top-right quarter and a green bottom-left quarter.
			KeyControl transparent = new KeyControl(1, false) { Transparent = true, Bounds = new Rectangle(300, 180, 60, 50) };
			TestScreen screen = new TestScreen(transparent);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				Bitmap image = new Bitmap(40, 30);
				using (Graphics graphics = Graphics.FromImage(image))
				{
					graphics.Clear(Color.Red);
					graphics.FillRectangle(Brushes.Blue, 20, 0, 20, 15);
					graphics.FillRectangle(Brushes.Green, 0, 15, 20, 15);
				}
				screen.Background(image);
				// A whole paint, then a repaint of a part that does not start at the control's corner.
				Rectangle part = new Rectangle(10, 10, 40, 30);
				using (Bitmap drawn = Draw(screen))
				using (Bitmap behind = Draw(transparent))
				using (Bitmap repainted = new Bitmap(transparent.Width, transparent.Height))
				{
					// OnPaintBackground is protected on Control, so it is reached through
					// reflection with a clip rectangle that starts at (10, 10) inside the control.
					using (Graphics graphics = Graphics.FromImage(repainted))
						typeof(Control).GetMethod("OnPaintBackground", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(transparent, new object[] { new PaintEventArgs(graphics, part) });
					// Each pixel of the control's own drawing must be near the screen's pixel at
					// the same place, and pixels inside part must also match in the partial
					// repaint.
					for (int x = 0; x < behind.Width; x++)
						for (int y = 0; y < behind.Height; y++)
						{
							Color around = drawn.GetPixel(transparent.Left + x, transparent.Top + y);
							Assert.True(Near(around, behind.GetPixel(x, y)));
							Assert.True(!part.Contains(x, y) || Near(around, repainted.GetPixel(x, y)));
						}
				}
			}
		}

		private static bool Near(Color a, Color b)
		{
			// Colours count as near when the summed channel differences are at most 6; (255, 0, 0)
			// against (252, 2, 0) gives 5 and passes.
			return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) <= 6;
		}

		[Fact]
		public void GetStringOfATypeWithoutResourcesIsEmpty()
		{
			TestScreen screen = new TestScreen();
			// A type that has no resources yields an empty string.
			using (MainForm host = new MainForm(screen))
				Assert.Equal("", screen.GetString(typeof(string), "Initializing"));
		}

		[Fact]
		public void EnableViewQueuedJobsAndMessagesReachTheHost()
		{
			KeyControl control = new KeyControl(1, false);
			TestScreen screen = new TestScreen(control);
			using (MainForm host = new MainForm(screen))
			{
				// EnableView is called from a thread-pool thread and its result is polled for,
				// while the call at 626 on the UI thread takes effect at once.
				ThreadPool.QueueUserWorkItem(state => screen.EnableView(false));
				Assert.True(TestScreen.PumpUntil(() => !control.Enabled));
				Assert.False(screen.Menu.Enabled);
				screen.EnableView(true);
				Assert.True(control.Enabled);

				object[] values = null;
				// Queue2 hands its two arguments to the delegate in order.
				screen.Queue2((first, second) => values = new[] { first, second }, 1, "two");
				Assert.True(TestScreen.PumpUntil(() => values != null));
				Assert.Equal(new object[] { 1, "two" }, values);

				// Messages are checked only after the data load, since the load clears the status
				// line.
				Assert.True(TestScreen.PumpUntil(() => screen.FinishedData != null));
				screen.Message("Hello");
				Assert.Equal("Hello", host.Status);
				// Progress 50 is shown as "50 %".
				screen.Progress(50);
				Assert.Equal("50 %", host.Status);
			}
		}
	}
}
