namespace CyviVio.Models
{
    /// <summary>
    /// The adaptive display brightness power setting of the active scheme: 0 off, 1 on.
    /// </summary>
    public enum AdaptiveDisplayBrightnessState
    {
        Off = 0,
        On = 1
    }
}
