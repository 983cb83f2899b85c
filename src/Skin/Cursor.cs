using System.Drawing;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.TPU.Skin
{
    /// <summary>
    /// This class contains information about the cursor settings of the skin. This class is instanciated from the Skin class.
    /// Note. The cursor settings is for all controls.
    /// </summary>
    public class Cursor
    {
        /// <summary>
        /// Background color of the cursor. Used with ComboBoxes and ListBoxes
        /// </summary>
        private Color m_BackColor;
        private SolidBrush m_BackgroundBrush;
        /// <summary>
        /// The background color of a selected item. Used with ComboBoxes and ListBoxes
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
        /// Text color of the cursor. Used with ComboBoxes and ListBoxes
        /// </summary>
        private Color m_TextColor;
        private Brush m_TextBrush;
        /// <summary>
        /// The text color of a selected item. Used with ComboBoxes and ListBoxes
        /// </summary>
        public Color TextColor
        {
            get { return m_TextColor; }
        }
        public Brush TextBrush
        {
            get { return m_TextBrush; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="xmlElement">This is the element pointing to the element that surrounds this class.</param>
        internal Cursor(XmlElement xmlElement)
        {
            // The element must not be null. Missing attributes leave the color empty and the brush
            // null, so callers have to handle a null BackgroundBrush or TextBrush.
            if (xmlElement.HasAttribute("BackColor"))
            {
                m_BackColor = Convert.Convert.ToColor(xmlElement.Attributes["BackColor"].Value);
                m_BackgroundBrush = new SolidBrush(m_BackColor);
            }
            if (xmlElement.HasAttribute("TextColor"))
            {
                m_TextColor = Convert.Convert.ToColor(xmlElement.Attributes["TextColor"].Value);
                m_TextBrush = new SolidBrush(m_TextColor);
            }
        }
    }
}
