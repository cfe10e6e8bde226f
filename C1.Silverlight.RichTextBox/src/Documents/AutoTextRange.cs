/*
 * Holds a C1TextRange and, when constructed, registers itself through AutoFix on the root of the
 * range's start element.
 */
namespace C1.Silverlight.RichTextBox.Documents {

    internal class AutoTextRange {

        public AutoTextRange(C1TextRange range) {
            Value = range;
            range.Start.Element.Root.AutoFix(this);
        }

        /// <summary>
        /// A null wrapper converts to null instead of dereferencing Value.
        /// </summary>
        public static implicit operator C1TextRange(AutoTextRange auto) {
            if (auto != null) {
                return auto.Value;
            }
            return null;
        }

        public C1TextRange Value {
            get;
            internal set;
        }

        internal int Generation;

        public bool InsertBefore {
            get;
            set;
        }
    }
}
