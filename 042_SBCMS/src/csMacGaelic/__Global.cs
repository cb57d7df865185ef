/*
 * Supplies this Mac charset's display name and its grouping category label.
 */
namespace csMacGaelic {
    // global naming symbols
    public static class __Global {
        internal const string SMacGaelicCategory = "North European";
        internal const string SMacGaelic = "Gaelic (Mac)";
    }
}
