using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.IO.FileServices;


namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Handles the parsing of the Html and is the link between the html and the TpuHtmlViewer
    /// </summary>
    class Parsing
    {
        /// <summary>
        /// Root of the parsed tree. ParseHtml leaves it as a single "root" block holding the whole
        /// string with no child nodes, so rendering walks only whatever children are present.
        /// </summary>
        TextBlock m_Root = null;
        Rendering m_RenderingBlocks = null;
        string m_Path;

        FileServices m_Fileservices;
        public Parsing()
        {
            m_FontName = String.Empty;
            if (m_ImageAttributes == null)
            {
                m_ImageAttributes = new ImageAttributes();
                // Pixels exactly Magenta in any bitmap drawn through these attributes come out
                // transparent. The field is static, so every Parsing instance shares the first one
                // created.
                m_ImageAttributes.SetColorKey(Color.Magenta, Color.Magenta);//Set background color to be transparent
            }
        }

        public void SetFont(String name)
        {
            m_FontName = name;
            // The font is stored even before any Rendering exists, and RenderHtml applies it to
            // each new Rendering it creates.
            if (m_RenderingBlocks != null)
                m_RenderingBlocks.SetFont(name);
        }

        private Color m_BackColor = Color.White;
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

        private Color m_TextColor = Color.Black;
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
        #region Fix non valide html tags
        internal String ModifyImgTags(String s)
        {
            String news="";
            int previous = 0;
            // Matches a self-closing img tag that starts with src. The [^(/>)]* part is a
            // character class, so the tag body may contain none of '(', '/', '>' or ')' before the
            // closing "/>".
            Regex regEx = new Regex("<img\\ssrc\\s?=[\\s\"']*([^\\s\"']*)[^(/>)]*/>",RegexOptions.IgnoreCase|RegexOptions.Singleline);//<img ... />
            for (Match m = regEx.Match(s); m.Success;m=m.NextMatch())
            {
                // The copy stops two characters before the end of the match, which drops the
                // trailing "/>". For example, <img src="a.gif"/> becomes <img src="a.gif"> </img>.
                news += s.Substring(previous, m.Index - previous + m.Length-2);
                news += "> </img>";
                previous = m.Index + m.Length;
            }
            // With no match, previous stays 0 and the input is returned unchanged.
            news += s.Substring(previous);

            return news;
        }

        /// <summary>
        /// Comments (<!-- ... -->) are removed
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        internal String RemoveComments(String s)
        {
            return RegExReplace(s, String.Empty, "<!--.*?-->");
        }

        /// <summary>
        /// Multiple spaces are removed
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        internal String RemoveMultippleSpace(String s)
        {
            // Every run of whitespace, including newlines, collapses to one space. Running
            // ReplaceLineBreak after this keeps its "\n" characters.
            return RegExReplace(s, " ", "\\s+");
        }

        /// <summary>
        /// Line break tags are replaced by new line characters
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        internal String ReplaceLineBreak(String s)
        {
            // The three forms are replaced one after another. Because matching is
            // case-insensitive, <BR> is covered too.
            String news = RegExReplace(s, "\n", "<br>");
            news = RegExReplace(news, "\n", "<br />");
            news = RegExReplace(news, "\n", "<br/>");
            return news;
        }

        internal String RemoveMetatag(String s)
        {
            return RegExReplace(s, String.Empty, "<meta.*?>");
        }

        internal String RemoveScript(String s)
        {
            return RegExReplace(s, String.Empty, "<script.*?</script>");
        }

        internal String RemoveTitle(String s)
        {
            return RegExReplace(s, String.Empty, "<title.*?</title>");
        }

        internal String RemoveHead(String s)
        {
            return RegExReplace(s, String.Empty, "<head.*?</head>");
        } 

        internal String ReplaceEncoding(String s)
        {
            String news = s;

            // Entities are decoded into literal characters. Run this on the parsed text runs, or a
            // decoded "<" would be read as markup.
            news = RegExReplace(news, " ", "&nbsp;");
            news = RegExReplace(news, ">", "&gt;");
            news = RegExReplace(news, "<", "&lt;");
            return news;
        }

        internal String RegExReplace(String s, String r, String regex)
        {
            String regExResult = null;
            try
            {
                // An invalid pattern or a null input is swallowed here, and the result is then
                // null rather than the original string.
                regExResult = Regex.Replace(s, regex, r, (RegexOptions.Singleline | RegexOptions.IgnoreCase));
            }
            catch
            {
            }
            return regExResult;
        }
        #endregion
        internal void ParseHtml(String s)
        {
            m_Root = new TextBlock();
            m_Root.Index = 0;
            // Child offsets (Index and Length) are positions in this Text, and CollectText and
            // CollectRenderingBlocks slice Text with them.
            m_Root.Length =  s.Length;
            m_Root.Tag = "root";
            m_Root.Text = s;
            m_Root.Parent = null;
        }

        internal int RenderHtml(Graphics graphics, Rectangle rc, int Offset, String path, FileServices Fileservices)
        {
            m_RenderingBlocks = new Rendering(graphics, rc, Fileservices);
           
            // An empty name keeps the Rendering's own default font.
            if (m_FontName.Length > 0)
                m_RenderingBlocks.SetFont(m_FontName);
            m_Fileservices = Fileservices;
            m_RenderingBlocks.BackColor = BackColor;
            m_Path = path;
            CollectRenderingBlocks(m_Root, m_RenderingBlocks);
            // Returns the y just past the last row, measured after subtracting Offset, so it is
            // not the total content height unless Offset is 0.
            return DrawRenderingBlocks(graphics, rc, Offset, m_RenderingBlocks);
        }
        #region Collect RenderingBlocks from the html
        /// <summary>
        /// Returns all text with in the html tag root
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        private String CollectText(TextBlock root)
        {
            String s = ""; int previous = 0;
            foreach (TextBlock c in root.m_ChildNodes)
            {
                // Assumes children are in document order, do not overlap, and lie inside the
                // parent Text. Otherwise Substring throws.
                s += root.Text.Substring(previous, c.Index - previous);
                previous = c.Index + c.Length;
                s += CollectText(c);
            }
            s += root.Text.Substring(previous);
            return s;
        }

        /// <summary>
        /// Collect the rendering blocks associated with root
        /// </summary>
        /// <param name="root">The html textBlock we want to retrieve rendering blocks from</param>
        /// <param name="RenderingBlocks">The destination of the rendering blocks</param>
        private void CollectRenderingBlocks(TextBlock root, Rendering RenderingBlocks)
        {
            int previous = 0;
            // The text before each child and after the last one gets this size.
            int FontSize = GetFontSize(root);
            foreach(TextBlock c in root.m_ChildNodes)
            {
                RenderingBlocks.AddText(ReplaceEncoding(root.Text.Substring(previous, c.Index - previous)), FontSize);
                // Tables, rows, cells and lists are each rendered to their own bitmap. Their raw
                // text is skipped by moving previous past them.
                if (c.Tag.Equals("table"))
                {
                    previous = c.Index + c.Length;
                    CollectTableBlocks(c, RenderingBlocks);
                }
                else if (c.Tag.Equals("tr"))
                {
                    previous = c.Index + c.Length;
                    CollectRowBlocks(c, RenderingBlocks);
                }
                else if (c.Tag.Equals("td"))
                {
                    previous = c.Index + c.Length;
                    CollectCellBlocks(c, RenderingBlocks);
                }
                else if (c.Tag.Equals("ol") || c.Tag.Equals("ul"))
                {
                    previous = c.Index + c.Length;
                    CollectListBlocks(c, RenderingBlocks);
                }
                else if (c.Tag.Equals("li"))
                {
                    previous = c.Index + c.Length;
                    CollectListElementsBlocks(c, RenderingBlocks);
                }
                else
                {
                    previous = c.Index + c.Length;
                    CollectRenderingBlocks(c, RenderingBlocks);
                }
                // This is separate from the chain above, so an img also has its children collected
                // by the else branch before the image is added.
                if (c.Tag.Equals("img"))
                    RenderingBlocks.AddImage(c.Params, m_Path);
            }
            // Trailing text, or all of Text when there are no children, is added with this
            // element's size.
            RenderingBlocks.AddText(ReplaceEncoding(root.Text.Substring(previous)), FontSize);
            // Paragraphs and h1 to h3 end with a break so the next block starts on a new line.
            if(root.Tag.Equals("p"))
                RenderingBlocks.AddBreak();
            if (root.Tag.Equals("h1") || root.Tag.Equals("h2") ||root.Tag.Equals("h3"))
                RenderingBlocks.AddBreak();

        }

        /// <summary>
        /// Collect the rendering blocks associated with the table element.
        /// </summary>
        /// <param name="root">Start of a table</param>
        /// <param name="RenderingBlocks">a rendering buffer</param>
        private void CollectTableBlocks(TextBlock root, Rendering RenderingBlocks)
        {
            // The row and column counts are computed but not used for layout. Widths come from
            // CollectRowBlocks and the cells.
            int rows = 0, columns = 0, maxcolumns=0;
            String sBorder = null;
            int intBorder;
            Rendering TableRenderingBlocks = new Rendering(RenderingBlocks);
            try
            {
              
                Regex bk = new Regex("border[\\s]*=[\"\\s]*(?<Border>[\\d]+)", RegexOptions.IgnoreCase);
                sBorder = bk.Match(root.Params).Groups["Border"].Value;
                intBorder = System.Convert.ToInt32(sBorder);
            }
            catch
            {
            }
            Regex rt = new Regex("<tr.*?</tr>", (RegexOptions.IgnoreCase|RegexOptions.Singleline  ));
            for (Match rw = rt.Match(root.Text); rw.Success; rw = rw.NextMatch())
            {
                rows++;
                columns = 0;
                Regex cr = new Regex("<td.*?</td>", (RegexOptions.IgnoreCase | RegexOptions.Singleline));
                for (Match cl = cr.Match(rw.Value); cl.Success; cl = cl.NextMatch())
                {
                    columns++; 
                }
                if (columns > maxcolumns)
                    maxcolumns=columns;
            }

            CollectRenderingBlocks(root, TableRenderingBlocks);
            Rectangle rcRow = new Rectangle(0, 0, TableRenderingBlocks.RenderingWidth, int.MaxValue);
            // The extra 1 keeps the bottom border line inside the bitmap.
            rcRow.Height = CalculateDrawingHeight(null, rcRow, TableRenderingBlocks)+1;
            RenderingBlock b = new RenderingBlock();
            // The Graphics objects created for block bitmaps are disposed once drawn.
            b.m_Bitmap = new Bitmap(rcRow.Width, rcRow.Height);
            Graphics gr = Graphics.FromImage(b.m_Bitmap);
            gr.Clear(BackColor);
            DrawRenderingBlocks(gr, rcRow, 0, TableRenderingBlocks);
            gr.Dispose();
            RenderingBlocks.AddBlock(b);
        }

        /// <summary>
        /// Collect the rendering blocks associated with the cell element within a table
        /// </summary>
        /// <param name="root">The td</param>
        /// <param name="RenderingBlocks">A rendering block</param>
        private void CollectCellBlocks(TextBlock root, Rendering RenderingBlocks)
        {
            String sCellWidth = null;
            int cellWidth;
            Rendering CellRenderingBlocks = new Rendering(RenderingBlocks);

            // This is the fallback when width is absent or unparsable, since Convert.ToInt32 of an
            // empty string throws.
            cellWidth = CellRenderingBlocks.RenderingWidth;
            try
            {

                Regex bk = new Regex("width[\\s]*=[\"\\s]*(?<Width>[\\d]+)(?<Percent>[%]*)[\"]*", RegexOptions.IgnoreCase);
                sCellWidth = bk.Match(root.Params).Groups["Width"].Value;
                cellWidth = System.Convert.ToInt32(sCellWidth);
                if(bk.Match(root.Params).Groups["Percent"].Value.IndexOf('%')>=0)
                    cellWidth = cellWidth*RenderingBlocks.NonRestrictedWidth/100;
            }
            catch
            {
                cellWidth = CellRenderingBlocks.RenderingWidth;
            }
            CellRenderingBlocks.RenderingWidth = cellWidth;
            CollectRenderingBlocks(root, CellRenderingBlocks);
            // One pixel is taken off so the row's border rectangle does not clip the cell content.
            Rectangle rcCell = new Rectangle(0, 0, cellWidth-1, int.MaxValue);
            rcCell.Height = CalculateDrawingHeight(null, rcCell, CellRenderingBlocks);
            RenderingBlock b = new RenderingBlock();
            b.m_Bitmap = new Bitmap(rcCell.Width, rcCell.Height);
            Graphics gr = Graphics.FromImage(b.m_Bitmap);
            gr.Clear(BackColor);
            DrawRenderingBlocks(gr, rcCell, 0, CellRenderingBlocks);
            gr.Dispose();
            RenderingBlocks.AddBlock(b);
        }

        /// <summary>
        /// Collect the rendering blocks associated with the tr element
        /// </summary>
        /// <param name="root">The rows element within the tr parent</param>
        /// <param name="RenderingBlocks">the rendering buffer</param>
        private void CollectRowBlocks(TextBlock root, Rendering RenderingBlocks)
        {
            String sBorder = null;
            int Border;
            int Columns = 0;
            Rendering RowRenderingBlocks = new Rendering(RenderingBlocks);
            try
            {

                Regex bk = new Regex("border[\\s]*=[\"\\s]*(?<Border>[\\d]+)", RegexOptions.IgnoreCase);
                // The border is read from the parent table. A missing or non-numeric value, or a
                // null Parent, falls back to 1, and larger values are capped at 1.
                sBorder = bk.Match(root.Parent.Params).Groups["Border"].Value;
                Border = System.Convert.ToInt32(sBorder);
                if (Border > 1)
                    Border = 1;
            }
            catch
            {
                Border = 1;
            }
            Regex reCol = new Regex("<td.*?</td>",(RegexOptions.IgnoreCase | RegexOptions.Singleline));
            for (Match mCol = reCol.Match(root.Text); mCol.Success; mCol = mCol.NextMatch())
            {
                Columns++;
            }
            // The row width is split evenly across its td count; a row with no td keeps it whole.
            RowRenderingBlocks.RenderingWidth = RenderingBlocks.RenderingWidth / Math.Max(Columns, 1);
            CollectRenderingBlocks(root, RowRenderingBlocks);
            // The width is restored after collecting, so the measure and the bitmap use the full
            // row width while the cells used their share.
            RowRenderingBlocks.ResetRenderingWidth();
            Rectangle rcClient = new Rectangle(0, 0, RowRenderingBlocks.RenderingWidth, int.MaxValue);
            rcClient.Height = CalculateDrawingHeight(null, rcClient, RowRenderingBlocks, Border)+1;
            RenderingBlock b = new RenderingBlock();
            // A negative shift moves the row up by the border width, so adjacent row borders
            // overlap instead of doubling.
            b.ShiftVertical = -Border;
            b.m_Bitmap = new Bitmap(rcClient.Width, rcClient.Height);
            Graphics gr = Graphics.FromImage(b.m_Bitmap);
            gr.Clear(BackColor);
            DrawRenderingBlocks(gr, rcClient, 0, RowRenderingBlocks, Border);
            gr.Dispose();
            RenderingBlocks.AddBlock(b);
        }

        /// <summary>
        /// Collects the indent of the list and the list
        /// </summary>
        /// <param name="root">The ol or ul element</param>
        /// <param name="RenderingBlocks">The redneering buffer</param>
        private void CollectListBlocks(TextBlock root, Rendering RenderingBlocks)
        {
            int ListIndent = 10;
            Rendering Liststructure = new Rendering(RenderingBlocks);
            // The content width shrinks by the indent. For example, 300 becomes 290, and the
            // bitmap is widened back by 10 at the X offset.
            Liststructure.RenderingWidth -= ListIndent;
            CollectRenderingBlocks(root, Liststructure);
            Rectangle rc = new Rectangle(0, 0, Liststructure.RenderingWidth, int.MaxValue);
            rc.X += ListIndent;
            rc.Height = CalculateDrawingHeight(null, rc, Liststructure);
            // Reset after measuring. The reset is assumed to restore the parent width, and rc
            // keeps the reduced value.
            Liststructure.ResetRenderingWidth();
            RenderingBlock b = new RenderingBlock();
            b.m_Bitmap = new Bitmap(rc.Width+ListIndent, rc.Height);
            Graphics gr = Graphics.FromImage(b.m_Bitmap);
            gr.Clear(BackColor);
            DrawRenderingBlocks(gr, rc, 0, Liststructure);
            gr.Dispose();
            RenderingBlocks.AddBlock(b);
        }

        /// <summary>
        /// Collects the associated RenderingBlocks for the list element
        /// </summary>
        /// <param name="root">A li element within a ol or ul</param>
        /// <param name="RenderingBlocks">A rendering buffer</param>
        private void CollectListElementsBlocks(TextBlock root, Rendering RenderingBlocks)
        {
            Rendering LiElementRenderingBlocks = new Rendering(RenderingBlocks);
            
            CollectRenderingBlocks(root, LiElementRenderingBlocks);
            // One pixel narrower than the buffer, matching the cells.
            Rectangle rc = new Rectangle(0, 0, LiElementRenderingBlocks.RenderingWidth - 1, int.MaxValue);
            rc.Height = CalculateDrawingHeight(null, rc,LiElementRenderingBlocks);
            RenderingBlock b = new RenderingBlock();
            b.m_Bitmap = new Bitmap(rc.Width, rc.Height);
            Graphics gr = Graphics.FromImage(b.m_Bitmap);
            gr.Clear(BackColor);
           
            DrawRenderingBlocks(gr, rc, 0, LiElementRenderingBlocks);
            gr.Dispose();
            RenderingBlocks.AddBlock(b);
        }
        #endregion

        #region DrawText specific
        /// <summary>
        /// Calculates the font size of some html tags, some are not linear and therfore arbitrary chosen.
        /// </summary>
        /// <param name="block">The html element; one without a size of its own takes its parent's</param>
        /// <returns>The fontsize</returns>
        private int GetFontSize(TextBlock block)
        {
            String Tag = block.Tag, Parameters = block.Params;
            try
            {
                // An unparsable size throws and is caught, giving the parent's size (3 at the root).
                if (Tag == "font")
                {
                    String s = Regex.Match(Parameters, "(size[\\s]*=[^0-9]*)([0-9]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[2].Value;
                    
                    return int.Parse(s);
                }
                if (Tag.Equals("title"))
                    return 4;

                if (Tag.Equals("h1"))
                    return 5;

                if (Tag.Equals("h2"))
                    return 4;

                if (Tag.Equals("h3"))
                    return 3;

            }
            catch
            {
            }
            return block.Parent == null ? 3 : GetFontSize(block.Parent);
        }

        /// <summary>
        /// Calculates the height of the Rendering within the Rectangle with out drawing it.
        /// </summary>
        /// <param name="graphics">A graphics element</param>
        /// <param name="rc">The size of the area to render</param>
        /// <param name="RenderingBlocks">The rendering buffer to use</param>
        /// <returns>The height of the drawing area</returns>
        private int CalculateDrawingHeight(Graphics graphics, Rectangle rc, Rendering RenderingBlocks)
        {
            // A null graphics together with Draw false runs layout only and returns the bottom y.
            return DrawRenderingBlocks(graphics, rc, 0, RenderingBlocks, false, 0);
        }

        private int CalculateDrawingHeight(Graphics graphics, Rectangle rc, Rendering RenderingBlocks,int Border)
        {
            return DrawRenderingBlocks(graphics, rc, 0, RenderingBlocks, false, Border);
        }

        private int DrawRenderingBlocks(Graphics graphics, Rectangle rc, int Offset, Rendering RenderingBlocks)
        {
            return DrawRenderingBlocks(graphics, rc, Offset, RenderingBlocks, true, 0);
        }

        private int DrawRenderingBlocks(Graphics graphics, Rectangle rc, int Offset, Rendering RenderingBlocks,int Border)
        {
            return DrawRenderingBlocks(graphics, rc, Offset, RenderingBlocks, true, Border);
        }
        /// <summary>
        /// General rendering function, arranges the rendering blocks in rows.
        /// Calculates the height of each row and the total height of the rendering.
        /// Draws the rendering if Draw = true.
        /// </summary>
        /// <param name="graphics">A graphics element</param>
        /// <param name="rc">The size of the area to render</param>
        /// <param name="RenderingBlocks">The rendering buffer to use</param>
        /// <param name="Draw">true if we want to draw the renderings.</param>
        /// <returns>The hight of the drawing area</returns>
        private int DrawRenderingBlocks(Graphics graphics, Rectangle rc, int Offset, Rendering RenderingBlocks, bool Draw, int Border)
        {
            RenderingBlock b;
            List<RenderingBlock> currentRow = new List<RenderingBlock>();
            int maxLines;
            int LinePosition;
            int NumberOfLines = 0;
            // The drawing starts scrolled up by Offset.
            int y= rc.Y - Offset;
            if(RenderingBlocks.Count>0)
                y -= RenderingBlocks[0].ShiftVertical; //Usefull for rows within tables.
            while (NumberOfLines < RenderingBlocks.Count)
            {
                int blocksWidth = 0;
                do
                {
                    // A null entry is treated as a full-width block, so it fills the line. It
                    // still relies on the loop condition, which reads members of the next entry.
                    b = RenderingBlocks[NumberOfLines++];
                    if (b != null)
                    {
                        currentRow.Add(b);
                        if (b.m_Bitmap != null)
                            blocksWidth += b.m_Bitmap.Width;
                    }
                    else
                        blocksWidth += rc.Width;
                }
                while (NumberOfLines < RenderingBlocks.Count && RenderingBlocks[NumberOfLines].NewLine == false && (RenderingBlocks[NumberOfLines].m_Bitmap == null || blocksWidth + RenderingBlocks[NumberOfLines].m_Bitmap.Width < rc.Width || RenderingBlocks[NumberOfLines].Floating == false));


                maxLines = 0;
                //Collect the maximum height of the row
                foreach (RenderingBlock block in currentRow)
                    if (block.m_Bitmap != null)
                        if (block.m_Bitmap.Height > maxLines)
                            maxLines = block.m_Bitmap.Height + block.ShiftVertical;
 
                //Draw the RenderingBlock
                LinePosition = rc.X;
                foreach (RenderingBlock block in currentRow)
                {
                    if (Draw == true && graphics != null && block.m_Bitmap != null)
                        graphics.DrawImage(block.m_Bitmap, new Rectangle(LinePosition, y + maxLines - block.m_Bitmap.Height, block.m_Bitmap.Width, block.m_Bitmap.Height), 0, 0, block.m_Bitmap.Width, block.m_Bitmap.Height, GraphicsUnit.Pixel, m_ImageAttributes);

                    if (Draw == true && Border > 0 && graphics!=null && block.m_Bitmap!=null)
                        using (Pen pen = new Pen(TextColor, Border))
                            graphics.DrawRectangle(pen, LinePosition, y, block.m_Bitmap.Width, maxLines);

                    if (block.m_Bitmap != null)
                        LinePosition += block.m_Bitmap.Width;
                }
                y += maxLines;
                currentRow.Clear();
            }
            // With no blocks this returns rc.Y - Offset.
            return y;
        }
        #endregion

        private static ImageAttributes m_ImageAttributes;
        private string m_FontName;
    }
}
