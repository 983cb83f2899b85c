using System;
using System.Drawing;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Simple container of information about elements that are
    /// visibly readable in the TPU.
    /// </summary>
	public class TpuPropertyItem : ITpuPropertyItem
	{
        //holds the values used to display the property items' information
        string m_strType, m_strName;
        /// <summary>
        /// May be null (Value is then null), except in the two-argument constructor, which calls
        /// GetType on it.
        /// </summary>
        object m_Value;
        /// <summary>
        /// Child items of this item.
        /// </summary>
        List<ITpuPropertyItem> m_lstChildren;
        /// <summary>
        /// Determines if the element is displaying more or less information about itself
        /// </summary>
        bool m_bExpanded;
		/// <summary>
		/// Each item creates its own brush in the constructor; it is not shared through GdiProxy.
		/// </summary>
		private System.Drawing.SolidBrush _backgroundBrush;
        /// <summary>
        /// Track what the display object is here, because we expand into trees which are inherently non-text...
        /// </summary>
        object m_Tag;
		public object Tag
		{
			get {  return m_Tag; }
			set { m_Tag = value;  }
		}

		/// <summary>
		/// Whether the item may be edited.
		/// </summary>
		public bool ReadOnly { get; set; }
		
		/// <summary>
        /// The name of this item
        /// </summary>
		public string Name { get { return m_strName; } }
		/// <summary>
        /// the text representation of this data.
        /// 
        /// NOTE: currently we only allow ANYTHING to be placed into a value and we simply
        /// call ToString() on the underlying value.
        /// </summary>
		public object Value
		{
			// Returns the string form, not the stored object, so reading Value and assigning it
			// back replaces the object with its text.
			get { return m_Value == null ? null : m_Value.ToString(); }
			set { m_Value = value; }
		}

		/// <summary>
        /// The child items of this item.
        /// </summary>
		public IList<ITpuPropertyItem> Children { get { return m_lstChildren; } }

		/// <summary>
        /// Determines if this field allows viewing of extra information within itself.
        /// </summary>
		public bool Expanded 
        { 
            get { return m_bExpanded; }
            set { m_bExpanded = value; }
        }
        /// <summary>
        /// The type name shown for this item.
        /// </summary>
        public string Type
        {
            get { return m_strType; }
        }

		/// <summary>
        /// Simple GDI-oriented brush object.
        /// </summary>
		public virtual SolidBrush BackgroundBrush
		{
			get { return _backgroundBrush; }
			set
			{
				_backgroundBrush = value;
			}
		}

		/// <summary>
		/// Create a property item.  This constructor takes the type name from the value itself.
		/// </summary>
		/// <param name="name">A name we wish to apply to the property item of type string.</param>
		/// <param name="value">The value we are defining for the item to the TPU.</param>
		public TpuPropertyItem(string name, object value)
            : this(name, value, value.GetType().ToString())
        {

        }

		/// <summary>
		/// Constructor that also stores a tag with the item.
		/// </summary>
		/// <param name="name">Pretty name to the property tree</param>
		/// <param name="value">Value to be displayed.</param>
		/// <param name="type">The type name we want to see for the item.</param>
		/// <param name="tag">The object associated with the item.</param>
		public TpuPropertyItem(string name, object value, string type, object tag)
			: this(name, value, type)
		{
			m_Tag = tag;
		}

		/// <summary>
        /// A base constructor that accepts the parameters intrinsic to a value, the name by which
        /// the value should be displayed, and the type we wish to be associated with the item.
        /// </summary>
        /// <param name="name">The name of the item as it is displayed to the user.</param>
        /// <param name="value">The data contained within this item.</param>
        /// <param name="type">The overridable type.</param>
        public TpuPropertyItem(string name, object value, string type)
        {
			// Children starts empty, never null, so callers can add to it at once.
			this.m_lstChildren = new List<ITpuPropertyItem>();
			this.m_bExpanded = false;
            //initialize all the private variables
            m_strName = name;
            m_Value = value;
            m_strType = type;
			// Each item starts with a white background; a subclass may override BackgroundBrush to
			// supply another.
			BackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
        }

	}
}
