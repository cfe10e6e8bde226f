// Stand-in for Silverlight's System.Windows.Data.BindingExpressionBase: the local value a data-bound
// dependency property holds. Nothing here binds, so only derived test or host types ever produce one.
namespace System.Windows.Data
{
    public abstract class BindingExpressionBase
    {
    }
}
