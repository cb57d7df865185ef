namespace csCP864 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP864 = "DOS Arabic (IBM-864)";
    }
}
