using System.Collections.Generic;


namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Handles calculations involving the behavior of the grid of thumbnail images.
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// Zero means no resize is pending; GetCurrentColumn then uses the current column count.
        /// </summary>
        private int _previousNumberOfColumns;
        private int _numberOfColumns;

        private int _numberOfRows;

        
        /// <summary>
        /// Index of the item shown in the grid's top-left cell.
        /// </summary>
        private int _firstVisibleIndex = 0;

        /// <summary>
        /// Exclusive end: first visible index plus grid size, so with 3 columns, 2 rows and first
        /// index 6 it is 12.
        /// </summary>
        private int _lastVisibleIndex = 0;

        /// <summary>
        /// Base constructor.  Establishes how many columns, how many rows, and what
        /// the first and last displayed thumbnails are.
        /// </summary>
        /// <param name="columns">The max number of columns to use in the grid.</param>
        /// <param name="rows">The max number of rows to use in the grid.</param>
        /// <param name="firstVisibleIndex">The item index to display in the upper left hand corner.</param>
        /// <param name="lastVisibleIndex">The item index just past the last displayed item.</param>
        public Grid(int columns, int rows, int firstVisibleIndex, int lastVisibleIndex)
        {
            _numberOfColumns = columns;
            _numberOfRows = rows;
            _firstVisibleIndex = firstVisibleIndex;
            _lastVisibleIndex = lastVisibleIndex;
        }

        /// <summary>
        /// Holds the value of the previous number of columns.  This is necessary to handle
        /// the difference in calculation when a grid resize happens so there's not extra
        /// calculations to make up for the difference.
        /// </summary>
        public int PreviousNumberOfColumns
        {
            get
            {
                return _previousNumberOfColumns;
            }
            set
            {
                _previousNumberOfColumns = value;
            }
        }
        /// <summary>
        /// Holds the actual number of columns in the grid.
        /// </summary>
        public int NumberOfColumns
        {
            get
            {
                return _numberOfColumns;
            }
            set
            {
                // Every assignment records the old count, even when the value is unchanged, so
                // GetCurrentColumn switches to the previous count until PreviousNumberOfColumns is
                // reset to zero.
                _previousNumberOfColumns = this.NumberOfColumns;
                _numberOfColumns = value;
            }
        }
        /// <summary>
        /// Holds the actual number of rows in the grid.
        /// </summary>
        public int NumberOfRows
        {
            get
            {
                return _numberOfRows;
            }
            set
            {
                _numberOfRows = value;
            }
        }
        
        /// <summary>
        /// Defines which item should be at the 
        /// 0 position in the displayed grid.
        /// </summary>
        public int FirstVisibleIndex
        {
            get
            {
                return _firstVisibleIndex;
            }
            set
            {
                // Negative values are clamped to 0; there is no upper clamp against the item count
                // here.
                _firstVisibleIndex = value;
                
                //set the offset to zero (just in case).
                if (_firstVisibleIndex < 0)
                {
                    _firstVisibleIndex = 0;
                }
            }
        }

        /// <summary>
        /// Defines the end of the displayed range of items.
        /// </summary>
        public int LastVisibleIndex
        {
            get
            {
                return _lastVisibleIndex;
            }
            private set  
            { 
                _lastVisibleIndex = value; 
            }
        }


        /// <summary>
        /// Calculates the largest item index that can be displayed at this point
        /// in the grid.
        /// 
        /// Will ALWAYS calculate the next visible index based on the current values.  If your values
        /// are still the old ones, you must set them new ones first, then call this method.
        /// </summary>
        public void SetLastVisibleIndex()
        {
            // Must be called after FirstVisibleIndex, NumberOfColumns or NumberOfRows change,
            // because the result is not updated automatically. The end may pass the item count.
            LastVisibleIndex = this.FirstVisibleIndex + this.GridSize;
        }

        /// <summary>
        /// Get the total number of thumbnail images that can be displayed in the grid.
        /// </summary>
        public int GridSize
        {
            get
            {
                // Zero when either dimension is zero; GetCurrentColumn then gives column 0.
                return _numberOfColumns * _numberOfRows;
            }
        }

        /// <summary>
        /// Gets the grid column in which a particular item is displayed.
        /// </summary>
        /// <param name="cursor">The position in the item collection.</param>
        /// <returns>The grid column the thumbnail for the cursor item should appear in.</returns>
        /// <remarks>This needs to be a seperate calculation because it cannot be a straight
        /// forward calculation between item index and a grid index.</remarks>
        public int GetCurrentColumn(int cursor)
        {
            //the column is key to visually moving the cursor and will include
            //the following considerations:
            //1. is it showing extra columns (e.g. it's resizing, too!?
            //2. does it have a positive value
            //3. is it within the range of the desired grid parameters
            //4. does it reset to "0" or does it reset at the new number of columns


            //assume we're not resizing.
            int columns = this.NumberOfColumns;

            //if we ARE resizing, we need a different calculation (e.g.,
            //number of columns was reduced and the thumbnails aren't 
            //re-drawn yet or number of columns was increased and the
            //thumbnails aren't re-drawn yet).
            if (PreviousNumberOfColumns != 0)
            {
                // While a resize is pending the column is worked out in the old layout, because
                // the thumbnails have not yet been redrawn.
                columns = PreviousNumberOfColumns;
            }

            // A view smaller than one item has no grid.
            if (columns * this.NumberOfRows == 0)
            {
                return 0;
            }

            //do the initial calculation
            int currentColumn = (cursor - _firstVisibleIndex) % (columns * this.NumberOfRows);

            //normalize the response.  This sets the value to AS IT WOULD BE IN THE GRID!
            currentColumn = currentColumn % columns;



            //handles the case where the cursor lies before the first visible index
            //and the remainder is negative.
            if (currentColumn < 0)
            {
                // C# remainder keeps the sign of the dividend, so a cursor before the first index
                // gives a negative value; adding columns brings it into 0 to columns-1.
                currentColumn += columns;
            }
            //handles the case where our column happens to be above the max column we can display.
            if (currentColumn >= columns)
            {
                currentColumn -= columns;
            }

            //when we get here, we should have the position of the grid we're expecting.
            return currentColumn;
        }

        /// <summary>
        /// Moves the visible range so the cursor is displayed in the grid.
        /// 
        /// When the cursor is past the end of the grid, the range moves forward so the cursor's row
        /// becomes the last row; the first visible index is kept within the item count and never below 0.
        /// 
        /// When the cursor is before the first visible index, the range moves back so the cursor's row
        /// becomes the first row.
        /// 
        /// Finally the last visible index is recalculated.
        /// </summary>
        /// <param name="cursor">The index pointing to the current item in the collection.</param>
        /// <param name="itemsCount">The number of items in the collection.</param>
        public void UpdateVisibleIndexesBasedOnGridSize(int cursor, int itemsCount)
        {
            // Determine where we should be in the grid--aka in which column we should appear
            int currentColumn = GetCurrentColumn(cursor);
            
            // Cursor is at or past the exclusive end of the visible range, so page forward.
            if (cursor >= FirstVisibleIndex + this.GridSize)
            {
                // Puts the cursor's row last. Example: 4 columns, 3 rows, cursor 21 in column 1
                // gives 21-1-8 = 12, so items 12 to 23 are shown.
                FirstVisibleIndex = cursor - currentColumn - (this.NumberOfColumns * (this.NumberOfRows - 1));
                
                if (FirstVisibleIndex >= itemsCount)
                {
                    // Can go negative when itemsCount is smaller than the grid; the clamp to 0
                    // below handles it.
                    FirstVisibleIndex = itemsCount - this.GridSize;
                }
                
                if (FirstVisibleIndex < 0)
                {
                    FirstVisibleIndex = 0;
                }
            }

            //the cursor is before the first displayed item, so move back to
            //the start of the cursor's row.
            if (cursor < FirstVisibleIndex)
            {
                // Column is recomputed because FirstVisibleIndex may have changed in the block
                // above.
                int nextColumn = GetCurrentColumn(cursor);

                // Aligns to the start of the cursor's row so the cursor appears in the top row.
                FirstVisibleIndex = cursor - nextColumn;

                if (FirstVisibleIndex < 0)
                {
                    FirstVisibleIndex = 0;
                }
            }

            //set the last index in the grid
            SetLastVisibleIndex();
        }

        /// <summary>
        /// Calculates the proposed first and last indexes of the item list relative
        /// to the current cursor and a proposed grid size.
        /// 
        /// Will ALWAYS calculate the next visible index based on the SPECIFIED ROW and COLUMN SIZES
        /// instead of the CURRENT values.
        /// 
        /// This method is used for dry-calculating where a grid will end should the grid size change or the
        /// first/last indexes happen to have changed.
        /// 
        /// The Grid object is not changed by any means with this call--the return values are "what if's".
        /// </summary>
        /// <param name="cursor">The position in the item list indicating the current target to be displayed, if possible.</param>
        /// <param name="itemsCount">The number of items in the list.</param>
        /// <param name="newNumberOfColums">The number of proposed new width columns.</param>
        /// <param name="newNumberOfRows">The number of proposed new height rows.</param>
        /// <returns>Outputs to a key value pair what are the expected first and last items 
        /// to be displayed in the grid.</returns>
        /// <remarks>The Grid's NumberOfColumns and NumberofRows properties do not have to be changed for this
        /// calculation to be valid.</remarks>
        public KeyValuePair<int, int> CheckNextVisibleIndexes(int cursor, int itemsCount, int newNumberOfColums, int newNumberOfRows)
        {
            int newFirstVisibleIndex = FirstVisibleIndex;
            // The starting value is always replaced below; it is kept only for its name.
            int nextLastVisibleIndex = LastVisibleIndex;
            int newGridSize = newNumberOfColums * newNumberOfRows;

            //get the column we're in based on the current calculation.
            if (cursor >= newFirstVisibleIndex + newGridSize)
            {
                // Uses the current or previous column count, not newNumberOfColums, so the column
                // is as the grid is now drawn.
                int currentColumn = this.GetCurrentColumn(cursor);

                //set the proposed index to the "visibly" largest value it needs
                //to be.
                newFirstVisibleIndex = cursor - currentColumn - (newNumberOfColums * (newNumberOfRows - 1));

                if (newFirstVisibleIndex >= itemsCount)
                {
                    newFirstVisibleIndex = itemsCount - newGridSize;
                }

                if (newFirstVisibleIndex < 0)
                {
                    newFirstVisibleIndex = 0;
                }
            }


            //if the cursor is less than the proposed index, we're in the process of
            //paging backward.  Thus, we have to find the scalar position so it appears
            //on the grid at all times.
            if (cursor < newFirstVisibleIndex)
            {
                int nextColumn = GetCurrentColumn(cursor);
                
                newFirstVisibleIndex = cursor - nextColumn;

                if (newFirstVisibleIndex < 0)
                {
                    newFirstVisibleIndex = 0;
                }
            }

            // Exclusive end, matching SetLastVisibleIndex.
            nextLastVisibleIndex = newFirstVisibleIndex + newGridSize;

            //output the proposed next first/last values.
            return new KeyValuePair<int, int>(newFirstVisibleIndex, nextLastVisibleIndex);
        }

        /// <summary>
        /// Returns true if the cursor is OUTSIDE the range being displayed, false if INSIDE the range
        /// being displayed.
        /// </summary>
        /// <returns>
        /// True or false if the cursor value is outside the bounds of the range being displayed or inside.
        /// </returns>
        public bool CursorOutsideGrid(int cursor)
        {
            // NOTE: When cursor is "=" it's lastVisibleIndex, this means the cursor
            // has to go to positve "next" in order to move so it's actually being 
            // viewed; thus, this is OUTSIDE the range.
            if (cursor < FirstVisibleIndex || cursor >= LastVisibleIndex)
            {
                // The first visible index is inside; the exclusive end is outside.
                return true;
            }
            return false;
        }
    }

}
