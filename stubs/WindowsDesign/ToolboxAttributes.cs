// Stand-in for the designer's toolbox attributes (Microsoft.Windows.Design): the toolbox category of a
// control, and whether the control is offered in the toolbox at all.
using System;

namespace Microsoft.Windows.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToolboxCategoryAttribute : Attribute
    {
        public ToolboxCategoryAttribute(string categoryPath, bool alwaysShows)
        {
            CategoryPath = categoryPath;
            AlwaysShows = alwaysShows;
        }

        public string CategoryPath { get; private set; }

        /// <summary>True shows the control in the parent categories of its path too.</summary>
        public bool AlwaysShows { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToolboxBrowsableAttribute : Attribute
    {
        public static readonly ToolboxBrowsableAttribute Yes = new ToolboxBrowsableAttribute(true);
        public static readonly ToolboxBrowsableAttribute No = new ToolboxBrowsableAttribute(false);

        public ToolboxBrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; private set; }
    }
}
