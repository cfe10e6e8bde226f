using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Puts an element's margin, border, padding and background round the view of its content. The
    /// view manager maps the element to this view, so lines, hit tests and child size changes are
    /// passed through to the content view, which sits on one line of its own offset by the box.
    /// </summary>
    internal class BoxView : TextElementView
    {
        private TextElementView _content;
        private Line _line;

        public BoxView(TextElementView content)
            : base(content.ViewManager, content.Element)
        {
            _content = content;
            _line = new Line(this);
            Expand = true;
            AvailableSizeChanged += s => Measure();
            ContainerSizeChanged += s => Arrange();
            _content.DesiredSizeChanged += s => UpdateDesiredSize();
        }

        /// <summary>
        /// Gets or sets whether the box takes the whole available width (true, the default) or
        /// shrinks to fit its content, so that the line holding it can align it.
        /// </summary>
        public bool Expand { get; set; }

        /// <summary>
        /// Gets the view of the element's content.
        /// </summary>
        public TextElementView Content
        {
            get { return _content; }
        }

        public override List<Line> Lines
        {
            get { return _content.Lines; }
        }

        public override float MinimumWidth
        {
            get { return _content.MinimumWidth + (float)Horizontal(Box); }
        }

        public override float PreferredWidth
        {
            get { return _content.PreferredWidth + (float)Horizontal(Box); }
        }

        public override C1TextPointer GetPositionFromPoint(Point point)
        {
            return _content.GetPositionFromPoint(point);
        }

        public override Rect GetRectFromPosition(C1TextPointer position)
        {
            return _content.GetRectFromPosition(position);
        }

        public override void ChildSizeChanged(C1TextElement child)
        {
            _content.ChildSizeChanged(child);
        }

        /// <summary>
        /// Margin, border and padding added up per side.
        /// </summary>
        private Thickness Box
        {
            get
            {
                var m = GetValue<Thickness>(C1TextElement.MarginProperty);
                var b = GetValue<Thickness>(C1TextElement.BorderThicknessProperty);
                var p = GetValue<Thickness>(C1TextElement.PaddingProperty);
                return new Thickness(m.Left + b.Left + p.Left, m.Top + b.Top + p.Top,
                    m.Right + b.Right + p.Right, m.Bottom + b.Bottom + p.Bottom);
            }
        }

        private static double Horizontal(Thickness t)
        {
            return t.Left + t.Right;
        }

        private static double Vertical(Thickness t)
        {
            return t.Top + t.Bottom;
        }

        private void Measure()
        {
            var box = Box;
            // Infinite sizes stay infinite.
            _content.AvailableSize = new Sizef(
                Math.Max(0, AvailableSize.Width - (float)Horizontal(box)),
                Math.Max(0, AvailableSize.Height - (float)Vertical(box)));
            UpdateDesiredSize();
        }

        private void UpdateDesiredSize()
        {
            var box = Box;
            var content = _content.DesiredSize;
            float width = content.Width + (float)Horizontal(box);
            if (Expand && !float.IsInfinity(AvailableSize.Width))
                width = Math.Max(width, AvailableSize.Width);
            DesiredSize = new Sizef(width, content.Height + (float)Vertical(box));
            Arrange();
        }

        /// <summary>
        /// Places the content inside the box and gives it what is left of the container.
        /// </summary>
        private void Arrange()
        {
            var box = Box;
            float width = Math.Max(ContainerSize.Width, DesiredSize.Width);
            float height = Math.Max(ContainerSize.Height, DesiredSize.Height);
            _content.ContainerSize = new Sizef(Math.Max(0, width - (float)Horizontal(box)), Math.Max(0, height - (float)Vertical(box)));

            // The fragment reaches the right edge of the box, so the line is as wide as the box and
            // text alignment never moves it.
            _line.RelativeLeft = (float)box.Left;
            _line.RelativeTop = (float)box.Top;
            if (_line.Fragments.Count > 0)
                _line.Remove(0);
            _line.Add(new LineFragment(_content, Math.Max(0, width - (float)box.Left), Math.Max(0, height - (float)box.Top)));

            FinalSize = new Sizef(width, height);
            ViewManager.IncrementLayoutGeneration();
        }

        protected override void OnElementStyleChanged(C1TextElement source, StyleProperty prop)
        {
            if (source != Element)
                return;
            if (prop == C1TextElement.MarginProperty || prop == C1TextElement.PaddingProperty || prop == C1TextElement.BorderThicknessProperty)
                Measure();
            else if (prop == C1TextElement.BackgroundProperty || prop == C1TextElement.BorderBrushProperty)
                ViewManager.InvalidateDraw(Element.ContentRange);
        }

        public override void Draw(DrawContext context)
        {
            var background = GetValue<Brush>(C1TextElement.BackgroundProperty);
            var borderBrush = GetValue<Brush>(C1TextElement.BorderBrushProperty);
            var border = GetValue<Thickness>(C1TextElement.BorderThicknessProperty);
            if ((background != null || borderBrush != null && border != default(Thickness)) && _line.Fragments.Count > 0)
            {
                var margin = GetValue<Thickness>(C1TextElement.MarginProperty);
                double width = Math.Max(0, FinalSize.Width - Horizontal(margin));
                double height = Math.Max(0, FinalSize.Height - Vertical(margin));
                // A cached box of another size is from before the last arrange and is replaced.
                var visual = ViewManager.Lookup(_line) as Border;
                if (visual == null || visual.Width != width || visual.Height != height)
                {
                    visual = new Border
                    {
                        Background = background,
                        BorderBrush = borderBrush,
                        BorderThickness = border,
                        Width = width,
                        Height = height
                    };
                    // Outer boxes lie below the boxes nested in them, and all below the text.
                    Canvas.SetZIndex(visual, ViewManager.BackgroundLayer - 10 + Math.Min(Element.GetParents().Count, 9));
                    ViewManager.Draw(_line, visual);
                }
                Canvas.SetLeft(visual, Origin.X + margin.Left);
                Canvas.SetTop(visual, Origin.Y + margin.Top);
            }
            _content.Draw(context);
        }
    }
}
