/*
 * Exercises the list-like controls, both alone and inside the example host. A bare PropertyGrid is
 * driven directly through Navigate, Edit and its modifyer list. TpuPropertyGrid, TpuTreeView and
 * TpuListBox are driven by TPU key presses through a MainForm. Grid and Tree build fixed item sets
 * that the assertions rely on, and selection events are collected into lists so that the exact
 * order of changes can be compared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Resources;
using TpuExample;
using Xunit;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.Tests.TestScreen;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	public enum Fruit
	{
		Apple, Pear
	}

	/// <summary>
	/// Property grids, tree view and list box.
	/// </summary>
	public class ListControlTests
	{
		/// <summary>
		/// The colour of the selection cursor; finding it in a drawing proves that the selection is
		/// shown.
		/// </summary>
		private static readonly Color Orange = Color.FromArgb(0xff, 0xa5, 0x00);

		/// <summary>
		/// A: A1, A2 (read-only); B; C.
		/// </summary>
		private static PropertyGrid Grid(List<ITpuPropertyItem> selections)
		{
			PropertyGrid grid = new PropertyGrid();
			grid.Size = new Size(300, 200);
			TpuPropertyItem a = new TpuPropertyItem("A", "a", "group");
			a.Children.Add(new TpuPropertyItem("A1", 1, "int"));
			a.Children.Add(new TpuPropertyItem("A2", 2, "int") { ReadOnly = true });
			grid.Items.Add(a);
			grid.Items.Add(new TpuPropertyItem("B", 3, "int"));
			grid.Items.Add(new TpuPropertyItem("C", "c", "string"));
			// Each selection change is appended, so a test can compare the whole sequence of
			// moves.
			grid.SelectionChanged += (sender, item) => selections.Add(item);
			return grid;
		}

		[Fact]
		public void PropertyGridNavigatesExpandsAndCollapses()
		{
			List<ITpuPropertyItem> selections = new List<ITpuPropertyItem>();
			PropertyGrid grid = Grid(selections);
			ITpuPropertyItem a = grid.Items[0];
			// Down selects A and Right expands it. A second Right steps into A1, Down reaches A2,
			// Down reaches B, and Up returns to A2. Left goes to the parent A, a second Left
			// collapses A, and End jumps to C.
			grid.Navigate(PropertyGridNavigationDirection.Down);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			Assert.True(a.Expanded);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Down);
			Assert.Equal("A2", grid.Selection.Name);
			grid.Navigate(PropertyGridNavigationDirection.Down);
			Assert.Equal("B", grid.Selection.Name);
			grid.Navigate(PropertyGridNavigationDirection.Up);
			grid.Navigate(PropertyGridNavigationDirection.Left);
			Assert.Same(a, grid.Selection);
			grid.Navigate(PropertyGridNavigationDirection.Left);
			Assert.False(a.Expanded);
			grid.Navigate(PropertyGridNavigationDirection.End);
			// Expanding and collapsing raise no selection change, so the list holds only the
			// moves; A2 appears twice because Up returned to it.
			Assert.Equal(new[] { "A", "A1", "A2", "B", "A2", "A", "C" }, selections.Select(item => item.Name));
		}

		[Fact]
		public void EnsureSelectionIsVisibleExpandsEveryParentAndScrollsToIt()
		{
			PropertyGrid grid = Grid(new List<ITpuPropertyItem>());
			// A short view, so reaching the deep item needs scrolling.
			grid.Size = new Size(300, 40);
			ITpuPropertyItem a = grid.Items[0], a2 = a.Children[1];
			TpuPropertyItem deep = new TpuPropertyItem("A21", 21, "int");
			a2.Children.Add(deep);
			// Down, Right, Right, Down, Right, Right: select A, expand it, A1, A2, expand A2, then
			// A21.
			grid.Navigate(PropertyGridNavigationDirection.Down);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Down);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			Assert.Same(deep, grid.Selection);
			// Collapsing both parents hides the selected item.
			a.Expanded = false;
			a2.Expanded = false;
			// Home and the same walk reopen the parents, which are then collapsed again before the
			// call under test.
			grid.Navigate(PropertyGridNavigationDirection.Home);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Down);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			grid.Navigate(PropertyGridNavigationDirection.Right);
			a.Expanded = false;
			a2.Expanded = false;
			// Must reopen every collapsed ancestor and scroll until the row lies within the view.
			grid.EnsureSelectionIsVisible();
			Assert.True(a.Expanded && a2.Expanded);
			Rectangle rect = grid.GetItemRect(deep);
			// Y may be -1, one pixel above the top; the row must end inside the grid's height.
			Assert.InRange(rect.Y, -1, grid.Height - rect.Height);
		}

		/// <summary>
		/// Records each Activate and Deactivate call together with the row rectangle seen at
		/// activation, so the test can check both the pairing and the placement. Its Type, int,
		/// matches items A1, A2 and B.
		/// </summary>
		private class Modifyer : ITpuPropertyItemModifyer
		{
			public readonly List<string> Calls = new List<string>();
			public event Handler<ITpuPropertyItemModifyer, string> OnMessage;
			public string Type { get { return "int"; } }
			public Rectangle Place;

			public void Activate(PropertyGrid propertyGrid, ITpuPropertyItem propertyItem)
			{
				Calls.Add("Activate " + propertyItem.Name);
				Place = propertyGrid.GetItemRect(propertyItem);
			}

			public void Deactivate(PropertyGrid propertyGrid)
			{
				Calls.Add("Deactivate");
			}
		}

		[Fact]
		public void EditingActivatesAndDeactivatesTheModifyerInPairsAtTheRow()
		{
			PropertyGrid grid = Grid(new List<ITpuPropertyItem>());
			grid.Size = new Size(300, 40);
			Modifyer modifyer = new Modifyer();
			grid.Modifyers.Add(modifyer);
			// Down selects A, End jumps to C and Up returns to B, the int row to edit.
			grid.Navigate(PropertyGridNavigationDirection.Down);
			grid.Navigate(PropertyGridNavigationDirection.End);
			grid.Navigate(PropertyGridNavigationDirection.Up);
			grid.Edit();
			Assert.True(grid.ModifyerActive);
			Assert.InRange(modifyer.Place.Y, -1, grid.Height - modifyer.Place.Height);
			// Moving the selection ends the edit, so the modifyer must be deactivated at once.
			grid.Navigate(PropertyGridNavigationDirection.Up);
			Assert.False(grid.ModifyerActive);
			// FinishEdit with no active edit must not deactivate a second time, so the calls stay
			// in pairs.
			grid.FinishEdit();
			Assert.Equal(new[] { "Activate B", "Deactivate" }, modifyer.Calls);
		}

		[Fact]
		public void TpuPropertyGridIsDrivenByTpuKeysAndShowsItsSelection()
		{
			TpuPropertyGrid grid = new TpuPropertyGrid();
			grid.Bounds = new Rectangle(0, 0, 300, 40);
			grid.TabIndex = 1;
			for (int i = 0; i < 6; i++)
			{
				// P0 holds a null value, which the grid must still accept and draw.
				grid.Items.Add(new TpuPropertyItem("P" + i, i == 0 ? null : (object)i, "int"));
			}
			List<string> selections = new List<string>();
			ITpuPropertyItem entered = null;
			grid.SelectionChanged += (sender, item) => selections.Add(item.Name);
			grid.OnEnter += (sender, item) => entered = item;
			using (MainForm host = new MainForm(new TestScreen(grid)))
			{
				Press(host, enumKeys.Down);
				Press(host, enumKeys.Down);
				// 0x100 is WM_KEYDOWN. Shift is sent first and Down second, both through the
				// host's PreProcessMessage, as the message loop would send them.
				Message shift = Message.Create(host.Handle, 0x100, (IntPtr)Keys.ShiftKey, IntPtr.Zero);
				Message down = Message.Create(host.Handle, 0x100, (IntPtr)Keys.Down, IntPtr.Zero);
				host.PreProcessMessage(ref shift);
				host.PreProcessMessage(ref down);
				// The two plain Downs select P1 and then P2; Shift+Down jumps straight to the last
				// item, P5.
				Assert.Equal(new[] { "P1", "P2", "P5" }, selections);
				Assert.True(HasColour(grid, Orange));
				Press(host, enumKeys.Enter);
				Assert.Equal("P5", entered.Name);
			}
		}

		[Fact]
		public void PropertyItemsWithANullValueShow()
		{
			// A group's value joins its children's values in brackets, separated by commas, with a
			// null child left empty: null and 2 give [,2].
			TpuPropertyValueItem group = new TpuPropertyValueItem("G", null, "group");
			group.Children.Add(new TpuPropertyValueItem("G1", null, "int"));
			group.Children.Add(new TpuPropertyValueItem("G2", 2, "int"));
			Assert.Equal("[,2]", group.Value);
			// A plain item keeps null as its value.
			Assert.Null(new TpuPropertyItem("N", null, "int").Value);
		}

		/// <summary>
		/// Items 0..19, item 0 with children 0.0 and 0.1 and the first image of the list.
		/// </summary>
		private static TpuTreeView Tree()
		{
			TpuTreeView tree = new TpuTreeView();
			tree.Bounds = new Rectangle(0, 0, 200, 60);
			tree.TabIndex = 1;
			// A solid green 16 by 16 icon. Only item 0 uses it (image index 0, the others -1), so
			// finding green shows that the image is drawn.
			Bitmap icon = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(icon)) graphics.Clear(Color.Green);
			tree.ImageList.Images.Add(icon);
			for (int i = 0; i < 20; i++)
			{
				tree.Items.Add(new TpuTreeViewItem(i.ToString(), i == 0 ? 0 : -1, -1, null));
			}
			tree.Items[0].Children.Add(new TpuTreeViewItem("0.0"));
			tree.Items[0].Children.Add(new TpuTreeViewItem("0.1"));
			return tree;
		}

		[Fact]
		public void TreeViewNavigatesWithKeysAndKeepsTheSelectionOnScreen()
		{
			TpuTreeView tree = Tree();
			List<string> selections = new List<string>();
			int entered = 0;
			tree.SelectionChanged += (sender, item) => selections.Add(item.Name);
			tree.OnEnter += sender => entered++;
			using (MainForm host = new MainForm(new TestScreen(tree)))
			{
				Assert.True(HasColour(tree, Color.Green));
				Press(host, enumKeys.Down);
				// Down selects item 0, and Left leaves it collapsed.
				Press(host, enumKeys.Left);
				Assert.False(tree.Items[0].Expanded);
				// Right expands item 0, and a second Right enters 0.0; ten Downs then pass 0.1 and
				// 1 to 9.
				Press(host, enumKeys.Right);
				Press(host, enumKeys.Right);
				Assert.Equal("0.0", tree.Selection.Name);
				for (int i = 0; i < 10; i++)
				{
					Press(host, enumKeys.Down);
				}
				Assert.Equal("9", tree.Selection.Name);
				// Item 9 lies far below the top of the 60 pixel tree, so the orange cursor is
				// drawn only if the tree scrolled to it.
				Assert.True(HasColour(tree, Orange));
				Press(host, enumKeys.Enter);
				Assert.Equal(1, entered);
				// Only the first five changes are compared, and the rest of the walk continues the
				// same way.
				Assert.Equal(new[] { "0", "0.0", "0.1", "1", "2" }, selections.Take(5));
			}
		}

		[Fact]
		public void ListBoxStepsWithLeftAndRightAndRaisesOnEnter()
		{
			TpuListBox list = new TpuListBox();
			list.Bounds = new Rectangle(0, 0, 200, 30);
			list.TabIndex = 1;
			list.AddFrom(new[] { "a", "b", "c" });
			int entered = -1;
			list.OnEnter += (sender, cursor) => entered = cursor;
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				// Right, Right, Left moves from a to b, on to c and back to b; OnEnter receives
				// the cursor index, 1.
				Press(host, enumKeys.Right);
				Press(host, enumKeys.Right);
				Press(host, enumKeys.Left);
				Assert.Equal("b", list.SelectedText);
				Press(host, enumKeys.Enter);
				Assert.Equal(1, entered);
			}
		}

		[Fact]
		public void ListBoxAddsTheItemsOfAQuery()
		{
			TpuListBox list = new TpuListBox { TabIndex = 1 };
			using (MainForm host = new MainForm(new TestScreen(list)))
			{
				// The query is added after the host is built, and only the one-letter texts must
				// appear.
				list.AddFrom(new[] { "a", "bb", "c" }.Where(text => text.Length == 1));
				Assert.Equal(new[] { "a", "c" }, list.Items.Select(item => item.Text));
			}
		}

		[Fact]
		public void ListBoxSelectsAndShowsItemsByIndexTagTextAndEnum()
		{
			TpuListBox list = new TpuListBox();
			list.Size = new Size(200, 30);
			// Entry texts come from the resources of the enum type: Apple shows as "Red apple",
			// while Pear keeps its name.
			list.FillEnumEntries(typeof(Fruit), ResourceManager.Instance.LoadResources(typeof(Fruit)));
			Assert.Equal(new[] { "Red apple", "Pear" }, list.Items.Select(item => item.Text));
			// Reading Handle creates the window; in WinForms, Invalidated is raised only once a
			// handle exists.
			IntPtr handle = list.Handle;
			int invalidated = 0;
			list.Invalidated += (sender, e) => invalidated++;

			// Each call returns the selected index: Pear is 1 and Apple 0.
			Assert.Equal(1, list.SetEnumSelection(Fruit.Pear));
			Assert.Equal(0, list.SelectTag(Fruit.Apple));
			Assert.Equal(Fruit.Apple, list.GetEnumEntry<Fruit>(list.Cursor));
			list.Cursor = 1;
			Assert.Equal("Pear", list.SelectedText);
			// The text is matched regardless of case, so "red apple" selects index 0.
			list.SelectedText = "red apple";
			Assert.Equal(0, list.Cursor);
			// The four selection changes above must request at least four repaints.
			Assert.True(invalidated >= 4);
		}

		[Fact]
		public void TapGivesTheListBoxTpuFocus()
		{
			KeyControl first = new KeyControl(1, false);
			TpuListBox list = new TpuListBox();
			list.TabIndex = 2;
			TestScreen screen = new TestScreen(first, list);
			using (MainForm host = new MainForm(screen))
			{
				// A tap must move TPU focus to the list and away from the other control.
				screen.Tap(list);
				Assert.True(list.TpuFocused);
				Assert.False(first.TpuFocused);
			}
		}
	}
}
