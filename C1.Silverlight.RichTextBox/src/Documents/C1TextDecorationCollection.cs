using System.Collections.ObjectModel;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A line drawn with text: under, over, through it or at its baseline.
    /// </summary>
    public class C1TextDecoration
    {
        /// <summary>
        /// Initializes a new underline, one pixel wide.
        /// </summary>
        public C1TextDecoration()
            : this(C1TextDecorationLocation.Underline)
        {
        }

        /// <summary>
        /// Initializes a new decoration at the given location, one pixel wide.
        /// </summary>
        /// <param name="location">Where the line is drawn.</param>
        public C1TextDecoration(C1TextDecorationLocation location)
        {
            Location = location;
            Width = 1.0;
            Unit = C1TextDecorationUnit.Pixel;
        }

        /// <summary>
        /// Gets or sets where the line is drawn.
        /// </summary>
        public C1TextDecorationLocation Location { get; set; }

        /// <summary>
        /// Gets or sets the width of the line, in <see cref="Unit"/>.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the unit of <see cref="Width"/>.
        /// </summary>
        public C1TextDecorationUnit Unit { get; set; }

        /// <summary>
        /// Tests whether an object is a decoration with the same location, width and unit.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as C1TextDecoration;
            return other != null && other.Location == Location && other.Width == Width && other.Unit == Unit;
        }

        /// <summary>
        /// Gets the hash code of the decoration.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Location ^ ((int)Unit << 4) ^ Width.GetHashCode();
        }
    }

    /// <summary>
    /// A set of text decorations; two collections holding equal decorations are equal.
    /// </summary>
    public class C1TextDecorationCollection : Collection<C1TextDecoration>
    {
        /// <summary>
        /// Tests whether an object is a collection holding the same decorations, in any order.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as C1TextDecorationCollection;
            return other != null && other.Count == Count && this.All(d => other.Contains(d)) && other.All(d => Contains(d));
        }

        /// <summary>
        /// Gets the hash code of the collection.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var decoration in this)
                hash ^= decoration.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// The common text decorations; each call gives a new collection.
    /// </summary>
    public static class C1TextDecorations
    {
        /// <summary>
        /// Gets a line under the text.
        /// </summary>
        public static C1TextDecorationCollection Underline
        {
            get { return Create(C1TextDecorationLocation.Underline); }
        }

        /// <summary>
        /// Gets a line over the text.
        /// </summary>
        public static C1TextDecorationCollection OverLine
        {
            get { return Create(C1TextDecorationLocation.OverLine); }
        }

        /// <summary>
        /// Gets a line through the text.
        /// </summary>
        public static C1TextDecorationCollection Strikethrough
        {
            get { return Create(C1TextDecorationLocation.Strikethrough); }
        }

        /// <summary>
        /// Gets a line at the baseline of the text.
        /// </summary>
        public static C1TextDecorationCollection Baseline
        {
            get { return Create(C1TextDecorationLocation.Baseline); }
        }

        private static C1TextDecorationCollection Create(C1TextDecorationLocation location)
        {
            return new C1TextDecorationCollection { new C1TextDecoration(location) };
        }
    }
}
