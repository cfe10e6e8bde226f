using System;
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Keeps the event subscriptions that views make on document elements, so that they can be
    /// undone per element or all at once. Elements that leave the document lose theirs.
    /// </summary>
    internal class DocumentMonitor
    {
        private C1Document _document;
        private Dictionary<C1TextElement, List<Action>> _detach = new Dictionary<C1TextElement, List<Action>>();

        public DocumentMonitor(C1Document document)
        {
            _document = document;
            _document.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// Runs attach now and keeps detach to be run when the source is cleaned.
        /// </summary>
        public void AttachEvent(C1TextElement source, Action attach, Action detach)
        {
            List<Action> list;
            if (!_detach.TryGetValue(source, out list))
            {
                _detach[source] = list = new List<Action>();
            }
            attach();
            list.Add(detach);
        }

        /// <summary>
        /// Undoes the subscriptions made on the specified elements.
        /// </summary>
        public void CleanEvents(IEnumerable<C1TextElement> elements)
        {
            foreach (var element in elements.ToList())
            {
                List<Action> list;
                if (_detach.TryGetValue(element, out list))
                {
                    _detach.Remove(element);
                    list.ForEach(detach => detach());
                }
            }
        }

        /// <summary>
        /// Undoes every subscription, its own on the document included.
        /// </summary>
        public void Clean()
        {
            CleanEvents(_detach.Keys);
            _document.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, C1TextChangedEventArgs e)
        {
            CleanEvents(e.OldElements);
        }
    }
}
