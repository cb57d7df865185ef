namespace csKOI8R {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SKOI8R = "Cyrillic (KOI8-R)";
    }
}
