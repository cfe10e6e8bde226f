using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents an end tag element in the element hierarchy.
    /// </summary>
    [DebuggerDisplay("EndTag {Element}")]
    public class EndTag : Tag
    {
        ///<summary>
        ///Initializes a new instance of the <see cref="C1.Silverlight.RichTextBox.Documents.EndTag">EndTag</see> class.
        ///</summary>
        ///<param name="element">Document element.</param>
        public EndTag(C1TextElement element)
            : base(element)
        {
        }

        ///<summary>
        ///Specifies whether this instance equals to the specified <see cref="T:System.Object">Object</see>.
        ///</summary>
        ///<param name="obj"><see cref="T:System.Object">Object</see> to compare.</param>
        ///<returns>True if instances are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // An end tag never equals a start tag, even for the same element, because the cast to
            // EndTag fails.
            EndTag tag = obj as EndTag;
            return tag != null && tag.Element == this.Element;
        }

        ///<summary>
        ///Gets the hash code of this instance.
        ///</summary>
        ///<returns>Hash code of this instance.</returns>
        public override int GetHashCode()
        {
            // Left unchanged so that it differs from StartTag, which sets the high bit on the same
            // hash.
            return this.Element.GetHashCode();
        }
    }
}
