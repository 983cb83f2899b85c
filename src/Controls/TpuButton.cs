/*
 * Implements a focusable push button that paints itself: a two-tone bevel, a face filled from the
 * skin or a two-part grey gradient, and a text label. The label is laid out through one
 * StringFormat, which the two alignment properties read and write. DoDrawGraphics paints after the
 * base has drawn. The Enter key, when the base does not consume it, and a mouse click that ends
 * inside the client area both raise OnEnter. Subscribers therefore handle keyboard and mouse
 * activation through one handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public class TpuButton : TpuControlBase
    {
        // fields
        private const int Border = 2;
        /// <summary>
        /// Created in the default constructor, which every constructor chains to. It is centred on
        /// both axes until Alignment or LineAlignment changes it.
        /// </summary>
        private StringFormat m_StringFormat;

        // events
        public event EventHandler<TpuButton, TpuKeyEventArgs> OnEnter;

        // properties
        public StringAlignment Alignment
        {
            get
            {
                return m_StringFormat.Alignment;
            }
            set
            {
                // The StringFormat is only read at paint time, so Invalidate is needed for the new
                // alignment to show.
                m_StringFormat.Alignment = value;
                Invalidate();
            }
        }

        public StringAlignment LineAlignment
        {
            get
            {
                return m_StringFormat.LineAlignment;
            }
            set
            {
                m_StringFormat.LineAlignment = value;
                Invalidate();
            }
        }

        // ctors
        public TpuButton()
            : base()
        {
            Size = new System.Drawing.Size(64, 24);
            m_bTpuCanFocus = true;

            // Set through the base setter; the override below ignores every assignment, so double
            // buffering stays on.
            base.DoubleBuffered = true;
            m_StringFormat = new StringFormat();
            m_StringFormat.Alignment = StringAlignment.Center;
            m_StringFormat.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// Chaining to the default constructor sets the focus flag, double buffering and the
        /// StringFormat first. The given rectangle then replaces the default 64x24 size.
        /// </summary>
        public TpuButton(string text, Rectangle position)
            : this()
        {
            Text = text;
            Top = position.Top;
            Left = position.Left;
            Width = position.Width;
            Height = position.Height;
        }

        public override bool DoubleBuffered
        {
            get
            {
                return base.DoubleBuffered;
            }
            set
            {
            }
        }


        protected override void OnTextChanged(EventArgs e)
        {
            // The base handler runs first, so TextChanged subscribers see the new text before
            // TpuInvalidate is called.
            base.OnTextChanged(e);
            TpuInvalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            TpuInvalidate();
        }


        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);

            Graphics graphics = e.Graphics;

            // Right and Bottom lie one pixel past the last drawn pixel, so width and height are
            // reduced to keep the lines inside the control.
            Rectangle rc = rcClient;
            rc.Width--;
            rc.Height--;

            // The top and left edges are dark grey, and the bottom and right edges are black. Each
            // line stops one pixel short of the corners.
            graphics.DrawLine(GdiProxy.DarkGrayPen, rc.Left + 1, rc.Top, rc.Right - 1, rc.Top);
            graphics.DrawLine(GdiProxy.BlackPen, rc.Left + 1, rc.Bottom, rc.Right - 1, rc.Bottom);
            graphics.DrawLine(GdiProxy.DarkGrayPen, rc.Left, rc.Top + 1, rc.Left, rc.Bottom - 1);

            graphics.DrawLine(GdiProxy.BlackPen, rc.Right, rc.Top + 1, rc.Right, rc.Bottom - 1);

            // The fills below use the inset rcClient, so they keep the bevel.
            rcClient.Inflate(-1, -1);

            // The face colour is chosen in this order: white with no skin, the disabled brush, the
            // focused skin background, then the gradient.
            if (m_Skin == null)
            {
                graphics.FillRectangle(GdiProxy.WhiteBrush, rcClient);
            }
            else
            {
                if (Enabled == false)
                {
                    graphics.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rcClient);
                }
                else
                {
                    if (TpuFocused)
                    {
                        graphics.FillRectangle(m_Skin.GetBackground(TpuFocused, TpuFocused), rcClient);
                    }
                    else
                    {
                        Rectangle rcTmp = rcClient;
                        // The upper band takes half plus an eighth of the height. For example, a
                        // 22-pixel inner height gives 11 + 2 = 13 rows for the light gradient and
                        // the remaining 9 for the darker one.
                        rcTmp.Height = (rcClient.Height >> 1) + (rcClient.Height >> 3);
                        DRAVEVIO.Robotics.Paint.Drawing.Drawing.GradientFill(graphics, rcTmp, Color.White, Color.FromArgb(235, 235, 235), DRAVEVIO.Robotics.Paint.Drawing.FillDirection.Vertical);
                        rcTmp.Y += rcTmp.Height;
                        rcTmp.Height = rcClient.Height - rcTmp.Height;
                        DRAVEVIO.Robotics.Paint.Drawing.Drawing.GradientFill(graphics, rcTmp, Color.FromArgb(221, 221, 221), Color.FromArgb(191, 191, 191), DRAVEVIO.Robotics.Paint.Drawing.FillDirection.Vertical);
                    }
                }
            }

            // This leaves a margin of Border (2 px) on each side. Height is unchanged, so
            // LineAlignment still centres the text vertically across the face.
            rcClient.Width -= 2 * Border;
            rcClient.X += Border;
            graphics.DrawString(Text, Font, GdiProxy.BlackBrush, rcClient, m_StringFormat);
        }

        public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (Enabled)
            {
                // When enabled, the base gets the first chance at the key. Enter is only treated
                // as activation if the base did not handle it.
                if (base.OnTpuKeyDown(tpuKey)) return true;
                if (tpuKey.KeyData == enumKeys.Enter)
                {
                    if (OnEnter != null) OnEnter(this, tpuKey);
                    // Enter counts as handled even when nothing is subscribed to OnEnter.
                    return true;
                }
                return false;
            }
            else
                return base.OnTpuKeyDown(tpuKey);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            if (!Enabled)
            {
                return;
            }

            // The cursor position is read when the click is processed. A press that started on the
            // button but was released outside it raises nothing.
            Point ptMouse = PointToClient(Control.MousePosition);

            if (!ClientRectangle.Contains(ptMouse)) return;
            // A synthetic Enter key argument lets OnEnter handlers treat a click the same as the
            // key.
            if (OnEnter != null) OnEnter(this, new TpuKeyEventArgs(enumKeys.Enter));

        }
    }
}
