using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox {

    public interface IStyleOverride {

        /// <summary>
        /// Returns the extra styles to apply within the given range; implementers decide which
        /// ranges they affect.
        /// </summary>
        IEnumerable<C1RangeStyle> GetStyles(C1TextRange range);

        /// <summary>
        /// Occurs when underlined styles of text changed.
        /// </summary>
        event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;
    }
}
