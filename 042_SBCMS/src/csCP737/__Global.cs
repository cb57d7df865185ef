namespace csCP737 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP737 = "Greek (IBM-737)";
    }
}
