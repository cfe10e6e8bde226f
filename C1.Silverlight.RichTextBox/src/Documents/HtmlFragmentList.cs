using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a collection of <see cref="HtmlFragment"/>
    /// </summary>
    public class HtmlFragmentList : List<HtmlFragment>
    { }
}
