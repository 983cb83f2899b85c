using System;
using System.Drawing;
using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Convert
{
	/// <summary>
	/// Conversions of the texts found in skin and validation settings.
	/// </summary>
	public static class Convert
	{
		/// <summary>
		/// Parses "#rrggbb" into an opaque colour; any other text throws a FormatException.
		/// </summary>
		public static Color ToColor(string value)
		{
			if (value == null || value.Length != 7 || value[0] != '#')
			{
				throw new FormatException("Colour '" + value + "' is not of the form #rrggbb");
			}
			int rgb = int.Parse(value.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
			return Color.FromArgb(255, Color.FromArgb(rgb));
		}

		/// <summary>
		/// Parses a number written with a decimal point; bad input throws.
		/// </summary>
		public static double ToDouble(string value)
		{
			return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
