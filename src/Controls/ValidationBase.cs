/*
 * Defines the abstract contract for one validation rule used by RequestChange. Each rule also
 * carries the warning to show on failure: a ResourceID plus an optional Resources table. If the
 * table is null, the ID is shown as literal text. If the ID is empty, the message is hidden.
 */
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public abstract class ValidationBase
    {
        // fields
        private string m_strResourceID;
        private DRAVEVIO.Robotics.Paint.Resources.Resources m_Resources;

        public abstract bool Validate(string value);

        public string ResourceID
        {
            get
            {
                return m_strResourceID;
            }
        }

        public DRAVEVIO.Robotics.Paint.Resources.Resources Resources
        {
            get
            {
                return m_Resources;
            }
        }


        // ctors
        public ValidationBase(string text)
            : this(text, null)
        { 
        }

        public ValidationBase(string resourceID, DRAVEVIO.Robotics.Paint.Resources.Resources resources)
        {
            m_strResourceID = resourceID;
            m_Resources = resources;
        }

        /// <summary>
        /// An empty ResourceID means a failure hides the message instead of showing a warning.
        /// </summary>
        public ValidationBase() : this(string.Empty, null)
        {
        }


    }
}
