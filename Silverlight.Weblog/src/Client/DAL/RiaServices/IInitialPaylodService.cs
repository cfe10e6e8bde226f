namespace Silverlight.Weblog.Client.DAL.RiaServices
{
    /// <summary>
    /// Loads the initial payload for the page address.
    /// </summary>
    public interface IInitialPaylodService
    {
        /// <summary>
        /// Loads the payload and publishes the user it brings.
        /// </summary>
        void Load();
    }
}
