/*
 * Supplies this charset's display name together with its grouping category label.
 */
namespace csCP1258 {
    // global naming symbols
    public static class __Global {
        internal const string SCP1258Category = "South-West Asian";
        internal const string SCP1258 = "Vietnamese (Windows-1258)";
    }
}
