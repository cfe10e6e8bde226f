/*
 * Holds one laid-out piece of a line: a span of a single element between two text positions, with
 * its measured size. It takes its on-screen position from its parent Line. Its horizontal offset
 * is the sum of the total widths of the fragments before it in the parent's Fragments list. Its
 * vertical offset comes from the element's vertical alignment, measured against the parent line's
 * baseline and x-height. Neither constructor sets Parent, so it must be assigned before Left,
 * RelativeLeft, RelativeTop or Top is read.
 */
using C1.Silverlight.RichTextBox.Documents;
using System;
using System.Linq;
using System.Windows;

namespace C1.Silverlight.RichTextBox
{
    internal class LineFragment
    {
        public Line Parent;
        public TextElementView ChildView;
        public AutoTextPosition StartPosition, EndPosition;
        /// <summary>
        /// Width is TotalWidth minus any trailing whitespace that Remove finds. RelativeLeft uses
        /// TotalWidth, so that whitespace still pushes later fragments right.
        /// </summary>
        public float Width, TotalWidth, Height;
        public bool IsVisible = true, Whitespace, Tab, ForceBreak;

        public LineFragment()
        {
            
        }

        public LineFragment(TextElementView view, Sizef size)
            :this (view, size.Width, size.Height)
        {
        }

        public LineFragment(TextElementView view, float width, float height)
        {
            // Links the child view back to this fragment, and spans the fragment over the whole
            // content of the element.
            view.Parent = this;
            this.StartPosition = new AutoTextPosition(view.Element.ContentStart);
            this.EndPosition = new AutoTextPosition(view.Element.ContentEnd);
            this.ChildView = view;
            this.TotalWidth = this.Width = width;
            this.Height = height;
        }

        public float Left
        {
            get { return Parent.Left + RelativeLeft; }
        }

        public float RelativeLeft
        {
            // Adds up the TotalWidth of every earlier fragment. With earlier widths 10 and 20,
            // this gives 30. The cost grows with the number of fragments before this one.
            get { return Parent.Fragments.TakeWhile(f => f != this).Sum(f => f.TotalWidth); }
        }

        public float Baseline { 
            get 
            {
                // For runs, the baseline is the height scaled by the font family's baseline ratio.
                // Any other element uses its bottom edge as its baseline.
                if (Element is C1Run)
                    return Height * TextHelper.GetFontFamilyInfo(Element.FontFamilyCode).Baseline;
                else
                    return Height;
            } 
        }

        public float XHeight 
        { 
            get 
            { 
                return (float)Element.FontSize * TextHelper.GetFontFamilyInfo(Element.FontFamilyCode).XHeight; 
            } 
        }

        public float RelativeTop
        {
            get 
            {
                if (Element is C1Inline)
                {
                    switch (Element.VerticalAlignment)
                    {
                        case C1VerticalAlignment.Baseline:
                            // Puts both baselines on one line. With a parent baseline of 12 and a
                            // fragment baseline of 9, the top is 3.
                            return Parent.Baseline - this.Baseline;
                        case C1VerticalAlignment.Bottom:
                            return Parent.Height - Height;
                        case C1VerticalAlignment.Top:
                            return 0;
                        case C1VerticalAlignment.Middle:
                            return Parent.Baseline - Parent.XHeight / 2 - Height / 2;
                        case C1VerticalAlignment.Sub:
                            // Lowers the baseline-aligned position by the fragment's descent
                            // (Height - Baseline). With a parent baseline of 12, a height of 10
                            // and a baseline of 8, this gives 12 + 10 - 16 = 6.
                            return Parent.Baseline + Height - 2 * this.Baseline;
                        case C1VerticalAlignment.Super:
                            // Raises the baseline-aligned position by the parent line's x-height.
                            return Parent.Baseline - this.Baseline - Parent.XHeight;
                    }
                }
                else if (ChildView != null)
                {
                    // A non-inline element that has a child view is aligned inside its container
                    // by the difference between the container height and the view's final height.
                    switch (Element.GetValue<C1VerticalAlignment>(C1TextElement.VerticalAlignmentProperty))
                    {
                        case C1VerticalAlignment.Middle:
                            return (ChildView.ContainerSize.Height - ChildView.FinalSize.Height) / 2;
                        case C1VerticalAlignment.Bottom:
                            return ChildView.ContainerSize.Height - ChildView.FinalSize.Height;
                        case C1VerticalAlignment.Top:
                        default:
                            return 0;
                    }
                }

                // Reached by inline alignments that no case above matches, and by non-inline
                // elements that have no child view.
                return 0;
            }
        }

        public float Top
        {
            get { return Parent.Top + RelativeTop; }
        }

        /// <summary>
        /// Cuts the fragment so it ends at offset start within the element. For runs, it subtracts
        /// the width of the text from start to the current End. Width is then reduced further for
        /// whitespace just before start.
        /// </summary>
        public void Remove(int start)
        {
            var r = Element as C1Run;
            if (r != null)
            {
                this.TotalWidth -= TextHelper.Measure(r, start, this.End);
                this.Width = this.TotalWidth;
    
                int spaces = 0;
                // Counts the whitespace characters just before start, without going back past
                // Start.
                while (spaces < start - Start && Char.IsWhiteSpace(r.Text, start - spaces - 1))
                    spaces++;

                if (spaces > 0)
                {
                    uint fontId = TextHelper.PackFont(r.FontFamilyCode, r.FontWeightCode, r.FontStyleCode);
                    float fontSize = (float)r.FontSize;
                    // Each counted whitespace character is measured as one space in the run's
                    // packed font, whatever the actual character is.
                    this.Width -= spaces * TextHelper.Measure(' ', fontId, fontSize).Width;
                }
            }

            // Non-run elements keep their widths unchanged and only move the end position.
            EndPosition = new AutoTextPosition(new C1TextPointer(Element, start));
        }

        public C1TextElement Element { get { return StartPosition.Value.Element; } }

        public int Start { get { return StartPosition.Value.Offset; } }
        public int End { get { return EndPosition.Value.Offset; } }
    }
}
