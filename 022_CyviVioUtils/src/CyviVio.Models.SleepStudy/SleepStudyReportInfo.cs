using CyviVio.Models;

namespace CyviVio.Models.SleepStudy
{
    /// <summary>
    /// The data object embedded in the sleep-study report; only the scenario list is read.
    /// </summary>
    public class SleepStudyReportInfo
    {
        public ScenarioInstance[] ScenarioInstances { get; set; }
    }
}
