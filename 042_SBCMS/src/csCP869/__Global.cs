namespace csCP869 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP869 = "Greek, Modern (IBM-869)";
    }
}
