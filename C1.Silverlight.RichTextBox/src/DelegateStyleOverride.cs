/*
 * Adapts a caller-supplied function to IStyleOverride, so a lambda can supply styles for any text
 * range without writing a dedicated class; each GetStyles call simply forwards the range to that
 * function.
 */
using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal class DelegateStyleOverride : IStyleOverride
    {
        Func<C1TextRange, IEnumerable<C1RangeStyle>> _getStyles;

        public DelegateStyleOverride(Func<C1TextRange, IEnumerable<C1RangeStyle>> getStyles)
        {
            _getStyles = getStyles;
        }

        #region IStyleOverride Members

        public IEnumerable<C1RangeStyle> GetStyles(C1.Silverlight.RichTextBox.Documents.C1TextRange range)
        {
            // Runs the stored function on every call and returns its result directly, without
            // caching it.
            return _getStyles(range);
        }

        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;

        #endregion
    }
}
