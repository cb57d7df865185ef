namespace evnedor.WPF.BatterySaver
{
    /// <summary>
    /// Registry keys and values of the power-saving mode, the product facts, and the window the
    /// prompt talks to.
    /// </summary>
    public static class Constants
    {
        public const string REGKEY_MACHINE = @"SOFTWARE\CALTETIX\MachineInfo";
        public const string REGKEYVALUE_PRODUCTNAME = "ProductName";
        public const string REGSUBKEY_PRODUCTFAMILY = "ProductFamily";
        public const string MODELVALUE_CONSUMER = "Consumer";

        public const string REGKEY_POWERSAVINGMODE_LOCAL = @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode";
        public const string REGKEY_POWERSAVINGMODE_USER = @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode";
        public const string REGSUBKEY_PERCENT1 = "Percent1";
        public const string REGSUBKEY_PERCENT2 = "Percent2";
        public const string REGSUBKEY_PERCENT3 = "Percent3";
        public const string REGSUBKEY_EXPIREDAYS = "ExpireDays";
        public const string REGSUBKEY_DURATION = "Duration";
        public const string REGSUBKEY_BEFORELIFETIME = "BeforeLifeTime";
        public const string REGSUBKEY_EFFECTIVETIME = "EffectiveLifeTime";
        public const string REGSUBKEY_OUTOFSCHEME = "OutOfScheme";

        public const string REGSUBKEY_FIRSTOPEN = "firstOpen";
        public const string REGSUBKEY_OPENAGAIN = "openAgain";
        public const string REGSUBKEY_OPENTIME = "openTime";

        public const string WINDOWNAME_CONSUMER = "LAVIEかんたん設定";
        public const string WINDOWNAME_COMMERCIAL = "PC設定ツール";

        public const string NPSPEEDHOST_CLASSNAME = "NPSpeedHost";
        public const string NPSPEEDHOST_WINDOWSNAME = "NPSpeedHost";
    }
}
