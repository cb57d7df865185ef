namespace csCP857 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP857 = "Turkish (IBM-857)";
    }
}
