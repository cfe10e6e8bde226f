namespace Silverlight.Weblog.Client.DAL.Events
{
    /// <summary>
    /// The search event data to be passed by the search event.
    /// </summary>
    public class SearchEventData
    {
        /// <summary>
        /// Both values are stored as given, with no null check. They become the Search and Username
        /// values in the link fragment.
        /// </summary>
        public SearchEventData(string searchTerm, string username)
        {
            SearchTerm = searchTerm;
            Username = username;
        }

        public string SearchTerm { get; set;}

        public string Username { get; set; }
    }
}
