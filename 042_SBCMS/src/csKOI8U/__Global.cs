namespace csKOI8U {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SKOI8U = "Cyrillic/Ukrainian (KOI8-U)";
    }
}
