using System;
using System.Windows.Media.Imaging;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a list of elements.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [System.Windows.Markup.ContentProperty("ListItems")]
    public class C1List : C1Block
    {
        /// <summary>
        /// Backing store for the MarkerStyle property.
        /// </summary>
        public static readonly StyleProperty MarkerStyleProperty =
            new StyleProperty(TextMarkerStyle.Disc, true, false);

        /// <summary>
        /// Gets or sets a value that indicates one or more built-in marker styles.
        /// </summary>
        public TextMarkerStyle MarkerStyle
        {
            get { return GetValue<TextMarkerStyle>(MarkerStyleProperty); }
            set { SetValue<TextMarkerStyle>(MarkerStyleProperty, value); }
        }

        /// <summary>
        /// Backing store for the StartIndex property.
        /// </summary>
        public static readonly StyleProperty StartIndexProperty =
            new StyleProperty(1, false, false);

        /// <summary>
        /// Gets or sets the starting ordinal value used in sequence markers for this list.
        /// </summary>
        public int StartIndex
        {
            get { return GetValue<int>(StartIndexProperty); }
            set { SetValue<int>(StartIndexProperty, value); }
        }

        /// <summary>
        /// Backing store for the MarkerImage property.
        /// </summary>
        public static readonly StyleProperty MarkerImageProperty =
            new StyleProperty(null, true, false);

        /// <summary>
        /// Gets or sets the image used as the marker for this list's list items.
        /// </summary>
        public BitmapSource MarkerImage
        {
            get { return GetValue<BitmapSource>(MarkerImageProperty); }
            set { SetValue<BitmapSource>(MarkerImageProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of C1List.
        /// </summary>
        public C1List()
        {
            // The default indent of 40 on the left and 10 below is set here; callers can override
            // it.
            Margin = new System.Windows.Thickness(40, 0, 0, 10);
        }

        /// <summary>
        /// Gets the collector of the list items in a list.
        /// </summary>
        public ProxyCollection<C1ListItem> ListItems
        {
            get
            {
                // A new wrapper over Children is made on each call, so edits through it change
                // Children directly.
                return new ProxyCollection<C1ListItem>(Children);
            }
        }

        /// <summary>
        /// Checks whether the type is a valid child of C1List (inherits from type C1ListItem) or not.
        /// </summary>
        /// <param name="type">The child element.</param>
        /// <returns>
        /// True if child type is a valid (inherits from type C1ListItem). False, if otherwise.
        /// </returns>
        public override bool IsValidChild(Type type)
        {
            // Only C1ListItem and its subclasses are allowed as children.
            return typeof(C1ListItem).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a C1ListItem to the collection of children.
        /// </summary>
        /// <param name="item">C1ListItem to add to C1List.</param>
        public void Add(C1ListItem item)
        {
            this.Children.Add(item);
        }
    }
}
