using System;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Base keyboard hook up class, derive from this class if you need to do your own handling of keyboard events.
    /// </summary>
    public class TpuKeyboardHookupBase 
    {
        /// <summary>
        /// reference to the hosting application
        /// </summary>
        protected ITpuApplication m_iTpuApplication;

        /// <summary>
        /// Initializes the hook up with the hosting application.
        /// </summary>
        /// <param name="tpuApplication">reference to the hosting application</param>
        /// <param name="xmlElement">xml element from config file</param>
        /// <returns></returns>
        public virtual bool Initialize(ITpuApplication tpuApplication, XmlElement xmlElement)
        {
            // Returning false tells the caller the hookup was not set up. m_iTpuApplication then
            // stays null.
            if (tpuApplication == null)
            {
                return false;
            }
            // The xml element is ignored here. Derived classes may read their own settings from
            // it.
            m_iTpuApplication = tpuApplication;
            return true;
        }

        /// <summary>
        /// Manipulates a key-down event, return true if key has been handled
        /// </summary>
        /// <param name="tpuKey"></param>
        /// <returns></returns>
        public virtual bool TpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            // The base class handles nothing, so the caller keeps its default processing. Override
            // and return true to consume a key.
            return false;
        }
        /// <summary>
        /// Manipulates a key-up event, return true if key has been handled
        /// </summary>
        /// <param name="tpuKey"></param>
        /// <returns></returns>
        public virtual bool TpuKeyUp(TpuKeyEventArgs tpuKey)
        {
            return false;
        }
        /// <summary>
        /// not fully supported. designed to support an OnChar event.
        /// </summary>
        /// <param name="tpuKey"></param>
        /// <returns></returns>
        public virtual bool TpuKeyChar(TpuKeyEventArgs tpuKey)
        {
            // Same contract as TpuKeyDown: returning false leaves the key unhandled.
            return false;
        }
    }
    

    /// <summary>
    /// Implemention of a keyboard event
    /// </summary>
    public class TpuKeyEventArgs : EventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="keyData"></param>
        public TpuKeyEventArgs(enumKeys keyData)
        {
            KeyData = keyData;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="keyData"></param>
        /// <param name="shift"></param>
        public TpuKeyEventArgs(enumKeys keyData, bool shift) : this(keyData)
        {
            // Chains to the single-argument constructor, so KeyData is set first.
            Shift = shift;
        }

        /// <summary>
        /// The key data
        /// </summary>
        public enumKeys KeyData { get; internal set; }

        /// <summary>
        /// True if shift is down
        /// </summary>
        public bool Shift { get; internal set; }

    }
}
