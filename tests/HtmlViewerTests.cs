/*
 * Puts a TpuHtmlViewer into a TestScreen inside a MainForm host, feeds it HTML and judges the
 * drawn bitmaps. Show builds a fresh host and viewer for each test, Page sets the markup and draws
 * it, and Ink measures the dark area of the result. Pages are compared pixel for pixel with Same,
 * checked for colours with HasColour, and scrolled by key presses sent to the host. Scrolling is
 * then checked on the viewer's vertical scroll bar.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using TpuExample;
using Xunit;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.TestScreen;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// The HTML viewer inside a screen of the example's host.
	/// </summary>
	public class HtmlViewerTests
	{
		private static void Show(Action<MainForm, TpuHtmlViewer> job)
		{
			// A fixed 300 by 200 view keeps the ink measurements comparable from page to page.
			TpuHtmlViewer viewer = new TpuHtmlViewer { Bounds = new Rectangle(0, 0, 300, 200), TabIndex = 1 };
			using (MainForm host = new MainForm(new TestScreen(viewer)))
			{
				host.Show();
				job(host, viewer);
			}
		}

		private static Bitmap Page(TpuHtmlViewer viewer, string html)
		{
			viewer.Html = html;
			return Draw(viewer);
		}

		/// <summary>
		/// The bounds of the dark pixels: text and lines.
		/// </summary>
		private static Rectangle Ink(Bitmap bitmap)
		{
			// The bounds start inverted so that the first dark pixel sets all four edges; right
			// stays -1 when no pixel is dark.
			int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
					if (bitmap.GetPixel(x, y).GetBrightness() < 0.5)
					{
						left = Math.Min(left, x); top = Math.Min(top, y);
						right = Math.Max(right, x); bottom = Math.Max(bottom, y);
					}
			// FromLTRB takes an exclusive right and bottom, hence the +1: a single dark pixel at
			// (3,4) gives a 1 by 1 box at (3,4), and a page without ink gives Rectangle.Empty.
			return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}

		[Fact]
		public void LoadsAPageWithItsImageFromFileServicesAndScrollsByKeysWithoutJumping()
		{
			// A unique temporary folder keeps repeated runs apart; it is deleted with its contents
			// in finally.
			string folder = Path.Combine(Path.GetTempPath(), "TpuHtml" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			using (Bitmap dot = new Bitmap(20, 20))
			{
				using (Graphics graphics = Graphics.FromImage(dot))
				{
					// A magenta background around a red square: the viewer is expected to show the
					// red and leave out the magenta.
					graphics.Clear(Color.Magenta);
					graphics.FillRectangle(Brushes.Red, 5, 5, 10, 10);
				}
				dot.Save(Path.Combine(folder, "dot.bmp"), ImageFormat.Bmp);
			}
			System.IO.File.WriteAllText(Path.Combine(folder, "page.html"), "<html><head><title>T</title></head><body><p>Picture <img src=\"dot.bmp\"/></p>" +
				string.Concat(System.Linq.Enumerable.Repeat("<p>A line of text</p>", 20)) + "</body></html>");
			try
			{
				Show((host, viewer) =>
				{
					// The image src is resolved relative to the page through a FileServices rooted
					// at the temporary folder.
					viewer.SetFileservices(new FileServices(folder));
					Assert.True(viewer.LoadFile("page.html"));
					Bitmap top = Draw(viewer);
					Assert.True(HasColour(viewer, Color.Red));
					Assert.False(HasColour(viewer, Color.Magenta));
					Assert.NotNull(viewer.ScrollBarV);
					Press(host, enumKeys.Down);
					// One Down must change the picture and one Up must restore it pixel for pixel,
					// so the view does not jump.
					Assert.False(Same(top, Draw(viewer)));
					Press(host, enumKeys.Up);
					Assert.True(Same(top, Draw(viewer)));
				});
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void NestedElementsKeepTheViewersFontAndTheirElementsSize()
		{
			Show((host, viewer) =>
			{
				const string list = "<ul><li>Some words</li></ul>Some words";
				// Two fonts of different shape must give different pictures, so the list item and
				// the text after it follow the viewer's Font.
				viewer.Font = new Font("DejaVu Serif", 10);
				Bitmap serif = Page(viewer, list);
				viewer.Font = new Font("DejaVu Sans Mono", 10);
				Assert.False(Same(serif, Page(viewer, list)));

				// Bold inside a heading must change nothing, and neither may a blank bold run at
				// its end: the heading keeps its size, and whitespace alone adds no ink.
				Assert.True(Same(Page(viewer, "<h1>x</h1>"), Page(viewer, "<h1><b>x</b></h1>")));
				Assert.True(Same(Page(viewer, "<h1>Big</h1>"), Page(viewer, "<h1>Big<b> </b></h1>")));
				// Ink height measures only the glyphs, so a taller x inside h1 shows the heading's
				// larger font.
				Assert.True(Ink(Page(viewer, "<h1>x</h1>")).Height > Ink(Page(viewer, "<p>x</p>")).Height);
			});
		}

		[Fact]
		public void TablesAndListsBreakTheirLinesTakeTheirCellWidthsAndEscapedMarkupIsText()
		{
			Show((host, viewer) =>
			{
				// The height of one list line is the yardstick for the checks below; "a b" fits on
				// one line in the 300 pixel view.
				int line = Ink(Page(viewer, "<ul><li>a b</li></ul>")).Height;
				// More than 5 pixels taller means that br started a second line inside the item or
				// the cell.
				Assert.True(Ink(Page(viewer, "<ul><li>a<br>b</li></ul>")).Height > line + 5);
				Assert.True(Ink(Page(viewer, "<table><tr><td>a<br>b</td></tr></table>")).Height > line + 5);
				// A 40 pixel cell cannot hold the three words side by side, so they must wrap to
				// more than two lines' height.
				Assert.True(Ink(Page(viewer, "<table><tr><td width=\"40\">aaa bbb ccc</td><td>d</td></tr></table>")).Height > 2 * line);

				Rectangle border = Ink(Page(viewer, "<table border=\"1\"><tr><td width=\"50\">x</td><td>y</td></tr></table>"));
				// The bordered table must span more than 100 pixels, and the pixel 49 to the right
				// of its left edge on the last row must be dark.
				Assert.True(border.Width > 100);
				using (Bitmap cells = Draw(viewer))
					Assert.True(cells.GetPixel(border.Left + 49, border.Bottom - 1).GetBrightness() < 0.5);

				// A row holding stray text and no cells must still leave ink on the page together
				// with the paragraph after it.
				Assert.NotEqual(Rectangle.Empty, Ink(Page(viewer, "<table border=\"1\"><tr> no cells </tr></table><p>after</p>")));
				// Escaped tags must be drawn as their literal characters, so the text is more than
				// three times as wide as x alone.
				Assert.True(Ink(Page(viewer, "&lt;b&gt;x&lt;/b&gt;")).Width > 3 * Ink(Page(viewer, "x")).Width);
			});
		}

		[Fact]
		public void WordsBesideAnInlineTagKeepTheirSpacesAndBlankRunsDrawNothing()
		{
			Show((host, viewer) =>
			{
				// The spaces beside an inline tag must survive: with them, the line is more than 4
				// pixels wider.
				Assert.True(Ink(Page(viewer, "Spray <b>DOOR</b> now")).Width > Ink(Page(viewer, "Spray<b>DOOR</b>now")).Width + 4);
				Assert.True(Ink(Page(viewer, "<font size=\"5\">Big</font> <font size=\"1\">small</font>")).Width > Ink(Page(viewer, "<font size=\"5\">Big</font><font size=\"1\">small</font>")).Width + 2);
				// Whitespace between the list tags must add nothing, so both lists draw the same
				// pixels.
				Assert.True(Same(Page(viewer, "<ul><li>a</li><li>b</li></ul>"), Page(viewer, "<ul> <li>a</li> <li>b</li> </ul>")));
			});
		}

		private static void ShowLongPage(Action<MainForm, TpuHtmlViewer> job)
		{
			Show((host, viewer) =>
			{
				// Two hundred paragraphs, far taller than the view, for the tests of the scroll
				// limits.
				viewer.Html = string.Concat(Enumerable.Range(0, 200).Select(line => "<p>Line " + line + "</p>"));
				job(host, viewer);
			});
		}

		[Fact]
		public void DownStopsWhereThePageEndsAtTheBottomOfTheView()
		{
			ShowLongPage((host, viewer) =>
			{
				// Two hundred Right presses drive the page as far down as it can go.
				Press(host, enumKeys.Right, 200);
				// At the end, the position equals Max minus the view height, so the last screenful
				// fills the view instead of scrolling past it.
				Assert.Equal(viewer.ScrollBarV.Max - viewer.ClientRectangle.Height, viewer.ScrollBarV.Position);
				// The last ink lies within 30 pixels of the bottom of the view, so no wide empty
				// band is left below the page.
				Assert.True(Ink(Draw(viewer)).Bottom > viewer.ClientRectangle.Height - 30);
			});
		}

		[Fact]
		public void KeysOnALongPageStepNoFurtherThanTheView()
		{
			ShowLongPage((host, viewer) =>
			{
				Press(host, enumKeys.Down);
				// Down moves a small step: at least one pixel and at most half the view.
				Assert.InRange(viewer.ScrollBarV.Position, 1, viewer.ClientRectangle.Height / 2);
				Press(host, enumKeys.Right);
				// Right moves further, but after both keys the total is still within one and a
				// half views.
				Assert.InRange(viewer.ScrollBarV.Position, 1, viewer.ClientRectangle.Height * 3 / 2);
			});
		}
	}
}
