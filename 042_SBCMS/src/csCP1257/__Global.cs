namespace csCP1257 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1257 = "Baltic (Windows-1257)";
    }
}
