/*
 * Walks a list of range styles in document order to split text into consecutive runs, each
 * carrying one style or none. Skip gives a cursor that starts later in the same shared list.
 * NextRangeStyle then returns the run that begins at a given position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using C1.Silverlight;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;


namespace C1.Silverlight.RichTextBox
{
    internal class DrawContext
    {
        List<C1RangeStyle> _styles;
        /// <summary>
        /// Index of the first style still worth checking; Skip creates new contexts rather than
        /// changing this one.
        /// </summary>
        int _index;

        public DrawContext(IEnumerable<C1RangeStyle> styles)
        {
            _styles = styles.ToList();
        }

        DrawContext(List<C1RangeStyle> styles, int index)
        {
            _styles = styles;
            _index = index;
        }

        public DrawContext Skip(C1TextPointer position)
        {
            int i = _index;
            // Uses a strict comparison, so a style ending exactly at the position is kept here;
            // NextRangeStyle then passes over it.
            while (i < _styles.Count && _styles[i].Range.End < position)
                i++;

            return new DrawContext(_styles, i);
        }

        public C1RangeStyle NextRangeStyle(C1TextPointer position)
        {
            // Retrieve style endings between position && position.Element.ContentEnd
            for (int i = _index; i < _styles.Count; i++)
            {
                C1RangeStyle rangeStyle = _styles[i];
                // If the position falls before the next style, the gap gets no style: with a style
                // over 5–10 and position 3, the run is 3–5.
                if (position < rangeStyle.Range.Start)
                    return new C1RangeStyle(new C1TextRange(position, rangeStyle.Range.Start));

                // If the position is inside the style, the run carries that style up to its end:
                // position 7 gives 7–10.
                if (position < rangeStyle.Range.End)
                    return new C1RangeStyle(new C1TextRange(position, rangeStyle.Range.End), rangeStyle.Style);
            }

            // Return range with default style covering the rest of the document
            return new C1RangeStyle(new C1TextRange(position, position.Element.Root.ContentEnd));
        }
    }
}
