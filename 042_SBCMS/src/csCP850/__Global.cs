namespace csCP850 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP850 = "Western European (IBM-850)";
    }
}
