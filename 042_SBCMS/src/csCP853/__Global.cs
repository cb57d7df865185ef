/*
 * Holds the display label shown for this DOS code page charset.
 */
namespace csCP853 {
    // global naming symbols
    public static class __Global {
        internal const string SCP853 = "DOS Multilingual Latin (IBM-853)";
    }
}
