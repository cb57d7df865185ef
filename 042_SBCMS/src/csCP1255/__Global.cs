namespace csCP1255 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1255 = "Hebrew (Windows-1255)";
    }
}
