namespace Silverlight.Weblog.Client.DAL.Interfaces
{
    /// <summary>
    /// Goes to a blog post given by its permlink.
    /// </summary>
    public interface IGoToBlogPostService
    {
        /// <summary>
        /// Finds or loads the post with the permlink and publishes it.
        /// </summary>
        /// <param name="permlink">The permlink.</param>
        void NavigateToBlogPostPermlinkEvent(string permlink);
    }
}
