using System;

namespace CyviVio.Models
{
    /// <summary>
    /// The system execution state flags. ACTIVE is the display-required flag, which a playing video
    /// holds; UNKNOWN marks a state that could not be read.
    /// </summary>
    [Flags]
    public enum SystemExecutionState : uint
    {
        NONE = 0x0,
        ACTIVE = 0x2,
        UNKNOWN = 0xFFFFFFFF
    }
}
