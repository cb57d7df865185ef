namespace csCP862 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP862 = "Hebrew (IBM-862)";
    }
}
