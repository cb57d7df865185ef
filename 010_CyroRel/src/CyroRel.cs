/*
 * Runs as a Windows service that starts a hosted service on a background task and forwards
 * session, power and device notifications from the service control manager to the event pump, each
 * as a named event with JSON arguments. On start it may also arm two one-minute timers. The first
 * is armed only when the machine's registry brand and product pass a battery support check; it
 * reschedules a scheduled task with a delay and then writes a flag file, which makes later ticks
 * stop the timer. The second waits for a per-user settings JSON file, copies its consent values
 * into machine-wide DataCollection registry values, and records that it did so. Stop and shutdown
 * both stop the hosted service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Evritra.Vantage.SetupUtility.Utilities;
using Evritra.Vantage.Utilities.CVHelper.Validation;
using Evritra.VantageService.EventPump;
using Evritra.VantageService.LongTermCustodyModuleService;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.LogUtil.Writers;
using Evritra.VantageService.Utilities.WinService;
using Microsoft.Win32;
using Newtonsoft.Json;
using VantageService = Evritra.VantageService;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;

namespace CyroRel
{
    /// <summary>
    /// InitializeComponent runs first in the constructor, and the constructor then sets the
    /// capability flags again; CanPauseAndContinue is set only in InitializeComponent.
    /// </summary>
    public class CyroRel : ExtendedServiceBase
    {
        /// <summary>
        /// Assigned only when the battery support check passes; otherwise it stays null, so
        /// DelayPowerMgrTask checks for null before detaching and stopping it.
        /// </summary>
        private System.Timers.Timer _aTimer;
        private System.ComponentModel.IContainer components;
        private readonly VantageService.VantageService _vantageService = new VantageService.VantageService();
        /// <summary>
        /// Path of the marker file that shows the task delay has already been applied;
        /// %programdata% is expanded once, when the instance is built.
        /// </summary>
        private string _delayFlag = Environment.ExpandEnvironmentVariables(@"%programdata%\CALTETIX\Power\DelayTask.flag") ?? "";
        /// <summary>
        /// Interval is 60 000 ms and AutoReset defaults to true, so once SetDataCollection starts
        /// it, it fires every minute until a handler stops it.
        /// </summary>
        private System.Timers.Timer lavie_wiz_timer = new System.Timers.Timer(TimeSpan.FromSeconds(60).TotalMilliseconds);
        public CyroRel()
        {
            InitializeComponent();

            // Turns off the base class's automatic event-log entries for start and stop; logging
            // here goes through LogUtil.Logger instead.
            AutoLog = false;
            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
            CanHandleDeviceEvent = true;
            CanShutdown = true;
            CanStop = true;

            Microsoft.Win32.SystemEvents.SessionEnded += this.SystemEvents_SessionEnded;
        }
        protected override void OnStart(string[] args)
        {
            // Asks the service control manager for 300 000 ms (five minutes) more before the start
            // is treated as hung.
            RequestAdditionalTime(300000);
            CvHelper.SetBypassCv(CvHelper.ShouldBypassCv());

            // Set up before the first log call in OnStart so that all the messages below reach the
            // file writer.
            LogUtil.Logger.Setup(new FileWriter("SettingsService"));
            LogUtil.Logger.Info("Starting Service begin");
            // Not awaited, so OnStart continues and returns while the hosted service is still
            // starting; exceptions it throws are not observed here.
            Task.Run(() => _vantageService.Start("8EEFA2E8-D033-4A08-A484-139C0B09371D"));

            // These SystemEvents handlers only write log lines, and the power handler logs only on
            // Suspend.
            Microsoft.Win32.SystemEvents.SessionEnding += this.SystemEvents_SessionEnding;
            Microsoft.Win32.SystemEvents.SessionEnded += this.SystemEvents_SessionEnded;
            Microsoft.Win32.SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
            Microsoft.Win32.SystemEvents.SessionSwitch += this.SystemEvents_SessionSwitch;
            //DelayPowerMgrTaskLoop function only executed once service start.
            DelayPowerMgrTaskLoop();
            // Both this call and DelayPowerMgrTaskLoop only check conditions and arm timers, so
            // the real work happens later on timer threads.
            SetDataCollection();
            LogUtil.Logger.Info("Starting Service end");
        }

        /// <summary>
        /// On system shutdown the service control manager calls this rather than OnStop, so the
        /// hosted service is stopped here as well.
        /// </summary>
        protected override void OnShutdown()
        {
            LogUtil.Logger.Info("Shutdown Service begin");
            base.OnShutdown();
            _vantageService.Stop();
            LogUtil.Logger.Info("Shutdown Service end");
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            LogUtil.Logger.Info("Session Switch begin");
            LogUtil.Logger.Info($"Session Switch end");
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend is logged; Resume and StatusChange fall through the switch without any
            // action.
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    LogUtil.Logger.Info($"System Suspend");
                    break;
            }
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            LogUtil.Logger.Info("Session Ended begin");
            LogUtil.Logger.Info($"Session Ended end");
        }
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            LogUtil.Logger.Info("Session Ending begin");
            LogUtil.Logger.Info($"Session Ending end");

        }

        protected override void OnStop()
        {
            LogUtil.Logger.Info("Stopping Service begin");
            // Gives the stop path the same five extra minutes as start, in case stopping the
            // hosted service is slow.
            RequestAdditionalTime(300000);
            _vantageService.Stop();
            LogUtil.Logger.Info("Stopping Service end");
        }

        /// <summary>
        /// Arms a recurring 60-second timer whose ticks run DelayPowerMgrTask until the flag file
        /// exists. If the support check fails, it returns without creating a timer. An exception is
        /// logged and leaves _aTimer null.
        /// </summary>
        protected void DelayPowerMgrTaskLoop()
        {
            try
            {
                if (!IsSupportEvritraPowerAndBattery())
                {
                    LogUtil.Logger.Info("DelayPowerMgrTaskLoop: current not support Evritra Power And Battery, return");
                    return;
                }

                // 60 * 1000 = 60 000 ms; with AutoReset true it keeps firing until
                // DelayPowerMgrTask detaches the handler and stops it.
                _aTimer = new System.Timers.Timer(60 * 1000);
                _aTimer.Elapsed += this.OnTimedEvent;
                _aTimer.AutoReset = true;
                _aTimer.Enabled = true;
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("Exception during DelayPowerMgrTaskLoop: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks under HKLM for a package subkey whose name starts with the literal prefix in the
        /// pattern. The ^ anchors the match at the start and the dots are escaped, so the same text
        /// later in a name does not match. Returns false when the key cannot be opened or no name
        /// matches.
        /// </summary>
        public static bool IsUwpInstalled()
        {
            string registryPath = @"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Packages";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (key != null)
                {
                    // 获取所有子项的名称
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        // 如果子项的名称匹配正则表达式，则打印该子项的名称
                        if (Regex.IsMatch(subKeyName, @"^B3CD3740\.2\.0"))
                        {
                            LogUtil.Logger.Info("找到匹配的子项: " + subKeyName);
                            return true;
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("注册表路径不存在或无法访问。");
                    return false;

                }
                return false;

            }
        }

        /// <summary>
        /// If lavie_wiz_apply is already 1, the consent values were copied on an earlier run, so
        /// the timer is stopped. Otherwise, the handler is attached and the timer started only when
        /// the package is installed.
        /// </summary>
        public void SetDataCollection()
        {
            try
            {
                // A missing key, a missing value or a value of another type all come back as 0, so
                // a fresh machine goes on to the package check.
                var lavidWizKey = GetMachineRegItemVal<int>("Software\\CALTETIX\\DataCollection", "lavie_wiz_apply");
                LogUtil.Logger.Info($@"CyroRel.SetDataCollection usedLavieWiz:{lavidWizKey};");
                if (lavidWizKey == 1)
                {
                    lavie_wiz_timer.Stop();
                    return;
                }
                var isInstallUwp = IsUwpInstalled();
                LogUtil.Logger.Info($@"SetDataCollection IsUuwpInstalled: {isInstallUwp}");
                if (!isInstallUwp)
                {
                    return;
                }
                // The handler is attached here rather than in the constructor, so the timer only
                // ticks on machines where the package was found.
                lavie_wiz_timer.Elapsed += Lavie_wiz_timer_Elapsed;
                lavie_wiz_timer.Start();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CyroRel.SetDataCollection Has An Exception. " + ex.Message);
            }
        }

        /// <summary>
        /// Each tick first re-reads lavie_wiz_apply and then waits for the settings JSON to appear
        /// in the roaming profile. The first tick that finds the file stops the timer and processes
        /// the file once.
        /// </summary>
        private void Lavie_wiz_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var lavidWizKey = GetMachineRegItemVal<int>("Software\\CALTETIX\\DataCollection", "lavie_wiz_apply");
                LogUtil.Logger.Info($@"CyroRel.Lavie_wiz_timer_Elapsed usedLavieWiz:{lavidWizKey};");

                if (lavidWizKey == 1)
                {
                    lavie_wiz_timer.Stop();
                    return;
                }
                var roamingPath = UserProfileHelper.GetRoamingPath();
                var UserName = GetUserName();
                var jsonFile = roamingPath + @"\CALTETIX\LAVIE Wiz\mlcore.user.settings.json";
                // The timer is stopped before parsing, so a bad file is not retried each minute;
                // the catch below stops it as well.
                if (File.Exists(jsonFile)) //exist stop and check
                {
                    lavie_wiz_timer.Stop();
                    var result = GetJsonFile(jsonFile);
                    // Newtonsoft turns JSON true/false into boxed bool here, so the casts below
                    // work for real booleans. A quoted "true" is a string, and its cast throws
                    // into the catch. An empty file deserializes to null, and the TryGetValue
                    // after it throws, so lavie_wiz_apply is not written.
                    var deJsonResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    object screenTime;
                    deJsonResult.TryGetValue("UseScreenTime", out screenTime);
                    object eula;
                    deJsonResult.TryGetValue("EULA", out eula);
                    // The null checks run first, so a missing key gives false through
                    // short-circuiting. Example: UseScreenTime true and EULA false gives condition
                    // false.
                    var condition = eula != null && screenTime != null && ((bool)screenTime) && ((bool)eula);
                    LogUtil.Logger.Info($@" UseScreenTime: {screenTime},EULA: {eula}, condition: {condition}");

                    // enable and battery_not_first_open are set to 1 only when both flags are
                    // true. lavie_wiz_apply is set to 1 in either case, so later starts and ticks
                    // stop at once.
                    if (condition)
                    {
                        //write registry
                        SetMachineDataCollectionItemVal("enable", 1, RegistryValueKind.DWord);
                        SetMachineDataCollectionItemVal("battery_not_first_open", 1, RegistryValueKind.DWord);

                    }
                    //write registry
                    SetMachineDataCollectionItemVal("lavie_wiz_apply", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CyroRel.Lavie_wiz_timer_Elapsed Has An Exception. " + ex.Message);
                // After any failure, polling ends for this run of the service; since
                // lavie_wiz_apply was not set, the next service start polls again.
                lavie_wiz_timer.Stop();
            }
        }
        /// <summary>
        /// Reads the interactive user from WMI Win32_ComputerSystem and strips the domain. Example:
        /// "DOM\alice" has its last backslash at index 3, so Substring(4) gives "alice". A name
        /// without a backslash gives -1 + 1 = 0 and is returned whole. A null UserName makes
        /// Substring throw, and the catch returns an empty string.
        /// </summary>
        private string GetUserName()
        {
            try
            {
                var query = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                var collection = query.Get();
                var username = (string)collection.Cast<ManagementBaseObject>().First()["UserName"];
                return username.Substring(username.LastIndexOf('\\') + 1);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CyroRel.GetUserName Has An Exception. " + ex.Message);
                return string.Empty;
            }

        }
        /// <summary>
        /// FileShare.ReadWrite lets the read succeed while another process has the file open for
        /// writing. OpenOrCreate would create an empty file if it were missing, which is why the
        /// caller checks File.Exists first. Any error returns an empty string.
        /// </summary>
        private string GetJsonFile(string path)
        {
            try
            {
                var result = string.Empty;
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        result = sr.ReadToEnd().ToString();
                    }
                }

                return result;

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CyroRel.GetJsonFile Has An Exception. " + ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns default(T) when the key or the value is missing, or when the cast fails. The
        /// cast needs the stored type to match exactly: a DWORD comes back as int and a QWORD as
        /// long, so reading a QWORD with T = int is logged and yields 0.
        /// </summary>
        public static T GetMachineRegItemVal<T>(string path, string key)
        {
            T val = default(T);
            try
            {
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (subKey != null)
                    {
                        val = (T)subKey.GetValue(key, default(T));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CyroRel.GetMachineRegItemVal Has An Exception. " + ex.Message);
            }

            return val;
        }
        /// <summary>
        /// CreateSubKey opens the key for writing or creates it under HKLM, which needs rights the
        /// LocalSystem account set by the installer has. Returns false after logging any exception,
        /// and true otherwise.
        /// </summary>
        private bool SetMachineDataCollectionItemVal(string key, object val, RegistryValueKind registryValueKind = RegistryValueKind.DWord)
        {
            try
            {
                var path = "Software\\CALTETIX\\DataCollection";
                using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(path))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(key, val, registryValueKind);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CyroRel.SetMachineDataCollectionItemVal Has An Exception. " + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Logs logon and logoff with the process id, then fires CurrentSessionChanged carrying the
        /// reason and session id. The event pump runs before the base handler, and the telemetry
        /// module is called last.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                LogUtil.Logger.Info($"SessionChangeReason.SessionLogoff {Process.GetCurrentProcess().Id}");
            }
            else if (changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                LogUtil.Logger.Info($"SessionChangeReason.SessionLogon {Process.GetCurrentProcess().Id}");
            }

            var eventArgument = new SessionChangeEventArgs
            {
                Trigger = changeDescription.Reason,
                SessionId = changeDescription.SessionId
            };
            var sessionChange = new VantageService.Utilities.EventHub.EventArgs.Event
            {
                Name = KnownEvents.CurrentSessionChanged.ToString(),
                EventArgs = eventArgument.ToJson()
            };
            EventPump.Instance.FireEvent(sessionChange);

            base.OnSessionChange(changeDescription);

            //For the telemetry and data collection
            LongTermCustodyService.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Returns the base class result, which is the answer given back to the system for this
        /// power broadcast.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            var powerEventLevel = new PowerEventArgs
            {
                Trigger = powerStatus
            };
            var powerEvent = new VantageService.Utilities.EventHub.EventArgs.Event
            {
                Name = KnownEvents.PowerEvent.ToString(),
                EventArgs = powerEventLevel.ToJson()
            };
            EventPump.Instance.FireEvent(powerEvent);

            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// The whole device-change argument is serialized into the event, so subscribers get every
        /// field it carries.
        /// </summary>
        protected override void OnDeviceChange(DeviceChangeEventArgs deviceChangeEventArg)
        {
            var deviceChange = new VantageService.Utilities.EventHub.EventArgs.Event
            {
                Name = KnownEvents.DeviceChanged.ToString(),
                EventArgs = deviceChangeEventArg.ToJson()
            };
            EventPump.Instance.FireEvent(deviceChange);

            base.OnDeviceChange(deviceChangeEventArg);
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            DelayPowerMgrTask();
        }

        /// <summary>
        /// For each tick: if the flag file exists, detach the handler and stop the timer. If the
        /// scheduled task is not found yet, return and try again on the next tick. Otherwise run
        /// schtasks through a hidden cmd to set the task's delay, wait for it to exit, and create
        /// the flag file.
        /// </summary>
        private void DelayPowerMgrTask()
        {
            LogUtil.Logger.Info($"DelayPowerMgrTask Start");
            try
            {
                if (IsDelayPowerMgrSet())
                {
                    LogUtil.Logger.Info("Delay PowerMgr is set, stop the timer, and return");
                    if (_aTimer != null)
                    {
                        _aTimer.Elapsed -= this.OnTimedEvent;
                        _aTimer.Stop();
                    }
                    return;
                }

                bool bexist = SchedulerTaskUtil.TaskExists("Background monitor");
                if (!bexist)
                {
                    LogUtil.Logger.Info("The task schedular of Evritra Power Manger not exists, check again");
                    return;
                }

                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = "cmd.exe";
                // /DELAY takes the mmmm:ss form, so 0001:00 sets a delay of one minute.
                startInfo.Arguments = @"/C schtasks /change /tn ""Evritra\Power Manager\Background monitor"" /DELAY 0001:00";

                process.StartInfo = startInfo;
                process?.Start();
                process?.WaitForExit();

                // File.Create returns an open stream, and Close releases it at once; only the
                // empty file's existence matters. A missing parent folder makes this throw into
                // the catch, so the next tick tries again.
                File.Create(_delayFlag).Close();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception during DelayPowerMgrTask: " + ex.Message);
            }

            LogUtil.Logger.Info($"DelayPowerMgrTask End");
        }

        /// <summary>
        /// The flag file's existence alone decides the result; its contents are never read.
        /// </summary>
        private bool IsDelayPowerMgrSet()
        {
            //check whether the flag file exists
            if (File.Exists(_delayFlag))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// check whether current machine suport Evritra power and battery
        /// </summary>
        private bool IsSupportEvritraPowerAndBattery()
        {
            // The MachineInfo Brand must equal "think" ignoring case; a missing Brand is null and
            // compares unequal, which returns false. The support list's ProductName must then
            // contain the machine's upper-cased product name as a substring. Example: product
            // "AB12" and list "CD34,AB12" give true. Any exception leaves bret false.
            bool bret = false;
            try
            {
                string productname = string.Empty;

                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\CALTETIX\\MachineInfo"))
                {
                    productname = subKey?.GetValue("ProductName")?.ToString().ToUpper().Trim();
                    LogUtil.Logger.Info("Current productname: " + productname);


                    string brand = subKey?.GetValue("Brand")?.ToString().ToUpper().Trim();
                    LogUtil.Logger.Info("Currennt brank is " + brand);
                    if (string.Compare(brand, "think", true) != 0)
                    {
                        LogUtil.Logger.Info(brand + " is not supported brand, return");
                        return false;
                    }
                }

                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\CALTETIX\\EVNEDOR Settings\\SupportFunctions\\Battery"))
                {
                    string manuf = subKey?.GetValue("ProductName")?.ToString().ToUpper();
                    if (manuf != null)
                        bret = manuf.Contains(productname);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception during IsSupportEvritraPowerAndBattery: " + ex.Message);
            }

            LogUtil.Logger.Info($"Battery is supported: {bret}");
            return bret;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "SettingsService";
        }
    }
}
