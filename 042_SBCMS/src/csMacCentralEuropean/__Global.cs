/*
 * Holds the display label shown for this Mac charset variant.
 */
namespace csMacCentralEuropean {
    // global naming symbols
    public static class __Global {
        internal const string SMacCentralEuropean = "Central European (Mac)";
    }
}
