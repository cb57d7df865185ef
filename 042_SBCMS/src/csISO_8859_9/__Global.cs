namespace csISO_8859_9 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SISO_8859_9 = "Turkish (ISO-8859-9)";
    }
}
