/*
 * Holds the display label shown for this Windows code page charset.
 */
namespace csCP1250 {
    // global naming symbols
    public static class __Global {
        internal const string SCP1250 = "Central European (Windows-1250)";
    }
}
