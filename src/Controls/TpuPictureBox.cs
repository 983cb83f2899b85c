/*
 * Shows one image, either stretched over the client area or drawn at a fixed size centred in it,
 * and then stretches every image of the overlay list over the whole area. Setting Image to null
 * hides the control, and setting any image makes it visible again. While no image is set nothing
 * is painted, not even the base drawing.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class TpuPictureBox : TpuControlBase
    {
        private bool m_Scale = true;
        private ImageList m_ImageListOverlays;
        private Image m_Image;
        /// <summary>
        /// Size used for the image when Scale is false; 16 by 16 unless SetScaleSize changes it.
        /// </summary>
        private Size m_ScaleSize = new Size(16, 16);

        public TpuPictureBox()
        {
            try
            {
                m_ImageListOverlays = new ImageList();
                base.m_bTpuCanFocus = false;
                this.Scale = true;
            }
            catch (Exception exception)
            {
                // Exceptions during construction are logged, not thrown.
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
            }
        }
        
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            Graphics graphics = e.Graphics;
            if (this.m_Image != null)
            {
                if (this.m_Scale)
                {
                    graphics.DrawImage(this.m_Image, rcClient, 0, 0, this.m_Image.Width, this.m_Image.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                }
                else
                {
                    // Centres the image: a 48 by 48 client and a 16 by 16 size give the position
                    // (16, 16).
                    int x = (rcClient.Width / 2) - (this.m_ScaleSize.Width / 2);
                    int y = (rcClient.Height / 2) - (this.m_ScaleSize.Height / 2);
                    Rectangle destRect = new Rectangle(x, y, this.m_ScaleSize.Width, this.m_ScaleSize.Height);
                    graphics.DrawImage(this.m_Image, destRect, 0, 0, this.m_Image.Width, this.m_Image.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                }
                // Overlays are drawn in list order after the main image and always cover the full
                // client area, whatever Scale is.
                if (((this.m_ImageListOverlays != null) && (this.m_ImageListOverlays.Images != null)))
                {
                    foreach (Image image in this.m_ImageListOverlays.Images)
                    {
                        graphics.DrawImage(image, rcClient, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                    }
                }
                // The base drawing comes last, over the image and overlays, and only when an image
                // is set.
                base.DoDrawGraphics(e, rcClient);
            }
        }

        public bool Scale
        {
            get
            {
                return this.m_Scale;
            }
            set
            {
                this.m_Scale = value;
                this.Invalidate();
            }
        }

        public void SetScaleSize(int width, int height)
        {
            this.m_ScaleSize.Width = width;
            this.m_ScaleSize.Height = height;
            this.Invalidate();
        }

        /// <summary>
        /// Only a getter exists; callers fill the list created in the constructor.
        /// </summary>
        public ImageList ImageListOverlays
        {
            get
            {
                return m_ImageListOverlays;
            }
        }

        public Image Image
        {
            get
            {
                return this.m_Image;
            }
            set
            {
                // Visibility follows the value: the control is shown first and hidden again only
                // when the new image is null.
                if (!this.Visible)
                {
                    this.Visible = true;
                }
                this.m_Image = value;
                if (this.m_Image == null)
                {
                    this.Visible = false;
                }
                this.Invalidate();
            }
        }
    }
}
