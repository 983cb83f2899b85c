/*
 * Shows a bar of m_nButtons equal-width slots holding the children of one level of a shortcut
 * tree, and turns mouse clicks and keys D1 to D5 into navigation and command events. TpuShortcut
 * nodes form the tree. The root TpuShortcutMenu keeps ActiveMenu, the level on screen, and a
 * back-reference to the bar, so repaint requests from any linked node reach the bar. Every input
 * goes through ClickedButton as Down, Pressed or Up; it pages, changes level, and raises events on
 * the bar first and then on the menu. Grant state comes from an IMenuUas through the recursive
 * UpdateUasOnCurrentMenu, and ungranted items are drawn gray with a lock image. DoDrawGraphics and
 * ClickedButton use the same slot-to-item mapping (back slot, "..." slot, Offset), so a change to
 * one must be made to the other.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Paint.Drawing;
using System.Drawing.Imaging;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	public class TpuShortcutBar : TpuControlBase
	{
		/// <summary>
		/// A node of the shortcut tree. Parent is set by AddSubItem, and Invalidate climbs through
		/// it to the root menu, which repaints the bar.
		/// </summary>
		public class TpuShortcut
		{
			private bool m_Visible;
			public string ID;
			public bool InSubMenu;
			public TpuShortcutBar.TpuShortcut Parent;
			public string Text;
			public object Tag;
			
			/// <summary>
			/// Specify the grant setting for this shortcut
			/// 
			/// </summary>
			public string GrantName { get; private set; }
			public string GrantMode { get; private set; }
			/// <summary>
			/// Stays false until UpdateUasOnCurrentMenu sets it. While false, ClickedButton raises
			/// no command for the item and DoDrawGraphics draws it gray with a lock.
			/// </summary>
			public bool Granted { get; internal set; }
			
			protected bool m_bEnabled;
			protected bool m_bSelected;
			protected ArrayList m_lstSubItems;
			
			/// <summary>
			/// The setters of Visible, Enabled and Selected repaint only when the value actually
			/// changes.
			/// </summary>
			public bool Visible
			{
				get
				{
					return this.m_Visible;
				}
				set
				{
					if (value != this.m_Visible)
					{
						this.m_Visible = value;
						this.Invalidate();
					}
				}
			}
			
			public bool Enabled
			{
				get
				{
					return this.m_bEnabled;
				}
				set
				{
					if (this.m_bEnabled != value)
					{
						this.m_bEnabled = value;
						this.Invalidate();
					}
				}
			}
			
			public bool Selected
			{
				get{return this.m_bSelected;} 
				set
				{
					if (this.m_bSelected != value)
					{
						this.m_bSelected = value;
						this.Invalidate();
					}
				}
			}

			public TpuShortcut(string text, string id) : this(text, id, null) { }
			
			/// <summary>
			/// New nodes are visible, enabled, unselected and detached. Parent stays null until the
			/// node is passed to AddSubItem.
			/// </summary>
			public TpuShortcut(string text, string id, object tag)
			{
				this.Tag = tag;
				this.Text = text;
				this.ID = id;
				this.Parent = null;
				this.m_bSelected = false;
				this.m_bEnabled = true;
				this.m_Visible = true;
				this.m_lstSubItems = new ArrayList();
			}
			
			/// <summary>
			/// Walks up the Parent chain. Only the root TpuShortcutMenu override reaches the bar,
			/// so a node with no parent chain repaints nothing.
			/// </summary>
			public virtual void Invalidate()
			{
				if (this.Parent != null)
				{
					this.Parent.Invalidate();
				}
			}
			
			/// <summary>
			/// Casts from the untyped ArrayList. An index outside 0..SubItems-1 throws
			/// ArgumentOutOfRangeException.
			/// </summary>
			public TpuShortcutBar.TpuShortcut GetSubItem(int index)
			{
				return (TpuShortcutBar.TpuShortcut)this.m_lstSubItems[index];
			}
			
			/// <summary>
			/// Returns false if the element is null or lacks Text or ID. When ID is missing, Text
			/// has already been overwritten. Grant and GrantMode are optional and keep their old
			/// values when absent. Existing children are not cleared, so parsed children are
			/// appended to them. A child that fails to parse is dropped silently.
			/// </summary>
			public virtual bool SetFromXml(XmlElement xmlElement)
			{
				if (xmlElement == null)
				{
					return false;
				}
				if (xmlElement.HasAttribute("Text"))
                {
                    Text = xmlElement.Attributes["Text"].Value;
                }
                else
                {                    
                    return false;
                }
                if (xmlElement.HasAttribute("ID"))
                {
                    ID = xmlElement.Attributes["ID"].Value;
				}
                else
                {
                    return false;
                }
                if (xmlElement.HasAttribute("Grant"))
                {
                    GrantName = xmlElement.Attributes["Grant"].Value;
                }
                if (xmlElement.HasAttribute("GrantMode"))
                {
                    GrantMode = xmlElement.Attributes["GrantMode"].Value;
                }
				// Comments and other non-element nodes are skipped: SetFromXml(null) is false.
				foreach (XmlNode node in xmlElement.ChildNodes)
				{
					// Each child element gets a fresh node, which its own SetFromXml fills
					// recursively before it is attached.
					TpuShortcutBar.TpuShortcut subItem = new TpuShortcutBar.TpuShortcut("", "");
					if (subItem.SetFromXml(node as XmlElement))
					{
						this.AddSubItem(subItem);
					}
				}
				return true;
			}

			/// <summary>
			/// Unlike AddSubItem, this does not set value.Parent, so Invalidate on the stored node
			/// does not climb to this one.
			/// </summary>
			public void SetSubItem(int index, TpuShortcutBar.TpuShortcut value)
			{
				this.m_lstSubItems[index] = value;
			}

			/// <summary>
			/// Setting Parent is what lets a change to the child repaint the bar, and what lets the
			/// back button return to this level. Duplicate IDs are accepted.
			/// </summary>
			public void AddSubItem(TpuShortcutBar.TpuShortcut value)
			{
				value.Parent = this;
				this.m_lstSubItems.Add(value);
			}
			
			public int SubItems
			{
				get{return this.m_lstSubItems.Count;}
			}

            /// <summary>
            /// Depth-first, pre-order search for the first descendant with a matching ID; this
            /// node's own ID is not checked. For example, in A{B{C}} a search for C from A fails on
            /// B, then recurses into B and returns C.
            /// </summary>
            public TpuShortcutBar.TpuShortcut GetItem(string id)
            {
                TpuShortcutBar.TpuShortcut item=null;
                foreach (TpuShortcutBar.TpuShortcut subItem in m_lstSubItems)
                {
                    if (subItem.ID==id)
                    {
                        return subItem;
                    }
                    item = subItem.GetItem(id);
                    if (item!=null)
                    {
                        return item;
                    }
                }
                return null;
            }

            /// <summary>
            /// Unlike SetFromXml, a missing attribute resets the value: Text becomes empty and the
            /// grant fields become null. ID and children are left untouched. The grants for this
            /// subtree are then recomputed through the bar, if the menu is attached to one.
            /// </summary>
            public void SetNameAndUas(TpuShortcutMenu menu,XElement xElement)
            {
                if (xElement == null)
                {
                    return;
                }
                if (xElement.Attribute("Text") != null)
                {
                    Text = xElement.Attribute("Text").Value;
                }
                else
                {
                    Text = string.Empty;
                }
                if (xElement.Attribute("Grant") != null)
                {
                    GrantName = xElement.Attribute("Grant").Value;
                }
                else
                {
                    GrantName = null;
                }
                if (xElement.Attribute("GrantMode") != null)
                {
                    GrantMode = xElement.Attribute("GrantMode").Value;
                }
                else
                {
                    GrantMode = null;
                }
                if (menu != null && menu.TpuShortcutBar != null)
                {
                    menu.TpuShortcutBar.UpdateUasOnCurrentMenu(this);
                }
            }
		}
		
		/// <summary>
		/// The root of the tree. ActiveMenu points at the level whose children the bar shows; it
		/// starts as the root itself.
		/// </summary>
		public class TpuShortcutMenu : TpuShortcutBar.TpuShortcut
		{
			/// <summary>
			/// Set only by the bar's Menu setter. While it is null, Invalidate and Reset do nothing
			/// to the bar.
			/// </summary>
			internal TpuShortcutBar TpuShortcutBar;
			public TpuShortcutBar.TpuShortcut ActiveMenu;
			/// <summary>
			/// The menu-level events are raised by ClickedButton through FireOnCommand*, always
			/// after the bar's own event of the same type.
			/// </summary>
			private EventHandler<TpuShortcutBar.TpuShortcutMenu,TpuShortcutBar.TpuShortcut> OnCommnadEvent;

            public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommnad
            {
                //method Synchronized ceates a lock on the object
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    OnCommnadEvent += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    OnCommnadEvent -= value;
                }
            }

			private EventHandler<TpuShortcutBar.TpuShortcutMenu,TpuShortcutBar.TpuShortcut> OnCommnadDownEvent;

            public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommnadDown
            {
                //method Synchronized ceates a lock on the object
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    OnCommnadDownEvent += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    OnCommnadDownEvent -= value;
                }
            }

			private EventHandler<TpuShortcutBar.TpuShortcutMenu,TpuShortcutBar.TpuShortcut> OnCommnadUpEvent;

            public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommnadUp
            {
                //method Synchronized ceates a lock on the object
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    OnCommnadUpEvent += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    OnCommnadUpEvent -= value;
                }
            }
			
			/// <summary>
			/// Ends the upward Invalidate chain by asking the owning bar to repaint.
			/// </summary>
			public override void Invalidate()
			{
				if (this.TpuShortcutBar != null)
				{
					this.TpuShortcutBar.TpuInvalidate();
				}
			}
			
			public TpuShortcutMenu()
                : base("", "")
			{
				this.ActiveMenu = this;
			}
			
			internal void FireOnCommand(TpuShortcutBar.TpuShortcut shortcut)
			{
				if (this.OnCommnadEvent != null)
					this.OnCommnadEvent(this, shortcut);
			}
			
			internal void FireOnCommandDown(TpuShortcutBar.TpuShortcut shortcut)
			{
				if (this.OnCommnadDownEvent != null)
					this.OnCommnadDownEvent(this, shortcut);
			}
			
			internal void FireOnCommandUp(TpuShortcutBar.TpuShortcut shortcut)
			{
				if (this.OnCommnadUpEvent != null)
					this.OnCommnadUpEvent(this, shortcut);
			}
			
			/// <summary>
			/// Rebuilds the tree from XML. Text is optional and ID is not read, so any non-null
			/// element returns true. Grants are not recomputed here, and the bar's Offset is not
			/// reset here; Menu assignment and Reset do those.
			/// </summary>
			public override bool SetFromXml(XmlElement xmlElement)
			{
				if (xmlElement == null)
				{
					return false;
				}
				// Clearing first makes a reload replace the children instead of appending.
				// Resetting ActiveMenu keeps it from pointing into the discarded tree.
				this.m_lstSubItems.Clear();
				this.ActiveMenu = this;
				if (xmlElement.HasAttribute("Text"))
				{
					this.Text = xmlElement.Attributes["Text"].Value;
				}
				foreach (XmlNode node in xmlElement.ChildNodes)
				{
					TpuShortcutBar.TpuShortcut subItem = new TpuShortcutBar.TpuShortcut("", "");
					if (subItem.SetFromXml(node as XmlElement))
					{
						this.AddSubItem(subItem);
					}
				}
				return true;
			}
			
			/// <summary>
			/// Returns the bar to the root level and its first page.
			/// </summary>
			public void Reset()
			{
				this.ActiveMenu = this;
				if (this.TpuShortcutBar != null)
				{
					this.TpuShortcutBar.Offset = 0;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Down fires on press, Pressed right after Down, and Up on release.
		/// </summary>
		private enum CommandType
		{
			Pressed,
			Down,
			Up
		}
		
		private IMenuUas _menuUas;

		protected TpuShortcutMenu m_ShortcutMenu;
		/// <summary>
		/// Fixed at 5 slots. The key handlers map D1 to D5 onto slots 0 to 4 and rely on this
		/// count.
		/// </summary>
		protected int m_nButtons;
		/// <summary>
		/// Integer width of one slot. For example, a 403 px client gives 80 px per slot, with 3 px
		/// left over at the right.
		/// </summary>
		protected int m_nButtonWidth;
		/// <summary>
		/// Index of the first child shown on a later page. 0 means the first page, where a back
		/// slot may shift items.
		/// </summary>
		private int m_Offset;
		private SolidBrush m_BrushLightBlue;
		private StringFormat m_StringFormat;
        private EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommandEvent;

        public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommand
        {
            //method Synchronized ceates a lock on the object
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnCommandEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnCommandEvent -= value;
            }
        }

        private EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommandDownEvent;

        public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommandDown
        {
            //method Synchronized ceates a lock on the object
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnCommandDownEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnCommandDownEvent -= value;
            }
        }

        private EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommandUpEvent;

        public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnCommandUp
        {
            //method Synchronized ceates a lock on the object
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnCommandUpEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnCommandUpEvent -= value;
            }
        }

        /// <summary>
        /// Fired when user selects a shortcut that it is not granted to
        /// </summary>
        private EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnUasNotGrantedEvent;
        public event EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut> OnUasNotGranted
        {
            //method Synchronized ceates a lock on the object
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnUasNotGrantedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnUasNotGrantedEvent -= value;
            }
        }
		
		/// <summary>
		/// A null value is ignored. Assigning resets paging, links the menu back to this bar, and
		/// recomputes grants from the root down. The new menu's ActiveMenu is kept as it was.
		/// </summary>
		public TpuShortcutMenu Menu
		{
			get{return this.m_ShortcutMenu;} 
			set
			{
				if (value != null)
				{
					this.Offset = 0;
					this.m_ShortcutMenu = value;
					this.m_ShortcutMenu.TpuShortcutBar = this;
					base.Invalidate();

                    // GRANT
                    UpdateUasOnCurrentMenu(value);
				}
			}
		}
		
		protected int Offset
		{
			get{return this.m_Offset;} 
			set{this.m_Offset = value;}
		}
		
		/// <summary>
		/// The slot width computed here uses the size at construction; OnResize recomputes it.
		/// </summary>
		public TpuShortcutBar()
		{
			this.m_BrushLightBlue = new SolidBrush(Color.LightBlue);
			this.m_bTpuCanFocus = true;
			this.m_ShortcutMenu = new TpuShortcutMenu();
			this.m_nButtons = 5;
			this.m_nButtonWidth = base.ClientSize.Width / this.m_nButtons;
			this.m_Offset = 0;
			base.DoubleBuffered = true;
			this.m_StringFormat = new StringFormat();
			this.m_StringFormat.Alignment = StringAlignment.Center;
			this.m_StringFormat.LineAlignment = StringAlignment.Center;
			this._imageAttributes = new System.Drawing.Imaging.ImageAttributes();
			// With the same colour as both bounds, only pure magenta pixels of the lock image are
			// drawn transparent.
			this._imageAttributes.SetColorKey(System.Drawing.Color.Magenta, System.Drawing.Color.Magenta);
		}
		
		protected override void OnResize(EventArgs e)
		{
			// Guards the division if the slot count is ever zero.
			if (this.m_nButtons != 0)
			{
				this.m_nButtonWidth = base.ClientSize.Width / this.m_nButtons;
			}
			base.OnResize(e);
		}
		
		/// <summary>
		/// Paints the background in white or light gray according to the root's Enabled flag. Each
		/// slot then shows the back button, the "..." paging slot, or one child item. Items are
		/// grayed when they are disabled or ungranted, or when the root is disabled. The frame and
		/// slot separators are drawn last.
		/// </summary>
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
            Rectangle rcButton = new Rectangle();

			base.DoDrawGraphics(e, rcClient);
			Graphics graphics = e.Graphics;
			if (this.m_ShortcutMenu == null)
			{
				return;
			}
			if (this.m_ShortcutMenu.Enabled)
			{
				graphics.Clear(Color.White);
			}
			else
			{
				graphics.Clear(Color.LightGray);
			}
			if (this.m_ShortcutMenu.ActiveMenu == null)
			{
				return;
			}
			int upKeyOffset = 0;
			// upKeyOffset is 1 when a back button takes slot 0, which happens only below the root
			// level.
			if (this.m_ShortcutMenu.ActiveMenu.Parent != null && !(this.m_ShortcutMenu.ActiveMenu is TpuShortcutBar.TpuShortcutMenu))
			{
				upKeyOffset = 1;
			}
			// Paging is needed when the children do not fit beside the back slot. For example, 5
			// slots, a back slot and 5 children give 4 < 5, so paging is true. ClickedButton tests
			// the same condition as SubItems + upKeyOffset > m_nButtons.
			bool paging = this.m_nButtons - upKeyOffset < this.m_ShortcutMenu.ActiveMenu.SubItems;
			rcButton = base.ClientRectangle;
			rcButton.Width = this.m_nButtonWidth;
			for (int i = 0; i < this.m_nButtons; i++)
			{
				rcButton.X = i * this.m_nButtonWidth;
				// The back button shows the current level's own Text, with an up arrow at its top
				// right, and appears only on the first page.
				if (i == 0 && this.Offset == 0 && upKeyOffset != 0)
				{
					graphics.FillRectangle(GdiProxy.LightGrayBrush, rcButton);
					if (this.m_ShortcutMenu.Enabled)
					{
						DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(graphics, this.m_ShortcutMenu.ActiveMenu.Text, this.Font, GdiProxy.BlackBrush, rcButton, this.m_StringFormat);
					}
					else
					{
						DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(graphics, this.m_ShortcutMenu.ActiveMenu.Text, this.Font, GdiProxy.GrayBrush, rcButton, this.m_StringFormat);
					}
					this.DrawArrow(graphics, new Rectangle((i + 1) * this.m_nButtonWidth - 9, base.ClientRectangle.Y + 4, 6, 3), TpuControlBase.enumArrow.Up, 0, GdiProxy.BlackBrush);
				}
				else if (paging && i == this.m_nButtons - 1)
				{
					DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(graphics, "...", this.Font, GdiProxy.BlackBrush, rcButton, this.m_StringFormat);
				}
				else
				{
					// On the first page indexes shift left by one for the back button; e.g. with
					// upKeyOffset = 1, slot 2 shows item 1.
					int item = i + this.Offset;
					if (this.Offset == 0)
					{
						item -= upKeyOffset;
					}
					// Slots past the last child are left empty.
					if (item < this.m_ShortcutMenu.ActiveMenu.SubItems)
					{
						TpuShortcutBar.TpuShortcut subItem = this.m_ShortcutMenu.ActiveMenu.GetSubItem(item);
						if (subItem.Selected)
						{
							if (base.Enabled)
							{
								// With a skin, the highlight uses the skin's cursor brush; without
								// one, it falls back to light blue.
								if (this.m_Skin != null)
								{
									graphics.FillRectangle(this.m_Skin.Controls.GetCursor(true, true).BackgroundBrush, rcButton);
								}
								else
								{
									graphics.FillRectangle(this.m_BrushLightBlue, rcButton);
								}
							}
							else
							{
								graphics.FillRectangle(GdiProxy.GrayBrush, rcButton);
							}
						}
						if (subItem.Visible)
						{
                            if (subItem.Enabled && this.m_ShortcutMenu.Enabled && subItem.Granted)
							{
								DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(graphics, subItem.Text, this.Font, GdiProxy.BlackBrush, rcButton, this.m_StringFormat);
							}
							else
							{
								DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(graphics, subItem.Text, this.Font, GdiProxy.GrayBrush, rcButton, this.m_StringFormat);
							}
							// A down arrow at the bottom right marks items that open a sub-level.
							if (subItem.SubItems > 0)
							{
								this.DrawArrow(graphics, new Rectangle((i + 1) * this.m_nButtonWidth - 9, base.ClientRectangle.Y + base.ClientRectangle.Height - 6, 6, 3), TpuControlBase.enumArrow.Down, 0, GdiProxy.BlackBrush);
							}
						}

						if (!subItem.Granted)
						{
							// The lock image is loaded from disk the first time an ungranted item
							// is drawn, then reused for the life of the control.
							if (this._lockBitmap == null)
								this._lockBitmap = new System.Drawing.Bitmap(TpuControlBase.ResourceFolder + "Lock.gif");

                            Rectangle imageRect = rcButton;
							imageRect.Width = this._lockBitmap.Width;
							imageRect.Height = this._lockBitmap.Height;
							// Places the lock in the slot's bottom-right corner, inset by 1 px.
							imageRect.X = rcButton.Right - imageRect.Width - 1;
							imageRect.Y = rcButton.Bottom -  imageRect.Height - 1;
							graphics.DrawImage(this._lockBitmap, imageRect,0,0,imageRect.Width,imageRect.Height,System.Drawing.GraphicsUnit.Pixel, this._imageAttributes);
						}	
					}
				}
			}
			// Top border of the bar.
			graphics.DrawLine(GdiProxy.BlackPen, base.ClientRectangle.Left, base.ClientRectangle.Top, base.ClientRectangle.Width, base.ClientRectangle.Top);
			for (int i = 1; i < this.m_nButtons; i++)
			{
				rcButton.X = i * this.m_nButtonWidth;
				// Separators use Width / m_nButtons * i with integer division, so they match the
				// slot edges from m_nButtonWidth.
				graphics.DrawLine(GdiProxy.BlackPen, base.ClientRectangle.Width / this.m_nButtons * i, base.ClientRectangle.Top, base.ClientRectangle.Width / this.m_nButtons * i, base.ClientRectangle.Height);
			}
		}
		
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!base.Enabled)
			{
				return;
			}
			// Slot index from the X position; a click in the spare right-hand pixels can give
			// m_nButtons, which ClickedButton ignores.
			int nButton = e.X - base.ClientRectangle.Left;
			// Integer division picks the slot. For example, X = 170 with 80 px slots gives slot 2.
			nButton /= this.m_nButtonWidth;
			// Down is raised before Pressed, so Down handlers see the menu before Pressed. Down
			// also does the paging; the level changes on Up.
			this.ClickedButton(nButton, TpuShortcutBar.CommandType.Down);
			this.ClickedButton(nButton, TpuShortcutBar.CommandType.Pressed);
			base.OnMouseDown(e);
		}
		
		/// <summary>
		/// Up is sent for the slot under the release point. If that slot holds a different item
		/// from the press, IsPressed rejects it and nothing happens.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!base.Enabled)
			{
				return;
			}
			int nButton = e.X - base.ClientRectangle.Left;
			nButton /= this.m_nButtonWidth;
			this.ClickedButton(nButton, TpuShortcutBar.CommandType.Up);
			base.OnMouseUp(e);
		}
		
		/// <summary>
		/// Keys D1 to D5 send Up to slots 0 to 4. The method returns true only for those keys, so
		/// other keys stay unhandled.
		/// </summary>
		public override bool OnTpuKeyUp(TpuKeyEventArgs tpuKey)
		{
			if (!base.Enabled)
			{
				return false;
			}
			switch (tpuKey.KeyData)
			{
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D1:
				this.ClickedButton(0, TpuShortcutBar.CommandType.Up);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D2:
				this.ClickedButton(1, TpuShortcutBar.CommandType.Up);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D3:
				this.ClickedButton(2, TpuShortcutBar.CommandType.Up);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D4:
				this.ClickedButton(3, TpuShortcutBar.CommandType.Up);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D5:
				this.ClickedButton(4, TpuShortcutBar.CommandType.Up);
				break;
			default:
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A key press mirrors a mouse press: Down, then Pressed, on the same slot.
		/// </summary>
		public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			if (!base.Enabled)
			{
				return false;
			}
			switch (tpuKey.KeyData)
			{
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D1:
				this.ClickedButton(0, TpuShortcutBar.CommandType.Down);
				this.ClickedButton(0, TpuShortcutBar.CommandType.Pressed);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D2:
				this.ClickedButton(1, TpuShortcutBar.CommandType.Down);
				this.ClickedButton(1, TpuShortcutBar.CommandType.Pressed);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D3:
				this.ClickedButton(2, TpuShortcutBar.CommandType.Down);
				this.ClickedButton(2, TpuShortcutBar.CommandType.Pressed);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D4:
				this.ClickedButton(3, TpuShortcutBar.CommandType.Down);
				this.ClickedButton(3, TpuShortcutBar.CommandType.Pressed);
				break;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.D5:
				this.ClickedButton(4, TpuShortcutBar.CommandType.Down);
				this.ClickedButton(4, TpuShortcutBar.CommandType.Pressed);
				break;
			default:
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Central dispatch for keys and mouse. Only Down pages and only Up changes level, after its
		/// events, so Down, Pressed and Up report the same item.
		/// </summary>
		private void ClickedButton(int nButton, TpuShortcutBar.CommandType type)
		{
			if (!base.Enabled)
			{
				return;
			}
			// Input is ignored while the root menu is disabled, and also for a slot index beyond
			// the last slot, such as one from the spare right-hand pixels.
			if (!this.m_ShortcutMenu.Enabled || nButton >= this.m_nButtons)
			{
				return;
			}
			int upKeyOffset = 0;
			int tabbedOffset = 0;
			if (this.m_ShortcutMenu.ActiveMenu.Parent != null && !(this.m_ShortcutMenu.ActiveMenu is TpuShortcutBar.TpuShortcutMenu))
			{
				upKeyOffset = 1;
			}
			// tabbedOffset is 1 when a "..." paging slot is needed.
			if (this.m_ShortcutMenu.ActiveMenu.SubItems + upKeyOffset > this.m_nButtons)
			{
				tabbedOffset = 1;
			}
			if (this.m_ShortcutMenu.ActiveMenu.SubItems + upKeyOffset > this.m_nButtons && nButton == this.m_nButtons - 1)
			{
				// The "..." slot raises no command.
				if (type != TpuShortcutBar.CommandType.Down)
				{
					return;
				}
				if (this.Offset == 0)
				{
					// The first page shows m_nButtons - upKeyOffset - tabbedOffset items, so the
					// next page starts there; e.g. 5 buttons, back button and paging give offset 3.
					this.Offset = this.m_nButtons - upKeyOffset - tabbedOffset;
				}
				else
				{
					// Later pages reserve only the "..." slot, so they advance by m_nButtons - 1.
					// For example, 5 slots and 9 children go from offset 3 to 7; the next step
					// gives 11, and the check below wraps it to 0.
					this.Offset += this.m_nButtons - 1;
				}
				if (this.Offset >= this.m_ShortcutMenu.ActiveMenu.SubItems)
				{
					this.Offset = 0;
				}
				base.Invalidate();
			}
			else
			{
				// Same mapping as DoDrawGraphics: on the first page the back slot shifts items
				// left by upKeyOffset.
				int item = nButton + this.Offset;
				if (this.Offset == 0)
				{
					item -= upKeyOffset;
				}
				if (item >= this.m_ShortcutMenu.ActiveMenu.SubItems)
				{
                    return;
				}
				else
				{
                    
					TpuShortcutBar.TpuShortcut shortcut;
                    // The back button: Up moves ActiveMenu to the parent; the events of all three
                    // types report the level that was left.
                    if (nButton + this.Offset == 0 && upKeyOffset != 0)
                    {
                        shortcut = this.m_ShortcutMenu.ActiveMenu;
                        if (!this.IsPressed(shortcut, type))
                        {
                            return;
                        }
                        shortcut.InSubMenu = false;
                        if (type == TpuShortcutBar.CommandType.Up)
                        {
                            // The level changes before the Up events fire, so Up handlers already
                            // see the parent level, while their argument is still the level that
                            // was left.
                            this.m_ShortcutMenu.ActiveMenu = this.m_ShortcutMenu.ActiveMenu.Parent;
                            this.Offset = 0;
                        }
                        // The bar's event is raised first, then the same event on the root menu.
                        switch (type)
                        {
                            case TpuShortcutBar.CommandType.Pressed:
                                if (this.OnCommandEvent != null)
                                    this.OnCommandEvent(this.m_ShortcutMenu, shortcut);
                                this.m_ShortcutMenu.FireOnCommand(shortcut);
                                break;
                            case TpuShortcutBar.CommandType.Down:
                                if (this.OnCommandDownEvent != null)
                                    this.OnCommandDownEvent(this.m_ShortcutMenu, shortcut);
                                this.m_ShortcutMenu.FireOnCommandDown(shortcut);
                                break;
                            case TpuShortcutBar.CommandType.Up:
                                if (this.OnCommandUpEvent != null)
                                    this.OnCommandUpEvent(this.m_ShortcutMenu, shortcut);
                                this.m_ShortcutMenu.FireOnCommandUp(shortcut);
                                break;
                        }
                        base.Invalidate();
                        return;
                    }

                    shortcut = this.m_ShortcutMenu.ActiveMenu.GetSubItem(item);
                    if (shortcut == null || !this.IsPressed(shortcut, type))
                    {
                        return;
                    }
                    else
                    {
                        // Hidden or disabled items keep their slot but ignore input. Down has
                        // already recorded them in IsPressed.
                        if (!shortcut.Enabled || !shortcut.Visible)
                        {
                            return;
                        }
                        else
                        {
                            shortcut.InSubMenu = true;
                            // Ungranted items raise no command and never open a sub-level.
                            // OnUasNotGranted fires once per press, on Down, unless IsTabbedButton
                            // matches the item.
                            if (!shortcut.Granted)
                            {
                                if (type == TpuShortcutBar.CommandType.Down && !IsTabbedButton(item, tabbedOffset, upKeyOffset))
                                {
                                    FireOnUasNotGranted(m_ShortcutMenu, shortcut);
                                }
                                return;
                            }
                            switch (type)
                            {
                                case TpuShortcutBar.CommandType.Pressed:
                                    if (this.OnCommandEvent != null)
                                        this.OnCommandEvent(this.m_ShortcutMenu, shortcut);
                                    this.m_ShortcutMenu.FireOnCommand(shortcut);
                                    break;
                                case TpuShortcutBar.CommandType.Down:
                                    if (this.OnCommandDownEvent != null)
                                        this.OnCommandDownEvent(this.m_ShortcutMenu, shortcut);
                                    this.m_ShortcutMenu.FireOnCommandDown(shortcut);
                                    break;
                                case TpuShortcutBar.CommandType.Up:
                                    if (this.OnCommandUpEvent != null)
                                        this.OnCommandUpEvent(this.m_ShortcutMenu, shortcut);
                                    this.m_ShortcutMenu.FireOnCommandUp(shortcut);
                                    break;
                            }
                            // Items with children open as the new level only on Up, after
                            // command handlers have run.
                            if (shortcut.SubItems < 1)
                            {
                                return;
                            }
                            else
                            {
                                if (type == TpuShortcutBar.CommandType.Up)
                                {
                                    this.m_ShortcutMenu.ActiveMenu = shortcut;
                                    this.Offset = 0;
                                }
                                // Down and Pressed still repaint an item with children, even
                                // though only Up switches the level.
                                base.Invalidate();
                            }
                        }
                    }
				}
			}
		}

        /// <summary>
        /// Down remembers its item; Pressed and Up act only for that item, so the rest of a key
        /// whose command replaced the menu does not act on the new one.
        /// </summary>
        private bool IsPressed(TpuShortcutBar.TpuShortcut shortcut, TpuShortcutBar.CommandType type)
        {
            if (type == TpuShortcutBar.CommandType.Down)
            {
                this._pressedShortcut = shortcut;
            }
            // Down always records and then matches its own item. Pressed and Up match only if they
            // refer to the same object as the last Down.
            return shortcut == this._pressedShortcut;
        }

        private TpuShortcutBar.TpuShortcut _pressedShortcut;

        /// <summary>
        /// Computes the item index that would fall on the "..." slot and compares it with item. For
        /// example, 5 slots, paging and a back slot at Offset 0 give 5 - 1 - 1 + 0 = 3.
        /// </summary>
        private bool IsTabbedButton(int item, int tabbedOffset, int upKeyOffset)
        {
            // The back slot is only on the first page.
            int tabbedItem = m_nButtons - tabbedOffset - (Offset == 0 ? upKeyOffset : 0) + Offset;

            if (item == tabbedItem)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raised with the root menu as sender and the refused shortcut as argument.
        /// </summary>
        private void FireOnUasNotGranted(TpuShortcutBar.TpuShortcutMenu shortcutMenu, TpuShortcutBar.TpuShortcut tpuShortcut)
        {
            if (OnUasNotGrantedEvent != null)
            {
                OnUasNotGrantedEvent(shortcutMenu, tpuShortcut);
            }
        }

        private Bitmap _lockBitmap;
        private ImageAttributes _imageAttributes;

        #region Uas related methods 
        /// <summary>
        /// The old source is unsubscribed before it is replaced, so it no longer triggers updates;
        /// passing null detaches. Grants are not recomputed here, only on the next Changed
        /// notification or Menu assignment.
        /// </summary>
        internal void SetMenuUas(IMenuUas menuUas)
        {
            //Remove the old one
            if (this._menuUas != null)
                this._menuUas.Changed -= new Handler<IMenuUas>(_menuUAS_Changed);

            this._menuUas = menuUas;

            //Add the new one
            if (this._menuUas != null)
                this._menuUas.Changed += new Handler<IMenuUas>(_menuUAS_Changed);
        }

        /// <summary>
        /// Any change in the grant source recomputes grants for the whole tree, starting at the
        /// root.
        /// </summary>
        private void _menuUAS_Changed(IMenuUas sender)
        {
            UpdateUasOnCurrentMenu(this.Menu);
        }

        /// <summary>
        /// Asks the grant source about this node and recurses into the children only if the node is
        /// granted, so children of an ungranted node keep their previous Granted values. Without a
        /// source, it returns false and leaves Granted untouched. The menu is repainted once per
        /// visited node.
        /// </summary>
        internal bool UpdateUasOnCurrentMenu(TpuShortcutBar.TpuShortcut tpuShortcut)
        {
            if (this._menuUas != null)
            {
                tpuShortcut.Granted = this._menuUas.CheckIfUserHasGrant(tpuShortcut.GrantName, tpuShortcut.GrantMode);
                if (tpuShortcut.Granted)
                {
                    //Any child menu items
                    for (int i = 0; i < tpuShortcut.SubItems; i++)
                    {
                        TpuShortcutBar.TpuShortcut childTpuShortcut = tpuShortcut.GetSubItem(i);
                        childTpuShortcut.Granted = UpdateUasOnCurrentMenu(childTpuShortcut);
                    }
                }
                this.Menu.Invalidate();
                return tpuShortcut.Granted;
            }
            return false;
        } 
        #endregion Uas related methods 

    }
}
