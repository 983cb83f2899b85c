using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.IO.FileServices;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	/// <summary>
	/// One laid-out piece: a text run, an image or a spacer bitmap. NewLine set with a null bitmap
	/// marks a forced line break.
	/// </summary>
	class RenderingBlock
	{
		internal Bitmap m_Bitmap;
		internal bool NewLine;
		internal int ShiftVertical;
		internal bool Floating = true;
		// Set on a table, row, cell, list or list item, which is no inline block.
		internal bool Box;
	}

	class Rendering
	{
		private List<RenderingBlock> m_RenderingBlocks;
		private Graphics m_Graphics;
		private System.Drawing.Rectangle m_rc;
		private int m_Width;
		private DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices m_Fileservices;
		private Color m_BackColor=Color.White;
		private Color m_TextColor=Color.Black;

		/// <summary>
		/// The fonts are static and shared by every Rendering, so SetFont on any instance changes
		/// the fonts of all of them.
		/// </summary>
		private static string m_FontName;
		private static System.Drawing.Font m_Size1Font;
		private static System.Drawing.Font m_Size2Font;
		private static System.Drawing.Font m_Size3Font;
		private static System.Drawing.Font m_Size4Font;
		private static System.Drawing.Font m_Size5Font;
		private static readonly StringFormat m_MeasureFormat = new StringFormat(StringFormat.GenericDefault) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces };

		public Rendering(System.Drawing.Graphics graphics, System.Drawing.Rectangle rc, DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices Fileservices)
		{
			m_Fileservices=Fileservices;
			m_Graphics=graphics;
			m_rc=rc;
			m_Width=rc.Width;
			m_RenderingBlocks = new List<RenderingBlock>();
			// Arial only until a font is set, so the nested renderings of tables and lists keep the
			// page's font.
			if (m_FontName==null) SetFont("Arial");
		}

		public void SetFont(string name)
		{
			// Only a change of font name rebuilds the five fonts; the sizes run 6 to 14 points in
			// steps of 2.
			if ((m_FontName!=null)&&(m_FontName.Equals(name)))
				return;
			m_Size1Font = new Font(name, 6, FontStyle.Regular);
			m_Size2Font = new Font(name, 8, FontStyle.Regular);
			m_Size3Font = new Font(name, 10, FontStyle.Regular);
			m_Size4Font = new Font(name, 12, FontStyle.Regular);
			m_Size5Font = new Font(name, 14, FontStyle.Regular);
			m_FontName=name;
		}
		public Rendering(Rendering block):this(block.m_Graphics, block.m_rc, block.m_Fileservices)
		{
			// A copy starts with the source's current, possibly narrowed, width as its own
			// unrestricted width.
			m_Width=m_rc.Width=block.m_rc.Width;
		}

		public int RenderingWidth
		{
			set
			{
				m_rc.Width=value;
			}
			get
			{
				return m_rc.Width;
			}
		}

		public int NonRestrictedWidth
		{
			get
			{
				return m_Width;
			}
		}

		public void ResetRenderingWidth()
		{
			m_rc.Width=m_Width;
		}

		public int Count
		{
			get
			{
				return m_RenderingBlocks.Count;
			}
		}

		public RenderingBlock this [int index]
		{
			get
			{
				// A negative index still throws; only an index past the end returns null.
				if (index<m_RenderingBlocks.Count)
					return m_RenderingBlocks[index];
				return null;
			}
		}

		public Color BackColor
		{
			get
			{
			    return m_BackColor;
			}
			set
			{
				m_BackColor = value;
			}

		}

		public Color TextColor
		{
			get
			{
				return m_TextColor;
			}
			set
			{
			m_TextColor = value;
			}
		}

		public void AddBreak()
		{
			SizeF sizef = m_Graphics.MeasureString("|", m_Size3Font);
			RenderingBlock render = new RenderingBlock();
			// A blank full-width strip as tall as one line of the size 3 font.
			render.m_Bitmap = new Bitmap(m_rc.Width, (int)sizef.Height);
			Graphics g = Graphics.FromImage(render.m_Bitmap);
			g.Clear(m_BackColor);
			g.Dispose();
			m_RenderingBlocks.Add(render);
		}

		public void AddNewline()
		{
			RenderingBlock newLine = new RenderingBlock();
			newLine.m_Bitmap=null;
			newLine.NewLine=true;
			m_RenderingBlocks.Add(newLine);
		}

		public void AddImage(string src, string path)
		{
			string srcimage=null;
			try
			{
				// Takes the first run of characters after src= that is not whitespace or a quote
				// as the file name, which is then appended to path.
				Regex regex = new Regex("src\\s?=[\\s\"']*([^\\s\"']*)[^(/>)]*");
				srcimage = regex.Match(src).Groups[1].Value;
			}
			catch (ArgumentException ex)
			{
				srcimage="Default image path";
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
			}

			RenderingBlock render = new RenderingBlock();
			try
			{
				DRAVEVIO.Robotics.Paint.IO.FileServices.File imageFile=m_Fileservices.GetFile(path+srcimage);
				using (Stream fs = imageFile.GetReadStream())
				{
					// A copy, because a bitmap read from a stream needs the stream as long as it lives.
					using (Bitmap image = new Bitmap(fs))
						render.m_Bitmap = new Bitmap(image);
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
				// A missing or unreadable image becomes a blank 20x20 placeholder, so the layout
				// keeps its place.
				render.m_Bitmap = new Bitmap(20, 20);
			}
			m_RenderingBlocks.Add(render);
		}

		public void AddBlock(RenderingBlock block)
		{
			block.Box = true;
			m_RenderingBlocks.Add(block);
		}

		public void AddText(string Text, int FontSize)
		{
			// A run keeps its leading space after an inline block (a text run or an image) that
			// does not fill the line, so words of neighbouring runs stay apart, also when the run
			// is that space alone; after a box or a full-width block or at the start it does not.
			RenderingBlock last = Count > 0 ? this[Count - 1] : null;
			string text = (last != null && last.m_Bitmap != null && !last.Box && last.m_Bitmap.Width < m_rc.Width) ? Text : Text.TrimStart(' ');
			string rest = "";
			// Any size outside 1 to 5 falls back to the size 2 font (8 point).
			Font font=m_Size2Font;
			switch (FontSize)
			{
				case 1:
					font=m_Size1Font;
					break;
				case 2:
					font=m_Size2Font;
					break;
				case 3:
					font=m_Size3Font;
					break;
				case 4:
					font=m_Size4Font;
					break;
				case 5:
					font=m_Size5Font;
					break;
				default:
					break;
			}
			while (text.Length > 0)
			{
				// Trailing spaces are measured, so the next run starts one space further on.
				SizeF sizef = m_Graphics.MeasureString(text.IndexOf('\n') == 0 ? text.Replace('\n', ' ').TrimStart(' ') : text, font, PointF.Empty, m_MeasureFormat);
				// Zero sizes are raised to 1 because a Bitmap cannot be created with a zero
				// dimension.
				if (sizef.Height == 0) sizef.Height = 1;
				if (sizef.Width == 0) sizef.Width = 1;

				// The search starts at 1 so that a leading newline stays with this run and sets
				// NewLine on it below.
				int idx = text.IndexOf('\n',1);
				if (idx>=0)
				{
					rest=text.Substring(idx)+rest;
					text=text.Substring(0,idx);
				}
				else
				{
					if (sizef.Width > m_rc.Width && text.Length > 1)
					{
						// Text that is too wide is cut at its last space, after a leading space
						// that is cut first on its own to stay on the line before. With no space,
						// one character at a time moves to rest until the text fits.
						idx = text[0] == ' ' ? 1 : text.LastIndexOf(' ');
					if (idx>=0)
					{
						rest=text.Substring(idx)+rest;
						text=text.Substring(0,idx);
					}
					else
					{
						// This stops at a single glyph, which is drawn alone and cut at the edge
						// when it is wider than the area.
						rest=text.Substring(text.Length-1)+rest;
						text=text.Substring(0,text.Length-1);
					}
				}
				else
				{
					RenderingBlock render = new RenderingBlock();
					render.m_Bitmap = new Bitmap((int)sizef.Width, (int)sizef.Height);
					Graphics g = Graphics.FromImage(render.m_Bitmap);
					g.Clear(BackColor);
					if (text.IndexOf('\n')>=0)
					{
						text=text.Replace('\n',' ').TrimStart(' ');
						render.NewLine=true;
					}
					Brush br= new System.Drawing.SolidBrush(TextColor);

					g.DrawString(text, font, br, 0,0 );
					br.Dispose();
					g.Dispose();
					m_RenderingBlocks.Add(render);
					text = rest.TrimStart(' ');
					rest="";
				}
				}
			}
		}

		/// <summary>
		/// Estimates the drawn width without the padding that MeasureString adds. An empty string
		/// gives the width of one "|"; longer text is found by scanning rendered pixels.
		/// </summary>
		static public int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
		{
			int width;

			if (text.Length==0)
			{
				SizeF sizef1 = graphics.MeasureString("|",font);
				SizeF sizef2 = graphics.MeasureString("||",font);
				return (int)Math.Ceiling(((double)(sizef1.Width*2)-sizef2.Width)/2);
			}
			if (text.Length < 2)
			{
				SizeF sizef1 = graphics.MeasureString(text, font);
				SizeF sizef2 = graphics.MeasureString(text+text, font);
				return (int)Math.Ceiling(sizef1.Width-(((double)(sizef1.Width*2)-sizef2.Width)/2))-1;
			}

			Bitmap image = new Bitmap(32, 1);
			SizeF sizef = graphics.MeasureString(text, font);
			Graphics	g = Graphics.FromImage(image);
			width=(int)sizef.Width;
			if (width==0) return 1;
			if (g!=null)
			{
				g.Clear(Color.White);
				// The text is drawn right-aligned into a 32 pixel strip, with "|" added as an end
				// marker, and the scan walks left from the edge until it hits a dark pixel.
				g.DrawString(text+"|", font, GdiProxy.BlackBrush, (float)(32-width), -sizef.Height/2);

				for (int i=31; i>=0; i--)
				{
					width--;
					if ((image.GetPixel(i,0).R!=255)||(width<=1))
						break;
				}
			}
			g.Dispose();
			image.Dispose();
			return width;
		}
	}

	class TextBlock
	{
		private int m_Index;
		private int m_Length;
		internal List<TextBlock> m_ChildNodes;
		private TextBlock m_Parent;

		private string m_Tag="";
		private string m_Params="";
		private string m_Text="";

		public int Index
		{
			set {	m_Index=value;	}
			get {	return m_Index;	}
		}

		public int Length
		{
			set {	m_Length=value;	}
			get {	return m_Length;	}
		}

		public string Tag
		{
			set {	m_Tag=value; }
			get {	return m_Tag.ToLower();	}
		}

		public string Params
		{
			set {	m_Params=value;	}
			get {	return m_Params;	}
		}

		public TextBlock Parent
		{
			set {	m_Parent=value;	}
			get {	return m_Parent;	}
		}

		public string Text
		{
			set {
					m_Text=value;
					m_ChildNodes = new List<TextBlock>();
					try
					{
						// Matches balanced same-name element pairs, using a balancing group for
						// nested tags of the same name, and builds one child per top-level pair.
						// Each child's Text setter recurses into its content.
						Regex regex = new Regex("<([A-Z][A-Z0-9]*)([^>]*)>((?><\\1>(?<LEVEL>)|</\\1>(?<-LEVEL>)|(?!<\\1>|</\\1>).)+(?(LEVEL)(?!)))</\\1>",RegexOptions.IgnoreCase | RegexOptions.Singleline);
						for (Match match=regex.Match(value);match.Success;match=match.NextMatch())
						{
							TextBlock block = new TextBlock();
							block.Index=match.Groups[1].Index-1;
							// Index points at '<'. Length runs to the end of the closing tag: the
							// content end plus the tag name plus the three characters of "</" and
							// ">".
							block.Length=match.Groups[3].Index+match.Groups[3].Length+match.Groups[1].Length+3-block.Index;
								block.Tag=match.Groups[1].Value;
								block.Params=match.Groups[2].Value;
								block.Text=match.Groups[3].Value;
								block.Parent=this;
								m_ChildNodes.Add(block);
							}
						}
						catch
						{
						}
					}
					get {	return m_Text;	}
		}
	}
}
