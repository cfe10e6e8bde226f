/*
 * Checks the designer metadata that ProvideAttributeTable builds for C1RichTextBox. The control is
 * expected at the toolbox root, browsable, with description attributes on itself and on its own
 * public properties. No other type may carry attributes. Both facts read one table, built once in
 * a static field, through a helper that fetches the single DescriptionAttribute of a member.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Design;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;
using Xunit;

namespace Design.Tests
{
    public class AttributeTableTests
    {
        private static readonly AttributeTable Table = new ProvideAttributeTable().AttributeTable;

        private static string Description(string member)
        {
            // Single throws when the member has no DescriptionAttribute or more than one, so each
            // call also asserts there is exactly one. The empty member name selects the type-level
            // attributes.
            return Table.GetCustomAttributes(typeof(C1RichTextBox), member).OfType<DescriptionAttribute>().Single().Description;
        }

        [Fact]
        public void TheControlIsShownAtTheToolboxRootWithTheDescriptionOfItsDocumentation()
        {
            Attribute[] attributes = Table.GetCustomAttributes(typeof(C1RichTextBox)).ToArray();
            ToolboxCategoryAttribute category = attributes.OfType<ToolboxCategoryAttribute>().Single();
            Assert.Equal("/", category.CategoryPath);
            Assert.True(category.AlwaysShows);
            Assert.True(attributes.OfType<ToolboxBrowsableAttribute>().Single().Browsable);
            Assert.Equal("Gets or sets the content of the control as HTML. Setting it replaces the document.", Description("Html"));
        }

        [Fact]
        public void OnlyDocumentedElementsAndTheirOwnPropertiesGetDescriptionsWithSeeTagsAndWhitespaceReduced()
        {
            // C1Document and the other documented public types are no FrameworkElement.
            Assert.Equal(new[] { typeof(C1RichTextBox) }, Table.AttributedTypes);
            // GetMemberNames leaves out the empty name that holds the type's own attributes.
            // DeclaredOnly makes GetProperty return null for inherited properties, so a
            // description on one of those fails here.
            foreach (string member in Table.GetMemberNames(typeof(C1RichTextBox)))
            {
                Assert.NotNull(typeof(C1RichTextBox).GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly));
            }
            // The summary breaks its line before a see tag that names C1Document.
            Assert.Equal("A control that shows and edits a rich text document, given as a C1Document or as HTML.", Description(string.Empty));
        }
    }
}
