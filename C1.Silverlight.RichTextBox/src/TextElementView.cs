/*
 * Serves as the abstract base for the layout view of one rich-text element, holding its sizes,
 * style overrides and hit-testing logic. The available, desired, container and final sizes each
 * raise their event only when the value actually changes. A new DesiredSize is also reported
 * upward to the nearest ancestor element that has a view. Style reads go first to this view's
 * override table and then to the element. Point and position lookups search the Lines list that
 * subclasses supply, and GetLines descends through nested views one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows.Automation;

namespace C1.Silverlight.RichTextBox
{
    internal abstract class TextElementView
    {
        private ViewManager _viewManager;

        private C1TextElement _element;

        /// <summary>
        /// Values stored here win over the element's own style in GetValue; it starts empty, so at
        /// first every value comes from the element.
        /// </summary>
        private C1TextElementStyle _styleOverride = new C1TextElementStyle();

        private Sizef _desiredSize;
        private Sizef _availableSize;
        private Sizef _containerSize;
        private Sizef _finalSize;
        /// <summary>
        /// Built from a delegate that reads the parent fragment's Left and Top, or (0,0) without a
        /// parent, together with a delegate returning ViewManager.LayoutGeneration.
        /// </summary>
        private GenerationCache<Point> _origin;

        /// <summary>
        /// Null until the view is placed in a line fragment; while null, Origin is (0,0) and
        /// DesiredSize changes are not passed up.
        /// </summary>
        public LineFragment Parent;

        public abstract void Draw(DrawContext context);

        public TextElementView(ViewManager viewManager, C1TextElement element)
        {
            _viewManager = viewManager;
            _element = element;
            _origin = new GenerationCache<Point>(() =>
            {
                if (Parent != null)
                {
                    return new Point(Parent.Left, Parent.Top);
                }
                return new Point();
            }, () => ViewManager.LayoutGeneration);

            // The ViewManager receives two delegates, one adding and one removing
            // OnElementStyleChanged on the element's StyleChanged event, and decides when each
            // runs.
            ViewManager.AttachEvent(Element,
                () => { Element.StyleChanged += OnElementStyleChanged; },
                () => { Element.StyleChanged -= OnElementStyleChanged; });
        }

        /// <summary>
        /// The base returns a fresh empty list, so views without lines map every point to
        /// ContentStart or to Element itself.
        /// </summary>
        public virtual System.Collections.Generic.List<Line> Lines
        {
            get { return new List<Line>(); }
        }

        public Point Origin
        {
            get
            {
                return _origin.Value;
            }
        }

        public event Action<TextElementView> AvailableSizeChanged;

        public Sizef AvailableSize
        {
            get
            {
                return _availableSize;
            }
            set
            {
                if (_availableSize != value)
                {
                    _availableSize = value;
                    if (AvailableSizeChanged != null)
                    {
                        AvailableSizeChanged(this);
                    }
                }
            }
        }

        public event Action<TextElementView> DesiredSizeChanged;

        public Sizef DesiredSize
        {
            get
            {
                return _desiredSize;
            }
            protected set
            {
                if (_desiredSize != value)
                {
                    _desiredSize = value;
                    if (DesiredSizeChanged != null)
                    {
                        DesiredSizeChanged(this);
                    }
                    // Only the nearest ancestor that has a view is told, and it receives this
                    // element rather than the intermediate ancestor.
                    if (Parent != null)
                    {
                        for (var el = Element.Parent; el != null; el = el.Parent)
                        {
                            var v = ViewManager.GetView(el);
                            if (v != null)
                            {
                                v.ChildSizeChanged(Element);
                                return;
                            }
                        }
                    }
                }
            }
        }

        public virtual float MinimumWidth
        {
            get { return 0; }
        }

        public virtual float PreferredWidth
        {
            get { return 0; }
        }

        public event Action<TextElementView> ContainerSizeChanged;

        public Sizef ContainerSize
        {
            get
            {
                return _containerSize;
            }
            set
            {
                if (_containerSize != value)
                {
                    _containerSize = value;
                    if (ContainerSizeChanged != null)
                    {
                        ContainerSizeChanged(this);
                    }
                }
            }
        }

        public event Action<TextElementView> FinalSizeChanged;

        public Sizef FinalSize
        {
            get
            {
                return _finalSize;
            }
            set
            {
                if (_finalSize != value)
                {
                    _finalSize = value;
                    if (FinalSizeChanged != null)
                    {
                        FinalSizeChanged(this);
                    }
                }
            }
        }

        public ViewManager ViewManager
        {
            get { return _viewManager; }
        }

        public C1TextElement Element
        {
            get { return _element; }
        }

        public C1TextElementStyle StyleOverride
        {
            get { return _styleOverride; }
        }

        /// <summary>
        /// The cast unboxes the stored object, so an override stored as one type and read as
        /// another throws InvalidCastException.
        /// </summary>
        public T GetValue<T>(StyleProperty prop)
        {
            object value;
            if (StyleOverride.TryGetValue(prop, out value))
            {
                return (T)value;
            }
            return Element.GetValue<T>(prop);
        }

        /// <summary>
        /// Setting an equal value again is silent, but a value equal to the element's own style is
        /// still stored as an override.
        /// </summary>
        public void SetValue<T>(StyleProperty prop, T value)
        {
            if (StyleOverride.ContainsKey(prop) && Equals(StyleOverride[prop], value))
            {
                return;
            }
            StyleOverride[prop] = value;
            OnElementStyleChanged(Element, prop);
        }

        /// <summary>
        /// Notifies only when an override was actually removed.
        /// </summary>
        public void ClearValue(StyleProperty prop)
        {
            if (StyleOverride.ContainsKey(prop))
            {
                StyleOverride.Remove(prop);
                OnElementStyleChanged(Element, prop);
            }
        }

        /// <summary>
        /// Called by SetValue and ClearValue with this view's Element as source, and also attached
        /// to the element's StyleChanged event.
        /// </summary>
        protected virtual void OnElementStyleChanged(C1TextElement source, StyleProperty prop)
        {
        }

        public virtual C1TextPointer GetPositionFromPoint(Point point)
        {
            if (Lines.Count == 0)
            {
                return Element.ContentStart;
            }
            // Points above or below all lines are clamped onto the first or last line, so with
            // three lines an index of -1 becomes 0 and 3 becomes 2.
            var index =
                Algorithms.FindValue(Lines, l => l.Top, l => l.Top + l.Height, point.Y);
            index = Math.Max(0, Math.Min(index, Lines.Count - 1));
            return Lines[index].GetPositionFromPoint(point);
        }

        public C1TextElement GetElementFromPoint(Point point)
        {
            if (Lines.Count == 0)
            {
                return Element;
            }
            var index = Algorithms.FindValue(Lines, i => i.Top, i => i.Top + i.Height, point.Y);
            // Unlike GetPositionFromPoint, this does not clamp: a point outside the lines
            // vertically, or outside the line's Left to Left plus TotalWidth, returns this
            // element.
            if (index < 0 || index >= Lines.Count)
            {
                return Element;
            }
            var line = Lines[index];
            if (line.Left > point.X || line.Left + line.TotalWidth < point.X)
            {
                return Element;
            }
            return line.GetElementFromPoint(point);
        }

        public virtual Rect GetRectFromPosition(C1TextPointer position)
        {
            // A collapsed element has no fragment, so the position steps back to just before that
            // element's start, repeating until a visible element or the root is reached.
            while (position.Element.IsCollapsed && !position.Element.IsRoot)
            {
                position = position.Element.ContentStart.GetPositionAtOffset(-1);
            }

            var lines = GetLines(position);
            // GetLines descends into nested views, so the last line found is the innermost one
            // holding the position.
            var line = lines.LastOrDefault();
            if (line == null)
            {
                return new Rect(Origin, Origin);
            }
            var fragment = line.FindFragment(position);
            if (fragment == null)
            {
                return new Rect(Origin, Origin);
            }
            if (fragment.Element != position.Element)
            {
                // need to use the fragment position.
                position = fragment.StartPosition;
            }

            var left = fragment.Left;
            // Inside a run, the caret x is the fragment's left plus the measured width of the text
            // from the fragment start to the offset. Otherwise the caret sits after the whole
            // fragment when the position lies past its start, and at its left when it does not.
            if (fragment.Element is C1Run && position.Offset != fragment.End)
            {
                left += TextHelper.Measure(fragment.Element as C1Run, fragment.Start, position.Offset);
            }
            else if (position > fragment.StartPosition)
            {
                left += fragment.Width;
            }
            // The caret rectangle has zero width and spans the full height of the fragment's line.
            return new Rect(left, fragment.Parent.Top, 0, fragment.Parent.Height);

        }

        public List<Line> GetLines(C1TextPointer position)
        {
            var lines = new List<Line>();
            var view = this;
            // Each pass picks this level's line holding the position, then moves into the view of
            // the fragment element there, stopping at a view with no lines.
            while (view != null && view.Lines.Count > 0)
            {
                var index = Algorithms.FindValue(view.Lines,
                    l => l.Start, l => l.End, position);
                if (index < 0)
                {
                    index = 0;
                }
                else if (index == view.Lines.Count)
                {
                    index = view.Lines.Count - 1;
                }
                // At a boundary shared by two lines, a backward-leaning position stays at the end
                // of the earlier line instead of the start of the next.
                if (index > 0 && view.Lines[index].Start == position && position.LogicalDirection == LogicalDirection.Backward)
                {
                    index--;
                }

                lines.Add(view.Lines[index]);
                view = ViewManager.GetView(lines.Last().FindFragment(position).Element);
            }
            return lines;
        }

        public virtual void ChildSizeChanged(C1TextElement child)
        {
        }

        /// <summary>
        /// Raised through OnTextChangedHandled, which derived views call.
        /// </summary>
        public event EventHandler TextChangedHandled;

        protected void OnTextChangedHandled()
        {
            if (TextChangedHandled != null)
            {
                TextChangedHandled(this, EventArgs.Empty);
            }
        }

        protected static Sizef LinesSize(List<Line> lines)
        {
            // Width is the widest line and height is the last line's RelativeTop plus its Height.
            // For example, widths 40 and 60 with a last line at RelativeTop 20 and height 15 give
            // (60, 35). An empty list gives the default size.
            return lines.Count > 0 ? new Sizef(lines.Max(l => l.Width), lines[lines.Count - 1].RelativeTop +
                lines[lines.Count - 1].Height) : default(Sizef);
        }
    }
}
