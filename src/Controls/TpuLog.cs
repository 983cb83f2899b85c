/*
 * A log display that keeps lines of text with optional icons and paints them top to bottom, one
 * line per measured line height, starting at a scroll offset. Log appends an item and trims the
 * list under a lock on the list; DoDrawGraphics paints under the same lock, so writers and
 * painting share the list and m_Offset safely across them. Without History the list keeps only as
 * many items as fit the client height; with History it keeps up to LogSize items and the Up and
 * Down keys move the offset. The line height is measured from the font in the constructor and
 * again whenever Font is set.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public class TpuLog : TpuControlBase
    {
        /// <summary>
        /// Also serves as the lock object for every access that changes it or paints from it.
        /// </summary>
        private List<TpuLogItem> m_lstItems;
        /// <summary>
        /// Upper bound on stored items; fixed at 250 by the constructor and only readable through
        /// LogSize.
        /// </summary>
        private int m_LogSize;
        private bool m_History;
        private ImageList m_ImageList;
        /// <summary>
        /// Pixel height of one line, rounded up; used as the line step, the icon square size and
        /// the divisor for how many lines fit.
        /// </summary>
        private int m_LineHeight;
        /// <summary>
        /// Index of the first item painted; Log keeps it between 0 and Count minus the visible line
        /// count.
        /// </summary>
        private int m_Offset;

        public TpuLog()
        {
            base.Size = new Size(320, 96);
            base.DoubleBuffered = true;
            base.m_bTpuCanFocus = true;
            this.m_lstItems = new List<TpuLogItem>();
            this.m_LogSize = 250;
            this.m_Offset = 0;
            this.m_History = false;
            this.m_ImageList = null;
            Graphics graphics = base.CreateGraphics();
            // Measuring a single tall glyph gives the row height for the current font, so rows
            // neither overlap nor leave gaps.
            this.m_LineHeight = (int)Math.Ceiling(graphics.MeasureString("|", this.Font).Height);
            graphics.Dispose();
        }

        public void Clear()
        {
            lock (this.m_lstItems)
            {
                this.m_lstItems.Clear();
                this.m_Offset = 0;
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics graphics = e.Graphics;
            int index = 0;
            graphics.Clear(this.BackColor);
            Rectangle rect = rcClient;
            Rectangle layoutRect = rcClient;
            // The icon rectangle is a square one line high, at the left of each row.
            rect.Height = this.m_LineHeight;
            rect.Width = this.m_LineHeight;
            layoutRect.Height = this.m_LineHeight;
            // A very wide layout box keeps each entry on one row instead of wrapping it at the
            // client width.
            layoutRect.Width = 32000;
            // The text is indented by one icon square whenever the list has images, so rows
            // without an icon stay aligned with those that have one.
            if ((this.m_ImageList != null) && (this.m_ImageList.Images.Count > 0))
            {
                layoutRect.X += rect.Width;
                layoutRect.Width -= rect.Width;
            }
            lock (this.m_lstItems)
            {
                foreach (TpuLogItem item in this.m_lstItems)
                {
                    // Skips the first m_Offset items; index counts every item, including skipped
                    // ones.
                    if (index++ >= this.m_Offset)
                    {
                        // An icon is drawn only for an index inside the image list, so the -1
                        // passed by Log(text) draws none.
                        if (((this.m_ImageList != null) && (this.m_ImageList.Images.Count > item.IconIndex)) && (item.IconIndex >= 0))
                        {
                            graphics.DrawImage(this.m_ImageList.Images[item.IconIndex], rect, 0, 0, this.m_ImageList.ImageSize.Width, this.m_ImageList.ImageSize.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                        }
                        // The icon and text rectangles move down together by one line for each
                        // painted item.
                        rect.Y += layoutRect.Height;
                        graphics.DrawString(item.Text, this.Font, GdiProxy.WhiteBrush, layoutRect);
                        layoutRect.Y += layoutRect.Height;
                    }
                }
            }
        }

        public void Log(string text)
        {
            this.Log(text, -1, null);
        }

        public void Log(string text, int iconIndex)
        {
            this.Log(text, iconIndex, null);
        }

        /// <summary>
        /// Without History, a client 96 pixels high and a line height of 16 fit 6 lines, so adding
        /// a seventh item drops the oldest one and the offset stays 0.
        /// </summary>
        public void Log(string text, int iconIndex, object tag)
        {
            lock (this.m_lstItems)
            {
                this.m_lstItems.Add(new TpuLogItem(iconIndex, text, tag));
                if (!this.m_History)
                {
                    this.m_Offset = 0;
                    while (this.m_lstItems.Count > (base.ClientRectangle.Height / this.m_LineHeight))
                    {
                        this.m_lstItems.RemoveAt(0);
                    }
                }
                // With History the oldest lines go once more than LogSize are kept.
                while (this.m_lstItems.Count > this.m_LogSize)
                {
                    this.m_lstItems.RemoveAt(0);
                }
                // Runs inside the lock; it scrolls so the newest line is the last visible one,
                // e.g. 10 items and 6 visible give offset 4.
                if ((this.m_lstItems.Count - this.m_Offset) > (base.ClientRectangle.Height / this.m_LineHeight))
                {
                    this.m_Offset = this.m_lstItems.Count - (base.ClientRectangle.Height / this.m_LineHeight);
                }
            }
            // Repainting is requested after the lock is released.
            base.TpuInvalidate();
        }

        /// <summary>
        /// Up and Down are consumed on key-down, before the window moves the focus with them, even
        /// when already at the top or bottom, so they never reach other handlers while History is on.
        /// </summary>
        public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (base.OnTpuKeyDown(tpuKey))
            {
                return true;
            }
            if (this.History)
            {
                switch (tpuKey.KeyData)
                {
                    case enumKeys.Up:
                        if (this.m_Offset > 0)
                        {
                            this.m_Offset--;
                            base.Invalidate();
                        }
                        return true;

                    case enumKeys.Down:
                        // Down stops once the last item is on the bottom line, e.g. with 8 items
                        // and 5 visible lines the offset goes no further than 3.
                        if ((this.m_lstItems.Count - this.m_Offset) > (base.ClientRectangle.Height / this.m_LineHeight))
                        {
                            this.m_Offset++;
                            base.Invalidate();
                        }
                        return true;
                }
            }
            return false;
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // Setting the font first and then re-measuring keeps m_LineHeight in step with the
                // font that DoDrawGraphics uses.
                base.Font = value;
                Graphics graphics = base.CreateGraphics();
                this.m_LineHeight = (int)Math.Ceiling(graphics.MeasureString("|", this.Font).Height);
                graphics.Dispose();
            }
        }

        public bool History
        {
            get
            {
                return this.m_History;
            }
            set
            {
                // Changing the flag only takes effect on the next Log call, which then trims to
                // the visible line count or to LogSize.
                this.m_History = value;
            }
        }

        public int LogSize
        {
            get
            {
                return this.m_LogSize;
            }
        }

        public System.Windows.Forms.ImageList ImageList
        {
            get
            {
                return this.m_ImageList;
            }
            set
            {
                this.m_ImageList = value;
            }
        }

        /// <summary>
        /// Immutable entry whose icon index, text and tag are fixed when Log creates it.
        /// </summary>
        private class TpuLogItem
        {
            private int m_Icon;
            private string m_Text;
            private object m_Tag;

            public TpuLogItem(int icon, string text, object tag)
            {
                this.m_Icon = icon;
                this.m_Text = text;
                this.m_Tag = tag;
            }

            public int IconIndex
            {
                get
                {
                    return this.m_Icon;
                }
            }

            public string Text
            {
                get
                {
                    return this.m_Text;
                }
            }

            public object Tag
            {
                get
                {
                    return this.m_Tag;
                }
            }
        }
    }
}
