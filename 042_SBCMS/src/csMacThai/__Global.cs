/*
 * Supplies this Mac charset's display name and its grouping category label.
 */
namespace csMacThai {
    // global naming symbols
    public static class __Global {
        internal const string SMacThaiCategory = "South-West Asian";
        internal const string SMacThai = "Thai (Mac)";
    }
}
