/*
 * Supplies this charset's display name and the category it is grouped under.
 */
namespace csCP865 {
    // global naming symbols
    public static class __Global {
        internal const string SCP865Category = "North European";
        internal const string SCP865 = "DOS Nordic (IBM-865)";
    }
}
