namespace csCP856 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP856 = "Hebrew (IBM-856)";
    }
}
