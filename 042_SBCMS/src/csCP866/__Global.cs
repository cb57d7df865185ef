namespace csCP866 {
    // global naming symbols
    public static class __Global {
        /// <summary>
        /// Display name shown for this character set.
        /// </summary>
        internal const string SCP866 = "Cyrillic/Russian (IBM-866)";
    }
}
