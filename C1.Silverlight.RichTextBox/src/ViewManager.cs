using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Owns the view tree for one document: one view per element, created on demand and dropped
    /// when the document replaces elements, and draws the visible part onto a child canvas of the
    /// host panel.
    /// </summary>
    internal class ViewManager
    {
        /// <summary>
        /// Layer for text backgrounds (highlights)
        /// </summary>
        public const int BackgroundLayer = 10;

        /// <summary>
        /// Layer for inline controls
        /// </summary>
        public const int InlineLayer = 30;

        private C1Document _document;
        internal Dictionary<C1TextElement, TextElementView> _views = new Dictionary<C1TextElement, TextElementView>();
        private Panel _rootCanvas;
        internal Canvas _canvas;
        internal Canvas _persistentCanvas;
        private Rect _viewport;

        /// <summary>
        /// Factory methods for creating view instances.
        /// </summary>
        private Dictionary<Type, Func<C1TextElement, TextElementView>> _viewTypes;

        private Sizef _availableSize;
        private bool _drawCaret;
        private bool _drawSelection;
        private bool _redrawing;
        internal DocumentMonitor _documentMonitor;
        private bool _instantRedraw;

        public ViewManager(C1Document document, Panel canvas, int tabSize)
        {
            // In design mode or without a browser page there is no dispatcher round trip to rely
            // on, so redraws run at once instead of being queued.
            _instantRedraw = DesignerProperties.GetIsInDesignMode(canvas) || !HtmlPage.IsEnabled;
            TabSize = tabSize;
            _document = document;
            _documentMonitor = new DocumentMonitor(_document);
            _rootCanvas = canvas;
            _canvas = new Canvas();
            _persistentCanvas = new Canvas();
            // The drawn canvas is added before the persistent one, so persistent children are
            // layered above cached line visuals.
            _rootCanvas.Children.Add(_canvas);
            _rootCanvas.Children.Add(_persistentCanvas);
            Selection = new C1TextRange(document.ContentStart, document.ContentStart);
            LineCache = new LineCache();
            InitializeViewTypes();
            // The document view's desired size feeds the container size, which also depends on the
            // viewport width.
            GetView(_document).DesiredSizeChanged += s => UpdateContainerSize();
            GetView(_document).FinalSizeChanged += s =>
            {
                // The host panel and both canvases all take the laid-out size of the whole
                // document, so scrolling is done by shifting the root margin, not by resizing.
                canvas.Width = _persistentCanvas.Width = _canvas.Width = s.FinalSize.Width;
                canvas.Height = _persistentCanvas.Height = _canvas.Height = s.FinalSize.Height;
            };
            // Detached in Clean; a ViewManager that is never cleaned stays reachable from the
            // document through this handler.
            _document.TextChanging += OnTextChanging;
        }

        private void InitializeViewTypes()
        {
            // Keys are matched by exact type first and then by base type, so a subclass of any
            // element here gets the same view unless it has its own entry.
            _viewTypes = new Dictionary<Type, Func<C1TextElement, TextElementView>>
            {
                {typeof (C1Document), (el) => new BoxView(new FlowView(this, el))},
                {typeof (C1Paragraph), (el) => new BoxView(new FlowView(this, el))},
                {typeof (C1List), (el) => new BoxView(new ListView(this, el))},
                {typeof (C1ListItem), (el) => new BoxView(new FlowView(this, el))},
                {typeof (C1InlineUIContainer), (el) => new BoxView(new UIContainerView(this, el)) {Expand = false}},
                {typeof (C1BlockUIContainer), (el) => new BoxView(new UIContainerView(this, el))},
                {typeof (C1Table), (el) => new BoxView(new TableView(this, el)) {Expand = false}},
                {typeof (C1TableCell), (el) => new BoxView(new FlowView(this, el))}
            };
        }

        public Canvas PersistentCanvas {
            get { return _persistentCanvas; }
        }

        public C1Document Document {
            get { return _document; }
        }

        /// <summary>
        /// Gets and sets the rectangle defining the visible portion of the document.
        /// </summary>
        public Rect Viewport {
            get { return _viewport; }
            set
            {
                // Equal values return early, so setting the same viewport never triggers a redraw.
                if (_viewport != value)
                {
                    _viewport = value;
                    UpdateContainerSize();
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Gets and sets the available size used in document layout.
        /// </summary>
        public Sizef AvailableSize
        {
            get { return _availableSize; }
            set
            {
                if (_availableSize != value)
                {
                    _availableSize = value;
                    // Passed to the document view only; nested views get their sizes from it
                    // during layout.
                    GetView(Document).AvailableSize = _availableSize;
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the selection should be visible (drawn).
        /// </summary>
        public bool DrawSelection
        {
            get { return _drawSelection; }
            set
            {
                if (_drawSelection != value)
                {
                    _drawSelection = value;
                    InvalidateDraw(Selection);
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the selection caret should be visible (drawn).
        /// </summary>
        public bool DrawCaret
        {
            get { return _drawCaret; }
            set
            {
                if (_drawCaret != value)
                {
                    _drawCaret = value;
                    InvalidateDraw(Selection);
                }
            }
        }

        /// <summary>
        /// Gets and sets the brush used for selection background.
        /// </summary>
        public Brush SelectionBackground { get; set; }

        /// <summary>
        /// Gets and sets the selection drawn in the document.
        /// </summary>
        public C1TextRange Selection { get; set; }

        /// <summary>
        /// Gets the current layout generation. This number is incremented whenever document layout changes and thus all document coordinates should be recalculated.
        /// </summary>
        public uint LayoutGeneration { get; private set; }

        /// <summary>
        /// Advances the layout generation. Should be called after document (or views) modifications.
        /// </summary>
        public void IncrementLayoutGeneration()
        {
            LayoutGeneration++;
        }

        /// <summary>
        /// Invalidates the document visual. 
        /// </summary>
        public void Redraw()
        {
            // Many invalidations before the dispatcher runs collapse into one queued ReallyRedraw,
            // since _redrawing stays true until that call clears it.
            if (_instantRedraw) 
                ReallyRedraw();
            else if (!_redrawing)
            {
                _redrawing = true;
                _canvas.Dispatcher.BeginInvoke(ReallyRedraw);
            }
        }

        /// <summary>
        /// Returns the view corresponding to the specified document element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public TextElementView GetView(C1TextElement element)
        {
            TextElementView view = null;
            // Views are created lazily and cached; an element whose type and base types have no
            // factory gets null and nothing is stored, so the lookup is repeated on each call.
            if (!_views.TryGetValue(element, out view))
            {
                var createView = FindCreateView(element.GetType());
                if (createView != null)
                {
                    view = createView(element);
                    _views[element] = view;
                }
            }
            return view;
        }

        /// <summary>
        /// Returns true iff the specified document element has a view that will be laid out.
        /// </summary>
        public bool IsViewType(C1TextElement element)
        {
            return FindCreateView(element.GetType()) != null;
        }

        /// <summary>
        /// Returns the position corresponding to the point in view coordinates.
        /// </summary>
        /// <param name="point">A point is view coordinates.</param>
        /// <returns></returns>
        public C1TextPointer GetPositionFromPoint(Point point)
        {
            return GetView(_document).GetPositionFromPoint(point);
        }

        /// <summary>
        /// Returns the document element corresponding to the point in view coordinates.
        /// </summary>
        /// <param name="point">A point in view coordinates.</param>
        /// <returns></returns>
        public C1TextElement GetElementFromPoint(Point point)
        {
            return GetView(_document).GetElementFromPoint(point);
        }

        /// <summary>
        /// Returns the view coordinates corresponding to the specified document position.
        /// </summary>
        /// <param name="position">A document position.</param>
        /// <returns></returns>
        public Rect GetRectFromPosition(C1TextPointer position)
        {
            return GetView(_document).GetRectFromPosition(position);
        }

        /// <summary>
        /// Returns the logical line corresponding to the specified document position.
        /// </summary>
        /// <param name="position">A document position.</param>
        public Line GetLine(C1TextPointer position)
        {
            // GetLines returns the lines from the outermost view down to the innermost one
            // containing the position, and the last entry is the deepest.
            return GetView(_document).GetLines(position).Last();
        }

        /// <summary>
        /// Given a document position and desired X axis coordinate, returns the position on the closest line above or below the specified position.
        /// </summary>
        /// <param name="dir">Show wheter the line should be above the current line or below it.
        /// If its forward the line below is calculated, if its backward the line above the current line.</param>
        /// <param name="position">The position from which you want to calculate the new position.</param>
        /// <param name="xCoord">An X axis coordinate calculated from the specified position.</param>
        /// <returns>The new line at the specified X coordinate from the original position.</returns>
        public C1TextPointer GetPositionInNextLine(LogicalDirection dir, C1TextPointer position, float xCoord)
        {
            var lines = GetView(_document).GetLines(position);
            Line next = null;
            // Walks from the innermost line outward, so a move stays inside the current paragraph
            // or cell when a neighbour line exists there and only falls back to an outer line at
            // its edge.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                var line = lines[i];
                if (dir == LogicalDirection.Forward && line.Next != null)
                {
                    next = line.Next;
                    break;
                }
                else if (dir == LogicalDirection.Backward && line.Previous != null)
                {
                    next = line.Previous;
                    break;
                }
            }
            if (next != null)
            {
                // Moving down aims at the top edge of the next line and moving up at the bottom
                // edge of the previous one, keeping the point on the side closest to the start
                // line.
                return next.GetPositionFromPoint(new Point(xCoord, next.Top + (dir == LogicalDirection.Forward ? 0 : next.Height)));
            }
            // With no line in that direction the position is returned unchanged.
            return position;
        }

        /// <summary>
        /// Perform clean up of event handlers and view objects.
        /// </summary>
        public void Clean()
        {
            // Clears visuals, monitored events and the view cache; the instance should not be
            // drawn again afterwards.
            _persistentCanvas.Children.Clear();
            _canvas.Children.Clear();
            _documentMonitor.Clean();
            _document.TextChanging -= OnTextChanging;
            _views.Clear();
            StyleOverride = null;
        }

        public void AttachEvent(C1TextElement source, Action attach, Action detach)
        {
            _documentMonitor.AttachEvent(source, attach, detach);
        }

        /// <summary>
        /// Callback used to override view styles.
        /// </summary>
        public IStyleOverride StyleOverride { get; set; }

        /// <summary>
        /// Cache for already drawn document content.
        /// </summary>
        private LineCache LineCache { get; set; }

        /// <summary>
        /// Invalidates the specified region so that it will be redrawn.
        /// </summary>
        /// <param name="range"></param>
        public void InvalidateDraw(C1TextRange range)
        {
            LineCache.InvalidateDraw(range);
            Redraw();
        }

        public void Draw(Line line, UIElement element)
        {
            LineCache.Cache(line, element);
            // A line visual reused from the cache may already be on the canvas; adding it twice
            // would throw.
            if (!_canvas.Children.Contains(element))
                _canvas.Children.Add(element);
        }

        public UIElement Lookup(Line line)
        {
            var element = LineCache.Lookup(line);
            // A cached visual can be taken off the canvas by the cleanup in ReallyRedraw and
            // re-added here when it is looked up again.
            if (element != null && !_canvas.Children.Contains(element))
                _canvas.Children.Add(element);
            return element;
        }

        /// <summary>
        /// Remove the views associated with the specified document elements.
        /// </summary>
        /// <param name="elements">A list of document elements for which we want to remove its view objects.</param>
        public void RemoveViews(IEnumerable<C1TextElement> elements)
        {
            foreach (var e in elements)
            {
                _views.Remove(e);
            }
        }

        public void CleanViews(IEnumerable<C1TextElement> elements)
        {
            RemoveViews(elements);
            _documentMonitor.CleanEvents(elements);
        }

        /// <summary>
        /// Gets the tab size.
        /// </summary>
        public int TabSize { get; private set; }

        private void UpdateContainerSize()
        {
            var view = GetView(Document);
            // The container is at least as wide as the viewport, so backgrounds reach the visible
            // right edge even when the content is narrower.
            view.ContainerSize = new Sizef((float) Math.Max(Viewport.Width, view.DesiredSize.Width), view.DesiredSize.Height);
        }

        /// <summary>
        /// Redraws the document visual.
        /// </summary>
        internal void ReallyRedraw()
        {
            // Cleared first so any Redraw raised while drawing queues another pass instead of
            // being dropped.
            _redrawing = false;
            // Rounded to whole pixels to keep text from being drawn at fractional offsets.
            _rootCanvas.Margin = new Thickness(-Math.Round(Viewport.Left), -Math.Round(Viewport.Top), 0, 0);
            
            // Focus is saved before drawing and restored afterwards, since drawing can move or
            // re-parent focused inline controls.
            var currentFocus = FocusManager.GetFocusedElement() as Control;
            foreach (var uiElement in _persistentCanvas.Children)
            {
                // Persistent children are hidden up front; those the draw pass still uses are
                // expected to be made visible again by it.
                uiElement.Visibility = Visibility.Collapsed;
            }

            IEnumerable<C1RangeStyle> styles;
            if (StyleOverride != null)
            {
                // Style overrides are asked only for the range spanning the visible lines; if no
                // line is found the matching document edge is used instead.
                Line first = FindLeafLine(Viewport.Top);
                Line last = FindLeafLine(Viewport.Bottom);
                styles = StyleOverride.GetStyles(new C1TextRange(first != null ? first.Start : Document.ContentStart, 
                    last != null ? last.End : Document.ContentEnd));
            }
            else styles = new C1RangeStyle[]{};
            GetView(_document).Draw(new DrawContext(styles));
            if (currentFocus != null) 
                currentFocus.Focus();

            // After drawing, visuals the line cache no longer holds come off the canvas.
            foreach (var element in LineCache.Clean())
                _canvas.Children.Remove(element);
        }

        private Line FindLeafLine(double y)
        {
            // go deep to the leaf, finding the line at the given height
            var view = GetView(_document);
            Line line = null;
            // Descends through nested views, choosing at each level the line covering y; a y above
            // or below all lines clamps to the first or last line.
            while (view != null && !view.Element.IsLeaf && view.Lines.Count > 0)
            {
                int idx = Algorithms.FindValue(view.Lines, i => i.Top, i => i.Top + i.Height, y);
                line = idx < 0 ? view.Lines.First() : idx >= view.Lines.Count ? view.Lines.Last() : view.Lines[idx];
                view = GetView(line.Fragments[0].Element);
            }
            return line;
        }

        private Func<C1TextElement, TextElementView> FindCreateView(Type type)
        {
            Func<C1TextElement, TextElementView> ctor = null;
            do
                _viewTypes.TryGetValue(type, out ctor);
            while (ctor == null && (type = type.BaseType) != null);
            return ctor;
        }

        private void OnTextChanging(object sender, C1TextChangedEventArgs e)
        {
            IncrementLayoutGeneration();
            // Views of replaced elements are removed only after the change completes, so views
            // stay usable while the change is applied.
            e.OnChanged(() => RemoveViews(e.OldElements));
        }
    }
}
