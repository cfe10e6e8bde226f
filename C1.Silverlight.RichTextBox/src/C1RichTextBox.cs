using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A control that shows and edits a rich text document, given as a
    /// <see cref="T:C1.Silverlight.RichTextBox.Documents.C1Document"/> or as HTML.
    /// </summary>
    public class C1RichTextBox : Control
    {
        private const int _tabSize = 4;

        /// <summary>
        /// Identifies the Html dependency property.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = CalculatedDependencyProperty.Register<string, C1RichTextBox>("Html",
            (rtb, html) => rtb.Document = new HtmlFilter().ConvertToDocument(html),
            rtb => new HtmlFilter().ConvertFromDocument(rtb.Document));

        private C1Document _document;
        // The view manager draws onto this panel; keyboard input arrives through the hidden text box.
        private Canvas _panel = new Canvas();
        private FilteredTextBox _textBox = new FilteredTextBox();
        internal ViewManager _viewManager;
        private AutoTextRange _selection;
        private Size _size;
        private Brush _selectionBackground;
        private List<IStyleOverride> _attachedOverrides = new List<IStyleOverride>();
        private C1TextElement _toolTipElement;
        // The history: the changes of the step being recorded, the steps to undo and the undone steps to redo.
        private List<RecordedChange> _step = new List<RecordedChange>();
        private Stack<List<RecordedChange>> _undoSteps = new Stack<List<RecordedChange>>();
        private Stack<List<RecordedChange>> _redoSteps = new Stack<List<RecordedChange>>();
        private bool _replaying;

        /// <summary>
        /// A change of the history with the places where its range starts and ends: the child
        /// indexes from the document down to the element, then the offset. Undoing a removal puts
        /// back a copy of what was removed, so the changes recorded before it are found by place.
        /// </summary>
        private class RecordedChange
        {
            public C1TextChangedEventArgs Change;
            public List<int> Start, End;
        }

        /// <summary>
        /// Creates a new C1RichTextBox holding an empty document.
        /// </summary>
        public C1RichTextBox()
        {
            NavigationMode = NavigationMode.OnControlKey;
            _selectionBackground = new SolidColorBrush(Color.FromArgb(0x80, 0x99, 0xC9, 0xFF));
            RangeStyles = new C1RangeStyleCollection();
            StyleOverrides = new ObservableCollection<IStyleOverride>();
            StyleOverrides.CollectionChanged += OnStyleOverridesChanged;
            OnStyleOverridesChanged(null, null);

            // The keys handled here are kept from the text box, so they reach OnTextBoxKeyDown.
            foreach (Key key in new Key[] { Key.Back, Key.Delete, Key.Enter, Key.Left, Key.Right, Key.Up, Key.Down })
            {
                _textBox.Filter.Add(new Shortcut(ModifierKeys.None, key));
            }
            _textBox.Filter.Add(new Shortcut(ModifierKeys.Shift, Key.Enter));
            _textBox.Filter.Add(new Shortcut(ModifierKeys.Control, Key.Z));
            _textBox.Filter.Add(new Shortcut(ModifierKeys.Control, Key.Y));
            _textBox.KeyDown += OnTextBoxKeyDown;
            _textBox.TextChanged += OnTextBoxTextChanged;

            Document = new C1Document();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the document shown and edited by the control.
        /// </summary>
        public C1Document Document
        {
            get { return _document; }
            set
            {
                if (_viewManager != null)
                {
                    _document.TextChanged -= OnDocumentTextChanged;
                    _viewManager.Clean();
                    _viewManager = null;
                    // Ranges of the old document mean nothing in the new one.
                    RangeStyles.Clear();
                }
                // Clean leaves the old canvases on the panel; the new view manager adds its own.
                _panel.Children.Clear();
                _document = value;
                // Subscribed before the view manager, so the selection is moved before it redraws.
                _document.TextChanged += OnDocumentTextChanged;
                _viewManager = new ViewManager(_document, _panel, _tabSize);
                _viewManager.StyleOverride = new StyleOverrideMerger(new IStyleOverride[] { RangeStyles }.Concat(StyleOverrides));
                _viewManager.SelectionBackground = _selectionBackground;
                _viewManager.DrawSelection = true;
                _viewManager.DrawCaret = true;
                _selection = null;
                Selection = new C1TextRange(_document.ContentStart.ClosestCaret, _document.ContentStart.ClosestCaret);
                _step.Clear();
                _undoSteps.Clear();
                _redoSteps.Clear();
                UpdateSize();
                CalculatedDependencyProperty.Update(this, HtmlProperty);
            }
        }

        /// <summary>
        /// Gets or sets the content of the control as HTML. Setting it replaces the document.
        /// </summary>
        public string Html
        {
            get { return CalculatedDependencyProperty.GetValue<string>(this, HtmlProperty); }
            set { SetValue(HtmlProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected range; an empty range is the caret.
        /// </summary>
        public C1TextRange Selection
        {
            get { return _selection; }
            set
            {
                // The old range has been kept up to date through the edits by OnDocumentTextChanged.
                C1TextRange old = _selection;
                _selection = new AutoTextRange(value);
                _viewManager.Selection = value;
                if (old != null)
                {
                    _viewManager.InvalidateDraw(old);
                }
                _viewManager.InvalidateDraw(value);
            }
        }

        /// <summary>
        /// Gets or sets the brush that fills the background of the selected text.
        /// </summary>
        public Brush SelectionBackground
        {
            get { return _selectionBackground; }
            set
            {
                _selectionBackground = value;
                _viewManager.SelectionBackground = value;
                _viewManager.InvalidateDraw(Selection);
            }
        }

        /// <summary>
        /// Gets or sets what pressing Return inserts: by default a paragraph break, or a line break with Shift held.
        /// </summary>
        public ReturnMode ReturnMode { get; set; }

        /// <summary>
        /// Gets or sets when a click on a hyperlink raises RequestNavigate instead of placing the caret.
        /// </summary>
        public NavigationMode NavigationMode { get; set; }

        /// <summary>
        /// Gets the styles applied to ranges of the document without changing it.
        /// </summary>
        public C1RangeStyleCollection RangeStyles { get; private set; }

        /// <summary>
        /// Gets further sources of styles applied over the document, merged with RangeStyles when drawn.
        /// </summary>
        public ObservableCollection<IStyleOverride> StyleOverrides { get; private set; }

        #endregion

        /// <summary>
        /// Occurs when a hyperlink is clicked and NavigationMode allows navigation.
        /// </summary>
        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;

        /// <summary>
        /// Returns the rectangle of a document position, in the control's coordinates.
        /// </summary>
        public Rect GetRectFromPosition(C1TextPointer position)
        {
            Rect rect = _viewManager.GetRectFromPosition(position);
            return new Rect(rect.Left - _viewManager.Viewport.Left, rect.Top - _viewManager.Viewport.Top, rect.Width, rect.Height);
        }

        #region Layout and input

        /// <summary>
        /// Lays the document out at the width given and shows the part that fits the size given.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _size = finalSize;
            UpdateSize();
            return finalSize;
        }

        private void UpdateSize()
        {
            // Until the control is arranged there is no width to lay the document out at.
            if (_size.Width <= 0)
                return;
            // The document is as tall as its content; the viewport shows the part that fits.
            _viewManager.AvailableSize = new Sizef((float)_size.Width, float.PositiveInfinity);
            _viewManager.Viewport = new Rect(_viewManager.Viewport.Left, _viewManager.Viewport.Top, _size.Width, _size.Height);
        }

        /// <summary>
        /// Hands the focus on to the hidden text box, which takes the keyboard input.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            _textBox.Focus();
        }

        /// <summary>
        /// Raises RequestNavigate for a hyperlink as NavigationMode allows; anywhere else places the caret.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            ToolTipHelper.CloseToolTip(e);
            Point point = ToDocument(e.GetPosition(this));
            C1TextElement element = _viewManager.GetElementFromPoint(point);
            C1Hyperlink hyperlink = element == null ? null :
                (C1Hyperlink)element.GetParents().Concat(new C1TextElement[] { element }).LastOrDefault(el => el is C1Hyperlink);
            if (hyperlink != null && (NavigationMode == NavigationMode.Always ||
                NavigationMode == NavigationMode.OnControlKey && (Keyboard.Modifiers & ModifierKeys.Control) != 0))
            {
                if (RequestNavigate != null)
                {
                    RequestNavigate(this, new RequestNavigateEventArgs(hyperlink));
                }
            }
            else
            {
                C1TextPointer position = _viewManager.GetPositionFromPoint(point).ClosestCaret;
                Selection = new C1TextRange(position, position);
            }
            _textBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Shows the tool tip of the element under the mouse through ToolTipHelper.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            C1TextElement owner = _viewManager.GetElementFromPoint(ToDocument(e.GetPosition(this)));
            while (owner != null && owner.ToolTip == null)
            {
                owner = owner.Parent;
            }
            // An inherited tool tip belongs to the element that sets it, so moving between its
            // children keeps it open.
            while (owner != null && owner.Parent != null && owner.Parent.ToolTip == owner.ToolTip)
            {
                owner = owner.Parent;
            }
            if (owner != _toolTipElement)
            {
                OnMouseLeave(e);
                if (owner != null)
                {
                    _toolTipElement = owner;
                    ToolTipHelper.OnMouseEnter(owner, owner.ToolTip);
                }
            }
        }

        /// <summary>
        /// Closes or cancels the tool tip of the element the mouse left.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (_toolTipElement != null)
            {
                _toolTipElement = null;
                ToolTipHelper.OnMouseLeave();
            }
        }

        private Point ToDocument(Point point)
        {
            return new Point(point.X + _viewManager.Viewport.Left, point.Y + _viewManager.Viewport.Top);
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Typed text is moved from the text box into the document at the selection.
            string text = _textBox.Text;
            if (text.Length > 0)
            {
                _textBox.Text = string.Empty;
                EndStep();
                C1TextPointer end = EditExtensions.ReplaceText(Selection, text, null).End;
                Selection = new C1TextRange(end, end);
                EndStep();
            }
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            ToolTipHelper.CloseToolTip(e);
            if ((e.Key == Key.Z || e.Key == Key.Y) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Replay(e.Key == Key.Z);
                e.Handled = true;
                return;
            }
            // The changes that the host made since the last input are a step of their own.
            EndStep();
            C1TextRange selection = Selection;
            C1TextPointer caret;
            switch (e.Key)
            {
                case Key.Back:
                case Key.Delete:
                    if (selection.IsEmpty)
                    {
                        C1TextPointer next = selection.Start.EnumerateCarets(e.Key == Key.Back ? LogicalDirection.Backward : LogicalDirection.Forward).FirstOrDefault();
                        if (next == null)
                        {
                            e.Handled = true;
                            return;
                        }
                        selection = e.Key == Key.Back ? new C1TextRange(next, selection.Start) : new C1TextRange(selection.Start, next);
                    }
                    caret = selection.Delete();
                    break;
                case Key.Enter:
                    caret = selection.IsEmpty ? selection.Start : selection.Delete();
                    if (ReturnMode == ReturnMode.SoftLineBreak ||
                        ReturnMode == ReturnMode.Default && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                        caret = caret.InsertSoftLineBreak();
                    else
                        caret = caret.InsertHardLineBreak();
                    break;
                case Key.Left:
                case Key.Right:
                    LogicalDirection dir = e.Key == Key.Left ? LogicalDirection.Backward : LogicalDirection.Forward;
                    caret = !selection.IsEmpty ? (dir == LogicalDirection.Backward ? selection.Start : selection.End)
                        : selection.Start.EnumerateCarets(dir).FirstOrDefault() ?? selection.Start;
                    break;
                case Key.Up:
                case Key.Down:
                    Rect rect = _viewManager.GetRectFromPosition(selection.Start);
                    caret = _viewManager.GetPositionInNextLine(e.Key == Key.Up ? LogicalDirection.Backward : LogicalDirection.Forward,
                        selection.Start, (float)rect.Left);
                    break;
                default:
                    return;
            }
            caret = caret.ClosestCaret;
            Selection = new C1TextRange(caret, caret);
            EndStep();
            e.Handled = true;
        }

        /// <summary>
        /// Ends the step being recorded; a step holding no change is dropped.
        /// </summary>
        private void EndStep()
        {
            if (_step.Count > 0)
            {
                _undoSteps.Push(_step);
                _step = new List<RecordedChange>();
            }
        }

        /// <summary>
        /// Undoes the last step, its changes newest first, and puts the caret where it began; or
        /// redoes the last undone step, its changes oldest first, and puts the caret at its end.
        /// </summary>
        private void Replay(bool undo)
        {
            EndStep();
            Stack<List<RecordedChange>> steps = undo ? _undoSteps : _redoSteps;
            if (steps.Count == 0)
                return;
            List<RecordedChange> step = steps.Pop();
            _replaying = true;
            try
            {
                for (int i = 0; i < step.Count; i++)
                {
                    RecordedChange change = step[undo ? step.Count - 1 - i : i];
                    (undo ? change.Change.Undo : change.Change.Redo)(FindPlace(change.Start));
                }
            }
            finally
            {
                _replaying = false;
            }
            (undo ? _redoSteps : _undoSteps).Push(step);
            C1TextPointer caret = (undo ? FindPlace(step[0].Start) : FindPlace(step[step.Count - 1].End)).ClosestCaret;
            Selection = new C1TextRange(caret, caret);
        }

        private static List<int> PlaceOf(C1TextPointer position)
        {
            List<int> place = new List<int> { position.Offset };
            for (C1TextElement element = position.Element; element.Parent != null; element = element.Parent)
            {
                place.Insert(0, element.Index);
            }
            return place;
        }

        private C1TextPointer FindPlace(List<int> place)
        {
            C1TextElement element = _document;
            for (int i = 0; i < place.Count - 1; i++)
            {
                element = element.Children[place[i]];
            }
            return new C1TextPointer(element, place[place.Count - 1]);
        }

        #endregion

        #region Document and style changes

        private void OnDocumentTextChanged(object sender, C1TextChangedEventArgs e)
        {
            // The tracked selection has been moved by the edit; the view manager draws it there.
            _viewManager.Selection = _selection;
            CalculatedDependencyProperty.Update(this, HtmlProperty);
            if (!_replaying)
            {
                _step.Add(new RecordedChange { Change = e, Start = PlaceOf(e.Range.Start), End = PlaceOf(e.Range.End) });
                _redoSteps.Clear();
            }
        }

        private void OnStyleOverridesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _attachedOverrides.ForEach(o => o.StylesChanged -= OnStylesChanged);
            _attachedOverrides = new IStyleOverride[] { RangeStyles }.Concat(StyleOverrides).ToList();
            _attachedOverrides.ForEach(o => o.StylesChanged += OnStylesChanged);
            if (_viewManager != null)
            {
                _viewManager.InvalidateDraw(_document.ContentRange);
            }
        }

        private void OnStylesChanged(object sender, StyleOverrideChangeEventArgs e)
        {
            if (_viewManager != null)
            {
                _viewManager.InvalidateDraw(e.Range);
            }
        }

        #endregion
    }
}
