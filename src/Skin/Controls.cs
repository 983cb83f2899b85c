using System;
using System.Drawing;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.TPU.Skin
{
    /// <summary>
    /// Contains information about the control page of the skin. This class is instanciated from the Skin class.
    /// </summary>
    public class Controls
    {
        /// <summary>
        /// Pixels - Border width of a locked control.
        /// </summary>
        private int m_nLockBorderWidth;

        /// <summary>
        /// Pixels - Border width of a locked control.
        /// </summary>
        public int LockBorderWidth
        {
            get { return m_nLockBorderWidth; }
        }

        /// <summary>
        /// Focused and selected.
        /// </summary>
        private Cursor[] m_Cursors;

        /// <summary>
        /// Returns the cursor settings for the current control state.
        /// </summary>
        /// <param name="focused">true if focused, false if not</param>
        /// <param name="selected">true if selected, false if not</param>
        /// <returns>The cursor object</returns>
        public Cursor GetCursor(bool focused, bool selected)
        {
            // The index is focused*2 + selected: 0 is neither, 1 selected only, 2 focused only, 3
            // both. This matches the fill order of m_Cursors in the constructor.
            int index = 0;
            if (focused)
            {
                index += 2;
            }
            if (selected)
            {
                index++;
            }
            // m_Cursors is only created when the constructor got an XML element, so with a null
            // element this throws.
            return m_Cursors[index];
        }

        /// <summary>
        /// The desktop background color; not often used as the entire screen is normally occupied by the window..
        /// </summary>
        private Color m_DesktopColor;
        /// <summary>
        /// This stays null unless the Desktop attribute is given.
        /// </summary>
        private SolidBrush m_DesktopBrush;
        /// <summary>
        /// The desktop background color; not often used as the entire screen is normally occupied by the window..
        /// </summary>
        public Color DesktopColor
        {
            get { return m_DesktopColor; }
        }
        public SolidBrush DesktopBrush
        {
            get { return m_DesktopBrush; }
        }

        /// <summary>
        /// The color of the scrollbar at the bottom of a list box.
        /// </summary>
        private Color m_ScrollBarColor;
        private Color m_TextSelectionBackgroundColor;
        private SolidBrush m_TextSelectionBackgroundBrush;
        /// <summary>
        /// The scroll bar and text selection brushes stay null, and their colors stay empty, unless
        /// their attributes are given.
        /// </summary>
        private SolidBrush m_ScrollBarBrush;
        /// <summary>
        /// The color of the scrollbar at the bottom of a list box.
        /// </summary>
        public Color ScrollBarColor
        {
            get { return m_ScrollBarColor; }
        }
        public Color TextSelectionBackgroundColor
        {
            get { return m_TextSelectionBackgroundColor; }
        }
        public SolidBrush TextSelectionBackgroundBrush
        {
            get { return m_TextSelectionBackgroundBrush; }
        }
        public SolidBrush ScrollBarBrush
        {
            get { return m_ScrollBarBrush; }
        }

        /// <summary>
        /// The background color of buttons, check boxes, and other controls.
        /// </summary>
        private Color m_BackColor;
        private SolidBrush m_BackgroundBrush;
        /// <summary>
        /// The background color of buttons, check boxes, and other controls.
        /// </summary>
        public Color BackColor
        {
            get { return m_BackColor; }
        }
        public SolidBrush BackgroundBrush
        {
            get { return m_BackgroundBrush; }
        }

        /// <summary>
        /// The background color when controls are disabled.
        /// </summary>
        private Color m_BackColorDisabled;
        private SolidBrush m_BackgroundBrushDisabled;
        /// <summary>
        /// The background color when controls are disabled.
        /// </summary>
        public Color BackColorDisabled
        {
            get { return m_BackColorDisabled; }
        }
        public SolidBrush BackgroundBrushDisabled
        {
            get { return m_BackgroundBrushDisabled; }
        }

        /// <summary>
        /// The border color of controls to indicate disabled when the border width is zero.
        /// </summary>
        private Color m_BorderColor;
        private Pen m_BorderPen;
        /// <summary>
        /// The border color of controls to indicate disabled when the border width is zero.
        /// </summary>
        public Color BorderColor
        {
            get { return m_BorderColor; }
        }
        public Pen BorderPen
        {
            get { return m_BorderPen; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="xmlElement">This is the element pointing to the element that surrounds this class.</param>
        internal Controls(XmlElement xmlElement)
        {
            // Set defaults
            m_nLockBorderWidth = 4;
            // This default is only kept for a null element. With an element, BackColor falls back
            // to white below.
            m_BackColor = Color.LightGray;
            m_BorderColor = Color.Black;
            // The border pen exists even without XML. Other brushes, such as the background brush,
            // stay null when the element is missing.
            m_BorderPen = new Pen(m_BorderColor);
            // Read values
            if (xmlElement == null)
            {
                return;
            }

            // Border width of a locked control.
            if (xmlElement.HasAttribute("LockBorderWidth"))
            {
                // int.Parse throws on a non-numeric value, and that exception leaves the
                // constructor.
                m_nLockBorderWidth = int.Parse(xmlElement.Attributes["LockBorderWidth"].Value);
            }

            // The background color of buttons, check boxes, and other controls.
            m_BackColor = Color.White;
            if (xmlElement.HasAttribute("BackColor"))
            {
                m_BackColor = Convert.Convert.ToColor(xmlElement.Attributes["BackColor"].Value);
            }
            m_BackgroundBrush = new SolidBrush(m_BackColor);

            // The background color when controls are disabled.
            m_BackColorDisabled = Color.LightGray;
            if (xmlElement.HasAttribute("BackColorDisabled"))
            {
                m_BackColorDisabled = Convert.Convert.ToColor(xmlElement.Attributes["BackColorDisabled"].Value);
            }
            m_BackgroundBrushDisabled = new SolidBrush(m_BackColorDisabled);
           
            // The scroll bar color.
            if (xmlElement.HasAttribute("ScrollBar"))
            {
                m_ScrollBarColor = Convert.Convert.ToColor(xmlElement.Attributes["ScrollBar"].Value);
                m_ScrollBarBrush = new SolidBrush(m_ScrollBarColor);
            }
			// The background color of a selected text during a copy and paste operation in a text box
            if (xmlElement.HasAttribute("TextSelectionBackground"))
            {
                m_TextSelectionBackgroundColor = Convert.Convert.ToColor(xmlElement.Attributes["TextSelectionBackground"].Value);
                m_TextSelectionBackgroundBrush = new SolidBrush(m_TextSelectionBackgroundColor);
            }

            // The surrounding desktop color, not used much as the Tpu UI screen is nornmally fullscreen.
            if (xmlElement.HasAttribute("Desktop"))
            {
                m_DesktopColor = Convert.Convert.ToColor(xmlElement.Attributes["Desktop"].Value);
                m_DesktopBrush = new SolidBrush(m_DesktopColor);
            }

            // The border color around controls to indicate disabled when the border width is zero.
            if (xmlElement.HasAttribute("BorderColor"))
            {
                m_BorderColor = Convert.Convert.ToColor(xmlElement.Attributes["BorderColor"].Value);
                m_BorderPen = new Pen(m_BorderColor);
            }

            // These are the cursor colors/settings for Textboxes, Listboxes and comboboxes.
            m_Cursors = new Cursor[4];
            // All four cursor elements must be present. A missing one gives null, and the Cursor
            // constructor dereferences it.
            m_Cursors[0] = new Cursor(xmlElement.SelectSingleNode("Cursor[@Focused='false' and @Selected='false']") as XmlElement);
            m_Cursors[1] = new Cursor(xmlElement.SelectSingleNode("Cursor[@Focused='false' and @Selected='true']") as XmlElement);
            m_Cursors[2] = new Cursor(xmlElement.SelectSingleNode("Cursor[@Focused='true' and @Selected='false']") as XmlElement);
            m_Cursors[3] = new Cursor(xmlElement.SelectSingleNode("Cursor[@Focused='true' and @Selected='true']") as XmlElement);
        }
    }
}
