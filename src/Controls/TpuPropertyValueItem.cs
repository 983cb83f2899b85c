/*
 * Wraps a TpuPropertyItem and passes name, type, flags, tag, child list and background brush
 * straight through to it, after swapping its background for a new white brush. Value is the one
 * member with its own logic. A property without children returns the stored object as is. A group
 * returns a string that GetValue builds by walking the child tree recursively and joining the leaf
 * values.
 */
#region Using directives
using System;
using System.Drawing;
using System.Text;
using System.Collections.Generic;
#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public class TpuPropertyValueItem : ITpuPropertyItem
    {
        #region Private members
        /// <summary>
        /// Holds all of the state; each property below reads or writes this inner item.
        /// </summary>
        private TpuPropertyItem _propertyItem;
        #endregion

        #region Constructor
        public TpuPropertyValueItem(string name, object value, string type)
        {
            _propertyItem = new TpuPropertyItem(name, value, type);
            // The inner item's first brush is disposed before it is replaced, so only the white
            // brush stays alive with this item.
            _propertyItem.BackgroundBrush.Dispose();
            _propertyItem.BackgroundBrush = new SolidBrush(Color.White);
        }
        #endregion // constructor

        #region Internal methods

        /// <summary>
        /// Recursive flattening. A node with one child yields that child's value with no brackets,
        /// a leaf yields Value.ToString(), and two or more children yield "[a,b,c]". So a group
        /// holding groups of 1 and of 2 and 3 gives "[1,[2,3]]". A leaf with a null Value yields "".
        /// </summary>
        public string GetValue(ITpuPropertyItem iTpuPropertyItem)
        {
            // The child count is checked first, so a chain of single children of any depth
            // collapses to the value of its one leaf.
            if (iTpuPropertyItem.Children.Count == 1)
            {
                return GetValue(iTpuPropertyItem.Children[0]);
            }
            else if (iTpuPropertyItem.Children.Count == 0)
            {
                // Convert.ToString formats non-string leaves with the current culture, so a double
                // 1.5 can come out as "1,5" inside the bracketed list.
                return System.Convert.ToString(iTpuPropertyItem.Value);
            }
            else
            {
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("[");
                // Commas go before every child but the first, so no trailing separator appears.
                for (int i = 0; i < iTpuPropertyItem.Children.Count; i++)
                {
                    if (i > 0)
                    {
                        sbResult.Append(",");
                    }
                    sbResult.Append(GetValue(iTpuPropertyItem.Children[i]));
                }
                sbResult.Append("]");
                return sbResult.ToString();
            }
        }

        #endregion // Internal methods

        #region Public members
        public string Name
        {
            get
            {
                return this._propertyItem.Name;
            }
        }

        public string Type
        {
            get
            {
                return this._propertyItem.Type;
            }
        }

        /// <summary>
        /// Getter and setter are not symmetric: the setter always writes the inner item's Value,
        /// but for a group the getter ignores that value and rebuilds a string from the children.
        /// </summary>
        public object Value
        {
            // Passing this rather than the inner item works because Children here returns the
            // inner item's list.
            get
            {
                // in case of a property o/wout members
                if(this._propertyItem.Children == null || (this._propertyItem.Children != null &&  this._propertyItem.Children.Count == 0))
                {
                    return this._propertyItem.Value;
                }
                // in case of a property group with members
                return GetValue(this);
            }
            set
            {
                this._propertyItem.Value = value;
            }
        }

        public bool Expanded
        {
            get
            {
                return this._propertyItem.Expanded;
            }
            set
            {
                this._propertyItem.Expanded = value;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return this._propertyItem.ReadOnly;
            }
            set
            {
                this._propertyItem.ReadOnly = value;
            }
        }

        public object Tag
        {
            get
            {
                return this._propertyItem.Tag;
            }
            set
            {
                this._propertyItem.Tag = value;
            }
        }

        /// <summary>
        /// The count of this list decides whether Value returns the raw object or a built string.
        /// </summary>
        public IList<ITpuPropertyItem> Children
        {
            get
            {
                return this._propertyItem.Children;
            }
        }
        #endregion // Public members

        #region Explicit members
        /// <summary>
        /// Implemented explicitly, so the brush can be reached only through an ITpuPropertyItem
        /// reference, not through a TpuPropertyValueItem variable.
        /// </summary>
        SolidBrush ITpuPropertyItem.BackgroundBrush
        {
            get
            {
                return this._propertyItem.BackgroundBrush;
            }
            set
            {
                this._propertyItem.BackgroundBrush = value;
            }
        }
        #endregion
    }
}
