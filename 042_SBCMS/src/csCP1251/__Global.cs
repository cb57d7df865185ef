namespace csCP1251 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1251 = "Cyrillic (Windows-1251)";
    }
}
