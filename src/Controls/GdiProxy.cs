/*
 * Supplies shared GDI+ brushes and pens for a fixed set of colours through static properties. Each
 * getter builds its object on first read, stores it in a static field and returns that same object
 * on every later call, so drawing code reuses one brush or pen per colour instead of allocating
 * one per paint. Nothing in this class disposes the stored objects. Brushes are SolidBrush
 * instances, and pens are built from a colour alone, which gives them a width of 1.
 */
using System.Drawing;
namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Sealed and holding only static members, so an instance carries no state and all access goes
    /// through the static properties.
    /// </summary>
    public sealed class GdiProxy
    {
        /// <summary>
        /// Backing fields start null; a null value means the matching property has not been read
        /// yet, and reading it triggers creation.
        /// </summary>
        static Brush m_GreenBrush;
        static Pen m_GreenPen;
        static Brush m_RedBrush;
        static Pen m_RedPen;
        static Brush m_LightRedBrush;
        static Pen m_LightRedPen;
        static Brush m_GrayBrush;
        static Pen m_GrayPen;
        static Pen m_DarkGrayPen;
        static Brush m_DarkGrayBrush;
        static Brush m_LightGrayBrush;
        static Pen m_LightGrayPen;
        static Brush m_MagentaBrush;
        static Brush m_BlackBrush;
        static Pen m_BlackPen;
        static Brush m_WhiteBrush;
        static Pen m_WhitePen;
        static Brush m_LightSteelBlueBrush;
        static Pen m_LightSteelBluePen;
        static Brush m_BlueBrush;
        static Pen m_BluePen;
        static Brush m_DarkBlueBrush;
        static Pen m_DarkBluePen;
        static Brush m_Grey25Brush;
        static Pen m_Grey25Pen;
        static Brush m_WarmGreyBrush;
        static Pen m_WarmGreyPen;
        static Brush m_WhiteSmokeBrush;

        /// <summary>
        /// Same lazy backing scheme as the fields above, under a different naming style.
        /// </summary>
        static Brush _orangeBrush;
        static Pen _orangePen;
        static Brush _goldBrush;
        static Pen _goldPen;

        /// <summary>
        /// Callers receive the shared instance, so disposing it or changing a SolidBrush's Color
        /// alters what every later caller gets; the field is not reset after a Dispose, so later
        /// reads return the disposed object.
        /// </summary>
        public static Brush GreenBrush
        {
            get
            {
                // The null check is the only guard: the object is built on the first read and
                // reused after that.
                if (m_GreenBrush == null)
                {
                    m_GreenBrush = new SolidBrush(Color.Green);
                }
                return m_GreenBrush;
            }
        }
        /// <summary>
        /// Setting Width or DashStyle on the returned pen changes it for all later users, because
        /// each read returns the same Pen.
        /// </summary>
        public static Pen GreenPen
        {
            get
            {
                if (m_GreenPen == null)
                {
                    m_GreenPen = new Pen(Color.Green);
                }
                return m_GreenPen;
            }
        }
        public static Brush RedBrush
        {
            get
            {
                if (m_RedBrush == null)
                {
                    m_RedBrush = new SolidBrush(Color.Red);
                }
                return m_RedBrush;
            }
        }
        public static Pen RedPen
        {
            get
            {
                if (m_RedPen == null)
                {
                    m_RedPen = new Pen(Color.Red);
                }
                return m_RedPen;
            }
        }


        /// <summary>
        /// FromArgb with three arguments gives an opaque colour, here red 255, green 115 and blue
        /// 115: pure red lightened by raising green and blue equally.
        /// </summary>
        public static Brush LightRedBrush
        {
            get
            {
                if (m_LightRedBrush == null)
                {
                    m_LightRedBrush = new SolidBrush(Color.FromArgb(255, 115, 115));
                }
                return m_LightRedBrush;
            }
        }

        /// <summary>
        /// Uses the same RGB values as LightRedBrush, so fills and outlines match.
        /// </summary>
        public static Pen LightRedPen
        {
            get
            {
                if (m_LightRedPen == null)
                {
                    m_LightRedPen = new Pen(Color.FromArgb(255, 115, 115));
                }
                return m_LightRedPen;
            }
        }

        public static Brush GrayBrush
        {
            get
            {
                if (m_GrayBrush == null)
                {
                    // Color.Gray is RGB 128, 128, 128.
                    m_GrayBrush = new SolidBrush(Color.Gray);
                }
                return m_GrayBrush;
            }
        }
        public static Pen GrayPen
        {
            get
            {
                if (m_GrayPen == null)
                {
                    m_GrayPen = new Pen(Color.Gray);
                }
                return m_GrayPen;
            }
        }

        /// <summary>
        /// Color.DarkGray is RGB 169, 169, 169, which is lighter than Color.Gray at 128, despite
        /// the name.
        /// </summary>
        public static Pen DarkGrayPen
        {
            get
            {
                if (m_DarkGrayPen == null)
                {
                    m_DarkGrayPen = new Pen(Color.DarkGray);
                }
                return m_DarkGrayPen;
            }
        }

        public static Brush DarkGrayBrush
        {
            get
            {
                if (m_DarkGrayBrush == null)
                {
                    m_DarkGrayBrush = new SolidBrush(Color.DarkGray);
                }
                return m_DarkGrayBrush;
            }
        }


        public static Brush LightGrayBrush
        {
            get
            {
                if (m_LightGrayBrush == null)
                {
                    // Color.LightGray is RGB 211, 211, 211, lighter than DarkGray at 169.
                    m_LightGrayBrush = new SolidBrush(Color.LightGray);
                }
                return m_LightGrayBrush;
            }
        }
        public static Pen LightGrayPen
        {
            get
            {
                if (m_LightGrayPen == null)
                {
                    m_LightGrayPen = new Pen(Color.LightGray);
                }
                return m_LightGrayPen;
            }
        }

        /// <summary>
        /// Only a brush exists for this colour; there is no matching pen property.
        /// </summary>
        public static Brush MagentaBrush
        {
            get
            {
                if (m_MagentaBrush == null)
                {
                    m_MagentaBrush = new SolidBrush(Color.Magenta);
                }
                return m_MagentaBrush;
            }
        }

        public static Brush BlackBrush
        {
            get
            {
                if (m_BlackBrush == null)
                {
                    m_BlackBrush = new SolidBrush(Color.Black);
                }
                return m_BlackBrush;
            }
        }
        public static Pen BlackPen
        {
            get
            {
                if (m_BlackPen == null)
                {
                    m_BlackPen = new Pen(Color.Black);
                }
                return m_BlackPen;
            }
        }


        public static Brush WhiteBrush
        {
            get
            {
                if (m_WhiteBrush == null)
                {
                    m_WhiteBrush = new SolidBrush(Color.White);
                }
                return m_WhiteBrush;
            }
        }
        public static Pen WhitePen
        {
            get
            {
                if (m_WhitePen == null)
                {
                    m_WhitePen = new Pen(Color.White);
                }
                return m_WhitePen;
            }
        }

        public static Brush LightSteelBlueBrush
        {
            get
            {
                if (m_LightSteelBlueBrush == null)
                {
                    m_LightSteelBlueBrush = new SolidBrush(Color.LightSteelBlue);
                }
                return m_LightSteelBlueBrush;
            }
        }
        public static Pen LightSteelBluePen
        {
            get
            {
                if (m_LightSteelBluePen == null)
                {
                    m_LightSteelBluePen = new Pen(Color.LightSteelBlue);
                }
                return m_LightSteelBluePen;
            }
        }

        public static Brush BlueBrush
        {
            get
            {
                if (m_BlueBrush == null)
                {
                    m_BlueBrush = new SolidBrush(Color.Blue);
                }
                return m_BlueBrush;
            }
        }
        public static Pen BluePen
        {
            get
            {
                if (m_BluePen == null)
                {
                    m_BluePen = new Pen(Color.Blue);
                }
                return m_BluePen;
            }
        }

        /// <summary>
        /// Built from explicit RGB values (10, 36, 106), not from Color.DarkBlue, so it is not the
        /// framework's named dark blue.
        /// </summary>
        public static Brush DarkBlueBrush
        {
            get
            {
                if (m_DarkBlueBrush == null)
                {
                    m_DarkBlueBrush = new SolidBrush(Color.FromArgb(10, 36, 106));
                }
                return m_DarkBlueBrush;
            }
        }
        /// <summary>
        /// Its blue component is 196 against the brush's 106, with red and green the same, so
        /// outlines drawn with this pen are a brighter blue than DarkBlueBrush fills.
        /// </summary>
        public static Pen DarkBluePen
        {
            get
            {
                if (m_DarkBluePen == null)
                {
                    m_DarkBluePen = new Pen(Color.FromArgb(10, 36, 196));
                }
                return m_DarkBluePen;
            }
        }

        /// <summary>
        /// Each channel is 64, about a quarter of the 255 maximum (64 / 255 ≈ 0.25), giving a dark
        /// grey well below Color.Gray's 128.
        /// </summary>
        public static Brush Grey25Brush
        {
            get
            {
                if (m_Grey25Brush == null)
                {
                    m_Grey25Brush = new SolidBrush(Color.FromArgb(64, 64, 64));
                }
                return m_Grey25Brush;
            }
        }
        public static Pen Grey25Pen
        {
            get
            {
                if (m_Grey25Pen == null)
                {
                    m_Grey25Pen = new Pen(Color.FromArgb(64, 64, 64));
                }
                return m_Grey25Pen;
            }
        }
        /// <summary>
        /// Red 212, green 208, blue 200: the channels fall slightly from red to blue, tinting the
        /// grey toward warm tones; the pen below uses the same values.
        /// </summary>
        public static Brush WarmGreyBrush
        {
            get
            {
                if (m_WarmGreyBrush == null)
                {
                    m_WarmGreyBrush = new SolidBrush(Color.FromArgb(212, 208, 200));
                }
                return m_WarmGreyBrush;
            }
        }
        public static Pen WarmGreyPen
        {
            get
            {
                if (m_WarmGreyPen == null)
                {
                    m_WarmGreyPen = new Pen(Color.FromArgb(212, 208, 200));
                }
                return m_WarmGreyPen;
            }
        }


        /// <summary>
        /// Brush only, like MagentaBrush.
        /// </summary>
        public static Brush WhiteSmokeBrush
        {
            get
            {
                if (m_WhiteSmokeBrush == null)
                {
                    m_WhiteSmokeBrush = new SolidBrush(Color.WhiteSmoke);
                }
                return m_WhiteSmokeBrush;
            }
        }



        /// <summary>
        /// From here on the properties use the underscore-named fields but follow the same
        /// create-on-first-read pattern.
        /// </summary>
        public static Brush OrangeBrush
        {
            get
            {
                if (_orangeBrush == null)
                {
                    _orangeBrush = new SolidBrush(Color.Orange);
                }
                return _orangeBrush;
            }
        }
        public static Pen OrangePen
        {
            get
            {
                if (_orangePen == null)
                {
                    _orangePen = new Pen(Color.Orange);
                }
                return _orangePen;
            }
        }
        public static Brush GoldBrush
        {
            get
            {
                if (_goldBrush == null)
                {
                    _goldBrush = new SolidBrush(Color.Gold);
                }
                return _goldBrush;
            }
        }

        /// <summary>
        /// None of the properties ever replaces a stored object once it is set.
        /// </summary>
        public static Pen GoldPen
        {
            get
            {
                if (_goldPen == null)
                {
                    _goldPen = new Pen(Color.Gold);
                }
                return _goldPen;
            }
        }
    }
}
