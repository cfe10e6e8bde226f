using System;
using System.Windows;
using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a fluent element which materializes a Table.
    /// </summary>
    public class C1Table : C1Block
    {
        private ObservableCollection<C1TableColumn> _columns = new ObservableCollection<C1TableColumn>();

        /// <summary>
        /// Initializes a new instance of the C1Table class.
        /// </summary>
        public C1Table()
        {
            // Any add, remove or replace in Columns raises ColumnsChanged with empty args. The
            // event does not say which column changed.
            _columns.CollectionChanged += (s, e) => { if (ColumnsChanged != null) ColumnsChanged(this, EventArgs.Empty); };
        }

        /// <summary>
        /// Gets the collection of <see cref="C1TableRowGroup"/> children in the current instance of the <see cref="C1Table"/>.
        /// </summary>
        public ProxyCollection<C1TableRowGroup> RowGroups
        {
            get
            {
                // A new wrapper is built on every read. The wrapper views Children, so its
                // contents track the children rather than holding a copy.
                return new ProxyCollection<C1TableRowGroup>(Children);
            }
        }

        #region Overrides
        /// <summary>
        /// Determines if the specified type can be added as a child.
        /// </summary>
        /// <param name="type">A type to check child type validity.</param>
        /// <returns>True if the specified type can be added as a child.</returns>
        public override bool IsValidChild(Type type)
        {
            // Rows and cells are accepted directly as children, not only row groups, so Children
            // can hold items that are not row groups.
            return typeof(C1TableRowGroup).IsAssignableFrom(type) || typeof(C1TableRow).IsAssignableFrom(type) || typeof(C1TableCell).IsAssignableFrom(type);
        }
        #endregion

        #region C1Table Methods

        /// <summary>
        /// Adds a <see cref="C1TableRowGroup"/> to the current instance of the <see cref="C1Table"/>.
        /// </summary>
        /// <param name="rowGroup"></param>
        public void Add(C1TableRowGroup rowGroup)
        {
            Children.Add(rowGroup);
        }
        #endregion

        /// <summary>
        /// Occurs when the Columns property value in the current instance of the <see cref="C1Table"/> has been invalidated.
        /// </summary>
        public event EventHandler ColumnsChanged;

        /// <summary>
        /// Gets the collection of <see cref="C1TableColumn"/> in this instance of the <see cref="C1Table"/>.
        /// </summary>
        public Collection<C1TableColumn> Columns
        {
            get
            {
                // The collection is exposed as a plain Collection, but the underlying instance is
                // observable. Edits through this property still raise ColumnsChanged.
                return _columns;
            }
        }

        /// <summary>
        /// Identifies the <see cref="BorderSpacing"/> dependency property.
        /// </summary>
        public static readonly StyleProperty BorderSpacingProperty =
            new StyleProperty(new Size(), true, true);

        /// <summary>
        /// Gets or sets the vertical and horizontal border spacing in the current instance of the <see cref="C1Table"/>.
        /// </summary>
        public Size BorderSpacing
        {
            get
            {
                return GetValue<Size>(BorderSpacingProperty);
            }
            set
            {
                SetValue(BorderSpacingProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="BorderCollapse"/> dependency property.
        /// </summary>
        public static readonly StyleProperty BorderCollapseProperty =
            new StyleProperty(false, true, true);

        /// <summary>
        /// Gets or sets whether table borders should be collapsed in the current instance of the <see cref="C1Table"/> or not.
        /// </summary>
        public bool BorderCollapse
        {
            get
            {
                return GetValue<bool>(BorderCollapseProperty);
            }
            set
            {
                SetValue(BorderCollapseProperty, value);
            }
        }
    }
}
