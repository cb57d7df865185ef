namespace csCP1254 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP1254 = "Turkish (Windows-1254)";
    }
}
