namespace csCP875 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP875 = "Greek (IBM-875)";
    }
}
