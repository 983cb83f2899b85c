/*
 * Holds one node of a tree view: a name, a caller-defined tag, a list of child nodes, an expanded
 * flag and two icon indexes. GetIcon returns the expanded icon only for an expanded node that has
 * children and has that icon set; otherwise it returns the normal icon.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	public class TpuTreeViewItem
	{
		private string m_Name;
		private object m_Tag;
		/// <summary>
		/// Created once in the constructor. The getter returns this live list, so callers add and
		/// remove children through it.
		/// </summary>
		private List<TpuTreeViewItem> m_Children;
		private bool m_Expanded;
		/// <summary>
		/// The shorter constructors set both icon indexes to -1.
		/// </summary>
		private int m_Icon;
		private int m_IconExpanded;
		
		public string Name
		{
			get{return this.m_Name;} 
			set{this.m_Name = value;}
		}
		
		public object Tag
		{ 
			get{return this.m_Tag;}
			set{this.m_Tag = value;}
		}

		public List<TpuTreeViewItem> Children
		{
			get{return this.m_Children;}
		}
		
		public bool Expanded
		{
			get{return this.m_Expanded;}
			set{this.m_Expanded = value;}
		}
		
		public int Icon
		{
			get{return this.m_Icon;}
			set{this.m_Icon = value;}
		}
		
		public int IconExpanded
		{
			get{return this.m_IconExpanded;}
			set{this.m_IconExpanded = value;}
		}
		
		public TpuTreeViewItem(string name) : this(name, null)
		{
		}
		
		public TpuTreeViewItem(string name, object tag) : this(name, -1, -1, tag)
		{
		}
		
		public TpuTreeViewItem(string name, int image, int imageExpanded, object tag)
		{
			this.m_Name = name;
			this.m_Tag = tag;
			// New nodes start expanded.
			this.m_Expanded = true;
			this.m_Children = new List<TpuTreeViewItem>();
			this.m_Icon = image;
			this.m_IconExpanded = imageExpanded;
		}
		
		/// <summary>
		/// For example, an expanded node with children, Icon 2 and IconExpanded -1 returns 2; with
		/// IconExpanded 3 it returns 3.
		/// </summary>
		public int GetIcon()
		{
			if (this.m_Expanded && this.m_Children.Count > 0)
			{
				if (this.m_IconExpanded != -1)
				{
					return this.m_IconExpanded;
				}
				return this.m_Icon;
			}
			else
			{
				return this.m_Icon;
			}
		}
	}
}
