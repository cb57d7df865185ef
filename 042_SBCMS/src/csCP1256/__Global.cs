namespace csCP1256 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1256 = "Arabic (Windows-1256)";
    }
}
