// Stand-in for the human-presence sensor behind CyviVio.Helper.HpdHelper (a device read through the
// Windows sensor API). This machine has no presence sensor: it reports unsupported and the
// no-one-present state (0, 0, 0), and never raises a change.
using System;

namespace CyviVio.Helper
{
    public class HpdHelper
    {
        public static HpdHelper Instance { get; } = new HpdHelper();

        public void Initialize()
        {
        }

        public bool IsHpdSupported() => false;

        public (int, int, int) GetHpdSensorState() => (0, 0, 0);

        public void RegisterHpdStateChanged(Action<(int, int, int)> action)
        {
        }

        public void UnRegisterHpdStateChanged()
        {
        }
    }
}
