namespace csCP855 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP855 = "DOS Cyrillic (IBM-855)";
    }
}
