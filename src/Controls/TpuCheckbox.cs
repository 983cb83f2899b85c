/*
 * Implements a focusable checkbox that draws its own background, an optional border, a 15-pixel
 * check box and a text label. The label is placed according to one of five TextAlignment modes.
 * Checked is the single point of state change: it raises CheckChanged and repaints, and both the
 * Enter key and a mouse click inside the control toggle it through that property. SetChecked
 * changes the state silently. Painting happens only in DoDrawGraphics, which reserves the box
 * width on the left before laying out the text. Any exception during painting is logged instead of
 * being thrown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public class TpuCheckbox : TpuControlBase
    {
        public enum TextAlignment
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleCenter,
            MiddleLeft

        }
        // fields
        protected TextAlignment m_TextAlign;
        /// <summary>
        /// Holds the label text. The Text override reads and writes this field rather than the base
        /// property.
        /// </summary>
        protected string m_strText;
        private IContainer components;


        public TextAlignment TextAlign
        {
            get
            {
                return m_TextAlign;
            }
            set
            {
                m_TextAlign = value;
                Invalidate();
            }
        }

        public override string Text
        {
            get
            {
                return m_strText;
            }
            set
            {
                m_strText = value;
                Invalidate();
            }
        }


        // events
        public event Handler<TpuCheckbox, bool> CheckChanged;

        public bool Checked
        {
            get
            {
                return m_Checked;
            }
            set
            {
                m_Checked = value;
                // CheckChanged fires on every assignment, including one that does not change the
                // value.
                if (CheckChanged != null) CheckChanged(this, m_Checked);
                Invalidate();
            }
        }

        private bool m_Checked;
        protected bool m_bBorder;


        public bool Border
        {
            get
            {
                return m_bBorder;
            }
            set
            {
                // Assigning the current value returns early, so no repaint is requested.
                if (m_bBorder == value) return;
                m_bBorder = value;
                Invalidate();
            }
        }


        // ctors	
        public TpuCheckbox()
            : base()
        {
            m_TextAlign = TextAlignment.MiddleLeft;
            m_bTpuCanFocus = true;
            // Starting from an empty string keeps MeasureString and DrawString from receiving null
            // before any text is set.
            m_strText = "";
            m_bBorder = false;
            Name = "TpuCheckbox";
            Size = new Size(150, 24);
        }


        #region overrides

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            TpuInvalidate();
        }

        protected override void  DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            try
            {
                base.DoDrawGraphics(e, rcClient);

                Graphics graphics = e.Graphics;

                // The rectangle is shrunk by one pixel because DrawRectangle's outline is one
                // pixel wider and taller than its rectangle.
                rcClient.Width--;
                rcClient.Height--;

                if (m_Skin != null)
                {
                    if (Enabled)
                    {
                        graphics.FillRectangle(m_Skin.GetBackground(false, TpuFocused), rcClient);
                        // The focus outline is drawn only when enabled and focused. With no skin,
                        // no background is filled here, and the only white area is the box drawn
                        // by DrawBox.
                        if (TpuFocused == true)
                        {
                            graphics.DrawRectangle(m_Skin.GetRounding(false, this.TpuFocused), rcClient);
                        }
                    }
                    else
                    {
                        graphics.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rcClient);
                    }
                }


                // The rectangle is moved one pixel inside the outline so the border fill and text
                // do not cover it.
                rcClient.X += 1;
                rcClient.Y += 1;
                rcClient.Width -= 1;
                rcClient.Height -= 1;

                if (m_bBorder)
                {
                    Brush back;
                    if (Parent != null)
                    {
                        // A new SolidBrush is made on each paint so the border area matches the
                        // parent background; it is disposed after the fill.
                        back = new SolidBrush(Parent.BackColor);
                    }
                    else
                    {
                        back = new SolidBrush(this.BackColor);
                    }

                    graphics.FillRectangle(back, rcClient);
                    back.Dispose();
                    graphics.DrawRectangle(GdiProxy.BlackPen, rcClient);
                }
                // DrawBox returns the box width plus a gap (18 px). The text area starts after
                // that space.
                int iDelta = DrawBox(Checked, rcClient, graphics);
                rcClient.X += iDelta;
                rcClient.Width -= iDelta;


                SizeF size;

                Rectangle rc;

                switch (TextAlign)
                {
                    case TextAlignment.TopLeft:
                        graphics.DrawString(Text, Font, GdiProxy.BlackBrush, rcClient);
                        break;
                    case TextAlignment.TopRight:
                        size = graphics.MeasureString(Text, Font);
                        rc = new Rectangle();
                        // If the text fits, a rectangle just one pixel wider than the text is
                        // placed flush with the right edge. For example, X=19, Width=130 and a
                        // measured width of 40.6 give X = 19 + 130 - 40 - 1 = 108 and Width = 41,
                        // ending at 149. Otherwise the full width is used and the text is drawn
                        // left-aligned.
                        if (size.Width < rcClient.Width)
                        {
                            rc.X = rcClient.X + rcClient.Width - (int)size.Width - 1;
                            rc.Width = (int)size.Width + 1;
                        }
                        else
                        {
                            rc.X = rcClient.X;
                            rc.Width = rcClient.Width;
                        }
                        rc.Y = rcClient.Y;
                        rc.Height = rcClient.Height;
                        graphics.DrawString(Text, Font, GdiProxy.BlackBrush, rc);
                        break;

                    case TextAlignment.TopCenter:
                        size = graphics.MeasureString(Text, Font);
                        rc = new Rectangle();
                        if (size.Width < rcClient.Width)
                        {
                            // The rectangle is centred by subtracting half the truncated text
                            // width from the midpoint. Integer division means odd widths lean one
                            // pixel to the left.
                            rc.X = rcClient.X + rcClient.Width / 2 - (int)size.Width / 2;
                            rc.Width = (int)size.Width + 1;
                        }
                        else
                        {
                            rc.X = rcClient.X;
                            rc.Width = rcClient.Width;
                        }
                        rc.Y = rcClient.Y;
                        rc.Height = rcClient.Height;
                        graphics.DrawString(Text, Font, GdiProxy.BlackBrush, rc);
                        break;

                    case TextAlignment.MiddleCenter:
                        size = graphics.MeasureString(Text, Font);
                        rc = new Rectangle();
                        if (size.Width < rcClient.Width)
                        {
                            rc.X = rcClient.X + rcClient.Width / 2 - (int)size.Width / 2;
                            rc.Width = (int)size.Width + 1;
                        }
                        else
                        {
                            rc.X = rcClient.X;
                            rc.Width = rcClient.Width;
                        }
                        // Vertical centring follows the horizontal rule: a centred, text-sized
                        // rectangle if the text fits, otherwise the full height.
                        if (size.Height < rcClient.Height)
                        {
                            rc.Y = rcClient.Y + rcClient.Height / 2 - (int)size.Height / 2;
                            rc.Height = (int)size.Height + 1;
                        }
                        else
                        {
                            rc.Y = rcClient.Y;
                            rc.Height = rcClient.Height;
                        }
                        graphics.DrawString(Text, Font, GdiProxy.BlackBrush, rc);
                        break;

                    case TextAlignment.MiddleLeft:
                        size = graphics.MeasureString(Text, Font);
                        rc = new Rectangle();
                        rc.X = rcClient.X;
                        rc.Width = rcClient.Width;
                        // MiddleLeft keeps the full width from the box onward and only centres
                        // vertically.
                        if (size.Height < rcClient.Height)
                        {
                            rc.Y = rcClient.Y + rcClient.Height / 2 - (int)size.Height / 2;
                            rc.Height = (int)size.Height + 1;
                        }
                        else
                        {
                            rc.Y = rcClient.Y;
                            rc.Height = rcClient.Height;
                        }
                        graphics.DrawString(Text, Font, GdiProxy.BlackBrush, rc);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Paint errors are logged and swallowed, so whatever was drawn before the
                // exception stays on screen.
                Log.Exception(ex);
            }
        }



        #endregion

        /// <summary>
        /// The Checked parameter hides the property, but callers pass the property's value anyway.
        /// </summary>
        private int DrawBox(bool Checked, Rectangle rc, Graphics gr)
        {
            int iDimension = 15;
            // The box is centred vertically within rc. For example, a height of 22 places it at
            // rc.Y + 3.
            Rectangle rcBox = new Rectangle(rc.X, rc.Y + (rc.Height - iDimension) / 2, iDimension, iDimension);
            // Without a skin the box is white.
            if (m_Skin == null)
            {
                gr.FillRectangle(GdiProxy.WhiteBrush, rcBox);
            }
            else if (Enabled)
            {
                gr.FillRectangle(m_Skin.GetBackground(false, TpuFocused), rcBox);
            }
            else
            {
                gr.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rcBox);
            }
            gr.DrawRectangle(GdiProxy.BlackPen, rcBox);

            // The tick runs from (3,6) down to (7,10) and up to (13,4). It is drawn three times,
            // each one pixel lower, to form a three-pixel-thick stroke. It is green when enabled
            // and black when disabled.
            if (Checked == true)
            {
                if (Enabled)
                {
                    gr.DrawLine(GdiProxy.GreenPen, rcBox.X + 3, rcBox.Y + 6, rcBox.X + 7, rcBox.Y + 10);
                    gr.DrawLine(GdiProxy.GreenPen, rcBox.X + 7, rcBox.Y + 10, rcBox.X + 13, rcBox.Y + 4);

                    gr.DrawLine(GdiProxy.GreenPen, rcBox.X + 3, rcBox.Y + 7, rcBox.X + 7, rcBox.Y + 11);
                    gr.DrawLine(GdiProxy.GreenPen, rcBox.X + 7, rcBox.Y + 11, rcBox.X + 13, rcBox.Y + 5);

                    gr.DrawLine(GdiProxy.GreenPen, rcBox.X + 3, rcBox.Y + 8, rcBox.X + 7, rcBox.Y + 12);
                    gr.DrawLine(GdiProxy.GreenPen, rcBox.X + 7, rcBox.Y + 12, rcBox.X + 13, rcBox.Y + 6);
                }
                else
                {
                    gr.DrawLine(GdiProxy.BlackPen, rcBox.X + 3, rcBox.Y + 6, rcBox.X + 7, rcBox.Y + 10);
                    gr.DrawLine(GdiProxy.BlackPen, rcBox.X + 7, rcBox.Y + 10, rcBox.X + 13, rcBox.Y + 4);

                    gr.DrawLine(GdiProxy.BlackPen, rcBox.X + 3, rcBox.Y + 7, rcBox.X + 7, rcBox.Y + 11);
                    gr.DrawLine(GdiProxy.BlackPen, rcBox.X + 7, rcBox.Y + 11, rcBox.X + 13, rcBox.Y + 5);

                    gr.DrawLine(GdiProxy.BlackPen, rcBox.X + 3, rcBox.Y + 8, rcBox.X + 7, rcBox.Y + 12);
                    gr.DrawLine(GdiProxy.BlackPen, rcBox.X + 7, rcBox.Y + 12, rcBox.X + 13, rcBox.Y + 6);
                }
            }
            return iDimension + 3;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing - painting is done in DoDrawGraphics
        }

        public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (base.Enabled == true)
            {
                // Unlike TpuButton, Enter is handled here before the base is asked, so the base
                // never sees Enter while the control is enabled.
                if (tpuKey.KeyData == enumKeys.Enter)
                {
                    Checked = !Checked;
                    Invalidate();
                    return true;
                }
            }
            return base.OnTpuKeyDown(tpuKey);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Enabled == false) return;

            Point mousePos = PointToClient(Control.MousePosition);
            // The bounds check includes all four edges. A release outside the control leaves the
            // state unchanged.
            if (mousePos.X < ClientRectangle.Left ||
                mousePos.X > ClientRectangle.Right ||
                mousePos.Y < ClientRectangle.Top ||
                mousePos.Y > ClientRectangle.Bottom) return;
            // The toggle goes through the property, so CheckChanged fires just as it does for the
            // Enter key.
            Checked = !Checked;
            Invalidate();
        }

        internal void SetChecked(bool value)
        {
            // Writes the field directly, so CheckChanged is not raised and no repaint is
            // requested.
            m_Checked = value;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on explicit disposal, not from finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
