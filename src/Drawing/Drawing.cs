using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DRAVEVIO.Robotics.Paint.Drawing
{
	/// <summary>
	/// Direction of a gradient fill.
	/// </summary>
	public enum FillDirection
	{
		TopToBottom, Vertical = TopToBottom
	}

	/// <summary>
	/// Text measuring and drawing helpers for the TPU controls.
	/// </summary>
	public static class Drawing
	{
		/// <summary>
		/// Pixel size of the text on one line; a null text measures as empty.
		/// </summary>
		public static Size MeasureStringEx(Graphics graphics, string text, Font font)
		{
			SizeF size = graphics.MeasureString(text ?? string.Empty, font);
			return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
		}

		/// <summary>
		/// Pixel size of the text wrapped to the rectangle's width.
		/// </summary>
		public static Size MeasureStringEx(Graphics graphics, string text, Font font, Rectangle rectangle)
		{
			SizeF size = graphics.MeasureString(text ?? string.Empty, font, rectangle.Width);
			return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
		}

		public static void DrawText(Graphics graphics, string text, Font font, Brush brush, Rectangle rectangle, StringFormat stringFormat)
		{
			graphics.DrawString(text, font, brush, rectangle, stringFormat);
		}

		/// <summary>
		/// Fills the rectangle with a gradient from the first colour to the second; an empty
		/// rectangle draws nothing.
		/// </summary>
		public static void GradientFill(Graphics graphics, Rectangle rectangle, Color from, Color to, FillDirection direction)
		{
			if (rectangle.Width <= 0 || rectangle.Height <= 0)
			{
				return;
			}
			using (LinearGradientBrush brush = new LinearGradientBrush(rectangle, from, to, LinearGradientMode.Vertical))
			{
				graphics.FillRectangle(brush, rectangle);
			}
		}
	}
}
