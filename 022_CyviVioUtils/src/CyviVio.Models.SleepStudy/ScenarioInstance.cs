using CyviVio.Models;

namespace CyviVio.Models.SleepStudy
{
    /// <summary>
    /// One entry of the report's timeline: what the system was doing and when it began.
    /// </summary>
    public class ScenarioInstance
    {
        public SessionState Type { get; set; }
        public string EntryTimestampLocal { get; set; }
    }
}
