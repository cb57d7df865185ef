namespace csCP437 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP437 = "United States (IBM-437)";
    }
}
