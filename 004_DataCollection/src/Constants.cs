namespace DataCollection
{
    /// <summary>
    /// These are the contract and command strings carried in RPC requests and data-change messages.
    /// MessageDispacher switches on the contract values with case-sensitive string matching, so
    /// they must match the peer service's strings exactly. RpcClientEx repeats RPC_ENDPOINT_GUID as
    /// its own literal, so changing the endpoint means changing both. Requests under CONTRACT_APP
    /// are not logged by MessageDispacher. ReConnect/ConnectToServer is what RpcHelper sends when
    /// it announces a new local endpoint.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Logger file name
        /// </summary>
        public const string LOGGER_SETUP_NAME = "DataProvider";

        /// <summary>
        /// RPC Server End Point
        /// </summary>
        public const string RPC_ENDPOINT_GUID = @"1B730CEB-F3EB-4A63-86F5-17FF8841F572";

        #region Command and Contract

        /// <summary>
        /// contract sku_hw
        /// </summary>
        public const string CONTRACT_SKU_HW = "sku_hw";

        /// <summary>
        /// command get_screen_size
        /// </summary>
        public const string COMMAND_GET_SCREEN_SIZE = "get_screen_size";

        /// <summary>
        /// contract usage_situation_1
        /// </summary>
        public const string CONTRACT_USAGE_SITUATION_1 = "usage_situation_1";

        /// <summary>
        /// command lcd_brightness
        /// </summary>
        public const string COMMAND_LCD_BRIGHTNESS = "lcd_brightness";

        /// <summary>
        /// contract state_other1
        /// </summary>
        public const string CONTRACT_STATE_OTHER1 = "state_other1";

        /// <summary>
        /// command als_issupport
        /// </summary>
        public const string COMMAND_ALS_ISSUPPORT = "als_issupport";

        /// <summary>
        /// command camera_issupport
        /// </summary>
        public const string COMMAND_CAMERA_ISSUPPORT = "camera_issupport";

        /// <summary>
        /// command get_camera_state
        /// </summary>
        public const string COMMAND_GET_CAMERA_STATE = "get_camera_state";

        /// <summary>
        /// command get_display_count
        /// </summary>
        public const string COMMAND_GET_DISPLAY_COUNT = "get_display_count";

        /// <summary>
        /// command get_system_executionstate
        /// </summary>
        public const string COMMAND_GET_SYSTEM_EXECUTIONSTATE = "get_system_executionstate";

        /// <summary>
        /// contract ReConnect
        /// </summary>
        public const string CONTRACT_RECONNECT = "ReConnect";

        /// <summary>
        /// command ConnectToServer
        /// </summary>
        public const string COMMAND_CONNECTTOSERVER = "ConnectToServer";

        /// <summary>
        /// contract DataChange
        /// </summary>
        public const string CONTRACT_DATACHANGE = "DataChange";

        /// <summary>
        /// command OnAlsStateChanged
        /// </summary>
        public const string COMMAND_ALSSTATECHANGED = "OnAlsStateChanged";

        /// <summary>
        /// command DisplaySizeChanged
        /// </summary>
        public const string COMMAND_DISPLAYSIZECHANGED = "DisplaySizeChanged";

        /// <summary>
        /// command PowerSuspendChanged
        /// </summary>
        public const string COMMAND_POWERSUSPENDCHANGED = "PowerSuspendChanged";

        /// <summary>
        /// command OnCameraStateChanged
        /// </summary>
        public const string COMMAND_CAMERASTATECHANGED = "OnCameraStateChanged";

        /// <summary>
        /// command OnDisplayCountStateChanged
        /// </summary>
        public const string COMMAND_DISPLAYCOUNTSTATECHANGED = "OnDisplayCountStateChanged";

        /// <summary>
        /// command OnSystemExecutionStateChanged
        /// </summary>
        public const string COMMAND_SYSTEMEXECUTIONSTATECHANGED = "OnSystemExecutionStateChanged";

        /// <summary>
        /// contract app
        /// </summary>
        public const string CONTRACT_APP = "app";

        /// <summary>
        /// command get_apps
        /// </summary>
        public const string COMMAND_GET_APPS = "get_apps";

        /// <summary>
        /// command get_top_app
        /// </summary>
        public const string COMMAND_GET_TOP_APP = "get_top_app";

        #endregion Command and Contract
    }
}
