/*
 * Displays the FrameworkElement held by an inline or block UI container inside the text layout. On
 * each Draw the child is hosted in a Grid on the view manager's persistent canvas and placed at
 * the view's origin. The child's actual size becomes the view's desired size, and it is refreshed
 * when the grid relays out or the available size changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.RichTextBox
{
    internal class UIContainerView : TextElementView
    {
        Grid _grid;

        /// <summary>
        /// This first Grid is never put on the canvas, so the first Draw always builds the hosting
        /// grid.
        /// </summary>
        public UIContainerView(ViewManager viewManager, Documents.C1TextElement element)
            : base(viewManager, element)
        {
            _grid = new Grid();

            AvailableSizeChanged += (TextElementView s) => UpdateSize();
            ContainerSizeChanged += (TextElementView s) => FinalSize = DesiredSize;
        }

        public void UpdateSize()
        {
            var child = GetChild();

            if (child == null) return;

            // An infinite or NaN size counts as zero.
            float w = child.ActualWidth < double.PositiveInfinity ? (float)child.ActualWidth : 0f;
            float h = child.ActualHeight < double.PositiveInfinity ? (float)child.ActualHeight : 0f;

            DesiredSize = new Sizef(w, h);
        }

        public override void Draw(DrawContext context)
        {
            var child = GetChild();

            if (child == null)
            {
                return;
            }

            if (!ViewManager.PersistentCanvas.Children.Contains(_grid))
            {
                // An element can have only one parent, so the child is detached before it joins
                // the new grid.
                child.RemoveFromParent();

                _grid = new Grid() { Children = { child } };

                ViewManager.PersistentCanvas.Children.Add(_grid);

                _grid.LayoutUpdated += (object s, EventArgs e) => UpdateSize();
            }

            _grid.Visibility = Visibility.Visible;

            Canvas.SetLeft(_grid, Origin.X);
            Canvas.SetTop(_grid, Origin.Y);
        }

        public override float MinimumWidth
        {
            get { return DesiredSize.Width; }
        }

        public override float PreferredWidth
        {
            get { return DesiredSize.Width; }
        }

        public override Documents.C1TextPointer GetPositionFromPoint(Point point)
        {
            // Points in the left half map to before the element, and all others map to after it.
            // With Origin.X 100 and width 40, X 119 gives ContentStart and X 120 gives ContentEnd.
            return point.X < Origin.X + FinalSize.Width / 2.0 ? Element.ContentStart : Element.ContentEnd;
        }

        /// <summary>
        /// Any other element type gives null, which makes UpdateSize and Draw do nothing.
        /// </summary>
        FrameworkElement GetChild()
        {
            return (Element is Documents.C1InlineUIContainer) ? (Element as Documents.C1InlineUIContainer).Child : (Element is Documents.C1BlockUIContainer) ? (Element as Documents.C1BlockUIContainer).Child : null;
        }
    }
}
