using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using C1.Silverlight.RichTextBox.Documents;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Has children and can transform to a <see cref="StartTag"/> and <see cref="EndTag"/>.
    /// </summary>
    /// <remarks>
    /// Only editing operations that can be performed on a <see cref="C1TextElement"/> are:
    /// 
    /// Joining, Splitting, Removing, Grouping, SetValue and changing the inherited style. 
    /// Any other operations will need to be implemented by subclasses.
    /// </remarks>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1TextElement: IEnumerable<C1TextElement>
    {
        private C1TextElementStyle _style;
        private C1ObservableCollection<C1TextElement> _children = new C1ObservableCollection<C1TextElement>();
        private int _autoFixGeneration;
        private string _id = "";
        private StartTag _startTag;
        private EndTag _endTag;
        private Dictionary<C1TextElement, List<WeakReference>> _autoFix = new Dictionary<C1TextElement, List<WeakReference>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="C1TextElement"/> class
        /// </summary>
        public C1TextElement()
        {
            Style = new C1TextElementStyle();
            
            HandleCollectionChanges();
        }

        internal bool PreventCollectionChanged
        {
            get;
            set;
        }

        #region Style properties

        /// <summary>
        /// Identifies the font family style property
        /// </summary>
        public static readonly StyleProperty FontFamilyProperty = StyleProperty.Create<FontFamily>(TextHelper.DefaultFontFamily, TextHelper.EncodeFamily, TextHelper.DecodeFamily);

        /// <summary>
        /// Identifies the font style style property
        /// </summary>
        public static readonly StyleProperty FontStyleProperty = StyleProperty.Create<FontStyle>(FontStyles.Normal, TextHelper.EncodeStyle, TextHelper.DecodeStyle);

        /// <summary>
        /// Identifies the font weight style property
        /// </summary>
        public static readonly StyleProperty FontWeightProperty = StyleProperty.Create<FontWeight>(FontWeights.Normal, TextHelper.EncodeWeight, TextHelper.DecodeWeight);

        /// <summary>
        /// Identifies the font size style property
        /// </summary>
        public static readonly StyleProperty FontSizeProperty = new StyleProperty(12d, v => Math.Max((double)v, 1d), null);

        /// <summary>
        /// Identifies the text decorations style property
        /// </summary>
        public static readonly StyleProperty TextDecorationsProperty = new StyleProperty(null, true, false);

        /// <summary>
        /// Identifies the foreground style property
        /// </summary>
        public static readonly StyleProperty ForegroundProperty = new StyleProperty(new SolidColorBrush(Colors.Black), true, false);

        /// <summary>
        /// Identifies the background style property
        /// </summary>
        public static readonly StyleProperty BackgroundProperty = new StyleProperty(null, false, false);

        /// <summary>
        /// Identifies the border brush style property
        /// </summary>
        public static readonly StyleProperty BorderBrushProperty = new StyleProperty(null, false, false);

        /// <summary>
        /// Identifies the margin style property
        /// </summary>
        public static readonly StyleProperty MarginProperty = new StyleProperty(default(Thickness), false, true);

        /// <summary>
        /// Identifies the padding style property
        /// </summary>
        public static readonly StyleProperty PaddingProperty = new StyleProperty(default(Thickness), false, true);

        /// <summary>
        /// Identifies the border thickness style property
        /// </summary>
        public static readonly StyleProperty BorderThicknessProperty = new StyleProperty(default(Thickness), false, true);

        /// <summary>
        /// Identifies the cursor style property
        /// </summary>
        public static readonly StyleProperty CursorProperty = new StyleProperty(null, true, false);

        /// <summary>
        /// Identifies the tool tip style property
        /// </summary>
        public static readonly StyleProperty ToolTipProperty = new StyleProperty(null, true, false);

        /// <summary>
        /// Identifies the vertical alignment style property
        /// </summary>
        public static readonly StyleProperty VerticalAlignmentProperty = new StyleProperty(C1VerticalAlignment.Baseline);

        /// <summary>
        /// Identifies the line height style property
        /// </summary>
        public static readonly StyleProperty LineHeightProperty = new StyleProperty(1.3);

        /// <summary>
        /// Identifies the is editable style property
        /// </summary>
        public static readonly StyleProperty IsEditableProperty = new StyleProperty(true, true, false);

        /// <summary>
        /// Identifies the visibility style property
        /// </summary>
        public static readonly StyleProperty VisibilityProperty = new StyleProperty(C1Visibility.Visible);

        /// <summary>
        /// Identifies the text effect style property
        /// </summary>
        public static readonly StyleProperty TextEffectProperty = new StyleProperty(null, true, false);

        #endregion

        #region Styling

        /// <summary>
        /// Gets or sets the background
        /// </summary>
        public Brush Background
        {
            get { return GetValue<Brush>(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font family
        /// </summary>
        public FontFamily FontFamily
        {
            get { return GetValue<FontFamily>(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font size
        /// </summary>
        public double FontSize
        {
            get { return GetValue<double>(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font style
        /// </summary>
        public FontStyle FontStyle
        {
            get { return GetValue<FontStyle>(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font weight
        /// </summary>
        public FontWeight FontWeight
        {
            get { return GetValue<FontWeight>(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the foreground
        /// </summary>
        public Brush Foreground
        {
            get { return GetValue<Brush>(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text decorations
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public C1TextDecorationCollection TextDecorations
        {
            get { return GetValue<C1TextDecorationCollection>(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical alignment
        /// </summary>
        public C1VerticalAlignment VerticalAlignment
        {
            get { return GetValue<C1VerticalAlignment>(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the line height
        /// </summary>
        public double LineHeight
        {
            get { return GetValue<double>(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the margin
        /// </summary>
        public Thickness Margin
        {
            get { return GetValue<Thickness>(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the padding
        /// </summary>
        public Thickness Padding
        {
            get { return GetValue<Thickness>(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the border thickness
        /// </summary>
        public Thickness BorderThickness
        {
            get { return GetValue<Thickness>(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the border brush
        /// </summary>
        public Brush BorderBrush
        {
            get { return GetValue<Brush>(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cursor
        /// </summary>
        public Cursor Cursor
        {
            get { return GetValue<Cursor>(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tool tip
        /// </summary>
        public object ToolTip
        {
            get { return GetValue<object>(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets whether the element is editable
        /// </summary>
        public bool IsEditable
        {
            get { return GetValue<bool>(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility
        /// </summary>
        public C1Visibility Visibility
        {
            get { return GetValue<C1Visibility>(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text effect
        /// </summary>
        public Effect TextEffect
        {
            get { return GetValue<Effect>(TextEffectProperty); }
            set { SetValue(TextEffectProperty, value); }
        }

        #endregion

        /// <summary>
        /// Retrieves the collection of children for this element.
        /// </summary>
        public IList<C1TextElement> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Gets the index of this element in its parent's children. 
        /// This will be 0 if <see cref="C1TextElement.Parent"/> is null.
        /// </summary>
        public int Index
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether the element or any of its ancestors have their
        /// visibility set to Collapsed
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                for (var element = this; element != null; element = element.Parent)
                {
                    object val;
                    if (element.Style.TryGetValue(VisibilityProperty, out val)
                        && val.Equals(C1Visibility.Collapsed))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets an optional ID value that can be stored in the element. Usefull for
        /// navigating / finding a specific C1TextElement instance.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets the starting location of this element's content.
        /// </summary>
        public virtual C1TextPointer ContentStart
        {
            get
            {
                return new C1TextPointer(this, 0);
            }
        }

        /// <summary>
        /// Gets the ending location of this element's content.
        /// </summary>
        public virtual C1TextPointer ContentEnd
        {
            get
            {
                return new C1TextPointer(this, Children.Count);
            }
        }

        public C1TextRange ContentRange
        {
            get
            {
                return new C1TextRange(ContentStart, ContentEnd);
            }
        }

        /// <summary>
        /// Gets the tag object representing the starting tag of the document tree rooted in this element.
        /// </summary>
        public StartTag StartTag
        {
            get { return _startTag ?? (_startTag = new StartTag(this)); }
        }

        /// <summary>
        /// Gets the tag object representing the ending tag of the document tree rooted in this element.
        /// </summary>
        public EndTag EndTag
        {
            get { return _endTag ?? (_endTag = new EndTag(this)); }
        }

        /// <summary>
        /// Retrieves the parent of this element, or null if this is a root element.
        /// </summary>
        public C1TextElement Parent { get; internal set; }

        /// <summary>
        /// Retrieves the element preceding this element in its parent's children.
        /// </summary>
        public C1TextElement PreviousSibling { get; private set; }
        
        /// <summary>
        /// Retrieves the element following this element in its parent's children.
        /// </summary>
        public C1TextElement NextSibling { get; private set; }

        /// <summary>
        /// Tests whether this element may not have any children.
        /// </summary>
        public bool IsLeaf
        {
            get
            {
                return Children.Count == 0;
            }
        }

        /// <summary>
        /// Tests whether this element is a root element (has no parent).
        /// </summary>
        public bool IsRoot
        {
            get
            {
                return Parent == null;
            }
        }

        #region Events

        /// <summary>
        /// Occurs after the children's collection changes
        /// </summary>
        public event NotifyCollectionChangedEventHandler ChildrenChanged;

        private void OnChildrenChanged(NotifyCollectionChangedEventArgs args)
        {
            if (ChildrenChanged != null)
                ChildrenChanged(this, args);
        }

        /// <summary>
        /// Occurs before the document's content changes
        /// </summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanging;

        internal bool DisableTextChange { get; set; }

        /// <summary>
        /// Called when TextChanging event is raised
        /// </summary>
        /// <param name="args">The event args</param>
        protected virtual void OnTextChanging(C1TextChangedEventArgs args)
        {
            // DisableTextChange turns off both notices and the fixing of tracked positions
            // together, so edits made while it is set are neither undoable nor reflected in
            // tracked positions.
            if (DisableTextChange)
                return;

            // This is set before the handlers run, so the collection mutations inside a grouped
            // edit do not raise their own per-item notices. OnTextChanged clears it again.
            PreventCollectionChanged = true;

            // The event bubbles to every ancestor with this element as sender, so a handler on the
            // root sees all edits in the tree.
            for (var el = this; el != null; el = el.Parent)
                if (el.TextChanging != null)
                    el.TextChanging(this, args);
        }

        /// <summary>
        /// Occurs after the document's content changes
        /// </summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Called when TextChanged event is raised
        /// </summary>
        /// <param name="args">The event args</param>
        protected void OnTextChanged(C1TextChangedEventArgs args)
        {
            if (DisableTextChange)
                return;

            // Only the element that owns the change fixes positions. Otherwise ancestors receiving
            // the bubbled notice would apply the transforms again.
            if (args.Source == this)
                FixAutoPositions(args.FixedElements, args);
            
            for (var el = this; el != null; el = el.Parent)
                if (el.TextChanged != null)
                    el.TextChanged(this, args);

            PreventCollectionChanged = false;
        }

        /// <summary>
        /// Wraps a structural edit in a single before/after pair of notices. The change delegate
        /// must only mutate; the notices come from here.
        /// </summary>
        internal void TextChange(TextChangedAction action, C1TextRange oldRange, C1TextRange range,
                                 Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>> transforms,
                                 Action<C1TextPointer> undo, Action<C1TextPointer> redo, Action change)
        {
            var args = new C1TextChangedEventArgs(
                this,
                action,
                oldRange,
                range,
                null,
                transforms,
                undo,
                redo
            );
            
            OnTextChanging(args);

            change();

            OnTextChanged(args);
        }

        #endregion

        #region Edit operations

        /// <summary>
        /// Splits this element by making a copy of this element and making that the following sibling.
        /// Content after the given <paramref name="offset"/> is moved to the new element.
        /// </summary>
        /// <param name="offset">Offset where the split will take place</param>
        /// <param name="splitEdges">
        ///     When true splits elements at the <paramref name="offset"/>.
        ///     When false returns the position at the <paramref name="offset"/>.
        /// </param>
        /// <returns>
        ///     The <see cref="C1TextPointer"/> before the new element.
        /// </returns>
        public virtual C1TextPointer Split(int offset, bool splitEdges)
        {
            if (Parent == null)
                throw new InvalidOperationException("Root element cannot be split.");

            // Without splitEdges, splitting at either edge creates no empty element and just
            // returns the position beside this element in the parent.
            if (offset >= ContentEnd.Offset && !splitEdges)
                return new C1TextPointer(Parent, Index + 1);

            if (offset == 0 && !splitEdges)
                return new C1TextPointer(Parent, Index);

            // The copy keeps this element's style but not its Id, unlike ShallowClone.
            var newElement = CreateNewElement();

            newElement.Style = new C1TextElementStyle(Style);

            var action = TextChangedAction.Insert;

            var oldRange = new C1TextRange(new C1TextPointer(this, offset));
            var newRange = new C1TextRange(new C1TextPointer(this, offset), newElement.ContentStart);

            var transforms = new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                {
                    { this, (p, ib) => (p.Offset <= offset && (p.Offset != offset || !ib))
                            ? p
                            : new C1TextPointer(newElement, p.Offset - offset) },
                    { Parent, (p, ib) => p.Offset > Index
                                ? new C1TextPointer(Parent, p.Offset + 1)
                                : p }
                };

            TextChange(action, oldRange, newRange, transforms,
                p => { p.Element.JoinSibling(); },
                p => { p.Element.Split(offset, splitEdges); },
                delegate
                    {
                        // The same index is removed repeatedly while Children shrinks. The loop
                        // ends when Count drops to offset, because i itself never changes.
                        for (var i = offset; i < Children.Count; )
                        {
                            var ch = Children[offset];
                            Children.RemoveAt(offset);
                            newElement.Children.Add(ch);
                        }

                        // Inserting into the parent is part of this one change, so the parent's
                        // own per-item notice is suppressed.
                        Parent.PreventCollectionChanged = true;
                        Parent.Children.Insert(Index + 1, newElement);
                        Parent.PreventCollectionChanged = false;
                    }
                );

            // the new offset is the start of the new element,
            // given that we've already performed all edits.
            return new C1TextPointer(Parent, Index + 1);
        }

        /// <summary>
        /// Joins this element with its following sibling.
        /// </summary>
        /// <remarks>
        /// Assumes that the following sibling is of the same type.
        /// </remarks>
        public virtual void JoinSibling()
        {
            if (NextSibling == null)
                throw new InvalidOperationException("Invalid join: this element doesn't have a following sibling");

            if (GetType() != NextSibling.GetType())
                throw new InvalidOperationException("Invalid join: next sibling has a different type");

            // The end is captured before the join so that the transforms and undo can refer to the
            // old boundary. Example: with 4 children here, the next sibling's offset 2 becomes
            // offset 6 here.
            var oldEnd = ContentEnd;

            var action = TextChangedAction.Remove;
            var oldRange = new C1TextRange(ContentEnd, NextSibling.ContentStart);

            var range = new C1TextRange(ContentEnd);

            var transforms = new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                {
                    { NextSibling, (p, ib) => new C1TextPointer(this, p.Offset + oldEnd.Offset) },
                    { 
                      Parent, 
                      (p, ib) => p.Offset == Index + 1
                              ? oldEnd
                              : p.Offset > Index + 1
                                  ? new C1TextPointer(Parent, p.Offset - 1)
                                  : p
                    }
                };

            TextChange(action, oldRange, range, transforms,
                p => { p.Element.Split(oldEnd.Offset, false); },
                p => { p.Element.JoinSibling(); },
                () =>
                    {
                        // The next sibling's children are copied before it is cleared. Its Reset
                        // notice is suppressed, but Add on this element still goes through this
                        // element's collection handlers.
                        var nextChildren = NextSibling.Children.ToList();
                        NextSibling.PreventCollectionChanged = true;
                        NextSibling.Children.Clear();
                        NextSibling.PreventCollectionChanged = false;
                        foreach (var ch in nextChildren)
                        {
                            Children.Add(ch);
                        }

                        Parent.PreventCollectionChanged = true;
                        Parent.Children.RemoveAt(Index + 1);
                        Parent.PreventCollectionChanged = false;
                    }
                );
        }

        /// <summary>
        /// Called by <see cref="Split(int)"/> to create a new element of the same type. 
        /// This method calls the default constructor
        /// in order to create a new <see cref="C1TextElement"/>.
        /// </summary>
        /// <remarks>
        /// Subclasses may override this method to provide additional constructor parameters.
        /// </remarks>
        /// <returns>A new element of the correct type</returns>
        public virtual C1TextElement CreateNewElement()
        {
            // Reflection is used so that subclasses get a copy of their own type. Subclasses
            // without a public parameterless constructor must override this method.
            var defaultCtor = GetType().GetConstructor(Type.EmptyTypes);

            if (defaultCtor == null)
                throw new InvalidOperationException("C1TextElement subclasses should have default constructors or override the CreateNewElement method.");

            return defaultCtor.Invoke(null) as C1TextElement;
        }

        /// <summary>
        /// Splits this element by making a copy of this element and making that the following sibling.
        /// Content after the given <paramref name="offset"/> is moved to the new element.
        /// </summary>
        /// <param name="offset">Offset where the split will take place</param>
        /// <returns>
        ///     The <see cref="C1TextPointer"/> where the new element starts.
        /// </returns>
        public C1TextPointer Split(int offset)
        {
            return Split(offset, false);
        }

        /// <summary>
        /// Removes the specified number of elements starting at the specified index
        /// </summary>
        /// <param name="start">Index to start from</param>
        /// <param name="count">Count to remove</param>
        public virtual void Remove(int start, int count)
        {
            // Stops early when the list runs out, so a count past the end removes only what
            // exists.
            for (var i = 0; i < count && start < Children.Count; i++)
                Children.RemoveAt(start);
        }

        /// <summary>
        /// Removes this element and its children from the tree
        /// </summary>
        public void Remove()
        {
            // Throws on a root element, because Parent is null there.
            Parent.Remove(Index, 1);
        }

        #endregion

        /// <summary>
        /// Enumerates child elements.
        /// </summary>
        /// <returns>An enumerator over this element's children.</returns>
        public IEnumerator GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        // explicit interface implementation is needed because
        // Silverlight requires the non-generic implementation to return an IEnumerator.
        IEnumerator<C1TextElement> IEnumerable<C1TextElement>.GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        /// <summary>
        /// Gets the ancestors of this element, ordered from root to parent.
        /// </summary>
        /// <returns>The list of elements between the root and this element.</returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public List<C1TextElement> GetParents()
        {
            var result = new List<C1TextElement>();
            for (var element = Parent; element != null; element = element.Parent)
                result.Insert(0, element);

            return result;
        }

        /// <summary>
        /// Gets the root element of the tree this element is in.
        /// </summary>
        /// <returns>The root element</returns>
        public C1TextElement Root
        {
            get
            {
                var result = this;
                while (result.Parent != null)
                    result = result.Parent;

                return result;
            }
        }

        /// <summary>
        /// Gets this element's style collection.
        /// </summary>
        /// <returns>The style for the element</returns>
        public C1TextElementStyle Style
        {
            get { return _style; }

            internal set { _style = value; }
        }

        /// <summary>
        /// Retrieves the value of the specified style property for this element.
        /// </summary>
        /// <typeparam name="T">The type of value expected</typeparam>
        /// <param name="prop">The style property to retrieve</param>
        /// <returns>The value for the property, or the property's default value if not present</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public T GetValue<T>(StyleProperty prop)
        {
            object val;
            // Own value wins. Only properties marked inherited fall through to the parent, and the
            // rest use the property default.
            if (Style.TryGetValue(prop, out val))
                return (T)val;

            if (Parent != null && prop.Inherited)
                return Parent.GetValue<T>(prop);

            return (T)prop.DefaultValue;
        }

        /// <summary>
        /// Sets the value of the specified style property for this element. 
        /// </summary>
        /// <typeparam name="T">The type of value expected</typeparam>
        /// <param name="prop">The style property to set</param>
        /// <param name="value">The value to set for the property.</param>
        public void SetValue<T>(StyleProperty prop, T value)
        {
            var old = Style.ContainsKey(prop);
            Action<C1TextPointer> undo;
            if (old)
            {
                var oldValue = (T)Style[prop];
                // Setting an equal value returns before any notice, so no empty undo step is
                // recorded.
                if (object.Equals(oldValue, value))
                    return;

                undo = p => { p.Element.SetValue(prop, oldValue); };
            }
            else
                undo = p => { p.Element.Style.Remove(prop); };

            var args = new C1TextChangedEventArgs(
                this,
                TextChangedAction.StyleChange,
                ContentRange,
                ContentRange,
                prop,
                null,
                undo,
                p => { p.Element.SetValue(prop, value); }
                );

            OnTextChanging(args);
            Style[prop] = value;
            OnTextChanged(args);

            if (StyleChanged != null)
                StyleChanged(this, prop);

            // Inherited changes also notify every descendant, with this element as sender, because
            // their computed values may change.
            if (prop.Inherited)
                foreach (var el in this.EnumerateSubtree().Skip(1))
                    if (el.StyleChanged != null)
                        el.StyleChanged(this, prop);
        }

        /// <summary>
        /// Clears the value for this element and the specified property.
        /// </summary>
        /// <param name="prop">The property to remove</param>
        public void ClearValue(StyleProperty prop)
        {
            // Clearing an absent value raises nothing.
            if (!Style.ContainsKey(prop))
                return;

            var oldValue = Style[prop];

            var args = new C1TextChangedEventArgs(
                this,
                TextChangedAction.StyleChange,
                ContentRange,
                ContentRange,
                prop,
                null,
                p => { p.Element.SetValue(prop, oldValue); },
                p => { p.Element.ClearValue(prop); }
                );

            OnTextChanging(args);
            Style.Remove(prop);
            OnTextChanged(args);

            if (StyleChanged != null)
                StyleChanged(this, prop);

            if (prop.Inherited)
                foreach (var el in this.EnumerateSubtree().Skip(1))
                    if (el.StyleChanged != null)
                        el.StyleChanged(this, prop);
        }

        /// <summary>
        /// Enumerates the subtree rooted in this element.
        /// </summary>
        /// <returns>All elements in this subtree</returns>
        public IEnumerable<C1TextElement> EnumerateSubtree()
        {
            var stack = new Stack<C1TextElement>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var cur = stack.Pop();
                yield return cur;

                // Children are pushed in reverse so that they pop in document order, giving a
                // pre-order walk.
                foreach (var child in cur.Children.Reverse())
                    stack.Push(child);
            }
        }

        /// <summary>
        /// Enumerates elements starting from this element
        /// </summary>
        /// <param name="dir">The direction to lookup</param>
        /// <returns>A sequence of <see cref="C1TextElement"/> in the given direction</returns>
        public IEnumerable<C1TextElement> Enumerate(LogicalDirection dir)
        {
            var dirInt = dir == LogicalDirection.Forward ? 1 : -1;
            var position = ContentStart.GetPositionAtOffset(dirInt);
            while (position != null)
            {
                if (position == position.Element.ContentStart)
                    yield return position.Element;

                // Leaves are skipped across in one step rather than offset by offset, so each leaf
                // is yielded only once, at its ContentStart.
                if (position.Element.IsLeaf && position != position.Element.ContentStart && dir == LogicalDirection.Backward)
                    position = position.Element.ContentStart;

                else if (position.Element.IsLeaf && position != position.Element.ContentEnd && dir == LogicalDirection.Forward)
                    position = position.Element.ContentEnd;

                else
                    position = position.GetPositionAtOffset(dirInt);
            }
        }

        #region Tree methods

        /// <summary>
        /// Creates a clone of this element
        /// </summary>
        /// <returns>The created clone</returns>
        public virtual C1TextElement Clone()
        {
            var copy = ShallowClone();
            foreach (var child in Children)
                copy.Children.Add(child.Clone());

            return copy;
        }

        /// <summary>
        /// Called by <see cref="Clone"/> to create a new instance of the right type and takes
        /// all known properties from this.
        /// This method uses <see cref="CreateNewElement"/> to create the element.
        /// Subclasses may return a more specific type and override this method to
        /// copy additional properties that would otherwise not get copied.
        /// </summary>
        public virtual C1TextElement ShallowClone()
        {
            var result = CreateNewElement();

            result.Style = new C1TextElementStyle(Style);

            result.Id = Id;

            return result;
        }

        /// <summary>
        /// Tests whether the given type is allowed as a child element for this element
        /// </summary>
        /// <param name="type">Type of the element to test</param>
        /// <returns>Whether the passed type is allowed as a child</returns>
        public virtual bool IsValidChild(Type type)
        {
            return false;
        }

        /// <summary>
        /// Groups the specified children in a new element
        /// </summary>
        /// <param name="parent">The element to group the wrapped elements in</param>
        /// <param name="start">The index to start wrapping elements</param>
        /// <param name="count">The number of elements to wrap</param>
        public void Group(C1TextElement parent, int start, int count)
        {
            // A count of zero returns before any notice is raised, so no empty group or undo step
            // is created.
            if (count == 0)
                return;
            
            // The redo step must not reuse the live parent, which undo ungroups and detaches, so
            // it keeps a shallow copy.
            var parentCopy = parent.ShallowClone();

            var action = TextChangedAction.Group;

            var oldRange = new C1TextRange(new C1TextPointer(this, start), new C1TextPointer(this, start + count));
            var newRange = new C1TextRange(new C1TextPointer(this, start), new C1TextPointer(this, start + 1));

            var transforms = new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>();
            // Pointers outside the grouped span stay in this element, and those past it shift left
            // by count minus one. Pointers inside move into the group, relative to start. Example:
            // grouping 3 at index 2 maps 6 to 4 and 3 to parent offset 1.
            transforms.Add(this, (p, ib) => (p.Offset <= start && (p.Offset != start || !ib))||(p.Offset >= start + count && (p.Offset != start + count || ib))
                        ? new C1TextPointer(this, (p.Offset >= start + count ? p.Offset - count + 1 : p.Offset))
                        : new C1TextPointer(parent, p.Offset - start));
           
            TextChange(action, oldRange, newRange, transforms,
                       p => { p.Element.Children[p.Offset].UnGroup(); },
                       p => { p.Element.Group(parentCopy, start, count); },
                       delegate {
                           // The grouped children are captured before Remove detaches them, and
                           // they are then re-added to the group in order.
                           var groupChildren = Children.Skip(start).Take(count).ToList();
                           Remove(start, count);
                           groupChildren.ForEach(e => parent.Children.Add(e));
                           Children.Insert(start, parent);
                       });
        }

        /// <summary>
        /// Ungroups this element into its parent
        /// </summary>
        public void UnGroup()
        {
            if (Parent == null)
                return;

            var index = Index;
            var parent = Parent;
            // Count and index are captured before the change runs, because removing this element
            // resets Index and the undo and redo closures need the original values.
            var count = Children.Count;
            var thisCopy = ShallowClone();

            var action = TextChangedAction.Group;

            var oldRange = new C1TextRange(new C1TextPointer(parent, index), new C1TextPointer(parent, index + 1));
            var newRange = new C1TextRange(new C1TextPointer(parent, index), new C1TextPointer(parent, index + Children.Count));

            var transforms = new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>();
            transforms.Add(this, (p, ib) => new C1TextPointer(parent, p.Offset + index));
            // This element's slot expands into its children, so later parent offsets shift right
            // by count minus one.
            transforms.Add(parent, (p, ib) => new C1TextPointer(parent, p.Offset>index ? p.Offset + count - 1: p.Offset));
            
            parent.TextChange(action, oldRange, newRange, transforms,
                       p => { p.Element.Group(thisCopy, index, count); },
                       p => { p.Element.Children[index].UnGroup(); },
                       delegate {
                           // This element is removed first, which detaches it. Its own Children
                           // list stays intact and is moved into the parent in order.
                           parent.Remove(index, 1);
                           var idx = index;
                           foreach (var ch in Children)
                           {
                               parent.Children.Insert(idx, ch);
                               ++idx;
                           }
                       });
        }

        #endregion

        internal uint FontWeightCode
        {
            get { return GetCodedValue<uint>(FontWeightProperty); }
        }

        internal uint FontStyleCode
        {
            get { return GetCodedValue<uint>(FontStyleProperty); }
        }

        internal uint FontFamilyCode
        {
            get { return GetCodedValue<uint>(FontFamilyProperty); }
        }

        /// <summary>
        /// This resolves the coded form exactly as GetValue does: own value first, then the
        /// inherited parent value, then the default.
        /// </summary>
        internal T GetCodedValue<T>(StyleProperty prop)
        {
            object val;
            if (Style.CodedDictionary.TryGetValue(prop, out val))
                return (T)val;

            if (Parent != null && prop.Inherited)
                return Parent.GetCodedValue<T>(prop);

            return (T)prop.CodedDefaultValue;
        }

        /// <summary>
        /// Gets the style containing all computed style values
        /// </summary>
        internal C1TextElementStyle ComputedStyle
        {
            get
            {
                // Inherited values are added to this element's own style from the parent upward;
                // a value already there stays, so the element's own value wins, then the nearest
                // ancestor's, as in GetValue.
                var result = new C1TextElementStyle(Style);

                foreach (var el in GetParents().Reverse<C1TextElement>())
                    foreach (var style in el.Style)
                        if (style.Key.Inherited && !result.ContainsKey(style.Key))
                            result[style.Key] = style.Value;

                return result;
            }
        }

        /// <summary>
        /// Notifies when a <see cref="StyleProperty"/> is changed
        /// </summary>
        internal event Action<C1TextElement, StyleProperty> StyleChanged;

        /// <summary>
        /// The value with the given index as content of this element.
        /// Returns null if there is no content at the given index.
        /// The index only has meaning to specify the position of the value
        /// in the Child collection.
        /// </summary>
        /// <remarks>
        /// This method is used by <see cref="C1TextRange"/> when
        /// returning content over a subrange.
        /// </remarks>
        internal virtual object GetContent(int index)
        {
            return null;
        }

        /// <summary>
        /// Returns the content in the specified range.
        /// Values that can't be split should be ignored in the given range.
        /// </summary>
        internal virtual object GetContent(int start, int count)
        {
            return null;
        }

        /// <summary>
        /// Sets the passed content in the given index of child elements.
        /// </summary>
        internal virtual void SetContent(int index, object content)
        { }

        /// <summary>
        /// Tests whether this element has content, either in the form
        /// of child elements, tag start or end elements or a combination of these.
        /// </summary>
        internal bool HasContent { get { return ContentEnd.DistanceTo(ContentStart) > (Children.FirstOrDefault() is C1Block ? 2 : 0); } }

        internal void AutoFix(AutoTextPosition autoPosition)
        {
            AutoFixAdd(autoPosition.Value.Element, new WeakReference(autoPosition));
        }

        /// <summary>
        /// A range whose two ends lie in different elements is registered under both, so that a
        /// change to either one re-fixes it.
        /// </summary>
        internal void AutoFix(AutoTextRange autoRange)
        {
            AutoFixAdd(autoRange.Value.Start.Element, new WeakReference(autoRange));
            if (autoRange.Value.Start.Element != autoRange.Value.End.Element)
                AutoFixAdd(autoRange.Value.End.Element, new WeakReference(autoRange));
        }

        /// <summary>
        /// All registrations are kept in the root's dictionary, whatever element this is called on.
        /// Elements therefore have to be attached to their final tree before positions are tracked
        /// in them.
        /// </summary>
        private void AutoFixAdd(C1TextElement element, WeakReference auto)
        {
            List<WeakReference> list;
            if (!Root._autoFix.TryGetValue(element, out list))
                Root._autoFix[element] = list = new List<WeakReference>();

            list.Add(auto);
        }

        /// <summary>
        /// Rewrites every tracked position or range anchored in one of the changed elements, then
        /// re-registers it under whatever element it now points into. Each handle is removed from
        /// its old list first, so a handle can never be fixed twice from a stale registration.
        /// </summary>
        private void FixAutoPositions(IEnumerable<C1TextElement> fixedElements, C1TextChangedEventArgs textChange) // Brute Force!
        {
            // The generation counter lets a range that is registered under both its start and its
            // end element be transformed only once per change. Without it, the second pass would
            // apply the transform to an already-moved range.
            Root._autoFixGeneration++;

            var affected = new List<WeakReference>();
            List<WeakReference> af;
            foreach (var el in fixedElements)
                if (Root._autoFix.TryGetValue(el, out af))
                {
                    // Entries are copied out and the original lists are emptied before any fixing
                    // starts. AutoFix and AutoFixAdd append back into these same lists, and
                    // appending while they are being walked would reprocess the new entries.
                    affected.AddRange(af);
                    af.Clear();
                }

            foreach (var weak in affected)
            {
                // The target can be null once the tracked object has been collected. It then
                // matches neither type test, so it is dropped simply by not being re-added.
                var ap = weak.Target;
                if (ap is AutoTextPosition)
                {
                    var auto = ap as AutoTextPosition;
                    auto.Value = textChange.Fix(auto.Value, auto.InsertBefore);
                    AutoFix(auto);
                }
                else if (ap is AutoTextRange)
                {
                    var auto = ap as AutoTextRange;
                    if (auto.Generation != Root._autoFixGeneration)
                    {
                        auto.Generation = Root._autoFixGeneration;
                        var oldVal = auto.Value;
                        auto.Value = new C1TextRange(
                            textChange.Fix(auto.Value.Start, auto.InsertBefore),
                            textChange.Fix(auto.Value.End, auto.InsertBefore));

                        // A range end that sits in an element this change did not touch is still
                        // registered under that element. Registering it again there would create a
                        // duplicate entry.
                        if (fixedElements.Contains(oldVal.Start.Element))
                            AutoFixAdd(auto.Value.Start.Element, weak);

                        if (fixedElements.Contains(oldVal.End.Element) && auto.Value.Start.Element != auto.Value.End.Element)
                            AutoFixAdd(auto.Value.End.Element, weak);
                    }
                }
            }

            // Lists are removed only when they end up empty. Elements that are now empty or
            // detached then leave no dictionary keys behind that would keep them alive.
            foreach (var el in fixedElements)
            {
                List<WeakReference> l;
                if (Root._autoFix.TryGetValue(el, out l) && l.Count == 0)
                    Root._autoFix.Remove(el);
            }
        }

        private void HandleCollectionChanges()
        {
            C1TextChangedEventArgs textChangedArgs = null;
            List<C1TextElement> cleared = null;
            Func<int, int, C1TextRange> range = (start, end) => new C1TextRange(new C1TextPointer(this, start), new C1TextPointer(this, end));

            // This builds the change notice, with its undo, redo and position transforms, before
            // the collection mutates. The removed or replaced children are still present at this
            // point, so they can be cloned and their subtrees enumerated.
            _children.CollectionChanging += (s, e) =>
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            // Only the first new item is cloned for redo. The transform and range
                            // use NewItems.Count, but undo and redo act on exactly one child, so
                            // this path assumes single-item adds.
                            var itemClone = (e.NewItems[0] as C1TextElement).Clone();

                            var undo = new Action<C1TextPointer>(p => { p.Element.Remove(p.Offset, 1); });
                            var redo = new Action<C1TextPointer>(p => { p.Element.Children.Insert(p.Offset, itemClone); });

                            textChangedArgs = new C1TextChangedEventArgs(this, TextChangedAction.Insert,
                                range(e.NewStartingIndex, e.NewStartingIndex), range(e.NewStartingIndex, e.NewStartingIndex + e.NewItems.Count),
                                    null, new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                                    {
                                        { this, (p, ib) => new C1TextPointer(this, (p.Offset > e.NewStartingIndex || p.Offset == e.NewStartingIndex && ib != false) ? p.Offset + e.NewItems.Count : p.Offset) }
                                    }, undo, redo);

                            break;

                        case NotifyCollectionChangedAction.Remove:
                            var index = e.OldStartingIndex;
                            var transforms = new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                                {
                                    {this, (p, ib) => new C1TextPointer(this,
                                        p.Offset - Math.Max(Math.Min(p.Offset - index, e.OldItems.Count), 0))}
                                };

                            // Every element in a removed subtree is mapped to the removal point in
                            // this element, so tracked positions inside deleted content survive
                            // the removal.
                            for (var i = 0; i < e.OldItems.Count; i++)
                                foreach (var el in Children[index + i].EnumerateSubtree())
                                    transforms[el] = (p, ib) => new C1TextPointer(this, index);

                            itemClone = (e.OldItems[0] as C1TextElement).Clone();

                            undo = new Action<C1TextPointer>(p => { p.Element.Children.Insert(p.Offset, itemClone); });
                            redo = new Action<C1TextPointer>(p => { p.Element.Remove(p.Offset, 1); });

                            textChangedArgs = new C1TextChangedEventArgs(this, TextChangedAction.Remove,
                                range(e.OldStartingIndex, e.OldStartingIndex + e.OldItems.Count), range(e.OldStartingIndex, e.OldStartingIndex),
                                    null, transforms, undo, redo);
                            break;

                        case NotifyCollectionChangedAction.Replace:
                            var ix = e.NewStartingIndex;
                            var replaceTransforms = new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                                {
                                    { this, (p, ib) => new C1TextPointer(this, p.Offset == ix || p.Offset == ix + 1 ? (ib != false ? ix + 1 : ix) : p.Offset) }
                                };
                            foreach (var el in Children[ix].EnumerateSubtree())
                                replaceTransforms[el] = (p, ib) => new C1TextPointer(this, ib != false ? ix + 1 : ix);

                            var oldItemClone = (e.OldItems[0] as C1TextElement).Clone();
                            var newItemClone = (e.NewItems[0] as C1TextElement).Clone();

                            undo = new Action<C1TextPointer>(p => { p.Element.Children[p.Offset] = oldItemClone; });
                            redo = new Action<C1TextPointer>(p => { p.Element.Children[p.Offset] = newItemClone; });

                            textChangedArgs = new C1TextChangedEventArgs(this, TextChangedAction.Replace,
                                range(e.NewStartingIndex, e.NewStartingIndex + 1), range(e.NewStartingIndex, e.NewStartingIndex + 1),
                                    null, replaceTransforms, undo, redo);
                            break;

                        case NotifyCollectionChangedAction.Reset:
                            // The children are cloned before the clear so that undo can rebuild
                            // them. Every pointer in the subtree, including ones in this element,
                            // collapses to ContentStart.
                            var oldItems = Children.Select(el => el.Clone()).ToList();
                            cleared = Children.ToList();
                            textChangedArgs = new C1TextChangedEventArgs(this, TextChangedAction.Remove,
                                range(0, Children.Count), range(0, 0),
                                    null, EnumerateSubtree().ToDictionary(el => el, el => (Func<C1TextPointer, bool, C1TextPointer>)((p, ib) => ContentStart)), p =>
                                        {
                                            oldItems.ForEach(el => p.Element.Children.Add(el));
                                        }, p => { p.Element.Children.Clear(); });
                            break;
                    }

                    // Edit methods set PreventCollectionChanged while they perform their own
                    // grouped change, so the inner collection events raise no separate notices.
                    // OnTextChanging sets the flag true, which is why it is reset here.
                    if (!PreventCollectionChanged)
                    {
                        OnTextChanging(textChangedArgs);
                        PreventCollectionChanged = false;
                    }
                };
            
            // Parent, Index and sibling links are rebuilt here after every collection change. They
            // are never set anywhere else, so bypassing _children would leave them stale.
            _children.CollectionChanged += (s, e) =>
                {
                    var oldItems = e.OldItems;
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            foreach (C1TextElement el in e.NewItems)
                                el.Parent = this;
                            break;

                        case NotifyCollectionChangedAction.Replace:
                            (e.NewItems[0] as C1TextElement).Parent = this;
                            break;

                        case NotifyCollectionChangedAction.Reset:
                            // the cleared children are detached below, like removed ones
                            oldItems = cleared;
                            break;
                    }

                    // Detached elements lose their parent and sibling links and report Index 0,
                    // which is what the Index documentation promises for parentless elements.
                    if (oldItems != null)
                        foreach (C1TextElement el in oldItems)
                        {
                            el.Parent = null;
                            el.Index = 0;
                            el.PreviousSibling = null;
                            el.NextSibling = null;
                        }

                    var index = 0;
                    C1TextElement prev = null;
                    foreach (var el in Children)
                    {
                        el.Index = index;
                        el.PreviousSibling = prev;
                        el.NextSibling = null;
                        if (prev != null)
                            prev.NextSibling = el;

                        prev = el;
                        ++index;
                    }

                    OnChildrenChanged(e);

                    // The change notice is raised only after the parent and index links are fixed,
                    // so handlers and the transforms see the new shape of the tree.
                    if (!PreventCollectionChanged)
                        OnTextChanged(textChangedArgs);
                };
        }
    }
}
