/*
 * Extension methods that edit a tree of text elements, addressed by pointers that pair an element
 * with a child or character offset. Delete walks a range forward and removes whole elements or
 * slices of content. It then merges the list items or paragraphs left at the two ends. The
 * line-break methods split the tree upward at the pointer. Text insertion finds or creates a run
 * at the caret, splitting runs when a different style is required. The list and hyperlink commands
 * wrap runs of sibling elements in new containers with Group and remove containers with UnGroup.
 */
namespace C1.Silverlight.RichTextBox {
    using C1.Silverlight.RichTextBox.Documents;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    public static class EditExtensions {
        /// <summary>
        /// Returns the start pointer after the range is removed. Each loop pass handles the element
        /// under the current pointer, then either moves the pointer or stops once the end has been
        /// reached.
        /// </summary>
        public static C1TextPointer Delete(this C1TextRange range) {
            AutoTextPosition start = new AutoTextPosition(range.Start), end = new AutoTextPosition(range.End);
            // The style is captured before anything is removed, so a run added below to an emptied
            // block keeps the formatting of the deleted text.
            C1TextElementStyle singleStyle = new C1TextElementStyle(range.Start.ClosestCaret.Element.Style);

            for (C1TextPointer position = range.Start;
                 position != null && position <= end;) {
                C1TextElement elem = position.Element;
                // An element is removed whole only if the range covers it through its end and
                // either began strictly after the range start or is an inline. A block where the
                // range starts is kept so the join below can merge into it.
                if (position == position.Element.ContentStart && end >= elem.ContentEnd && !elem.IsRoot &&
                    (start < elem.ContentStart || elem is C1Inline)) {
                    // The pointer is taken while elem still has its index. After Remove, the next
                    // sibling occupies that slot, so the loop continues there.
                    position = new C1TextPointer(elem.Parent, elem.Index);
                    elem.Remove();
                    if (end == elem.ContentEnd) {
                        break;
                    }
                    continue;
                }
                // The range ends inside this element, so only the slice from the pointer to the
                // end offset is cut and the walk is over.
                if (end.Value.Element == elem) {
                    elem.Remove(position.Offset, end.Value.Offset - position.Offset);
                    break;
                }
                if (elem.ContentEnd <= end) {
                    elem.Remove(position.Offset, elem.ContentEnd.Offset - position.Offset);
                    position = position.GetPositionAtOffset(1);
                } else {
                    // The end lies in a deeper descendant. The loop climbs to the direct child of
                    // elem that contains it and removes only the children before that child, so
                    // the next pass enters it.
                    C1TextElement e = end.Value.Element;

                    while (e.Parent != elem) {
                        e = e.Parent;
                    }
                    elem.Remove(position.Offset, e.Index - position.Offset);
                    position = position.GetPositionAtOffset(1);
                }
            }

            // List items are tried first, paragraphs otherwise. For example, deleting from the
            // middle of paragraph A to the middle of sibling B leaves A's head and B's tail, and
            // Join appends B's remaining children to A.
            if ( !Join<C1ListItem>(start, end)) {
                Join<C1Paragraph>(start, end);
            }


            C1TextPointer pos = start.Value.ClosestCaret;
            // A block left without children gets an empty styled run, and start moves into it, so
            // the caret has a run to type into.
            if (pos.Element is C1Block && pos.Element.IsLeaf) {
                pos.Element.Children.Add(new C1Run() {Style = singleStyle});
                start.Value = pos.Element.Children[0].ContentStart;
            }


            return start;
        }

        /// <summary>
        /// While the edit runs, the handler rewrites the captured pointer through e.Fix on every
        /// TextChanged event. The returned pointer therefore follows the splits and inserts below.
        /// The handler is detached before returning.
        /// </summary>
        public static C1TextPointer InsertHardLineBreak(this C1TextPointer position) {
            var root = position.Element.Root;
            EventHandler<C1TextChangedEventArgs> action = (s, e) => {
                                                              position = e.Fix(position, true);
                                                          };

            root.TextChanged += action;
            var item = FindParent<C1ListItem>(position);
            if (item != null) {
                // A list item with content is split into a new item. An empty item is taken out of
                // its list instead. A new element with no children gets a child so the caret can
                // be placed in it.
                if (item.HasContent) {
                    var newItem = Insert<C1ListItem>(position);
                    if (newItem.IsLeaf) {
                        newItem.Children.Add(new C1Paragraph() {
                            new C1Run()
                        });
                    }
                } else {
                    UndoList(item.ContentRange);
                }
            } else {
                var paragraph = Insert<C1Paragraph>(position);
                if (paragraph.IsLeaf) {
                    paragraph.Children.Add(new C1Run());
                }
            }
            root.TextChanged -= action;

            return position;
        }

        public static C1TextPointer InsertSoftLineBreak(this C1TextPointer position) {
            var result = position;
            // The target is the last element yielded by GetParents that is a block or the
            // document.
            var parent = position.Element.GetParents().LastOrDefault(e => e is C1Block || e is C1Document);
            // At the very end of that element, the tree is split at the pointer and the returned
            // caret is the start of the new second part. The newline is then inserted at the
            // original pointer. Everywhere else, the caret goes after the inserted newline.
            if (parent != null && parent.ContentEnd.DistanceTo(result) == 0) {
                C1TextPointer r = result.Element.Split(result.Offset, true);
                C1TextElement b = r.Element.Children[r.Offset];
                result = b.ContentStart;

                ReplaceText(new C1TextRange(position, position), "\n", null);
            } else {
                result = ReplaceText(new C1TextRange(position, position), "\n", null).End;
            }

            return result;
        }

        /// <summary>
        /// Before deleting, the method picks a style for the replacement. If the range covers the
        /// whole start element, that element's style is used. If the range starts at the end of its
        /// element, the style of the next caret position is used. Newlines are normalized before
        /// insertion.
        /// </summary>
        public static C1TextRange ReplaceText(C1TextRange range, string text, C1Run styledRun) {
            if (!range.IsEmpty) {
                if (range.Start == range.Start.Element.ContentStart && range.End >= range.Start.Element.ContentEnd) {
                    styledRun = new C1Run() {
                        Style = new C1TextElementStyle(range.Start.Element.Style)
                    };
                } else if (range.Start == range.Start.Element.ContentEnd) {
                    var next = range.Start.Enumerate(LogicalDirection.Forward).FirstOrDefault(p => p.IsCaretPosition);
                    if (next != null) {
                        styledRun = new C1Run() {
                            Style = new C1TextElementStyle(next.Element.Style)
                        };
                    }
                }

                range = new C1TextRange(range.Delete());
            }

            return InsertText(range.Start, TextHelper.NormalizeNewlines(text), styledRun);
        }

        public static C1TextPointer InsertInline(
            this C1TextPointer position, C1Inline inline) {
            // Moves to the nearest pointer, by DistanceTo, whose element has no children.
            // Splitting a non-root inline there makes the new inline a sibling between the two
            // halves instead of a nested child.
            position = position.Closest(
                    p => p.Element.Children.Count == 0,
                    (p1, p2) => p1.DistanceTo(p2));
            if (position.Element is C1Inline && !position.Element.IsRoot) {
                position = position.Element.Split(position.Offset);
            }

            position.Element.Children.Insert(position.Offset, inline);

            return position;
        }

        public static void MakeHyperlink(this C1TextRange range, Uri uri) {
            // Existing hyperlinks are removed first, so the new ones never nest inside old ones.
            RemoveHyperlinks(range);
            range.TrimRuns();

            // Leaf inlines are grouped by parent, and each group gets its own hyperlink. Leaves at
            // indexes 2, 3 and 4 become Group(hyperlink, 2, 3).
            foreach (var g in range.Elements.Where(el => el.IsLeaf && el is C1Inline)
                .GroupBy(el => el.Parent)) {
                var hyperlink = new C1Hyperlink {
                    NavigateUri = uri,
                    Foreground = new SolidColorBrush(Colors.Blue),
                    TextDecorations = C1TextDecorations.Underline
                };

                var first = g.First();
                first.Parent.Group(hyperlink, first.Index, g.Last().Index - first.Index + 1);
            }
        }

        public static void RemoveHyperlinks(this C1TextRange range) {
            var list = new List<C1TextElement>();
            foreach (var elem in range.Elements) {
                // For each element, takes the first hyperlink among its ancestors, checked before
                // the element itself. Comparing only with the last entry stops consecutive
                // elements of one hyperlink from adding it twice.
                var h = elem.GetParents().Concat(new C1TextElement[] { elem }).FirstOrDefault(p => p is C1Hyperlink);
                if (h != null && h != list.LastOrDefault()) {
                    list.Add(h);
                }
            }

            if (list.Count > 0) {
                list.ForEach(h => h.UnGroup());
            }
        }

        /// <summary>
        /// Returns the range spanning the inserted text.
        /// </summary>
        static C1TextRange InsertText(C1TextPointer position, string text, C1Run styledRun) {
            position = position.ClosestCaret;
            if (!(position.Element is C1Run)) {
                var prev = position.Element.Enumerate(LogicalDirection.Backward).FirstOrDefault(el => el is C1Run);
                var prevpos = position.EnumerateCarets(LogicalDirection.Backward).FirstOrDefault();

                // If the previous run ends after the previous caret position, the text is appended
                // to that run. Otherwise a run is inserted at the pointer, splitting the current
                // element unless it is the root. With no styledRun, that run copies the style of a
                // previous run only when the run is a direct child.
                if (prev != null && (prevpos == null || prev.ContentEnd > prevpos)) {
                    position = prev.ContentEnd;
                } else {
                    if (position.Element.Parent != null) {
                        position = position.Element.Split(position.Offset);
                    }

                    C1Run r;
                    if (styledRun == null && prev != null && prev.Parent == position.Element) {
                        r = prev.CreateNewElement() as C1Run;
                        r.Style = new C1TextElementStyle(prev.Style);
                    } else {
                        r = styledRun ?? new C1Run();
                    }

                    position.Element.Children.Insert(position.Offset, r);
                    position = r.ContentStart;
                }
            }

            var run = position.Element as C1Run;
            // To apply styledRun to a run that already has text, the run is split around the
            // pointer. The text then lands in a separate run that takes the style, and the
            // neighbouring text keeps its own style.
            if (styledRun != null && run != styledRun) {
                if (run.ContentRange.IsEmpty) {
                    run.Style = styledRun.Style;
                } else {
                    position = position == position.Element.ContentStart
                        ? position.Split(true).GetPositionAtOffset(-1)
                        : (position.Split().GetPositionAtOffset(-1)).Split(true).GetPositionAtOffset(1);
                    run = position.Element as C1Run;
                    run.Style = styledRun.Style;
                }
            }

            run.Insert(position.Offset, text);

            return new C1TextRange(position, position.GetPositionAtOffset(text.Length));
        }


        /// <summary>
        /// Does nothing when the range is not inside a list.
        /// </summary>
        public static void UndoList(this C1TextRange range) {
            var list = range.List;
            if (list == null) {
                return;
            }

            UndoList(range, list);
        }

        public static void MakeList(this C1TextRange range, TextMarkerStyle style) {
            var list = range.MakeList();
            if (list != null) {
                list.MarkerStyle = style;
            }
        }

        /// <summary>
        /// Any enclosing list, and any lists among the selected blocks, are undone first so the new
        /// list never nests. Returns null when the range has no blocks.
        /// </summary>
        public static C1List MakeList(this C1TextRange range) {
            var list = range.List;
            if (list != null) {
                UndoList(range);
            }

            var lists = range.Blocks.Where(el => el is C1List).Cast<C1List>().ToList();
            lists.ForEach(l => UndoList(range, l));
            list = null;

            var blocks = range.Blocks.ToList();
            if (blocks.Count > 0) {
                var first = blocks.First().Index;
                var count = blocks.Last().Index - blocks.First().Index + 1;

                list = new C1List();
                // Wraps every sibling from the first selected block to the last in one list. After
                // that, each block's parent is the list, so b.Index is its position inside the
                // list when it is wrapped in its own item.
                blocks.First().Parent.Group(list, first, count);

                blocks.ForEach(b => {
                    b.Parent.Group(new C1ListItem(), b.Index, 1);
                });
            }

            return list;
        }

        static void UndoList(C1TextRange range, C1List list) {
            if (list == null) {
                return;
            }

            // The list is split before each intersecting item and again after that item's first
            // position, which leaves the item alone in its list for UnGroup to remove. Leading and
            // trailing inlines of a list item are wrapped in paragraphs before the item is
            // ungrouped, so only blocks remain at block level.
            var l = list.Children.Where(el => el.ContentRange.Intersects(range)).ToList();
            foreach (var item in l) {
                item.Parent.Split(item.Index);
                item.Parent.Split(1);
                item.Parent.UnGroup();

                if (item is C1ListItem) {
                    item.Group(new C1Paragraph(), 0, item.Children.TakeWhile(el => el is C1Inline).Count());
                    var count = item.Children.Reverse().TakeWhile(el => el is C1Inline).Count();
                    item.Group(new C1Paragraph(), item.Children.Count - count, count);
                    item.UnGroup();
                }
            }
        }

        /// <summary>
        /// Splits the tree upward until it reaches a T or the root. If it reaches a T, that T is
        /// split too and the second half is returned. At the root, the inlines after the pointer
        /// are moved into a fresh T.
        /// </summary>
        static T Insert<T>(C1TextPointer position) where T : C1TextElement, new() {
            while (!(position.Element is T) && !position.Element.IsRoot) {
                position = position.Element.Split(position.Offset, true);
            }

            T newelem;
            if (position.Element is T) {
                position = position.Element.Split(position.Offset, true);
                newelem = position.Element.Children[position.Offset] as T;
            } else {
                newelem = new T();
                while (position.Offset < position.Element.Children.Count && position.Element.Children[position.Offset] is C1Inline) {
                    var e = position.Element.Children[position.Offset];
                    position.Element.Children.RemoveAt(position.Offset);
                    newelem.Children.Add(e);
                }

                position.Element.Children.Insert(position.Offset, newelem);

            }
            return newelem;
        }

        /// <summary>
        /// Merges only when the pointers lie in distinct T elements that share a parent. The second
        /// element is detached and its children are appended to the first. Returns whether a merge
        /// happened.
        /// </summary>
        static bool Join<T>(C1TextPointer pos1, C1TextPointer pos2) {
            var p1 = FindParent<T>(pos1);
            var p2 = FindParent<T>(pos2);

            if (p1 != null && p2 != null && p1 != p2 && p1.Parent == p2.Parent) {
                p2.Parent.Remove(p2.Index, 1);
                foreach (var child2 in p2.Children) {
                    p1.Children.Add(child2);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The element itself counts as a match. Returns null if no element up to the root is a T.
        /// </summary>
        static C1TextElement FindParent<T>(C1TextPointer position) {
            var parent = position.Element;
            while (parent != null && !(parent is T)) {
                parent = parent.Parent;
            }

            return parent;
        }
    }
}
