/*
 * Holds the display label that names this Hebrew charset as logical.
 */
namespace csISO_8859_8i {
    // global naming symbols
    public static class __Global {
        internal const string SISO_8859_8i = "Hebrew-Logical (ISO-8859-8-i)";
    }
}
