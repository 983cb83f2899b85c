/*
 * Holds the data for one list-view entry: its text, an image index, an overlay index, a selection
 * flag and an arbitrary tag object. The constructors that take no image index set it to -1, every
 * constructor sets the overlay index to -1, and all values can be changed later through plain
 * properties. GetSize gives the measured size of the text for layout.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    using System;
    using System.Drawing;

    [Serializable]
    public class TpuListViewItem
    {
        protected object _tag;
        protected string _text;
        /// <summary>
        /// Set to -1 by the constructors that take no image; any other value is stored as given,
        /// without a range check.
        /// </summary>
        protected int _imageIndex;
        protected bool _selected;
        private int _overlayIndex;

        public TpuListViewItem()
        {
            this._imageIndex = -1;
            this._overlayIndex = -1;
            this._selected = false;
        }

        public TpuListViewItem(string text)
        {
            this._imageIndex = -1;
            this._overlayIndex = -1;
            this._text = text;
        }

        public TpuListViewItem(string text, int image)
        {
            this._text = text;
            this._imageIndex = image;
            this._overlayIndex = -1;
        }

        public TpuListViewItem(string text, int image, object tag)
        {
            this._text = text;
            this._imageIndex = image;
            this._overlayIndex = -1;
            this._tag = tag;
        }

        /// <summary>
        /// Measures only the text with the given font and graphics; the image and overlay add
        /// nothing to the size.
        /// </summary>
        internal Size GetSize(Graphics graphics, Font font)
        {
            return DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(graphics, this._text, font);
        }

        public int ImageIndex
        {
            get
            {
                return this._imageIndex;
            }
            set
            {
                this._imageIndex = value;
            }
        }

        public int OverlayIndex
        {
            get
            {
                return this._overlayIndex;
            }
            set
            {
                this._overlayIndex = value;
            }
        }

        public bool Selected
        {
            get
            {
                return this._selected;
            }
            set
            {
                this._selected = value;
            }
        }

        public object Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }

        public string Text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }
    }
}
