/*
 * Builds a TestScreen, hands it to a MainForm host and checks what the host wires up. It covers
 * the title, texts and menu taken from the screen's resources, key scrolling inside a child
 * window, a language switch that reloads those texts, and where data initialization runs. Each
 * test disposes the host through using.
 */
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Resources;
using TpuExample;
using Xunit;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	/// <summary>
	/// A screen joined to the example's host as the program joins it.
	/// </summary>
	public class HostTests
	{
		[Fact]
		public void ScreenTakesTitleMenuAndTextsFromItsResourceFile()
		{
			TestScreen screen = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				Assert.Equal("Test screen", screen.GetWindowTitle());
				Assert.Equal("Label", screen.Label.Text);
				Assert.Equal("Hello", screen.GetString("Hello"));
				// An unknown key is expected to give back an empty string rather than throw.
				Assert.Equal("", screen.GetString("Unknown"));
				// Same, not Equal: the bar must hold the screen's own menu object, not a copy of
				// it.
				Assert.Same(screen.Menu, host.ShortcutBar.Menu);
				Assert.Equal("Two", host.ShortcutBar.Menu.GetSubItem(1).Text);
			}
		}

		[Fact]
		public void UpAndDownScrollTheChildWindowsText()
		{
			TestScreen screen = new TestScreen();
			ChildScreen child = new ChildScreen();
			using (MainForm host = new MainForm(screen))
			{
				host.Show();
				screen.TpuShowWindow(child);
				TpuTextBox text = child.Controls.OfType<TpuTextBox>().Single();
				// Only the side effect of drawing is wanted here, so the returned bitmap is
				// disposed at once.
				TestScreen.Draw(text).Dispose();
				TestScreen.Press(host, enumKeys.Down);
				// Down must move the position off zero, and one Up must bring it back to exactly
				// zero.
				Assert.True(text.ScrollBarV.Position > 0);
				TestScreen.Press(host, enumKeys.Up);
				Assert.Equal(0, text.ScrollBarV.Position);
			}
		}

		[Fact]
		public void LanguageChangeReloadsTextsAndMenu()
		{
			TestScreen screen = new TestScreen();
			Language changedTo = null;
			// Records the language the event reports, so the test can check that the event fired
			// with the new value.
			Handler<ResourceManager, Language> changed = (sender, language) => changedTo = language;
			ResourceManager.Instance.LanguageChanged += changed;
			using (MainForm host = new MainForm(screen))
			{
				try
				{
					host.Language = new Language("de");
					Assert.Equal(new Language("de"), changedTo);
					Assert.Equal("Beschriftung", screen.Label.Text);
					Assert.Equal("Hallo", screen.GetString("Hello"));
					Assert.Equal("Testbild", screen.GetWindowTitle());
					Assert.Equal("Eins", host.ShortcutBar.Menu.GetSubItem(0).Text);
				}
				finally
				{
					// Restored in finally so that ResourceManager.Instance, which the other tests
					// share, is back on English and the handler is removed even when an assertion
					// fails.
					host.Language = new Language("en");
					ResourceManager.Instance.LanguageChanged -= changed;
				}
				// Checked after the reset: switching back must reload the English label as well.
				Assert.Equal("Label", screen.Label.Text);
			}
		}

		[Fact]
		public void InitializeDataRunsOnTheWorkerAndItsResultReachesTheUiThread()
		{
			TestScreen screen = new TestScreen();
			using (MainForm host = new MainForm(screen))
			{
				// The result arrives later, so the test waits for it through PumpUntil and fails
				// if that reports false.
				Assert.True(TestScreen.PumpUntil(() => screen.FinishedData != null));
				Assert.Equal("data", screen.FinishedData);
				// The finishing step must run on the test's own thread, which acts as the UI
				// thread here, while initialization ran on another thread.
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, screen.FinishedThread);
				Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, screen.InitializeThread);
			}
		}
	}
}
