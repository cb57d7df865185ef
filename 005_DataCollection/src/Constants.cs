/*
 * Holds the shared constants the collector uses: registry key paths and value names, integer and
 * string codes for feature states and charge profiles, contract and command names for RPC
 * requests, power event IDs with their reason codes, and suspend-state labels. Most paths are
 * composed from a few root constants, so changing a root such as NPSPEED_REG_PATH moves every key
 * built on it; the keys whose full text is written out literally do not follow. Every member is a
 * compile-time const except DEPLOY_FOLDER, which is computed once when the class is first used.
 */
using System;

namespace DataCollection.Rpc
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal and only code in the same
    /// assembly can read these values.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// Built at run time from the machine-wide application-data folder, so it must be static
        /// readonly rather than const; the appended text starts with a backslash, which supplies
        /// the separator, and the result has no trailing backslash.
        /// </summary>
        public readonly static string DEPLOY_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Power\DataCollection";

        public const string CON_APPPACKAGENAME = "B3CD3740.DRANOVIO5.0";

        public const string COM_APPPACKAGENAME = "B3CD3740.PC3.0";
        public const string PRELOAD_PACKAGE_FILENAME = "MFGSTAT";
        public const string CALTETIX_REG_PATH = @"SOFTWARE\CALTETIX";
        public const string DATACOLLECTION_REG_KEY_NAME = "DataCollection";
        /// <summary>
        /// Resolves to CALTETIX_REG_PATH followed by the DataCollection subkey; the three names
        /// below it are meant to be looked up under this key.
        /// </summary>
        public const string DATACOLLECTION_REG_PATH = CALTETIX_REG_PATH + @"\" + DATACOLLECTION_REG_KEY_NAME;
        /// <summary>
        /// Not the same key as COEFFICIENT_REG_PATH: this one hangs off the DataCollection key, the
        /// other off PowerSavingMode.
        /// </summary>
        public const string POWERPREDICT_REG_PATH = DATACOLLECTION_REG_PATH + @"\Coefficient";
        public const string STATECOUNT_REG_KEY_NAME = @"state_count";
        public const string TOTAL_ENERGYCONSUMPTION_REG_KEY_NAME = @"total_energycon_sumption";
        public const string SEND_GADATA_INTERVAL_REG_KEY_NAME = @"send_gadata_interval";
        /// <summary>
        /// The 32-bit uninstall area is reached through the WOW6432Node segment written into the
        /// path itself; APP_UNINSTALL_APPNAME_KEYNAME names the DisplayName value under this key.
        /// </summary>
        public const string APP_UNINSTALL_REG_PATH = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{BDCD6BA7-FCB9-4B41-97FF-0EFABD6384B9}_is1";
        public const string APP_UNINSTALL_APPNAME_KEYNAME = @"DisplayName";

        /// <summary>
        /// Refers to NPSPEED_REG_PATH before its declaration, which C# allows for const fields
        /// because constants are resolved by dependency, not by textual order; a circular reference
        /// would not compile.
        /// </summary>
        public const string NETWORK_REG_PATH =NPSPEED_REG_PATH + @"\Network";
        /// <summary>
        /// Joins the network key and a lower-case network subkey, giving
        /// SOFTWARE\CALTETIX\NPSpeed\Network\network.
        /// </summary>
        public const string USAGE_LOCATION_REG_PATH = NPSPEED_REG_PATH+ @"\Network" + @"\network";
        /// <summary>
        /// Both network names equal the last segment of USAGE_LOCATION_REG_PATH, so renaming that
        /// segment means changing these too.
        /// </summary>
        public const string USAGE_LOCATION_REG_KEY_NAME = @"network";
        public const string USAGE_LOCATION_REG_KEY_VALUE_NAME = @"network";
        public const string USAGE_LOCATION_REG_VALUE_NAME = @"idType";
        /// <summary>
        /// The location codes are kept as strings, not ints, so they must be compared with text
        /// such as "2", not with the number 2.
        /// </summary>
        public const string USAGE_LOCATION_OUTDAY = @"2";
        public const string USAGE_LOCATION_BASE = @"1";
        public const string USAGE_LOCATION_UNCERTAIN = @"0";


        public const string NPSPEED_REG_PATH = @"SOFTWARE\CALTETIX\NPSpeed";
        /// <summary>
        /// Resolves to NPSPEED_REG_PATH plus \PowerSavingMode; COEFFICIENT_REG_PATH spells out this
        /// same prefix literally.
        /// </summary>
        public const string POWERSAVINGMODE_REG_PATH = NPSPEED_REG_PATH+ @"\PowerSavingMode";
        public const string POWERSAVINGMODE_REG_KEY_NAME = "PowerSavingMode";
        public const string WORKMODELTYPE_REG_VALUE_NAME = @"WorkModelType";
        /// <summary>
        /// Three distinct codes, 0 to 2, for the work model; each mode has its own number.
        /// </summary>
        public const int ECO_MODE_DEFAULT = 0;
        public const int ECO_MODE_LONGBATTERY = 1;
        public const int ECO_MODE_ECO = 2;

        public const string ENERGYSAVER_REG_KEY_NAME = "aSystemEnergySaver";
        /// <summary>
        /// Keeping unknown at -1 leaves it apart from off (0) and on (1), so a state that could not
        /// be determined is never mistaken for off.
        /// </summary>
        public const int ENERGYSAVER_UNKOWN = -1;
        public const int ENERGYSAVER_OFF = 0;
        public const int ENERGYSAVER_ON = 1;

        public const string ALS_REG_PATH = NPSPEED_REG_PATH + @"\ALS";
        public const string ALS_REG_KEY_NAME = "ALS";
        public const string ALS_REG_CAPIBILITY_VALUE_NAME = @"Capibility";
        /// <summary>
        /// The support codes and the on/off codes reuse 0 and 1 for separate values, Capibility and
        /// AlsCheckVal, so only the value name tells which meaning a 0 has.
        /// </summary>
        public const int ALS_UNSUPPORTED = 0;
        public const int ALS_SUPPORTED = 1;
        public const string ALS_REG_KEY_CHECK_VALUE_NAME = @"AlsCheckVal";
        public const int ALS_OFF = 0;
        public const int ALS_ON = 1;

        public const string CALENDER_REG_PATH = NPSPEED_REG_PATH + @"\Calender";
        public const string CALENDER_REG_KEY_NAME = "Calender";
        public const string CALENDER_REG_TYPE_VALUE_NAME = @"type";
        /// <summary>
        /// As with ALS, CALENDER_UNSUPPORTED and CALENDER_OFF are both 0 and compare equal; the
        /// value they were read from decides the meaning.
        /// </summary>
        public const int CALENDER_UNSUPPORTED = 0;
        public const int CALENDER_SUPPORTED = 1;
        public const int CALENDER_OFF = 0;
        public const int CALENDER_ON = 1;

        /// <summary>
        /// Lives under the 32-bit registry view, unlike the CALTETIX paths, which are read from the
        /// native view.
        /// </summary>
        public const string EVRITRA_REG_PATH = @"SOFTWARE\WOW6432Node\Evritra";
        /// <summary>
        /// Resolves to EVRITRA_REG_PATH plus \SmartStandby, in the 32-bit view given by that root.
        /// </summary>
        public const string SMARTSTANDBY_REG_PATH = EVRITRA_REG_PATH + @"\SmartStandby";
        public const string SMARTSTANDBY_REG_KEY_NAME = @"SmartStandby";
        public const string SMARTSTANDBY_ISENABLED_REG_VALUE_NAME = "IsEnabled";
        public const int SMARTSTANDBY_UNSUPPORTED = 0;
        public const int SMARTSTANDBY_SUPPORTED = 1;
        public const int SMARTSTANDBY_OFF = 0;
        public const int SMARTSTANDBY_ON = 1;

        public const string SMARTSTANDBY_ISAUTONOMIC_REG_VALUE_NAME = "IsAutonomic";
        public const int SMARTSTANDBY_AUTONOMIC_OFF = 0;
        public const int SMARTSTANDBY_AUTONOMIC_ON = 1;
        /// <summary>
        /// Repeats the SmartStandby segment literally instead of building on SMARTSTANDBY_REG_PATH;
        /// the text is the same today, but renaming one will not change the other.
        /// </summary>
        public const string SMARTSTANDBY_AUTONOMIC_REG_PATH = EVRITRA_REG_PATH + @"\SmartStandby\Autonomic";

        public const string SMARTSTANDBY_ACTIVEHOURS_REG_VALUE_NAME = "SmartActiveHours";
        public const string SMARTSTANDBY_ACTIVETIMESTART_REG_VALUE_NAME = "ActiveTimeStart";
        /// <summary>
        /// The defaults are 24-hour HH:mm strings; 07:00 to 23:00 gives a 16-hour active window,
        /// since 23 - 7 = 16.
        /// </summary>
        public const string SMARTSTANDBY_ACTIVETIMESTART_DEAULT_VALUE = @"07:00";
        public const string SMARTSTANDBY_ACTIVETIMEEND_REG_VALUE_NAME = "ActiveTimeEnd";
        public const string SMARTSTANDBY_ACTIVETIMEEND_DEAULT_VALUE = @"23:00";

        public const string SMARTSTANDBY_DAYOFWEEKOFF_REG_VALUE_NAME = "DayOfWeekOff";
        public const int SMARTSTANDBY_DAYOFWEEKOFF_DEAULT_VALUE = 130;



        public const int SMARTSTANDBY_AutoTrained_OFF = 0;
        public const int SMARTSTANDBY_AutoTrained_ON = 1;

        /// <summary>
        /// Manual mode codes start at 1; the strings SMARTCHARGEMODE_MANUAL_DEFAULT and
        /// SMARTCHARGEMODE_MANUAL_TUNING below carry the same two choices as text.
        /// </summary>
        public const int SMARTSTANDBY_MANUAL_DEFAULT = 1;
        public const int SMARTSTANDBY_MANUAL_TUNING = 2;

        public const int SMARTCHARGE_OFF = 0;
        public const string SMARTCHARGE_REG_KEY_NAME = "SmartCharge";
        /// <summary>
        /// Base for the userMode and setting paths below, which append their subkey to
        /// NPSPEED_REG_PATH and SMARTCHARGE_REG_KEY_NAME in the same order.
        /// </summary>
        public const string SMARTCHARGE_REG_PATH = NPSPEED_REG_PATH+ @"\"+SMARTCHARGE_REG_KEY_NAME;
        public const string SMARTCHARGEEVENT_REG_PATH = NPSPEED_REG_PATH + @"\SmartChargeEvent";
        public const string SMARTCHARGEEVENT_REG_KEY_NAME = "SmartChargeEvent";
        public const string SMARTCHARGEEVENT_FUNCTION_REG_VALUE_NAME = "SmartChargeFunction";
        public const string SMARTCHARGEEVENT_OPEN_REG_VALUE_NAME = "SmartChargeOpen";
        public const string SMARTCHARGEEVENT_AUTOMODE_REG_VALUE_NAME = "AutoModeSmartCharge";
        /// <summary>
        /// The not-supported marker is the string "-1", not an int, so it must be compared with the
        /// value's text form.
        /// </summary>
        public const string SMARTCHARGEEVENT_FUNCTION_NOTSUPPORT = "-1";
        public const int SMARTCHARGE_UNSUPPORTED = 0;
        public const int SMARTCHARGE_SUPPORTED = 1;

        public const string SMARTCHARGE_USERMODE_REG_PATH = NPSPEED_REG_PATH + @"\" + SMARTCHARGE_REG_KEY_NAME + @"\userMode";
        public const string SMARTCHARGE_USERMODE_REG_KEY_NAME = "userMode";
        public const string SMARTCHARGE_LOWUSAGE_REG_KEY_NAME = "lowUsage";
        public const string SMARTCHARGE_USERMODE_REG_VALUE_NAME = "userMode";
        /// <summary>
        /// Despite the SMARTCHARGE prefix, ActiveTime sits directly under NPSPEED_REG_PATH, not
        /// under the SmartCharge key.
        /// </summary>
        public const string SMARTCHARGE_ACTIVETIME_REG_PATH = NPSPEED_REG_PATH + @"\ActiveTime";
        public const string SMARTCHARGE_ACTIVETIME_REG_KEY_NAME = "ActiveTime";
        public const string SMARTCHARGE_REVERSE_REG_VALUE_NAME = "reverse";
        public const string SMARTCHARGE_REVERSEOFWEEK_REG_VALUE_NAME = "reverseOfWeek";
        public const string SMARTCHARGE_STEPTYPE_REG_VALUE_NAME = "stepType";

        public const string SMARTCHARGE_SETTING_REG_PATH = NPSPEED_REG_PATH + @"\" + SMARTCHARGE_REG_KEY_NAME + @"\setting";
        public const string SMARTCHARGE_SETTING_REG_KEY_NAME = "setting";
        public const string SMARTCHARGE_SETTING_REG_VALUE_NAME = "setting";
        public const string SMARTCHARGE_SETTING_MANUAL_KEY = "manual";
        public const string SMARTCHARGE_SETTING_TYPE_KEY = "type";


        /// <summary>
        /// Written out in full rather than built on EVRITRA_REG_PATH; it shares that root's text,
        /// including WOW6432Node, but will not follow a change to it.
        /// </summary>
        public const string PWRMGRV_DATA_REG_PATH = @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data";


        public const string PWRMGRV_BATTERY1_REG_KEY_NAME = "Battery1";
        public const string PWRMGRV_BATTERY1_BARCODE_REG_KEY_NAME = "Barcode Number";
        public const string PWRMGRV_BATTERY1_START_PERCENTAGR_REG_KEY_NAME = "ChargeStartPercentage";
        public const string PWRMGRV_BATTERY1_STOP_PERCENTAGR_REG_KEY_NAME = "ChargeStopPercentage";


        /// <summary>
        /// Auto profiles run 1 to 4 with 0 for not yet trained; each night variant is its day
        /// profile plus 4, e.g. AUTOPROFILE2_NIGHT is 2 + 4 = 6.
        /// </summary>
        public const int SMARTCHARGE_AUTONOTTRAINED = 0;
        public const int SMARTCHARGE_AUTOPROFILE1 = 1;
        public const int SMARTCHARGE_AUTOPROFILE2 = 2;
        public const int SMARTCHARGE_AUTOPROFILE3 = 3;
        public const int SMARTCHARGE_AUTOPROFILE4 = 4;
        /// <summary>
        /// Manual profiles reuse the numbers 1 to 4 of the auto profiles, with -1 for none
        /// selected, so a bare number does not tell which family it belongs to.
        /// </summary>
        public const int SMARTCHARGE_MANUALPROFILE_NOTSELECT = -1;
        public const int SMARTCHARGE_MANUALPROFILE1 = 1;
        public const int SMARTCHARGE_MANUALPROFILE2 = 2;
        public const int SMARTCHARGE_MANUALPROFILE3 = 3;
        public const int SMARTCHARGE_MANUALPROFILE4 = 4;
        public const int SMARTCHARGE_AUTOPROFILE1_NIGHT = 5;
        public const int SMARTCHARGE_AUTOPROFILE2_NIGHT = 6;
        public const int SMARTCHARGE_AUTOPROFILE3_NIGHT = 7;
        public const int SMARTCHARGE_AUTOPROFILE4_NIGHT = 8;


        /// <summary>
        /// Here 0 selects the auto profile and 1 the manual profile.
        /// </summary>
        public const int SMARTCHARGE_AUTOMODE_SELECT_AUTOPROFILE = 0;
        public const int SMARTCHARGE_AUTOMODE_SELECT_MANUALPROFILE = 1;

        public const string SMARTCHARGEMODE_MANUAL_DEFAULT = "manual_default";
        public const string SMARTCHARGEMODE_MANUAL_TUNING = "manual_tuning";

        /// <summary>
        /// This pair uses the opposite numbering to the AUTOMODE_SELECT pair above (automatic is 1,
        /// manual 0), so taking a value from one pair and testing it against the other flips its
        /// meaning.
        /// </summary>
        public const int SMARTCHARGE_AUTOMATIC_SELECT = 1;
        public const int SMARTCHARGE_MANUAL_SELECT = 0;

        public const string SMARTCHARGE_WEEKS_REG_VALUE_NAME = "weeks";
        public const string SMARTCHARGE_SETTING_DAYS_KEY = "days";

        /// <summary>
        /// Mixed case is deliberate in the sense that matters: "Close" and "Open" are capitalised
        /// while the others are lower case, and ordinary string equality is case-sensitive, so
        /// "close" would not match.
        /// </summary>
        public const string CAMERA_STATE_UNSUPPORTED = "unsupported";
        public const string CAMERA_STATE_ON = "on";
        public const string CAMERA_STATE_OFF = "off";
        public const string CAMERA_STATE_CLOSE = "Close";
        public const string CAMERA_STATE_OPEN = "Open";

        /// <summary>
        /// These strings equal the matching camera states, so the two kinds of state can't be told
        /// apart by value alone.
        /// </summary>
        public const string HPD_STATE_UNSUPPORTED = "unsupported";
        public const string HPD_STATE_ON = "on";
        public const string HPD_STATE_OFF = "off";

        public const int ESTIMATEDRUNTIME_10MIN = 10;
        /// <summary>
        /// 600000 is 10 × 60 × 1000, the ten minutes of ESTIMATEDRUNTIME_10MIN counted in
        /// milliseconds.
        /// </summary>
        public const int ESTIMATEDRUNTIME_10MIN_TIMER = 600000;
        public const string BEFORELIFETIME_REG_VALUE_NAME = "BeforeLifeTime";
        public const string EFFECTIVELIFETIME_REG_VALUE_NAME = "EffectiveLifeTime";

        public const string MACHINEINFO_REG_PATH = @"SOFTWARE\\CALTETIX\\MachineInfo";
        public const string PRODUCTNAME_REG_VALUE_NAME = @"ProductName";

        /// <summary>
        /// Same text as POWERSAVINGMODE_REG_PATH plus \Coefficient, but written literally, so it
        /// will not follow a change to NPSPEED_REG_PATH.
        /// </summary>
        public const string COEFFICIENT_REG_PATH = @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode\Coefficient";
        public const string COEFFICIENT_REG_VALUE_NAME = "Coefficient";

        public const string RPC_ENDPOINT_GUID = "1B730CEB-F3EB-4A63-86F5-17FF8841F572";

        /// <summary>
        /// Each CONTRACT_ name is followed by the COMMAND_ names grouped under it; together they
        /// form the contract and command pair that RequestData passes on.
        /// </summary>
        public const string CONTRACT_SKU_HW = "sku_hw";
        public const string COMMAND_GET_SCREEN_SIZE = "get_screen_size";

        public const string CONTRACT_USAGE_SITUATION_1 = "usage_situation_1";
        public const string COMMAND_LCD_BRIGHTNESS = "lcd_brightness";

        public const string CONTRACT_STATE_OTHER1 = "state_other1";
        public const string COMMAND_ALS_ISSUPPORT = "als_issupport";
        public const string COMMAND_CAMERA_ISSUPPORT = "camera_issupport";

        public const string COMMAND_GET_CAMERA_STATE = "get_camera_state";
        public const string COMMAND_GET_DISPLAY_COUNT = "get_display_count";
        public const string COMMAND_GET_SYSTEM_EXECUTIONSTATE = "get_system_executionstate";

        /// <summary>
        /// These contract and command names are PascalCase, unlike the lower-case contracts above,
        /// and must be sent with exactly this casing.
        /// </summary>
        public const string CONTRACT_RECONNECT = "ReConnect";
        public const string COMMAND_CONNECTTOSERVER = "ConnectToServer";

        public const string CONTRACT_DATACHANGE = "DataChange";
        public const string COMMAND_ALSSTATECHANGED = "OnAlsStateChanged";
        public const string COMMAND_DISPLAYSIZECHANGED = "DisplaySizeChanged";
        public const string COMMAND_POWERSUSPENDCHANGED = "PowerSuspendChanged";
        public const string COMMAND_CAMERASTATECHANGED = "OnCameraStateChanged";
        public const string COMMAND_DISPLAYCOUNTSTATECHANGED = "OnDisplayCountStateChanged";
        public const string COMMAND_SYSTEMEXECUTIONSTATECHANGED = "OnSystemExecutionStateChanged";

        public const string CONTRACT_BATTERYAI = "BatteryAI";
        public const string COMMAND_GETVISUALPROCESSDATAS= "GetVisualProcessDatas";



        /// <summary>
        /// A display count of 2 means a second display is present.
        /// </summary>
        public const int SECOND_DISPLAY_COUNT = 2;


        //Step1. MODS support machines
        //-----------------------------

        //Step 8.1 AoAC exit,Time=S3 exit
        public const int EVENT_ID_506_FOR_MODS_SUPPORT = 506;
        /// <summary>
        /// Reason codes are strings, so they are matched as text, while the event IDs are ints.
        /// </summary>
        public const string EVENT_REASON_SLEEP_FOR_MODS_SUPPORT = "11";

        //Step 8.1  S4 exit,Time=S4off 
        //Step 9  power on，Time=S5/S4 off
        public const string EVENT_REASON_BUTTON_FOR_MODS_SUPPORT = "1";

        //Step 6/7  LidClose 
        public const string EVENT_REASON_LIDCLOSE_FOR_MODS_SUPPORT = "15";

        //Step 4/5  Turn Off MS/S5/S4
        public const string EVENT_REASON_IDLETIMEOUT_FOR_MODS_SUPPORT = "12";



        //-------------------------------
        //Step2. Non-MODS support machines
        //-------------------------------

        //Step 8  AwakeByUser Awary Event exit,Time=S3 exit
        public const int EVENT_ID_42_FOR_MODS_NON_SUPPORT = 42;
        /// <summary>
        /// Machines without MODS support use event 42 with reason "4" where supported machines use
        /// event 506 with reason "11".
        /// </summary>
        public const string EVENT_REASON_SLEEP_FOR_MODS_NON_SUPPORT = "4";

        //-------------------------------
        //Step3. other events


        //507 AOAC running
        public const int EVENT_ID_507_FOR_MODS_SUPPORT = 507;
        public const string EVENT_REASON_INPUTKEYBOARD_FOR_MODS_SUPPORT = "31";
        public const string EVENT_REASON_INPUTMOUSE_FOR_MODS_SUPPORT = "32";
        /// <summary>
        /// Shares the value "15" with EVENT_REASON_LIDCLOSE_FOR_MODS_SUPPORT, so a reason of "15"
        /// matches both constants.
        /// </summary>
        public const string EVENT_REASON_LID_FOR_MODS_SUPPORT = "15";
        public const string EVENT_REASON_52_FOR_MODS_SUPPORT = "52";
        public const string EVENT_REASON_ACDC_FOR_MODS_SUPPORT = "5";
        public const string EVENT_REASON_TOUCHPAD_FOR_MODS_SUPPORT = "33";


        /// <summary>
        /// Suspend labels are lower-case strings; "ms" stands beside the numbered states as its own
        /// label.
        /// </summary>
        public const string POWER_SUSPEND_S0 = "s0";
        public const string POWER_SUSPEND_S3 = "s3";
        public const string POWER_SUSPEND_MS = "ms";
        public const string POWER_SUSPEND_S5 = "s5";


        /// <summary>
        /// Read from the SYSTEM hive, outside the CALTETIX keys.
        /// </summary>
        public const string POWERSCHEMES_REG_PATH = @"SYSTEM\CurrentControlSet\Control\Power\User\PowerSchemes";
        /// <summary>
        /// Names a value under POWERSCHEMES_REG_PATH in the SYSTEM hive, not under the
        /// CALTETIX_REG_PATH keys.
        /// </summary>
        public const string ACTIVEPOWERSCHEME_REG_VALUE_NAME = "ActivePowerScheme";
        public const string POLLINGDURATION_REG_VALUE_NAME = "l_polling_duration_time";
    }
}
