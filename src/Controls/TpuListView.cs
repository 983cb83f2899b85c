using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls {
    [Serializable]
    public class TpuListView : TpuScrollableControlBase {
        #region Declarations
        /// <summary>
        /// All different view modes.
        /// </summary>
        [Flags]public enum ViewModes : int {
            /// <summary>
            /// the list will look like pop up menu, scrolling in both direction
            /// </summary>
            Menu = 1,
            /// <summary>
            /// the list will show icons with text
            /// </summary>
            Icons = 2,
            /// <summary>
            /// the list will look like list in Windows Explorer,
            /// only image and text but scrolling vertically only
            /// </summary>
            List = 4
        }

        /// <summary>
        /// used for stuff like Goto top and Goto bottom
        /// </summary>
        enum Direction { Bottom = -3, PageDown = -2, Down = -1, None = 0, Up = 1, PageUp = 2, Top = 3 }

        [NonSerialized] private TpuListView_OnEnter _onEnter;
        /// <summary>
        /// Event for when enter is pressed.
        /// </summary>
        public event TpuListView_OnEnter OnEnter { add { this._onEnter = (TpuListView_OnEnter)Delegate.Combine(this._onEnter, value); } remove { this._onEnter = (TpuListView_OnEnter)Delegate.Remove(this._onEnter, value); } }

        [NonSerialized] private TpuListView_OnCursorChanged _onCursorChanged;
        /// <summary>
        /// Event for when the cursor changes.
        /// </summary>
        public event TpuListView_OnCursorChanged OnCursorChanged { add { this._onCursorChanged = (TpuListView_OnCursorChanged)Delegate.Combine(this._onCursorChanged, value); } remove { this._onCursorChanged = (TpuListView_OnCursorChanged)Delegate.Remove(this._onCursorChanged, value); } }

        private ViewModes _viewMode;
        /// <summary>
        /// Gets or sets the view mode of the list.
        /// See top-level type ViewModes for more info
        /// </summary>
        public ViewModes ViewMode {
            get { return this._viewMode; }
            set {
                //if not changed nothing happens
                if (this._viewMode == value) return;
                this._viewMode = value;
                //if ViewModes.Icons is set then font should be centered, otherwise left
                if ((this._viewMode & ViewModes.Icons) == ViewModes.Icons) {
                    this._stringFormat.Alignment = StringAlignment.Center;
                } else {
                    this._stringFormat.Alignment = StringAlignment.Near;
                }
            }
        }

        protected int _cursor;
        /// <summary>
        /// Gets or sets the cursor position
        /// </summary>
        public int Cursor {
            get { return this._cursor; }
            set {
                //if unchanged nothing happens
                if (this._cursor == value) return;
                //set the value
                this._cursor = value;
                //can not be set go beyond list items
                if (this._cursor >= this._items.Count) {
                    this._cursor = this._items.Count - 1;
                }
                //can not be set to negative integer
                if (this._cursor < 0) {
                    this._cursor = 0;
                }

                //cursor inside the grid
                if (this.Cursor >= this._grid.FirstVisibleIndex && this.Cursor < this._grid.LastVisibleIndex) {
                    //nothing needs to be done as the view is OK
                    this._cursorDirection = Direction.None;
                //cursor outside above the grid
                } else if (this.Cursor < this._grid.FirstVisibleIndex) {
                    //need to expand the view one item at the time to the previous item
                    this._cursorDirection = Direction.Up;
                //cursor outside bottom of grid
                } else if (this.Cursor >= this._grid.LastVisibleIndex) {
                    //need to expand the view one item at the time to the next item
                    this._cursorDirection = Direction.Down;
                }

                // Raised after clamping, so handlers get the final index. Setting the same value
                // again raises nothing.
                if (this._onCursorChanged != null) {
                    this._onCursorChanged(this._cursor);
                }

                this.Invalidate();
            }
        }

        protected int _spacing;
        /// <summary>
        /// Gets or sets the spacing between items
        /// </summary>
        public int Spacing {
            get { return this._spacing; }
            set { this._spacing = value; }
        }

        protected ImageList _imageList;
        /// <summary>
        /// Gets or sets the image list of the list
        /// </summary>
        public ImageList ImageList {
            get { return this._imageList; }
            set { this._imageList = value; }
        }

        private bool _initialize = true;
        private bool _loadingFinished = true;
        protected List<TpuListViewItem> _items;
        /// <summary>
        /// Gets or sets the list of items in the list
        /// </summary>
        public List<TpuListViewItem> Items {
            get { return this._items; }
            set { this._items = value; }
        }

        private Grid _grid;

        private Size _itemSize;
        protected Size _largestItemTextSize;//the biggest item text size, used for grid calculation
        /// <summary>
        /// determines the direction of the cursor, that is if the user have decided to go Up or Down.
        /// </summary>
        private Direction _cursorDirection;
        /// <summary>
        /// determines if page scroll have been used, i.e. PageUp and PageDown buttons
        /// </summary>
        private Direction _pageScroll;
        /// <summary>
        /// Gets or sets the string format.
        /// </summary>
        protected StringFormat _stringFormat;

        private TpuLabel _loadingLabel;
        private Resources.Resources _resources;
        #endregion
        #region The classes Constructor/Destructor/InitializeComponent
        public TpuListView() {
            this.m_bTpuCanFocus = true;

            this._items = new List<TpuListViewItem>();
            this._imageList = new ImageList();
            this._largestItemTextSize = new Size();
            this._spacing = 2;
            this._cursor = 0;
            this._grid = new Grid(0,0,0,0);

            this._loadingLabel = new TpuLabel();

            base.Visible = true;
            base.Enabled = true;

            this.InitializeStringFormat();

            base.DoubleBuffered = true;
            this.Transparent = false;

            this._viewMode = ViewModes.Icons;
            // The resources are reloaded when the language changes, so the "Initializing" label
            // uses the current language. A null result keeps the old resources.
            ResourceManager.Instance.LanguageChanged += Instance_LanguageChanged;
            this._resources = Resources.ResourceManager.Instance.LoadResources(typeof(TpuListView));
        }

        void Instance_LanguageChanged(ResourceManager sender, Language value) {
            var resources = sender.LoadResources(typeof(TpuListView));
            if (resources != null) {
                this._resources = resources;
            }
        }

        public void StartLoading() {
            this._loadingFinished = false;
            this._initialize = true;
        }

        public void FinishedLoading() {
            this._loadingFinished = true;
        }

        /// <summary>
        /// Initialize the component with default values
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            base.Name = "TpuListView";
            base.Size = new Size(50, 30);
            this.ResumeLayout(false);
        }

        private void InitializeStringFormat() {
            this._stringFormat = new StringFormat();
            this._stringFormat.Alignment = StringAlignment.Center;
            this._stringFormat.LineAlignment = StringAlignment.Center;
            this._stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.NoWrap;
        }

        private void InitializeLoadingLabel() {
            this._loadingLabel.Text = this._resources.GetString("Initializing");
            this._loadingLabel.LineAlignment = StringAlignment.Center;
            this._loadingLabel.Alignment = StringAlignment.Center;
            this._loadingLabel.Transparent = true;
            this._loadingLabel.BackColor = Color.White;
            this._loadingLabel.Location = new Point(base.ClientRectangle.Width / 2 - this._loadingLabel.Width / 2, base.ClientRectangle.Height / 2 - this._loadingLabel.Height / 2);
        }

        public void Invalidate() {
            base.Invalidate();
        }
        #endregion
        /// <summary>
        /// Performs the drawing of the control.
        /// </summary>
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient) {
            base.DoDrawGraphics(e, rcClient);//calls the baseclass to prepare the double-buffered drawing area
            Graphics graphics = e.Graphics;

            // In List mode, while loading, the grid is sized once and the localized label is
            // shown. _initialize is cleared so this runs only once per load.
            if (this._initialize && this._viewMode == ViewModes.List && !this._loadingFinished) {
                UpdateVisibleGrid(graphics);
                this.InitializeLoadingLabel();
                base.Controls.Add(this._loadingLabel);
                this.Invalidate();
                this._initialize = false;
            } else if (this._loadingFinished && base.Controls.Contains(this._loadingLabel)) {
                base.Controls.Remove(this._loadingLabel);
                this._initialize = true;
            }

            // With no skin, only the background and a 1-pixel border are drawn. The width and
            // height are reduced by one so the border stays inside the client area, then restored.
            if (m_Skin == null) {
                graphics.Clear(this.BackColor);
                rcClient.Width -= 1; rcClient.Height -= 1;
                graphics.DrawRectangle(GdiProxy.BlackPen, rcClient);
                rcClient.Width += 1; rcClient.Height += 1;
                return;//we can't use a skin to draw, so do default painting
            }

            if (!this.Transparent) {
                graphics.FillRectangle(this.m_Skin.Controls.BackgroundBrush, rcClient);
                rcClient.Width -= 1; rcClient.Height -= 1;
                graphics.DrawRectangle(GdiProxy.BlackPen, rcClient);
                rcClient.Width += 1; rcClient.Height += 1;
            }

            // The grid is resized only after loading, and only when the cursor has left the grid
            // or a fresh start is pending. This keeps text measuring out of every paint.
            if (this._loadingFinished) {
                if (this._grid.CursorOutsideGrid(Cursor) || _initialize) {
                    this._initialize = false;
                    UpdateVisibleGrid(graphics);
                }
            }


            // Runs after sizing, because it divides by the column count computed above.
            this.UpdateScrollbars();

            if ((this._viewMode & ViewModes.Icons) == ViewModes.Icons) {
                this.OnPaintIcons(rcClient, e.ClipRectangle, graphics);
            } else if ((this._viewMode & ViewModes.List) == ViewModes.List) {
                this.OnPaintList(rcClient, e.ClipRectangle, graphics);
            }
        }

        private bool ListContainsDataElement() {
            foreach (TpuListViewItem item in this._items) {
                // Returns true if any item's Tag text is something other than "New" or
                // "InLinePoint". An item with a null Tag would throw here.
                if (item.Tag.ToString() != "New" && item.Tag.ToString() != "InLinePoint")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Method for update the visible grid, update one item at the time starting from top of the grid if necessary
        /// otherwise just continue to show with the old size
        /// </summary>
        /// <param name="graphics"></param>
        private void UpdateVisibleGrid(Graphics graphics) {
            // Menu and Icons modes size the grid directly from the current text, with no
            // windowing.
            if( this.ViewMode != ViewModes.List ) {
                this._largestItemTextSize = this.GetMaxItemTextSize(graphics);
                this._itemSize = this.GetItemSize(this._largestItemTextSize);
                this._grid.NumberOfColumns = GetVisibleColumns(this._itemSize);
                this._grid.NumberOfRows = GetVisibleRows(this._itemSize);
                this._grid.UpdateVisibleIndexesBasedOnGridSize(Cursor, this._items.Count);
                return;
            }
            Size largestItemTextSize = this.GetMaxItemTextSize(graphics);
            Size itemSize = this.GetItemSize(largestItemTextSize);
            int numberOfColumns = this.GetVisibleColumns(itemSize);
            int numberOfRows = this.GetVisibleRows(itemSize);
            //if the difference is the same
            if (this._grid.NumberOfColumns == numberOfColumns) {
                //just update the rest of the variables
                this._largestItemTextSize = largestItemTextSize;
                this._itemSize = itemSize;
                this._grid.NumberOfColumns = numberOfColumns;
                this._grid.NumberOfRows = numberOfRows;
                this._grid.UpdateVisibleIndexesBasedOnGridSize(Cursor, this._items.Count);

            } else if (this._grid.NumberOfColumns > numberOfColumns) {
                int visibleBeforeCursor = 1;
                // Starts with one item after the cursor and a window of rows times columns ending
                // there; each retry pulls in one more item on both sides, until the window is full
                // or holds every item.
                List<TpuListViewItem> visibleItems = this.GetVisibleItems(Cursor - ((numberOfColumns * numberOfRows) - visibleBeforeCursor), Cursor + visibleBeforeCursor);
                while (visibleItems.Count < (numberOfColumns * numberOfRows) && visibleItems.Count < this._items.Count) {
                    // The retry start differs from the first call: it subtracts
                    // visibleBeforeCursor rather than adding it. With 2 columns, 5 rows and cursor
                    // 20, the first call covers 11..21 and the first retry 9..22.
                    visibleItems = this.GetVisibleItems(Cursor - (numberOfColumns * numberOfRows) - visibleBeforeCursor, Cursor + visibleBeforeCursor);
                    visibleBeforeCursor++;
                }
                // The loop counts one step past its last widening. Stepping back once keeps the
                // FirstVisibleIndex set below in line with the window that was measured.
                if (visibleBeforeCursor > 1) visibleBeforeCursor--;
                Size maxTextSize = new Size(1, 1);
                maxTextSize = this.GetMaxItemTextSizeFromList(visibleItems, ref maxTextSize, graphics);
                Size itemNewSize = GetItemSize(maxTextSize);
                numberOfColumns = GetVisibleColumns(itemNewSize);
                numberOfRows = GetVisibleRows(itemNewSize);

                // Measures a second window from the current first visible index. If that window
                // needs wider items, its size wins, so the grid is never narrower than the items
                // already on screen.
                List<TpuListViewItem> visibleItems2 = GetVisibleItems(_grid.FirstVisibleIndex, _grid.FirstVisibleIndex + (numberOfColumns * numberOfRows));

                Size maxTextSize2 = new Size(1, 1);
                maxTextSize2 = GetMaxItemTextSizeFromList(visibleItems2, ref maxTextSize2, graphics);
                Size itemNewSize2 = GetItemSize(maxTextSize2);
                if (itemNewSize2.Width > itemNewSize.Width) {
                    maxTextSize = maxTextSize2;
                    itemNewSize = itemNewSize2;
                    numberOfColumns = GetVisibleColumns(itemNewSize);
                    numberOfRows = GetVisibleRows(itemNewSize);
                }


                //the differene is bigger than what was before
                this._largestItemTextSize = maxTextSize;
                this._itemSize = itemNewSize;
                this._grid.NumberOfColumns = numberOfColumns;
                this._grid.NumberOfRows = numberOfRows;
                // Places the cursor near the bottom of the new grid. With 6 cells and
                // visibleBeforeCursor 1, cursor 20 gives a first index of 15, so the cursor is the
                // last cell. The value can be negative near the top of the list.
                this._grid.FirstVisibleIndex = Cursor - ((numberOfColumns * numberOfRows) - visibleBeforeCursor);
                this._grid.SetLastVisibleIndex();

            } else if (this._grid.NumberOfColumns < numberOfColumns) {
                List<TpuListViewItem> visibleItems = GetVisibleItems(_grid.FirstVisibleIndex, _grid.FirstVisibleIndex + (numberOfColumns * numberOfRows));
                int visibleBeforeCursor = 1;
                while (visibleItems.Count < (numberOfColumns * numberOfRows) && visibleItems.Count < this._items.Count) {
                    visibleItems = GetVisibleItems(_grid.FirstVisibleIndex - visibleBeforeCursor, _grid.FirstVisibleIndex + (numberOfColumns * numberOfRows) + visibleBeforeCursor);
                    visibleBeforeCursor++;
                }

                Size maxTextSize = new Size(1, 1);
                maxTextSize = GetMaxItemTextSizeFromList(visibleItems, ref maxTextSize, graphics);

                Size itemNewSize = GetItemSize(maxTextSize);
                numberOfColumns = GetVisibleColumns(itemNewSize);
                this._largestItemTextSize = maxTextSize;
                this._itemSize = itemNewSize;
                this._grid.NumberOfColumns = numberOfColumns;
                this._grid.NumberOfRows = GetVisibleRows(this._itemSize);
                this._grid.UpdateVisibleIndexesBasedOnGridSize(Cursor, this._items.Count);
            }

            this.MaximizeItemWidth();
        }

        private Size GetItemSize(Size largestItemSize) {
            int itemWidth = this.GetItemWidth(largestItemSize);
            int itemHeight = this.GetItemHeight(largestItemSize);
            return new Size(itemWidth, itemHeight);
        }

        private void MaximizeItemWidth() {
            if (this._grid.NumberOfColumns > 0) {
                // When the columns leave spare width, each item is widened to share the client
                // width, minus any vertical scrollbar. For example, width 300, scrollbar 20 and 2
                // columns gives items 140 wide.
                if ((this._itemSize.Width * this._grid.NumberOfColumns) < (this.ClientRectangle.Width)) {
                    if (this.ScrollBarV != null) {
                        this._itemSize.Width = (this.ClientRectangle.Width - this.ScrollBarV.Width) / this._grid.NumberOfColumns;
                    } else {
                        this._itemSize.Width = (this.ClientRectangle.Width) / this._grid.NumberOfColumns;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the maximum item size for the text in an item in the list
        /// </summary>
        /// <returns></returns>
        public Size GetMaxItemTextSize(Graphics graphics) {
            //what size is an item?
                
            Size maxSize = new Size(28, 16);
            //Below, the minimum item width is currently set to the length of the longest visible item text  

            if (this._items.Count == 0)
                return maxSize;

            if ((_viewMode & ViewModes.Menu) == ViewModes.Menu) {
                maxSize = GetMaxItemTextSizeFromList(this._items, ref maxSize, graphics);
                // In Menu mode the height is measured over all items, but the width is fixed at a
                // quarter of the client width, no matter what the text needs.
                maxSize.Width = (base.ClientRectangle.Width / 4);
            } else {

                int start = _grid.FirstVisibleIndex;
                int end = _grid.LastVisibleIndex;
                this.ExpandViewInCursorDirection(ref start, ref end);
                List<TpuListViewItem> visibleItems = this.GetVisibleItems(start, end);
                // A new or emptied grid has no visible range yet: then all items are measured.
                maxSize = this.GetMaxItemTextSizeFromList(visibleItems.Count > 0 ? visibleItems : this._items, ref maxSize, graphics);
            }

            return maxSize;
        }

        /// <summary>
        /// Depending on direction we might need to cover one item more
        /// i.e. if cursor highlights the item above the first visible item
        /// we need to include this into the drawing to prevent that the
        /// first and last visible item look too big
        /// </summary>
        private void ExpandViewInCursorDirection(ref int start, ref int end) {
            switch (this._cursorDirection) {
                case Direction.Up:
                    //user maybe used the PageUp button, let's use that value too
                    //otherwise just expand the view one step up
                    if (this._pageScroll == Direction.PageUp) {
                        
                        // A PageUp jump goes back about a grid's worth. The start is clamped at 0
                        // and the end is set to one grid further on, so the measurement covers the
                        // page being moved to.
                        start = start - (this._grid.LastVisibleIndex + this._grid.NumberOfColumns - (Cursor + this._grid.GridSize));
                        if (start < 0) {
                            start = 0;
                        }
                        end = start + this._grid.GridSize;
                    } else if (this._pageScroll == Direction.None) {
                        // A single step up adds one row above the grid, so that row's text is
                        // included when sizing.
                        start = start - this._grid.NumberOfColumns;
                    }
                    break;
                case Direction.Down:
                    //user maybe used the PageDown button, let's use that value too
                    //otherwise just expand the view one step down
                    if (this._pageScroll == Direction.PageDown) {
                        // A PageDown jump moves start and end by the same offset, so the window
                        // keeps its length and slides onto the page that now holds the cursor.
                        start = start + (Cursor - this._grid.GridSize - this._grid.FirstVisibleIndex + this._grid.NumberOfColumns);
                        end = end + (Cursor - this._grid.GridSize - this._grid.FirstVisibleIndex + this._grid.NumberOfColumns);
                    } else if (this._pageScroll == Direction.None) {
                        // A single step down adds one row below the grid.
                        end = end + this._grid.NumberOfColumns;
                    }
                    break;
                case Direction.None:
                default:
                    break;
            }
        }


        /// <summary>
        /// returns the maximum item Size (including text) as text length and text height
        /// </summary>
        private Size GetMaxItemTextSizeFromList(List<TpuListViewItem> visibleItems, ref Size maxTextSize, Graphics graphics) {
            Size textSize = new Size(1, 1);
            foreach (TpuListViewItem item in visibleItems) {
                textSize = (item.GetSize(graphics, this.Font));
                if (textSize.Height > maxTextSize.Height) {
                    maxTextSize.Height = textSize.Height;
                }
                if (textSize.Width > maxTextSize.Width) {
                    maxTextSize.Width = textSize.Width;
                }               
            }
            return maxTextSize;
        }

        /// <summary>
        /// this method returns all visible items and a little bit more in either direction
        /// i.e. to help determine the maximum size in the visible list
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private List<TpuListViewItem> GetVisibleItems(int start, int end) {
            List<TpuListViewItem> listOfVisibleItems = new List<TpuListViewItem>();

            // Clamps the range to the items. A negative start, an end past Count, or a start past
            // the end then yields an empty or shorter list instead of an exception from GetRange.
            if (start < 0) {
                start = 0;
            }
            if (end > this._items.Count) {
                end = this._items.Count;
            }
            if (start > end) {
                start = end;
            }

            listOfVisibleItems = this._items.GetRange(start, end - start);
            return listOfVisibleItems;
        }

        private void MyDrawRectangle(Pen pen, Rectangle rectangle, Graphics graphics) {
            rectangle.Width -= 1;
            graphics.DrawRectangle(pen, rectangle);
            rectangle.Width += 1;
        }

        /// <summary>
        /// Method for painting icons
        /// </summary>
        /// <param name="rcClient"></param>
        /// <param name="clipRectangle"></param>
        /// <param name="graphics"></param>
        private void OnPaintIcons(Rectangle rcClient, Rectangle clipRectangle, Graphics graphics) {
            Image image;
            Rectangle rectangle = new Rectangle();
            Rectangle itemRectangle = this.CreateItemRectangle(this._itemSize.Width, this._largestItemTextSize.Height);

            List<TpuListViewItem> visibleItems = GetVisibleItems(this._grid.FirstVisibleIndex, this._grid.LastVisibleIndex);
            int i = 0;

            int nrOfRowToResize = this._grid.NumberOfRows;

            if ((this._viewMode & ViewModes.Menu) == ViewModes.Menu) {
                // In Menu mode, one marker per row of all items is drawn, not only the visible
                // rows. For example, 10 items in 4 columns gives 3 rows.
                nrOfRowToResize = (int)Math.Ceiling((this._items.Count) / (double)this._grid.NumberOfColumns);
            }

            // A column of row markers at the right edge is drawn only when the menu is taller than
            // the client area. Each marker is 8×3 and spaced 6 apart, and the column is centred
            // vertically. The cursor's row marker is drawn lighter.
            if (this._itemSize.Height * nrOfRowToResize > this.ClientRectangle.Height && (this._viewMode & ViewModes.Menu) == ViewModes.Menu) {
                Size arrowSize = new Size(8, 3);
                int yp = (this.ClientRectangle.Height - (nrOfRowToResize * (2 * arrowSize.Height))) / 2;
                Rectangle arrowRectangle = new Rectangle(base.ClientRectangle.Right - (arrowSize.Width + this._spacing), yp, arrowSize.Width, arrowSize.Height);
                for (int x = 0; x < nrOfRowToResize; x++) {
                    if (this._grid.NumberOfColumns > 0 && (this._cursor / this._grid.NumberOfColumns) == x) {
                        graphics.FillRectangle(GdiProxy.WhiteSmokeBrush, arrowRectangle);
                    }
                    else {
                        graphics.FillRectangle(GdiProxy.GrayBrush, arrowRectangle);
                    }
                    arrowRectangle.Y = arrowRectangle.Y + (2 * arrowRectangle.Height);
                }
            }

            foreach (TpuListViewItem listViewItem in visibleItems) {
                itemRectangle.X = rcClient.Left + ((i % this._grid.NumberOfColumns) * this._itemSize.Width);
                itemRectangle.Y = rcClient.Top + ((i / this._grid.NumberOfColumns) * this._itemSize.Height) + this._spacing;

                //Splitting up I and E parameter values with additional space, while in Icons mode:
                if (this._imageList.Images.Count > 0)
                    itemRectangle.Y = itemRectangle.Y + this._imageList.ImageSize.Height + this._spacing;

                if (itemRectangle.IntersectsWith(clipRectangle)) {
                    if ((i + this._grid.FirstVisibleIndex == this._cursor && this.m_bTpuFocused) || listViewItem.Selected == true)
                        this.DrawRectangle(itemRectangle, listViewItem, graphics);
                    if (base.Enabled) {
                        Drawing.Drawing.DrawText(graphics, listViewItem.Text, this.Font, this.m_Skin.Controls.GetCursor(this.TpuFocused, i + this._grid.FirstVisibleIndex == this._cursor).TextBrush, itemRectangle, this._stringFormat);
                    } else {
                        Drawing.Drawing.DrawText(graphics, listViewItem.Text, this.Font, this.m_Skin.Controls.GetCursor(this.TpuFocused, false).TextBrush, itemRectangle, this._stringFormat);
                    }
                        
                }
                
                if (listViewItem.ImageIndex != -1) {
                    rectangle.X = ((i % this._grid.NumberOfColumns) * this._itemSize.Width) + this._spacing;
                    rectangle.Y = ((i / this._grid.NumberOfColumns) * this._itemSize.Height) + this._spacing;

                    if (rectangle.IntersectsWith(clipRectangle)) {
                        if (listViewItem.ImageIndex < this._imageList.Images.Count) {
                            image = this._imageList.Images[listViewItem.ImageIndex];

                            if (image != null) {
                                // Centres the icon over the text column when the widest text is
                                // wider than the image.
                                if (this._largestItemTextSize.Width > image.Width) {
                                    rectangle.X = rectangle.X + ((this._largestItemTextSize.Width - image.Width) / 2);
                                }
                                rectangle.Width = image.Width;
                                rectangle.Height = image.Height;

                                graphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, TpuScrollableControlBase.m_ImageAttributes);

                                // The overlay is drawn in the same rectangle, on top of the base
                                // icon.
                                if (listViewItem.OverlayIndex != -1) {
                                    image = this._imageList.Images[listViewItem.OverlayIndex];

                                    if (image != null)
                                        graphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, TpuScrollableControlBase.m_ImageAttributes);
                                }
                            }
                        }
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Method for painting the list - in the List mode
        /// </summary>
        /// <param name="rcClient"></param>
        /// <param name="clipRectangle"></param>
        /// <param name="graphics"></param>
        private void OnPaintList(Rectangle rcClient, Rectangle clipRectangle, Graphics graphics) {
            Image image;
            Rectangle rectangle = new Rectangle();
            Rectangle itemRectangle = this.CreateItemRectangle(this._itemSize.Width, this._largestItemTextSize.Height);

            List<TpuListViewItem> visibleItems = GetVisibleItems(this._grid.FirstVisibleIndex, this._grid.LastVisibleIndex);
            int i = 0;
            
            foreach (TpuListViewItem listViewItem in visibleItems) {                
                itemRectangle.X = rcClient.Left + ((i % this._grid.NumberOfColumns) * this._itemSize.Width);
                itemRectangle.Y = rcClient.Top + ((i / this._grid.NumberOfColumns) * this._itemSize.Height) + this._spacing;
                itemRectangle.Width = this._itemSize.Width;
                
                // When the image list has images, the text starts after the image width so the
                // icon sits to the left of the text.
                if (this._imageList.Images.Count > 0)
                {
                    itemRectangle.X = itemRectangle.X + this._imageList.ImageSize.Width;
                    itemRectangle.Width = itemRectangle.Width - this._imageList.ImageSize.Width - this._spacing;
                }

                if (itemRectangle.IntersectsWith(clipRectangle)) {
                    if (i + this._grid.FirstVisibleIndex == this._cursor)
                        this.DrawRectangle(itemRectangle, listViewItem, graphics);
                    // The highlight uses the narrower text rectangle. The text is then drawn in
                    // the full item width.
                    itemRectangle.Width = this._itemSize.Width;

                    if (base.Enabled)
                        graphics.DrawString(listViewItem.Text, this.Font, m_Skin.Controls.GetCursor(this.TpuFocused, i + this._grid.FirstVisibleIndex == this._cursor).TextBrush, itemRectangle, this._stringFormat);
                    else
                        graphics.DrawString(listViewItem.Text, this.Font, m_Skin.Controls.GetCursor(false, false).TextBrush, itemRectangle, this._stringFormat);
                }
                if (listViewItem.ImageIndex != -1) {
                    rectangle.X = ((i % this._grid.NumberOfColumns) * this._itemSize.Width) + this._spacing;
                    rectangle.Y = ((i / this._grid.NumberOfColumns) * this._itemSize.Height) + this._spacing;
                    if (itemRectangle.IntersectsWith(clipRectangle)) {
                        if (listViewItem.ImageIndex < this._imageList.Images.Count) {
                            image = this._imageList.Images[listViewItem.ImageIndex];

                            if (image != null) {
                                rectangle.Width = image.Width;
                                rectangle.Height = image.Height;
                                graphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, TpuScrollableControlBase.m_ImageAttributes);
                            }
                        }
                    }
                }
                i++;
            }
        }

		private void DrawRectangle(Rectangle itemRectangle, TpuListViewItem listViewItem, Graphics graphics)
		{
			if (this.Enabled) {
                graphics.FillRectangle(this.m_Skin.GetBackground(listViewItem.Selected, this.m_bTpuFocused), itemRectangle);
                MyDrawRectangle(this.m_Skin.GetRounding(listViewItem.Selected, this.m_bTpuFocused), itemRectangle, graphics);
			} else {
                graphics.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, itemRectangle);
                MyDrawRectangle(this.m_Skin.RoundingPen, itemRectangle, graphics);
			}
		}

        /// <summary>
        /// Creates a new item rectangle - used for seeing if the item is to be drawn
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private Rectangle CreateItemRectangle(int width, int height) {
            return new Rectangle() {
                Width = width,
                Height = height
            };
        }

        /// <summary>
        /// Gets the width of the current item - not counting text size
        /// </summary>
        /// <returns></returns>
        private int GetItemWidth(Size largestItemSize) {
            int itemWidth = 0;
            if ((this._viewMode & ViewModes.Icons) == ViewModes.Icons) {
                // Icons are at least as wide as the image, with spacing on both sides. Menu mode
                // overrides this with a quarter of the client width.
                itemWidth = Math.Max(largestItemSize.Width, this._imageList.ImageSize.Width) + (2 * this._spacing);
                if ((this._viewMode & ViewModes.Menu) == ViewModes.Menu) {
                    itemWidth = this.ClientRectangle.Width / 4;
                }

            } else if ((this._viewMode & ViewModes.List) == ViewModes.List) {
                if (this._imageList.Images.Count > 0) {
                    itemWidth = largestItemSize.Width + this._imageList.ImageSize.Width + (2 * this._spacing);
                } else {
                    itemWidth = largestItemSize.Width + this._spacing;
                }
            }
            return itemWidth;
        }

        /// <summary>
        /// Gets the height of an item - not counting text size
        /// </summary>
        /// <returns></returns>
        private int GetItemHeight(Size largestItemSize) {
            int itemHeight = 0;

            if ((this._viewMode & ViewModes.Icons) == ViewModes.Icons) {
                if (this._imageList.Images.Count > 0)
                    itemHeight = this._spacing + largestItemSize.Height + this._imageList.ImageSize.Height + this._spacing;
                else
                    itemHeight = this._spacing + largestItemSize.Height + this._spacing;

                if ((this._viewMode & ViewModes.Menu) == ViewModes.Menu) {
                    // In Menu mode the height does not depend on the image: a third of the client
                    // height left after one text line. For example, height 120 and text 18 gives
                    // 34.
                    itemHeight = (this.ClientRectangle.Height - largestItemSize.Height) / 3;
                }
            } else if ((this._viewMode & ViewModes.List) == ViewModes.List) {
                // A list row is as tall as the taller of the text and the image, plus 1 and the
                // spacing.
                itemHeight = Math.Max(largestItemSize.Height, this._imageList.ImageSize.Height) + 1 + this._spacing;
            }

            return itemHeight;
        }

        /// <summary>
        /// Gets the number of visible rows
        /// </summary>
        /// <returns></returns>
        private int GetVisibleRows(Size itemSize) {
            // Rounds down, so a partly visible row does not count, but there is always one row.
            return Math.Max(1, this.ClientRectangle.Height / itemSize.Height);
        }

        /// <summary>
        /// Gets the number of visible columns
        /// </summary>
        /// <returns></returns>
        private int GetVisibleColumns(Size itemSize) {
            // There is always one column, even when an item is wider than the list.
            if (this.ScrollBarV != null) {
                Rectangle rc = this.ClientRectangle;
                return Math.Max(1, (rc.Width - this.ScrollBarV.Width) / itemSize.Width);
            } else {
                return Math.Max(1, (this.ClientRectangle.Width) / itemSize.Width);

            }
        }

        /// <summary>
        /// updates the scrollbars in the list
        /// </summary>
        private void UpdateScrollbars() {
            if (this.ScrollBarV != null) {
                this.ScrollBarV.Min = 0;
                // The scrollbar moves in rows. For example, 25 items in 2 columns gives a maximum
                // of 12.
                this.ScrollBarV.Max = ((this._items.Count - 1) / this._grid.NumberOfColumns);
                this.ScrollBarV.VisiblePartSize = this._grid.NumberOfRows;
                this.ScrollBarV.Position = this.Cursor / this._grid.NumberOfColumns;

                // The scrollbar is hidden once the whole list fits after loading. Otherwise it is
                // shown only in List mode when the items overflow the grid.
                if (this._grid.GridSize >= this._items.Count && this._loadingFinished) {
                    this.ScrollBars = enumScrollBars.None;
                    this.Invalidate();
                }
            } else {
                if (this._loadingFinished && this.ViewMode == ViewModes.List && this._grid.GridSize < this._items.Count) {
                        this.ScrollBars = enumScrollBars.Vertical;
                        this.ScrollBarV.DoubleBuffered = true;
                        this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Removes all items from the list
        /// </summary>
        public void RemoveAll() {
            this._items.Clear();
            // The cursor and the visible range start again at the top.
            this._cursor = 0;
            this._grid = new Grid(0, 0, 0, 0);
            this.Invalidate();
        }

        public void Select(string text, StringComparison stringComparison) {
            // Matches the text as stringComparison says.
            int index = this._items.FindIndex(x => string.Equals(x.Text, text, stringComparison));
            
            if (index != -1) {
                this.Cursor = index;

                if( this._grid.CursorOutsideGrid(Cursor) )
                {
                    // The grid starts at the found item when a full grid fits from there.
                    // Otherwise it is pinned to the end, so the last page stays full.
                    if( this._items.Count >= (Cursor + this._grid.GridSize))
                    {
                        this._grid.FirstVisibleIndex = Cursor;
                    } else {
                        this._grid.FirstVisibleIndex = this._items.Count - this._grid.GridSize;
                    }
                    this._grid.SetLastVisibleIndex();
                }

                Graphics graphics = this.CreateGraphics();
                try {
                    UpdateVisibleGrid(graphics);
                } finally {
                    if (graphics != null)
                        graphics.Dispose();
                }
            }
        }


        /// <summary>
        /// Handles when a key on the keyboard is pressed.
        /// </summary>
        public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey) {
            if (!base.Enabled) return false;
            // When focus is not locked, Up and Down are consumed here so the base class does not
            // move focus. Movement happens in OnTpuKeyChar.
            if (!m_bTpuFocusLockable) {
                switch (tpuKey.KeyData) {
                    case enumKeys.Shift:
                        //no parent stuff is done
                        break;
                    case enumKeys.Up:
                    case enumKeys.Down:
                        return true;//no parent stuff is done
                }
            }
            return base.OnTpuKeyDown(tpuKey);
        }

        /// <summary>
        /// Handles when a key on the keyboard is released.
        /// </summary>
        public override bool OnTpuKeyUp(TpuKeyEventArgs tpuKey) {
            return base.OnTpuKeyUp(tpuKey);
        }

        /// <summary>
        /// Handles when a valid key on the keyboard is used.
        /// </summary>
        public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey) {
            if (!base.Enabled) return false;
            // Must run before the switch. Shift together with an arrow key turns the move into a
            // page, top or bottom jump.
            this.SetPageScroll(tpuKey);
            switch (tpuKey.KeyData) {
                case enumKeys.Up:
                    if (this._pageScroll == Direction.Top) {
                        this.GoToTop();
                    } else {
                        // Up and Down move by one row, meaning the column count. Left and Right
                        // move by one item. The Cursor setter clamps the result to the list.
                        this.Cursor -= this._grid.NumberOfColumns;
                    }
                    break;
                case enumKeys.Down:
                    if (this._pageScroll == Direction.Bottom) {
                        this.GoToBottom();
                    } else {
                        this.Cursor += this._grid.NumberOfColumns;
                    }
                    break;
                case enumKeys.Left:
                    if (this._pageScroll == Direction.PageUp) {
                        this.Cursor -= this._grid.GridSize;
                    } else {
                        this.Cursor -= 1;
                    }
                    break;
                case enumKeys.Right:
                    if (this._pageScroll == Direction.PageDown) {
                        this.Cursor += this._grid.GridSize;
                    } else {
                        this.Cursor += 1;
                    }
                    break;
                case enumKeys.Enter:
                    if (this._onEnter != null) this._onEnter();

                    // Enter is handled here and is not passed to the base class.
                    return true;
            }
            return base.OnTpuKeyChar(tpuKey);
        }

        private void GoToTop() {
            this.Cursor = 0;
            this._grid.FirstVisibleIndex = 0;
            this._grid.SetLastVisibleIndex();
        }

        private void GoToBottom() {
            this.Cursor = this._items.Count - 1;
            // The first index is one grid before the last item. It may be negative on short lists.
            this._grid.FirstVisibleIndex = this.Cursor - this._grid.GridSize;
            this._grid.SetLastVisibleIndex();
        }

        private void SetPageScroll(TpuKeyEventArgs tpuKey) {
            if (tpuKey.Shift) {
                switch (tpuKey.KeyData) {
                    case enumKeys.Left:
                        this._pageScroll = Direction.PageUp;
                        break;
                    case enumKeys.Right:
                        this._pageScroll = Direction.PageDown;
                        break;
                    case enumKeys.Up:
                        this._pageScroll = Direction.Top;
                        break;
                    case enumKeys.Down:
                        this._pageScroll = Direction.Bottom;
                        break;
                    default:
                        this._pageScroll = Direction.None;
                        break;
                }
            } else {
                this._pageScroll = Direction.None;
            }
        }


        protected override void OnClick(EventArgs e) {
            base.OnClick(e);
            if (!base.Enabled) return;

            // Maps the screen mouse position to client coordinates, because the click arguments
            // carry no position.
            Point point = base.PointToClient(TpuListView.MousePosition);

            bool containsClick = base.ClientRectangle.Contains(point);
            if (!containsClick) {
                return;//no, mouse clicked outside this control
            }
            Graphics graphics = this.CreateGraphics();
            try {
                // Resizes the grid first, so the item size and column count match what was drawn
                // before the click is converted to an index.
                this.UpdateVisibleGrid(graphics);
            } finally {
                graphics.Dispose();
            }
            //which item the user has clicked?
            //x first
            int visibleX = point.X / this._itemSize.Width;
            if (visibleX > this._grid.NumberOfColumns - 1) {
                //clicked to the right of visible
                return;
            }

            //y - beware we might have scrolled down so we need to calculate that too
            int visibleY = point.Y / this._itemSize.Height;
            // The first visible item is where the view is scrolled to.
            int index = visibleX + (visibleY * this._grid.NumberOfColumns) + this._grid.FirstVisibleIndex;
            this.Cursor = index;
        }

        protected override void OnDoubleClick(EventArgs e) {
            if (!base.Enabled) return;
            // The double-click's first click has moved the cursor; it confirms as Enter does.
            base.OnDoubleClick(e);
            if (this._onEnter != null)
                this._onEnter();
        }

        public delegate void TpuListView_OnCursorChanged(int cursor);

        public delegate void TpuListView_OnEnter();

    }

}
