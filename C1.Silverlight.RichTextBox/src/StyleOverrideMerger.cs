/*
 * Merges the styles from several style overrides into one sequence of non-overlapping styled
 * ranges. Each override's ranges are wrapped in a RangeStyleEnumerator that walks their start and
 * end pointers in turn. GetStyles sweeps a position forward to the nearest pending boundary among
 * all overrides. For each piece it combines the styles of the ranges that cover that piece.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal class StyleOverrideMerger : IStyleOverride
    {
        private IEnumerable<IStyleOverride> _overrides;

        public StyleOverrideMerger(IEnumerable<IStyleOverride> overrides)
        {
            _overrides = overrides;
        }

        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            // The single MoveNext call on each enumerator places it on the start of its first
            // range, and Where drops any override that yields no ranges.
            List<RangeStyleEnumerator> enumerators = new List<RangeStyleEnumerator>(
                _overrides.Select(o => new RangeStyleEnumerator(o.GetStyles(range))).Where(e => e.MoveNext()));

            C1TextPointer pos = range.Start;
            while (pos < range.End && enumerators.Count > 0)
            {
                // Min uses CompareTo, so this is the override whose next boundary is nearest.
                RangeStyleEnumerator e = enumerators.Min();
                // If the boundary equals pos, the piece would be empty, so the enumerator is only
                // advanced.
                if (e.Current > pos)
                {
                    // Suppose A styles [0,10) bold and B styles [5,15) italic. After A moves to
                    // its end at 10, the sweep emits [0,5) bold, then [5,10) bold plus italic,
                    // then [10,15) italic.
                    C1TextElementStyle style = enumerators.Aggregate<RangeStyleEnumerator, C1TextElementStyle>(new C1TextElementStyle(), 
                        (accum, e1) => { accum.Add(e1.CurrentStyle); return accum; });
                    if (style.Count > 0)
                    {
                        yield return new C1RangeStyle(new C1TextRange(pos, e.Current), style);
                    }
                    pos = e.Current;
                }

                // Stepping past an end fetches the next range; once none remain, the enumerator
                // leaves the sweep.
                if (!e.MoveNext())
                {
                    enumerators.Remove(e);
                }
            }
        }

        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;

        /// <summary>
        /// Exposes a sequence of ranges as alternating start and end pointers.
        /// </summary>
        private class RangeStyleEnumerator : IComparable<RangeStyleEnumerator>, IEnumerator<C1TextPointer>
        {
            IEnumerable<C1RangeStyle> enumerable;
            IEnumerator<C1RangeStyle> enumerator;

            /// <summary>
            /// True when Current is the end of the current range, so positions before it lie inside
            /// that range.
            /// </summary>
            bool isInside;

            public RangeStyleEnumerator(IEnumerable<C1RangeStyle> enumerable)
            {
                this.enumerable = enumerable;
                Reset();
            }

            #region IEnumerator<C1TextPointer> Members

            public C1TextPointer Current
            {
                get
                {
                    return isInside ? enumerator.Current.Range.End : enumerator.Current.Range.Start;
                }
            }

            public C1TextElementStyle CurrentStyle
            {
                get
                { 
                    return isInside ? enumerator.Current.Style : new C1TextElementStyle();
                }
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return Current; }
            }

            /// <summary>
            /// Moving from an end fetches the next range's start. Moving from a start only flips to
            /// that range's end.
            /// </summary>
            public bool MoveNext()
            {
                if (isInside)
                {
                    isInside = false;
                    return enumerator.MoveNext();
                }
                else
                {
                    isInside = true;
                    return true;
                }
            }

            public void Reset()
            {
                enumerator = enumerable.GetEnumerator();
                // Starting inside makes the first MoveNext fetch the first range.
                isInside = true;
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            #endregion

            #region IComparable<RangeStyleEnumerator> Members

            public int CompareTo(RangeStyleEnumerator other)
            {
                return Current.CompareTo(other.Current);
            }

            #endregion
        }
    }
}
