namespace PowerPredictLib
{
    /// <summary>
    /// Names shared with the data collection: the GA parameter keys (sent prefixed with "@") and
    /// the pseudo-app factors for the external display, USB memory and a Teams meeting.
    /// </summary>
    public class Constant
    {
        public const string movie_flag_key = "movie_flag";
        public const string usb_memory_flag_key = "usb_memory_flag";
        public const string second_diaplsy_key = "second_display";
        public const string energy_saver_key = "energy_saver";
        public const string eco_mode_key = "eco_mode";
        public const string battery_full_charged_capacity_key = "battery_full_charged_capacity";
        public const string battery_cyclecount_key = "battery_cyclecount";
        public const string lcd_end_brightness_key = "lcd_end_brightness";

        public const string caltetix_display_name = "CALTETIX_DISPLAY";
        public const string caltetix_usb_name = "CALTETIX_USB";
        public const string caltetix_teams_name = "CALTETIX_TEAMS_RUNNING";

        public const string contract_app = "app";
        public const string command_get_apps = "get_apps";
        public const string command_get_top_app = "get_top_app";
        public const string predict_file_name = "predict.json";
    }
}
