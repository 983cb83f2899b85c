/*
 * Drives the host's shortcut bar with the soft keys D1 to D5 and checks the events raised for the
 * menu on show. Each event is recorded as Down, Pressed, Up or NotGranted followed by the item ID.
 * xUnit makes a new instance for each test, so the screen, host, bar and event list all start
 * fresh. Press sends key down and then key up straight to the bar. Take empties the list, so each
 * assertion sees only the events raised since the previous one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TpuExample;
using Xunit;
using TpuShortcut = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar.TpuShortcut;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// The bar of the example host, showing the menu of the test screen's resource file: One, Two,
	/// Sub (S1..S7, S7 granted to Service only), Four, Five (Service only), Six.
	/// </summary>
	public class ShortcutBarTests
	{
		private readonly TestScreen m_Screen = new TestScreen();
		private readonly MainForm m_Host;
		private readonly TpuShortcutBar m_Bar;
		private readonly List<string> m_Events = new List<string>();

		public ShortcutBarTests()
		{
			m_Host = new MainForm(m_Screen);
			m_Bar = m_Host.ShortcutBar;
			m_Bar.OnCommandDown += (menu, item) => m_Events.Add("Down " + item.ID);
			m_Bar.OnCommand += (menu, item) => m_Events.Add("Pressed " + item.ID);
			m_Bar.OnCommandUp += (menu, item) => m_Events.Add("Up " + item.ID);
			m_Bar.OnUasNotGranted += (menu, item) => m_Events.Add("NotGranted " + item.ID);
		}

		private void Press(enumKeys key)
		{
			m_Bar.OnTpuKeyDown(new TpuKeyEventArgs(key));
			m_Bar.OnTpuKeyUp(new TpuKeyEventArgs(key));
		}

		private string[] Take()
		{
			string[] events = m_Events.ToArray();
			m_Events.Clear();
			return events;
		}

		[Fact]
		public void SoftKeyRaisesDownPressedAndUpForItsItemAndTheWindowGetsTheCommand()
		{
			// D2 is the second slot, item 2, and the screen must receive the command as well.
			Press(enumKeys.D2);
			Assert.Equal(new[] { "Down 2", "Pressed 2", "Up 2" }, Take());
			Assert.Equal(new[] { "2" }, m_Screen.Commands);
		}

		[Fact]
		public void SubMenuOpensOnItsItemAndBackReturns()
		{
			Press(enumKeys.D3);
			Assert.Equal(new[] { "Down Sub", "Pressed Sub", "Up Sub" }, Take());
			// Inside Sub, D2 is S1 and D1 goes back; the back press is reported with Sub's ID, and
			// the next D1 is item 1 of the top menu.
			Press(enumKeys.D2);
			Assert.Equal(new[] { "Down S1", "Pressed S1", "Up S1" }, Take());
			Press(enumKeys.D1);
			Assert.Equal(new[] { "Down Sub", "Pressed Sub", "Up Sub" }, Take());
			Press(enumKeys.D1);
			Assert.Equal(new[] { "Down 1", "Pressed 1", "Up 1" }, Take());
		}

		[Fact]
		public void RestOfAKeyWhoseCommandReplacedTheMenuDoesNotActOnTheNewMenu()
		{
			// Reloading the resources inside the command swaps in a new menu in the middle of a
			// press, so that key's Up must be dropped.
			m_Bar.OnCommand += (menu, item) => m_Screen.LoadResources();
			Press(enumKeys.D3);
			Assert.Equal(new[] { "Down Sub", "Pressed Sub" }, Take());
			Press(enumKeys.D2);
			// D2 now acts on the reloaded top menu, giving item 2, and its Up is dropped for the
			// same reason.
			Assert.Equal(new[] { "Down 2", "Pressed 2" }, Take());
		}

		[Fact]
		public void MoreKeyPagesAndWrapsWithoutCommandsAndResetReturnsToTheFirstPage()
		{
			// D5 pages to the next items without raising any event. On the second page, D2 is item
			// 6, and a further D5 wraps back to the first page.
			Press(enumKeys.D5);
			Assert.Empty(Take());
			Press(enumKeys.D2);
			Assert.Equal(new[] { "Down 6", "Pressed 6", "Up 6" }, Take());
			Press(enumKeys.D5);
			Press(enumKeys.D1);
			Assert.Equal(new[] { "Down 1", "Pressed 1", "Up 1" }, Take());
			Press(enumKeys.D5);
			// Reset returns the bar to the first page, where D4 is item 4.
			m_Bar.Menu.Reset();
			Press(enumKeys.D4);
			Assert.Equal(new[] { "Down 4", "Pressed 4", "Up 4" }, Take());
		}

		[Fact]
		public void ItemsNotGrantedRaiseNotGrantedOnEveryPageUntilTheGrantChanges()
		{
			// The busy message of the data initialization is over.
			Assert.True(TestScreen.PumpUntil(() => m_Screen.FinishedData != null));
			// On the second page D1 is item 5, which is granted to Service only, so NotGranted
			// alone is raised and the host shows the warning.
			Press(enumKeys.D5);
			Press(enumKeys.D1);
			Assert.Equal(new[] { "NotGranted 5" }, Take());
			Assert.Equal("Warning: You are not granted \"Service\"", m_Host.Status);
			m_Bar.Menu.Reset();
			Press(enumKeys.D3);
			Press(enumKeys.D5);
			// Take throws away whatever opening Sub and paging within it raised; D4 then lands on
			// S7.
			Take();
			Press(enumKeys.D4);
			Assert.Equal(new[] { "NotGranted S7" }, Take());

			// Granting Service lets the same key raise the full sequence.
			m_Host.Uas.Service = true;
			Press(enumKeys.D4);
			Assert.Equal(new[] { "Down S7", "Pressed S7", "Up S7" }, Take());
		}

		[Fact]
		public void ItemNotGrantedIsDrawnWithTheLock()
		{
			Press(enumKeys.D5);
			// The bar is split into five equal slots; after D5, the first slot holds item 5, which
			// is not granted.
			int width = m_Bar.Width / 5, height = m_Bar.Height;
			using (Bitmap bitmap = new Bitmap(m_Bar.Width, height))
			{
				m_Bar.DrawToBitmap(bitmap, new Rectangle(0, 0, m_Bar.Width, height));
				// Lock.gif's body is gold; it sits in the bottom right corner of the slot.
				int gold = Color.FromArgb(255, 215, 0).ToArgb();
				// The same offset from each slot's bottom right corner must be gold in the first
				// slot, inside the lock, and must not be gold in the second slot, item 6.
				Assert.Equal(gold, bitmap.GetPixel(width - 1 - 12 + 3, height - 1 - 14 + 7).ToArgb());
				Assert.NotEqual(gold, bitmap.GetPixel(2 * width - 1 - 12 + 3, height - 1 - 14 + 7).ToArgb());
			}
		}

		[Fact]
		public void ClickOnANewBarRaisesTheCommandOfTheButtonUnderIt()
		{
			ClickableBar bar = new ClickableBar();
			// Given the host's grants and the screen's menu, just as the host's own bar is.
			bar.SetMenuUas(m_Host.Uas);
			bar.Menu = m_Screen.Menu;
			List<string> pressed = new List<string>();
			bar.OnCommand += (menu, item) => pressed.Add(item.ID);
			// An x just past one slot width falls in the second slot, item 2.
			bar.Click(bar.Width / 5 + 1);
			Assert.Equal(new[] { "2" }, pressed);
		}

		[Fact]
		public void ChangingAnItemRepaintsTheBar()
		{
			// Creating the handle lets invalidation raise the Invalidated event that is counted
			// below.
			IntPtr handle = m_Bar.Handle;
			int invalidated = 0;
			m_Bar.Invalidated += (sender, e) => invalidated++;
			// Each single item change must repaint once: disabling item 0 gives 1, and hiding S1
			// inside the submenu gives 2.
			m_Bar.Menu.GetSubItem(0).Enabled = false;
			Assert.Equal(1, invalidated);
			m_Bar.Menu.GetItem("S1").Visible = false;
			Assert.Equal(2, invalidated);
		}

		private class ClickableBar : TpuShortcutBar
		{
			/// <summary>
			/// Calls the protected mouse handlers to simulate a click at x; y is 5.
			/// </summary>
			public void Click(int x)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
			}
		}
	}
}
