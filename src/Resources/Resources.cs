using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Resources
{
	/// <summary>
	/// One resource file: /Resources/Strings/String[@ID] texts, /Resources/Forms/Form[@Name] with
	/// Text, Icon, Background, a Menu ref and Control[@Name] texts, and /Resources/Menus/Menu[@ID].
	/// </summary>
	public class Resources
	{
		private volatile XmlDocument m_Xml;
		private volatile Dictionary<string, string> m_Strings;
		private volatile Language m_Language;

		public object Xml { get { return m_Xml; } }

		public Language Language { get { return m_Language; } }

		internal void Load(string file, Language language)
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(file);
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (XmlElement node in xml.SelectNodes("/Resources/Strings/String[@ID]"))
			{
				strings[node.GetAttribute("ID")] = node.InnerText;
			}
			m_Xml = xml;
			m_Strings = strings;
			m_Language = language;
		}

		/// <summary>
		/// An unknown id gives an empty string.
		/// </summary>
		public string GetString(string id)
		{
			string text;
			return m_Strings.TryGetValue(id, out text) ? text : string.Empty;
		}

		/// <summary>
		/// An enum value is looked up as "&lt;enum type&gt;.&lt;member&gt;", anything else by its text.
		/// </summary>
		public string GetString(object id)
		{
			return GetString(id is Enum ? id.GetType().FullName + "." + id : id.ToString());
		}

		/// <summary>
		/// Gives the form's controls the texts of the Control elements of its Form entry.
		/// </summary>
		public void InitForm(Control form)
		{
			foreach (XmlElement node in m_Xml.SelectNodes("/Resources/Forms/Form[@Name='" + form.GetType() + "']/Control[@Name]"))
			{
				foreach (Control control in form.Controls.Find(node.GetAttribute("Name"), true))
				{
					control.Text = node.GetAttribute("Text");
				}
			}
		}
	}
}
