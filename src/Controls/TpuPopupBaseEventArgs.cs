/*
 * Event data carrying the popup an event concerns; the constructor stores it and the property can
 * replace it later.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    using System;

    public class TpuPopupBaseEventArgs : EventArgs
    {
        private TpuPopupBase _popup;

        public TpuPopupBase Popup
        {
            get
            {
                return this._popup;
            }
            set
            {
                this._popup = value;
            }
        }

        public TpuPopupBaseEventArgs(TpuPopupBase tpuPopupBase)
        {
            this._popup = tpuPopupBase;
        }
    }

}
