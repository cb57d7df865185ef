/*
 * Supplies this charset's display name and the category it is grouped under.
 */
namespace csCP1006 {
    // global naming symbols
    public static class __Global {
        internal const string SCP1006Category = "South-West Asian";
        internal const string SCP1006 = "IBM AIX Pakistan (Urdu)";
    }
}
