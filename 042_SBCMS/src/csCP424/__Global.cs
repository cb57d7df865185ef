namespace csCP424 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP424 = "IBM EBCDIC Israel (Hebrew)";
    }
}
