// Stand-in for Silverlight's System.Windows.Media.Effects.Effect: the base of pixel effects, here only a
// value that elements carry.
namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject
    {
    }
}
