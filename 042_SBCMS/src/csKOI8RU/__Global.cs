/*
 * Holds the display label shown for this combined KOI8 charset variant.
 */
namespace csKOI8RU {
    // global naming symbols
    public static class __Global {
        internal const string SKOI8RU = "Cyrillic/Russian-Belarusian-Ukrainian (KOI8-RU)";
    }
}
