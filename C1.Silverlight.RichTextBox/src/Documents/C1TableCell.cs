using System;
using System.Windows;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// TableCell
    /// </summary>
    public class C1TableCell : C1Block
    {
        /// <summary>
        /// Get Blocks
        /// </summary>
        public ProxyCollection<C1Block> Blocks
        {
            get
            {
                // A new wrapper is made on each get, so it should not be compared by identity
                // across calls.
                return new ProxyCollection<C1Block>(Children);
            }
        }

        /// <summary>
        /// Test whether subobject is met the criteria
        /// </summary>
        public override bool IsValidChild(Type type)
        {
            // Only block elements are allowed as cell content; inline elements are rejected.
            return typeof(C1Block).IsAssignableFrom(type);
        }

        /// <summary>
        /// Add block
        /// </summary>
        public void Add(C1Block block)
        {
            Children.Add(block);
        }

        /// <summary>
        /// Identifies the ColumnSpan dependency property.
        /// </summary>
        public static readonly StyleProperty ColumnSpanProperty = new StyleProperty(
            1,
            delegate(object v) { return Math.Max((int)v, 1); },
            null,
            false,
            true);
        /// <summary>
        /// Gets or sets the ColumnSpan property
        /// </summary>
        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            set { SetValue<int>(ColumnSpanProperty, value); }
        }

        /// <summary>
        /// Identifies the RowSpan dependency property.
        /// </summary>
        public static readonly StyleProperty RowSpanProperty = new StyleProperty(
            1,
            delegate(object v) { return Math.Max((int)v, 1); },
            null,
            false,
            true);
        /// <summary>
        /// Gets or sets the RowSpan property
        /// </summary>
        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            set { SetValue<int>(RowSpanProperty, value); }
        }
    }
}
