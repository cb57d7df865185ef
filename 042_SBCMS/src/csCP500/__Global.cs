namespace csCP500 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP500 = "Baltic (IBM-500)";
    }
}
