/*
 * Adds optional child scroll bars to a control and keeps them sized, skinned and repainted with
 * it. The ScrollBars property is the only place bars are created or destroyed: the current mode is
 * derived from which of the two fields are non-null, and setting a mode adds or disposes bars to
 * match. Bars are pinned along the right and bottom edges of the client area at m_nScrollBarWidth
 * pixels thick. They are repositioned on every resize, receive every skin passed to SetSkin, and
 * are invalidated at each paint. DrawFocusBorder shrinks the drawing rectangle so callers stay
 * clear of the bars.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    [Serializable]
    public class TpuScrollableControlBase : TpuControlBase
    {
        /// <summary>
        /// Both has the value Horizontal + Vertical, but the getter and setter compare whole values
        /// and never test bits.
        /// </summary>
        public enum enumScrollBars
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Both = 3

        }

        #region fields

        protected TpuScrollBar m_ScrollBarV;
        protected TpuScrollBar m_ScrollBarH;
        protected int m_nScrollBarWidth = 12;


        #endregion
        
        #region properties

        public enumScrollBars ScrollBars
        {
            get
            {
                // The mode is inferred from which bar fields are set, so it always agrees with the
                // bars that exist.
                if (m_ScrollBarV == null && m_ScrollBarH == null) return enumScrollBars.None;
                if (m_ScrollBarV != null && m_ScrollBarH == null) return enumScrollBars.Vertical;
                if (m_ScrollBarV == null && m_ScrollBarH != null) return enumScrollBars.Horizontal;
                return enumScrollBars.Both;
            }
            set
            {
                switch (value)
                {
                    case enumScrollBars.None:
                        // A removed bar is disposed and its field is set to null. Setting None
                        // when no bars exist does nothing.
                        if (m_ScrollBarV != null) m_ScrollBarV.Dispose();
                        if (m_ScrollBarH != null) m_ScrollBarH.Dispose();
                        m_ScrollBarH = null;
                        m_ScrollBarV = null;
                        break;
                    case enumScrollBars.Vertical:
                        // An existing vertical bar is kept as it is, so setting the same mode
                        // again creates nothing new.
                        if (m_ScrollBarV == null)
                        {
                            m_ScrollBarV = new TpuScrollBar(false);
                            // The bar is positioned and given the current skin before it is added
                            // to Controls.
                            SetVerticalPosSize();
                            Controls.Add(m_ScrollBarV);
                        }
                        if (m_ScrollBarH != null) m_ScrollBarH.Dispose();
                        m_ScrollBarH = null;
                        break;
                    case enumScrollBars.Horizontal:
                        if (m_ScrollBarH == null)
                        {
                            m_ScrollBarH = new TpuScrollBar(true);
                            SetHorizontalPosSize();
                            Controls.Add(m_ScrollBarH);
                        }
                        if (m_ScrollBarV != null) m_ScrollBarV.Dispose();
                        m_ScrollBarV = null;
                        break;
                    case enumScrollBars.Both:
                        if (m_ScrollBarH == null)
                        {
                            m_ScrollBarH = new TpuScrollBar(true);
                            SetHorizontalPosSize();
                            Controls.Add(m_ScrollBarH);
                        }

                        if (m_ScrollBarV == null)
                        {
                            m_ScrollBarV = new TpuScrollBar(false);
                            SetVerticalPosSize();
                            Controls.Add(m_ScrollBarV);
                        }
                        break;
                }
            }
        }

        private void SetVerticalPosSize()
        {
            if (m_ScrollBarV != null)
            {
                m_ScrollBarV.Top = ClientRectangle.Top;
                // The bar sits against the right edge. For example, a 200x100 client area gives
                // Left = 188, Top = 0, Height = 100 and Width = 12.
                m_ScrollBarV.Left = ClientRectangle.Left + ClientRectangle.Width - m_nScrollBarWidth;

                m_ScrollBarV.Height = ClientRectangle.Height;
                m_ScrollBarV.Width = m_nScrollBarWidth;
                if (m_Skin != null) m_ScrollBarV.SetSkin(m_Skin);
            }
        }

        private void SetHorizontalPosSize()
        {
            if (m_ScrollBarH != null)
            {
                // The bar sits against the bottom edge. For example, a 200x100 client area gives
                // Top = 88, Left = 0 and Width = 200.
                m_ScrollBarH.Top = ClientRectangle.Top + ClientRectangle.Height - m_nScrollBarWidth;
                m_ScrollBarH.Left = ClientRectangle.Left;
                m_ScrollBarH.Height = m_nScrollBarWidth;
                m_ScrollBarH.Width = ClientRectangle.Width;
                if (m_Skin != null) m_ScrollBarH.SetSkin(m_Skin);
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetSkin(DRAVEVIO.Robotics.Paint.TPU.Skin.Skin skin)
        {
            // Bars get the skin before the base applies it to this control. Bars created later
            // pick up the skin in SetVerticalPosSize or SetHorizontalPosSize.
            if (m_ScrollBarH != null)
            {
                m_ScrollBarH.SetSkin(skin);
            }
            if (m_ScrollBarV != null)
            {
                m_ScrollBarV.SetSkin(skin);
            }
            base.SetSkin(skin);
        }

        public TpuScrollBar ScrollBarV
        {
            get
            {
                return m_ScrollBarV;
            }
        }

        public TpuScrollBar ScrollBarH
        {
            get
            {
                return m_ScrollBarH;
            }
        }

        #endregion

        #region ctors

        public TpuScrollableControlBase()
            : base()
        {
        }

        #endregion


        public override void DrawFocusBorder(Graphics graphics, ref Rectangle rc)
        {
            // The base draws first with the full rectangle. The shrunk rectangle is then returned
            // through the ref parameter to exclude the bar areas. For example, a 200x100 rectangle
            // with both bars becomes 188x88.
            base.DrawFocusBorder(graphics, ref rc);
            if (m_ScrollBarH != null)
            {
                rc.Height -= m_nScrollBarWidth;
            }
            if (m_ScrollBarV != null)
            {
                rc.Width -= m_nScrollBarWidth;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The child bars are invalidated together with this control so they repaint in the
            // same cycle.
            if (m_ScrollBarH != null)
                m_ScrollBarH.TpuInvalidate();
            if (m_ScrollBarV != null)
                m_ScrollBarV.TpuInvalidate();

            base.OnPaint(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The bars are repositioned before base.OnResize, so Resize subscribers see them at
            // their new place. Both methods do nothing for an absent bar.
            SetVerticalPosSize();
            SetHorizontalPosSize();
            base.OnResize(e);
        }


    }
}
