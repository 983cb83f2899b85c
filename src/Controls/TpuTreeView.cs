/*
 * Draws a tree of TpuTreeViewItem rows and moves a single selection through it from the keyboard.
 * Painting walks m_Items depth-first and counts rows with a shared running position. Rows before
 * m_ScrollOffset are counted but not drawn, and the children of collapsed items are neither drawn
 * nor counted. Navigate changes m_Selection by finding the selected item's parent with a tree
 * search from the roots. It then calls EnsureVisible, whose GetLine counts rows in the same order
 * as painting so that m_ScrollOffset lines up with the drawn rows. Row height comes from
 * m_CharacterHeight, which is measured from the font in the constructor and again whenever Font is
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls {
    /// <summary>
    /// A basic TreeView implementation
    /// </summary>
    public class TpuTreeView : TpuControlBase {
        #region Construction

        /// <summary>
        /// Pixel width of one indentation level; it is also the width of the icon column and the
        /// size given to the image list.
        /// </summary>
        const int _IndicatorWidth = 16;
        /// <summary>
        /// Amount the square row cell is shrunk by to get the expand/collapse box.
        /// </summary>
        const int _CrossWidth = 8;
        const int _CellPadding = 0;
        List<TpuTreeViewItem> m_Items;
        TpuTreeViewItem m_Selection;
        bool m_Border;
        /// <summary>
        /// Row height in pixels, used by painting, by the cut-off test and by EnsureVisible.
        /// </summary>
        int m_CharacterHeight;
        /// <summary>
        /// Number of rows, counted in paint order, that are skipped at the top of the client area.
        /// </summary>
        int m_ScrollOffset;
        protected bool m_ReadOnly;

        public TpuTreeView() {
            m_bTpuCanFocus = true;
            m_Items = new List<TpuTreeViewItem>();
            m_ImageList = new System.Windows.Forms.ImageList();
            // Square images of the indicator width, so icons fill the icon column.
            m_ImageList.ImageSize = new Size(_IndicatorWidth, _IndicatorWidth);
            this.m_ScrollOffset = 0;
            Graphics g = CreateGraphics();
            // Height of "|" rounded up plus one pixel; for example, a measured 13.8 gives 14 + 1 =
            // 15 pixels per row.
            this.m_CharacterHeight = (int)Math.Ceiling(g.MeasureString("|", this.Font).Height) + 1;
            g.Dispose();
            m_StringFormat = new StringFormat();
            m_StringFormat.LineAlignment = StringAlignment.Center;

            // With no selection, the first Navigate call of any direction selects the first root.
            m_Selection = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get / Set property for the TpuTreeView font.
        /// </summary>
        public override Font Font {
            get { return base.Font; }
            set
            {
                // Row height is measured again with the same formula as the constructor, so
                // painting and scrolling both use the new font.
                base.Font = value;
                Graphics g = CreateGraphics();
                m_CharacterHeight = (int)Math.Ceiling(g.MeasureString("|", this.Font).Height) + 1;
                g.Dispose();
            }
        }

        public List<TpuTreeViewItem> Items {
            // Returns the list that painting and navigation walk, so any edit to it changes what
            // they see.
            get { return m_Items; }
        }

        /// <summary>
        ///     Used to get the currently selected TreeView node
        /// </summary>
        [Browsable(false)]
        public TpuTreeViewItem Selection {
            get
            {
                return this.m_Selection;
            }
            set
            {
                // Assigning the item that is already selected does not redraw and does not raise
                // SelectionChanged.
                if (this.m_Selection == value)
                    return;

                // Unlike Navigate, this setter does not call EnsureVisible, so the new selection
                // can be scrolled out of view.
                this.m_Selection = value;
                this.Redraw();
                this.FireSelectionChanged();
            }
        }

        /// <summary>
        /// Used to display / hide the border of the TpuTreeView
        /// </summary>
        public bool Border {
            get
            {
                return this.m_Border;
            }
            set
            {
                // No redraw here; the border appears or disappears on the next paint.
                this.m_Border = value;
            }
        }

        public bool ReadOnly
        {
            get { return this.m_ReadOnly; }
            set 
            {
                this.m_ReadOnly = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when the selected TreeView item is changed
        /// </summary>
        public event Handler<TpuTreeView, TpuTreeViewItem> SelectionChanged;

        /// <summary>
        /// Fires when the Enter key is pressed
        /// </summary>
        public event Handler<TpuTreeView> OnEnter;

        #endregion
        #region Drawing Code
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient) {
            // The base drawing runs first, then the tree is painted over it.
            base.DoDrawGraphics(e, rcClient);
            System.Drawing.Graphics gr = e.Graphics;
            DoPaintGrid(gr, rcClient);
        }

        System.Drawing.StringFormat m_StringFormat;

        System.Windows.Forms.ImageList m_ImageList;

        public System.Windows.Forms.ImageList ImageList {
            get { return this.m_ImageList; }
        }

        internal void DoPaintGrid(Graphics graphics, Rectangle rcClient) {
            // Running row index shared by reference across all roots and recursion levels, so rows
            // are numbered depth-first.
            int position = 0;

            int top = rcClient.Top;
            int left = rcClient.Left;
            // DrawRectangle covers width + 1 by height + 1 pixels, so shrinking by one keeps the
            // border inside the client area.
            rcClient.Width -= 1;
            rcClient.Height -= 1;

            // Read-only or disabled controls get a WhiteSmoke background instead of white.
            if (this.ReadOnly || !base.Enabled)
            {
                graphics.Clear(System.Drawing.Color.WhiteSmoke);
            }
            else
            {
                // Fill First with White
                graphics.Clear(System.Drawing.Color.White);
            }
            foreach (TpuTreeViewItem item in m_Items) {
                DoPaintTreeViewItem(item, graphics, rcClient, ref position, 0);
            }
            // The border is drawn last so that no row paints over it.
            if (m_Border)
                graphics.DrawRectangle(GdiProxy.BlackPen, rcClient);
        }

        private void DoPaintTreeViewItem(TpuTreeViewItem treeviewItem, Graphics graphics, Rectangle rcClient, ref int position, int depth) {
            // Rows above the scroll offset are not drawn, but position is still incremented for
            // them below.
            if (position >= m_ScrollOffset) {
                // Y is measured from zero rather than rcClient.Top; for example, position 7,
                // offset 5 and height 15 give 30.
                int vPos = (position - m_ScrollOffset) * this.m_CharacterHeight;
                Rectangle rcItem = rcClient;
                rcItem.Y = vPos;
                rcItem.X = _IndicatorWidth * depth;
                rcItem.Height = this.m_CharacterHeight;
                rcItem.Width = this.m_CharacterHeight;
                // Only items with children get a box; with a 15-pixel row the cell moves by
                // (15-8)>>1 = 3 on each axis and becomes 8 by 8.
                if (treeviewItem.Children.Count > 0) {
                    rcItem.X += (rcItem.Width - _CrossWidth) >> 1;
                    rcItem.Width -= _CrossWidth - 1;
                    rcItem.Y += (rcItem.Height - _CrossWidth) >> 1;
                    rcItem.Height -= _CrossWidth - 1;
                    graphics.DrawRectangle(GdiProxy.GrayPen, rcItem);
                    // The horizontal bar draws a minus sign; the vertical bar below turns it into
                    // a plus when the item is collapsed.
                    graphics.DrawLine(GdiProxy.BlackPen, rcItem.Left + 2, rcItem.Top + (rcItem.Height >> 1), rcItem.Right - 2, rcItem.Top + (rcItem.Height >> 1));
                    if (!treeviewItem.Expanded) {
                        graphics.DrawLine(GdiProxy.BlackPen, rcItem.Left + (rcItem.Width >> 1), rcItem.Top + 2, rcItem.Left + (rcItem.Width >> 1), rcItem.Bottom - 2);
                    }
                }
                rcItem.Width = _IndicatorWidth;
                // The icon column starts one indicator width to the right of the indentation, at
                // 16*depth + 16.
                rcItem.X = _IndicatorWidth * depth + rcItem.Width;
                // GetIcon returning -1 means no icon; the width is then set to zero so the text
                // starts at the icon column.
                if (treeviewItem.GetIcon() != -1) {
                    rcItem.Width = this.ImageList.ImageSize.Width;
                    rcItem.Y = vPos - 1;
                    rcItem.Height = this.ImageList.ImageSize.Width;
                    graphics.DrawImage(
                        this.ImageList.Images[treeviewItem.GetIcon()],
                        rcItem,
                        0, 0,
                        ImageList.ImageSize.Width, ImageList.ImageSize.Height,
                        GraphicsUnit.Pixel,
                        m_ImageAttributes
                    );
                }
                else
                    rcItem.Width = 0;
                // The text cell starts just after the icon, or at the icon column when there is
                // none, and is as wide as the client area.
                rcItem.Y = vPos - 1;
                rcItem.X = rcItem.X + rcItem.Width;
                rcItem.Width = rcClient.Width;
                rcItem.Height = m_CharacterHeight;
                // The selected row is filled with the skin cursor brush, which depends on focus,
                // or LightSteelBlue when there is no skin.
                if (m_Selection == treeviewItem) {
                    if (Skin != null) {
                        graphics.FillRectangle(Skin.Controls.GetCursor(this.m_bTpuFocused, true).BackgroundBrush, rcItem);
                    } else {
                        graphics.FillRectangle(
                            GdiProxy.LightSteelBlueBrush,
                            rcItem
                            );
                    }
                }
                // Text is centred vertically in the row because the constructor set LineAlignment
                // to Center.
                graphics.DrawString(
                    treeviewItem.Name,
                    Font,
                    GdiProxy.BlackBrush,
                    rcItem,
                    m_StringFormat
                    );

            }
            // Every visited item counts as one row, whether it was drawn or not.
            position++;
            // Stops descending once the next row's top is past the bottom; for example, with
            // 15-pixel rows and height 100 at offset 0, this happens after 7 rows because 105 >
            // 100.
            if ((position - m_ScrollOffset) * m_CharacterHeight > rcClient.Height)
                return;

            // Children of collapsed items are skipped, so they take no row numbers.
            if (treeviewItem.Children != null) {
                foreach (TpuTreeViewItem child in treeviewItem.Children) {
                    if (treeviewItem.Expanded)
                        DoPaintTreeViewItem(child, graphics, rcClient, ref position, depth + 1);
                }
            }
        }
        #endregion

        #region Handling of keyboard and mouse functions
        public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey) {
            // When the control is not focus-lockable, Up and Down return true without calling the
            // base handler.
            if (!this.m_bTpuFocusLockable) {
                switch (tpuKey.KeyData) {
                    case enumKeys.Up:
                    case enumKeys.Down:
                        // Don't give to much focus navigateon up/down key, rather let hostcontrol do the 
                        // navigation
                        return true;
                }
            }
            return base.OnTpuKeyDown(tpuKey);
        }
        /// <summary>
        /// Handles keyboard input to a TpuTreeview control.
        /// </summary>
        /// <param name="tpuKey">The key event intercepted by the parent control and forwarded to this child control.</param>
        /// <returns>True if the base class has completed the key operation and no further processing is needed / False to indicate further processing needed</returns>
        public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey) {

            // Invoke BaseClass implementation
            if (base.OnTpuKeyChar(tpuKey) && tpuKey.KeyData != enumKeys.Down && tpuKey.KeyData != enumKeys.Up) {
                return true;
            }


            // Up and Down reach this switch even when the base handler reports them as done; other
            // keys arrive only when it returns false.
            switch (tpuKey.KeyData) {
                case enumKeys.Left:
                    this.Navigate(NavigationDirection.Left);
                    break;
                case enumKeys.Right:
                    this.Navigate(NavigationDirection.Right);
                    break;
                case enumKeys.Up:
                    this.Navigate(NavigationDirection.Up);
                    break;
                case enumKeys.Down:
                    this.Navigate(NavigationDirection.Down);
                    break;
                case enumKeys.Enter:
                    // OnEnter gets only the control; handlers read Selection to find the item.
                    if (this.OnEnter != null) OnEnter(this);
                    break;
            }
            // Always reports that more processing is needed, even after a move.
            return false;
        }
        #endregion

        #region Recursive Navigation functions

        /// <summary>
        /// Gets the parent of the selected item. Recursive.
        /// </summary>
        /// <param name="item">The item which requires a parent.</param>
        /// <param name="list">The list of items to search within.</param>
        /// <returns>The parent of the selected item, if one exists.</returns>
        TpuTreeViewItem GetParent(TpuTreeViewItem item, IList<TpuTreeViewItem> list) {
            // Depth-first search from the given list; returns the first node whose Children
            // contains the item, or null for roots and for items not found.
            TpuTreeViewItem returnval = null;

            foreach (TpuTreeViewItem child in list) {
                if (child.Children.Contains(item))
                    return child;
                
                returnval = GetParent(item, child.Children);
                if (returnval != null)
                    return returnval;
            }
            return null;
        }

        /// <summary>
        /// Returns the parent TpuTreeViewItem of the supplied TpuTreeViewItem supplied.
        /// </summary>
        /// <param name="item">The item to find the parent of.</param>
        /// <returns></returns>
        public TpuTreeViewItem GetParent(TpuTreeViewItem item) {
            // Each call walks the tree from the roots, so its cost grows with the number of items.
            return GetParent(item, Items);
        }

        /// <summary>
        /// Only Up, Down, Left and Right are produced by the key handler; Home and End are reached
        /// only through direct Navigate calls.
        /// </summary>
        public enum NavigationDirection :int
        {
            Up=0,
            Down=1,
            Left=2,
            Right=3,
            Home=4,
            End=5
        }
        /// <summary>
        /// Navigate the TreeView like the arrow keys on the keyboard.
        /// </summary>
        public void Navigate(NavigationDirection direction) {
            TpuTreeViewItem newSelection;
            TpuTreeViewItem parent;
            int index;

            // An empty tree or a disabled control ignores navigation.
            if (this.m_Items.Count == 0)
                return;

            if (!this.Enabled)
                return;
            
            // The first move just selects the first root, without calling EnsureVisible.
            if (this.m_Selection == null) {
                this.m_Selection = this.m_Items[0];
                this.FireSelectionChanged();
                this.Redraw();
                return;
            }

            // The parent is found once before the switch; null means the selection is a root.
            parent = GetParent(this.m_Selection, this.m_Items);

            switch (direction) {
                case (NavigationDirection.Up):
                    if (parent == null) {
                        // Up from a root goes to the last visible row of the previous root; for
                        // example, with roots A and B, where A is expanded with children A1 and A2
                        // and A2 is collapsed, Up from B selects A2. The first root stays where it
                        // is.
                        index = m_Items.IndexOf(this.m_Selection);
                        if (index > 0) {
                            this.m_Selection = SelectInnerLast(m_Items[index - 1]);
                            this.FireSelectionChanged();
                        }
                    } else {
                        index = parent.Children.IndexOf(this.m_Selection);
                        if (index > 0) {
                            newSelection = parent.Children[index - 1];
                            newSelection = SelectInnerLast(newSelection);
                            if (this.m_Selection != newSelection) {
                                this.m_Selection = newSelection;
                                this.FireSelectionChanged();
                            }
                        } else {
                            // Up from a first child selects its parent.
                            this.m_Selection = parent;
                            this.FireSelectionChanged();
                        }
                    }
                    break;
                case (NavigationDirection.Down):
                    // Down goes into the first child when the selection is expanded, otherwise to
                    // the next sibling, otherwise to an ancestor's next sibling.
                    if (this.m_Selection.Expanded && this.m_Selection.Children.Count > 0) {
                        this.m_Selection = this.m_Selection.Children[0];
                        this.FireSelectionChanged();
                    } else if (parent == null) {
                        index = m_Items.IndexOf(this.m_Selection);
                        // Down on the last root does nothing.
                        if (index >= 0 && index < m_Items.Count - 1) {
                            this.m_Selection = m_Items[index + 1];
                            this.FireSelectionChanged();
                        }
                    } else {
                        index = parent.Children.IndexOf(this.m_Selection);
                        if (index >= 0 && index < parent.Children.Count - 1) {
                            this.m_Selection = parent.Children[index + 1];
                            this.FireSelectionChanged();
                        } else {
                            newSelection = SelectParentsNext(this.m_Selection);
                            if (newSelection != null && newSelection != this.m_Selection) {
                                this.m_Selection = newSelection;
                                this.FireSelectionChanged();
                            }
                        }
                    }
                    break;
                case (NavigationDirection.Left):
                    // Left collapses an expanded item without raising SelectionChanged; a
                    // collapsed root or leaf root jumps to the first root, and any other item
                    // moves to its parent.
                    if (this.m_Selection.Children.Count > 0 && this.m_Selection.Expanded) {
                        this.m_Selection.Expanded = false;
                    } else if (parent == null) {
                        this.m_Selection = this.m_Items[0];
                        this.FireSelectionChanged();
                    } else {
                        this.m_Selection = parent;
                        this.FireSelectionChanged();
                    }
                    break;
                case (NavigationDirection.Right):
                    // Right expands a collapsed item on the first press and enters its first child
                    // on the next; Right on a leaf does nothing.
                    if (this.m_Selection.Children.Count > 0 && !this.m_Selection.Expanded)
                       this.m_Selection.Expanded = true;
                    else if (this.m_Selection.Children.Count > 0) {
                                this.m_Selection = this.m_Selection.Children[0];
                                this.FireSelectionChanged();
                    }
                    break;
                case (NavigationDirection.Home):
                    if (this.m_Selection != m_Items[0]) {
                        this.m_Selection = m_Items[0];
                        this.FireSelectionChanged();
                    }
                    break;
                case (NavigationDirection.End):
                    // End selects the deepest last visible row of the last root, which is the last
                    // row painted.
                    newSelection = SelectInnerLast(m_Items[m_Items.Count - 1]);
                    if (this.m_Selection != newSelection) {
                        this.m_Selection = newSelection;
                        this.FireSelectionChanged();
                    }
                    break;
            }
            // Runs after every direction, including those that changed nothing, so scrolling and
            // repaint always happen.
            this.EnsureVisible(this.Selection);
            this.Redraw();

        }

        /// <summary>
        /// Climbs the ancestors until one has a next sibling; for example, with A containing A1, A1
        /// containing A1a, and then root B, calling it on A1a climbs to A and returns B. Returns
        /// null within the last root's subtree.
        /// </summary>
        private TpuTreeViewItem SelectParentsNext(TpuTreeViewItem item) {
            TpuTreeViewItem parent = GetParent(item, this.m_Items);
            int index;

            if (parent != null) {
                index = parent.Children.IndexOf(item);
                if (index >= 0 && index < parent.Children.Count - 1) {
                    return parent.Children[index + 1];
                } else {
                    return SelectParentsNext(parent);
                }
            } else {
                index = this.m_Items.IndexOf(item);
                if (index < m_Items.Count - 1) {
                    return this.m_Items[index + 1];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Follows the last child while it is expanded and has children, which gives the bottom
        /// visible row of the subtree.
        /// </summary>
        private TpuTreeViewItem SelectInnerLast(TpuTreeViewItem item) {
            TpuTreeViewItem treeViewItem = item;
            if (item.Children.Count > 0 && item.Expanded) {
                treeViewItem = SelectInnerLast(item.Children[item.Children.Count - 1]);
            }
            return treeViewItem;
        }
        #endregion

        #region Helper functions
        
        private void Redraw() {
            // When called from another thread, the redraw is queued to the control's thread with
            // BeginInvoke and this call returns at once.
            if (this.InvokeRequired) {
                this.BeginInvoke(new Handler(this.Redraw));
                return;
            }
            this.Refresh();
        }

        private void FireSelectionChanged() {
            // The event carries the current field value, which is the item just selected.
            if (SelectionChanged != null)
                SelectionChanged(this, this.m_Selection);
        }
        
        /// <summary>
        /// Scrolls so that the item's row lies inside the client area.
        /// </summary>
        private void EnsureVisible(TpuTreeViewItem item) {
            int line = -1;
            if (item == null || !GetLine(this.m_Items, ref line, item))
                return;
            // Whole rows that fit; for example, 100 / 15 = 6.
            int rows = ClientSize.Height / m_CharacterHeight;
            if (m_ScrollOffset > line)
                m_ScrollOffset = line;
            else if (m_ScrollOffset + rows < line + 1)
                m_ScrollOffset = line - rows + 1;
            // Keeps the offset from going below zero.
            if (m_ScrollOffset < 0)
                m_ScrollOffset = 0;
        }

        /// <summary>
        /// Counts the visible rows up to the target in paint order; false when it is not visible.
        /// </summary>
        private bool GetLine(IList<TpuTreeViewItem> items, ref int line, TpuTreeViewItem target) {
            // Counts items in pre-order and descends only into expanded items, as painting does;
            // on a hit, line holds the target's row. It returns false for an item under a
            // collapsed branch or not in the tree.
            foreach (TpuTreeViewItem item in items) {
                line++;
                if (item == target || (item.Expanded && GetLine(item.Children, ref line, target)))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
