using System;
using System.Drawing;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.TPU.Skin
{
    /// <summary>
    /// This class contains information about the form setting of the skin. This class is instanciated from the Skin class.
    /// </summary>
    public class Form
    {
        /// <summary>
        /// The background color for forms and menus.
        /// </summary>
        private Color m_BackColor;

        /// <summary>
        /// The background color for forms and menus.
        /// </summary>
        public Color BackColor
        {
            get { return m_BackColor; }
        }

        /// <summary>
        /// Constructor, setting the background color of forms and menus.
        /// </summary>
        /// <param name="xmlElement">This is the element pointing to the element that surrounds this class.</param>
        internal Form(XmlElement xmlElement)
        {
            // Set defaults
            m_BackColor = Color.White;
            // Read values
            if (xmlElement == null)
            {
                return;
            }
            // The default stays white when the attribute is missing or there is no element. A bad
            // color value lets the exception from Convert.ToColor propagate.
            if (xmlElement.HasAttribute("BackColor"))
            {
                m_BackColor = Convert.Convert.ToColor(xmlElement.Attributes["BackColor"].Value);
            }
        }
    }
}
