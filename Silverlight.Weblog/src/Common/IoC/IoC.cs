namespace Silverlight.Weblog.Common.IoC
{
    using Unity;

    /// <summary>
    /// Gives the services registered in the application's Unity container.
    /// </summary>
    public static class IoC
    {
        /// <summary>
        /// Gets or sets the container; the application's start-up sets it.
        /// </summary>
        public static IUnityContainer Container { get; set; }

        /// <summary>
        /// Resolves the registered service of the given type.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service.</returns>
        public static T Get<T>()
        {
            return Container.Resolve<T>();
        }
    }
}
