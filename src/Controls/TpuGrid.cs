/*
 * A grid control that keeps its cells in a flat row-major list, paints fixed header rows and
 * columns plus a scrolled data area with skin brushes, and moves a cursor cell in response to keys
 * and taps. TpuGridData owns the cells and column widths and calls back into its owning grid to
 * refresh scrollbars and repaint. The grid keeps the cursor, the view offset and the header
 * counts. Cursor moves go through CursorChanged, which clamps the cursor, scrolls so the cursor
 * cell is visible, and raises the scroll and cursor events. DoDrawGraphics and the click handlers
 * read that same offset, so header cells stay put while the data cells shift.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Paint.TPU.Skin;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	/// <summary>
	/// By default there is one header row and no header column. Cells in the header band are
	/// painted gray and never move when the view offset changes.
	/// </summary>
	public class TpuGrid : TpuScrollableControlBase
	{
		#region Delegates
		/// <summary>
		/// Raised when Enter is pressed and when a double-click lands on a data row or data cell.
		/// </summary>
		public delegate void TpuGrid_OnEnter();
		/// <summary>
		/// Receives the cursor after CursorChanged has clamped it and adjusted the view offset.
		/// </summary>
		public delegate void TpuGrid_OnCursorChanged(Point cursor);
		/// <summary>
		/// CursorChanged passes the number of columns and rows the view offset moved in that call,
		/// which can be zero or negative.
		/// </summary>
		public delegate void TpuGrid_OnScroll(
			int deltaX,	// Change of the extend of the drawing area;
			int deltaY	// Usually used to update scrollbars.
			);
		#endregion

		#region TpuGridItem
		/// <summary>
		/// One cell. An ImageIndex of -1 means no image. Black text reuses a shared brush when
		/// painted, while any other color gets a temporary brush.
		/// </summary>
		public class TpuGridItem
		{
			public String Text;
			public int ImageIndex;
			public object Tag;
			public Color Color;
			public TpuGridItem()
			{
				ImageIndex = -1;
                Color = Color.Black;
            }
			public TpuGridItem(string text) : this()
			{
				Text = text;
			}
		}
		#endregion

		#region Class TpuGridData
		/// <summary>
		/// Cells are stored row by row, at index row * Columns + column. For example, with 3
		/// columns the cell at column 2, row 1 is item 5. The row and column counters must match
		/// the list length for that formula to hold.
		/// </summary>
		public class TpuGridData : IEnumerable
		{
			protected ArrayList m_lstItems;
			protected ArrayList m_lstColumnInfo;
			protected int m_nRows;
			protected int m_nColumns;
			/// <summary>
			/// The owning grid. When it is null, ImageList falls back to m_ImageList, and Clear,
			/// AddColumn and DeleteRow skip their refresh calls.
			/// </summary>
			internal TpuGrid m_TpuGrid;

			protected ImageList m_ImageList;
			/// <summary>
			/// The owning grid's image list, which painting uses.
			/// </summary>
			public ImageList ImageList
			{ 
				get 
				{
					// When there is an owner, both the getter and the setter go straight through
					// to the grid's list, so m_ImageList is then left unused.
					return m_TpuGrid != null ? m_TpuGrid.ImageList : m_ImageList;
				}
				set 
				{
					if (m_TpuGrid != null) m_TpuGrid.ImageList = value; else m_ImageList = value;
				}
			}

			public TpuGridData(TpuGrid tpuGrid)
			{
				m_lstItems = new ArrayList();
				m_lstColumnInfo = new ArrayList();
				m_nRows = 0;
				m_nColumns = 0;
				m_TpuGrid = tpuGrid;
				m_ImageList = new ImageList();
				m_ImageList.ImageSize = new Size(16, 16);
			}

			/// <summary>
			/// Drops the cells and the column settings together, so any widths or alignments set
			/// earlier are lost.
			/// </summary>
			public void Clear()
			{
				m_nColumns = 0;
				m_nRows = 0;
				m_lstItems.Clear();
				m_lstColumnInfo.Clear();
				if (m_TpuGrid != null)
				{
					m_TpuGrid.UpdateScrollbars();
					m_TpuGrid.TpuInvalidate();
				}
			}
			/// <summary>
			/// Rebuilds from empty, adding columns first and then rows. Every cell therefore starts
			/// blank and every column returns to the default width and alignment.
			/// </summary>
			public void SetSize(
				int columns,
				int rows)
			{
				Clear();
				while (m_nColumns < columns)
					AddColumn();
				while (m_nRows < rows)
					AddRow();
			}

			/// <summary>
			/// Walks the rows from last to first and inserts a blank cell at the end of each row.
			/// Going backwards keeps the indices of rows not yet handled from shifting. Example:
			/// 2×2 cells 0..3 → inserts at 4, then at 2, giving rows [0,1,new] and [2,3,new].
			/// </summary>
			public int AddColumn()
			{
				for (int nRow = m_nRows-1; nRow >= 0; nRow--)
					m_lstItems.Insert(m_nColumns + nRow * m_nColumns, new TpuGridItem());
				m_lstColumnInfo.Add(new TpuGridColumnInfo());
				m_nColumns++;
				if (m_TpuGrid != null)
					m_TpuGrid.UpdateScrollbars();
				return m_nColumns;
			}
			/// <summary>
			/// New cells are appended as a whole row at the end of the list. Returns the new row
			/// count.
			/// </summary>
			public int AddRow()
			{
				for (int i = 0; i < m_nColumns; i++)
					m_lstItems.Add(new TpuGridItem());
				m_nRows++;
				// Once the first data row exists, a cursor still sitting in the header band is
				// moved onto it. This goes through the Row setter, so CursorChanged runs.
				if (m_nRows > m_TpuGrid.RowsHeader && m_TpuGrid.Row < m_TpuGrid.RowsHeader)
					m_TpuGrid.Row = m_TpuGrid.RowsHeader;
				if (m_TpuGrid != null)
					m_TpuGrid.UpdateScrollbars();
				return m_nRows;
			}
            /// <summary>
            /// Removes the row's block of Columns cells. Row numbers at or past the count are
            /// ignored. The cursor and the view offset are not adjusted here.
            /// </summary>
            public void DeleteRow(int row)
            {
                if (row >= m_nRows)
                    return;
                m_lstItems.RemoveRange(row * m_nColumns, m_nColumns);
                m_nRows--;
                if (m_TpuGrid != null)
                    m_TpuGrid.UpdateScrollbars();
            }
            /// <summary>
            /// Deletes at the same index repeatedly, because each removal moves the next row into
            /// that slot. Example: 5 rows with TruncRows(3) deletes index 3 twice, leaving 3 rows.
            /// </summary>
            public void TruncRows(int row)
            {
                while (m_nRows > row)
                {
                    DeleteRow(row);
                }
            }
			/// <summary>
			/// Out-of-range reads return null and out-of-range writes are ignored. The second check
			/// also covers a list shorter than Rows * Columns. Every successful write repaints the
			/// whole grid.
			/// </summary>
			public TpuGridItem this[int column, int row]
			{
				get
				{
					if (row >= m_nRows || column >= m_nColumns)
						return null;
					if (row * m_nColumns + column >= m_lstItems.Count)
						return null;
					return (TpuGridItem)m_lstItems[row * m_nColumns + column];
				}
				set
				{
					if (row >= m_nRows || column >= m_nColumns)
						return;
					if (row * m_nColumns + column >= m_lstItems.Count)
						return;
					m_lstItems[row * m_nColumns + column] = value;
					m_TpuGrid.TpuInvalidate();
				}
			}
			public int Rows
			{
				get
				{
					return m_nRows;
				}
			}
			public int Columns
			{
				get
				{
					return m_nColumns;
				}
			}
			/// <summary>
			/// Returns null for column numbers past the stored settings. The drawing and hit-test
			/// code checks for that or relies on staying in range.
			/// </summary>
			public TpuGridColumnInfo GetColumnInfo(int column)
			{
				if (column >= m_lstColumnInfo.Count)
					return null;
				return (TpuGridColumnInfo)m_lstColumnInfo[column];
			}
			/// <summary>
			/// Yields every cell in row-major order, header cells included.
			/// </summary>
			IEnumerator IEnumerable.GetEnumerator()
			{
				return m_lstItems.GetEnumerator();
			}
		}
		#endregion
		#region Class TpuGridColumn
		/// <summary>
		/// Width is in pixels, 75 by default. Alignment is mapped to Near, Center or Far when the
		/// cell text is drawn.
		/// </summary>
		public class TpuGridColumnInfo
		{
			public enum TextAlignment { Left, Center, Right };

			public int Width;
			public TextAlignment Alignment;
			public TpuGridColumnInfo()
			{
				Width = 75;
				Alignment = TextAlignment.Left;
			}
		}
		#endregion
		#region Fields
		private TpuGrid_OnEnter m_OnEnter;
		private TpuGrid_OnCursorChanged m_OnCursorChanged;
		private TpuGrid_OnScroll m_OnScroll;
		/// <summary>
		/// Pixel width of the thin position bar drawn at the right edge when rows overflow. The two
		/// gripper constants space the three grip lines painted on its thumb.
		/// </summary>
		private const int _WidthPositionIndicator = 6;
		private const int _GripperSpacingBorder = 1;
		private const int _GripperSpacingLines = 2;

		/// <summary>
		/// Shared by every grid instance. The first constructor to run creates them, and later
		/// instances reuse them.
		/// </summary>
		static private Brush m_BrushText;
		static private Brush m_BrushHeaderBackground;
		static private Brush m_BrushHeaderBackgroundSelected;
        /// <summary>
        /// One StringFormat per grid. Its Alignment is overwritten for each cell during painting.
        /// </summary>
        private StringFormat m_StringFormat;

		public event TpuGrid_OnEnter OnEnter
		{
			// Synchronized makes add and remove lock the instance, so concurrent subscriptions do
			// not lose handlers.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnEnter += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnEnter -= value;
			}
		}
		public event TpuGrid_OnCursorChanged OnCursorChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnCursorChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnCursorChanged -= value;
			}
		}
		public event TpuGrid_OnScroll OnScroll
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnScroll += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnScroll -= value;
			}
		}

		/// <summary>
		/// X is how many non-header columns are scrolled off to the left. Y is how many data rows
		/// are scrolled past the header rows. Header cells ignore both values.
		/// </summary>
		protected Point m_ViewOffset;
		// This is the cell currently selected, not the one on top-left.
		protected Point m_Cursor;
		/// <summary>
		/// When true, the whole cursor row is highlighted, and Left/Right page or jump through rows
		/// instead of moving between columns.
		/// </summary>
		protected bool m_bWholeLineSelection;
		protected TpuGridData m_GridData;

		protected int m_nRowsHeader;
		protected int m_nColumnsHeader;
		protected int m_nCellHeight;
		protected ImageList m_ImageList;

		protected Color m_colorBackground;
		protected TpuPadEdit m_TpuPadEdit;
		#endregion
		#region Properties
		public Point ViewOffset
		{
			get
			{
				return m_ViewOffset;
			}
		}
		/// <summary>
		/// A value at or past Rows leaves Y as it is but still runs CursorChanged, which re-clamps
		/// and scrolls. Setting the current value does nothing and raises no event.
		/// </summary>
		public int Row
		{
			get
			{
				return m_Cursor.Y;
			}
			set
			{
				if (m_Cursor.Y == value)
					return;
				if (value < m_GridData.Rows)
				{
					m_Cursor.Y = value;
				}
				CursorChanged();
				TpuInvalidate();
			}
		}
		/// <summary>
		/// Works like Row. The final column is settled by CursorChanged, which also keeps it out of
		/// the header columns.
		/// </summary>
		public int Column
		{
			get
			{
				return m_Cursor.X;
			}
			set
			{
				if (m_Cursor.X == value)
					return;
				if (value < m_GridData.Columns)
				{
					m_Cursor.X = value;
				}
				CursorChanged();
				TpuInvalidate();
			}
		}
		public bool WholeLineSelection
		{
			get
			{
				return m_bWholeLineSelection;
			}
			set
			{
				if (m_bWholeLineSelection == value)
					return;
				m_bWholeLineSelection = value;
				TpuInvalidate();
			}
		}

		public TpuGridData Items
		{
			get
			{
				return m_GridData;
			}
		}
		public int RowsHeader
		{
			get
			{
				return m_nRowsHeader;
			}
			set
			{
				if (m_nRowsHeader == value)
					return;
				m_nRowsHeader = value;
				// The cursor is clamped with the new header count.
				CursorChanged();
				TpuInvalidate();
			}
		}
		public int ColumnsHeader
		{
			get
			{
				return m_nColumnsHeader;
			}
			set
			{
				if (m_nColumnsHeader == value)
					return;
				m_nColumnsHeader = value;
				CursorChanged();
				TpuInvalidate();
			}
		}

		/// <summary>
		/// Recreated lazily with 16×16 images if it has been set to null. Painting only draws
		/// images while m_ImageList is non-null.
		/// </summary>
		public ImageList ImageList
		{
			get
			{
				if (m_ImageList == null)
				{
					m_ImageList = new ImageList();
					m_ImageList.ImageSize = new Size(16, 16);
				}
				return m_ImageList;
			}
			set
			{
				m_ImageList = value;
				TpuInvalidate();
			}
		}

		public Color Background
		{
			get
			{
				return m_colorBackground;
			}
			set
			{
				if (m_colorBackground == value)
					return;
				m_colorBackground = value;
				TpuInvalidate();
			}
		}

		/// <summary>
		/// Counts a partly shown row as well, header rows included. Example: a 100 px area with 22
		/// px cells gives 5 here and 4 from RowsFullyVisible.
		/// </summary>
		public int RowsVisible
		{
			get
			{
				Rectangle rc = this.ClientRectangle;
				DrawFocusBorder(null, ref rc);
				return (int)Math.Ceiling((double)rc.Height / (double)m_nCellHeight);
			}
		}
		public int RowsFullyVisible
		{
			get
			{
				Rectangle rc = this.ClientRectangle;
				DrawFocusBorder(null, ref rc);
				return (int)Math.Floor((double)rc.Height / (double)m_nCellHeight);
			}
		}
		#endregion
		#region Construction
		public TpuGrid()
		{
            // Key filtering starts off. The control can take focus, and it is not focus-lockable,
            // which enables the grid's own Up/Down edge handling.
            m_bFilterNextKeyEvents = false; 
			m_bTpuCanFocus = true;
			m_bTpuFocusLockable = false;
			m_GridData = new TpuGridData(this);
			m_nRowsHeader = 1;
			m_nColumnsHeader = 0;
            Graphics g = CreateGraphics();
			SizeF sz = g.MeasureString("|", Font);
			// Row height is the measured text height plus 4 px. It is raised below to at least the
			// image height + 1, so a 16 px image forces 17 px rows.
			m_nCellHeight = (int)sz.Height + 4;
			g.Dispose();
            m_bWholeLineSelection = true;
			// Cursor on at least one column and row
			m_Cursor = new Point(0, 0);
			m_ViewOffset = new Point(0, 0);
			m_colorBackground = Color.White;
			m_ImageList = new System.Windows.Forms.ImageList();
			m_ImageList.ImageSize = new System.Drawing.Size(16, 16);
			if (m_nCellHeight < m_ImageList.ImageSize.Height + 1)
				m_nCellHeight = m_ImageList.ImageSize.Height + 1;

			DoubleBuffered = true;
			this.Transparent = false;
			m_StringFormat = new StringFormat();
			m_StringFormat.Alignment = StringAlignment.Near;
			m_StringFormat.LineAlignment = StringAlignment.Center;

			// The base control's scroll bars are turned off. Scrolling is done by the view offset
			// and the painted position bar.
			ScrollBars = enumScrollBars.None;
			if (m_BrushText == null)
				m_BrushText = new SolidBrush(Color.Black);
			if (m_BrushHeaderBackground == null)
				m_BrushHeaderBackground = new SolidBrush(Color.LightGray);
			if (m_BrushHeaderBackgroundSelected == null)
				m_BrushHeaderBackgroundSelected = new SolidBrush(Color.DarkGray);
		}
		#endregion
		#region Font size override to update m_nCellHeight
		/// <summary>
		/// Recomputes the row height from the new font, measured the same way as in the
		/// constructor. Row positions, hit testing and RowsVisible all follow the new height.
		/// </summary>
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
                Graphics g = CreateGraphics();
				SizeF sz = g.MeasureString("|", Font);
				m_nCellHeight = (int)sz.Height + 4;
				g.Dispose();
			}
		}
		#endregion
		#region Skin Management
		/// <summary>
		/// Delegates to TpuGridData.SetSize, which also resets the column widths.
		/// </summary>
		public void SetSize(
			int columns,
			int rows)
		{
			m_GridData.SetSize(columns, rows);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			TpuInvalidate();
		}

		/// <summary>
		/// Public entry that lets another control paint this grid into its own DrawEventArgs and
		/// rectangle.
		/// </summary>
		public void PaintGrid(DrawEventArgs e, Rectangle rcClient)
		{
			DoDrawGraphics(e, rcClient);
		}

		// Attempted to fix so it works in design mode as well, do NOT
		// use Invalidate in DoDrawGraphics as it could cause recursion!
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
            // A failure in base painting is logged, and the grid still paints itself.
            try
            {
                base.DoDrawGraphics(e, rcClient);
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
            }
            Graphics g = e.Graphics;
			try
			{
				// Without a skin, only a white background and a frame are drawn. Shrinking by 1
				// keeps DrawRectangle's right and bottom edges inside the area.
				if (this.m_Skin == null)
				{
					rcClient.Width--;
					rcClient.Height--;
					g.Clear(Color.White);
					g.DrawRectangle(GdiProxy.BlackPen, rcClient);
					return;
				}
				g.Clear(m_colorBackground);
				DrawFocusBorder(g, ref rcClient);
				#region Vertical scrollbar
				int nRowsVisible;
				Rectangle rcs;
				// The row count for the bar uses the control height, not the inner client
				// rectangle.
				if (m_nCellHeight == 0)
					nRowsVisible = 0;
                else
                    nRowsVisible = this.Height / m_nCellHeight;
				if (nRowsVisible < this.Items.Rows)
				{
					rcs = rcClient;
					rcs.X = rcClient.Right - _WidthPositionIndicator;
					rcs.Width = _WidthPositionIndicator;
					
					g.FillRectangle(GdiProxy.WhiteSmokeBrush, rcs);
					
					int nBot = rcs.Height;
					// The thumb top and size are proportional to the view offset and to the
					// visible rows out of the total. The integer division happens before Ceiling.
					// Example: 200 px bar, 40 rows, offset 10, 10 visible → top 50, size 50.
					int nMoved = (int)Math.Ceiling((double)(this.m_ViewOffset.Y * rcs.Height / this.Items.Rows)) + rcs.Top;
					int nGripperPosition = (int)Math.Ceiling((double)(nRowsVisible * rcs.Height / this.Items.Rows)) + rcs.Top;

					// The thumb is kept inside the bar. If it would run past the bottom, it is cut
					// to end there.
					rcs.Y = Math.Max(nMoved, rcs.Top);
					if (rcs.Y + nGripperPosition <= nBot)
						rcs.Height = nGripperPosition;
					else
						rcs.Height = nBot - rcs.Y;			

					g.FillRectangle(m_BrushHeaderBackground, rcs);
					// The three grip lines are drawn only on a thumb taller than 9 px, centered
					// vertically with 2 px between lines.
					if (rcs.Height > 9)
					{
						int nPos;
						int nLeft;
						int nRight;
						nPos = rcs.Height / 2 - _GripperSpacingLines + rcs.Y;
						nLeft = _GripperSpacingBorder + rcs.X;
						nRight = rcs.Width - _GripperSpacingBorder - _GripperSpacingLines + rcs.X;
						g.DrawLine(GdiProxy.GrayPen, nLeft, nPos, nRight, nPos);
						nPos += _GripperSpacingLines;
						g.DrawLine(GdiProxy.GrayPen, nLeft, nPos, nRight, nPos);
						nPos += _GripperSpacingLines;
						g.DrawLine(GdiProxy.GrayPen, nLeft, nPos, nRight, nPos);
					}
					rcs.X--;
					rcs.Height--;
					g.DrawRectangle(GdiProxy.GrayPen, rcs);
					// Cells are narrowed so they do not paint over the bar.
					rcClient.Width -= _WidthPositionIndicator; //Not a real scroll bar.
				}
				#endregion
				rcClient.Width--;
				rcClient.Height--;
				Rectangle rc = new Rectangle();
				rc.X = rcClient.Left;
				TpuGridItem item;
				bool bFocused;
				int column;
				int row;
				int c;
				// Draw headers separately, so they are never "scrolled away".
				int columns = m_GridData.Columns;
				// The number of row slots that fit. The extra slot added below paints a partly
				// visible last row.
				int rows = rcClient.Height / m_nCellHeight;
				int r;
				TpuGridColumnInfo colInfo;
				int nImageWidth;
				Rectangle rcImage = new Rectangle();
				rows++;	// one extra cell is needed for partial visibility
				// c is the on-screen slot. Header slots show their own column, and later slots
				// show column c + ViewOffset.X. Example: 1 header column and offset 2 → slot 1
				// shows column 3.
				for (c = 0; c < columns; c++)
				{
					column = c;
					if (c >= m_nColumnsHeader)
						column += m_ViewOffset.X;
					if (column >= columns)
						break;
					colInfo = m_GridData.GetColumnInfo(column);
					rc.Height = m_nCellHeight;
					rc.Width = colInfo.Width;
					// The last visible column is cut at the client's right edge.
					if (rc.X + rc.Width > rcClient.Width + rcClient.Left)
						rc.Width = rcClient.Width - rc.X + rcClient.Left;
					// Columns starting left of the clip rectangle are skipped, but rc.X still
					// advances past them at the bottom of the loop.
					if (rc.Left >= e.ClipRectangle.Left)
					{
						// Draw every cell individually...
						for (r = 0; r < rows; r++)
						{
							// Rows use the same slot mapping as columns: header slots are fixed
							// and data slots shift by ViewOffset.Y.
							row = r;
							if (r >= m_nRowsHeader)
								row += m_ViewOffset.Y;
							if (row >= m_GridData.Rows)
								break;
							rc.Y = rcClient.Top + r * m_nCellHeight;
							if (e.ClipRectangle.IntersectsWith(rc))
							{
								// Header cells are filled darker when they lie on the cursor row,
								// or, without whole-line selection, on the cursor column.
								if (r < m_nRowsHeader || c < m_nColumnsHeader)
								{
									if (row == this.Row || (column == this.Column && !this.WholeLineSelection))
										g.FillRectangle(m_BrushHeaderBackgroundSelected, rc);
									else
										g.FillRectangle(m_BrushHeaderBackground, rc);
									g.DrawRectangle(GdiProxy.GrayPen, rc);
								}
								else
								{
									// On the cursor row, the selected cells use the skin's focused
									// background only when the control has focus and the lock
									// rules allow it. A disabled control uses the disabled brush
									// instead.
									if (r + m_ViewOffset.Y == m_Cursor.Y)
									{
										if (m_bWholeLineSelection || (c >= m_nColumnsHeader && c + m_ViewOffset.X == m_Cursor.X))
										{
											bFocused = TpuFocused && (!m_bTpuFocusLockable || !m_bTpuFocusLockEnabled || m_bTpuFocusLocked);
											if (base.Enabled)
												g.FillRectangle(m_Skin.GetBackground(false, bFocused), rc);
											else
												g.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rc);
										}
										else
										{
											if (this.Enabled)
											{
												// Stripes count from the first data slot on screen,
												// not from the data row. Even slots get the skin
												// background and odd slots get WhiteSmoke, so the
												// pattern stays fixed while scrolling.
												if (((r - m_nRowsHeader) %2) == 0)
													g.FillRectangle(m_Skin.GetBackground(false, false), rc);
												else
													g.FillRectangle(GdiProxy.WhiteSmokeBrush, rc);
											}
											else
												g.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rc);
										}
									}
									else
									{
										if (this.Enabled)
										{
											if (((r - m_nRowsHeader) %2) == 0)
												g.FillRectangle(m_Skin.GetBackground(false, false), rc);
											else
												g.FillRectangle(GdiProxy.WhiteSmokeBrush, rc);
										}
										else
											g.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rc);
									}
									g.DrawRectangle(m_Skin.GetRounding(false, false), rc);
								}
								item = m_GridData[column, row];
								nImageWidth = 0;
								if (item != null)
								{
									// A 2 px inset on every side. The image is drawn at its full
									// size at the top-left corner. The text moves right by the
									// image width, scaled down when the image is taller than the
									// cell, plus 2 px.
									rc.X += 2;
									rc.Width -= 4;
									rc.Y += 2;
									rc.Height -= 4;
									if (item.ImageIndex >= 0 && m_ImageList != null
										&& item.ImageIndex < this.ImageList.Images.Count)
									{
										rcImage.X = rc.X;
										rcImage.Y = rc.Y;
										rcImage.Width = m_ImageList.ImageSize.Width;
										rcImage.Height = m_ImageList.ImageSize.Height;
										// Example: a 16×16 image in an inset cell 13 px high
										// shifts the text by 13 + 2 = 15 px.
										if (m_ImageList.ImageSize.Height > rc.Height)
											nImageWidth = rc.Height * m_ImageList.ImageSize.Width / m_ImageList.ImageSize.Height;
										else
											nImageWidth = m_ImageList.ImageSize.Width;
										g.DrawImage(this.ImageList.Images[item.ImageIndex],
													rcImage,					
													0,
													0,
													m_ImageList.ImageSize.Width,
													m_ImageList.ImageSize.Height,
													GraphicsUnit.Pixel,
													TpuControlBase.m_ImageAttributes);
										nImageWidth += 2;
									}
									else nImageWidth = 0;
									rc.X += nImageWidth;
									rc.Width -= nImageWidth;
									switch (colInfo.Alignment)
									{
										case TpuGridColumnInfo.TextAlignment.Left:
											m_StringFormat.Alignment = StringAlignment.Near;
											break;
										case TpuGridColumnInfo.TextAlignment.Center:
											m_StringFormat.Alignment = StringAlignment.Center;
											break;
										case TpuGridColumnInfo.TextAlignment.Right:
											m_StringFormat.Alignment = StringAlignment.Far;
											break;
									}
									// Black text reuses the shared brush; any other color gets a
									// brush for this draw, disposed after it.
									if (item.Color == Color.Black)
										g.DrawString(item.Text, Font, m_BrushText,  rc, m_StringFormat);
									else
										using (Brush brush = new SolidBrush(item.Color))
											g.DrawString(item.Text, Font, brush, rc, m_StringFormat);
									// Undoes the image shift and the inset, so rc.X advances by
									// the full column width below.
									rc.X -= nImageWidth;
									rc.Width += nImageWidth;
									rc.Height += 4;
									rc.Y -= 2;
									rc.Width += 4;
									rc.X -= 2;
								}
							}
						}
					}
					rc.X += rc.Width;
					// Stops once the next column would start past the client width.
					if (rc.X > rcClient.Width)
						break;
				}
				#region Position indicator
				// Outlines the cursor cell, or every cell of the cursor row, with the skin's
				// rounding pen. This happens only while enabled, focused, and with the cursor
				// outside the header band. The height is cut at the client bottom.
				if (m_Cursor.Y < m_GridData.Rows)
				{
					rc.X = rcClient.Left;
					rc.Y = rcClient.Top + (m_Cursor.Y - m_ViewOffset.Y) * m_nCellHeight;
					rc.Height = m_nCellHeight;
					if (rc.Y + rc.Height > rcClient.Top + rcClient.Height)
						rc.Height -= (rc.Y + rc.Height) - (rcClient.Top + rcClient.Height);
					for (c = 0; c < columns; c++)
					{
						column = c;
						if (c >= m_nColumnsHeader)
							column += m_ViewOffset.X;
						if (column >= columns)
							break;
						rc.Width = m_GridData.GetColumnInfo(column).Width;
						if (rc.Left + rc.Width > rcClient.Left + rcClient.Width)
							rc.Width -= (rc.Left + rc.Width) - (rcClient.Left + rcClient.Width);
						rc.Y = rcClient.Top + (m_Cursor.Y - m_ViewOffset.Y) * m_nCellHeight ;
						bFocused = TpuFocused && (!m_bTpuFocusLockable || !m_bTpuFocusLockEnabled || m_bTpuFocusLocked);
						if (base.Enabled)
						{
							if (bFocused && m_Cursor.X >= m_nColumnsHeader && m_Cursor.Y >= m_nRowsHeader)
							{
								if (m_bWholeLineSelection)
									g.DrawRectangle(m_Skin.GetRounding(false, bFocused), rc);
								else if (column == m_Cursor.X)
									g.DrawRectangle(m_Skin.GetRounding(false, bFocused), rc);
							}
						}
						rc.X += rc.Width;
					}
				}
				// The attached pad editor is repainted after the grid so it stays on top of the
				// cells.
				if (m_TpuPadEdit != null)
				{
					m_TpuPadEdit.TpuInvalidate();
				}
				#endregion
			}
			catch(Exception ex)
			{
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
            }
		}


		/// <summary>
		/// Set on key-down when Up is pressed at the first data row or Down at the last row of a
		/// grid that is not focus-lockable. The following key-up and key-char are then swallowed,
		/// so the grid does not also move the cursor.
		/// </summary>
		private bool m_bFilterNextKeyEvents;
		public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			// Up/Down inside the data rows are claimed here. OnTpuKeyChar then does the actual
			// move.
			m_bFilterNextKeyEvents = false;
			if (!m_bTpuFocusLockable)
			{
				switch (tpuKey.KeyData)
				{
					case enumKeys.Up:
						if (m_Cursor.Y > this.RowsHeader)
							return true;
						m_bFilterNextKeyEvents = true;
						break;
					case enumKeys.Down:
						if (m_Cursor.Y < this.Items.Rows - 1)
							return true;
						m_bFilterNextKeyEvents = true;
						break;
				}
			}
			if (base.Enabled)
			{
				// Keys go to the attached pad editor first, while enabled, and the base control
				// only sees keys the editor did not take.
				if (m_TpuPadEdit != null)
				{
					if (m_TpuPadEdit.OnTpuKeyDown(tpuKey))
					{
						return true;
					}
				}
			}
			return base.OnTpuKeyDown (tpuKey);
		}
		public override bool OnTpuKeyUp(TpuKeyEventArgs tpuKey)
		{
			if (m_bFilterNextKeyEvents)
				return true;
			if (base.Enabled)
			{
				if (m_TpuPadEdit != null)
				{
					if (m_TpuPadEdit.OnTpuKeyUp(tpuKey))
					{
						return true;
					}
				}
			}
			return base.OnTpuKeyUp (tpuKey);
		}
		public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			if (m_bFilterNextKeyEvents)
				return true;
			if ((m_TpuPadEdit != null) && m_TpuPadEdit.OnTpuKeyChar(tpuKey))
				return true;
			// Keys the base control handles stop here, except Up and Down, which the grid still
			// processes.
			if (base.OnTpuKeyChar(tpuKey) && tpuKey.KeyData != enumKeys.Down && tpuKey.KeyData != enumKeys.Up)
				return true;
			// A focus-lockable grid that is not currently locked leaves navigation keys unhandled.
			if (this.m_bTpuFocusLockable && this.m_bTpuFocusLockEnabled && !this.m_bTpuFocusLocked)
				return false;
			switch (tpuKey.KeyData)
			{
				case enumKeys.Up:
					// Shift jumps to the first data row or the last row. Otherwise the cursor
					// moves by one through Select, which clamps.
					if (TpuKeyPressed(enumKeys.Shift))
						this.Select(NavigationDirection.First);
					else
						this.Select(NavigationDirection.Previous);
					return true;
				case enumKeys.Down:
					if (TpuKeyPressed(enumKeys.Shift))
						this.Select(NavigationDirection.Last);
					else
						this.Select(NavigationDirection.Next);
					return true;
				case enumKeys.Left:
					// Without whole-line selection, the column moves and CursorChanged clamps it
					// to the data columns.
					if (!m_bWholeLineSelection)
					{
						m_Cursor.X -= 1;
						CursorChanged();
						TpuInvalidate();
					}
					else if (TpuKeyPressed(enumKeys.Shift))
					{
						// Shift+Left moves up past rows whose first-column text starts with the
						// same letter, ignoring case, and stops on the first row with a different
						// letter or at the first data row. Rows with empty text are passed over.
						// Example: Apple(1), Bear(2), Bee(3) with the cursor on 3 → stops on 1.
						string text = this.Items[0, m_Cursor.Y]?.Text;
						if (!string.IsNullOrEmpty(text))
						{
							char first = text.ToLower()[0];
							while (m_Cursor.Y > this.RowsHeader)
							{
								text = this.Items[0, m_Cursor.Y].Text;
								if (!string.IsNullOrEmpty(text) && first != text.ToLower()[0])
									break;
								m_Cursor.Y--;
							}
							CursorChanged();
							TpuInvalidate();
						}
					}
					else
					{
						// Pages up by the visible rows minus the header rows minus one. Example:
						// 10 visible and 1 header → 8 rows. CursorChanged clamps the result.
						m_Cursor.Y -= this.RowsVisible - m_nRowsHeader - 1;
						CursorChanged();
						TpuInvalidate();
					}
					return true;
				case enumKeys.Right:
					if (!m_bWholeLineSelection)
					{
						m_Cursor.X += 1;
						CursorChanged();
						TpuInvalidate();
					}
					else if (TpuKeyPressed(enumKeys.Shift))
					{
						string text = this.Items[0, m_Cursor.Y]?.Text;
						if (!string.IsNullOrEmpty(text))
						{
							char first = text.ToLower()[0];
							// Shift+Right moves down the same way. It can run to Rows, and
							// CursorChanged then pulls the cursor back to the last row.
							while (m_Cursor.Y < this.Items.Rows)
							{
								text = this.Items[0, m_Cursor.Y].Text;
								if (!string.IsNullOrEmpty(text) && first != text.ToLower()[0])
									break;
								m_Cursor.Y++;
							}
							CursorChanged();
							TpuInvalidate();
						}
					}
					else
					{
						m_Cursor.Y += this.RowsVisible - m_nRowsHeader - 1;
						CursorChanged();
						TpuInvalidate();
					}
					return true;
				// Enter is consumed even with no handler attached. Handler exceptions are logged.
				case enumKeys.Enter:
					if (m_OnEnter != null)
					{
						try
						{
							m_OnEnter();
						}
						catch (Exception e)
						{
                            DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
                        }
					}
					return true;
				default:
					return base.OnTpuKeyChar (tpuKey);
			}
		}

		public void Select(NavigationDirection direction)
		{
			Select(direction, 1);
		}
		/// <summary>
		/// Next and Previous move by count. First goes to the first data row and Last to Rows,
		/// which the upper clamp turns into the last row. The lower clamp runs first, so the upper
		/// one wins when there are too few rows. CursorChanged runs only on a real change.
		/// </summary>
		public void Select(NavigationDirection direction, int count)
		{
			int dCursor = m_Cursor.Y;
			switch (direction)
			{
				case NavigationDirection.Next:
					dCursor += count;
					break;
				case NavigationDirection.Previous:
					dCursor -= count;
					break;
				case NavigationDirection.First:
					dCursor = m_nRowsHeader;
					break;
				case NavigationDirection.Last:
					dCursor = m_GridData.Rows;
					break;
			}
			if (dCursor < m_nRowsHeader) dCursor = m_nRowsHeader;
			if (dCursor >= m_GridData.Rows) dCursor = m_GridData.Rows - 1;
			if (m_Cursor.Y != dCursor)
			{
				m_Cursor.Y = dCursor;
				CursorChanged();
				TpuInvalidate();
			}
		}
		/// <summary>
		/// Moves only the view offset: the cursor is not touched, and neither CursorChanged nor
		/// OnScroll runs. The offset is capped at Rows - RowsHeader - 1. Example: 20 rows and 1
		/// header → at most 18, leaving row 19 in the first data slot.
		/// </summary>
		public void Scroll(NavigationDirection direction, int count)
		{
			int dView = m_ViewOffset.Y;
			switch (direction)
			{
				case NavigationDirection.Next:
					dView += count;
					break;
				case NavigationDirection.Previous:
					dView -= count;
					break;
				case NavigationDirection.First:
					// Offset 0 shows the first data row under the header rows.
					dView = 0;
					break;
				case NavigationDirection.Last:
					dView = m_GridData.Rows;
					break;
			}
			if (dView < 0) dView = 0;
			if (dView >= m_GridData.Rows - m_nRowsHeader) dView = m_GridData.Rows - m_nRowsHeader - 1;
			if (m_ViewOffset.Y != dView)
			{
				m_ViewOffset.Y = dView;
				TpuInvalidate();
			}
		}

		[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void SetSkin(DRAVEVIO.Robotics.Paint.TPU.Skin.Skin skin)
		{
			// After a skin arrives, the cursor is clamped and scrolled, because CursorChanged does
			// nothing while there is no skin.
			base.SetSkin (skin);
			CursorChanged();
		}

		/// <summary>
		/// Order matters: the cursor is clamped first, and the offset is adjusted only after that.
		/// Example: 20 px rows, 100 px client, cursor 7, offset 0 → offset grows to 3, since
		/// (7-3+1)*20 = 100 no longer exceeds 100. The scroll deltas and the cursor are then
		/// reported, and the scrollbars are refreshed.
		/// </summary>
		protected void CursorChanged()
		{
			if (m_Skin == null)
				return;
			int d = 0;
			if (m_Cursor.Y >= this.Items.Rows)
				m_Cursor.Y = this.Items.Rows - 1;
			if (m_Cursor.Y < m_nRowsHeader)
				m_Cursor.Y = m_nRowsHeader;
			if (m_Cursor.X >= this.Items.Columns)
				m_Cursor.X = this.Items.Columns - 1;
			if (m_Cursor.X < m_nColumnsHeader)
				m_Cursor.X = m_nColumnsHeader;
			while ((m_Cursor.Y - m_ViewOffset.Y + 1) * m_nCellHeight > this.ClientRectangle.Height)
			{
				m_ViewOffset.Y += 1;
				d++;
			}
			// Scrolls up while the cursor row would be under the header rows.
			while ((m_Cursor.Y - m_ViewOffset.Y - m_nRowsHeader) * m_nCellHeight < 0 && m_ViewOffset.Y > 0)
			{
				m_ViewOffset.Y -= 1;
				d--;
			}
			// Scrolls the columns after the header columns so the cursor column is shown whole.
			int dX = 0;
			while (m_Cursor.X - m_ViewOffset.X < m_nColumnsHeader && m_ViewOffset.X > 0)
			{
				m_ViewOffset.X -= 1;
				dX--;
			}
			// Moves right one column at a time until the cursor cell's right edge fits in the
			// client width. Each step recomputes the extent through GetCellExtends using the new
			// offset.
			while (m_Cursor.X - m_ViewOffset.X > m_nColumnsHeader && GetCellExtends(m_Cursor.X, m_Cursor.Y).Right - 1 > this.ClientRectangle.Width)
			{
				m_ViewOffset.X += 1;
				dX++;
			}
			// Handler exceptions are logged, so a failing subscriber cannot stop the cursor event
			// or the scrollbar update.
			try
			{
				if (m_OnScroll != null)
					m_OnScroll(dX, d);
			}
			catch (Exception e)
			{
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
            }
			try
			{
				if (m_OnCursorChanged != null)
					m_OnCursorChanged(m_Cursor);
			}
			catch (Exception e)
			{
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
            }
			UpdateScrollbars();
		}

		#endregion
		#region Events

		/// <summary>
		/// Hit testing uses the current mouse position. Taps outside the client area, on header
		/// rows, or below the last row change nothing. The row is the tap height divided by the row
		/// height, plus the view offset.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
			if (base.Enabled)
			{
				Point pt;
				Rectangle rc;
				int row;
				int j;
				int column;
				TpuGridColumnInfo colInfo;
				int i;

				pt = new Point(Control.MousePosition.X, Control.MousePosition.Y);
				pt = this.PointToClient(pt);
				if (pt.X < this.ClientRectangle.X
					|| pt.X > this.ClientRectangle.Right
					|| pt.Y < this.ClientRectangle.Top
					|| pt.Y > this.ClientRectangle.Bottom)
					return;

				rc = this.ClientRectangle;
				rc.X++;
				rc.Y++;
				rc.Width--;
				rc.Height--;
				DrawFocusBorder(null, ref rc);
				// Row and ColumnsHeader are not scrolled
				row = (pt.Y - this.ClientRectangle.Top) / m_nCellHeight + m_ViewOffset.Y;
				if (row - m_ViewOffset.Y < m_nRowsHeader || row >= m_GridData.Rows)
					return;
				m_Cursor.Y = row;
				// With whole-line selection, only the row matters.
				if (m_bWholeLineSelection)
				{
					TpuInvalidate();
					CursorChanged();
					return;
				}
				j = this.ClientRectangle.Left;
				for (i = 0; i < this.Items.Columns; i++)
				{
					// Header columns stay fixed and the others shift by the horizontal offset, as
					// painting places them.
					column = i < m_nColumnsHeader ? i : i + m_ViewOffset.X;
					colInfo = this.Items.GetColumnInfo(column);
					if (colInfo != null)
					{
						// Column edges accumulate from the left by width. Example: widths 75 and
						// 75 with a tap at x = 100 → the second slot.
						if (j < pt.X && j + colInfo.Width > pt.X)
						{
							j = column;
							// A tap on a header column leaves the loop and falls through to the
							// row-only update.
							if (j < m_nColumnsHeader || j >= m_GridData.Columns)
								break;
							m_Cursor.X = j;
							TpuInvalidate();
							CursorChanged();
							return;
						}
						j += colInfo.Width;
					}
				}
				// A tap beside the data columns still moves the row.
				TpuInvalidate();
				CursorChanged();
			}
		}
		/// <summary>
		/// Uses the same hit test as OnClick. It also raises OnEnter when the tap lands on a data
		/// row in whole-line mode, or on a data cell otherwise. A tap beside the columns moves the
		/// row without raising OnEnter.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			if (base.Enabled)
			{
				Point pt;
				Rectangle rc;
				int row;
				int j;
				int column;
				TpuGridColumnInfo colInfo;
				int i;

				pt = new Point(Control.MousePosition.X, Control.MousePosition.Y);
				pt = this.PointToClient(pt);
				if (pt.X < this.ClientRectangle.X
					|| pt.X > this.ClientRectangle.Right
					|| pt.Y < this.ClientRectangle.Top
					|| pt.Y > this.ClientRectangle.Bottom)
					return;

				rc = this.ClientRectangle;
				rc.X++;
				rc.Y++;
				rc.Width--;
				rc.Height--;
				DrawFocusBorder(null, ref rc);
				// Row and ColumnsHeader are not scrolled
				row = (pt.Y - this.ClientRectangle.Top) / m_nCellHeight + m_ViewOffset.Y;
				if (row - m_ViewOffset.Y < m_nRowsHeader || row >= m_GridData.Rows)
					return;
				m_Cursor.Y = row;
				if (m_bWholeLineSelection)
				{
					TpuInvalidate();
					CursorChanged();
					if (m_OnEnter != null)
					{
						try
						{
							m_OnEnter();
						}
						catch (Exception ex)
						{
                            DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
                        }
					}
					return;
				}
				j = this.ClientRectangle.Left;
				for (i = 0; i < this.Items.Columns; i++)
				{
					column = i < m_nColumnsHeader ? i : i + m_ViewOffset.X;
					colInfo = this.Items.GetColumnInfo(column);
					if (colInfo != null)
					{
						if (j < pt.X && j + colInfo.Width > pt.X)
						{
							j = column;
							if (j < m_nColumnsHeader || j >= m_GridData.Columns)
								break;
							m_Cursor.X = j;
							TpuInvalidate();
							CursorChanged();
							if (m_OnEnter != null)
							{
								try
								{
									m_OnEnter();
								}
								catch (Exception ex)
								{
                                    DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
                                }
							}
							return;
						}
						j += colInfo.Width;
					}
				}
				TpuInvalidate();
				CursorChanged();
			}
		}

		#endregion
		#region Methods

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// TpuGrid
			// 
			this.Name = "TpuGrid";
			this.Size = new System.Drawing.Size(50, 20);
			this.ResumeLayout(false);
		}
		#region Scrollbars
		/// <summary>
		/// Horizontal position is proportional to the cursor column. Example: 4 columns of 75 →
		/// range 300, cursor column 2 → 150. Vertical position is the cursor row times the row
		/// height, not the view offset.
		/// </summary>
		private void UpdateScrollbars()
		{
			if (this.ScrollBarH != null)
			{
				int nPosition;
				int nWidth = this.GetWidth();
				ScrollBarH.Min = 0;
				ScrollBarH.Max = nWidth;
				ScrollBarH.VisiblePartSize = this.ClientRectangle.Width;
				if (this.m_GridData.Columns > 0)
					nPosition = nWidth * m_Cursor.X / this.m_GridData.Columns;
				else
					nPosition = 0;
				ScrollBarH.Position = nPosition;
				ScrollBarH.TpuInvalidate();
			}
			if (this.ScrollBarV != null)
			{
				int nPosition;
				int nHeight = this.GetHeight();
				ScrollBarV.Min = 0;
				ScrollBarV.Max = nHeight;
				ScrollBarV.VisiblePartSize = this.ClientRectangle.Height;
				if (this.m_GridData.Rows > 0)
					nPosition = this.m_Cursor.Y * this.m_nCellHeight;
				else
					nPosition = 0;
				ScrollBarV.Position = nPosition;
				ScrollBarV.TpuInvalidate();
			}
		}
		/// <summary>
		/// Total width of all columns, headers included, in pixels.
		/// </summary>
		private int GetWidth()
		{
			int nWidth = 0;
			for (int i = 0; i < this.m_GridData.Columns; i++)
			{
				nWidth += this.m_GridData.GetColumnInfo(i).Width;
			}
			return nWidth;
		}
		/// <summary>
		/// Height of all rows, headers included. Every row has the same height.
		/// </summary>
		private int GetHeight()
		{
			return this.m_nCellHeight * this.m_GridData.Rows;
		}
		#endregion
		#region Invalidate
		#region Cell Redrawing

		/// <summary>
		/// Header columns are measured from the left edge. Other columns start after the whole
		/// header band and add the widths from the first visible data column. Example: header width
		/// 75, offset 1, column 3 → X = left + 75 + width of column 2.
		/// </summary>
		public Rectangle GetCellExtends(int column, int row)
		{
			Rectangle rcCell;
			Rectangle rcClient = this.ClientRectangle;
			rcClient.Width--;
			rcClient.Height--;
			DrawFocusBorder(null, ref rcClient);
			rcCell = new Rectangle();
			rcCell.Y = rcClient.Top;
			rcCell.X = rcClient.Left;
			TpuGridColumnInfo colInfo;
			if (column < m_nColumnsHeader)
			{
				for (int i = 0; i <= column; i++)
				{
					colInfo = this.Items.GetColumnInfo(i);
					if (colInfo != null)
					{
						if (column != i)
							rcCell.X += colInfo.Width;
						else
							rcCell.Width = colInfo.Width;
					}
				}
			}
			else
			{
				for (int i = 0; i < m_nColumnsHeader; i++)
				{
					colInfo = this.Items.GetColumnInfo(i);
					if (colInfo != null)
						rcCell.X += colInfo.Width;
				}
				// For a data column scrolled off to the left, this loop does not run. The
				// rectangle then sits just after the header band with a width of 1.
				for (int i = m_nColumnsHeader + this.ViewOffset.X; i <= column; i++)
				{
					colInfo = this.Items.GetColumnInfo(i);
					if (colInfo != null)
					{
						if (column != i)
							rcCell.X += colInfo.Width;
						else
							rcCell.Width = colInfo.Width;
					}
				}
			}
			if (row < m_nRowsHeader)
				rcCell.Y += m_nCellHeight * row;
			else
				rcCell.Y += m_nCellHeight * (row - m_ViewOffset.Y);
			rcCell.Height = m_nCellHeight;
			// One extra pixel each way covers the right and bottom edges that DrawRectangle paints
			// outside the cell size.
			rcCell.Width++;
			rcCell.Height++;
			return rcCell;
		}

		/// <summary>
		/// Matches InvalidateCell so the call can be re-posted to the control's thread.
		/// </summary>
		private delegate void InvalidateCellEventHandler(int column, int row);
		/// <summary>
		/// Called from another thread, it posts itself with BeginInvoke and returns at once. On the
		/// UI thread, it invalidates only that cell's rectangle.
		/// </summary>
		public void InvalidateCell(int column, int row)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new InvalidateCellEventHandler(this.InvalidateCell), new object[] { column, row });
			}
			else
			{
				Rectangle rc = GetCellExtends(column, row);
				base.Invalidate(rc);
			}
		}
		#endregion

		/// <summary>
		/// The single row height used for both header and data rows, in pixels.
		/// </summary>
		public int RowHeight
		{
			get
			{
				return m_nCellHeight;
			}
		}

		#endregion
		#endregion
	}
}
