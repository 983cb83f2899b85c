/*
 * The Grid helper builds a 200 by 100 TpuGrid whose every cell reads "column,row", and ListView
 * builds a list of "Item n" entries. ClickableListView reaches the list view's private grid
 * through reflection to read its first visible index. Tests drive these through Press, Tap, raw
 * key messages and reflection calls. They check cursor position, view offsets, focus hand-off,
 * raised events, drawn colours, and the absence of trace lines starting with "Error", which
 * LogListener collects. Text box and scroll bar tests compare pixels at both ends of the track and
 * colours taken from a skin document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TpuExample;
using Xunit;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.TestScreen;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// Grid, list view, text box and scroll bars.
	/// </summary>
	public class GridTests
	{
		private static TpuGrid Grid(int columns, int rows, int tabIndex)
		{
			TpuGrid grid = new TpuGrid();
			grid.Bounds = new Rectangle(0, 0, 200, 100);
			grid.TabIndex = tabIndex;
			// SetSize comes before the loop, since Items is indexed [column, row] within that
			// size.
			grid.SetSize(columns, rows);
			for (int column = 0; column < columns; column++)
				for (int row = 0; row < rows; row++)
					grid.Items[column, row].Text = column + "," + row;
			return grid;
		}

		[Fact]
		public void GridCursorMovesInCellModeAndIsScrolledIntoViewBothWays()
		{
			TpuGrid grid = Grid(6, 30, 1);
			grid.WholeLineSelection = false;
			int entered = 0;
			grid.OnEnter += () => entered++;
			using (MainForm host = new MainForm(new TestScreen(grid)))
			{
				// Two header rows move the cursor to row 2, the first row after them.
				grid.RowsHeader = 2;
				Assert.Equal(2, grid.Row);
				// Five Rights reach the last of six columns, whose right edge must be scrolled
				// inside the grid; going back resets the horizontal offset to 0.
				Press(host, enumKeys.Right, 5);
				Assert.Equal(5, grid.Column);
				Assert.InRange(grid.GetCellExtends(5, grid.Row).Right - 1, 0, grid.Width);
				Press(host, enumKeys.Left, 5);
				Assert.Equal(0, grid.ViewOffset.X);

				// 2 + 23 gives row 25, scrolled into view at the bottom. Ten Ups give 15, and a
				// row minus vertical offset of 2 means the cursor sits right under the two header
				// rows.
				Press(host, enumKeys.Down, 23);
				Assert.Equal(25, grid.Row);
				Assert.InRange(grid.GetCellExtends(0, 25).Bottom - 1, 0, grid.Height);
				Press(host, enumKeys.Up, 10);
				Assert.Equal(15, grid.Row);
				Assert.Equal(2, grid.Row - grid.ViewOffset.Y);

				// Scrolling to First resets the vertical offset without moving by keys.
				grid.Scroll(NavigationDirection.First, 0);
				Assert.Equal(0, grid.ViewOffset.Y);
				Press(host, enumKeys.Enter);
				Assert.Equal(1, entered);
			}
		}

		[Fact]
		public void FocusLeavesTheGridAtItsFirstAndLastRow()
		{
			KeyControl before = new KeyControl(1, false), after = new KeyControl(3, false);
			TpuGrid grid = Grid(2, 4, 2);
			using (MainForm host = new MainForm(new TestScreen(before, grid, after)))
			{
				// Down enters the grid from before, and Up on its first row hands the focus back.
				Press(host, enumKeys.Down);
				Assert.True(grid.TpuFocused);
				Press(host, enumKeys.Up);
				Assert.True(before.TpuFocused);
				Press(host, enumKeys.Down, 3);
				Assert.Equal(3, grid.Row);
				// Down from row 3, the last of four, hands the focus to after.
				Press(host, enumKeys.Down);
				Assert.True(after.TpuFocused);
			}
		}

		[Fact]
		public void ShiftLeftAndRightJumpOverRowsOfOneLetterAndAGridWithoutRowsKeepsItsCursor()
		{
			TpuGrid grid = Grid(1, 0, 1);
			using (MainForm host = new MainForm(new TestScreen(grid)))
			{
				// 0x100 is the Windows key-down message, passed through PreProcessMessage; no
				// key-up for Shift is sent, so the arrow messages follow a held Shift.
				Message shift = Message.Create(host.Handle, 0x100, (IntPtr)Keys.ShiftKey, IntPtr.Zero);
				host.PreProcessMessage(ref shift);
				LogListener log = new LogListener();
				// The listener collects trace lines written while the grid has no rows; none may
				// start with "Error", and the cursor must stay on RowsHeader.
				Trace.Listeners.Add(log);
				try
				{
					foreach (Keys key in new[] { Keys.Left, Keys.Right })
					{
						Message arrow = Message.Create(host.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
						host.PreProcessMessage(ref arrow);
					}
				}
				finally
				{
					Trace.Listeners.Remove(log);
				}
				Assert.DoesNotContain(log.Lines, line => line.StartsWith("Error"));
				Assert.Equal(grid.RowsHeader, grid.Row);
				foreach (string text in new[] { "Name", "a1", "a2", "b1" })
					grid.Items[0, grid.Items.AddRow() - 1] = new TpuGrid.TpuGridItem(text);
				Message right = Message.Create(host.Handle, 0x100, (IntPtr)Keys.Right, IntPtr.Zero);
				host.PreProcessMessage(ref right);
				// With "Name", "a1", "a2" and "b1" in rows 0 to 3, Shift+Right is expected to land
				// on row 3, the "b1" row.
				Assert.Equal(3, grid.Row);
			}
		}

		[Fact]
		public void GridPaintsIconsFromItsDataImageListAndItsBackground()
		{
			TpuGrid grid = Grid(2, 3, 1);
			Bitmap icon = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(icon)) graphics.Clear(Color.Green);
			grid.Items.ImageList.Images.Add(icon);
			// Cell (1, 1) uses icon 0, a solid green image, and the background is blue; both
			// colours must appear in the drawing.
			grid.Items[1, 1].ImageIndex = 0;
			grid.Background = Color.Blue;
			using (MainForm host = new MainForm(new TestScreen(grid)))
			{
				Assert.True(HasColour(grid, Color.Green));
				Assert.True(HasColour(grid, Color.Blue));
			}
		}

		[Fact]
		public void ClickSelectsTheRowUnderItWhenScrolled()
		{
			TpuGrid grid = Grid(2, 30, 1);
			int entered = 0;
			grid.OnEnter += () => entered++;
			TestScreen screen = new TestScreen(grid);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				Press(host, enumKeys.Down, 20);
				int offset = grid.ViewOffset.Y;
				Assert.True(offset > 0);
				// After scrolling, a tap two row heights plus 3 pixels down picks the row two
				// below the top of the view, offset + 2.
				screen.Tap(grid, new Point(10, grid.RowHeight * 2 + 3));
				Assert.Equal(offset + 2, grid.Row);
				// A tap 3 pixels from the top and a double click both leave the cursor on that
				// row, and neither raises OnEnter.
				screen.Tap(grid, new Point(10, 3));
				Assert.Equal(offset + 2, grid.Row);
				typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
				Assert.Equal(offset + 2, grid.Row);
				Assert.Equal(0, entered);
			}
		}

		private class ClickableListView : TpuListView
		{
			public Grid Grid
			{
				// GetField returns null when TpuListView has no private instance field named
				// "_grid", and the GetValue call then throws.
				get { return (Grid)typeof(TpuListView).GetField("_grid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
			}

			public int FirstVisibleIndex
			{
				get { return Grid.FirstVisibleIndex; }
			}
		}

		private static ClickableListView ListView(int items)
		{
			ClickableListView list = new ClickableListView();
			list.Bounds = new Rectangle(0, 0, 200, 100);
			list.TabIndex = 1;
			for (int i = 0; i < items; i++)
			{
				list.Items.Add(new TpuListViewItem("Item " + i));
			}
			return list;
		}

		[Fact]
		public void ListViewMovesTheCursorByKeysAndClicksAndRaisesOnEnter()
		{
			ClickableListView list = ListView(60);
			int entered = 0;
			list.OnEnter += () => entered++;
			TestScreen screen = new TestScreen(list);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				// Drawing lays out the items before any key or tap is sent.
				Draw(list).Dispose();
				// Right moves from item 0 to item 1.
				Press(host, enumKeys.Right);
				Assert.Equal(1, list.Cursor);
				// Twelve Downs and a redraw scroll the list, so a tap near the top-left corner
				// must select the first visible item.
				Press(host, enumKeys.Down, 12);
				Draw(list).Dispose();
				Assert.True(list.FirstVisibleIndex > 0);
				screen.Tap(list, new Point(3, 5));
				Assert.Equal(list.FirstVisibleIndex, list.Cursor);
				Assert.False(list.Grid.CursorOutsideGrid(list.Cursor));
				Press(host, enumKeys.Enter);
				Assert.Equal(1, entered);
			}
		}

		[Fact]
		public void ListViewSelectFindsTheItemAsItsComparisonSays()
		{
			TpuListView list = ListView(10);
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				// The comparison decides the match: ignoring case finds "Item 5", while ordinal
				// "ITEM 6" finds nothing and leaves the cursor on 5.
				list.Select("ITEM 5", StringComparison.OrdinalIgnoreCase);
				Assert.Equal(5, list.Cursor);
				list.Select("ITEM 6", StringComparison.Ordinal);
				Assert.Equal(5, list.Cursor);
			}
		}

		[Fact]
		public void ListViewShowsNewItemsAfterRemoveAll()
		{
			TpuListView list = ListView(60);
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				list.Select("Item 55", StringComparison.Ordinal);
				Draw(list).Dispose();
				// Emptying the list while it is scrolled near item 55, then adding two items, must
				// reset the cursor to 0 and still draw gold pixels.
				list.RemoveAll();
				list.Items.Add(new TpuListViewItem("New 0"));
				list.Items.Add(new TpuListViewItem("New 1"));
				Assert.Equal(0, list.Cursor);
				Assert.True(HasColour(list, Color.Gold));
			}
		}

		[Fact]
		public void ListViewShowsTheInitializingLabelOnEachLoad()
		{
			TpuListView list = ListView(3);
			list.ViewMode = TpuListView.ViewModes.List;
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				// Two rounds check that the label comes back on a second load; Single also fails
				// if more than one label is present.
				for (int load = 0; load < 2; load++)
				{
					list.StartLoading();
					Draw(list).Dispose();
					Assert.Equal("Initializing...", list.Controls.OfType<TpuLabel>().Single().Text);
					list.FinishedLoading();
					Draw(list).Dispose();
					Assert.Empty(list.Controls.OfType<TpuLabel>());
				}
			}
		}

		private class LogListener : TraceListener
		{
			/// <summary>
			/// Only WriteLine collects lines; Write is ignored.
			/// </summary>
			public readonly List<string> Lines = new List<string>();
			public override void Write(string message) { }
			public override void WriteLine(string message) { Lines.Add(message); }
		}

		[Fact]
		public void ListViewSmallerThanOneItemPaints()
		{
			TpuListView list = ListView(3);
			// At 8 by 8 pixels the list is smaller than one item, and painting it must log no
			// Error line.
			list.Size = new Size(8, 8);
			LogListener log = new LogListener();
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				Trace.Listeners.Add(log);
				try
				{
					Draw(list).Dispose();
				}
				finally
				{
					Trace.Listeners.Remove(log);
				}
				Assert.DoesNotContain(log.Lines, line => line.StartsWith("Error"));
			}
		}

		[Fact]
		public void IconsOnTheFirstPaintAreLaidOutAsATapFindsThem()
		{
			TpuListView list = ListView(14);
			list.Size = new Size(400, 200);
			// Index 0 is solid blue and index 1 solid red, and only "Item 5" uses index 1.
			foreach (Color colour in new[] { Color.Blue, Color.Red })
			{
				Bitmap icon = new Bitmap(16, 16);
				using (Graphics graphics = Graphics.FromImage(icon)) graphics.Clear(colour);
				list.ImageList.Images.Add(icon);
			}
			foreach (TpuListViewItem item in list.Items) item.ImageIndex = item.Text == "Item 5" ? 1 : 0;
			TestScreen screen = new TestScreen(list);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				Point red = Point.Empty;
				// The scan keeps the last red pixel found, in the rightmost red column. Tapping
				// there must select item 5, so the first paint lays icons out where hit testing
				// looks for them.
				using (Bitmap bitmap = Draw(list))
					for (int x = 0; x < bitmap.Width; x++)
						for (int y = 0; y < bitmap.Height; y++)
							if (bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) red = new Point(x, y);
				screen.Tap(list, red);
				Assert.Equal(5, list.Cursor);
			}
		}

		[Fact]
		public void ListViewNarrowerThanItsLongestItemShowsOneColumnAndMovesDown()
		{
			TpuListView list = ListView(6);
			list.ViewMode = TpuListView.ViewModes.List;
			list.Size = new Size(190, 80);
			// This first item is wider than the 190-pixel view, so the list shows one column and
			// Down moves from item 0 to item 1.
			list.Items.Insert(0, new TpuListViewItem("A name that is far wider than the list view"));
			list.FinishedLoading();
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				host.Show();
				Draw(list).Dispose();
				Press(host, enumKeys.Down);
				Assert.Equal(1, list.Cursor);
				Assert.True(HasColour(list, Color.Gold));
			}
		}

		[Fact]
		public void TextBoxScrollsWithKeysAndItsThumbReachesTheEndOfTheTrack()
		{
			TpuTextBox text = new TpuTextBox();
			text.Bounds = new Rectangle(0, 0, 150, 60);
			text.Text = string.Join(" ", Enumerable.Range(0, 60).Select(i => "word" + i));
			using (MainForm host = new MainForm(new TestScreen(text)))
			{
				Draw(text).Dispose();
				TpuScrollBar bar = text.ScrollBarV;
				using (Bitmap start = Draw(bar))
				{
					// The pixels near the top and bottom of the track must differ both at the
					// start and after scrolling to the end.
					Assert.NotEqual(start.GetPixel(6, 3), start.GetPixel(6, bar.Height - 3));
				}
				// 100 Downs sent straight to OnTpuKeyChar scroll through the 60 words.
				for (int i = 0; i < 100; i++)
				{
					text.OnTpuKeyChar(new TpuKeyEventArgs(enumKeys.Down));
				}
				Assert.True(bar.Position > 0);
				Draw(text).Dispose();
				using (Bitmap end = Draw(bar))
				{
					Assert.NotEqual(end.GetPixel(6, 3), end.GetPixel(6, bar.Height - 3));
				}
			}
		}

		[Fact]
		public void ScrollBarsFollowTheSkinColours()
		{
			XmlDocument doc = new XmlDocument();
			// The skin sets the scroll bar colour to green and the desktop colour to blue, with
			// one cursor entry for each focused and selected combination.
			doc.LoadXml("<Skin><Colors><Controls ScrollBar=\"#00ff00\" Desktop=\"#0000ff\">" +
				"<Cursor Focused=\"false\" Selected=\"false\"/><Cursor Focused=\"false\" Selected=\"true\"/>" +
				"<Cursor Focused=\"true\" Selected=\"false\"/><Cursor Focused=\"true\" Selected=\"true\"/></Controls></Colors></Skin>");
			TpuGrid grid = Grid(2, 30, 1);
			grid.ScrollBars = TpuScrollableControlBase.enumScrollBars.Vertical;
			// The skin is applied without a host, and both colours must show in the vertical
			// scroll bar.
			grid.SetSkin(new Skin.Skin(doc.DocumentElement));
			Assert.True(HasColour(grid.ScrollBarV, Color.FromArgb(0, 255, 0)));
			Assert.True(HasColour(grid.ScrollBarV, Color.FromArgb(0, 0, 255)));
		}
	}
}
