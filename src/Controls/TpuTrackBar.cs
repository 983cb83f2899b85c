/*
 * A horizontal slider for an integer Value between Minimum and Maximum, moved one step at a time
 * with the Left and Right keys. ValueChanged is raised only for those key steps, not when Value is
 * set directly. The range width is cached in m_Delta by the Minimum and Maximum setters and the
 * constructor, and drawing maps values to pixels from that cached span.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	public class TpuTrackBar : TpuControlBase
	{
		/// <summary>
		/// The default range is 0..10, with the thumb starting at 5.
		/// </summary>
		private int m_Maximum = 10;
		private int m_Minimum;
		private int m_Value = 5;
        private Handler<TpuTrackBar, int> OnValueChangedEvent;

        public event Handler<TpuTrackBar, int> ValueChanged
        {
            //method Synchronized ceates a lock on the object
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                OnValueChangedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                OnValueChangedEvent -= value;
            }
        }

		/// <summary>
		/// Maximum - Minimum, kept in step by both setters. Drawing shows only the base control
		/// when it is below 1.
		/// </summary>
		private int m_Delta;
		private const float _TrackBarWidth = 3f;
		/// <summary>
		/// Horizontal inset of the track from each side, in pixels.
		/// </summary>
		private int m_Spacing = 12;
		
		public int Minimum
		{
			get
			{
				return this.m_Minimum;
			}
			set
			{
				this.m_Minimum = value;
				this.m_Delta = this.m_Maximum - this.m_Minimum;
				base.Invalidate();
			}
		}
		
		public int Maximum
		{
			get{return this.m_Maximum;} 
			set
			{
				this.m_Maximum = value;
				this.m_Delta = this.m_Maximum - this.m_Minimum;
				base.Invalidate();
			}
		}
		
		/// <summary>
		/// No clamping is done here; only the key handler keeps Value within Minimum..Maximum.
		/// </summary>
		public int Value
		{
			get{return this.m_Value;} 
			set
			{
				this.m_Value = value;
				base.Invalidate();
			}
		}
		
		public TpuTrackBar()
		{
			this.m_bTpuCanFocus = true;
			this.m_Delta = this.m_Maximum - this.m_Minimum;
		}
		
		public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
		{
			// The base class gets the key first; if it handles the key, the slider does nothing.
			if (base.OnTpuKeyChar(tpuKey))
			{
				return true;
			}
			switch (tpuKey.KeyData)
			{
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.Left:
				if (this.m_Value > this.m_Minimum)
				{
					this.Value--;
                    if (this.OnValueChangedEvent != null)
						this.OnValueChangedEvent(this, this.m_Value);
				}
				// Left and Right count as handled even at the limits, where Value stays the same
				// and no event is raised.
				return true;
			case DRAVEVIO.Robotics.Paint.TPU.enumKeys.Right:
				if (this.m_Value < this.m_Maximum)
				{
					this.Value++;
                    if (this.OnValueChangedEvent != null)
						this.OnValueChangedEvent(this, this.m_Value);
				}
				return true;
			default:
				return false;
			}
		}
		
		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics(e, rcClient);
			Graphics graphics = e.Graphics;
			Rectangle rect = rcClient;
            Rectangle rectImage = new Rectangle(0, 0, 12, 24);
			if (this.m_Delta < 1)
			{
				return;
			}
			rect.Height = 2;
			// Shrinks the track by the spacing on both sides. For example, a width of 200 becomes
			// 176.
			rect.Inflate(-this.m_Spacing, 0);
            // The chained assignment also halves rcClient.Height, which puts the track at the
            // vertical middle. For example, a height of 40 gives Y = 20.
            rect.Y = rcClient.Height = rcClient.Height >> 1;
			graphics.FillRectangle(GdiProxy.BlackBrush, rect);
			graphics.DrawRectangle(GdiProxy.LightGrayPen, rect);
			// The division is done in integers; e.g. track width 176 with delta 10 gives
			// (176 - 6) / 10 = 17 px per step.
			double pixelsPerStep = (rect.Width - rectImage.Width / 2) / this.m_Delta;
			// Centres the 24 px tall thumb vertically on the track line.
			rectImage.Y = rect.Y - rectImage.Height / 2;
			// Positions count from Minimum, so the thumb lines up with its tick.
			rectImage.X = (int)((this.m_Value - this.m_Minimum) * pixelsPerStep) + rectImage.Width;
			// A pentagon for the thumb: a rectangle whose lower 6 px narrow to a point at the
			// bottom centre. Repeating the first point closes the outline.
			Point[] points = new Point[6];
			points[0].X = rectImage.Left;
			points[0].Y = rectImage.Top;
			points[1].X = rectImage.Left;
			points[1].Y = rectImage.Bottom - 6;
			points[2].X = rectImage.Left + rectImage.Width / 2;
			points[2].Y = rectImage.Bottom;
			points[3].X = rectImage.Right;
			points[3].Y = rectImage.Bottom - 6;
			points[4].X = rectImage.Right;
			points[4].Y = rectImage.Top;
			points[5] = points[0];
			graphics.FillPolygon(GdiProxy.LightGrayBrush, points);
			graphics.DrawPolygon(GdiProxy.GrayPen, points);
			// One 3 px tick per integer value near the bottom edge. Ticks are offset by spacing
			// plus half the thumb width, so at value 0 both the tick and the thumb centre sit at
			// 12 + 6 = 18.
			for (int i = this.m_Minimum; i <= this.m_Maximum; i++)
			{
				graphics.DrawLine(GdiProxy.BlackPen, (int)((i - this.m_Minimum) * pixelsPerStep) + this.m_Spacing + rectImage.Width / 2, base.ClientRectangle.Bottom - 4, (int)((i - this.m_Minimum) * pixelsPerStep) + this.m_Spacing + rectImage.Width / 2, base.ClientRectangle.Bottom - 7);
			}
		}
	}
}
