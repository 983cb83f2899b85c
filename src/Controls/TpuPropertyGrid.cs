/*
 * Wraps an inner property grid and draws it through this control's own painting: the grid's redraw
 * requests invalidate this control, and DoDrawGraphics paints the grid into the client area. TPU
 * arrow keys become grid navigation, Enter raises OnEnter with the current selection, and
 * selection changes are re-raised with this control as sender. Most properties simply read and
 * write the inner grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Drawing;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls;

public class TpuPropertyGrid : TpuControlBase
{
	private PropertyGrid m_PropertyGrid;

	private event Handler<TpuPropertyGrid, ITpuPropertyItem> m_SelectionChanged;

	public bool ReadOnly
	{
		get
		{
			return m_PropertyGrid.ReadOnly;
		}
		set
		{
			m_PropertyGrid.ReadOnly = value;
		}
	}

	public int WidthName
	{
		get
		{
			return m_PropertyGrid.WidthName;
		}
		set
		{
			m_PropertyGrid.WidthName = value;
		}
	}

	public int WidthType
	{
		get
		{
			return m_PropertyGrid.WidthType;
		}
		set
		{
			m_PropertyGrid.WidthType = value;
		}
	}

	public bool WholeLineSelect
	{
		get
		{
			return m_PropertyGrid.WholeLineSelect;
		}
		set
		{
			m_PropertyGrid.WholeLineSelect = value;
		}
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		base.OnEnabledChanged(e);
		// Keeps the inner grid's enabled state in step with this control.
		m_PropertyGrid.Enabled = base.Enabled;
	}

	public TpuPropertyGrid()
	{
		m_PropertyGrid = new PropertyGrid();
		m_PropertyGrid.Dock = DockStyle.Fill;
		// The grid is only drawn when this control repaints, so its redraw requests have to
		// invalidate this control.
		m_PropertyGrid.RedrawOrdered += m_PropertyGrid_RedrawOrdered;
		m_bTpuCanFocus = true;
		m_bTpuFocusLockable = true;
		m_PropertyGrid.SelectionColor = Color.Orange;
		// The inner grid is painted through this control and never has Windows focus.
		m_PropertyGrid.AlwaysShowCursor = true;
		m_PropertyGrid.Font = Font;
	}

	private void m_PropertyGrid_RedrawOrdered()
	{
		base.Invalidate();
	}

	protected override void OnTpuFocusChanged()
	{
		base.OnTpuFocusChanged();
		// Scrolls the selected row back into view whenever TPU focus changes.
		m_PropertyGrid.EnsureSelectionIsVisible();
	}

	public void EnsureSelectionIsVisible()
	{
		m_PropertyGrid.EnsureSelectionIsVisible();
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		// The base constructor runs before this one assigns the grid, so a resize raised that
		// early would find the field still null.
		if (m_PropertyGrid != null)
		{
			m_PropertyGrid.Width = base.Width;
			m_PropertyGrid.Height = base.Height;
		}
	}

	public override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
	{
		// Keys the base class consumes are not handled here; each arrow key below is reported as
		// handled, and other keys are left to the caller.
		if (base.OnTpuKeyDown(tpuKey))
		{
			return true;
		}
		switch (tpuKey.KeyData)
		{
		case enumKeys.Up:
			// Shift with Up or Down jumps to Home or End instead of moving one step.
			if (TpuKeyPressed(enumKeys.Shift))
			{
				m_PropertyGrid.Navigate(PropertyGridNavigationDirection.Home);
			}
			else
			{
				m_PropertyGrid.Navigate(PropertyGridNavigationDirection.Up);
			}
			return true;
		case enumKeys.Down:
			if (TpuKeyPressed(enumKeys.Shift))
			{
				m_PropertyGrid.Navigate(PropertyGridNavigationDirection.End);
			}
			else
			{
				m_PropertyGrid.Navigate(PropertyGridNavigationDirection.Down);
			}
			return true;
		case enumKeys.Left:
			m_PropertyGrid.Navigate(PropertyGridNavigationDirection.Left);
			return true;
		case enumKeys.Right:
			m_PropertyGrid.Navigate(PropertyGridNavigationDirection.Right);
			return true;
		default:
			return false;
		}
	}

	public event Handler<TpuPropertyGrid, ITpuPropertyItem> SelectionChanged
	{
		add
		{
			// The inner grid event is subscribed only when the first handler arrives, so the grid
			// carries no handler while nobody listens.
			if (this.m_SelectionChanged == null || this.m_SelectionChanged.GetInvocationList().Length < 1)
			{
				m_PropertyGrid.SelectionChanged += new Handler<PropertyGrid, ITpuPropertyItem>(m_PropertyGrid_SelectionChanged);
			}
			this.m_SelectionChanged = (Handler<TpuPropertyGrid, ITpuPropertyItem>)Delegate.Combine(this.m_SelectionChanged, value);
		}
		remove
		{
			this.m_SelectionChanged = (Handler<TpuPropertyGrid, ITpuPropertyItem>)Delegate.Remove(this.m_SelectionChanged, value);
			if (this.m_SelectionChanged == null || this.m_SelectionChanged.GetInvocationList().Length < 1)
			{
				// A fresh delegate on the same method and instance compares equal, so this removes
				// the one added above.
				m_PropertyGrid.SelectionChanged -= new Handler<PropertyGrid, ITpuPropertyItem>(m_PropertyGrid_SelectionChanged);
			}
		}
	}

	private void m_PropertyGrid_SelectionChanged(PropertyGrid sender, ITpuPropertyItem selection)
	{
		if (this.m_SelectionChanged != null)
		{
			// Re-raises with this control as sender so subscribers never see the inner grid.
			this.m_SelectionChanged(this, selection);
		}
	}

	public IList<ITpuPropertyItem> Items => m_PropertyGrid.Items;

	protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
	{
		base.DoDrawGraphics(e, rcClient);
		// One pixel off width and height keeps lines the grid draws at the right and bottom edges
		// inside the client area.
		rcClient.Width--;
		rcClient.Height--;
		m_PropertyGrid.DoPaintGrid(e.Graphics, rcClient);
	}

	public bool AlwaysShowCursor
	{
		get
		{
			return m_PropertyGrid.AlwaysShowCursor;
		}
		set
		{
			m_PropertyGrid.AlwaysShowCursor = value;
		}
	}

	public bool ShowTypeColumn
	{
		get
		{
			return m_PropertyGrid.ShowTypeColumn;
		}
		set
		{
			m_PropertyGrid.ShowTypeColumn = value;
		}
	}

	public bool Border
	{
		get
		{
			return m_PropertyGrid.Border;
		}
		set
		{
			m_PropertyGrid.Border = value;
		}
	}

	public ITpuPropertyItem Selection => m_PropertyGrid.Selection;

	public event Handler<TpuPropertyGrid, ITpuPropertyItem> OnEnter;

	public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
	{
		if (base.OnTpuKeyChar(tpuKey))
		{
			return true;
		}
		// Enter is consumed while enabled even with no OnEnter handler, and a handler exception is
		// logged rather than passed up to the key dispatch.
		if (tpuKey.KeyData == enumKeys.Enter && base.Enabled)
		{
			try
			{
				if (this.OnEnter != null)
				{
					this.OnEnter(this, Selection);
				}
			}
			catch (Exception exception)
			{
				Log.Exception(exception);
			}
			return true;
		}
		return false;
	}

	public void SelectRoot()
	{
		m_PropertyGrid.SelectRoot();
	}

	public override Font Font
	{
		get
		{
			return base.Font;
		}
		set
		{
			base.Font = value;
			// Passes the font on so the grid draws its rows with the same font; the base
			// constructor sets the font before the grid exists.
			if (m_PropertyGrid != null)
			{
				m_PropertyGrid.Font = value;
			}
		}
	}
}
