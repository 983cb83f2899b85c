/*
 * Shows read-only text with a vertical scroll bar that appears when the text is taller than the
 * control. Each paint measures the text; on Windows CE it first wraps the text by hand into
 * fixed-width chunks. When the text overflows, the paint sets the scroll range and shifts the
 * drawing up by the scroll bar Position. Key presses move that Position by one line or one page
 * and clamp it to the range set by the last paint.
 */
#region Using directives

using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.Paint.Drawing;

#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	//	The class represent Tpu TextBox (read only) control used to display multi-line text.
	//
	public class TpuTextBox : TpuScrollableControlBase
	{
		//
		//	Data members:
		//
		protected string m_strText = "";
		private StringFormat m_StringFormat;
		private int m_TextHeight;
		private Brush m_BackgroundBrush;
		//
		//	Public properties:
		//
		public StringAlignment Alignment
		{
			get { return m_StringFormat.Alignment;}
			set
			{
				m_StringFormat.Alignment = value;
				Invalidate();
			}
		}

		public StringAlignment LineAlignment
		{
			get { return m_StringFormat.LineAlignment; }
			set
			{
				m_StringFormat.LineAlignment = value;
				Invalidate();
			}
		}

		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;
				if (m_BackgroundBrush != null) m_BackgroundBrush.Dispose();
				m_BackgroundBrush = new SolidBrush(value);
			}
		}

		public override string Text
		{
			get{ return m_strText; }
			set
			{
				m_strText = value;
				Invalidate();
				// New text starts scrolled to the top.
				if (ScrollBarV != null)
					ScrollBarV.Position = 0;
			}
		}
		//
		//	Constructor:
		//
		public TpuTextBox()
		{
			m_BackgroundBrush = new SolidBrush(this.BackColor);
			m_bTpuCanFocus = false;
			Size = new System.Drawing.Size(150, 24);
			Transparent = true;
			m_StringFormat = new StringFormat();
			m_StringFormat.Alignment = StringAlignment.Near;
			m_StringFormat.LineAlignment = StringAlignment.Near;
			// One line's height is measured once here from "|" and later used as the scroll step.
			Graphics g = CreateGraphics();
			m_TextHeight = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(g, "|", this.Font, this.ClientRectangle).Height;
			g.Dispose();
		}
		//
		//	Drawings:
		//
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics (e, rcClient);
			Graphics g = e.Graphics;
			Rectangle Rect = rcClient;
            // The constructor sets Transparent to true, so this fill happens only after a caller
            // clears it.
            if (!Transparent)
			    g.FillRectangle(m_BackgroundBrush, Rect);
			Rect.Inflate(-1, -1);
			string str = this.Text;
			if (Environment.OSVersion.Platform == PlatformID.WinCE)	// The case only for Win CE
			{
				// Manual wrapping is skipped for Tahoma and for text made only of newlines.
				if(str.Trim('\n').Length > 0 && Font.Name != "Tahoma")
				{
					string[] strItems = str.Split('\n');
					string sString = strItems.OrderByDescending(x => x.Length).FirstOrDefault();
       	   			Size size = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(g, sString, this.Font);
       	   			// The average character width comes from the longest line. A line of 20
       	   			// characters measuring 120 pixels gives 6, and a 150-pixel area then allows
       	   			// (150-15)/6 = 22 characters per line.
       	   			int len = size.Width / sString.Length;
					// In case of Win CE we should add at least 10 points of "good will" to make 
					// text fit into control surface.
       	   			int maxLen = Math.Max(1, (Rect.Width - 15)/len);
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					foreach (string sItem in strItems)
		   			{
	                      	// Lines are trimmed. Short empty lines are dropped, and longer lines
	                      	// are cut into maxLen chunks, the last of which may be shorter.
	                      	string str2 = sItem.Trim();
	                      	if (str2.Length <= maxLen)
	                      	{
	                      		if (!string.IsNullOrEmpty(str2))
	                      			sb.AppendLine(str2);
	                            continue;
	                            }
	                        int maxLen2 = maxLen;
							int startIndex = 0;
							while (startIndex < str2.Length)
							{
								if (startIndex + maxLen2 > str2.Length)
							  			maxLen2 = str2.Length - startIndex;
							  		sb.AppendLine(str2.Substring(startIndex, maxLen2));
							  		startIndex += maxLen2;
							}
				   }			
				   str = sb.ToString();
				}
			}
			
       	   Size textSize = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(g, str, this.Font, Rect);
       	   // Overflow switches on the vertical bar and narrows the text by the bar's width. The
       	   // text is then measured again, because a narrower area can wrap into more lines.
       	   if (textSize.Height > Rect.Height)
       	   {
		  		ScrollBars = enumScrollBars.Vertical;
				if (ScrollBarV != null)
				{
					Rect.Width = rcClient.Width - ScrollBarV.ClientRectangle.Width;
					Rect.Height = textSize.Height;
					ScrollBarV.VisiblePartSize = rcClient.Height;
				} 
				else
					ScrollBars = enumScrollBars.None;
                textSize = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx(g, str, this.Font, Rect);
              	if (ScrollBarV != null)
		   	   {
		  	   	   	Rect.Height = textSize.Height;
		  	   	   	Rect.Width = textSize.Width;
		  	   	   	// Moving the origin up by Position scrolls the text. Max becomes the full text
		  	   	   	// height, so Position and the text share pixel units.
		  	   	   	rcClient.Y -= ScrollBarV.Position;
		  	   	   	Rect.Y = rcClient.Y;
		  	   	   	rcClient.Height = Rect.Height;
		  	   	   	ScrollBarV.Max = Rect.Height;
       	   	   }
       	   }
       	   else
	  	   		ScrollBars = enumScrollBars.None;
			g.DrawString(str, Font, GdiProxy.BlackBrush, Rect, m_StringFormat);
		}
		//
		//	Scroll/apply changes
		//
		public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			if (base.OnTpuKeyChar(tpuKey))
				return true;
			int nInc = m_TextHeight;
			int nPageDown = ((base.ClientRectangle.Height-1) / m_TextHeight) * m_TextHeight;
			switch (tpuKey.KeyData)
			{
				case enumKeys.Up:
					if (ScrollBarV != null)
					{
						ScrollBarV.Position -= nInc;
						if (ScrollBarV.Position < 0)
							ScrollBarV.Position = 0;
					}
					break;
				case enumKeys.Down:
					if (ScrollBarV != null)
						ScrollBarV.Position += nInc;
					break;
				case enumKeys.Left:
					if (ScrollBarV != null)
						ScrollBarV.Position -= nPageDown;
					break;
				case enumKeys.Right:
					if (ScrollBarV != null)
						ScrollBarV.Position += nPageDown;
					break;
			}
			if (ScrollBarV != null)
			{
				if (ScrollBarV.Position < 0)
					ScrollBarV.Position = 0;
				// Position is kept within 0..Max-(VisiblePartSize-1); Max 300 with a visible size
				// of 100 allows at most 201.
				if (ScrollBarV.Position > ScrollBarV.Max - (ScrollBarV.VisiblePartSize - 1))
					ScrollBarV.Position = (ScrollBarV.Max - (ScrollBarV.VisiblePartSize - 1));
			}
			Invalidate();
			// Every key char is reported handled and causes a repaint, including keys not listed
			// above.
			return true;
		}
	}
}
