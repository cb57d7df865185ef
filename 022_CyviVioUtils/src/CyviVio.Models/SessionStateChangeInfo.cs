namespace CyviVio.Models
{
    /// <summary>
    /// The session state entered last and the one before it, with their local entry times.
    /// </summary>
    public class SessionStateChangeInfo
    {
        public SessionState CurrentSessionState { get; set; }
        public string CurrentSessionStateEntryTimestamp { get; set; }
        public SessionState PreviousSessionState { get; set; }
        public string PreviousSessionStateEntryTimestamp { get; set; }
    }
}
