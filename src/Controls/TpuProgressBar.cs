/*
 * Draws a progress bar by hand: a gray border, a two-tone gray gradient track, a green gradient
 * fill scaled by Value over Max, and an optional centered percentage. Value is clamped into range
 * on each set. Min has no setter, so it stays 0.
 */
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls;

public class TpuProgressBar : TpuControlBase
{
	private bool bShowValue;

	private StringFormat m_StringFormat;

	private int m_Value;

	private int m_Min;

	private int m_Max = 100;

	/// <summary>
	/// The setter ignores its argument, so double buffering stays on once the constructor enables
	/// it.
	/// </summary>
	public override bool DoubleBuffered
	{
		get
		{
			return base.DoubleBuffered;
		}
		set
		{
		}
	}

	public bool ShowValue
	{
		get
		{
			return bShowValue;
		}
		set
		{
			bShowValue = value;
			Invalidate();
		}
	}

	public int Value
	{
		get
		{
			return m_Value;
		}
		set
		{
			if (value < m_Min)
			{
				m_Value = m_Min;
			}
			else if (value > m_Max)
			{
				m_Value = m_Max;
			}
			else
			{
				m_Value = value;
			}
			if (base.Visible)
			{
				base.Invalidate();
			}
		}
	}

	public int Max
	{
		get
		{
			return m_Max;
		}
		set
		{
			m_Max = value;
			// The value stays within the new range.
			if (m_Value > m_Max)
			{
				m_Value = m_Max;
			}
			if (base.Visible)
			{
				base.Invalidate();
			}
		}
	}

	public int Min => m_Min;

	public TpuProgressBar()
	{
		m_StringFormat = new StringFormat();
		m_StringFormat.Alignment = StringAlignment.Center;
		m_StringFormat.LineAlignment = StringAlignment.Center;
		base.DoubleBuffered = true;
	}

	protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
	{
		base.DoDrawGraphics(e, rcClient);
		Graphics graphics = e.Graphics;
		Rectangle rectangle = rcClient;
		// Shrinks by one pixel because DrawRectangle covers Width+1 by Height+1 pixels, which
		// would push the right and bottom edges outside the client area.
		rectangle.Width--;
		rectangle.Height--;
		graphics.DrawRectangle(GdiProxy.DarkGrayPen, rectangle);
		// A zero Max leaves no range to scale the fill by, so only the border is drawn.
		if (m_Max == 0)
		{
			return;
		}
		rectangle = rcClient;
		rectangle.Inflate(-1, -1);
		rectangle.Height >>= 1;
		Drawing.Drawing.GradientFill(graphics, rectangle, Color.DarkGray, Color.LightGray, FillDirection.TopToBottom);
		rectangle.Y += rectangle.Height;
		// The lower half takes the remaining height, so a 21-pixel client (inner 19) splits 9
		// above and 10 below.
		rectangle.Height = rcClient.Height - 2 - rectangle.Height;
		Drawing.Drawing.GradientFill(graphics, rectangle, Color.LightGray, Color.DarkGray, FillDirection.TopToBottom);
		rectangle = rcClient;
		rectangle.Inflate(-1, -1);
		double pixelsPerUnit = (double)rectangle.Width / m_Max;
		// For example, an inner width of 198 with Max 100 and Value 50 gives 1.98 pixels per unit
		// and a 99-pixel fill.
		rectangle.Width = (int)(m_Value * pixelsPerUnit);
		rectangle.Height >>= 1;
		Drawing.Drawing.GradientFill(graphics, rectangle, Color.DarkGreen, Color.LightGreen, FillDirection.TopToBottom);
		rectangle.Y += rectangle.Height;
		rectangle.Height = rcClient.Height - 2 - rectangle.Height;
		Drawing.Drawing.GradientFill(graphics, rectangle, Color.LightGreen, Color.DarkGreen, FillDirection.TopToBottom);
		rectangle.Y = rcClient.Top + 1;
		rectangle.Height = rcClient.Height - 2;
		if (m_Value > m_Min && m_Value < m_Max)
		{
			graphics.DrawLine(GdiProxy.GrayPen, rectangle.Right, rectangle.Top, rectangle.Right, rectangle.Bottom - 1);
		}
		if (bShowValue)
		{
			rectangle = rcClient;
			double percent = 0.0;
			if (m_Value > 0)
			{
				// Formatted with F0 below, so a Value of 2 with Max 3 gives 66.67 and shows as
				// 67%.
				percent = (double)m_Value / m_Max * 100.0;
			}
			graphics.DrawString(percent.ToString("F0") + "%", base.Font, GdiProxy.WhiteSmokeBrush, rectangle, m_StringFormat);
		}
	}
}
