namespace Silverlight.Weblog.Client.DAL.Interfaces
{
    /// <summary>
    /// A service that the application initializes at start-up (found through MEF).
    /// </summary>
    public interface IInitializationService
    {
        /// <summary>
        /// Initializes the service.
        /// </summary>
        void Initialize();
    }
}
