using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.TPU;

namespace TpuExample
{
	/// <summary>
	/// Grants every item without a grant name; items with one only while the service user is
	/// logged in.
	/// </summary>
	public class ExampleUas : IMenuUas
	{
		private bool m_bService;

		public event Handler<IMenuUas> Changed;

		public bool Service
		{
			get { return m_bService; }
			set
			{
				m_bService = value;
				if (Changed != null) Changed(this);
			}
		}

		public bool CheckIfUserHasGrant(string grantName, string mode)
		{
			return string.IsNullOrEmpty(grantName) || m_bService;
		}
	}
}
