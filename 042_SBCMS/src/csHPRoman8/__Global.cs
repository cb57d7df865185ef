namespace csHPRoman8 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SHPRoman8 = "HP Roman-8";
    }
}
