namespace csCP852 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP852 = "DOS Latin-2 (IBM-852)";
    }
}
