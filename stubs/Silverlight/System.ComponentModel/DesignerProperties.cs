// Stand-in for Silverlight's System.ComponentModel.DesignerProperties: tells whether an element runs inside
// a visual designer; the host may say so (the stand-in's own setter), else nothing is in design mode.
using System.Windows;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool { get; set; }

        public static bool GetIsInDesignMode(DependencyObject element)
        {
            return IsInDesignTool;
        }
    }
}
