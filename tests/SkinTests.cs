/*
 * Builds a Skin from an XML element and checks that it reads hex colours for the form, for the
 * controls and for one cursor state, and that a colour written in another form is refused.
 */
using System;
using System.Drawing;
using System.Xml;
using Xunit;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Tests
{
	public class SkinTests
	{
		private static XmlElement Element(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void SkinReadsColours()
		{
			Skin.Skin skin = new Skin.Skin(Element("<Skin><Colors><Form BackColor=\"#102030\"/><Controls BackColor=\"#ff8000\">" +
				"<Cursor Focused=\"false\" Selected=\"false\"/><Cursor Focused=\"false\" Selected=\"true\"/>" +
				"<Cursor Focused=\"true\" Selected=\"false\"/><Cursor Focused=\"true\" Selected=\"true\" BackColor=\"#00ff00\"/></Controls></Colors></Skin>"));
			// A colour in #rrggbb form gets full opacity: #102030 gives alpha 255 with 16, 32 and
			// 48.
			Assert.Equal(Color.FromArgb(255, 0x10, 0x20, 0x30), skin.Form.BackColor);
			Assert.Equal(Color.FromArgb(255, 255, 128, 0), skin.Controls.BackColor);
			Assert.Equal(Color.FromArgb(255, 0, 255, 0), skin.Controls.GetCursor(true, true).BackColor);
		}

		[Fact]
		public void BadColourThrows()
		{
			// A colour name such as red must throw FormatException instead of being looked up.
			Assert.Throws<FormatException>(() => new Skin.Skin(Element("<Skin><Colors><Form BackColor=\"red\"/></Colors></Skin>")));
		}
	}
}
