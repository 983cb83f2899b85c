/*
 * Each test puts controls into a TestScreen, hosts that screen in the example's MainForm and
 * drives it with Press and Tap. It then checks counters of raised events, control state and the
 * colours in drawings made with HasColour and Draw. The host is disposed at the end of each using
 * block. The skin test works on a KeyControl directly, without a host.
 */
using System.Drawing;
using System.Xml;
using TpuExample;
using Xunit;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.TestScreen;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// Button, check box, radio button, label, picture box, progress bar, rectangle, track bar and
	/// skins, each inside a screen of the example's host.
	/// </summary>
	public class ControlTests
	{
		/// <summary>
		/// Expected in a focused button's drawing, and as the default skin's focused, selected
		/// cursor colour.
		/// </summary>
		private static readonly Color Orange = Color.FromArgb(255, 165, 0);
		/// <summary>
		/// Expected in a button's drawing once it is disabled.
		/// </summary>
		private static readonly Color Disabled = Color.FromArgb(0xe8, 0xe8, 0xe8);

		[Fact]
		public void ButtonRaisesOnEnterByKeyAndTapAndDrawsItsStates()
		{
			TpuButton button = new TpuButton("Go", new Rectangle(10, 10, 80, 30));
			button.TabIndex = 1;
			int entered = 0;
			button.OnEnter += (sender, key) => entered++;
			TestScreen screen = new TestScreen(button);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				Press(host, enumKeys.Enter);
				screen.Tap(button);
				// One Enter press and one tap each raise OnEnter, giving 2.
				Assert.Equal(2, entered);
				Assert.True(button.DoubleBuffered);
				Assert.True(HasColour(button, Orange));
				button.Enabled = false;
				Assert.True(HasColour(button, Disabled));
				screen.Tap(button);
				// A tap on the disabled button raises nothing, so the count stays 2.
				Assert.Equal(2, entered);
			}
		}

		[Fact]
		public void CheckboxTogglesByKeyAndTapAndATapFocusesIt()
		{
			TpuButton button = new TpuButton("Go", new Rectangle(10, 10, 80, 30));
			button.TabIndex = 1;
			TpuCheckbox checkbox = new TpuCheckbox();
			checkbox.Location = new Point(10, 50);
			checkbox.TabIndex = 2;
			int changed = 0, clicked = 0;
			checkbox.CheckChanged += (sender, value) => changed++;
			checkbox.Click += (sender, e) => clicked++;
			TestScreen screen = new TestScreen(button, checkbox);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				// The button has the lowest TabIndex, so it holds focus first; the tap then checks
				// the check box and moves focus to it.
				Assert.True(button.TpuFocused);
				screen.Tap(checkbox);
				Assert.True(checkbox.Checked);
				Assert.True(checkbox.TpuFocused);
				Assert.Equal(1, clicked);
				Press(host, enumKeys.Enter);
				Assert.False(checkbox.Checked);
				// Enter now reaches the check box and unchecks it: CheckChanged has fired twice,
				// while Click has fired only for the tap.
				Assert.Equal(2, changed);
			}
		}

		[Fact]
		public void RadioButtonChecksItselfAndUnchecksItsSiblings()
		{
			TpuRadioButton first = new TpuRadioButton { TabIndex = 1, Location = new Point(10, 10) };
			TpuRadioButton second = new TpuRadioButton { TabIndex = 2, Location = new Point(10, 40) };
			TestScreen screen = new TestScreen(first, second);
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				// The first radio button has TabIndex 1, so Enter checks it.
				Press(host, enumKeys.Enter);
				Assert.True(first.Checked);
				screen.Tap(second);
				Assert.True(second.Checked);
				Assert.False(first.Checked);
			}
		}

		[Fact]
		public void LabelShowsTheWindowBehindItAndItsSelection()
		{
			Color window = Color.FromArgb(10, 200, 30);
			TpuLabel opaque = new TpuLabel { Transparent = false, Location = new Point(10, 40) };
			TestScreen screen = new TestScreen(opaque);
			using (MainForm host = new MainForm(screen))
			{
				// The form is never shown; the colour is set after the host is built.
				screen.BackColor = window;
				Assert.True(HasColour(screen.Label, window));
				Assert.True(HasColour(opaque, window));
				screen.Label.Selected = true;
				Assert.True(HasColour(screen.Label, Color.Gold));
				// When selected, the label draws gold in place of the window's colour.
				Assert.False(HasColour(screen.Label, window));
			}
		}

		[Fact]
		public void PictureBoxStretchesOrCentresItsImageAndRepaintsOnScale()
		{
			// A plain red image, and an overlay that is magenta with a blue lower-right quarter.
			Bitmap red = new Bitmap(8, 8);
			using (Graphics graphics = Graphics.FromImage(red)) graphics.Clear(Color.Red);
			Bitmap overlay = new Bitmap(8, 8);
			using (Graphics graphics = Graphics.FromImage(overlay))
			{
				graphics.Clear(Color.Magenta);
				graphics.FillRectangle(Brushes.Blue, 4, 4, 4, 4);
			}
			TpuPictureBox picture = new TpuPictureBox { Bounds = new Rectangle(10, 10, 40, 40), Image = red };
			picture.ImageListOverlays.Images.Add(overlay);
			using (MainForm host = new MainForm(new TestScreen(picture)))
			{
				host.Show();
				int invalidated = 0;
				picture.Invalidated += (sender, e) => invalidated++;
				using (Bitmap bitmap = Draw(picture))
				{
					// Stretched from 8 to 40 pixels, a factor of 5, the blue quarter spans 20 to
					// 40, so (30,30) is blue.
					Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(30, 30).ToArgb());
				}
				picture.Scale = false;
				picture.SetScaleSize(10, 10);
				// Each of the two changes repaints once.
				Assert.Equal(2, invalidated);
				using (Bitmap bitmap = Draw(picture))
				{
					Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
					// Unstretched and centred in 40 pixels, the image covers the middle, roughly
					// 15 to 25, so (17,17) is red and the corner (1,1) is not.
					Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(17, 17).ToArgb());
				}
			}
		}

		[Fact]
		public void ProgressBarFillsToItsValueAndRepaintsWhenTheValueIsShown()
		{
			TpuProgressBar bar = new TpuProgressBar { Bounds = new Rectangle(10, 10, 102, 20), Value = 50 };
			using (MainForm host = new MainForm(new TestScreen(bar)))
			{
				host.Show();
				int invalidated = 0;
				bar.Invalidated += (sender, e) => invalidated++;
				using (Bitmap bitmap = Draw(bar))
				{
					Color filled = bitmap.GetPixel(20, 10), empty = bitmap.GetPixel(80, 10);
					// With value 50, column 20 lies in the filled, greener part, and column 80
					// lies in the grey, empty part where R equals G.
					Assert.True(filled.G > filled.R);
					Assert.Equal(empty.R, empty.G);
				}
				bar.ShowValue = true;
				// Turning ShowValue on repaints exactly once.
				Assert.Equal(1, invalidated);
				Assert.True(HasColour(bar, Color.WhiteSmoke));
			}
		}

		[Fact]
		public void RectangleDrawsItsStyleInItsColourAndRepaintsOnColour()
		{
			TpuRectangle rectangle = new TpuRectangle { Bounds = new Rectangle(10, 10, 100, 60), Text = "Title" };
			using (MainForm host = new MainForm(new TestScreen(rectangle)))
			{
				host.Show();
				int invalidated = 0;
				rectangle.Invalidated += (sender, e) => invalidated++;
				rectangle.Color = Color.Red;
				// Changing the colour repaints exactly once.
				Assert.Equal(1, invalidated);
				Assert.True(HasColour(rectangle, Color.Red));
				rectangle.Style = RectangleStyle.Rounded;
				using (Bitmap bitmap = Draw(rectangle))
				{
					Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(50, 30).ToArgb());
					// In the rounded style the centre stays white and the top edge at x=12 is
					// black.
					Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(12, 0).ToArgb());
				}
				rectangle.Style = RectangleStyle.Negative;
				// The negative style no longer draws the red colour.
				Assert.False(HasColour(rectangle, Color.Red));
			}
		}

		/// <summary>
		/// The first column of the thumb's light grey fill.
		/// </summary>
		private static int Thumb(TpuTrackBar trackBar)
		{
			// Scans the row 4 pixels above the middle (row 16 for a height of 40) and returns -1
			// when no light grey pixel is found.
			using (Bitmap bitmap = Draw(trackBar))
				for (int x = 0; x < bitmap.Width; x++)
					if (bitmap.GetPixel(x, trackBar.Height / 2 - 4).ToArgb() == Color.LightGray.ToArgb()) return x;
			return -1;
		}

		[Fact]
		public void TrackBarStepsByLeftAndRightAndMovesItsThumbFromMinimum()
		{
			TpuTrackBar trackBar = new TpuTrackBar { Bounds = new Rectangle(10, 10, 200, 40), TabIndex = 1, Minimum = 10, Maximum = 20, Value = 10 };
			int changedTo = 0, invalidated = 0;
			trackBar.ValueChanged += (sender, value) => changedTo = value;
			using (MainForm host = new MainForm(new TestScreen(trackBar)))
			{
				host.Show();
				int first = Thumb(trackBar);
				// At the Minimum, the thumb starts near the left edge, between columns 12 and 14.
				Assert.InRange(first, 12, 14);
				trackBar.Invalidated += (sender, e) => invalidated++;
				Press(host, enumKeys.Right, 2);
				Assert.Equal(12, trackBar.Value);
				Assert.Equal(12, changedTo);
				// Two Right presses step 10 to 12, with one repaint per step.
				Assert.Equal(2, invalidated);
				Assert.True(Thumb(trackBar) > first);
				Press(host, enumKeys.Left, 5);
				Assert.Equal(10, trackBar.Value);
				// Five Left presses from 12 stop at the Minimum of 10, and the thumb returns to
				// its first column.
				Assert.Equal(first, Thumb(trackBar));
			}
		}

		[Fact]
		public void ControlsPaintTheWindowsBackColorAndTheirFramesWhenDoubleBuffered()
		{
			Color window = Color.FromArgb(10, 200, 30);
			TpuTrackBar trackBar = new TpuTrackBar { Bounds = new Rectangle(10, 10, 200, 40) };
			TpuProgressBar bar = new TpuProgressBar { Bounds = new Rectangle(10, 60, 100, 20), BorderFrame = BorderFrame.Left, BorderPen = Pens.Red };
			TestScreen screen = new TestScreen(trackBar, bar);
			using (MainForm host = new MainForm(screen))
			{
				screen.BackColor = window;
				Assert.True(HasColour(trackBar, window));
				using (Bitmap bitmap = Draw(bar))
					Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 10).ToArgb());
			}
		}

		private static Skin.Skin Skin(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			// The Skin is built from the parsed document's root element.
			return new Skin.Skin(doc.DocumentElement);
		}

		[Fact]
		public void SkinLockBorderWidthComesFromItsXmlAndMissingSectionsKeepTheDefaults()
		{
			KeyControl control = new KeyControl(1, true);
			control.SetSkin(new Skin.Skin());
			Rectangle rc = new Rectangle(0, 0, 50, 30);
			control.DrawFocusBorder(null, ref rc);
			// The default lock border of 3 shrinks the 50 by 30 rectangle by 3 on each side,
			// giving 44 by 24 at (3,3).
			Assert.Equal(new Rectangle(3, 3, 44, 24), rc);

			control.SetSkin(Skin("<Skin><Colors><Controls LockBorderWidth=\"6\">" +
				"<Cursor Focused=\"false\" Selected=\"false\"/><Cursor Focused=\"false\" Selected=\"true\"/>" +
				"<Cursor Focused=\"true\" Selected=\"false\"/><Cursor Focused=\"true\" Selected=\"true\"/></Controls></Colors></Skin>"));
			rc = new Rectangle(0, 0, 50, 30);
			control.DrawFocusBorder(null, ref rc);
			// With LockBorderWidth 6, the rectangle becomes 50-12 by 30-12, so 38 by 18 at (6,6);
			// the four Cursor entries cover every focused and selected combination.
			Assert.Equal(new Rectangle(6, 6, 38, 18), rc);

			Skin.Skin empty = Skin("<Skin Name=\"Empty\"/>");
			Assert.Equal(Color.White.ToArgb(), empty.Form.BackColor.ToArgb());
			Assert.Equal(Orange.ToArgb(), empty.Controls.GetCursor(true, true).BackColor.ToArgb());
			// A skin with no sections keeps the defaults: a white form, an orange cursor and a
			// width of 3.
			Assert.Equal(3, empty.LockBorderWidth);
		}
	}
}
