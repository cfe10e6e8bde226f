/*
 * Puts C1RichTextBox in the root toolbox category as browsable, after the base class adds its
 * descriptions.
 */
using Microsoft.Windows.Design.Metadata;
using C1.Silverlight.RichTextBox.Design;

namespace C1.Silverlight.RichTextBox.Design
{
    public class ProvideAttributeTable : ProvideAttributeTableBase
    {
        protected override void AttributeTableHook(AttributeTableBuilder b)
        {
            Main<C1RichTextBox>(b);
        }
    }
}
