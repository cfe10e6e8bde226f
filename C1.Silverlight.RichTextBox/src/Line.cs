/*
 * Lays out one visual row of a TextElementView as an ordered list of LineFragments, and links that
 * row to its neighbours through Next and Previous. Layout code appends fragments with Add, and
 * Break then trims the row back to its last line-break opportunity. Any change marks height and
 * baseline dirty, and they are recomputed on next read. Screen position comes from the parent
 * view's origin plus relative offsets and text alignment. Hit testing walks the fragments left to
 * right to map a point to a text pointer or element.
 */
using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;
using System.Linq;
using System.Globalization;
using System.Windows;

namespace C1.Silverlight.RichTextBox
{
  internal class Line
  {
    public C1TextPointer Start
    {
      get
      {
        // Expects at least one fragment; an empty Fragments list makes this index fail.
        return new C1TextPointer(Fragments[0].Element, Fragments[0].Start);
      }
    }

    public C1TextPointer End
    {
      get
      {
        return new C1TextPointer(
          Fragments[Fragments.Count - 1].Element,
          Fragments[Fragments.Count - 1].End,
          LogicalDirection.Backward);
      }
    }

    public C1TextPointer LastCaretPosition
    {
      get
      {
        // When the row ends in a newline, the caret may not sit after it, so the last caret
        // position is one symbol earlier.
        if (!Equals(End.PreviousSymbol, '\n'))
        {
          return End;
        }
        return End.GetPositionAtOffset(-1);  
      }
    }

    public TextElementView Parent { get; private set; }

    public List<LineFragment> Fragments = new List<LineFragment>();

    private float _height;
    private float _baseline;
    /// <summary>
    /// Set by Add and Remove and cleared by the Height and Baseline getters, so a run of edits
    /// costs one recomputation.
    /// </summary>
    private bool _dirtyHeight;

    private Line _next;
    private Line _previous;

    public float RelativeTop;
    public float RelativeLeft;

    public Line(TextElementView parent)
    {
      Parent = parent;
    }

    public Line Next
    {
      get
      {
        return _next;
      }
      set
      {
        _next = value;
        // The check that the back link is not already this stops the Next and Previous setters
        // from calling each other forever.
        if (
          _next != null && 
          _next.Previous != this)
        {
          _next.Previous = this;
        }
      }
    }

    public Line Previous
    {
      get
      {
        return _previous;
      }
      set
      {
        _previous = value;
        if (
          _previous != null && 
          _previous.Next != this)
        {
          _previous.Next = this;
        }
      }
    }

    public float Top
    {
      get
      {
        return (float)Parent.Origin.Y + RelativeTop;
      }
    }

    public float Left
    {
      get
      {
        float containerX = 0;
        switch (Parent.Element.GetValue<C1TextAlignment>(C1.Silverlight.RichTextBox.Documents.C1Block.TextAlignmentProperty))
        {
          case C1TextAlignment.Right:
            containerX = (float)Parent.Origin.X + Parent.ContainerSize.Width - Width;
            break;
          case C1TextAlignment.Center:
            containerX = (float)Parent.Origin.X + (Parent.ContainerSize.Width - Width ) / 2;
            break;
          case C1TextAlignment.Left:
            containerX = (float)Parent.Origin.X;
            break;
        }
        // Alignments without a case leave containerX at 0, and Math.Max lifts it to the origin.
        // For example, right alignment with origin 10, container 200 and width 250 gives -40,
        // which is clamped to 10, so an overwide row never starts left of the container.
        return Math.Max(containerX, (float)Parent.Origin.X) + RelativeLeft;
      }
    }

    public float Height
    {
      get
      {
        if (_dirtyHeight)
        {
          _dirtyHeight = false;
          UpdateHeightAndBaseline();
        }
        return _height;
      }
    }

    public float XHeight
    {
      get
      {
        var elem = Parent.Element;
        return (float)elem.FontSize * TextHelper.GetFontFamilyInfo(elem.FontFamilyCode).XHeight;
      }
    }


    public float Width
    {
      get
      {
        var result = RelativeLeft;
        // Walking from the end, fragments up to and including the last one with non-zero Width add
        // only Width, and earlier ones add TotalWidth. For fragments with TotalWidth/Width of
        // 30/30, 20/15 and 5/0, the result is 0 + 15 + 30 plus RelativeLeft.
        bool trailing = true;
        for (int i = Fragments.Count - 1; i >= 0; i--)
        {
          var fragment = Fragments[i];
          result += trailing ? fragment.Width : fragment.TotalWidth;
          trailing = trailing && fragment.Width == 0;
        }
        return result;
      }
    }

    public float TotalWidth
    {
      get
      {
        return Fragments.Sum(f => f.TotalWidth);
      }
    }

    public float Baseline
    {
      get
      {
        if (_dirtyHeight)
        {
          _dirtyHeight = false;
          UpdateHeightAndBaseline();
        }
        return _baseline;
      }
    }

    public void Add(LineFragment fragment)
    {
      Fragments.Add(fragment);
      fragment.Parent = this;
      _dirtyHeight = true;
    }

    public void Remove(int start)
    {
      Fragments.RemoveRange(start, Fragments.Count - start);
      _dirtyHeight = true;
    }

    //find line-break point
    //if line break point is on element boundary, remove the fragments after it from current one.
    public void Break()
    {
      for (int i = Fragments.Count - 1; i >= 0; i--)
      {
        var fragment = Fragments[i];
        //search on symbol level
        if (fragment.Element is C1Run)
        {
          var current = fragment.Element as C1Run;
          // Each j is a candidate break between symbols j-1 and j. The fragment keeps Start..j-1,
          // so j never reaches Start and a fragment is never emptied here.
          for (int j = fragment.End - 1; j > fragment.Start; j--)
          {
            if (IsLineBreakOpportunity(current.Text[j - 1], current.Text[j]))
            {
              fragment.Remove(j);
              Remove(i + 1);
              return;
            }
          }
        }

        //search on element level
        if (i > 0 && IsLineBreakOpportunity(Fragments[i - 1], fragment))
        {
          Remove(i);
          return;
        }
      }
      //break line
      LineFragment last = this.Fragments[this.Fragments.Count - 1];
      // With no break opportunity anywhere, the row gives up its final symbol so layout still
      // makes progress. A lone one-symbol fragment is left as is. A final fragment of exactly one
      // symbol is dropped whole rather than emptied.
      if (Fragments.Count > 1 || last.End - last.Start > 1)
      {
        if (last.End == last.Start + 1)
        {
          Remove(this.Fragments.Count - 1);
          return;
        }
        last.Remove(last.End - 1);
      }
    }

    public C1TextPointer GetPositionFromPoint(Point point)
    {
      float x = this.Left;
      foreach (LineFragment fragment in this.Fragments)
      {
        // The first fragment whose right edge reaches the point is chosen. The last fragment also
        // catches points beyond the row's end.
        if (fragment.TotalWidth + x >= point.X || fragment == this.Fragments.Last())
        {
          C1TextPointer position;
          if (fragment.Element is C1Run)
          {
            if (fragment.TotalWidth + x < point.X)
            {
              position = this.LastCaretPosition;
            }
            else
            {
              C1Run run = fragment.Element as C1Run;
              C1TextPointer pos = FindClosest(run, point.X - x, fragment.Start, fragment.End);
              // The result is clamped so a click never lands after a trailing newline.
              position = pos > this.LastCaretPosition ? this.LastCaretPosition : pos;
            }
          }
          else
          {
            // Non-run fragments hand hit testing to their own view.
            position =
              Parent.ViewManager.GetView(fragment.Element).GetPositionFromPoint(point);
          }
          return position;
        }
        else
        {
          x += fragment.TotalWidth;
        }
      }
      return LastCaretPosition;
    }


    //get element under point
    public C1TextElement GetElementFromPoint(Point point)
    {
      if (Fragments.Count == 0)
				return Parent.Element;
      int index = Algorithms.FindValue(Fragments, f => f.Left, f => f.Left + f.Width, point.X);
      if (index < 0 || index >= Fragments.Count)
				return Parent.Element;
      var fragment = Fragments[index];
      // A miss on the fragment's vertical extent also falls back to the containing element.
      if (point.Y < fragment.Top || point.Y > fragment.Top + fragment.Height)
				return Parent.Element;
      TextElementView view = Parent.ViewManager.GetView(fragment.Element);
      if (view == null)
        return fragment.Element;
      return view.GetElementFromPoint(point);
    }

    public LineFragment FindFragment(C1TextPointer position)
    {
			// Returns the first fragment ending at or after the position, and otherwise the last
			// fragment.
			return this.Fragments.FirstOrDefault(f => position <= f.EndPosition) ?? Fragments.Last();
    }

    private void UpdateHeightAndBaseline()
    {
      _height = _baseline = 0;
      // _baseline is the ascent and _height - _baseline the descent. The fragment's ascent and
      // descent are merged after shifting it up by offset. For example, a row with baseline 10 and
      // height 14 plus a fragment with baseline 12, height 16 and offset 0 gives baseline 12 and
      // height 12 + max(4, 4) = 16.
      Action<LineFragment, float> update =
        (fragment, offset) =>
        {
          var baseline = Math.Max(_baseline, fragment.Baseline - offset);
          _height = baseline + Math.Max(_height - _baseline, fragment.Height - fragment.Baseline + offset);
          _baseline = baseline;
        };
      foreach (LineFragment fragment in this.Fragments)
      {
        switch (fragment.Element.VerticalAlignment)
        {
          case C1VerticalAlignment.Baseline:
            update(fragment, 0);
            break;
          case C1VerticalAlignment.Bottom:
            // Bottom-aligned fragments grow only the ascent by their excess height, keeping the
            // descent.
            float delta = Math.Max(fragment.Height - _height, 0);
            _baseline += delta;
            _height += delta;
            break;
          case C1VerticalAlignment.Top:
            _height = Math.Max(_height, fragment.Height);
            break;
          case C1VerticalAlignment.Middle:
            var xheight = fragment.Parent.XHeight;
            // Middle centres the fragment half an x-height above the baseline. fragment.Parent is
            // this Line, so the x-height comes from the row's parent element.
            var baseline = Math.Max(_baseline, fragment.Height / 2 + xheight / 2);
            _height = baseline + Math.Max(_height - _baseline, fragment.Height / 2 - xheight / 2);
            _baseline = baseline;
            break;
          case C1VerticalAlignment.Sub:
            // An offset equal to the fragment's own descent lowers it by that much, which doubles
            // its descent.
            update(fragment, fragment.Height - fragment.Baseline);
            break;
          case C1VerticalAlignment.Super:
            // A negative offset raises the fragment by the row's x-height.
            update(fragment, -fragment.Parent.XHeight);
            break;
        }
      }
    }

    private static bool IsLineBreakOpportunity(char a, char b)
    {
      var uca = char.GetUnicodeCategory(a);
      var ucb = char.GetUnicodeCategory(b);
      // A break is allowed after a space unless a space or closing punctuation follows, after a
      // dash unless another dash follows, after closing punctuation, or before opening
      // punctuation.
      return 
        (uca == UnicodeCategory.SpaceSeparator && ucb != UnicodeCategory.SpaceSeparator && ucb != UnicodeCategory.ClosePunctuation) ||
        (uca == UnicodeCategory.DashPunctuation && ucb != UnicodeCategory.DashPunctuation) ||
        uca == UnicodeCategory.ClosePunctuation || ucb == UnicodeCategory.OpenPunctuation;
    }

    private static bool IsLineBreakOpportunity(LineFragment fragment1, LineFragment fragment2)
    {
      var run1 = fragment1.Element as C1Run;
      var run2 = fragment2.Element as C1Run;
      // A boundary next to a non-run element is always breakable; empty text or an empty fragment
      // is not.
      if (run1 == null || run2 == null)
        return true;
      if (string.IsNullOrEmpty(run1.Text) || string.IsNullOrEmpty(run2.Text))
        return false;
      if (fragment1.Start == fragment1.End || fragment2.Start == fragment2.End)
        return false;
      return IsLineBreakOpportunity(run1.Text[fragment1.End - 1], run2.Text[fragment2.Start]);
    }

    private static C1TextPointer FindClosest(C1Run run, double point, int start, int end)
    {
      if (end == start)
      {
        return new C1TextPointer(run, start);
      }
      
      uint code = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
      float fontSize = (float)run.FontSize;
      
      // point is reduced by the distance between successive symbol centres, starting with half the
      // first symbol. With two symbols 10 wide and point 12, it falls to 7, then -3 at index 2, so
      // the result is position 1 with Backward. Point 20 ends at 5, giving position 2 with
      // Forward.
      float prev = TextHelper.Measure(run.Text[start], code, fontSize).Width / 2;
      point -= prev;
      
      int index = start + 1;
      for (; index < end && point >= 0; ++index)
      {
        float width = TextHelper.Measure(run.Text[index], code, fontSize).Width / 2;
        point -= width + prev;
        prev = width;
      }
      return new C1TextPointer(run,
        point >= 0 ?
        index :
        index - 1,
        point < 0 && -point <= prev ? LogicalDirection.Backward : LogicalDirection.Forward);
    }
  }
}
