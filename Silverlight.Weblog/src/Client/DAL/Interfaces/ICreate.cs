namespace Silverlight.Weblog.Client.DAL.Interfaces
{
    /// <summary>
    /// Creates items of a type.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public interface ICreate<T>
    {
        /// <summary>
        /// Creates the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        void Create(T item);
    }
}
