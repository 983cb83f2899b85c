using System.Text;
using DRAVEVIO.Robotics.Paint.Resources;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal
{
	/// <summary>
	/// Source of localized strings for the controls, loaded once through a shared instance.
	/// </summary>
	internal class Resources
	{
        //container for strings that are needed to populate controls and labelling.
        private DRAVEVIO.Robotics.Paint.Resources.Resources m_Resources;

        //store a variable that points to localized static string references
        private static Resources m_Instance;

        /// <summary>
        ///This class uses a singleton model so all users point
        ///to the same resource object.
        /// </summary>
        public static Resources Instance
        {
            get
            {
                // The null check is not locked, so concurrent first calls can each create an
                // instance and load resources more than once.
                if (m_Instance == null)
                {
                    m_Instance = new Resources();
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Passes itself to the resource manager so it can choose the resources for this class.
        /// </summary>
        private Resources()
        {
            //the resource manager loads the resources for this object instance
            m_Resources = DRAVEVIO.Robotics.Paint.Resources.ResourceManager.Instance.LoadResources(this);

        }


        /// <summary>
        /// Gets a localized string to be used for our menus, controls, etc.
        /// </summary>
        /// <param name="id">Specified string to be retrieved from the resources file</param>
        /// <returns>The string, or the quoted id if no resources are loaded.</returns>
        public string GetString(string id)
        {
			//Pre-requisite check
			if (m_Resources == null)
				return "\"" + id + "\"";

			//cache the string, pass it along.
			string strID =  m_Resources.GetString(id);

            // Returns whatever the resource set gives for an unknown id; only the
            // whole-set-missing case is quoted.
            return strID;
        }

	}
}
