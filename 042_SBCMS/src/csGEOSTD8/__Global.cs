namespace csGEOSTD8 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SGEOSTD8 = "Georgian (GEOSTD8)";
    }
}
