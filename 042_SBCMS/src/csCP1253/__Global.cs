namespace csCP1253 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1253 = "Greek (Windows-1253)";
    }
}
