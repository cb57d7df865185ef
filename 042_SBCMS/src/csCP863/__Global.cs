namespace csCP863 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP863 = "DOS Canada F (IBM-863)";
    }
}
