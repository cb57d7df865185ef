namespace csCP775 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP775 = "Baltic (IBM-775)";
    }
}
