/*
 * Holds the display label that names this Hebrew charset as visual.
 */
namespace csISO_8859_8 {
    // global naming symbols
    public static class __Global {
        internal const string SISO_8859_8 = "Hebrew-Visual (ISO-8859-8)";
    }
}
