/*
 * Paints a tree of ITpuPropertyItem rows as a grid. Each row has a left indicator strip, a name
 * column, a value column and an optional type column, and the control lets the user select,
 * expand, navigate and edit rows. Every row-based routine repeats the same walk, which counts the
 * roots and the children of expanded items in pre-order as a running row index and subtracts
 * m_ScrollOffset; this includes painting, hit-testing, GetItemRect and EnsureVisible. Editing is
 * delegated to registered modifiers: Edit activates the first one whose Type matches the selection
 * and forwards its messages, and FinishEdit detaches and deactivates it. Redraw invalidates the
 * control and raises RedrawOrdered so a host can repaint too.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Controls {
    using DRAVEVIO.Robotics.Paint;
    using DRAVEVIO.Robotics.Paint.Logging;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class PropertyGrid : Control {
        /// <summary>
        /// Parameterless callback type used only by the RedrawOrdered event, which Redraw raises
        /// after invalidating.
        /// </summary>
        internal delegate void Handler();

        /// <summary>
        /// Width of the name column in pixels. After CalculateColumnWidths it already includes the
        /// indent of the deepest measured item, and the value column gets whatever width is left
        /// over.
        /// </summary>
        private int m_WidthName = 100;
        private int m_WidthType = 100;
        /// <summary>
        /// Width of the left strip. OnClick treats any click with X at or below this value as an
        /// expand/collapse toggle rather than a selection.
        /// </summary>
        private const int _IndicatorWidth = 16;
        private const int _CellPadding = 2;
        /// <summary>
        /// Pixels of indent per nesting level. The same value is used when measuring names and when
        /// drawing them, so the measured widths fit the drawn text.
        /// </summary>
        private const int _TabbingSpace = 10;
        private const int _ExpanderPadding = 3;
        private const int _ExpanderCrossPadding = 3;
        private bool m_Border;
        /// <summary>
        /// These pens and brushes are static, so the first grid constructed creates them and every
        /// later instance shares them. Only the selection brush is per instance, because
        /// SelectionColor can change it.
        /// </summary>
        private static Pen m_BlackPen;
        private static Brush m_BlackBrush;
        private static Brush m_GrayBrush;
        private static Brush m_brushBorderColor;
        private static Pen m_penBorderColor;
        private Brush m_brushSelectionBackGround;
        private static Brush m_brushWhite;
        private Color m_SelectionColor;
        private bool m_bAlwaysShowCursor;
        private bool m_WholeLineSelect;
        private bool m_bShowTypeColumn;
        /// <summary>
        /// Currently selected item, or null until a click, Navigate, SelectRoot or
        /// EnsureSelectionIsVisible assigns one.
        /// </summary>
        private ITpuPropertyItem m_Selection;
        private Handler<PropertyGrid, ITpuPropertyItem> m_SelectionChanged;
        protected bool m_ReadOnly;
        private List<ITpuPropertyItem> m_lstPropertyItems;
        /// <summary>
        /// Modifier currently editing the selection, or null. Edit sets it, FinishEdit clears it,
        /// and ModifyerActive reports whether it is set.
        /// </summary>
        private ITpuPropertyItemModifyer m_ActiveModifyer;
        private List<ITpuPropertyItemModifyer> m_lstModifyers;
        private Handler<PropertyGrid, ITpuPropertyItem, ITpuPropertyItemModifyer> m_ModifyerActivated;
        private StringFormat m_StringFormat;
        /// <summary>
        /// Height of one text line plus one pixel. Rows are drawn at this height plus 4, and that
        /// sum is the row pitch used by painting, hit-testing and scrolling.
        /// </summary>
        private int m_CharacterHeight;
        /// <summary>
        /// Number of rows hidden above the top edge, counted in rows rather than pixels.
        /// </summary>
        private int m_ScrollOffset;
        private Handler<PropertyGrid> m_FinishEdit;
        private Handler<ITpuPropertyItemModifyer, string> m_OnModifyerMessage;
        private Handler m_RedrawOrdered;

        internal event Handler RedrawOrdered {
            add {
                this.m_RedrawOrdered = (Handler)Delegate.Combine(this.m_RedrawOrdered, value);
            }
            remove {
                this.m_RedrawOrdered = (Handler)Delegate.Remove(this.m_RedrawOrdered, value);
            }
        }

        /// <summary>
        /// The constructor measures the "|" glyph in the current Font to derive the row height,
        /// creates the shared drawing objects on first use, and sets up a single-line string
        /// format.
        /// </summary>
        public PropertyGrid() {
            this.m_bShowTypeColumn = true;
            this.m_WidthName = 100;
            this.m_ScrollOffset = 0;
            this.m_ReadOnly = false;
            Graphics graphics = base.CreateGraphics();
            // Worked example: a measured height of 13.6 becomes ceil 14 plus 1, so
            // m_CharacterHeight is 15 and the row pitch is 19 pixels.
            this.m_CharacterHeight = (((int)Math.Ceiling(graphics.MeasureString("|", base.Font).Height)) + 1);
            graphics.Dispose();
            this.m_lstPropertyItems = new List<ITpuPropertyItem>();
            this.m_lstModifyers = new List<ITpuPropertyItemModifyer>();
            this.m_Selection = null;
            this.m_ActiveModifyer = null;
            this.m_bAlwaysShowCursor = false;
            this.m_WholeLineSelect = false;
            this.m_SelectionColor = Color.LightBlue;
            this.m_Border = false;
            if(m_BlackPen == null) {
                m_BlackPen = new Pen(Color.Black);
            }
            if(m_BlackBrush == null) {
                m_BlackBrush = new SolidBrush(Color.Black);
            }
            if(m_GrayBrush == null) {
                m_GrayBrush = new SolidBrush(Color.Gray);
            }
            if(m_brushBorderColor == null) {
                m_brushBorderColor = new SolidBrush(Color.LightGray);
            }
            if(m_penBorderColor == null) {
                m_penBorderColor = new Pen(Color.LightGray);
            }
            // The selection brush is created per instance from the initial LightBlue color; the
            // SelectionColor setter disposes and replaces it.
            this.m_brushSelectionBackGround = new SolidBrush(this.m_SelectionColor);
            if(m_brushWhite == null) {
                m_brushWhite = new SolidBrush(Color.White);
            }
            // NoWrap combined with centred line alignment keeps every cell to one line that is
            // vertically centred within its rectangle.
            this.m_StringFormat = new StringFormat(StringFormatFlags.NoWrap);
            this.m_StringFormat.LineAlignment = StringAlignment.Center;
            this.m_StringFormat.Alignment = StringAlignment.Near;
        }

        /// <summary>
        /// Walks every item, including the children of collapsed items, to find the widest indented
        /// name and the widest type. It then adds a 4 pixel margin to each. A column keeps its
        /// previous width when nothing was measured, for example when the list is empty.
        /// </summary>
        public void CalculateColumnWidths() {
            int widthName = 0;
            int widthType = 0;
            int depth = 0;
            Graphics graphics = base.CreateGraphics();
            foreach(ITpuPropertyItem iTpuPropertyItem in this.m_lstPropertyItems) {
                this.CalculateColumnWidths(iTpuPropertyItem, depth, ref widthName, ref widthType, graphics);
            }
            graphics.Dispose();
            if(widthName > 0) {
                this.m_WidthName = widthName + 4;
            }
            if(widthType > 0) {
                this.m_WidthType = widthType + 4;
            }
            this.Redraw();
        }

        /// <summary>
        /// Recursive helper that raises widthName and widthType to the largest value seen. Items
        /// with a null Type or null Children are skipped for that part only.
        /// </summary>
        private void CalculateColumnWidths(ITpuPropertyItem iPropertyItem, int depth, ref int widthName, ref int widthType, Graphics graphics) {
            // Worked example: a name measuring 60 pixels at depth 2 counts as 60 + 2 * 10 = 80
            // pixels.
            int width = (int)Math.Ceiling(graphics.MeasureString(iPropertyItem.Name, base.Font).Width) + (depth * PropertyGrid._TabbingSpace);
            if(width > widthName) {
                widthName = width;
            }
            if(iPropertyItem.Type != null) {
                width = (int)Math.Ceiling(graphics.MeasureString(iPropertyItem.Type, base.Font).Width);
                if(width > widthType) {
                    widthType = width;
                }
            }
            if(iPropertyItem.Children != null) {
                foreach(ITpuPropertyItem iTpuPropertyItem in iPropertyItem.Children) {
                    this.CalculateColumnWidths(iTpuPropertyItem, depth + 1, ref widthName, ref widthType, graphics);
                }
            }
        }

        /// <summary>
        /// Paints onto a caller-supplied surface and rectangle without invalidating the control,
        /// using the same routine as OnPaint.
        /// </summary>
        public void Redraw(Graphics graphics, Rectangle rcClient) {
            this.DoPaintGrid(graphics, rcClient);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            this.DoPaintGrid(e.Graphics, base.ClientRectangle);
        }

        /// <summary>
        /// Clears the surface, then paints each root recursively while all calls share one row
        /// counter. The border is drawn last so it lies on top of the cells.
        /// </summary>
        internal void DoPaintGrid(Graphics graphics, Rectangle rcClient) {
            int position = 0;
            // A read-only or disabled grid gets a WhiteSmoke background instead of white.
            if(this.ReadOnly || !base.Enabled) {
                graphics.Clear(System.Drawing.Color.WhiteSmoke);
            } else {
                graphics.Clear(Color.White);
            }
            foreach(ITpuPropertyItem iTpuPropertyItem in this.m_lstPropertyItems) {
                this.DoPaintGridItem(iTpuPropertyItem, graphics, rcClient, ref position, 0);
            }
            if(this.m_Border) {
                graphics.DrawRectangle(m_BlackPen, rcClient);
            }
        }

        /// <summary>
        /// Paints one row and then its visible children. position is the running row index. Rows
        /// above m_ScrollOffset are not drawn but are still counted, so the rows after them land at
        /// the right height.
        /// </summary>
        private void DoPaintGridItem(ITpuPropertyItem iPropertyItem, Graphics graphics, Rectangle rcClient, ref int position, int depth) {
            Brush brush;
            // Text is gray when the grid is read-only or disabled, or when the item itself is
            // read-only.
            if(this.ReadOnly || !base.Enabled || iPropertyItem.ReadOnly) {
                brush = m_GrayBrush;
            } else {
                brush = m_BlackBrush;
            }
            if(position >= this.m_ScrollOffset) {
                // Worked example: with a row pitch of 19, position 5 and a scroll offset of 2, the
                // row top is (5 - 2) * 19 = 57.
                int y = (position - this.m_ScrollOffset) * (this.m_CharacterHeight + 4);
                Rectangle rect = rcClient;
                rect.Y = y;
                rect.Height = this.m_CharacterHeight + 4;
                rect.Width = PropertyGrid._IndicatorWidth;
                // The indicator strip and name cell show the selection color only in
                // WholeLineSelect mode. The value and type cells show it whenever the item is
                // selected. All of these also require the control to be enabled and either focused
                // or in AlwaysShowCursor mode.
                if(((base.Enabled && this.WholeLineSelect) && (this.m_Selection == iPropertyItem)) && (this.m_bAlwaysShowCursor || base.Focused)) {
                    graphics.FillRectangle(this.m_brushSelectionBackGround, rect);
                } else {
                    graphics.FillRectangle(m_brushBorderColor, rect);
                }
                // Cell rectangles start one pixel higher, so the bottom border of one row and the
                // top border of the next fall on the same line.
                rect.Y = y - 1;
                rect.X = PropertyGrid._IndicatorWidth;
                rect.Width = this.m_WidthName;
                if(((base.Enabled && this.WholeLineSelect) && (this.m_Selection == iPropertyItem)) && (this.m_bAlwaysShowCursor || base.Focused)) {
                    graphics.FillRectangle(this.m_brushSelectionBackGround, rect);
                } else {
                    graphics.FillRectangle(iPropertyItem.BackgroundBrush, rect);
                }
                graphics.DrawRectangle(m_penBorderColor, rect);
                rect.Y = y + PropertyGrid._CellPadding;
                rect.Height = this.m_CharacterHeight;
                // Name text moves right by depth * 10 and its width shrinks by the same amount, so
                // indented text still ends at the name column's edge.
                rect.X = PropertyGrid._IndicatorWidth + PropertyGrid._CellPadding + (depth * PropertyGrid._TabbingSpace);
                rect.Width = this.m_WidthName - (depth * PropertyGrid._TabbingSpace);
                if(iPropertyItem.Name != null) {
                    graphics.DrawString(iPropertyItem.Name, base.Font, brush, rect, this.m_StringFormat);
                }
                rect.Height = this.m_CharacterHeight + 4;
                rect.Y = y - 1;
                rect.X = PropertyGrid._IndicatorWidth + this.m_WidthName;
                // The value cell takes the remaining width. Worked example: a client width of 400
                // with name and type columns of 100 each leaves 400 - 16 - 100 - 100 = 184 pixels.
                rect.Width = (rcClient.Width - PropertyGrid._IndicatorWidth) - this.m_WidthName;
                if(this.m_bShowTypeColumn) {
                    rect.Width -= this.m_WidthType;
                }
                if((base.Enabled && (this.m_Selection == iPropertyItem)) && (this.m_bAlwaysShowCursor || base.Focused)) {
                    graphics.FillRectangle(this.m_brushSelectionBackGround, rect);
                } else {
                    graphics.FillRectangle(iPropertyItem.BackgroundBrush, rect);
                }
                graphics.DrawRectangle(m_penBorderColor, rect);
                rect.Y = y + PropertyGrid._CellPadding;
                rect.Height = this.m_CharacterHeight;
                rect.X = PropertyGrid._IndicatorWidth + PropertyGrid._CellPadding + this.m_WidthName;
                rect.Width = (rcClient.Width - PropertyGrid._IndicatorWidth) - this.m_WidthName;
                if(this.m_bShowTypeColumn) {
                    rect.Width -= this.m_WidthType;
                }
                // The value is shown through ToString. A null value leaves the cell empty but
                // still filled and bordered.
                if(iPropertyItem.Value != null) {
                    graphics.DrawString(iPropertyItem.Value.ToString(), base.Font, brush, rect, this.m_StringFormat);
                }
                if(this.m_bShowTypeColumn) {
                    rect.Height = this.m_CharacterHeight + 4;
                    rect.Y = y - 1;
                    // The type column is anchored to the right edge of the client rectangle rather
                    // than placed after the value column.
                    rect.X = rcClient.Right - this.m_WidthType;
                    rect.Width = this.m_WidthType;
                    if((base.Enabled && (this.m_Selection == iPropertyItem)) && (this.m_bAlwaysShowCursor || base.Focused)) {
                        graphics.FillRectangle(this.m_brushSelectionBackGround, rect);
                    } else {
                        graphics.FillRectangle(iPropertyItem.BackgroundBrush, rect);
                    }
                    graphics.DrawRectangle(m_penBorderColor, rect);
                    rect.Y = y + PropertyGrid._CellPadding;
                    rect.Height = this.m_CharacterHeight;
                    rect.X = (rcClient.Right - this.m_WidthType) + PropertyGrid._CellPadding;
                    if(iPropertyItem.Type != null) {
                        graphics.DrawString(iPropertyItem.Type, base.Font, brush, rect, this.m_StringFormat);
                    }
                }
                // An expander is drawn only for items with at least one child. It is a 10 by 10
                // box at X = 3 inside the indicator strip with a horizontal bar, and the vertical
                // bar is added only while the item is collapsed, so collapsed items show a plus
                // and expanded items a minus.
                if((iPropertyItem.Children != null) && (iPropertyItem.Children.Count > 0)) {
                    rect.X = PropertyGrid._ExpanderPadding;
                    rect.Width = 10;
                    rect.Height = rect.Width;
                    // Worked example: with m_CharacterHeight 15, the box is offset (15 - 10) >> 1
                    // = 2 pixels below the row top.
                    rect.Y = y + ((this.m_CharacterHeight - rect.Height) >> 1);
                    graphics.FillRectangle(m_brushWhite, rect);
                    graphics.DrawRectangle(m_BlackPen, rect);
                    graphics.DrawLine(m_BlackPen, rect.Left + PropertyGrid._ExpanderCrossPadding, rect.Top + (rect.Height >> 1), rect.Right - PropertyGrid._ExpanderCrossPadding, rect.Top + (rect.Height >> 1));
                    if(!iPropertyItem.Expanded) {
                        graphics.DrawLine(m_BlackPen, rect.Left + (rect.Width >> 1), rect.Top + PropertyGrid._ExpanderCrossPadding, rect.Left + (rect.Width >> 1), rect.Bottom - PropertyGrid._ExpanderCrossPadding);
                    }
                }
            }
            // The counter advances whether or not the row was drawn, so scrolled-off rows still
            // occupy their index.
            position++;
            // Children are visited only while the next row index, scaled by m_CharacterHeight, is
            // still within the client height. Once rows run past the bottom, the recursion under
            // this item stops.
            if(((position - this.m_ScrollOffset) * this.m_CharacterHeight) <= rcClient.Height) {
                if(iPropertyItem.Children != null) {
                    foreach(ITpuPropertyItem iTpuPropertyItem in iPropertyItem.Children) {
                        // Children of a collapsed item are neither painted nor counted, so they
                        // take up no rows.
                        if(iPropertyItem.Expanded) {
                            this.DoPaintGridItem(iTpuPropertyItem, graphics, rcClient, ref position, depth + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any open edit ends first. Then the row under the mouse is found: a click in the strip
        /// toggles expansion of an item with children, a click on an unselected row selects it, and
        /// a click on the already selected row opens its editor. A redraw happens only when a row
        /// was hit.
        /// </summary>
        protected override void OnClick(EventArgs e) {
            base.OnClick(e);
            this.FinishEdit();
            if(base.Enabled) {
                // The position comes from Control.MousePosition at handling time and is converted
                // to client coordinates; the event arguments carry no point.
                Point client = base.PointToClient(Control.MousePosition);
                ITpuPropertyItem item = this.ScreenPosToData(client);
                if(item != null) {
                    if(client.X <= PropertyGrid._IndicatorWidth) {
                        if(item.Children.Count > 0) {
                            item.Expanded = !item.Expanded;
                        }
                    } else if(this.m_Selection != item) {
                        this.m_Selection = item;
                        this.FireSelectionChanged();
                    } else {
                        this.Edit();
                    }
                    this.Redraw();
                }
            }
        }

        /// <summary>
        /// Repeats the painting walk and returns the first row whose full-width band contains the
        /// point. It returns null when no row matches, for example for a click below the last row.
        /// </summary>
        private ITpuPropertyItem ScreenPosToData(Point point) {
            int position = 0;
            foreach(ITpuPropertyItem iTpuPropertyItem in this.m_lstPropertyItems) {
                ITpuPropertyItem item = this.ScreenPosToData(point, iTpuPropertyItem, ref position);
                if(item != null) {
                    return item;
                }
            }
            return null;
        }

        private ITpuPropertyItem ScreenPosToData(Point point, ITpuPropertyItem iPropertyItem, ref int position) {
            // The band top is (position - m_ScrollOffset) * pitch. Rows scrolled off the top get
            // negative tops, so they cannot contain a point inside the client area.
            Rectangle rectangle = new Rectangle(base.ClientRectangle.Left, (position - this.m_ScrollOffset) * (this.m_CharacterHeight + 4), base.ClientRectangle.Width, this.m_CharacterHeight + 4);
            if(rectangle.Contains(point)) {
                return iPropertyItem;
            }
            position++;
            foreach(ITpuPropertyItem iTpuPropertyItem in iPropertyItem.Children) {
                if(iPropertyItem.Expanded) {
                    ITpuPropertyItem item = this.ScreenPosToData(point, iTpuPropertyItem, ref position);
                    if(item != null) {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the whole tree that ignores expansion state. It returns the item
        /// whose Children list contains the target, or null for a root item or an item not in the
        /// tree.
        /// </summary>
        private ITpuPropertyItem GetParent(ITpuPropertyItem iPropertyItem, IList<ITpuPropertyItem> list) {
            ITpuPropertyItem parent = null;
            foreach(ITpuPropertyItem iTpuPropertyItem in list) {
                if(iTpuPropertyItem.Children.Contains(iPropertyItem)) {
                    return iTpuPropertyItem;
                }
                parent = this.GetParent(iPropertyItem, iTpuPropertyItem.Children);
                if(parent != null) {
                    return parent;
                }
            }
            return null;
        }

        public ITpuPropertyItem GetParent(ITpuPropertyItem iPropertyItem) {
            return this.GetParent(iPropertyItem, this.Items);
        }

        /// <summary>
        /// Moves the selection as the arrow, Home and End keys would. With no selection, any
        /// direction selects the first root. Otherwise it acts only when the selection is still
        /// found in the tree, and afterwards it scrolls the new selection into view and redraws.
        /// </summary>
        public void Navigate(PropertyGridNavigationDirection direction) {
            if(this.m_lstPropertyItems.Count > 0) {
                if(base.Enabled) {
                    if(this.m_Selection == null) {
                        this.m_Selection = this.m_lstPropertyItems[0];
                        this.FireSelectionChanged();
                        this.Redraw();
                    } else {
                        ITpuPropertyItem parent = this.GetParent(this.m_Selection, this.m_lstPropertyItems);
                        if((parent != null) || this.m_lstPropertyItems.Contains(this.m_Selection)) {
                            switch(direction) {
                                // Up from a child goes to the previous sibling's deepest visible
                                // last descendant, or to the parent from a first child. Up from a
                                // root goes to the previous root's deepest visible descendant.
                                case PropertyGridNavigationDirection.Up: {
                                    if(parent != null) {
                                        if(!this.MoveSelectionToPreviousChild(parent)) {
                                            this.MoveSelectionToParent(parent);
                                        }
                                    } else {
                                        this.MoveSelectionToPreviousItem();
                                    }
                                    break;
                                }
                                // Down enters the first child of an expanded item. Otherwise it
                                // goes to the next sibling, then to the next sibling of the
                                // nearest ancestor that has one, and at root level to the next
                                // root.
                                case PropertyGridNavigationDirection.Down: {
                                    if(!this.MoveSelectionToFirstChild()) {
                                        if(parent != null) {
                                            if(!this.MoveSelectionToNextChild(parent)) {
                                                this.MoveSelectionToNextParent(parent);
                                            }
                                        } else {
                                            this.MoveSelectionToNextItem();
                                        }
                                    }
                                    break;
                                }
                                // Left collapses an expanded item with children. Otherwise it
                                // moves to the parent, and from a root to the first root.
                                case PropertyGridNavigationDirection.Left: {
                                    if(!this.CollapseSelection()) {
                                        this.MoveSelectionToParent(parent);
                                    }
                                    break;
                                }
                                // Right expands a collapsed item with children. If the item is
                                // already expanded it steps to the first child, and on a leaf
                                // nothing changes.
                                case PropertyGridNavigationDirection.Right: {
                                    if(!this.ExpandSelection()) {
                                        this.MoveSelectionToFirstChild();
                                    }
                                    break;
                                }
                                case PropertyGridNavigationDirection.Home: {
                                    this.NavigateHome();
                                    break;
                                }
                                case PropertyGridNavigationDirection.End: {
                                    this.NavigateEnd();
                                    break;
                                }
                            }
                            this.EnsureVisible(this.Selection);
                            this.Redraw();
                        } else if(this.m_lstPropertyItems.Count > 0) {
                            this.m_Selection = this.m_lstPropertyItems[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when it actually changed the expansion state; Navigate uses that
        /// result to decide whether to step to a child instead.
        /// </summary>
        private bool ExpandSelection() {
            if((this.m_Selection.Children.Count > 0) && !this.m_Selection.Expanded) {
                this.m_Selection.Expanded = true;
                return true;
            }
            return false;
        }

        private bool CollapseSelection() {
            if((this.m_Selection.Children.Count > 0) && this.m_Selection.Expanded) {
                this.m_Selection.Expanded = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies to root items only. It selects the deepest visible last descendant of the
        /// previous root, and does nothing on the first root or when the selection is not a root.
        /// </summary>
        private void MoveSelectionToPreviousItem() {
            int index = this.m_lstPropertyItems.IndexOf(this.m_Selection);
            if(index > 0) {
                this.m_Selection = this.SelectInnerLast(this.m_lstPropertyItems[index - 1]);
                this.FireSelectionChanged();
            }
        }

        /// <summary>
        /// Selects the next root. It does nothing on the last root or when the selection is not a
        /// root.
        /// </summary>
        private void MoveSelectionToNextItem() {
            int index = this.m_lstPropertyItems.IndexOf(this.m_Selection);
            if((index >= 0) && (index < (this.m_lstPropertyItems.Count - 1))) {
                this.m_Selection = this.m_lstPropertyItems[index + 1];
                this.FireSelectionChanged();
            }
        }

        /// <summary>
        /// Returns false on the last sibling so Navigate can fall back to climbing toward the next
        /// ancestor's sibling.
        /// </summary>
        private bool MoveSelectionToNextChild(ITpuPropertyItem iPropertyItemParent) {
            int index = iPropertyItemParent.Children.IndexOf(this.m_Selection);
            if((index >= 0) && (index < (iPropertyItemParent.Children.Count - 1))) {
                this.m_Selection = iPropertyItemParent.Children[index + 1];
                this.FireSelectionChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses SelectParentsNext from the current selection. On the very last visible row this
        /// yields null and the selection stays where it is.
        /// </summary>
        private void MoveSelectionToNextParent(ITpuPropertyItem iPropertyItemParent) {
            ITpuPropertyItem item = this.SelectParentsNext(this.m_Selection);
            if((item != null) && (item != this.m_Selection)) {
                this.m_Selection = item;
                this.FireSelectionChanged();
            }
        }

        /// <summary>
        /// Returns true whenever a previous sibling exists, even if the resolved target equals the
        /// current selection. That stops Navigate from also moving to the parent.
        /// </summary>
        private bool MoveSelectionToPreviousChild(ITpuPropertyItem iPropertyItemParent) {
            int index = iPropertyItemParent.Children.IndexOf(this.m_Selection);
            if(index > 0) {
                ITpuPropertyItem item = iPropertyItemParent.Children[index - 1];
                item = this.SelectInnerLast(item);
                if(this.m_Selection != item) {
                    this.m_Selection = item;
                    this.FireSelectionChanged();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null parent means the selection is a root, so the first root is chosen.
        /// SelectionChanged is raised even if the selection did not change.
        /// </summary>
        private void MoveSelectionToParent(ITpuPropertyItem iPropertyItemParent) {
            if(iPropertyItemParent == null) {
                this.m_Selection = this.m_lstPropertyItems[0];
            } else {
                this.m_Selection = iPropertyItemParent;
            }
            this.FireSelectionChanged();
        }

        /// <summary>
        /// Enters the tree only through an expanded item; children of a collapsed item are never
        /// selected by keyboard movement.
        /// </summary>
        private bool MoveSelectionToFirstChild() {
            if((this.m_Selection.Children.Count > 0) && this.m_Selection.Expanded) {
                this.m_Selection = this.m_Selection.Children[0];
                this.FireSelectionChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Jumps to the last visible row, which is the deepest expanded last descendant of the last
        /// root.
        /// </summary>
        private void NavigateEnd() {
            ITpuPropertyItem item = this.SelectInnerLast(this.m_lstPropertyItems[this.m_lstPropertyItems.Count - 1]);
            if(this.m_Selection != item) {
                this.m_Selection = item;
                this.FireSelectionChanged();
            }
        }

        private void NavigateHome() {
            if(this.m_Selection != this.m_lstPropertyItems[0]) {
                this.m_Selection = this.m_lstPropertyItems[0];
                this.FireSelectionChanged();
            }
        }

        /// <summary>
        /// Any change of selection ends an open editor first, so a modifier is never left editing
        /// an item that is no longer selected.
        /// </summary>
        private void FireSelectionChanged() {
            if(this.m_ActiveModifyer != null) {
                this.FinishEdit();
            }
            if(this.m_SelectionChanged != null) {
                this.m_SelectionChanged(this, this.m_Selection);
            }
        }

        /// <summary>
        /// Climbs ancestors until one has a following sibling. Worked example: with roots A
        /// (children a1, a2) and B, starting at a2 finds a2 last under A, recurses on A, and
        /// returns B. Starting at B, the last root, returns null.
        /// </summary>
        private ITpuPropertyItem SelectParentsNext(ITpuPropertyItem iPropertyItem) {
            ITpuPropertyItem parent = this.GetParent(iPropertyItem, this.m_lstPropertyItems);
            if(parent != null) {
                int childIndex = parent.Children.IndexOf(iPropertyItem);
                if((childIndex >= 0) && (childIndex < (parent.Children.Count - 1))) {
                    return parent.Children[childIndex + 1];
                }
                return this.SelectParentsNext(parent);
            }
            int index = this.m_lstPropertyItems.IndexOf(iPropertyItem);
            if(index < (this.m_lstPropertyItems.Count - 1)) {
                return this.m_lstPropertyItems[index + 1];
            }
            return null;
        }

        /// <summary>
        /// Follows last children downward while each level is expanded. It returns the item itself
        /// for a leaf or a collapsed item.
        /// </summary>
        private ITpuPropertyItem SelectInnerLast(ITpuPropertyItem iPropertItem) {
            ITpuPropertyItem item = iPropertItem;
            if((iPropertItem.Children.Count > 0) && iPropertItem.Expanded) {
                item = this.SelectInnerLast(iPropertItem.Children[iPropertItem.Children.Count - 1]);
            }
            return item;
        }

        /// <summary>
        /// Returns the value cell's rectangle for the item. Its top is row * pitch - 1 like the
        /// painted cell, and its width is computed from the control's Width and includes one extra
        /// pixel so the right border is covered.
        /// </summary>
        public Rectangle GetItemRect(ITpuPropertyItem iPropertyItem) {
            int itemNumber = -1;
            foreach(ITpuPropertyItem iTpuPropertyItem in this.m_lstPropertyItems) {
                itemNumber++;
                // itemNumber counts visible rows from zero across the roots and their expanded
                // descendants; m_ScrollOffset is subtracted below, as painting does. If the item is
                // never found, the index ends at the last visible row.
                if((iTpuPropertyItem == iPropertyItem) || this.GetItemRect(iPropertyItem, iTpuPropertyItem, ref itemNumber)) {
                    break;
                }
            }
            if(this.ShowTypeColumn) {
                return new Rectangle(PropertyGrid._IndicatorWidth + this.m_WidthName, ((itemNumber - this.m_ScrollOffset) * (this.m_CharacterHeight + 4)) - 1, ((base.Width - PropertyGrid._IndicatorWidth) - this.m_WidthName) - this.m_WidthType + 1, (this.m_CharacterHeight + 4) - 1);
            }
            return new Rectangle(PropertyGrid._IndicatorWidth + this.m_WidthName, ((itemNumber - this.m_ScrollOffset) * (this.m_CharacterHeight + 4)) - 1, (base.Width - PropertyGrid._IndicatorWidth) - this.m_WidthName + 1, (this.m_CharacterHeight + 4) - 1);
        }

        /// <summary>
        /// Counts a row for each child of an expanded item and recurses into it. A collapsed item
        /// returns false without counting its children, matching the rows that are not painted.
        /// </summary>
        private bool GetItemRect(ITpuPropertyItem iPropertyItem, ITpuPropertyItem iPropertyItemList, ref int offset) {
            if(!iPropertyItemList.Expanded) {
                return false;
            }
            foreach(ITpuPropertyItem iTpuPropertyItem in iPropertyItemList.Children) {
                offset++;
                if(iTpuPropertyItem == iPropertyItem) {
                    return true;
                }
                if(this.GetItemRect(iPropertyItem, iTpuPropertyItem, ref offset)) {
                    return true;
                }
            }
            return false;
        }

        public event Handler<PropertyGrid, ITpuPropertyItem> SelectionChanged {
            add {
                this.m_SelectionChanged = (Handler<PropertyGrid, ITpuPropertyItem>)Delegate.Combine(this.m_SelectionChanged, value);
            }
            remove {
                this.m_SelectionChanged = (Handler<PropertyGrid, ITpuPropertyItem>)Delegate.Remove(this.m_SelectionChanged, value);
            }
        }

        /// <summary>
        /// Ends any current edit, then activates the first registered modifier whose Type equals
        /// the selection's Type. OnMessage is subscribed before Activate so messages sent during
        /// activation are already forwarded. With no match or no selection, nothing becomes active.
        /// </summary>
        public void Edit() {
            this.FinishEdit();
            if(this.m_Selection != null) {
                foreach(ITpuPropertyItemModifyer iTpuPropertyItemModifyer in this.m_lstModifyers) {
                    if(iTpuPropertyItemModifyer.Type == this.m_Selection.Type) {
                        this.m_ActiveModifyer = iTpuPropertyItemModifyer;
                        this.m_ActiveModifyer.OnMessage += new Handler<ITpuPropertyItemModifyer, string>(this.m_ActiveModifyer_OnMessage);
                        this.m_ActiveModifyer.Activate(this, this.m_Selection);
                        this.FireModifyerActivated();
                        return;
                    }
                }
            }
        }

        public event Handler<PropertyGrid> OnFinishEdit {
            add {
                this.m_FinishEdit = (Handler<PropertyGrid>)Delegate.Combine(this.m_FinishEdit, value);
            }
            remove {
                this.m_FinishEdit = (Handler<PropertyGrid>)Delegate.Remove(this.m_FinishEdit, value);
            }
        }

        /// <summary>
        /// Unsubscribes, deactivates and clears the active modifier, then raises OnFinishEdit on
        /// every call, even when no editor was open. Exceptions from Deactivate or the handlers are
        /// logged and swallowed; if Deactivate throws, m_ActiveModifyer remains set.
        /// </summary>
        public void FinishEdit() {
            try {
                if(this.m_ActiveModifyer != null) {
                    // Removing a freshly created delegate works because delegate equality compares
                    // target and method, so it matches the instance added in Edit.
                    this.m_ActiveModifyer.OnMessage -= new Handler<ITpuPropertyItemModifyer, string>(this.m_ActiveModifyer_OnMessage);
                    this.m_ActiveModifyer.Deactivate(this);
                    this.m_ActiveModifyer = null;
                }
                if(this.m_FinishEdit != null) {
                    this.m_FinishEdit(this);
                }
            } catch(Exception exception) {
                Log.Exception(exception);
            }
        }

        private void FireModifyerActivated() {
            if(this.m_ModifyerActivated != null) {
                this.m_ModifyerActivated(this, this.m_Selection, this.m_ActiveModifyer);
            }
        }

        public event Handler<ITpuPropertyItemModifyer, string> OnModifyerMessage {
            add {
                this.m_OnModifyerMessage = (Handler<ITpuPropertyItemModifyer, string>)Delegate.Combine(this.m_OnModifyerMessage, value);
            }
            remove {
                this.m_OnModifyerMessage = (Handler<ITpuPropertyItemModifyer, string>)Delegate.Remove(this.m_OnModifyerMessage, value);
            }
        }

        /// <summary>
        /// Relays each message from the active modifier to OnModifyerMessage subscribers, keeping
        /// the modifier as sender.
        /// </summary>
        private void m_ActiveModifyer_OnMessage(ITpuPropertyItemModifyer sender, string value) {
            if(this.m_OnModifyerMessage != null) {
                this.m_OnModifyerMessage(sender, value);
            }
        }

        /// <summary>
        /// Enter and F2 open the editor. KeyData is compared exactly, so combinations such as
        /// Shift+Enter do not match. Disabled grids ignore keys and skip the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if(!base.Enabled) {
                return;
            }
            if((e.KeyData == Keys.Return) || (e.KeyData == Keys.F2)) {
                this.Edit();
            }
            base.OnKeyDown(e);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            this.Redraw();
        }

        /// <summary>
        /// Left empty because DoPaintGrid clears the whole surface itself, and a separate
        /// background pass would only add flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
        }

        private bool GetLine(ITpuPropertyItem iProperyItem, ref int line, ITpuPropertyItem iProperyItemTarget) {
            line++;
            if(iProperyItemTarget == iProperyItem) {
                return true;
            }
            if(iProperyItem.Expanded) {
                foreach(ITpuPropertyItem iTpuPropertyItem in iProperyItem.Children) {
                    if(this.GetLine(iTpuPropertyItem, ref line, iProperyItemTarget)) {
                        return true;
                    }
                }
            }
            return false;
        }

        private void EnsureVisible(ITpuPropertyItem iProperyItem) {
            int line = -1;
            if(iProperyItem != null) {
                foreach(ITpuPropertyItem iTpuPropertyItem in this.m_lstPropertyItems) {
                    if(this.GetLine(iTpuPropertyItem, ref line, iProperyItem)) {
                        break;
                    }
                }
                if(line != -1) {
                    if(this.m_ScrollOffset > line) {
                        this.m_ScrollOffset = line;
                    } else if((this.m_ScrollOffset + (base.ClientSize.Height / (this.m_CharacterHeight + 4))) < (line + 1)) {
                        this.m_ScrollOffset = (line - (base.ClientSize.Height / (this.m_CharacterHeight + 4))) + 1;
                    }
                    if(this.m_ScrollOffset < 0) {
                        this.m_ScrollOffset = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Invalidates for normal painting and then raises RedrawOrdered, so a host that paints
        /// through Redraw(Graphics, Rectangle) can repaint as well.
        /// </summary>
        protected virtual void Redraw() {
            base.Invalidate();
            if(this.m_RedrawOrdered != null) {
                this.m_RedrawOrdered();
            }
        }

        /// <summary>
        /// Selects the first root when one exists, resets scrolling and raises SelectionChanged
        /// directly, without first finishing an open edit. With an empty list the previous
        /// selection remains and is still reported.
        /// </summary>
        public void SelectRoot() {
            if(this.m_lstPropertyItems.Count > 0) {
                this.m_Selection = this.m_lstPropertyItems[0];
            }
            this.m_ScrollOffset = 0;
            this.EnsureSelectionIsVisible();
            this.Redraw();
            if(this.m_SelectionChanged != null) {
                this.m_SelectionChanged(this, this.m_Selection);
            }
        }

        /// <summary>
        /// With no selection, the first root is chosen without raising SelectionChanged. Otherwise
        /// collapsed ancestors are opened so the selection has a row that EnsureVisible can find.
        /// </summary>
        public void EnsureSelectionIsVisible() {
            if(this.m_Selection == null) {
                if(this.m_lstPropertyItems.Count > 0) {
                    this.m_Selection = this.m_lstPropertyItems[0];
                }
                this.Redraw();
            } else {
                ITpuPropertyItem iTpuPropertyItem = this.m_Selection;
                // This loop walks up from the selection to its root and expands every collapsed
                // parent on the way, then scrolls the selection into view.
                do {
                    iTpuPropertyItem = this.GetParent(iTpuPropertyItem, this.m_lstPropertyItems);
                    if(((iTpuPropertyItem != null) && !iTpuPropertyItem.Expanded)) {
                        iTpuPropertyItem.Expanded = true;
                    }
                } while(iTpuPropertyItem != null);
                this.EnsureVisible(this.m_Selection);
                this.Redraw();
            }
        }

        /// <summary>
        /// Setting a different color rebuilds the per-instance selection brush and redraws; setting
        /// the same color does nothing.
        /// </summary>
        public Color SelectionColor {
            get {
                return this.m_SelectionColor;
            }
            set {
                if(value != this.m_SelectionColor) {
                    this.m_SelectionColor = value;
                    // The old selection brush belongs to this control alone and is disposed.
                    this.m_brushSelectionBackGround.Dispose();
                    this.m_brushSelectionBackGround = new SolidBrush(this.m_SelectionColor);
                    this.Redraw();
                }
            }
        }

        public bool AlwaysShowCursor {
            get {
                return this.m_bAlwaysShowCursor;
            }
            set {
                if(this.m_bAlwaysShowCursor != value) {
                    this.m_bAlwaysShowCursor = value;
                    this.Redraw();
                }
            }
        }

        /// <summary>
        /// Unlike the neighbouring flags, every assignment redraws even when the value is
        /// unchanged.
        /// </summary>
        public bool WholeLineSelect {
            get {
                return this.m_WholeLineSelect;
            }
            set {
                this.m_WholeLineSelect = value;
                this.Redraw();
            }
        }

        public bool ShowTypeColumn {
            get {
                return this.m_bShowTypeColumn;
            }
            set {
                if(this.m_bShowTypeColumn != value) {
                    this.m_bShowTypeColumn = value;
                    this.Redraw();
                }
            }
        }

        public ITpuPropertyItem Selection {
            get {
                return this.m_Selection;
            }
        }

        /// <summary>
        /// Affects only painting colors on the next paint; assigning it does not redraw.
        /// </summary>
        public bool ReadOnly {
            get {
                return this.m_ReadOnly;
            }
            set {
                this.m_ReadOnly = value;
            }
        }

        /// <summary>
        /// Returns the live list. Adding or removing items through it does not recalculate widths
        /// or redraw, so callers follow up with CalculateColumnWidths or Redraw.
        /// </summary>
        public IList<ITpuPropertyItem> Items {
            get {
                return this.m_lstPropertyItems;
            }
        }

        public List<ITpuPropertyItemModifyer> Modifyers {
            get {
                return this.m_lstModifyers;
            }
        }

        public event Handler<PropertyGrid, ITpuPropertyItem, ITpuPropertyItemModifyer> ModifyerActivated {
            add {
                this.m_ModifyerActivated = (Handler<PropertyGrid, ITpuPropertyItem, ITpuPropertyItemModifyer>)Delegate.Combine(this.m_ModifyerActivated, value);
            }
            remove {
                this.m_ModifyerActivated = (Handler<PropertyGrid, ITpuPropertyItem, ITpuPropertyItemModifyer>)Delegate.Remove(this.m_ModifyerActivated, value);
            }
        }

        public bool ModifyerActive {
            get {
                return (this.m_ActiveModifyer != null);
            }
        }

        /// <summary>
        /// Assignment does not redraw, and CalculateColumnWidths overwrites the value when it
        /// measures any item.
        /// </summary>
        public int WidthName {
            get {
                return this.m_WidthName;
            }
            set {
                this.m_WidthName = value;
            }
        }

        public int WidthType {
            get {
                return this.m_WidthType;
            }
            set {
                this.m_WidthType = value;
            }
        }

        public bool Border {
            get {
                return this.m_Border;
            }
            set {
                this.m_Border = value;
                this.Redraw();
            }
        }

        /// <summary>
        /// Changing the font re-measures the row height the same way the constructor does. Column
        /// widths and the display are not updated here.
        /// </summary>
        public override Font Font {
            get {
                return base.Font;
            }
            set {
                base.Font = value;
                Graphics graphics = base.CreateGraphics();
                this.m_CharacterHeight = (((int)Math.Ceiling(graphics.MeasureString("|", base.Font).Height)) + 1);
                graphics.Dispose();
            }
        }
    }
}
