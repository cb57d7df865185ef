using System;

namespace evnedor.WPF.BatterySaver
{
    /// <summary>
    /// The settings the prompt runs on: product facts and thresholds from HKLM, the user's choices
    /// from HKCU. duration and closeDuuratin are in milliseconds.
    /// </summary>
    public class Product
    {
        public string name;
        public string model;
        public string percent1;
        public string percent2;
        public string percent3;
        public int expireDays;
        public int duration;
        public int closeDuuratin = 10 * 60 * 1000;
        public int firstOpen;
        public int openAgain;
        public string openTime;

        /// <summary>
        /// The prompt has never been answered.
        /// </summary>
        public bool IsFirstOpen() => firstOpen == 0;

        /// <summary>
        /// "Don't show again" is checked.
        /// </summary>
        public bool IsOpenAgain() => openAgain == 1;

        /// <summary>
        /// At least expireDays have passed since the prompt was last shown.
        /// </summary>
        public bool IsOverDays() => (DateTime.Now - DateTime.Parse(openTime)).TotalDays >= expireDays;
    }
}
