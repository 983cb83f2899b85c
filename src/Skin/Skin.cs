/*
 * Holds the drawing resources a control paints with. These are hard-coded pens and brushes for
 * list items and the focus-lock frame, plus a Form section and a Controls section parsed from XML.
 * The parameterless constructor creates every pen and brush and parses a built-in XML skin, so
 * each section has a value after construction. The XmlElement constructor runs it first and then
 * replaces only the sections the element supplies. Callers pick item pens and brushes by selection
 * and focus state through GetBackground and GetRounding.
 */
using System.Drawing;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU.Skin
{
	public class Skin
	{
		/// <summary>
		/// Set only by the XmlElement constructor from its Name attribute; it stays null for the
		/// parameterless constructor even though the built-in XML has a Name.
		/// </summary>
		string m_strName;
		public string Name{get{return m_strName;}}

		/// <summary>
		/// Width in pixels of the focus-lock frame, read from the Controls section; DrawFocusBorder
		/// shrinks the rectangle by this on every side, so 3 removes 6 pixels from width and height.
		/// </summary>
		public int LockBorderWidth{get{return m_Controls.LockBorderWidth;}}

		public Form m_Form;
		public Form Form{get{return m_Form;}}

		public Controls m_Controls;
		public Controls Controls{get{return m_Controls;}}

		public Skin(XmlElement xmlElement):this()
		{
			// A null element keeps the built-in sections and leaves Name null.
			if (xmlElement==null) return;
			if (xmlElement.HasAttribute("Name")) m_strName = xmlElement.Attributes["Name"].Value;

			// A missing "Colors/Form" or "Colors/Controls" node keeps the default section built by
			// this().
			if (xmlElement.SelectSingleNode("Colors/Form") is XmlElement form) m_Form = new Form(form);
			if (xmlElement.SelectSingleNode("Colors/Controls") is XmlElement controls) m_Controls = new Controls(controls);
		}
		public Skin() { 
			FocusLockBorderActive		= new SolidBrush(Color.Orange); 
			FocusLockBorderInactive		= new SolidBrush(Color.White); 
			FocusLockBorderLocked		= new SolidBrush(Color.OrangeRed); 
			m_BackgroundBrush			= new SolidBrush(Color.White); 
			RoundingPen					= new Pen(Color.Black); 
			m_ItemRoundingPen			= new Pen(Color.DarkGray); 
			m_ItemBackBrush				= new SolidBrush(Color.White); 
			m_ItemSelectedRoundingPen	= new Pen(Color.DarkGray); 
			m_ItemSelectedBackBrush		= new SolidBrush(Color.Gray); 
			m_ItemFocusedRoundingPen	= new Pen(Color.Red); 
			m_ItemFocusedBackBrush		= new SolidBrush(Color.Gold); 
			m_ItemFocusedSelectedRoundingPen = new Pen(Color.Red); 
			m_ItemFocusedSelectedBackBrush= new SolidBrush(Color.Orange); 

			// default skin
			XmlDocument doc = new XmlDocument();
			// The built-in XML sets LockBorderWidth to 3 and has four Cursor entries, one per
			// focused and selected combination. It is parsed on every construction, including just
			// before an XmlElement override.
			doc.LoadXml("" +
		"\t\t<Skin Name=\"Default\">" +
			"\t\t\t<Colors>" +
				"\t\t\t\t<Form BackColor=\"#ffffff\" />" +
				"\t\t\t\t<Controls LockBorderWidth=\"3\" BackColor=\"#ffffff\" Text=\"#000000\" ScrollBar=\"#d3d3d3\" Desktop=\"#f5f5f5\" BackColorDisabled=\"#e8e8e8\" TextSelectionBackground=\"#d3d3d3\">" +
					"\t\t\t\t\t<Cursor Focused=\"true\" Selected=\"false\" BackColor=\"#ffd700\" TextColor=\"#000000\"/>" +
					"\t\t\t\t\t<Cursor Focused=\"true\" Selected=\"true\" BackColor=\"#ffa500\" TextColor=\"#000000\"/>" +
					"\t\t\t\t\t<Cursor Focused=\"false\" Selected=\"false\" BackColor=\"#f0f0f0\" TextColor=\"#000000\"/>" +
					"\t\t\t\t\t<Cursor Focused=\"false\" Selected=\"true\" BackColor=\"#f0f0f0\" TextColor=\"#000000\"/>" +
				"\t\t\t\t</Controls>" +
			"\t\t\t</Colors>" +
		"\t\t</Skin>");
			// These lookups use absolute paths because this XML is a whole document, while the
			// XmlElement constructor uses paths relative to its element.
			m_Form = new Form(doc.SelectSingleNode("/Skin/Colors/Form") as XmlElement);
			m_Controls = new Controls(doc.SelectSingleNode("/Skin/Colors/Controls") as XmlElement);


		}

		private Brush m_BackgroundBrush;
		public Brush BackgroundBrush	{		get {return m_BackgroundBrush;	}	}
		public Pen RoundingPen;
		protected Pen m_ItemRoundingPen;
		protected Brush m_ItemBackBrush;
		protected Pen m_ItemFocusedRoundingPen;
		protected Brush m_ItemFocusedBackBrush;
		protected Pen m_ItemSelectedRoundingPen;
		protected Brush m_ItemSelectedBackBrush;
		protected Pen m_ItemFocusedSelectedRoundingPen;
		protected Brush m_ItemFocusedSelectedBackBrush;

		/// <summary>
		/// Returns one of four brushes set in the parameterless constructor, chosen by the two
		/// flags; for example Selected and not Focused gives the gray brush. The XML Cursor entries
		/// do not change these brushes in this class.
		/// </summary>
		public Brush GetBackground(bool Selected, bool Focused)
		{
			if (Selected && Focused) return m_ItemFocusedSelectedBackBrush;
			if (Selected && !Focused) return m_ItemSelectedBackBrush;
			if (!Selected && Focused) return m_ItemFocusedBackBrush;
			return m_ItemBackBrush;
		}
		/// <summary>
		/// Same four-way choice as GetBackground, but for the outline pen; only the two focused
		/// cases use red.
		/// </summary>
		public Pen GetRounding(bool Selected, bool Focused)
		{
			if (Selected && Focused) return m_ItemFocusedSelectedRoundingPen;
			if (Selected && !Focused) return m_ItemSelectedRoundingPen;
			if (!Selected && Focused) return m_ItemFocusedRoundingPen;
			return m_ItemRoundingPen;
		}

		/// <summary>
		/// Frame fills used by TpuControlBase.DrawFocusBorder: Active when focused and unlocked,
		/// Locked when focused and locked, Inactive otherwise.
		/// </summary>
		public Brush FocusLockBorderActive;
		public Brush FocusLockBorderInactive;
		public Brush FocusLockBorderLocked;
	}
}
