/*
 * A single-line text field drawn one character per fixed-width cell, with a caret index (Cursor),
 * a caret blinked by a timer, a horizontal scroll offset and optional arrow squares at both ends.
 * Callers edit it through ActivatePad, CursorMove, InsertString and DeleteChar; these change Text
 * and Cursor, a change to Text repaints through OnTextChanged, and painting calls CheckOffset so
 * the caret stays in view. A Cursor of -1 means no caret position: while active the text is drawn
 * as selected, the next insert replaces all of it and the next delete clears it. Enter, Left and
 * Right key characters and clicks on the arrow squares raise OnEnter, OnSelectPrevious and
 * OnSelectNext. The text font and cell size are static, measured by the first instance and shared
 * by all.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    using DRAVEVIO.Robotics.Paint.Logging;
    using System;
    using System.Drawing;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class TpuPadEdit : TpuControlBase
    {
        /// <summary>
        /// -1 means no caret position; otherwise 0 to Text.Length, the index the caret sits before.
        /// </summary>
        public int Cursor;
        protected Timer m_Timer;
        /// <summary>
        /// Blink phase, flipped by the timer every 500 ms while the pad is active.
        /// </summary>
        public bool m_bCursorOn;
        protected StringFormat m_StringFormat;
        private bool m_bSelectionArrows;
        public event Handler<TpuPadEdit> OnEnter;
        public event Handler<TpuPadEdit> OnSelectNext;
        public event Handler<TpuPadEdit> OnSelectPrevious;
        /// <summary>
        /// Index of the first character drawn; maintained by CheckOffset.
        /// </summary>
        private int m_Offset;
        protected static System.Drawing.Font m_FontText;
        protected static Size m_sizeCharacter;

        public TpuPadEdit()
        {
            base.m_bTpuCanFocus = true;
            base.m_bTpuFocusLockable = false;
            base.DoubleBuffered = true;
            this.Password = false;
            this.m_bCursorOn = false;
            this.Cursor = -1;
            this.m_Timer = new Timer();
            this.m_Timer.Tick += new EventHandler(this.m_Timer_Tick);
            this.m_Timer.Interval = 500;
            this.m_Timer.Enabled = false;
            this.m_StringFormat = new StringFormat(StringFormatFlags.FitBlackBox);
            this.m_bSelectionArrows = false;
            // Only the first instance creates the font and measures the cell; later instances
            // reuse the static values.
            if (m_FontText == null)
            {
                SizeF sizeOneChar;
                SizeF sizeTwoChars;
                m_FontText = new System.Drawing.Font("Courier New", 11f, FontStyle.Regular);
                Graphics graphics = base.CreateGraphics();
                sizeOneChar = graphics.MeasureString("X", m_FontText);
                sizeTwoChars = graphics.MeasureString("XX", m_FontText);
                graphics.Dispose();
                // Subtracting the width of one character from that of two cancels the padding
                // MeasureString adds around a string; if "X" measured 20 and "XX" 29, a cell would
                // be 9 pixels wide.
                m_sizeCharacter.Width = ((int)sizeTwoChars.Width) - ((int)sizeOneChar.Width);
                m_sizeCharacter.Height = (int)sizeOneChar.Height;
            }
            this.m_Offset = 0;
        }

        /// <summary>
        /// Acts only when the state changes, so repeated calls with the same value do nothing. Both
        /// directions reset Cursor to -1, so a newly activated pad shows its whole text selected.
        /// </summary>
        public void ActivatePad(bool activate)
        {
            if (activate && !this.m_Timer.Enabled)
            {
                this.m_bCursorOn = true;
                this.Cursor = -1;
                this.m_Timer.Enabled = true;
            }
            else
            {
                if (!activate && this.m_Timer.Enabled)
                {
                    this.m_bCursorOn = false;
                    this.Cursor = -1;
                    this.m_Timer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Keeps m_Offset, the first drawn character, in the range 0 to Text.Length - 1, with 0 for
        /// empty text. It moves only when the cursor leaves the view, and leaves no blank cells at
        /// the right while text is hidden at the left.
        /// </summary>
        private void CheckOffset()
        {
            // Number of whole characters that fit in the text area: the width less the frame, the
            // left padding and the two arrow squares when they are shown (see DoDrawGraphics).
            var w = (Width - 3 - (m_sizeCharacter.Width >> 2) - (SelectionArrows ? (Height - 1) << 1 : 0)) / m_sizeCharacter.Width;
            // With 10 cells visible and Cursor at 15, the offset becomes 6, so characters 6 to 14
            // and the caret cell at 15 are shown.
            if (Cursor > m_Offset + w - 1) m_Offset = Cursor - w + 1;
            else if (Cursor < m_Offset) m_Offset = Cursor;
            // With 12 characters, 10 cells and offset 6, the offset drops to 3, so characters 3 to
            // 11 plus the end caret cell fill the view.
            if (m_Offset > Text.Length - w + 1) m_Offset = Text.Length - w + 1;
            // Keeps the offset a valid index when only one cell fits and the caret is at the end
            // of the text.
            if (m_Offset >= Text.Length) m_Offset = Text.Length - 1;
            if (m_Offset < 0) m_Offset = 0;
        }

        /// <summary>
        /// From the no-caret state (-1) Left jumps to the start and Right to the end. At either end
        /// the caret stays put, and the offset is rechecked before repainting.
        /// </summary>
        public void CursorMove(CursorMoveDirection dir)
        {
            switch (dir)
            {
                case CursorMoveDirection.Left:
                    if (this.Cursor < 0)
                        this.Cursor = 0;
                    else if (this.Cursor > 0)
                        this.Cursor--;
                    break;
                case CursorMoveDirection.Right:
                    if (this.Cursor < 0)
                        this.Cursor = this.Text.Length;
                    else if (this.Cursor < this.Text.Length)
                        this.Cursor++;
                    break;
                case CursorMoveDirection.Home:
                    this.Cursor = 0;
                    break;
                case CursorMoveDirection.End:
                    this.Cursor = this.Text.Length;
                    break;
            }
            this.CheckOffset();
            this.Invalidate();
        }

        /// <summary>
        /// Works as backspace: with Text "ABC" and Cursor 2 it leaves "AC" with Cursor 1. With
        /// Cursor -1 the whole text is cleared and the caret goes to 0, and the following test then
        /// removes nothing. At 0 nothing changes.
        /// </summary>
        public void DeleteChar()
        {
            if (this.Cursor < 0)
            {
                this.Text = "";
                this.Cursor = 0;
            }
            if (this.Cursor > 0)
            {
                // Cursor is decremented before the Text setter runs, so OnTextChanged already sees
                // the new index.
                this.Text = this.Text.Remove(--this.Cursor, 1);
            }
            this.Invalidate();
        }

        /// <summary>
        /// Draws one character per cell, stepping by the measured cell width so the glyphs line up
        /// with the caret position computed as cell width times characters. In Password mode every
        /// character is drawn as '*'. Drawing stops after the character whose cell uses up the
        /// remaining width.
        /// </summary>
        private void DrawText(Graphics graphics, string text, Font font, Brush brush, Rectangle rc, StringFormat stringFormat)
        {
            foreach (char chr in text)
            {
                string s;
                if (this.Password)
                {
                    s = "*";
                }
                else
                {
                    s = chr.ToString();
                }
                if (stringFormat != null)
                {
                    graphics.DrawString(s, font, brush, rc,stringFormat);
                }
                else
                {
                    graphics.DrawString(s, font, brush, rc);
                }
                rc.X += m_sizeCharacter.Width;
                rc.Width -= m_sizeCharacter.Width;
                if (rc.Width <= 0)
                {
                    break;
                }
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            int x;
            base.DoDrawGraphics(e, rcClient);
            Graphics graphics = e.Graphics;
            // Width and height are reduced so the frame lines fall inside the client area.
            rcClient.Width--;
            rcClient.Height--;
            // Without a skin only a placeholder is drawn: a filled box with a frame and the type
            // name, with no text or caret.
            if (m_Skin == null)
            {
                if (base.Enabled)
                {
                    graphics.FillRectangle(GdiProxy.WhiteBrush, rcClient);
                }
                else
                {
                    graphics.FillRectangle(GdiProxy.LightGrayBrush, rcClient);
                }
                rcClient.Width--;
                rcClient.Height--;
                graphics.DrawRectangle(GdiProxy.BlackPen, rcClient);
                graphics.DrawString(base.GetType().Name, this.Font, GdiProxy.BlackBrush, rcClient);
            }
            else
            {
                if (base.Enabled)
                {
                    graphics.FillRectangle(m_Skin.GetBackground(false, base.TpuFocused), rcClient);
                    graphics.DrawRectangle(m_Skin.RoundingPen, rcClient);
                }
                else
                {
                    graphics.Clear(Color.LightGray);
                    graphics.DrawRectangle(GdiProxy.BlackPen, rcClient);
                }
                Rectangle layoutRectangle = rcClient;
                if (this.SelectionArrows)
                {
                    // Each arrow square is as wide as the field is high, and the text area loses
                    // two of them.
                    layoutRectangle.Width = layoutRectangle.Height;
                    graphics.DrawRectangle(m_Skin.RoundingPen, layoutRectangle);
                    DrawArrow(graphics, layoutRectangle, enumArrow.Left, 5, GdiProxy.BlackBrush);
                    layoutRectangle.X = rcClient.Right - layoutRectangle.Width;
                    graphics.DrawRectangle(m_Skin.RoundingPen, layoutRectangle);
                    DrawArrow(graphics, layoutRectangle, enumArrow.Right, 5, GdiProxy.BlackBrush);
                    rcClient.X += layoutRectangle.Width;
                    rcClient.Width -= layoutRectangle.Width << 1;
                }
                rcClient.Inflate(-1, -1);
                layoutRectangle = rcClient;
                int height = m_sizeCharacter.Height;
                // Centres a band one character high: with a 30-pixel area and 18-pixel characters,
                // the band starts 6 pixels down and is 18 high.
                if (height < rcClient.Height)
                {
                    rcClient.Y += (rcClient.Height - height) / 2;
                    rcClient.Height -= rcClient.Height - height;
                }
                // The left padding is a quarter cell, rounded down, e.g. 2 pixels for a 9-pixel
                // cell.
                int padding = m_sizeCharacter.Width >> 2;
                layoutRectangle = rcClient;
                layoutRectangle.X += padding;
                // As wide as the text, but no wider than the text area.
                layoutRectangle.Width = Math.Min((this.Text.Length * m_sizeCharacter.Width) + (padding << 1), rcClient.Width - padding);
                CheckOffset();
                // CheckOffset runs first so the substring start is valid for the current Cursor
                // and width.
                string text = Text.Substring(this.m_Offset);
                // True only while active with no caret position, since CheckOffset keeps the
                // offset no greater than a non-negative Cursor.
                if (this.m_Timer.Enabled && ((this.Cursor - this.m_Offset) < 0))
                {
                    if (text.Length > 0)
                    {
                        graphics.FillRectangle(m_Skin.Controls.TextSelectionBackgroundBrush, layoutRectangle);
                        this.DrawText(graphics, text, m_FontText, GdiProxy.BlackBrush, layoutRectangle, null);
                    }
                    // In the selected state the caret line is drawn on the opposite blink phase to
                    // the normal state.
                    if (!this.m_bCursorOn)
                    {
                        if (text.Length > 0)
                        {
                            x = m_sizeCharacter.Width * (this.Cursor - this.m_Offset);
                        }
                        else
                        {
                            x = 0;
                        }
                        graphics.DrawLine(GdiProxy.BlackPen, layoutRectangle.Left + x, layoutRectangle.Top, layoutRectangle.Left + x, layoutRectangle.Bottom);
                    }
                }
                else
                {
                    if (text.Length > 0)
                    {
                        this.DrawText(graphics, text, m_FontText, GdiProxy.BlackBrush, layoutRectangle, this.m_StringFormat);
                    }
                    if (this.m_bCursorOn)
                    {
                        if (text.Length > 0)
                        {
                            // The caret x is the cell width times the characters between the
                            // offset and Cursor, e.g. 9 × (7 − 3) = 36 pixels.
                            x = m_sizeCharacter.Width * (this.Cursor - this.m_Offset);
                        }
                        else
                        {
                            x = 0;
                        }
                        graphics.DrawLine(GdiProxy.BlackPen, layoutRectangle.Left + x, layoutRectangle.Top, layoutRectangle.Left + x, layoutRectangle.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// With Text "AC", Cursor 1 and "B", the result is "ABC" with Cursor 2. With Cursor -1 the
        /// whole text is replaced and the caret moves to its end.
        /// </summary>
        public void InsertString(string text)
        {
            if (this.Cursor < 0)
            {
                this.Text = text;
                // Set after Text, so the caret lands past the inserted text; the repaint comes
                // from OnTextChanged.
                this.Cursor = this.Text.Length;
            }
            else
            {
                if (this.Cursor < this.Text.Length)
                {
                    this.Text = this.Text.Insert(this.Cursor, text);
                }
                else
                {
                    this.Text = this.Text + text;
                }
                this.Cursor += text.Length;
                this.Invalidate();
            }
        }

        private void m_Timer_Tick(object sender, EventArgs e)
        {
            this.m_bCursorOn = !this.m_bCursorOn;
            base.Invalidate();
        }

        /// <summary>
        /// Raises the matching event for Enter, Left or Right, but still returns false, so the key
        /// is reported as not handled.
        /// </summary>
        public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
        {
            if (base.OnTpuKeyChar(tpuKey))
            {
                return true;
            }
            switch (tpuKey.KeyData)
            {
                case enumKeys.Enter:
                    if (this.OnEnter != null)
                    {
                        this.OnEnter(this);
                    }
                    break;

                case enumKeys.Left:
                    if (this.OnSelectPrevious != null)
                    {
                        this.OnSelectPrevious(this);
                    }
                    break;

                case enumKeys.Right:
                    if (this.OnSelectNext != null)
                    {
                        this.OnSelectNext(this);
                    }
                    break;
            }
            return false;
        }

        protected override void OnClick(EventArgs e)
        {
            try
            {
                base.OnClick(e);
                if (this.SelectionArrows && base.Enabled)
                {
                    // The click position is read from the current mouse position, since OnClick
                    // carries no coordinates.
                    Point point = base.PointToClient(Control.MousePosition);
                    if (((point.X >= base.ClientRectangle.Left) && (point.X <= base.ClientRectangle.Right)) && ((point.Y >= base.ClientRectangle.Top) && (point.Y <= base.ClientRectangle.Bottom)))
                    {
                        // For a control 200 wide and 30 high, x below 28 counts as the left arrow
                        // and x above 172 as the right arrow. Both tests run, so a very narrow
                        // control can raise both events.
                        if ((point.X < ((base.ClientRectangle.Left + base.ClientRectangle.Height) - 2)) && (this.OnSelectPrevious != null))
                        {
                            this.OnSelectPrevious(this);
                        }
                        if (((point.X > (base.ClientRectangle.Right - (base.ClientRectangle.Height - 2))) && ((point.X <= base.ClientRectangle.Right) && (point.Y >= base.ClientRectangle.Top))) && ((point.Y <= base.ClientRectangle.Bottom) && (this.OnSelectNext != null)))
                        {
                            this.OnSelectNext(this);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
        }

        /// <summary>
        /// A double click raises OnEnter like the Enter key; handler exceptions are logged.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (this.OnEnter != null)
            {
                try
                {
                    this.OnEnter(this);
                }
                catch (Exception exception)
                {
                    Log.Exception(exception);
                }
            }
        }

        /// <summary>
        /// Keeps Cursor no greater than Text.Length when Text is changed from outside, and repaints.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.Invalidate();
            if (this.Text == null)
            {
                this.Cursor = -1;
            }
            else
            {
                if (this.Cursor > this.Text.Length)
                {
                    this.Cursor = this.Text.Length;
                }
            }
        }

        public bool Password { get; set; }

        public bool SelectionArrows
        {
            get
            {
                return this.m_bSelectionArrows;
            }
            set
            {
                // Repaints because the arrows change both the text area and the cell count that
                // CheckOffset uses.
                this.m_bSelectionArrows = value;
                base.TpuInvalidate();
            }
        }

        public enum CursorMoveDirection
        {
            Left,
            Right,
            Home,
            End
        }

        /// <summary>
        /// Checks text against a list of regular expressions; subclasses can override both checks.
        /// </summary>
        public class TpuPadEditValidator
        {
            /// <summary>
            /// Returns true only if every expression matches, so an empty list accepts any text.
            /// IsMatch accepts a match anywhere in the text, so an expression must be anchored with
            /// ^ and $ to govern the whole value. Each Regex is built anew on every call.
            /// </summary>
            public virtual bool ValidateValue(string text)
            {
                foreach (Validator validator in this.m_lstValidators)
                {
                    Regex regex = new Regex(validator.Expression);
                    if (!regex.IsMatch(text))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// The base version allows every insertion.
            /// </summary>
            public virtual bool RequestInsertString(string text, int position, string inserText)
            {
                return true;
            }

            public System.Collections.Generic.List<Validator> Validators
            {
                get
                {
                    return this.m_lstValidators;
                }
            }

            protected System.Collections.Generic.List<Validator> m_lstValidators = new System.Collections.Generic.List<Validator>();

            public class Validator
            {
                public string Expression;
                public string Message;
            }
        }
    }
}
