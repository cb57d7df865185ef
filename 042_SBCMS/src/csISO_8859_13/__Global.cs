/*
 * Holds the display label shown for this ISO-8859 part charset.
 */
namespace csISO_8859_13 {
    // global naming symbols
    public static class __Global {
        internal const string SISO_8859_13 = "Baltic (ISO-8859-13)";
    }
}
