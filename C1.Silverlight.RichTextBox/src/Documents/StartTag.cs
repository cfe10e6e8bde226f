using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Silverlight.RichTextBox.Documents;
using System.Diagnostics;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a start tag in the element hierarchy.
    /// </summary>
    [DebuggerDisplay("StartTag {Element}")]
    public class StartTag : Tag
    {
        ///<summary>
        ///Initializes a new instance of the <see cref="C1.Silverlight.RichTextBox.Documents.StartTag">StartTag</see> class.
        ///</summary>
        ///<param name="element">Document element.</param>
        public StartTag(C1TextElement element)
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
            // Two start tags are equal only when they wrap the same element instance; reference
            // comparison avoids any Equals override on the element.
            StartTag tag = obj as StartTag;
            return tag != null && tag.Element == this.Element;
        }

        ///<summary>
        ///Gets the hash code of this instance.
        ///</summary>
        ///<returns>Hash code of this instance.</returns>
        public override int GetHashCode()
        {
            // Setting the top bit keeps a start tag's hash apart from the end tag of the same
            // element, whose hash is the element hash unchanged. Hashes that already have the top
            // bit set still collide.
            return this.Element.GetHashCode() | unchecked((int)0x80000000);
        }
    }
}
