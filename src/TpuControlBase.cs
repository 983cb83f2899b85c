/*
 * Base class for TPU-style controls. It keeps a focus and focus-lock state apart from the Windows
 * focus, paints through an optional back buffer and offers drawing helpers. OnPaint fills the
 * background with BackColor, the parent's background or a magenta key color. It then draws the
 * BorderFrame sides and calls the DoDrawGraphics hook with the remaining rectangle. On lockable
 * controls Enter locks and Back unlocks focus in OnTpuKeyDown, and a flag makes the matching char
 * and up events report handled. State changes repaint through TpuInvalidate, which marshals to the
 * UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU
{
	/// <summary>
	/// Serializable, with the focus-change event field excluded from serialization.
	/// </summary>
	[Serializable]
	public class TpuControlBase: System.Windows.Forms.Control
	{
		protected bool m_bTpuCanFocus;
		public bool TpuCanFocus{get{return m_bTpuCanFocus;}}
		/// <summary>
		/// Clearing the flag also drops any current focus through SetTpuFocused, which raises
		/// TpuFocusChanged and repaints.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetTpuCanFocus(bool value)
		{
			m_bTpuCanFocus = value;
			if (!value) SetTpuFocused(false);
		}

		protected bool m_bTpuFocused;
		public bool TpuFocused{	get{return m_bTpuFocused;}}

		/// <summary>
		/// Raises TpuFocusChanged and repaints only when the value actually changes, so repeated
		/// calls with the same value do nothing.
		/// </summary>
		internal void SetTpuFocused(bool value)
		{
			if (value == m_bTpuFocused) return;
			m_bTpuFocused = value;
			OnTpuFocusChanged();
			TpuInvalidate();
		}

		/// <summary>
		/// Marked NonSerialized so subscribers are not serialized with the control; the event
		/// accessors wrap it explicitly.
		/// </summary>
		[NonSerialized] private EventHandler<TpuControlBase, bool> m_tpuFocusChanged;
		public event EventHandler<TpuControlBase, bool> TpuFocusChanged { add { m_tpuFocusChanged += value; } remove { m_tpuFocusChanged -= value; } }
		/// <summary>
		/// Passes the new focus value; it runs only from SetTpuFocused, after the field has been
		/// updated.
		/// </summary>
		protected virtual void OnTpuFocusChanged()
		{
			if (m_tpuFocusChanged != null) m_tpuFocusChanged(this, m_bTpuFocused);
		}


		/// <summary>
		/// False by default. When true and lock is enabled, Enter and Back lock and unlock the
		/// focus, and DrawFocusBorder draws the lock frame.
		/// </summary>
		protected bool m_bTpuFocusLockable;
		public bool TpuFocusLockable{get{return m_bTpuFocusLockable;}}


		protected bool m_bTpuFocusLocked;
		public bool TpuFocusLocked{get{return m_bTpuFocusLocked;}}
		/// <summary>
		/// Repaints on change, so the focus frame switches between its Active and Locked fills.
		/// </summary>
		internal void SetTpuFocusLocked(bool value)
		{
			if (m_bTpuFocusLocked == value) return;
			m_bTpuFocusLocked = value;
			TpuInvalidate();
		}

		protected bool m_bTpuFocusLockEnabled;
		public bool TpuFocusLockEnabled{get{return m_bTpuFocusLockEnabled;}}
		/// <summary>
		/// Turning this off makes the key handlers ignore Enter and Back and makes DrawFocusBorder
		/// draw nothing, without clearing the locked flag.
		/// </summary>
		internal void SetTpuFocusLockEnabled(bool value)
		{
			if (m_bTpuFocusLockEnabled == value) return;
			m_bTpuFocusLockEnabled = value;
			TpuInvalidate();
		}

		protected Skin.Skin m_Skin;
		public virtual Skin.Skin Skin { get { return m_Skin; } }
		/// <summary>
		/// A null skin is ignored and the current one stays. The control starts with none, and
		/// DrawArrow and DrawFocusBorder draw nothing until one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void SetSkin(Skin.Skin skin)
		{
			if (skin==null) return;
			m_Skin = skin;
			TpuInvalidate();
		}

		/// <summary>
		/// Bounds is set first and then Size overrides it, so a new control is 50 by 32 at the
		/// origin. The shared magenta color key and brush are created by the first instance and
		/// reused by all later ones.
		/// </summary>
		public TpuControlBase()
		{
			m_bTpuCanFocus = true;
			m_bTpuFocusLockable = false;
			m_bTpuFocusLockEnabled = true;
			m_bTpuFocusLocked = false;
			m_bFilterActivationKey = false;

			Transparent = false;
			// No back buffer exists until DoubleBuffered is set to true; the fill brush starts
			// from the inherited BackColor.
			DoubleBuffered = false;
			m_brushBackColor = new SolidBrush(this.BackColor);

			if (m_ImageAttributes == null)
			{
				m_ImageAttributes = new System.Drawing.Imaging.ImageAttributes();
				// Magenta pixels in the back buffer are left out when OnPaint copies it to the
				// screen; the key range is magenta alone.
				m_ImageAttributes.SetColorKey(Color.Magenta, Color.Magenta);
			}

			if (m_brushMagenta == null)
			{
				m_brushMagenta = new SolidBrush(Color.Magenta);
			}

			Bounds = new Rectangle(0,0, 80, 24);
			this.TpuNavigateLeft = -1;
			this.TpuNavigateRight = -1;
			this.TpuNavigateUp = -1;
			this.TpuNavigateDown = -1;
			m_BorderPen = GdiProxy.BlackPen;
			this.Size = new Size(50,32);
			this.Font = new Font("Tahoma", 10);
		}

		/// <summary>
		/// Static, so one color-key setting is shared by every control, and a change to it affects
		/// all instances.
		/// </summary>
		protected static System.Drawing.Imaging.ImageAttributes m_ImageAttributes;
		private static SolidBrush m_brushMagenta;

		/// <summary>
		/// When called from a non-UI thread, it queues itself on the control's thread with
		/// BeginInvoke and returns at once, so the repaint happens later.
		/// </summary>
		public virtual void TpuInvalidate(Rectangle rc)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new TpuInvalidateEventHandler(TpuInvalidate), rc);
				return;
			}
			
			this.Invalidate(rc);
		}

		/// <summary>
		/// Same marshaling as the rectangle overload, but invalidates the whole control.
		/// </summary>
		public virtual void TpuInvalidate()
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new TpuInvalidateShortEventHandler(TpuInvalidate));
				return;
			}

			this.Invalidate();
		}


		#region TPU Keyboard
		public int TpuNavigateLeft;
		public int TpuNavigateRight;
		public int TpuNavigateUp;
		public int TpuNavigateDown;

		/// <summary>
		/// Set when a key-down locked or unlocked the focus, so the char and up events of that same
		/// Enter or Back are reported handled; it is cleared at the start of every key-down.
		/// </summary>
		private bool m_bFilterActivationKey;
		/// <summary>
		/// Switches between the two passes of transparent painting over a non-TPU parent. True
		/// means the next paint first hides the control so the parent draws underneath.
		/// </summary>
		private bool m_bPaintBackground = true;

		/// <summary>
		/// Returns true (handled) only for Enter or Back right after a key-down that locked or
		/// unlocked focus; all other chars return false for overrides to handle.
		/// </summary>
		public virtual bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			if (this.m_bTpuFocusLockable && this.m_bTpuFocusLockEnabled)
			{
				if (tpuKey.KeyData == enumKeys.Enter && m_bFilterActivationKey) return true;
				if (tpuKey.KeyData == enumKeys.Back && m_bFilterActivationKey) return true;
			};
			return false;
		}
		/// <summary>
		/// Enter locks an unlocked lockable control and Back unlocks a locked one; each returns
		/// true and arms the filter. Enter on a locked control or Back on an unlocked one returns
		/// false and leaves the key unhandled.
		/// </summary>
		public virtual bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			m_bFilterActivationKey = false;
			if (this.m_bTpuFocusLockable && this.m_bTpuFocusLockEnabled)
			{
				if (tpuKey.KeyData == enumKeys.Enter && !this.m_bTpuFocusLocked) 
				{ 
					this.SetTpuFocusLocked(true); 
					m_bFilterActivationKey = true;
					return true;
				}
				if (tpuKey.KeyData == enumKeys.Back && this.m_bTpuFocusLocked)
				{
					this.SetTpuFocusLocked(false); 
					m_bFilterActivationKey = true;
					return true;
				}
			};
			return false;
		}

		/// <summary>
		/// Mirrors OnTpuKeyChar, so the release of the lock or unlock key is also reported handled.
		/// </summary>
		public virtual bool OnTpuKeyUp(TpuKeyEventArgs tpuKey)
		{
			if (this.m_bTpuFocusLockable && this.m_bTpuFocusLockEnabled)
			{
				if (tpuKey.KeyData == enumKeys.Enter && m_bFilterActivationKey) return true;
				if (tpuKey.KeyData == enumKeys.Back && m_bFilterActivationKey) return true;
			};
			return false;
		}
		#endregion

		#region Base Overrides

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				// OnBackColorChanged rebuilds the cached fill brush.
				base.BackColor=value;
			}
		}

		/// <summary>
		/// The cached fill brush is rebuilt on each change, also of the BackColor inherited from
		/// the parent, so painting uses the current BackColor; the old one is disposed.
		/// </summary>
		protected override void OnBackColorChanged(EventArgs e)
		{
			if (this.m_brushBackColor != null) this.m_brushBackColor.Dispose();
			this.m_brushBackColor = new SolidBrush(this.BackColor);
			base.OnBackColorChanged(e);
		}
		
		private SolidBrush m_brushBackColor;
		private Bitmap m_bmpOffscreen;
		
		/// <summary>
		/// Reports true while a back buffer bitmap exists. Setting it always disposes the old
		/// bitmap. True allocates one at client size, or a 10 by 10 placeholder when either side is
		/// zero, which OnResize later replaces.
		/// </summary>
		public virtual bool DoubleBuffered
		{
			get
			{
				return m_bmpOffscreen != null;
			}
			set
			{
				if (m_bmpOffscreen != null)
					m_bmpOffscreen.Dispose();
				m_bmpOffscreen = null;

				if (!value) return;

				if (this.ClientSize.Width == 0 ||
					this.ClientSize.Height == 0)
				{
					m_bmpOffscreen = new Bitmap(10,10);
					return;
				}
				m_bmpOffscreen = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
			}
		}




		#region  Transparency
		bool m_bTransparent = false;
		[DefaultValue(false)]
		public bool Transparent
		{
			get{return m_bTransparent;}
			// In design mode the flag is stored without a repaint.
			set
			{
				m_bTransparent = value;
				if (this.Site != null && this.Site.DesignMode) return;
				this.Invalidate();
			}
		}
        #endregion
		
		/// <summary>
		/// Any exception is logged and swallowed, so a failing subclass draw never escapes the
		/// paint handler. With a back buffer, the background, borders and DoDrawGraphics go into
		/// the bitmap, which is then copied for the clip area only. Without one, the same steps
		/// draw directly on the screen.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				base.OnPaint (e);
				// transparent
				TpuWindowBase tpuParent = this.Parent as TpuWindowBase;
				// Transparency over a parent that is not a TpuWindowBase takes two paints. The
				// first hides the control, makes the parent repaint that area now, shows the
				// control again and returns. The next paint resets the flag and draws over what
				// the parent left.
				if (this.m_bTransparent)
				{
					if (tpuParent == null && m_bPaintBackground)
					{
						m_bPaintBackground = false;
						this.Visible = false;
						this.Parent.Invalidate(e.ClipRectangle);
						this.Parent.Update();
						this.Visible = true;
						return;
					}
					else
					{
						m_bPaintBackground = true;
					}
				}

				Rectangle rcClient = this.ClientRectangle;
				// Buffered path. It returns after the copy, so the unbuffered steps below run only
				// when DoubleBuffered is false.
				if (m_bmpOffscreen != null)
					using (Graphics graphics = Graphics.FromImage(m_bmpOffscreen))
					{
						if (this.m_bTransparent)
						{
							if (tpuParent != null)
							{
								// The parent paints its own background into the buffer, offset by
								// this control's position so the two line up.
								tpuParent.TpuDrawBackground(graphics, this.ClientRectangle, new System.Drawing.Point(this.Left, this.Top));
							}
							else
							{
								// magenta color
								graphics.FillRectangle(m_brushMagenta, e.ClipRectangle);
							}
						}
						else // Fill with BackColor !
						{
							graphics.FillRectangle(m_brushBackColor, e.ClipRectangle);
						}

						try
						{
							// Borders are drawn into the buffer, so the buffer copy below shows them.
							DrawBorderFrame(graphics, ref rcClient);
							// rcClient arrives here reduced by the drawn border sides, so
							// subclasses draw inside the frame.
							DoDrawGraphics(new DrawEventArgs(graphics, e.ClipRectangle), rcClient);
						}
						catch(Exception ex)
						{
							Log.Exception(ex);
						}
						// Only the clip rectangle is copied, at the same position; any magenta a
						// subclass drew is also left out.
						e.Graphics.DrawImage(m_bmpOffscreen,e.ClipRectangle, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width,e.ClipRectangle.Height,GraphicsUnit.Pixel,m_ImageAttributes);
						return;
					}
				try
				{
					// Without a buffer, a transparent control over a non-TPU parent gets a
					// BackColor fill like an opaque one.
					if (m_bTransparent && tpuParent != null)
					{
						tpuParent.TpuDrawBackground(e.Graphics, this.ClientRectangle, new System.Drawing.Point(this.Left, this.Top));
					}
					else // Fill with BackColor !
					{
						e.Graphics.FillRectangle(m_brushBackColor, e.ClipRectangle);
					}
				}
				catch(Exception ex)
				{
					Log.Exception(ex);
				}

				try
				{
					DrawBorderFrame(e.Graphics, ref rcClient);
					DoDrawGraphics(new DrawEventArgs(e.Graphics, e.ClipRectangle), rcClient);
				}
				catch(Exception ex)
				{
					Log.Exception(ex);
				}
			}
			catch(Exception ex)
			{
				Log.Exception(ex);
			}

		}

#endregion //base overrides

        #region OnPaintBackground
        /// <summary>
        /// Paints the background of the control.
        /// </summary>
        /// <param name="ea">A <see cref="System.Windows.Forms.PaintEventArgs"/> that contains information about the control to paint.</param>
        protected override void OnPaintBackground(PaintEventArgs ea)
        {
            // With a back buffer nothing is painted here, since OnPaint fills the clip area inside
            // the bitmap before copying it.
            if (this.m_bmpOffscreen == null)
            {
                TpuWindowBase tpuParent = this.Parent as TpuWindowBase;
                if (this.m_bTransparent && tpuParent != null)
                {
                    // The offset is the control's position, as OnPaint passes it.
                    tpuParent.TpuDrawBackground(ea.Graphics, ea.ClipRectangle, new System.Drawing.Point(this.Left, this.Top));
                    return;
                }
                else
                {
                    base.OnPaintBackground(ea);
                }
            }
        }
        #endregion OnPaintBackground

        #region DoDrawGraphics
		private BorderFrame m_borderFrame;
		/// <summary>
		/// A set of flag sides; each side that is set takes one pixel off the rectangle handed to
		/// DoDrawGraphics. Design mode skips the repaint.
		/// </summary>
		[DefaultValue(BorderFrame.None)]
		public BorderFrame BorderFrame
		{
			get
			{
				return m_borderFrame;
			}
			set
			{
				m_borderFrame = value;
				if (this.Site != null && this.Site.DesignMode) return;
				this.Invalidate();
			}
		}
		private Pen m_BorderPen;
		public virtual Pen BorderPen { get { return m_BorderPen; } set { m_BorderPen = value; } }

		/// <summary>
		/// Draws the BorderFrame sides and takes them off rcClient.
		/// </summary>
		private void DrawBorderFrame(Graphics graphics, ref Rectangle rcClient)
		{
			if (m_borderFrame != BorderFrame.None)
			{
				// Example: Left and Top on a 50 by 32 client draw a line at x 0 and leave X 1,
				// Width 49, then a line at y 0 and leave Y 1, Height 31. Right and Bottom lines go
				// at Right-1 and Bottom-1, the last pixel inside.
				if ((m_borderFrame&BorderFrame.Left) == BorderFrame.Left)
				{
					graphics.DrawLine(m_BorderPen, rcClient.Left, rcClient.Top, rcClient.Left, rcClient.Bottom);
					rcClient.X += 1; rcClient.Width -= 1;
				}
				if ((m_borderFrame&BorderFrame.Right) == BorderFrame.Right)
				{
					graphics.DrawLine(m_BorderPen, rcClient.Right-1, rcClient.Top, rcClient.Right-1, rcClient.Bottom);
					rcClient.Width -= 1;
				}
				if ((m_borderFrame&BorderFrame.Top) == BorderFrame.Top)
				{
					graphics.DrawLine(m_BorderPen, rcClient.Left, rcClient.Top, rcClient.Right, rcClient.Top);
					rcClient.Y += 1; rcClient.Height -= 1;
				}
				if ((m_borderFrame&BorderFrame.Bottom) == BorderFrame.Bottom)
				{
					graphics.DrawLine(m_BorderPen, rcClient.Left, rcClient.Bottom-1, rcClient.Right, rcClient.Bottom-1);
					rcClient.Height -= 1;
				}
			}
		}

		/// <summary>
		/// Hook for subclasses, called after the background and borders are drawn. e.Graphics is
		/// either the buffer or the screen, and rcClient excludes the border lines. The base draws
		/// nothing.
		/// </summary>
		protected virtual void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)	
		{
		}

		#endregion //DoDrawGraphics

		#region OnResize		
		/// <summary>
		/// Rebuilds the back buffer at the new client size only when buffering is on; the 10 by 10
		/// placeholder covers a zero-width or zero-height client.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			
			// recreate back buffer
			if (m_bmpOffscreen == null) return;
			if (m_bmpOffscreen != null)
				m_bmpOffscreen.Dispose();
			m_bmpOffscreen = null;

			if (this.ClientSize.Width == 0 ||
				this.ClientSize.Height == 0)
			{
				m_bmpOffscreen = new Bitmap(10,10);
				return;
			}
			m_bmpOffscreen = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);

		}

		#endregion //OnResize
		#region OnClick
		/// <summary>
		/// A click on an unfocused control inside a TpuWindowBase asks that parent to move the TPU
		/// focus here; other parents are not involved.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (!this.TpuFocused &&
				this.Parent != null &&
				this.Parent is TpuWindowBase) ((TpuWindowBase)this.Parent).TpuFocusControl(this);
		}
		#endregion

		#region horizontal small arrows
		public enum enumArrow
		{
			Up,
			Down,
			Left,
			Right
		}
		/// <summary>
		/// Fills a triangle inside rc, inset by nBorder; the fourth point repeats the first to
		/// close it. Example: Up in a 10 by 10 rc at the origin with nBorder 2 gives (2,8), (8,8)
		/// and apex (5,2). It draws nothing without a skin, even though the brush is passed in.
		/// </summary>
		protected void DrawArrow(Graphics graphics, Rectangle rc, enumArrow arrowType, int nBorder, Brush brush)
		{

			if (m_Skin == null) return;
			if (graphics == null) return;

			// draw arrows
			Point[] pts = new Point[4];

			switch (arrowType)
			{
				case enumArrow.Up:
					pts[0] = new Point(rc.Left + nBorder, rc.Top + rc.Height - nBorder);
					pts[1] = new Point(rc.Left + rc.Width - nBorder, rc.Top + rc.Height - nBorder);
					pts[2] = new Point(rc.Left + rc.Width/2, rc.Top + nBorder);
					pts[3] = pts[0];
					graphics.FillPolygon(brush, pts);
					return;
				case enumArrow.Down:
					pts[0] = new Point(rc.Left + nBorder, rc.Top + nBorder);
					pts[1] = new Point(rc.Left + rc.Width - nBorder, rc.Top + nBorder);
					pts[2] = new Point(rc.Left + rc.Width/2, rc.Top + rc.Height - nBorder);
					pts[3] = pts[0];
					graphics.FillPolygon(brush, pts);
					return;
				case enumArrow.Left:
					pts[0] = new Point(rc.Left + nBorder, rc.Top + rc.Height/2);
					pts[1] = new Point(rc.Left + rc.Width - nBorder, rc.Top + nBorder);
					pts[2] = new Point(rc.Left + rc.Width - nBorder, rc.Top + rc.Height - nBorder);
					pts[3] = pts[0];
					graphics.FillPolygon(brush, pts);
					return;
				case enumArrow.Right:
					pts[0] = new Point(rc.Left + nBorder, rc.Top + nBorder);
					pts[1] = new Point(rc.Left + rc.Width - nBorder, rc.Top + rc.Height/2);
					pts[2] = new Point(rc.Left + nBorder, rc.Top + rc.Height - nBorder);
					pts[3] = pts[0];
					graphics.FillPolygon(brush, pts);
					return;
			}
		}
		#endregion

		#region TpuFocusLockManagement
		/// <summary>
		/// Draws only when the control can focus, is lockable, has lock enabled and has a skin;
		/// otherwise rc is unchanged. The outer fill shows the state. Then rc shrinks by
		/// LockBorderWidth on each side and the inside is filled with the skin background. With a
		/// width of 3, rc at 0,0 sized 50 by 32 ends at 3,3 sized 44 by 26. A null graphics still
		/// shrinks rc, which gives the inner rectangle without drawing.
		/// </summary>
		public virtual void DrawFocusBorder(Graphics graphics, ref Rectangle rc)
		{
			if (!this.m_bTpuCanFocus) return;
			if (!this.m_bTpuFocusLockable) return;
			if (!this.m_bTpuFocusLockEnabled) return;
			if (m_Skin == null) return;

			if (graphics != null)
			{
				if (this.m_bTpuFocused && !this.m_bTpuFocusLocked)
				{
					graphics.FillRectangle(m_Skin.FocusLockBorderActive, rc);
				}
				else if (this.m_bTpuFocused && this.m_bTpuFocusLocked)
				{
					graphics.FillRectangle(m_Skin.FocusLockBorderLocked, rc);
				}
				else
				{
					// An unfocused control uses the Inactive fill even when it is locked.
					graphics.FillRectangle(m_Skin.FocusLockBorderInactive, rc);
				}
				graphics.DrawRectangle(m_Skin.RoundingPen,rc);
			}
			rc.X += m_Skin.LockBorderWidth;
			rc.Width -= 2 * m_Skin.LockBorderWidth;
			rc.Y += m_Skin.LockBorderWidth;
			rc.Height -= 2*m_Skin.LockBorderWidth;	
			
			if (graphics!=null)
			{
				graphics.FillRectangle(m_Skin.BackgroundBrush,rc);
				graphics.DrawRectangle(m_Skin.RoundingPen,rc);
			}
		}
		#endregion

		#region MeasureDisplayStringWidth
		/// <summary>
		/// Outside Windows CE this is the MeasureString width rounded up. On Windows CE the width
		/// is derived from paired measurements or a pixel probe, as traced below.
		/// </summary>
		public static int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				return (int)Math.Ceiling(graphics.MeasureString(text, font).Width);
			}
			else
			{
				// Windows CE only
				if (text.Length == 0)
				{
					// return size of "|"
					SizeF sfRef = graphics.MeasureString("|", font);
					SizeF sf = graphics.MeasureString("||", font);
					// Empty text: if "|" measures 5 and "||" measures 8, the result is ceiling((10
					// - 8) / 2) = 1.
					return (int)Math.Ceiling((sfRef.Width*2d-sf.Width)/2d);
				}
				// One character: if it measures 9 and the doubled text 14, the result is ceiling(9
				// - (18 - 14) / 2) - 1 = 6.
				if (text.Length < 2)
				{
					SizeF sfRef = graphics.MeasureString(text, font);
					SizeF sf = graphics.MeasureString(text+text, font);
					return (int)Math.Ceiling(sfRef.Width - (sfRef.Width*2d-sf.Width)/2d)-1;
				}

				// Longer text: the string plus a trailing bar is drawn right-aligned into a 32 by
				// 1 strip. It starts at 32 minus the measured width and is shifted up by half its
				// height, so row 0 crosses the middle of the glyphs.
				Bitmap bmpCheck = new Bitmap(32,1);
				SizeF sfText = graphics.MeasureString(text, font);
				Graphics gCheck = Graphics.FromImage(bmpCheck);
				int n = (int)sfText.Width;
				if (n==0) return 0; // should never happen
				if (gCheck!=null)
				{
					gCheck.Clear(Color.White);
					gCheck.DrawString(text+"|", font, GdiProxy.BlackBrush, (32-n), -sfText.Height/2);   
				    
					// Scans columns from the right to the first non-white pixel, taking one off n
					// for each column, that one included. Example: n of 40 with the first dark
					// pixel at column 29 gives 37. If no dark pixel is found, n drops by 32.
					int i;
					for (i=31; i>=0;i--)
					{
						n--;
						if (bmpCheck.GetPixel(i,0).R != 255) break;
					}
				}
				gCheck.Dispose();
				bmpCheck.Dispose();
				return n;
			}
		}
		#endregion



		#region ResourceFolder
		/// <summary>
		/// Directory of the executing assembly's manifest module, without a trailing separator.
		/// </summary>
		protected string GetApplicationFolder()
		{
			string sResult = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
			sResult=Path.GetDirectoryName(sResult);
			return sResult;
		}

		/// <summary>
		/// Rebuilt on each read from the executing assembly's location.
		/// </summary>
		public static string ResourceFolder
		{
			get
			{
				string sResult = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
				// Path ends with a separator, so file names can be appended directly.
				sResult=Path.Combine(Path.GetDirectoryName(sResult), "Resources") + Path.DirectorySeparatorChar;
				return sResult;
			}
		}
		#endregion


		#region PaintRoundedRectangle
		/// <summary>
		/// Draws a filled frame with rounded corners. Without a skin it uses the shared white brush
		/// and black pen. The radius must be no more than half the smaller side, or the widths and
		/// heights become negative.
		/// </summary>
		protected void PaintRoundedRectangle(Graphics graphics, Rectangle rectangle, int radius)
		{
			Brush brush;
			Pen pen;
			if (m_Skin == null)
			{
				brush = GdiProxy.WhiteBrush;
				pen = GdiProxy.BlackPen;
			}
			else
			{
				brush = m_Skin.BackgroundBrush;
				pen = m_Skin.RoundingPen;
			}

			// The order matters. Corner circles are filled and outlined first. Then two
			// overlapping rectangles paint over the inner parts of those outlines, leaving only
			// the outer arcs, and the side lines join them. Example: 0,0 sized 40 by 20 with
			// radius 5 gives 10-pixel circles at x 0 and 30, y 0 and 10, and fills 5,0 sized 30 by
			// 20 and 0,5 sized 40 by 10.
			int nDiameter = radius*2;
			// fill corners
			graphics.FillEllipse(brush, rectangle.Left, rectangle.Top, nDiameter, nDiameter);  // draw top-left rounding
			graphics.FillEllipse(brush, rectangle.Right-nDiameter, rectangle.Top, nDiameter, nDiameter);  // draw top-right rounding
			graphics.FillEllipse(brush, rectangle.Left, rectangle.Bottom-nDiameter, nDiameter, nDiameter);  // bottom-left rounding
			graphics.FillEllipse(brush, rectangle.Right-nDiameter, rectangle.Bottom-nDiameter, nDiameter, nDiameter);  // bottom-right rounding

			graphics.DrawEllipse(pen, rectangle.Right-nDiameter, rectangle.Bottom-nDiameter, nDiameter, nDiameter);  // draw bottom-right rounding
			graphics.DrawEllipse(pen, rectangle.Left, rectangle.Bottom-nDiameter, nDiameter, nDiameter);  // draw bottom-left rounding
			graphics.DrawEllipse(pen, rectangle.Right-nDiameter, rectangle.Top, nDiameter, nDiameter);  // draw top right rounding
			graphics.DrawEllipse(pen, rectangle.Left, rectangle.Top, nDiameter, nDiameter);  // draw top left rounding

			// main big rectangles
			graphics.FillRectangle(brush, rectangle.Left+radius, rectangle.Top, rectangle.Width-nDiameter, rectangle.Height);
			graphics.FillRectangle(brush, rectangle.Left, rectangle.Top+radius, rectangle.Width, rectangle.Height-nDiameter);

			// draw lines for 4 sides
			graphics.DrawLine(pen, rectangle.Left + radius, rectangle.Top, rectangle.Right - radius, rectangle.Top);
			graphics.DrawLine(pen, rectangle.Left + radius, rectangle.Bottom, rectangle.Right - radius, rectangle.Bottom);
			graphics.DrawLine(pen, rectangle.Left, rectangle.Top + radius, rectangle.Left, rectangle.Bottom - radius);
			graphics.DrawLine(pen, rectangle.Right, rectangle.Top + radius, rectangle.Right, rectangle.Bottom - radius);
		}
		#endregion

		#region GetTpuKeyPressed
		/// <summary>
		/// False when there is no TpuWindowBase parent; otherwise it returns the parent's
		/// TpuKeyPressed result.
		/// </summary>
		protected bool TpuKeyPressed(enumKeys tpuKey)
		{
			return this.Parent != null &&
				this.Parent is TpuWindowBase &&
				((TpuWindowBase)this.Parent).TpuKeyPressed(tpuKey);
		}
		#endregion

		/// <summary>
		/// Delegate types that let the TpuInvalidate overloads pass themselves to BeginInvoke.
		/// </summary>
		private delegate void TpuInvalidateEventHandler(Rectangle rc);
		private delegate void TpuInvalidateShortEventHandler();

		/// <summary>
		/// Maps the arrow keys and Enter to OnTpuKeyDown and ignores its handled result; the base
		/// handler is always called afterwards. Back and all other keys reach only the base
		/// handler.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case System.Windows.Forms.Keys.Up:
					this.OnTpuKeyDown(new TpuKeyEventArgs(enumKeys.Up));
					break;
				case System.Windows.Forms.Keys.Down:
					this.OnTpuKeyDown(new TpuKeyEventArgs(enumKeys.Down));
					break;
				case System.Windows.Forms.Keys.Left:
					this.OnTpuKeyDown(new TpuKeyEventArgs(enumKeys.Left));
					break;
				case System.Windows.Forms.Keys.Right:
					this.OnTpuKeyDown(new TpuKeyEventArgs(enumKeys.Right));
					break;
				case System.Windows.Forms.Keys.Enter:
					this.OnTpuKeyDown(new TpuKeyEventArgs(enumKeys.Enter));
					break;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Adds nothing to the base handler; no TPU char event is raised from here.
		/// </summary>
		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
		}
	}

}
