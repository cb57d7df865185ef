using System.Runtime.InteropServices;

namespace evnedor.WPF.BatterySaver.Utility
{
    public enum WTS_INFO_CLASS
    {
        WTSSessionInfoEx = 25
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTSINFOEXW
    {
        public int Level;
        public WTSINFOEX_LEVEL_W Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTSINFOEX_LEVEL_W
    {
        public WTSINFOEX_LEVEL1_W WTSInfoExLevel1;
    }

    /// <summary>
    /// SessionFlags: 0 locked, 1 unlocked.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WTSINFOEX_LEVEL1_W
    {
        public int SessionId;
        public int SessionState;
        public int SessionFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string WinStationName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string UserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string DomainName;
        public long LogonTime;
        public long ConnectTime;
        public long DisconnectTime;
        public long LastInputTime;
        public long CurrentTime;
        public int IncomingBytes;
        public int OutgoingBytes;
        public int IncomingFrames;
        public int OutgoingFrames;
        public int IncomingCompressedBytes;
        public int OutgoingCompressedBytes;
    }
}
