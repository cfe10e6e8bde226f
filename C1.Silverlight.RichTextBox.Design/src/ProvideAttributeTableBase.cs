/*
 * Builds the design-time attribute table for a control library. Each read of the AttributeTable
 * property creates a new builder and fills it with Description attributes drawn from the XML
 * documentation embedded in the design assembly. It then lets the subclass hook add toolbox
 * categories and browsability through the helper methods. Descriptions go only to public classes
 * deriving from FrameworkElement and to their own public instance properties. Each summary is
 * flattened to a single line.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Microsoft.Windows.Design;
using System.Reflection;
using Microsoft.Windows.Design.Metadata;
using System.Xml.Linq;
using System.IO;

public abstract class ProvideAttributeTableBase : IProvideAttributeTable
{
    /// <summary>
    /// Runs after the descriptions are added and on the same builder, so subclasses call Main,
    /// Basic, Part or NoBrowsable here.
    /// </summary>
    protected abstract void AttributeTableHook(AttributeTableBuilder b);

    public AttributeTable AttributeTable
    {
        get
        {
            var attributeTableBuilder = new AttributeTableBuilder();

            AddDescriptions(attributeTableBuilder);

            AttributeTableHook(attributeTableBuilder);
            // Nothing is cached, so every read reparses the embedded XML.
            return attributeTableBuilder.CreateTable();
        }
    }

    protected void Main<T>(AttributeTableBuilder b) where T : FrameworkElement
    {
        // Uses the root category "/" with the flag true, while Basic and Part use named categories
        // with the flag false.
        b.AddCustomAttributes(typeof(T), new Attribute[]
		                                              {
		                                                  new ToolboxCategoryAttribute("/", true)
		                                              });
        b.AddCustomAttributes(typeof(T), new Attribute[] { ToolboxBrowsableAttribute.Yes });
    }

    protected void Basic<T>(AttributeTableBuilder b) where T : FrameworkElement
    {
        b.AddCustomAttributes(typeof(T), new Attribute[]
		                                              {
		                                                  new ToolboxCategoryAttribute("Basic Controls", false)
		                                              });
        b.AddCustomAttributes(typeof(T), new Attribute[] { ToolboxBrowsableAttribute.Yes });
    }

    protected void Part<T>(AttributeTableBuilder b) where T : FrameworkElement
    {
        b.AddCustomAttributes(typeof(T), new Attribute[]
		                                              {
		                                                  new ToolboxCategoryAttribute("Control Parts", false)
		                                              });

        b.AddCustomAttributes(typeof(T), new Attribute[] { ToolboxBrowsableAttribute.Yes });
    }

    protected void NoBrowsable<T>(AttributeTableBuilder b) where T : FrameworkElement
    {
        // Hides the type from the toolbox without giving it a category.
        b.AddCustomAttributes(typeof(T), new Attribute[] { ToolboxBrowsableAttribute.No });
    }

    /// <summary>
    /// Joins the text under the member's first summary element, or returns null if there is none.
    /// Nested text is also visited as its own node, and its line breaks are kept for the caller to
    /// collapse.
    /// </summary>
    private static string ParseDescription(XElement member)
    {
        string description = null;
        var summaryElement = member.Descendants("summary").FirstOrDefault();
        if (summaryElement != null)
        {
            var descendants = summaryElement.DescendantNodes();
            if (descendants != null)
            {
                foreach (var descendant in descendants)
                {
                    if (descendant.NodeType == System.Xml.XmlNodeType.Text)
                        description += descendant.ToString();
                    else
                    {
                        // strip names of <see> tags
                        var str = descendant.ToString();
                        // For a node like <see cref="T:Ns.Widget"/>, the text between the last '.'
                        // and the last quote is kept, giving "Widget"; with no quote after the
                        // last dot, nothing is added.
                        var index = str.LastIndexOf('.');
                        var endIndex = str.LastIndexOf('\"');
                        if (endIndex > index)
                            description += str.Substring(index + 1, endIndex - index - 1);
                    }
                }
            }
        }
        return description;
    }

    private static void AddDescriptions(AttributeTableBuilder b)
    {
        var designAssembly = Assembly.GetExecutingAssembly();
        string designName = designAssembly.GetName().Name;
        // Strips the ".Design" suffix from the design assembly's name, so X.Design gives X.
        string name = designName.Substring(0, designName.Length - ".Design".Length);
        // First throws if no referenced assembly is named X. The full name of X is then appended
        // so Type.GetType resolves the types there.
        string assemblyRef = ", " + designAssembly.GetReferencedAssemblies().First(a => a.Name + ".Design" == designAssembly.GetName().Name).ToString();

        // The documentation resource is looked up as X.Design.X.XML.
        var stream = designAssembly.GetManifestResourceStream(name + ".Design." + name + ".XML");
        XDocument doc;
        using (var reader = new StreamReader(stream))
        {
            doc = XDocument.Load(reader);
        }
        // Each name is a documentation ID such as T:Ns.Type or P:Ns.Type.Prop; other prefixes are
        // ignored, and the prefix match is case-insensitive.
        foreach (var member in doc.Descendants("member"))
        {
            var memberName = (string)member.Attribute("name");

            var isType = memberName.StartsWith("T:", StringComparison.OrdinalIgnoreCase);
            var isProperty = memberName.StartsWith("P:", StringComparison.OrdinalIgnoreCase);

            if (isType || isProperty)
            {
                int index = memberName.Length;

                string typeName;
                if (isType)
                {
                    typeName = memberName.Substring("T:".Length);
                }
                else
                {
                    if (memberName.Contains("("))
                    {
                        //ignore attached properties
                        continue;
                    }

                    // In P:Ns.Type.Prop the last dot splits off the type Ns.Type and the property
                    // Prop; for types, index keeps the full length.
                    index = memberName.LastIndexOf('.');
                    typeName = memberName.Substring("P:".Length, index - "P:".Length);
                }

                typeName += assemblyRef;

                var t = Type.GetType(typeName);

                // Nested types are excluded here, since IsPublic is false for them.
                if (t == null || !t.IsPublic || !t.IsClass || !t.IsSubclassOf(typeof(FrameworkElement)))
                {
                    continue;
                }

                var desc = ParseDescription(member);
                if (desc == null)
                {
                    continue;
                }

                desc = desc.Trim();
                // Collapses each run of spaces, tabs and line breaks to one space, so "Gets the\n
                // text." becomes "Gets the text.".
                desc = string.Join(" ", desc.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));

                if (isType)
                {
                    b.AddCustomAttributes(t, new Attribute[]
			                                          {
			                                              new DescriptionAttribute(desc)
			                                          });
                }
                else //isProperty
                {
                    var propertyName = memberName.Substring(index + 1);

                    // Only public instance properties declared on t itself qualify; any other
                    // match returns null and adds nothing.
                    var p = t.GetProperty(propertyName,
                                          BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (p != null)
                    {
                        b.AddCustomAttributes(t, propertyName, new Attribute[]
			                                                            {
			                                                                new DescriptionAttribute(desc)
			                                                            });
                    }
                }
            }
        }

    }
}
