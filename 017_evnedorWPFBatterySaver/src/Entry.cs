/*
 * Runs a single-instance battery notice. Main sets up logging, claims a mutex named after the
 * assembly, requires two command-line arguments, and stops early unless FocusAssistHelper allows a
 * notice. InitRegistry then seeds the per-user settings key. Prepare checks that at least one of
 * four packages is installed, loads machine and user settings into the shared product, decides
 * from the battery level whether to show the window, and formats the two arguments as hour-minute
 * text. Only when all of that succeeds does Main run the WPF App; the statics and Save methods are
 * the state and persistence MainWindow uses afterwards.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime;
using evnedor.WPF.BatterySaver.Utility;
using static evnedor.WPF.BatterySaver.Utility.PinvokeHelper;
using System.Threading;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Logging;
using static Logging.Logger;

using static evnedor.WPF.BatterySaver.Constants;
using static evnedor.WPF.BatterySaver.Utility.LockScreenHelper;

namespace evnedor.WPF.BatterySaver
{
    /// <summary>
    /// Holds process-wide state as statics. MainWindow reads nowTime, afterTime, autoClose and
    /// product, and writes user choices back through the Save methods, so LoadRegistry must fill
    /// product before the window is created.
    /// </summary>
    public class Entry
    {
        public static string nowTime = string.Empty;
        public static string afterTime = string.Empty;
        /// <summary>
        /// Set only by the unchecked-box branch of IfOpenWindow; MainWindow starts its auto-close
        /// timer only when this is true.
        /// </summary>
        public static bool autoClose = false;
        /// <summary>
        /// Filled by LoadRegistry; MainWindow's timer fields read its duration values when the
        /// window is constructed.
        /// </summary>
        public static Product product = new Product();
        [STAThread]
        static void Main(string[] args)
        {
            Logger.Setup(new Logger.Configuration()
            {
                LogIdentifier = "BatterySaver",
                FileNameEnding = null,
                FileSizeRollOverKb = 5120,
                IsEnabled = true
            });
            Logger.Log(Logger.LogSeverity.Information, "BatterSaver start");

            bool createNew;
            // createNew is false when another process already holds a mutex of this name, so a
            // second launch exits here. Two arguments are required because args[0] and args[1] are
            // later parsed as minute counts.
            Mutex mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name, out createNew);
            if (!createNew || args.Length < 2)
            {
                Logger.Log(Logger.LogSeverity.Information, "Batter Saver already exist or arugment is invalid, return");
                return;
            }

            // Exits without a log entry when CheckToastEnable reports false or CheckFocusAssist
            // reports true.
            if (!FocusAssistHelper.CheckToastEnable())
                return;

            if (FocusAssistHelper.CheckFocusAssist())
                return;

            // InitRegistry must come first because LoadRegistry casts the per-user values with no
            // fallback; with && Prepare never runs if seeding fails.
            if (InitRegistry() && Prepare(args))
            {
                try
                {
                    App app = new App();
                    app.InitializeComponent();
                    // Run blocks until the application shuts down, so Main returns only after the
                    // window has closed.
                    app.Run();
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Main has exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Opens or creates the per-user key. Only when the firstOpen value is absent does it write
        /// zero for firstOpen and openAgain and a fixed timestamp string for openTime, so existing
        /// values are left untouched. Returns false if the key cannot be obtained or any registry
        /// call throws.
        /// </summary>
        public static bool InitRegistry()
        {
            try
            {
                using (RegistryKey regKeyUser = Registry.CurrentUser.CreateSubKey(REGKEY_POWERSAVINGMODE_USER))
                {
                    if(regKeyUser == null)
                    {
                        return false; 
                    }
                    object firstOpen = regKeyUser.GetValue(REGSUBKEY_FIRSTOPEN);
                    if (firstOpen == null)
                    {
                        regKeyUser.SetValue(REGSUBKEY_FIRSTOPEN, 0, RegistryValueKind.DWord);
                        regKeyUser.SetValue(REGSUBKEY_OPENAGAIN, 0, RegistryValueKind.DWord);
                        regKeyUser.SetValue(REGSUBKEY_OPENTIME, "2023/01/01 00:00:00", RegistryValueKind.String);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs the show checks in order and turns any exception into false. That covers a missing
        /// registry key or value in LoadRegistry, a non-numeric threshold in IfOpenWindow, and a
        /// non-numeric argument in SetBatteryLifeRemainingText.
        /// </summary>
        private static bool Prepare(string[] args)
        {
            try
            {
                if(!IsUWPInstalled())
                {
                    Logger.Log(Logger.LogSeverity.Warning, "UWP app is not installed, return.");
                    return false;
                }
                LoadRegistry();

                if (!IfOpenWindow())
                {
                    Logger.Log(Logger.LogSeverity.Warning, "Check show notify condition failed.");
                    return false;
                }

                // Reached only when the window will show, so the argument text is formatted only
                // in that case.
                SetBatteryLifeRemainingText(args[0], args[1]);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Prepare has exception: " + ex.Message);
                return false;
            }


        }

        /// <summary>
        /// Asks the native helper about four package family names and returns true if any one is
        /// installed. If any call throws, for example because the native library cannot be loaded,
        /// the result is false regardless of earlier answers.
        /// </summary>
        private static bool IsUWPInstalled()
        {
            Logger.Log(Logger.LogSeverity.Information, "IsUWPInstalled begin");
            bool res = false;
            bool res5 = false;
            bool resPC2 = false;
            bool resPC3 = false;
            try
            {
                PinvokeHelper.NvhIsInstalledW("B3CD3740.LAVIE4.0_md25j3s46526j", out res);
                Logger.Log(Logger.LogSeverity.Information, $"IsUWPInstalled les4 is istalled: {res}");
                PinvokeHelper.NvhIsInstalledW("B3CD3740.LAVIE5.0_md25j3s46526j", out res5);
                Logger.Log(Logger.LogSeverity.Information, $"IsUWPInstalled les5 is istalled: {res5}");
                PinvokeHelper.NvhIsInstalledW("B3CD3740.PC2.0_md25j3s46526j", out resPC2);
                Logger.Log(Logger.LogSeverity.Information, $"IsUWPInstalled pst2 is istalled: {resPC2}");
                PinvokeHelper.NvhIsInstalledW("B3CD3740.PC3.0_md25j3s46526j", out resPC3);
                Logger.Log(Logger.LogSeverity.Information, $"IsUWPInstalled pst3 is istalled: {resPC3}");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Prepare has exception: " + ex.Message);
                return false;
            }

            bool ret = res || res5 || resPC2 || resPC3;
            Logger.Log(Logger.LogSeverity.Information, $"IsUWPInstalled end: {ret}");
            return ret;
        }

        /// <summary>
        /// Copies machine settings (name, model, three percent thresholds, expiry days, duration)
        /// and per-user state (firstOpen, openAgain, openTime) into product. There are no
        /// fallbacks: an absent key gives a null RegistryKey, and an absent or differently typed
        /// value fails the cast. Both exceptions propagate to Prepare.
        /// </summary>
        private static void LoadRegistry()
        {
            Logger.Log(Logger.LogSeverity.Information, "Load Registry LocalMachine\\Software\\CALTETIX\\MachineInfo");
            using (RegistryKey regKeyLocalMachine = Registry.LocalMachine.OpenSubKey(REGKEY_MACHINE))
            {
                product.name = (string)regKeyLocalMachine.GetValue(REGKEYVALUE_PRODUCTNAME);
                product.model = (string)regKeyLocalMachine.GetValue(REGSUBKEY_PRODUCTFAMILY);
            }
            Logger.Log(Logger.LogSeverity.Information, "name: " + product.name + ", model: " + product.model);

            Logger.Log(Logger.LogSeverity.Information, "Load Registry LocalMachine\\SOFTWARE\\CALTETIX\\NPSpeed\\PowerSavingMode");
            using (RegistryKey regKeyLocalMachine = Registry.LocalMachine.OpenSubKey(REGKEY_POWERSAVINGMODE_LOCAL))
            {
                product.percent1 = (string)regKeyLocalMachine.GetValue(REGSUBKEY_PERCENT1);
                product.percent2 = (string)regKeyLocalMachine.GetValue(REGSUBKEY_PERCENT2);
                product.percent3 = (string)regKeyLocalMachine.GetValue(REGSUBKEY_PERCENT3);
                product.expireDays = (Int32)regKeyLocalMachine.GetValue(REGSUBKEY_EXPIREDAYS);
                // Multiplied by 1000 because it becomes a System.Timers.Timer interval in
                // milliseconds; a stored 30 gives 30000.
                product.duration = (Int32)regKeyLocalMachine.GetValue(REGSUBKEY_DURATION) * 1000;
            }
            Logger.Log(Logger.LogSeverity.Information, "percent1: " + product.percent1 + ", percent2: " + product.percent2 + ", " +
                $"percent3: {product.percent3}, expireDays： {product.expireDays}，duration: {product.duration}");

            Logger.Log(Logger.LogSeverity.Information, "Load Registry CurrentUser\\SOFTWARE\\CALTETIX\\NPSpeed\\PowerSavingMode");
            using (RegistryKey regKeyCurrentUser = Registry.CurrentUser.OpenSubKey(REGKEY_POWERSAVINGMODE_USER))
            {
                Logger.Log(Logger.LogSeverity.Information, $"firstOpen111: {product.firstOpen}");
                product.firstOpen = (Int32)regKeyCurrentUser.GetValue(REGSUBKEY_FIRSTOPEN);
                product.openAgain = (Int32)regKeyCurrentUser.GetValue(REGSUBKEY_OPENAGAIN);
                product.openTime = (String)regKeyCurrentUser.GetValue(REGSUBKEY_OPENTIME);
                Logger.Log(Logger.LogSeverity.Information, $"firstOpen222: {product.firstOpen}");
            }
            Logger.Log(Logger.LogSeverity.Information, $"firstOpen: {product.firstOpen}, openAgain: {product.openAgain}, " +
                $"openTime: {product.openTime}");
        }

        /// <summary>
        /// Chooses one of three thresholds from the per-user state. On first run it shows when
        /// percent is at most percent1. On later runs with openAgain set, it shows only when
        /// IsOverDays is true and percent is at most percent3, clearing openAgain in memory so
        /// MainWindow's SaveHKCU writes the cleared value. On later runs with openAgain clear, it
        /// shows when percent is at most percent2 and marks the window for auto-close.
        /// </summary>
        private static bool IfOpenWindow()
        {
            // BatteryLifePercent is a fraction, so 0.25 becomes 25 before it is compared with the
            // integer thresholds.
            int percent = (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
            Logger.Log(Logger.LogSeverity.Information, $"Current BatteryLifePercent {percent}");
            if (product.IsFirstOpen())
            {
                Logger.Log(Logger.LogSeverity.Information, "The Window is first open!");

                if (percent <= int.Parse(product.percent1))
                {
                    Logger.Log(Logger.LogSeverity.Information, "First open scenario, to show notify window");
                    return true;
                }
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Information, "The Window is not first open!");

                if (product.IsOpenAgain())
                {
                    Logger.Log(Logger.LogSeverity.Information, "The reject button has been checked!");
                    if (product.IsOverDays() && percent <= int.Parse(product.percent3))
                    {
                        product.openAgain = 0;
                        Logger.Log(Logger.LogSeverity.Information, "Over days scenario, to show notify window");
                        return true;
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "The reject open button is unchecked!");
                    if (percent <= int.Parse(product.percent2))
                    {
                        autoClose = true;
                        Logger.Log(Logger.LogSeverity.Information, "Open again scenario, to show notify window");
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Parses both values as whole minutes and stores their hour-minute text for the window.
        /// DataRefresh also calls this with values from the machine registry.
        /// </summary>
        public static void SetBatteryLifeRemainingText(string tsNow, string tsAfter)
        {
            nowTime = GetTimeStr(int.Parse(tsNow));
            afterTime = GetTimeStr(int.Parse(tsAfter));
        }

        /// <summary>
        /// Splits minutes into hours and a remainder: 135 gives hour 2 and minute 15, formatted as
        /// 2時間15分.
        /// </summary>
        private static string GetTimeStr(int ts)
        {
            int hour = ts / 60;
            int minute = ts - hour * 60;
            return string.Format("{0}時間{1}分", hour, minute);
        }

        /// <summary>
        /// Persists openAgain and the current time in the current culture's default format.
        /// MainWindow.Init calls this each time the window is set up; an int passed to SetValue is
        /// stored as a DWORD.
        /// </summary>
        public static void SaveHKCU()
        {
            using (RegistryKey regKeyCurrentUser = Registry.CurrentUser.CreateSubKey(REGKEY_POWERSAVINGMODE_USER))
            {
                regKeyCurrentUser.SetValue("openAgain", product.openAgain);
                regKeyCurrentUser.SetValue("openTime", DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Sets firstOpen to 1 so later runs take the not-first branch of IfOpenWindow. The accept
        /// and reject buttons, the auto-close timer and the work-mode watcher call this before
        /// closing.
        /// </summary>
        public static void SaveFirstOpen()
        {
            using (RegistryKey regKeyCurrentUser = Registry.CurrentUser.CreateSubKey(REGKEY_POWERSAVINGMODE_USER))
            {
                regKeyCurrentUser.SetValue("firstOpen", 1);
            }
        }

        /// <summary>
        /// Writes only openAgain; it is called whenever the checkbox changes.
        /// </summary>
        public static void SaveOpenAgain()
        {
            using (RegistryKey regKeyCurrentUser = Registry.CurrentUser.CreateSubKey(REGKEY_POWERSAVINGMODE_USER))
            {
                regKeyCurrentUser.SetValue("openAgain", product.openAgain);
            }
        }
    }
}
