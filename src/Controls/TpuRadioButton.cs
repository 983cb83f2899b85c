/*
 * Draws a radio button as a ring with a dot and a label, and keeps only one button checked among
 * the controls that share its parent. A click or Enter sets Checked to true. The Checked setter
 * then unchecks each sibling TpuRadioButton, raises CheckedChanged and repaints. Painting fills a
 * focus background from the skin, or a blue highlight when there is no skin, before it draws the
 * ring and the text.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;

#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	//	The class represent Tpu RadioButton control with click simulation support.
	//
	public class TpuRadioButton : TpuControlBase
	{
		/// <summary>
		/// Ring diameter in pixels; the label starts 16 pixels in, which leaves a 5-pixel gap after
		/// the ring.
		/// </summary>
		private const int nRingSize = 11;
		//
		//	Data members
		//
		private StringFormat m_StringFormat;
		protected string m_strText;
		private bool bChecked;
		//
		//	Delegates & events
		//
		public event EventHandler CheckedChanged;
		//
		//	Public properties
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

		public override string Text
		{
			get{ return m_strText; }
			set
			{
				m_strText = value;
				Invalidate();
			}
		}
		//
		//	Constructor
		//
		public TpuRadioButton()
		{
			m_bTpuCanFocus = true;
			m_strText = "";
			this.BorderFrame = BorderFrame.None;
			Name = "TpuRadioButton";
			this.Size = new System.Drawing.Size(150, 20);
			this.Transparent = false;
			m_StringFormat = new StringFormat();
			m_StringFormat.Alignment = StringAlignment.Near;
			m_StringFormat.LineAlignment = StringAlignment.Near;
		}
		//
		//	Toggle on/off
		//
		public bool Checked
		{
			get { return bChecked; }
			set
			{
				bChecked = value;
				// Only a true value clears the siblings, and their setters receive false, so the
				// clearing does not cascade further. CheckedChanged fires on every assignment,
				// including a repeat of the same value.
				if (value == true)
					DeselectAllOtherRadioButtons();
				if (CheckedChanged != null)
					CheckedChanged(this, new System.EventArgs());
				Invalidate();
			}
		}
		//
		//	Deselect all other RadioButtons, except this one
		//
		private void DeselectAllOtherRadioButtons()
		{
			if (Parent == null)
				return;

			foreach (Control control in Parent.Controls)
			{
				TpuRadioButton radioButton = control as TpuRadioButton;
				if (radioButton != null)
				{
					// Skips itself so the button just checked stays checked.
					if (!radioButton.Equals(this))
						radioButton.Checked = false;
				}
			}
		}
		//
		//	Mouse click handling (set checked state)
		//
		protected override void OnClick(System.EventArgs e)
		{
			base.OnClick(e);
			Checked = true;
		}

		public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			if (tpuKey.KeyData == enumKeys.Enter)
				Checked = true;
			// The base handler still runs after Enter, and its result is what gets returned.
			return base.OnTpuKeyDown(tpuKey);
		}
		//
		//	Drawing:
		//
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics(e, rcClient);
			Graphics g = e.Graphics;
			Rectangle Rect = rcClient;
			if (m_Skin != null)
			{
				if (Visible && Enabled)
				{
					g.FillRectangle(m_Skin.GetBackground(false, TpuFocused), Rect);
					if (TpuFocused)
					{
						// Shrinking by one keeps the outline's right and bottom edges inside the
						// client area, since DrawRectangle covers Width+1 by Height+1 pixels.
						Rect.Width -= 1;
						Rect.Height -= 1;
						g.DrawRectangle(m_Skin.GetRounding(false, TpuFocused), Rect);
					}
				}
			}
			else
			{
				if (Visible && Enabled && TpuFocused)
				{
					g.FillRectangle(GdiProxy.LightSteelBlueBrush, Rect);
					Rect.Width -= 1;
					Rect.Height -= 1;
					g.DrawRectangle(GdiProxy.BluePen, Rect);
				}
			}

			// Centred vertically: for a client height of 20 the ring spans y 5 to 16.
			Rectangle rcRing = new Rectangle(0, (rcClient.Height/2)-5, nRingSize, nRingSize);
			g.FillEllipse(GdiProxy.WhiteBrush, rcRing);
			g.DrawEllipse(GdiProxy.BlackPen, rcRing);
			if (Checked == true)
			{
				// Shrinking by 2 pixels on each side leaves a 7-pixel dot inside the 11-pixel
				// ring.
				rcRing.Inflate(-2, -2);
				if (Enabled == true)
				{
					g.FillEllipse(GdiProxy.BlackBrush, rcRing);
				}
				else
				{
					g.FillEllipse(GdiProxy.GrayBrush, rcRing);
				}
				
			}

			Rectangle drawRect = rcClient;
			drawRect.Inflate(-1, -1);
			drawRect.Width -= 16;
			drawRect.X += 16;
			if (Enabled == true)
			{
				g.DrawString(Text, Font, GdiProxy.BlackBrush, drawRect, m_StringFormat);
			}
			else
			{
				g.DrawString(Text, Font, GdiProxy.GrayBrush, drawRect, m_StringFormat);
			}
		}
	}
}
