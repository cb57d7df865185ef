namespace csCP1131 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1131 = "Belarusian (IBM)";
    }
}
