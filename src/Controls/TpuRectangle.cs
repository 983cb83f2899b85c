/*
 * Draws a frame in one of three styles: a plain rectangle, a rounded one with an optional title
 * box cut into its top edge, or nothing at all for Negative. It is a transparent decoration that
 * cannot take focus, and its pen is rebuilt whenever Color changes.
 */
#region Using directives

using System.Drawing;
using DRAVEVIO.Robotics.Paint.Drawing;

#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	//	The class represent Tpu Rectangle control (normal or rounded)
	//
	public class TpuRectangle : TpuControlBase
	{
		//
		//	Data members
		//
		static private StringFormat m_StringFormat;	
		RectangleStyle m_Style;		//	normal or rounded	
		Pen m_Pen;		
		Color m_Color;
		//
		//	Public members
		//
		public RectangleStyle Style
		{
			get { return m_Style; }
			set
			{
				m_Style = value;
				Invalidate();
			}
		}
		//
		//	Constructor
		//
		public TpuRectangle()
		{
			m_bTpuCanFocus = false;
			DoubleBuffered = false;
			Transparent = true;
			// Assigning through the property creates m_Pen, which drawing needs.
			Color = Color.Black; 
			Text = "";
			// The format is static, so the first instance creates it and later instances reuse it.
			if (m_StringFormat == null)	//	All Rectangles share the same m_StringFormat 
			{
				m_StringFormat = new StringFormat();
				m_StringFormat.Alignment = StringAlignment.Center;
				m_StringFormat.LineAlignment = StringAlignment.Center;
				m_StringFormat.FormatFlags = StringFormatFlags.LineLimit;
			}		
		}

		public Color Color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
				// A new Pen is made on each assignment; the old one is disposed.
				if (m_Pen != null) m_Pen.Dispose();
				m_Pen = new Pen(m_Color);
				Invalidate();
			}
		}
		//
		//	Drawing:
		//
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics (e, rcClient);
			Graphics g = e.Graphics;
			// Trimmed by one so outlines stay inside the client area.
			rcClient.Width  -= 1;
			rcClient.Height -= 1;
			switch (m_Style)
			{
				case RectangleStyle.Normal:
					g.DrawRectangle(m_Pen, rcClient);
					break;
				case RectangleStyle.Rounded:
					if (this.Text.Length > 0)
					{
						Rectangle rect = rcClient;
						Rectangle titleRect = rcClient;
						titleRect.X += 12;
						Size size = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(g, this.Text, this.Font);
						titleRect.Height = size.Height + 4;
						titleRect.Width = size.Width + 8;
                        // The frame starts half the title's height lower, so the title box
                        // straddles its top edge. Text 14 pixels high gives a title 18 pixels high
                        // and moves the frame down 9.
                        rect.Y += titleRect.Height >> 1;
						rect.Height -= (titleRect.Height >> 1);
						PaintRoundedRectangle(g, rect, 8);
						g.FillRectangle(GdiProxy.WhiteBrush, titleRect);
						g.DrawRectangle(GdiProxy.BlackPen, titleRect);
						g.DrawString(Text, Font, GdiProxy.BlackBrush, titleRect, m_StringFormat);
					}
					else
					{
						PaintRoundedRectangle(g, rcClient, 8);
					}
					break;
				// Negative draws nothing beyond what the base draws.
				case RectangleStyle.Negative:
					break;
			}
		}
	}
}
