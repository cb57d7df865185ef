namespace csCP037 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP037 = "IBM US/Canada (IBM-037)";
    }
}
