/*
 * Edits a fixed-length string one cell at a time, like a counter whose digits can be rolled. Left
 * and Right move the active cell with wrap-around, and Up and Down step its character forwards or
 * backwards through Characters. When focus locking is enabled, keys are ignored until the control
 * is locked, and Enter releases the lock. Each step goes through RequestChange before it is
 * stored, then raises ValueChanged. With a skin, the active cell is highlighted and arrow boxes
 * are drawn above and below it.
 */
#region Using directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Logging;

#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	//	The class represent Tpu Selector control - multi-char counter with editable chars.
	//
	public class TpuSelector : TpuControlBaseValidation
	{		
		//
		//	Data members:
		//
		private char[] m_Characters;	// set of characters, available for edition

		private string m_strValue;	// current value
		private int m_nPosition;	// active character position
		private StringFormat m_StringFormat;
		//
		//	Public properties:
		//
		public char[] Characters
		{
			get { return m_Characters; }
			set
			{
				// Null or empty sets are ignored, so Up and Down always have a character to step
				// to.
				if (value == null) 
					return;
				// there must be at least one available character
				if (value.Length < 1)
					return;
				m_Characters = value;
			}
		}

		public int Length
		{
			get { return m_strValue.Length; }
		}
		//
		//	Delegates & events
		//
		public event EventHandler<TpuSelector, string> ValueChanged;

		public string Value
		{
			get { return m_strValue; }
			set
			{
				// Null or empty values are ignored, so Length stays at least 1. A shorter value moves
				// m_nPosition to its last cell.
				if (value == null || value.Length < 1)
					return;
				m_strValue = value;
				if (m_nPosition >= Length)
					m_nPosition = Length - 1;
				Invalidate();
				FireValueChanged();
			}
		}
		//
		//	Constructor
		//
		public TpuSelector()
		{
			m_bTpuCanFocus = true;
			m_bTpuFocusLockable = true;
			Transparent = true;
			// Defaults to four digit cells, each rolling through 0 to 9.
			m_Characters = new char[10] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
			m_strValue = "0000";
			m_nPosition = 0;
			m_StringFormat = new StringFormat();
			m_StringFormat.Alignment = StringAlignment.Center;
			m_StringFormat.LineAlignment = StringAlignment.Center;
		}
		//
		//	Drawing
		//
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics(e, rcClient);
			Graphics g = e.Graphics;
			if (Length == 0) 
				return;
			rcClient.Height -= 1;	rcClient.Width -= 1;
			int nWidth;
			int nHeight;
			Rectangle Rect = rcClient;
			// With locking and a skin, the width is cut to a whole number of cells plus the lock
			// border. A client 99 wide with border 2 and 4 cells gives 95/4 = 23 per cell and a
			// width of 96.
			if (m_bTpuFocusLockEnabled && m_Skin != null)
			{
				Rect.Width  -= 2*m_Skin.LockBorderWidth;
				Rect.Height -= 2*m_Skin.LockBorderWidth;
				nWidth = Rect.Width / Length;
				nHeight = Rect.Height / 2;
				rcClient.Width  = 2*m_Skin.LockBorderWidth + Length*nWidth;
				rcClient.Height = 2*m_Skin.LockBorderWidth + nHeight*2;
			}
            // DrawFocusBorder gets rcClient by ref in every branch, so the cells below use the
            // rectangle as that call leaves it; the Graphics is passed only when the control is
            // enabled and focused.
            if (Enabled)
            {
                if (m_bTpuFocused)
                    DrawFocusBorder(g, ref rcClient);
                else
                    DrawFocusBorder(null, ref rcClient);
            }
            else
            {
                DrawFocusBorder(null, ref rcClient);
            }

			// The height is split in halves. Without a skin the cells fill the lower half. With a
			// skin they sit in the middle band: height 40 gives cells from y 10 to 30 and leaves
			// 10-pixel strips above and below for the arrows.
			nWidth  = rcClient.Width / Length;
			nHeight = rcClient.Height / 2;
			if (m_Skin == null)
			{
				g.Clear(Color.White);
				g.DrawRectangle(GdiProxy.LightGrayPen, rcClient);
				for (int i=0; i < Length; i++)
				{

					Rect.X = rcClient.Left + i*nWidth;
					Rect.Y = rcClient.Top + nHeight;
					Rect.Width = nWidth;
					Rect.Height = nHeight;
					g.FillRectangle(GdiProxy.WhiteBrush, Rect);
					g.DrawRectangle(GdiProxy.BlackPen, Rect);
				}
			}
			else
			{
				for (int i=0; i < Length; i++)
				{
					Rect.X = rcClient.Left + i*nWidth;
					Rect.Y = rcClient.Top + (nHeight>>1);
					Rect.Width = nWidth;
					Rect.Height = nHeight;
                    // The active cell is highlighted only while focused and either locked or with
                    // locking off, which matches when keys are accepted.
                    if (Enabled)
                        g.FillRectangle(m_Skin.GetBackground(false, (i == m_nPosition) && m_bTpuFocused && (m_bTpuFocusLocked || !m_bTpuFocusLockEnabled)), Rect);
                    else
                        g.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, Rect); 

                    g.DrawRectangle(m_Skin.RoundingPen, Rect);
					if (m_strValue.Length > i)
						g.DrawString(m_strValue.Substring(i, 1), Font, GdiProxy.BlackBrush, Rect, m_StringFormat);
				}
				if (TpuFocused == true)
				{
					// Arrow boxes mark the active column in the top and bottom strips.
					if (!m_bTpuFocusLockEnabled || m_bTpuFocusLocked)
					{
						Rect.X = rcClient.Left + m_nPosition*nWidth;
						Rect.Height = nHeight>>1;
						Rect.Y = rcClient.Top;
						g.FillRectangle(m_Skin.GetBackground(false, true), Rect);
						g.DrawRectangle(m_Skin.RoundingPen, Rect);
						Rect.Y  = rcClient.Top + nHeight + (nHeight >> 1);
						g.FillRectangle(m_Skin.GetBackground(false, true), Rect);
						g.DrawRectangle(m_Skin.RoundingPen, Rect);
						Rect.X = rcClient.Left + m_nPosition*nWidth;
						Rect.Width = nWidth;
						Rect.Y = rcClient.Top;
						DrawArrow(g, Rect, enumArrow.Up, 2, GdiProxy.BlackBrush);
						Rect.Y  = rcClient.Top + nHeight + (nHeight >> 1);
						DrawArrow(g, Rect, enumArrow.Down, 2, GdiProxy.BlackBrush);
					}
				}
			}
		}
		//
		//	Change symbols
		//
		public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			if (base.OnTpuKeyChar(tpuKey))
				return true;
			if (!Enabled) 
				return false;
			// While locking is enabled but not held, edits are refused and the key is reported
			// unhandled.
			if (!m_bTpuFocusLocked && m_bTpuFocusLockEnabled)
				return false;
			switch (tpuKey.KeyData)
			{
				case enumKeys.Left:
					// Left and Right wrap: Left at cell 0 jumps to the last cell, and Right at the
					// last cell jumps to cell 0.
					if (m_nPosition > 0)
						m_nPosition--;
					else
						m_nPosition = Length - 1;
					Invalidate();
					return true;
				case enumKeys.Right:
					if (m_nPosition < (Length - 1))
						m_nPosition++;
					else
						m_nPosition = 0;
					Invalidate();
					return true;
				case enumKeys.Up:
					if (Enabled)
					{
						// If the current character is not in Characters, the loop ends at
						// Characters.Length, the increment passes the end and the cell restarts at
						// the first character. With digits, '9' steps to '0'.
						int nIndex = 0;
						for (; nIndex < m_Characters.Length; nIndex++)
						{
							if (m_strValue[m_nPosition] == m_Characters[nIndex])
								break;
						}
						nIndex++;
						if (nIndex >= m_Characters.Length)
							nIndex = 0;
						string strNewValue = m_strValue.Remove(m_nPosition, 1).Insert(m_nPosition, m_Characters[nIndex].ToString());
						// RequestChange may rewrite the new string and the position by ref, and
						// the string is committed only on true; the repaint and ValueChanged
						// follow either way.
						if (RequestChange(ref strNewValue, ref m_nPosition) == true)
							m_strValue = strNewValue;
						Invalidate();
						FireValueChanged();
					}
					return true;
				case enumKeys.Down:
					if (Enabled)
					{
						// Same search, stepping backwards: '0' steps to '9', and a character not
						// in the set becomes the last one.
						int nIndex = 0;
						for (; nIndex < m_Characters.Length; nIndex++)
						{
							if (m_strValue[m_nPosition] == m_Characters[nIndex])
								break;
						}
						nIndex--;
						if (nIndex < 0)
							nIndex = m_Characters.Length - 1;
						string strNewValue = m_strValue.Remove(m_nPosition, 1).Insert(m_nPosition, m_Characters[nIndex].ToString());
						if (RequestChange(ref strNewValue, ref m_nPosition) == true)
							m_strValue = strNewValue;
						Invalidate();
						FireValueChanged();
					}
					return true;
			}
			return false;
		}
		//
		//	Lock / unlock states of the control
		//
		public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			if (base.OnTpuKeyDown(tpuKey))
				return true;
			if (!Enabled) 
				return false;
			if (tpuKey.KeyData == enumKeys.Enter)
			{
				// Enter only releases a held lock here; in any other state the key falls through
				// and is reported unhandled.
				if (m_bTpuFocusLockable && m_bTpuFocusLockEnabled)
					if (m_bTpuFocusLocked == true)
					{
						SetTpuFocusLocked(false);
  						return true;
					}
			}
			return false;
		}
		//
		//	Fire ValueChanged when <value> is changded somehow
		//
		private void FireValueChanged()
		{
			try 
			{
				// Handler exceptions are logged and not rethrown, so a failing subscriber does not
				// break key handling or Value assignment.
				if (ValueChanged != null)
					ValueChanged(this, m_strValue);
			}
			catch(Exception x)
			{
				Log.Exception(x);
			}
		}
	}
}
