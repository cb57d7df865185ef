namespace csBigFive {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SBigFive = "Chinese Traditional (Big5)";
    }
}
