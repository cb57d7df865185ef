namespace CyviVio.Models
{
    /// <summary>
    /// The kind of a sleep-study scenario entry, as the report numbers it. Uncertain is not a
    /// report value: it stands for a state that could not be read.
    /// </summary>
    public enum SessionState
    {
        Active = 0,
        ScreenOff = 1,
        Sleep = 2,
        ReportGenerated = 3,
        Uncertain = -1
    }
}
