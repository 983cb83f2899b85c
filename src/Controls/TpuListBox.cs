/*
 * A one-line selector control that shows a single item of its list between a left and a right
 * arrow button, and steps through the list with Left/Right keys or clicks on those buttons. The
 * cursor index m_nCursor is the shared state: Cursor, SelectTag, SelectedText, SelectNext,
 * SelectPrevious and SetEnumSelection move it, and most of them repaint and raise OnCursorChanged
 * after a change. Items come from AddFrom, which uses each object's ToString as text and the
 * object as Tag, or from FillEnumEntries, which stores the FieldInfo of each enum constant as Tag.
 * TagEquals lets a plain enum value match such a FieldInfo tag. Drawing reads the cursor to grey
 * out the arrow at either end of the list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Drawing;
using DRAVEVIO.Robotics.Paint.Resources;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
  public class TpuListBox : TpuControlBase
  {
    public delegate void TpuListBox_OnCursorChanged(int cursor);
    public event TpuListBox_OnCursorChanged OnCursorChanged;
    public event EventHandler<TpuListBox,int> OnEnter;
    
    private List<TpuListBoxItem> m_lstItems;
    public List<TpuListBoxItem> Items { get { return m_lstItems; } }
    /// <summary>
    /// Not kept in range when Items is edited directly, so readers such as SelectedItem,
    /// SelectedText and DoDrawGraphics check bounds themselves.
    /// </summary>
    protected int m_nCursor;

    public class TpuListBoxItem : IComparable
    {
      public object Tag;
      protected string m_strText;
      protected int m_nImageIndex;
      public string Text { get { return this.m_strText; } set { this.m_strText = value; } }
      public int ImageIndex { get { return this.m_nImageIndex; } set { this.m_nImageIndex = value; } }
      
      public TpuListBoxItem() : this("",null){ }
      public TpuListBoxItem(string text) : this(text, null) { }
      /// <summary>
      /// contruct from string
      /// </summary>
      /// <param name="text"></param>
      public TpuListBoxItem(string text, object tag)
      {
        this.m_nImageIndex = -1;
        m_strText = text;
        Tag = tag;
      }

      int IComparable.CompareTo(object other)
      {
        // Ordering is by Text, which is what Sort relies on; any non-item compares as greater than
        // this item.
        if (other is TpuListBoxItem)
          return Text.CompareTo(((TpuListBoxItem)other).Text);
        return -1;
      }
    }

    public int Cursor
    {
      /// <summary>
      /// current index
      /// </summary>
      get { return this.m_nCursor; }
      /// <summary>
      /// set current index
      /// </summary>
      set
      {
        if (m_lstItems == null)		// protect against array empty
          return;

        // An out-of-range value resets to 0 and still repaints and fires, even if the cursor was
        // already 0. For example, with 3 items both Cursor = 7 and Cursor = -1 give 0. With an
        // empty list, every value gives 0.
        if (value < 0 || value >= m_lstItems.Count)
        {
          this.m_nCursor = 0;
          TpuInvalidate();
          FireCursorChanged();
          return;
        }
        // Setting the current value raises no OnCursorChanged.
        if (m_nCursor == value)
          return;
        m_nCursor = value;
        TpuInvalidate();
        FireCursorChanged();
      }
    }

    public TpuListBoxItem SelectedItem
    {
      get
      {
        // Returns null, for example, for an empty list with the cursor at 0.
        if (
          m_nCursor < 0 ||
          m_nCursor >= m_lstItems.Count)
          return null;
        else
          return m_lstItems[m_nCursor];
      }
    }
    /// <summary>
    /// select entry with Tag returned from accessor of same
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public int SelectTag(object tag)
    {
      // A null tag never matches. The first matching item wins, and going through Cursor means the
      // event fires only if the index changes.
      if (tag == null)
        return -1;
      for (int i = 0; i < m_lstItems.Count; i++)
      {
        if (TagEquals(m_lstItems[i].Tag, tag))
        {
          Cursor = i;
          return i;
        }
      }
      return -1;
    }

    [DefaultValue("")]
    public string SelectedText
    {
      get
      {
        if (
          m_nCursor < 0 ||
          m_nCursor >= m_lstItems.Count)
          return "";
        else
          return m_lstItems[m_nCursor].Text;
      }
      set
      {
        for (int i = 0; i < this.m_lstItems.Count; i++)
        {
          // The match is ordinal and ignores case. If nothing matches, the cursor stays where it
          // is.
          if (m_lstItems[i].Text.Equals(value, StringComparison.OrdinalIgnoreCase))
          {
            Cursor = i;
            Invalidate();
            return;
          }
        }
      }
    }

    public TpuListBox() : base()
    {
      try
      {
        m_lstItems = new List<TpuListBoxItem>();
        m_nCursor = 0;
        m_bTpuCanFocus = true;
      }
      catch { }
    }

    protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
    {
      try
      {
        base.DoDrawGraphics(e, rcClient);
        Graphics g = e.Graphics;

        // The rectangle is shrunk by one pixel because DrawRectangle covers Width+1 by Height+1
        // pixels, and the border would otherwise be clipped.
        rcClient.Width -= 1;
        rcClient.Height -= 1;

        // Without a skin, only a white box with a black border is drawn: no arrows, text or focus
        // frame.
        if (m_Skin == null)
        {
          g.FillRectangle(GdiProxy.WhiteBrush, rcClient);
          g.DrawRectangle(GdiProxy.BlackPen, rcClient);
          return;
        }
        else
        {
          if (Enabled)
            g.FillRectangle(m_Skin.GetBackground(false,m_bTpuFocused), rcClient);
          else
            g.FillRectangle(m_Skin.Controls.BackgroundBrushDisabled, rcClient);
          g.DrawRectangle(m_Skin.RoundingPen, rcClient);
        }

        // Each arrow button is a square as wide as the control is high, one at the left edge and
        // one at the right edge.
        Rectangle rcButtons = rcClient;
        rcButtons.Width = rcButtons.Height;

        g.DrawRectangle(m_Skin.RoundingPen, rcButtons);
        if (this.m_nCursor > 0 && this.m_lstItems.Count > 0)
          DrawArrow(g, rcButtons, enumArrow.Left, 5, GdiProxy.BlackBrush);	// draw left arrow
        else
          DrawArrow(g, rcButtons, enumArrow.Left, 5, GdiProxy.GrayBrush);	// draw left arrow

        rcButtons.X = rcClient.Right - rcButtons.Height;
        g.DrawRectangle(m_Skin.RoundingPen, rcButtons);
        // For example, with 3 items and the cursor at 2, the right arrow is grey.
        if (this.m_nCursor < (this.m_lstItems.Count - 1) && this.m_lstItems.Count > 0)
          DrawArrow(g, rcButtons, enumArrow.Right, 5, GdiProxy.BlackBrush);	// draw right arrow
        else
          DrawArrow(g, rcButtons, enumArrow.Right, 5, GdiProxy.GrayBrush);	// draw right arrow

        // The text area lies between the two buttons. For a 200x30 control, rcClient is 199x29, so
        // the text starts at X=29 and is 200-58=142 wide.
        Rectangle rcText = this.ClientRectangle;		// client rectangle in control
        rcText.X = rcClient.Left + rcClient.Height;		// left margin
        rcText.Width -= rcClient.Height << 1;			// right margin

        if (m_lstItems == null)		// protect against array empty
          return;

        if (m_nCursor >= m_lstItems.Count)		// protect against index overflow
          return;

        try
        {
          TpuListBoxItem item = this.m_lstItems[this.m_nCursor];
          if (item != null && item.Text.Length > 0)
          {
            SizeF sz = g.MeasureString(item.Text, this.Font);
            // Text shorter than the area is centred vertically. For example, with an area 30 high
            // and text 14 high, Y moves down by 8 and the height becomes 14.
            if ((rcText.Height - sz.Height) / 2 > 0)
            {
              rcText.Y += (rcText.Height - (int)sz.Height) / 2;
              rcText.Height = (int)sz.Height;
            }
            rcText.X += 2;
            rcText.Width -= 2;
            g.DrawString(item.Text, this.Font, GdiProxy.BlackBrush, rcText);
          }
        }
        catch { }
        // The focus frame surrounds the whole control, not just the text area.
        if (m_bTpuFocused)
        {
          rcText = this.ClientRectangle;
          rcText.Height -= 1;
          rcText.Width -= 1;
          if (this.Enabled)
            g.DrawRectangle(m_Skin.GetRounding(false, m_bTpuFocused),rcText);
        }
      }
      catch { }
    }

    public event EventHandler<TpuListBox,bool> OnSelectNext;
    public event EventHandler<TpuListBox, bool> OnSelectPrevious;

    /// <summary>
    /// advance to next item in list
    /// </summary>
    /// <returns></returns>
    public bool SelectNext()
    {
      // At the last item, the cursor is only clamped and OnSelectNext gets false; OnCursorChanged
      // is not raised. For example, with 3 items and the cursor at 2, this returns false. With an
      // empty list, the cursor becomes -1 and is then set to 0.
      if (m_nCursor + 1 >= this.m_lstItems.Count) 
      {
        if (m_nCursor >= this.m_lstItems.Count)
          m_nCursor = this.m_lstItems.Count - 1;
        if (m_nCursor < 0)
          m_nCursor = 0;
        if (OnSelectNext != null)
          OnSelectNext(this, false);
        return false;
      }
      m_nCursor++;
      if (m_nCursor >= this.m_lstItems.Count)
        m_nCursor = this.m_lstItems.Count - 1;
      if (m_nCursor < 0)
        m_nCursor = 0;
      TpuInvalidate();
      FireCursorChanged();
      // OnSelectNext(true) is raised after OnCursorChanged, so its handlers see the new cursor.
      if (OnSelectNext != null)
        OnSelectNext(this, true);
      return true;
    }

    /// <summary>
    /// go to previous item in list
    /// </summary>
    /// <returns></returns>
    public bool SelectPrevious()
    {
      // At index 0 nothing moves, and OnSelectPrevious gets false.
      if (this.m_nCursor < 1) 
      {
        if (m_nCursor < 0)
          m_nCursor = 0;
        if (OnSelectPrevious != null)
          OnSelectPrevious(this, false);
        return false;
      }
      m_nCursor--;
      // A cursor left beyond the end by removing items is pulled back to the last item. For
      // example, with 3 items, a cursor of 7 becomes 6 and then 2.
      if (m_nCursor >= this.m_lstItems.Count)
        m_nCursor = this.m_lstItems.Count - 1;
      if (m_nCursor < 0)
        m_nCursor = 0;
      TpuInvalidate();
      FireCursorChanged();
      if (OnSelectPrevious != null)
        OnSelectPrevious(this, true);
      return true;
    }

    public override bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
    {
      if (m_lstItems == null)		// protect against array empty
        return base.OnTpuKeyDown(tpuKey);

      if (!Enabled)
        return false;

      // Left, Right and Enter report the key as handled even when the step fails at an end of the
      // list. Enter passes the current index to OnEnter.
      switch (tpuKey.KeyData)
      {
        case enumKeys.Left:
          SelectPrevious();
          return true;
        case enumKeys.Right:
          SelectNext();
          return true;
        case enumKeys.Enter:
          if (OnEnter != null)
            OnEnter(this, m_nCursor);
          return true;
        default:
          return base.OnTpuKeyDown(tpuKey);
      }
    }

    protected override void OnClick(System.EventArgs e)
    {
      try
      {
        if (!Enabled)
          return;
        base.OnClick(e);
        // The mouse position is read when the handler runs and converted to client coordinates.
        Point pt = PointToClient(System.Windows.Forms.Control.MousePosition);
        if (
          pt.X < this.ClientRectangle.Left ||
          pt.X > this.ClientRectangle.Right ||
          pt.Y < this.ClientRectangle.Top ||
          pt.Y > this.ClientRectangle.Bottom)
          return;

          // The hit zones are the button squares less 2 pixels. For example, with a height of 30,
          // X < 28 steps back, X > Right-28 steps forward, and a click in the middle does nothing.
          if (pt.X < this.ClientRectangle.Left + this.ClientRectangle.Height - 2)
        SelectPrevious();

      if (pt.X > this.ClientRectangle.Right - (this.ClientRectangle.Height - 2))
        SelectNext();
}
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    protected override void OnDoubleClick(System.EventArgs e)
    {
      // A double click is handled as one more click, so it steps once more in the clicked
      // direction.
      OnClick(e);
      base.OnDoubleClick(e);
    }

    public void Sort()
    {
      // The cursor index is not moved, so after sorting the same index can show a different item.
      m_lstItems.Sort();
      TpuInvalidate();
    }

    public void FillEnumEntries(Type typeEnum, Resources.Resources resources)
    {
      if (!typeEnum.IsEnum)
        throw new Exception("Invalid argument: enum type required");
      FieldInfo[] fieldInfo = typeEnum.GetFields();
      string text;
      foreach (FieldInfo value in fieldInfo)
      {
        // The Literal filter keeps only the enum constants and skips the instance field that holds
        // the underlying value.
        if ((value.Attributes & FieldAttributes.Literal) != 0)
        {
          text = string.Empty;
          if (resources != null)
            text = resources.GetString(value.DeclaringType.FullName + "." + value.Name);
          if (text.Length < 1)
            text = value.Name;
          // The Tag holds the FieldInfo, not the enum value; Tag based selection takes either.
          m_lstItems.Add(new TpuListBoxItem(text, value));
        }
      }
    }

    /// <summary>
    /// An enum value matches the FieldInfo that FillEnumEntries put in the Tag.
    /// </summary>
    private static bool TagEquals(object tag, object value)
    {
      FieldInfo fieldInfo = tag as FieldInfo;
      // Only when the tag is a FieldInfo and the value is an enum is the constant's value read for
      // comparison. Otherwise plain Equals is used, and a null tag never matches.
      if (fieldInfo != null && value is Enum)
        tag = fieldInfo.GetValue(null);
      return tag != null && tag.Equals(value);
    }

    public T GetEnumEntry<T>(int index)
    {
      // A null item throws here. The list indexer throws on its own for an invalid index.
      TpuListBoxItem item = this.Items[index];
      if (item == null)
        throw new Exception("index is out of range");

      FieldInfo fieldInfo = item.Tag as FieldInfo;
      if (fieldInfo == null)
        throw new Exception("index is not an enum type");
      // The conversion goes through the constant name, so T must be the enum type the list was
      // filled from.
      return (T)Enum.Parse(typeof(T), fieldInfo.Name, false);
    }

    public T GetEntryTag<T>(int index)
    {
      // The cast throws if the tag is not a T.
      return (T)m_lstItems[index].Tag;
    }

    public string GetEntry(int index)
    {
      return m_lstItems[index].Text;
    }

    public int SetEnumSelection(object value)
    {
      int nIndex = -1;
      for (int i = 0; i < m_lstItems.Count; i++)
      {
        // Matching works like SelectTag, but the cursor field is set directly, so out-of-range
        // handling in Cursor is bypassed and the event fires before the repaint.
        if (TagEquals(m_lstItems[i].Tag, value))
        {
          nIndex = i; break;
        }
      }
      if (nIndex == -1)
        return -1;

      if (nIndex == m_nCursor)
        return nIndex;

      m_nCursor = nIndex;
      FireCursorChanged();
      TpuInvalidate();
      return m_nCursor;
    }

    public void AddFrom(IEnumerable list)
    {
      try
      {
        // Items are appended after the existing ones. An element whose ToString throws is logged
        // and stops the loop, and the items already added stay in the list.
        if (list == null)
          return;
        IEnumerator e = list.GetEnumerator();
        if (e == null)
          return;
        while (e.MoveNext())
        {
          TpuListBoxItem item = new TpuListBoxItem(e.Current.ToString(), e.Current);
          m_lstItems.Add(item);
        }
        TpuInvalidate();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private void FireCursorChanged()
    {
      try
      {
        // Handler exceptions are logged and not passed on, so the step that moved the cursor still
        // completes.
        if (OnCursorChanged != null)
          OnCursorChanged(m_nCursor);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }
  }
}
