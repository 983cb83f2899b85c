/*
 * Each test puts controls on a TestScreen, hosts it in the example's MainForm, and drives it with
 * Press or direct calls. Results are checked through control state, host.Status, or bitmaps
 * compared with Draw, Same and HasColour. The log test feeds two logs overlapping lines and
 * compares their oldest views. The pad edit tests trace editing, caret blinking, password drawing
 * and arrow events. The selector tests step digit cells against ValidationRange and
 * ValidationRegularExpression entries, whose warnings land in the host status line.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TpuExample;
using Xunit;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.TestScreen;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// Log, pad edit, selector and validation inside a screen of the example's host.
	/// </summary>
	public class EditTests
	{
		[Fact]
		public void LogScrollsItsHistoryByUpAndDownInAWindowAndKeepsLogSizeLines()
		{
			// The list holds one solid red 16x16 image at index 0, so the red check at 34 shows
			// the log drew an icon from it.
			ImageList icons = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
			Bitmap red = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(red)) graphics.Clear(Color.Red);
			icons.Images.Add(red);
			TpuLog all = new TpuLog { TabIndex = 1, History = true, BackColor = Color.Black, ImageList = icons };
			TpuLog kept = new TpuLog { TabIndex = 2, Top = 100, History = true, BackColor = Color.Black, ImageList = icons };
			TestScreen screen = new TestScreen(all, kept);
			using (MainForm host = new MainForm(screen))
			{
				for (int i = 0; i < all.LogSize + 50; i++)
				{
					// The second argument alternates between -1 for even i and 0 for odd i.
					all.Log("Line " + i, i % 2 - 1);
					if (i >= 50) kept.Log("Line " + i, i % 2 - 1);
				}
				Assert.True(HasColour(all, Color.Red));
				Bitmap newest = Draw(all);
				// all has TabIndex 1, so it holds the focus and takes the Up press; one step back
				// changes the drawing, and Down returns to the newest view.
				Press(host, enumKeys.Up);
				Assert.True(all.TpuFocused);
				Assert.False(Same(newest, Draw(all)));
				Press(host, enumKeys.Down);
				Assert.True(Same(newest, Draw(all)));

				// These presses scroll all to its oldest line; kept is then focused and scrolled
				// by LogSize, so equal drawings at 45 hold only if all dropped its first 50 lines.
				Press(host, enumKeys.Up, all.LogSize + 50);
				screen.TpuFocusControl(kept);
				Press(host, enumKeys.Up, all.LogSize);
				Assert.True(Same(Draw(all), Draw(kept)));
			}
		}

		[Fact]
		public void PadEditEditsWithABlinkingCaretAndRaisesItsKeyEvents()
		{
			TpuPadEdit pad = new TpuPadEdit { Bounds = new Rectangle(10, 10, 200, 30), TabIndex = 1, Text = "12", SelectionArrows = true };
			List<string> events = new List<string>();
			pad.OnEnter += sender => events.Add("Enter");
			pad.OnSelectPrevious += sender => events.Add("Previous");
			pad.OnSelectNext += sender => events.Add("Next");
			using (MainForm host = new MainForm(new TestScreen(pad)))
			{
				host.Show();
				pad.ActivatePad(true);
				// Waiting for the caret to go off and then on again shows it blinks while the pad
				// is active.
				Assert.True(PumpUntil(() => !pad.m_bCursorOn));
				Assert.True(PumpUntil(() => pad.m_bCursorOn));
				// The expected "479" traces as: "7" replaces "12", Home then "4" gives "47", End
				// then "89" gives "4789", Left puts the caret before "9", and DeleteChar removes
				// the "8" to its left.
				pad.InsertString("7");
				pad.CursorMove(TpuPadEdit.CursorMoveDirection.Home);
				pad.InsertString("4");
				pad.CursorMove(TpuPadEdit.CursorMoveDirection.End);
				pad.InsertString("89");
				pad.CursorMove(TpuPadEdit.CursorMoveDirection.Left);
				pad.DeleteChar();
				Assert.Equal("479", pad.Text);
				pad.ActivatePad(false);

				// "479" has three characters, so its masked drawing must match the plain text
				// "***".
				pad.Password = true;
				Bitmap hidden = Draw(pad);
				pad.Password = false;
				pad.Text = "***";
				Assert.True(Same(hidden, Draw(pad)));

				// With SelectionArrows set, Left raises OnSelectPrevious, Right raises
				// OnSelectNext and Enter raises OnEnter, in press order.
				Press(host, enumKeys.Left);
				Press(host, enumKeys.Right);
				Press(host, enumKeys.Enter);
				Assert.Equal(new[] { "Previous", "Next", "Enter" }, events);
			}

			// With no validators any value passes; once both are added a value must match each
			// expression, so "47a" fails the digits rule and "4790" fails the length of 1 to 3.
			TpuPadEdit.TpuPadEditValidator validator = new TpuPadEdit.TpuPadEditValidator();
			Assert.True(validator.ValidateValue("anything"));
			validator.Validators.Add(new TpuPadEdit.TpuPadEditValidator.Validator { Expression = "^[0-9]+$" });
			validator.Validators.Add(new TpuPadEdit.TpuPadEditValidator.Validator { Expression = "^.{1,3}$" });
			Assert.True(validator.ValidateValue("479"));
			Assert.False(validator.ValidateValue("47a"));
			Assert.False(validator.ValidateValue("4790"));
		}

		[Fact]
		public void SelectorLockedByEnterStepsItsCellsThroughValidation()
		{
			TpuSelector selector = new TpuSelector { Bounds = new Rectangle(10, 10, 120, 60), TabIndex = 1 };
			selector.ValidationEntries.Add(new ValidationRange(0, 2000, "Too big"));
			List<string> values = new List<string>();
			selector.ValueChanged += (sender, value) => values.Add(value);
			TestScreen screen = new TestScreen(selector, new TpuButton { TabIndex = 2, Top = 80 });
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				// Keys are sent only after data initialization finished and the busy message
				// cleared.
				Assert.True(PumpUntil(() => screen.FinishedData != null && host.Status == ""));
				// Left picks a digit cell and Enter locks it. Up then gives 1000, Right moves one
				// cell, and two Ups give 1100 and 1200.
				Press(host, enumKeys.Left);
				Press(host, enumKeys.Enter);
				Assert.True(selector.TpuFocusLocked);
				Press(host, enumKeys.Up);
				Press(host, enumKeys.Right);
				Press(host, enumKeys.Up, 2);
				Assert.Equal("1200", selector.Value);
				// Back on the first cell, Up would make 2200, above 2000, so the value stays 1200
				// and the warning shows, while ValueChanged still reports 1200; Down then gives
				// 0200 and clears the status.
				Press(host, enumKeys.Left);
				Press(host, enumKeys.Up);
				Assert.Equal("1200", selector.Value);
				Assert.Equal("Warning: Too big", host.Status);
				Press(host, enumKeys.Down);
				Assert.Equal("0200", selector.Value);
				Assert.Equal("", host.Status);
				Assert.Equal(new[] { "1000", "1100", "1200", "1200", "0200" }, values);

				Press(host, enumKeys.Left);
				int invalidated = 0;
				selector.Invalidated += (sender, e) => invalidated++;
				// Setting a shorter value from code repaints exactly once, and Up then steps its
				// last digit from 12 to 13.
				selector.Value = "12";
				Assert.Equal(1, invalidated);
				Press(host, enumKeys.Up);
				Assert.Equal("13", selector.Value);
				Press(host, enumKeys.Enter);
				Assert.False(selector.TpuFocusLocked);
			}
		}

		[Fact]
		public void ValidationShowsTheResourceStringOrTheTextAndHidesTheWarning()
		{
			TpuSelector selector = new TpuSelector { Bounds = new Rectangle(10, 10, 120, 60), TabIndex = 1 };
			TestScreen screen = new TestScreen(selector);
			using (MainForm host = new MainForm(screen))
			{
				Assert.True(PumpUntil(() => screen.FinishedData != null && host.Status == ""));
				string value = "47";
				int index = 0;
				// The shown text comes from screen.Texts under the key "Digits", prefixed with
				// "Warning: ".
				selector.ValidationEntries.Add(new ValidationRegularExpression("^[0-3]*$", "Digits", screen.Texts));
				Assert.False(selector.RequestChange(ref value, ref index));
				Assert.Equal("Warning: Digits 0 to 3 only", host.Status);
				value = "3";
				Assert.True(selector.RequestChange(ref value, ref index));
				Assert.Equal("", host.Status);

				// This range entry has no text, so rejecting "3" (above 2) clears the earlier
				// message instead of showing a warning; a non-number fails the range as well.
				selector.ValidationEntries.Add(new ValidationRange(0, 2));
				host.TpuShowMessage("earlier");
				Assert.False(selector.RequestChange(ref value, ref index));
				Assert.Equal("", host.Status);
				Assert.False(new ValidationRange(0, 2).Validate("x"));
			}
		}

		[Fact]
		public void PadEditRepaintsATextSetFromCode()
		{
			TpuPadEdit pad = new TpuPadEdit { Bounds = new Rectangle(10, 10, 200, 30), TabIndex = 1 };
			using (MainForm host = new MainForm(new TestScreen(pad)))
			{
				host.Show();
				int invalidated = 0;
				pad.Invalidated += (sender, e) => invalidated++;
				pad.Text = "12";
				Assert.Equal(1, invalidated);
			}
		}

		[Fact]
		public void PadEditShowsTheEndOfALongTextBetweenItsArrows()
		{
			TpuPadEdit pad = new TpuPadEdit { Bounds = new Rectangle(10, 10, 260, 30), TabIndex = 1, SelectionArrows = true };
			using (MainForm host = new MainForm(new TestScreen(pad)))
			{
				host.Show();
				// This 30-pixel square at the right end of the 260-pixel-wide pad holds the right
				// arrow; its pixels on the empty pad are the reference.
				Rectangle arrow = new Rectangle(230, 0, 30, 30);
				Bitmap empty = Draw(pad).Clone(arrow, PixelFormat.Format32bppArgb);
				pad.Text = new string('1', 30) + "2";
				pad.CursorMove(TpuPadEdit.CursorMoveDirection.End);
				Bitmap two = Draw(pad);
				// After End on 31 characters the arrow area is unchanged, so the text does not
				// draw over it; changing only the last character then changes the drawing, so the
				// end is in view.
				Assert.True(Same(empty, two.Clone(arrow, PixelFormat.Format32bppArgb)));
				pad.Text = new string('1', 30) + "3";
				Assert.False(Same(two, Draw(pad)));
			}
		}
	}
}
