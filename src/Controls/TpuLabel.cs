using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Implementation of the label TPU control
    /// </summary>
    public class TpuLabel : TpuControlBase
    {
        private StringFormat m_StringFormat;
        private Brush m_BackgroundBrush;

        /// <summary>
        /// Tell how the text should be horizontaly aligned
        /// </summary>
        public StringAlignment Alignment
        {
            get { return m_StringFormat.Alignment; }
            set
            {
                m_StringFormat.Alignment = value;
                // The getter needs m_StringFormat, which the constructor creates after its other
                // property assignments.
                Invalidate();
            }
        }

        /// <summary>
        /// Tell how the text should be vertically aligned
        /// </summary>
        [DefaultValue(StringAlignment.Near)]
        public StringAlignment LineAlignment
        {
            get { return m_StringFormat.LineAlignment; }
            set
            {
                m_StringFormat.LineAlignment = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The background color, also used for the background brush
        /// </summary>
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                // OnBackColorChanged creates the new brush and disposes the previous one.
                base.BackColor = value;
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            // Also follows the BackColor inherited from the parent.
            if (m_BackgroundBrush != null) m_BackgroundBrush.Dispose();
            m_BackgroundBrush = new SolidBrush(BackColor);
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// The text
        /// </summary>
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
                
        /// <summary>
        /// constructor
        /// </summary>
        public TpuLabel()
        {
            // This uses the BackColor inherited at construction; OnBackColorChanged replaces it.
            m_BackgroundBrush = new SolidBrush(BackColor);

            m_bTpuCanFocus = false;
            m_strText = "";
            BorderFrame = BorderFrame.None;
            Enabled = true;
            Selected = false;
            Name = "TpuLabel";
            Size = new Size(150, 24);
            Transparent = true;

            m_StringFormat = new StringFormat();
            m_StringFormat.Alignment = StringAlignment.Near;
            m_StringFormat.LineAlignment = StringAlignment.Near;
        }

        /// <summary>
        /// Draws the contents of object into an offscreen bitmap
        /// </summary>
        /// <param name="e"></param>
        /// <param name="rcClient"></param>
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);

            Graphics g = e.Graphics;
            Rectangle r = rcClient;

            // The label is transparent by default, so the background brush is only used after
            // Transparent is set to false.
            if (Transparent == false)
                g.FillRectangle(m_BackgroundBrush, r);

            // Selection paints over the background. Gold marks an enabled label and gray a
            // disabled one, both with a red frame.
            if (Selected)
            {
                // Fill inside of rectangle with gold color
                if(Enabled)
                    g.FillRectangle(GdiProxy.GoldBrush, r);
                else
                    g.FillRectangle(GdiProxy.GrayBrush, r);
                
                MyDrawRectangle(GdiProxy.RedPen, r, g);
            }

            
            // The manual wrap applies only on Windows CE for fonts other than Tahoma. Elsewhere
            // DrawString wraps within r itself.
            if (Environment.OSVersion.Platform == PlatformID.WinCE && Text.Length > 0 && Font.Name != "Tahoma")
            {
                // Custom font size is too slow with DrawString without
                // breaking into lines since font dialog applied does 
                // not specify the font quality.
                // Calculate the average width of each character and then
                // do the word breaking manually.
                Size s = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(g, Text, Font);
                if (s.Width > Width)
                {
                    // The text is broken by average character width, not at word boundaries. For
                    // example, 600 px over 60 chars is 10 px each, and Width 150 gives (150-15)/10
                    // = 13 chars per line.
                    int fw = s.Width/Text.Length;
                    // At least one character goes on each line, also when Width is 15 or less.
                    int wb = Math.Max(1, (Width - 15) / fw);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Text.Length; )
                    {
                        if (i + wb > Text.Length)
                            wb = Text.Length - i;
                        sb.AppendLine(Text.Substring(i, wb));
                        i += wb;
                    }
                    g.DrawString(sb.ToString(), Font, GdiProxy.BlackBrush, r, m_StringFormat);
                }
                else
                    g.DrawString(Text, Font, GdiProxy.BlackBrush, r, m_StringFormat);
            }
            else
                g.DrawString(Text, Font, GdiProxy.BlackBrush, r, m_StringFormat);
            

        }
        private void MyDrawRectangle(Pen pen, Rectangle rectangle, Graphics graphics)
        {
            // DrawRectangle draws width+1 by height+1 pixels, so shrinking by one keeps the frame
            // inside the bounds. The restore after the call has no effect on the caller's copy.
            rectangle.Width -= 1;
            rectangle.Height -= 1;
            graphics.DrawRectangle(pen, rectangle);
            rectangle.Width += 1;
            rectangle.Height += 1;
        }
        /// <summary>
        /// Selected control gets highlighted
        /// </summary>
        public bool Selected
        {
            get { return m_bSelected; }
            set
            {
                // Setting the same value returns early, so there is no repaint.
                if (m_bSelected == value)
                    return;

                m_bSelected = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The Text of the control
        /// </summary>
        protected string m_strText;

        /// <summary>
        /// Used to highlight the control
        /// </summary>
        protected bool m_bSelected;

    }
}
