/*
 * Holds the display label shown for this Windows code page charset.
 */
namespace csCP1252 {
    // global naming symbols
    public static class __Global {
        internal const string SCP1252 = "Western European (Windows-1252)";
    }
}
