// Stand-in for Silverlight's System.Windows.Controls.Panel, UIElementCollection, Canvas, Grid and Dock:
// panels hold their children in order; an element lives in one panel at a time (adding one that already
// has a parent throws, as in Silverlight). Canvas keeps Left, Top and ZIndex as attached values.
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly DependencyObject _owner;

        internal UIElementCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            Adopt(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            UIElement old = this[index];
            if (old == item)
            {
                return;
            }
            Adopt(item);
            old.ParentObject = null;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentObject = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                item.ParentObject = null;
            }
            base.ClearItems();
        }

        private void Adopt(UIElement item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (item.ParentObject != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            item.ParentObject = _owner;
        }
    }

    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        public Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        public Media.Brush Background { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }
    }

    /// <summary>
    /// Grid has an empty body in this stub, with no RowDefinitions, ColumnDefinitions or Row and
    /// Column attached values, unlike Silverlight's Grid, which lays its children out in rows and
    /// columns.
    /// </summary>
    public class Grid : Panel
    {
    }

    public enum Dock
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
