namespace csKOI8T {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SKOI8T = "Cyrillic/Tajik (KOI8-T)";
    }
}
