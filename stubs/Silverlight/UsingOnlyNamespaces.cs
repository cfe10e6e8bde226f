// Stand-in for Silverlight namespaces that the code names only in using lines: one marker type each, so
// that the namespace exists. They do nothing.
namespace System.Windows.Ink
{
    public static class NamespaceMarker { }
}

namespace System.Windows.Media.Animation
{
    public static class NamespaceMarker { }
}

namespace System.Windows.Shapes
{
    public static class NamespaceMarker { }
}

namespace System.Windows.Resources
{
    public static class NamespaceMarker { }
}

namespace System.Windows.Interop
{
    public static class NamespaceMarker { }
}

namespace System.Windows.Automation
{
    public static class NamespaceMarker { }
}

namespace System.Windows.Controls.Primitives
{
    public static class NamespaceMarker { }
}
