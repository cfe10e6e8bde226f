using System;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a span of text with a hyperlink to a web page.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Hyperlink : C1Span
    {
        /// <summary>
        /// Gets or sets a link's navigation destination URI.
        /// </summary>
        public Uri NavigateUri { get; set; }

        /// <summary>
        /// Gets or sets a target window into which the destination for the link is loaded.
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// Creates a new instance of C1TextElement with some properties taken from current C1TextElement.
        /// </summary>
        /// <returns>
        /// New instance of C1TextElement with some properties taken from current C1TextElement.
        /// </returns>
        public override C1TextElement ShallowClone()
        {
            // The cast assumes the base clone returns a C1Hyperlink. The Uri is shared by
            // reference and not copied.
            var hyperlink = base.ShallowClone() as C1Hyperlink;
            hyperlink.NavigateUri = this.NavigateUri;
            hyperlink.TargetName = this.TargetName;
            return hyperlink;
        }
    }
}
