/*
 * Carries a Graphics surface and its clip rectangle to drawing code; both are set once by the
 * constructor and exposed read-only.
 */
using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Carries the graphics surface and the area to be drawn.
    /// </summary>
    public sealed class DrawEventArgs
    {
        Graphics m_Graphics;
        Rectangle m_ClipRectangle;

        public Graphics Graphics
        {
            get
            {
                return m_Graphics;
            }
        }

        public Rectangle ClipRectangle
        {
            get
            {
                return m_ClipRectangle;
            }
        }

        /// <summary>
        /// Rectangle is a struct and is copied; the Graphics reference is kept as passed.
        /// </summary>
        public DrawEventArgs(Graphics graphics, Rectangle clipRectangle)
        {
            m_Graphics = graphics;
            m_ClipRectangle = clipRectangle;
        }
    }
}
