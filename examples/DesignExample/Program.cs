/*
 * Loads a design assembly named on the command line, creates every concrete attribute table
 * provider in it, and prints each attribute its table gives a type or member as one console line.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Windows.Design.Metadata;

namespace DesignExample
{
    /// <summary>
    /// Plays the visual designer: loads the design assembly, creates each attribute table provider that it
    /// holds, and prints the attributes of each type and member.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument the default name is used; Assembly.Load takes an assembly name, not
            // a file path.
            Assembly design = Assembly.Load(args.Length > 0 ? args[0] : "C1.Silverlight.RichTextBox.Design");
            // Abstract providers are skipped because Activator.CreateInstance cannot create them.
            foreach (Type provider in design.GetTypes().Where(t => typeof(IProvideAttributeTable).IsAssignableFrom(t) && !t.IsAbstract))
            {
                AttributeTable table = ((IProvideAttributeTable)Activator.CreateInstance(provider)).AttributeTable;
                foreach (Type type in table.AttributedTypes)
                {
                    Print(type.Name + " (type)", table.GetCustomAttributes(type));
                    // Member attributes follow the type's own, labelled "Type.Member".
                    foreach (string member in table.GetMemberNames(type))
                    {
                        Print(type.Name + "." + member, table.GetCustomAttributes(type, member));
                    }
                }
            }
        }

        private static void Print(string target, System.Collections.Generic.IEnumerable<Attribute> attributes)
        {
            foreach (Attribute attribute in attributes)
            {
                string name = attribute.GetType().Name;
                // DeclaredOnly leaves out inherited properties such as TypeId; string values are
                // quoted.
                var values = attribute.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Select(p => p.PropertyType == typeof(string) ? "\"" + p.GetValue(attribute) + "\"" : p.GetValue(attribute).ToString());
                // For example, DescriptionAttribute prints as Description("text") once the suffix
                // is cut off.
                Console.WriteLine("{0}: {1}({2})", target, name.Substring(0, name.Length - "Attribute".Length), string.Join(", ", values));
            }
        }
    }
}
