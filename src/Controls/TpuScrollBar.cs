/*
 * Draws a scroll bar track with a thumb whose size and place come from Min, Max, Position and
 * VisiblePartSize. When the thumb is long enough it also gets three grip lines. The values are
 * plain fields that other controls set; drawing reads them, and changing them does not repaint.
 * The track brush comes from the skin once SetSkin is called, from fixed grey brushes before that,
 * or from BackColor.
 */
#region Using directives
using System;
using System.Drawing;
#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	//	The class is used as Tpu Scrollable Control support to make a scrolling possible
	//
	public class TpuScrollBar : TpuControlBase
	{
		//
		//	Data members:
		//
		private bool m_bHorizontal;		// horizontal or vertical;
		private int m_nMin;					// min value
		private int m_nMax;					// max value
		private int m_nPosition;			// position
		private int m_nVisiblePartSize;	// visible part size

		private const int _GripperSpacingBorder = 2;	// Spacing from scroll bar rectangle border to gripper start
		private const int _GripperSpacingLines = 2;		// Spacing between gripping lines

		private Brush m_BackgroundBrush; 
		private Brush m_DesktopBrush;
		private Pen m_BorderPen;
		//
		//	Constructor:
		//
		public TpuScrollBar() : this(true) { }

		public TpuScrollBar(bool horizontal)
		{
			// No skin is set yet; SetSkin replaces these brushes with the skin's.
			if (m_Skin != null)
				m_BackgroundBrush = m_Skin.Controls.ScrollBarBrush;
			else
				m_BackgroundBrush = GdiProxy.DarkGrayBrush;
			if (m_Skin != null)
				m_DesktopBrush = m_Skin.Controls.DesktopBrush;
			else
				m_DesktopBrush = GdiProxy.LightGrayBrush;
			m_BorderPen = GdiProxy.BlackPen;
			m_bHorizontal = horizontal;
			m_nMin = 0;
			m_nMax = 100;
			m_nVisiblePartSize = 25;
			m_nPosition = 0;
		}
		//
		//	Public properties:
		public bool Horizontal
		{
			get { return m_bHorizontal; }
			set { m_bHorizontal = value; }
		}
		/// <summary>
		/// These setters only store the value; a caller must Invalidate to see the change drawn.
		/// </summary>
		public int Min
		{
			get { return m_nMin; }
			set { m_nMin = value; }
		}
		public int Max
		{
			get { return m_nMax; }
			set { m_nMax = value; }
		}
		public int Position
		{
			get { return m_nPosition; }
			set { m_nPosition = value; }
		}
		public int VisiblePartSize
		{
			get { return m_nVisiblePartSize; }
			set
			{
				// Zero and negative sizes throw, so the thumb length stays positive.
				if (value > 0)
					m_nVisiblePartSize = value;
				else
					throw new ArgumentException("Value must be bigger than zero.");
			}
		}

		public override void SetSkin(DRAVEVIO.Robotics.Paint.TPU.Skin.Skin skin)
		{
			base.SetSkin(skin);
			if (m_Skin != null)
			{
				m_BackgroundBrush = m_Skin.Controls.ScrollBarBrush;
				m_DesktopBrush = m_Skin.Controls.DesktopBrush;
			}
		}

		// BackColor - just redeclare the Backcolor to make persistent changes. 
        public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;
				// A later SetSkin with a skin replaces this brush again.
				m_BackgroundBrush = new SolidBrush(value);
			}
		}
		//
		//	Drawing:
		//
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics(e, rcClient);
			Graphics g = e.Graphics;
			Rectangle Rect = rcClient;
			Rect.Width -= 1; Rect.Height -= 1;

			g.FillRectangle(m_BackgroundBrush, Rect);
			g.DrawRectangle(m_BorderPen, Rect);

			int nSize = Max - Min;
			// An empty range would divide by zero below, so only the track and its frame are
			// drawn.
			if (nSize == 0) 
				return;

			Rectangle RectB = rcClient;
			RectB.Width -= 1; RectB.Height -= 1;
			
			if (m_bHorizontal)
			{
				// The product is divided as integers before Ceiling, so the size is truncated.
				// VisiblePartSize 25, width 200 and a range of 100 give a 50-pixel thumb.
				RectB.Width = (int)Math.Ceiling((double)((VisiblePartSize * rcClient.Width) / nSize));
			}
			else
			{
				RectB.Height = (int)Math.Ceiling((double)((VisiblePartSize * rcClient.Height) / nSize));
			}
			// The horizontal offset is proportional to the full range: Position 50 in 0..100 on a
			// 200-pixel track puts the thumb at x 100 plus Left.
			if (m_bHorizontal)
				RectB.X = (int)Math.Ceiling((double)(((Position - Min) * rcClient.Width) / nSize + rcClient.Left));
			else
				// Position runs up to Max less the visible part, where the thumb ends the track.
				RectB.Y = Math.Min((Position - Min) * (Rect.Height - RectB.Height) / Math.Max(1, nSize - VisiblePartSize), Rect.Height - RectB.Height) + rcClient.Top;
			g.FillRectangle(m_DesktopBrush, RectB);
			g.DrawRectangle(m_BorderPen, RectB);
			// Grip lines:
			if ((m_bHorizontal ? RectB.Width : RectB.Height) > (2 * _GripperSpacingLines + 2 * _GripperSpacingBorder + 1))
			{
				// Lines are drawn only on a thumb longer than 9 pixels (2*2 + 2*2 + 1), so that
				// they fit inside it.
				if (m_bHorizontal)
				{
					int nRectBMiddle = (RectB.Width / 2) - _GripperSpacingLines + RectB.X;
					int nRectBTop = _GripperSpacingBorder + RectB.Y;
					int nRectBBottom = RectB.Height - _GripperSpacingBorder + RectB.Y;
					g.DrawLine(m_BorderPen, nRectBMiddle, nRectBTop, nRectBMiddle, nRectBBottom);
					nRectBMiddle += _GripperSpacingLines;
					g.DrawLine(m_BorderPen, nRectBMiddle, nRectBTop, nRectBMiddle, nRectBBottom);
					nRectBMiddle += _GripperSpacingLines;
					g.DrawLine(m_BorderPen, nRectBMiddle, nRectBTop, nRectBMiddle, nRectBBottom);
				}
				else
				{
					int nRectBMiddle = (RectB.Height / 2) - _GripperSpacingLines + RectB.Y;
					int nRectBLeft = _GripperSpacingBorder + RectB.X;
					int nRectBRight = RectB.Width - _GripperSpacingBorder + RectB.X;
					g.DrawLine(m_BorderPen, nRectBLeft, nRectBMiddle, nRectBRight, nRectBMiddle);
					nRectBMiddle += _GripperSpacingLines;
					g.DrawLine(m_BorderPen, nRectBLeft, nRectBMiddle, nRectBRight, nRectBMiddle);
					nRectBMiddle += _GripperSpacingLines;
					g.DrawLine(m_BorderPen, nRectBLeft, nRectBMiddle, nRectBRight, nRectBMiddle);
				}
			}
		}
	}
}
