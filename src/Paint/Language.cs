namespace DRAVEVIO.Robotics.Paint
{
	/// <summary>
	/// A language of the resource files, named by its code (e.g. "en"); two languages are equal
	/// when their names are.
	/// </summary>
	public class Language
	{
		private string m_strName;

		public string Name { get { return m_strName; } }

		public Language(string name)
		{
			m_strName = name;
		}

		public override bool Equals(object obj)
		{
			Language other = obj as Language;
			return other != null && other.m_strName == m_strName;
		}

		public override int GetHashCode()
		{
			return m_strName == null ? 0 : m_strName.GetHashCode();
		}

		public override string ToString()
		{
			return m_strName;
		}
	}
}
