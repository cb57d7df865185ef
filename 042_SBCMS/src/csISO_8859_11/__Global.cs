/*
 * Supplies this charset's display name together with the category label it is grouped under.
 */
namespace csISO_8859_11 {
    // global naming symbols
    public static class __Global {
        internal const string SISO_8859_11Category = "South-West Asian";
        internal const string SISO_8859_11 = "Thai (ISO-8859-11/TIS-620)";
    }
}
