using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a span document element.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Inlines")]
    public class C1Span : C1Inline
    {
        public ProxyCollection<C1Inline> Inlines
        {
            get
            {
                // A new proxy over the live Children is created on each access, so changes made
                // through it go straight into this span.
                return new ProxyCollection<C1Inline>(this.Children);
            }
        }

        ///<summary>
        ///Specifies whether the span contains the given document element.
        ///</summary>
        ///<param name="type">Document element to check.</param>
        ///<returns>True if the element can be added; otherwise false.</returns>
        public override bool IsValidChild(Type type)
        {
            // Only C1Inline types and their subclasses are accepted, which matches the Inlines
            // content property.
            return typeof(C1Inline).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a new inline element to the span.
        /// </summary>
        /// <param name="inline">Inline element to add.</param>
        public void Add(C1Inline inline)
        {
            // Goes through Children directly; IsValidChild is not called here.
            this.Children.Add(inline);
        }
    }
}
