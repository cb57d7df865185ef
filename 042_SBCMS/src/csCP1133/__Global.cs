/*
 * Supplies this charset's display name and the category label it is grouped under.
 */
namespace csCP1133 {
    // global naming symbols
    public static class __Global {
        internal const string SCP1133Category = "Southeast Asian";
        internal const string SCP1133 = "ISO-8 Lao (IBM)";
    }
}
