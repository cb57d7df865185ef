/*
 * Supplies the display name covering three labels and this charset's grouping category.
 */
namespace csCP874 {
    // global naming symbols
    public static class __Global {
        internal const string SCP874Category = "South-West Asian";
        internal const string SCP874 = "Thai (ISO-8859-11/TIS-620/Windows-874)";
    }
}
