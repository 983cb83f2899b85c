using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IO.FileServices;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	/// <summary>
	/// Scrollable control that lays out an HTML page into an offscreen bitmap the size of the
	/// client area and repaints from that bitmap; scrolling re-renders the page at the new offset.
	/// </summary>
	public class TpuHtmlViewer  : TpuScrollableControlBase
	{
		private string m_OriginalHtml="";
		private string m_ModifiedHtml="";

		private Parsing m_Parse;
		private System.Drawing.Bitmap m_bmpOffscreenHtml;

		private string m_Path="";

		private int m_Height=1;

		private int m_Spacing=3;

		private System.ComponentModel.IContainer components;

		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				// m_Parse exists from construction on: the base constructor's first resize assigns
				// Html, which creates it.
				m_Parse.SetFont(Font.Name);
			}
		}

		private DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices m_Fileservices;

		public TpuHtmlViewer()
		{
			m_Fileservices=null;
			// This call is required by the Windows.Forms Designer.
			DoubleBuffered=false;
			Transparent=false;
			InitializeComponent();
		}

		public TpuHtmlViewer(System.ComponentModel.IContainer container):this()
		{
			container.Add(this);
		}

		public void SetFileservices(DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices Fileservices)
		{
			m_Fileservices=Fileservices;
		}

		public bool LoadFile(string filename)
		{
			bool ret=false;
			try
			{
				DRAVEVIO.Robotics.Paint.IO.FileServices.File file=m_Fileservices.GetFile(filename);

				using (StreamReader sr=new StreamReader(file.GetReadStream()))
				{
					// Assigning Html starts the whole parse and render, so a file that loads but
					// fails to render still returns true; render errors are logged by the setter.
					Html=sr.ReadToEnd();
					sr.Close();
				}
				ret=true;
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
			return ret;
		}

		public string Path
		{
			set
			{
				m_Path=value;
			}
			get
			{
				return m_Path;
			}
		}

		public string Html
		{
			set
			{
				// The original text is kept apart from the stripped copy so that a resize can run
				// the full pipeline again from the source.
				m_OriginalHtml=m_ModifiedHtml=value;
				try
				{
					Rectangle rc=ClientRectangle;
					m_Parse=new Parsing();
					m_Parse.SetFont(Font.Name);
					m_Parse.BackColor=Color.White;
					m_Parse.TextColor=Color.Black;
					// Comments are stripped before scripts so that script tags inside comments are
					// not taken as real scripts.
					m_ModifiedHtml=m_Parse.RemoveComments(m_ModifiedHtml);
					m_ModifiedHtml=m_Parse.RemoveScript(m_ModifiedHtml);
					m_ModifiedHtml=m_Parse.RemoveHead(m_ModifiedHtml);
					m_ModifiedHtml=m_Parse.RemoveMultippleSpace(m_ModifiedHtml);
					m_ModifiedHtml=m_Parse.ReplaceLineBreak(m_ModifiedHtml);
					m_ModifiedHtml=m_Parse.ModifyImgTags(m_ModifiedHtml);
					m_Parse.ParseHtml(m_ModifiedHtml);

					// The bitmap is only created when none exists, so it keeps the size the client
					// area had then; OnResize clears it to force a new size.
					if (m_bmpOffscreenHtml==null)
						m_bmpOffscreenHtml = new Bitmap(rc.Width, rc.Height);

					Graphics g = Graphics.FromImage(m_bmpOffscreenHtml);
					g.Clear(m_Parse.BackColor);
					// With the default spacing of 3, a 200x100 client area renders into a 194x94
					// rectangle that starts at (3,3).
					rc.Inflate(-m_Spacing,-m_Spacing);
					m_Height=m_Parse.RenderHtml(g,rc,0,m_Path,m_Fileservices);
					// The rendered height is compared with the control height, so a page exactly
					// as tall as the control still gets a vertical scrollbar.
					if (m_Height<Height)
						ScrollBars = enumScrollBars.None;
					else
						ScrollBars = enumScrollBars.Vertical;

					// A new page always starts at the top, laid out beside the scrollbar as the
					// key re-render does.
					if (ScrollBarV!=null)
					{
						ScrollBarV.Position=0;
						rc.Width-=ScrollBarV.Width;
						g.Clear(m_Parse.BackColor);
						m_Height=m_Parse.RenderHtml(g,rc,0,m_Path,m_Fileservices);
					}
					g.Dispose();
					UpdateScrollbars();
					Invalidate();
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
			}
			get
			{
				return m_OriginalHtml;
			}
		}

		public int Spacing
		{
			set
			{
				m_Spacing=value;
			}
			get
			{
				return m_Spacing;
			}
		}

		/// <summary>
		/// Paint the rendered HTML page
		/// </summary>
		/// <param name="e">Drawing arguments holding the graphics object to use when painting</param>
		/// <param name="rcClient">Client rectangle of the control</param>
		protected override void DoDrawGraphics(DrawEventArgs e,System.Drawing.Rectangle rcClient)
		{
			base.DoDrawGraphics(e, rcClient);
			Graphics g = e.Graphics;

			// Draw
			if (m_bmpOffscreenHtml!=null)
				g.DrawImage(m_bmpOffscreenHtml,0,0);
		}

		/// <summary>
		/// Reload the HTML page when the control is resized
		/// </summary>
		/// <param name="e">Event</param>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			// The bitmap has to be dropped before Html is assigned again, or the old size would be
			// reused; it is disposed first.
			if (m_bmpOffscreenHtml!=null)
				m_bmpOffscreenHtml.Dispose();
			m_bmpOffscreenHtml=null;
			Html=m_OriginalHtml;
		}


		private void UpdateScrollbars()
		{
			if ((ScrollBars==enumScrollBars.None)||(ScrollBars==enumScrollBars.Horizontal))
				return;

			Rectangle rc = ClientRectangle;
			if (ScrollBarV!=null)
			{
				ScrollBarV.Min=0;
				// The scrollbar range is the full rendered height in pixels, and the visible part
				// is the client height.
				ScrollBarV.Max=m_Height;
				ScrollBarV.VisiblePartSize=ClientRectangle.Height;
				ScrollBarV.Invalidate();
			}
		}

		public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			// Steps scale with the page height, but no step skips text: Up and Down move at most
			// half the view and Left and Right at most the view. With a 600 pixel page in a 400
			// pixel view, Up and Down move 100 and Left and Right move 200.
			int verticalKeyStep = Math.Min(m_Height/6, ClientRectangle.Height/2);
			int verticalPageStep = Math.Min(m_Height/3, ClientRectangle.Height);
			switch (tpuKey.KeyData)
			{
				case enumKeys.Up:
					if (ScrollBarV!=null)
						ScrollBarV.Position-=verticalKeyStep;
				break;
				case enumKeys.Down:
					if (ScrollBarV!=null)
						ScrollBarV.Position+=verticalKeyStep;
				break;
				case enumKeys.Left:
					if (ScrollBarV!=null)
						ScrollBarV.Position-=verticalPageStep;
					break;
				case enumKeys.Right:
					if (ScrollBarV!=null)
						ScrollBarV.Position+=verticalPageStep;
					break;

				default:
					return base.OnTpuKeyDown(tpuKey);
			}
			Rectangle rc = ClientRectangle;
			// Scrolled output keeps the spacing and is narrowed by the scrollbar width, as in the
			// Html setter.
			rc.Inflate(-m_Spacing,-m_Spacing);
			if (ScrollBarV!=null) rc.Width-=ScrollBarV.Width;
			// Position is clamped to 0..m_Height less the view height, where the page's end is at
			// the bottom of the view.
			if ((ScrollBarV!=null)&&(ScrollBarV.Position>m_Height-ClientRectangle.Height))
				ScrollBarV.Position=m_Height-ClientRectangle.Height;
			if ((ScrollBarV!=null) && (ScrollBarV.Position<0))
				ScrollBarV.Position=0;

			if ((m_bmpOffscreenHtml!=null)&&(m_Parse!=null))
			{
				Graphics g = Graphics.FromImage(m_bmpOffscreenHtml);
				g.Clear(m_Parse.BackColor);
				int scrollBarPos = 0;
				if (ScrollBarV!=null) scrollBarPos=ScrollBarV.Position;
				m_Parse.RenderHtml(g,rc,scrollBarPos,m_Path,m_Fileservices);
				g.Dispose();
			}

			UpdateScrollbars();
			Invalidate();

			return true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// TpuHtmlViewer
			//
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
