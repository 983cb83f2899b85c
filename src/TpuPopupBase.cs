/*
 * A popup panel shown inside the nearest TpuWindowBase ancestor of its opener, which can itself
 * open one child popup at a time. TpuShowPopup closes any open child, initializes the new one,
 * records it as the active popup with a back link to this one, then positions it, adds it to the
 * window, brings it to the front and activates it. Key presses go to the active child first; Back
 * closes this popup through TpuFinishWindow, which removes it from the window and reports to the
 * popup that opened it or else to the window. TpuFinishPopup(bool) removes the active child and,
 * unless cancelled, deactivates it and runs TpuPopupFinished, which also clears the child's back
 * link.
 */
namespace DRAVEVIO.Robotics.Paint.TPU
{
    using DRAVEVIO.Robotics.Paint.TPU.Controls;
    using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class TpuPopupBase : TpuGuiBase
    {
        /// <summary>
        /// Set by the opener's TpuShowPopup and cleared when the opener finishes this popup; it
        /// decides whom TpuFinishWindow reports to.
        /// </summary>
        private TpuPopupBase _popupParent = null;
        /// <summary>
        /// Flags for the edges that get a border line, each tested with a bitwise AND.
        /// </summary>
        private BorderFrame _borderFrame = BorderFrame.All;
        protected bool _border = true;

        public TpuPopupBase()
        {
            _popupParent = null;
        }
        public bool Border
        {
            get
            {
                return this._border;
            }
            set
            {
                // Repaints only on an actual change.
                if (this._border != value)
                {
                    this._border = value;
                    this.Invalidate();
                }
            }
        }
        public BorderFrame BorderFrame
        {
            get
            {
                return this._borderFrame;
            }
            set
            {
                this._borderFrame = value;
            }
        }

        private void SetParent(TpuPopupBase parent)
        {
            _popupParent = parent;
        }
        internal void ClearPopupParent()
        {
            this._popupParent = null;
        }
        /// <summary>
        /// Borders are drawn only when a skin is set. After each edge the rectangle shrinks, so
        /// with Left and Top both set the top line starts at x 1 instead of overlapping the left
        /// line.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.Skin != null)
            {
                Rectangle rectangle = base.ClientRectangle;
                if (this._border)
                {
                    if ((this._borderFrame & BorderFrame.Left) == BorderFrame.Left)
                    {
                        e.Graphics.DrawLine(this.Skin.Controls.BorderPen, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom);
                        rectangle.X++;
                        rectangle.Width--;
                    }
                    if ((this._borderFrame & BorderFrame.Right) == BorderFrame.Right)
                    {
                        // Right and Bottom lie one pixel past the last pixel, hence the minus 1.
                        e.Graphics.DrawLine(this.Skin.Controls.BorderPen, rectangle.Right - 1, rectangle.Top, rectangle.Right - 1, rectangle.Bottom);
                        rectangle.Width--;
                    }
                    if ((this._borderFrame & BorderFrame.Top) == BorderFrame.Top)
                    {
                        e.Graphics.DrawLine(this.Skin.Controls.BorderPen, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Top);
                        rectangle.Y++;
                        rectangle.Height--;
                    }
                    if ((this._borderFrame & BorderFrame.Bottom) == BorderFrame.Bottom)
                    {
                        e.Graphics.DrawLine(this.Skin.Controls.BorderPen, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                        rectangle.Height--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes this popup from its window, then tells the popup that opened it, or else the
        /// window, that it finished; that one deactivates it. With no window ancestor it does
        /// nothing.
        /// </summary>
        protected void TpuFinishWindow()
        {
            TpuWindowBase tpuWindowParent = this.GetTpuWindowParent();
            if (tpuWindowParent != null)
            {
                tpuWindowParent.Controls.Remove(this);
                if (this._popupParent != null)
                {
                    this._popupParent.TpuPopupFinished(this);
                }
                else
                {
                    tpuWindowParent.TpuFinishPopup(false);
                }
            }
        }
        /// <summary>
        /// Queues TpuFinishWindow with BeginInvoke, so it runs on the control's thread after the
        /// current call returns.
        /// </summary>
        public virtual void TpuFinishPopup()
        {
            this.BeginInvoke((Handler)delegate
            {
                this.TpuFinishWindow();
            });
        }
        /// <summary>
        /// The active child, if any, receives the key alone and its result is returned even when
        /// false. Otherwise the base handling runs first, and only an unhandled Back closes this
        /// popup.
        /// </summary>
        internal override bool TpuKeyDown(TpuKeyEventArgs keyCode)
        {
            if (m_wndActivePopupWindow != null)
            {
                return m_wndActivePopupWindow.TpuKeyDown(keyCode);
            }
            if (base.TpuKeyDown(keyCode))
            {
                return true;
            }
            if (keyCode.KeyData == enumKeys.Back)
            {
                this.TpuFinishWindow();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Walks up the Parent chain and returns the first TpuWindowBase, or null if there is none.
        /// </summary>
        private TpuWindowBase GetTpuWindowParent()
        {
            Control parent = base.Parent;
            while (parent != null)
            {
                if (parent is TpuWindowBase)
                {
                    break;
                }
                parent = parent.Parent;
            }
            return (parent as TpuWindowBase);
        }
        public override void TpuShowPopup(TpuPopupBase tpuPopup, TpuPopupLocation location)
        {
            if (base.InvokeRequired)
            {
                // Calls from another thread are posted to the control's thread and return at once.
                this.BeginInvoke(new Handler<TpuPopupBase, TpuPopupLocation>(this.TpuShowPopup), tpuPopup, location);
            }
            else
            {
                try
                {
                    // The current child is closed first, not cancelled, so at most one child is
                    // open.
                    this.TpuFinishPopup(false);
                    if (tpuPopup != null)
                    {
                        // If Initialize returns false the new popup is not shown, but the previous
                        // child has already been closed.
                        if (tpuPopup.Initialize(m_iTpuApplication, null))
                        {
                            TpuWindowBase tpuWindowParent = this.GetTpuWindowParent();
                            m_wndActivePopupWindow = tpuPopup;
                            tpuPopup.SetParent(this);
                            tpuPopup.SetSkin(Skin);
                            Enabled = true;
                            switch (location)
                            {
                                case TpuPopupLocation.Bottom:
                                    tpuPopup.Left = 0;
                                    tpuPopup.Top = tpuWindowParent.Height - tpuPopup.Height;
                                    break;
                                default:
                                    // Centred: a window 640 wide and a popup 400 wide give Left
                                    // 120; Bottom instead sets Left 0 and puts the popup's bottom
                                    // edge on the window's.
                                    tpuPopup.Left = (tpuWindowParent.Width - tpuPopup.Width) >> 1;
                                    tpuPopup.Top = (tpuWindowParent.Height - tpuPopup.Height) >> 1;
                                    break;
                            }
                            tpuPopup.Font = this.Font;
                            // The popup is added to the window, not to this popup, so its position
                            // is in window coordinates.
                            tpuWindowParent.Controls.Add(tpuPopup);
                            tpuPopup.BringToFront();
                            tpuPopup.Activate();
                        }
                    }
                }
                catch (Exception exception)
                {
                    DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
                }
            }
        }
        /// <summary>
        /// With no active child this only logs. The active field is cleared before the removal, so
        /// calls made during it see no active popup. With cancel true the child is only removed,
        /// with no Deactivate or TpuPopupFinished, so its back link stays set. The two steps are
        /// wrapped separately, so a failing Deactivate still lets TpuPopupFinished run.
        /// </summary>
        internal virtual void TpuFinishPopup(bool cancel)
        {
            if (this.m_wndActivePopupWindow == null)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Msg(DRAVEVIO.Robotics.Paint.Logging.Log.Severity.Informational, base.GetType().ToString() + "::TpuFinishPopup(...): < No active popup");
            }
            else
            {
                TpuPopupBase wndPendingPopupWindow = this.m_wndActivePopupWindow;
                this.m_wndActivePopupWindow = null;
                this.m_bFilterNextKeyEvents = true;
                TpuWindowBase tpuWindowParent = this.GetTpuWindowParent();
                tpuWindowParent.Controls.Remove(wndPendingPopupWindow);
                if (!cancel)
                {
                    try
                    {
                        wndPendingPopupWindow.Deactivate();
                    }
                    catch (Exception exception)
                    {
                        DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
                    }
                    try
                    {
                        this.TpuPopupFinished(wndPendingPopupWindow);
                    }
                    catch (Exception exception)
                    {
                        DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
                    }
                }
            }
        }
        /// <summary>
        /// Detaches the popup, also when TpuFinishPopup has already cleared the active one, and
        /// deactivates the active one if there is one.
        /// </summary>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            // Reached from TpuFinishPopup(false) and from a child's TpuFinishWindow; in the latter
            // case it deactivates and clears the child still recorded as active.
            base.TpuPopupFinished(tpuPopup);
            if (tpuPopup != null)
            {
                tpuPopup.SetParent(null);
            }
            if (this.m_wndActivePopupWindow != null)
            {
                this.m_wndActivePopupWindow.Deactivate();
                this.m_wndActivePopupWindow = null;
                this.m_bFilterNextKeyEvents = true;
            }
        }
        /// <summary>
        /// Closes the active child without deactivating it or running TpuPopupFinished.
        /// </summary>
        protected void TpuCancelPopup()
        {
            this.TpuFinishPopup(true);
        }
        /// <summary>
        /// Returns false before an application is set. Otherwise it applies the resources to this
        /// form when there are any and repaints.
        /// </summary>
        public override bool LoadResources()
        {
            if (m_iTpuApplication == null)
            {
                return false;
            }
            if (this.Resources != null)
            {
                base.Resources.InitForm(this);
            }
            this.Invalidate();
            return true;
        }

    }
}
