namespace csCP860 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP860 = "DOS Portuguese (IBM-860)";
    }
}
