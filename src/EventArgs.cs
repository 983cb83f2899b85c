using System;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Event arguments that carry a single value.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so the value cannot change once the event is raised.
        /// </summary>
        T m_Value;

        /// <summary>
        /// <strong>Read Only</strong> access to the value the EventArg produced.
        /// </summary>
        public T Value
        {
            get
            {
                return m_Value;
            }
        }

        public EventArgs(T value)
        {
            m_Value = value;
        }
    }
} 
