using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a run of text.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [DebuggerDisplay("C1Run Text=\"{Text}\"")]
    public class C1Run : C1Inline
    {
        /// <summary>
        /// Never null: the setter rejects null, and every edit path replaces the text with a
        /// non-null string result.
        /// </summary>
        private string _text = "";

        /// <summary>
        /// Gets or sets the text string contained by this Run.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // normalize newlines.
                string oldText = _text;
                // Normalizing before building the change means the new range, the pointer map and
                // the redo action all use the normalized length, not the length of the value
                // passed in.
                string newText = TextHelper.NormalizeNewlines(value);

                // The whole old content is replaced, so any pointer into this run is moved to 0 or
                // to the new length, depending on whether it is biased toward the end. For
                // example, replacing "hello" with "hi" sends an end-biased pointer at 3 to 2.
                TextChange(
                    TextChangedAction.Replace,
                    ContentRange,
                    new C1TextRange(new C1TextPointer(this, 0), new C1TextPointer(this, newText.Length)),
                    new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                    {
                        {
                            this,
                            (p, ib) => new C1TextPointer(this, (ib ? newText.Length : 0))
                        }
                    },
                    p => { (p.Element as C1Run).Text = oldText; },
                    p => { (p.Element as C1Run).Text = newText; },
                    () => { _text = newText; }
                );
            }
        }

        /// <summary>
        /// Gets a start position with respect to the content of this Run.
        /// </summary>
        public override C1TextPointer ContentStart
        {
            get
            {
                return new C1TextPointer(this, 0);
            }
        }

        /// <summary>
        /// Gets an end position with respect to the content of this Run.
        /// </summary>
        public override C1TextPointer ContentEnd
        {
            get
            {
                return new C1TextPointer(this, _text.Length);
            }
        }

        #region Operations

        /// <summary>
        /// Inserts the specified string into the current instance of the <see cref="C1Run"/>.
        /// </summary>
        /// <param name="index">The index in the current instance of the <see cref="C1Run"/> where the insertion begins.</param>
        /// <param name="text">The text string to insert.</param>
        public void Insert(int index, string text)
        {
            // A pointer after the insertion point moves right by the inserted length. A pointer
            // exactly at the insertion point moves only when it is end-biased. Inserting "ab" at 2
            // moves an offset of 5 to 7, and an end-biased offset of 2 to 4.
            TextChange(
                TextChangedAction.Insert,
                new C1TextRange(new C1TextPointer(this, index)),
                new C1TextRange(new C1TextPointer(this, index), new C1TextPointer(this, index + text.Length)),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                {
                    {
                        this,
                        (p, ib) => new C1TextPointer(this, p.Offset + (p.Offset > index || p.Offset == index && ib != false ? text.Length : 0))
                    }
                },
                p => { p.Element.Remove(index, text.Length); },
                p => { (p.Element as C1Run).Insert(index, text); },
                () => { _text = _text.Insert(index, text); }
            );
        }

        /// <summary>
        /// Deletes the specified number of characters from the current instance of the <see cref="C1Run"/>.
        /// </summary>
        /// <param name="start">The position in the current instance of the <see cref="C1Run"/> where the deletion begins.</param>
        /// <param name="count">The number of characters to remove.</param>
        /// <exception cref="ArgumentException">
        /// <para>
        /// <i>start</i> plus <i>count</i> indicates a position not within this instance.
        /// </para>
        /// <para>-or-</para>
        /// <para>
        /// <i>start</i> or <i>count</i> is less than zero.
        /// </para>
        /// </exception>
        public override void Remove(int start, int count)
        {
            // A zero-length delete records no change, so undo history gets no empty entry.
            if (count == 0) return;

            // The removed text is captured before the change so that undo can re-insert it. An
            // out-of-range start or count throws here, before any change is recorded.
            string oldText = _text.Substring(start, count);

            // Pointers inside the deleted span collapse to start, and pointers after it shift left
            // by count. Removing 3 characters at 2 maps offset 4 to 2 and offset 7 to 4.
            TextChange(
                TextChangedAction.Delete,
                new C1TextRange(new C1TextPointer(this, start), new C1TextPointer(this, start + count)),
                new C1TextRange(new C1TextPointer(this, start)),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                {
                    {
                        this,
                        (p, ib) => new C1TextPointer(this, p.Offset - Math.Max(Math.Min(p.Offset - start, count), 0))
                    }
                },
                p => { (p.Element as C1Run).Insert(p.Offset, oldText); },
                p => { (p.Element as C1Run).Remove(p.Offset, count); },
                () => { _text = _text.Remove(start, count); }
            );
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Splits current instance of the <see cref="C1Run"/> into two equal instances.
        /// The current instance of the <see cref="C1Run"/> provides a left side of source,
        /// and a new element - the right one (which comes next after the modified current instance).
        /// </summary>
        /// <param name="offset">The offset at which the current instance of the <see cref="C1Run"/> should be split.</param>
        /// <param name="splitEdges">A flag indicating whether elements at the very beginnning or end of the current instance's content should be split.</param>
        /// <returns>The <see cref="C1TextPointer"/> for a position which can be used to split tree branches previously occupied by
        /// the current instance of the <see cref="C1Run"/> and which now are orphaned by the split occured.</returns>
        public override C1TextPointer Split(int offset, bool splitEdges)
        {
            if (Parent == null)
            {
                throw new InvalidOperationException("Root element cannot be split.");
            }

            // Without splitEdges, a split at either edge creates no empty run. It returns the
            // position in the parent after or before this run instead.
            if (offset >= _text.Length && !splitEdges)
            {
                return new C1TextPointer(Parent, Index + 1);
            }

            if (offset == 0 && !splitEdges)
            {
                return new C1TextPointer(Parent, Index);
            }

            // The new run is filled and styled before the change is recorded, so the recorded
            // inserted range ends at its content start.
            C1Run newRun = (C1Run)CreateNewElement();
            newRun.Text = _text.Substring(offset);
            newRun.Style = new C1TextElementStyle(Style);

            TextChange(
                TextChangedAction.Insert,
                new C1TextRange(new C1TextPointer(this, offset)),
                new C1TextRange(new C1TextPointer(this, offset), newRun.ContentStart),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                {
                    {
                        this,
                        (p, ib) => {
                            // A pointer past the split point, or an end-biased pointer exactly at
                            // it, moves into the new run, rebased by offset. Splitting at 4 maps
                            // offset 6 to offset 2 of the new run.
                            if (p.Offset > offset || p.Offset == offset && ib)
                                return new C1TextPointer(newRun, p.Offset - offset);
                            else
                                return p;
                        }
                    },
                    {
                        Parent,
                        (p, ib) => p.Offset > Index ? new C1TextPointer(Parent, p.Offset + 1) : p
                    }
                },
                p => { p.Element.JoinSibling(); },
                p => { p.Element.Split(offset, splitEdges); },
                () => {
                    // Truncation happens inside the apply action, so the pointer mapping above
                    // sees the text from before the split.
                    _text = _text.Remove(offset, _text.Length - offset);

                    // Collection-change handling is suppressed while the sibling is inserted,
                    // because this structural edit is already reported through TextChange.
                    Parent.PreventCollectionChanged = true;
                    Parent.Children.Insert(Index + 1, newRun);
                    Parent.PreventCollectionChanged = false;
                }
            );
            // Index is read after the change is applied, so this points between this run and the
            // new run.
            return new C1TextPointer(Parent, Index + 1);
        }

        /// <summary>
        /// Joins the current instance of the <see cref="C1Run"/> with its following sibling <see cref="C1Run"/>.
        /// </summary>
        public override void JoinSibling()
        {
            if (NextSibling == null)
            {
                throw new InvalidOperationException("Invalid join: this element doesn't have a following sibling");
            }

            // Only runs of exactly the same runtime type are joined. A derived run next to a plain
            // one is rejected.
            if (GetType() != NextSibling.GetType())
            {
                throw new InvalidOperationException("Invalid join: next sibling has a different type");
            }

            // The end position is captured before the join, because ContentEnd grows once the text
            // is appended. The pointer mapping and undo both use this length.
            C1TextPointer oldEnd = ContentEnd;

            TextChange(
                TextChangedAction.Delete,
                new C1TextRange(ContentEnd, NextSibling.ContentStart),
                new C1TextRange(ContentEnd),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>
                {
                    {
                        NextSibling,
                        (p, ib) => new C1TextPointer(this, p.Offset + oldEnd.Offset)
                    },
                    {
                        Parent,
                        (p, ib) => p.Offset == Index + 1 ? oldEnd : (p.Offset > Index + 1 ? new C1TextPointer(Parent, p.Offset - 1) : p)
                    }
                },
                p => { p.Element.Split(oldEnd.Offset, false); },
                p => { p.Element.JoinSibling(); },
                () => {
                    // NextSibling is read inside the apply action while it is still a child,
                    // before the RemoveAt below detaches it.
                    _text += (NextSibling as C1Run).Text;

                    Parent.PreventCollectionChanged = true;
                    Parent.Children.RemoveAt(Index + 1);
                    Parent.PreventCollectionChanged = false;
                }
            );
        }

        /// <summary>
        /// Creates a new copy of current instance of the <see cref="C1Run"/>.
        /// </summary>
        /// <returns>A new copy of current instance of the <see cref="C1Run"/>.</returns>
        public override C1TextElement Clone()
        {
            C1TextElement clone = ShallowClone();
            (clone as C1Run).Text = Text;
            return clone;
        }

        #endregion

        internal override object GetContent(int index)
        {
            // An out-of-range index yields null instead of throwing.
            if (index < 0 || index >= _text.Length)
            {
                return null;
            }
            return _text[index];
        }
        internal override object GetContent(int start, int count)
        {
            // Start is clamped to the range 0 to length and count is trimmed to the remaining
            // text. An empty or negative span yields null, not an empty string.
            start = Math.Max(0, Math.Min(start, _text.Length));
            count = Math.Min(count, _text.Length - start);
            if (count > 0)
            {
                return _text.Substring(start, count);
            }
            return null;
        }
        internal override void SetContent(int index, object content)
        {
            // A null content is ignored. Any other object is inserted as its string form.
            if (content != null)
            {
                Insert(index, content.ToString());
            }
        }
    }
}
