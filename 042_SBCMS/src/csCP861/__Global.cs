namespace csCP861 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP861 = "Icelandic (IBM-861)";
    }
}
