/*
 * Exposes the shared current context as this subclass's type.
 */
namespace Silverlight.Weblog.UI
{
    /// <summary>
    /// Application is Context.
    /// </summary>
	public sealed class RiaContext : System.Windows.Ria.RiaContextBase
	{
		public RiaContext()
		{
		}

		public static new RiaContext Current
		{
			get
			{
				// A null current context passes through as null; any other RiaContextBase subclass
				// throws InvalidCastException.
				return ((RiaContext)(System.Windows.Ria.RiaContextBase.Current));
			}
		}
    }
}
