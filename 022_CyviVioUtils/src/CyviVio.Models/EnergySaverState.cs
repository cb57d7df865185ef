namespace CyviVio.Models
{
    /// <summary>
    /// The energy-saver setting data: 0 when off, 1 when on. Unknow is the state before the first
    /// notification.
    /// </summary>
    public enum EnergySaverState
    {
        Off = 0,
        On = 1,
        Unknow = -1
    }
}
