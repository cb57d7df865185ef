namespace csARMSCII_8 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SARMSCII_8 = "Armenian (ARMSCII-8)";
    }
}
