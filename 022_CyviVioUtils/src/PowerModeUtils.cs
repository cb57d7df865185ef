using CyviVio.Models;
using CyviVio.Models.SleepStudy;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;

namespace CyviVio.Utils
{
    public class PowerModeUtils
    {
        /// <summary>
        /// Ends in a backslash. It is also the working directory for powercfg, which is where the
        /// report file is expected.
        /// </summary>
        private static readonly string _datacollection_temp_folder =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\CALTETIX\\Power\\DataCollection\\";

        [DllImport("AmbientLightAwareSensorLib.dll", CharSet = CharSet.Auto)]
        internal static extern float GetBatteryLifePercentApi();

        // https://docs.microsoft.com/en-us/windows/win32/power/system-defined-power-setting-guids
        // https://docs.microsoft.com/en-us/windows/win32/api/powrprof/nf-powrprof-powerreadacvalue

        #region MODERN STANDBY
        // https://docs.microsoft.com/en-us/windows/win32/power/power-setting-guids#guid_monthly_granularity
        //
        // Battery reporting scale. This is an array contained within the SystemPowerCapabilities structure.
        //
        public struct BatteryReportingScale
        {
            public uint Granularity; // granularity for this battery
            public uint Capacity;    // Capacity of this battery at designated granularity.
        }

        // The possible values for each battery's current state and SetSystemPowerStateAsOperation.PowerAction are defined below.
        // The difference between PowerActionReserved and PowerActionSleep is whether the user pressed the PowerSleep button.
        // On UI status and event log, they are use to separate two cases.
        public enum SystemPowerState
        {
            Unspecified,
            Working,
            Sleeping1,
            Sleeping2,
            Sleeping3,
            Hibernate,
            Shutdown,
            Maximum
        }

        /// <summary>
        /// Field order and widths must match the native capabilities structure byte for byte,
        /// because Marshal.SizeOf of this struct is passed as the output size. I1 keeps each bool
        /// one byte wide.
        /// </summary>
        public struct SystemPowerCapabilities
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool PowerButtonPresent;     //Bool: 1 if we have a power button
            [MarshalAs(UnmanagedType.I1)]
            public bool SleepButtonPresent;     //Bool: 1 if we have a sleep button
            [MarshalAs(UnmanagedType.I1)]
            public bool LidPresent;             //Bool: 1 if we have a lid
            [MarshalAs(UnmanagedType.I1)]
            public bool SystemS1;               //Bool: 1 if we can support system power state S1  (APM standby)
            [MarshalAs(UnmanagedType.I1)]
            public bool SystemS2;               //Bool: 1 if we can support system power state S2
            [MarshalAs(UnmanagedType.I1)]
            public bool SystemS3;               //Bool: 1 if we can support system power state S3  (APM Suspend)
            [MarshalAs(UnmanagedType.I1)]
            public bool SystemS4;               //Bool: 1 if we can support system power state S4  (Hibernate)
            [MarshalAs(UnmanagedType.I1)]
            public bool SystemS5;               //Bool: 1 if we can support system power state S5
            [MarshalAs(UnmanagedType.I1)]
            public bool HiberFilePresent;       //Bool: 1 if the power manager should allocate a hibernate file
            [MarshalAs(UnmanagedType.I1)]
            public bool FullWake;               //Bool: 1 if the system should be brought to full wake while shutting down

            [MarshalAs(UnmanagedType.I1)]
            public bool VideoDimPresent;        //Bool: 1 if the power manager should monitor for video activity
            [MarshalAs(UnmanagedType.I1)]
            public bool ApmPresent;             //Bool: 1 if APM data is available
            [MarshalAs(UnmanagedType.I1)]
            public bool UpsPresent;             //Bool: 1 if there is an unninterruptable power supply installed

            //  THERMAL INFORMATION
            [MarshalAs(UnmanagedType.I1)]
            public bool ThermalControl;         // 1 if thermal control is available on this system
            [MarshalAs(UnmanagedType.I1)]
            public bool ProcessorThrottle;      // 1 if processor throttling is available on this system
            public byte ProcessorMinThrottle;   // Minimum processor throttle value (if avail)
            public byte ProcessorMaxThrottle;   // Maximum processor throttle value (if avail)

            [MarshalAs(UnmanagedType.I1)]
            public bool FastSystemS4;           //Bool: 1 if we can support system power state S4 but the time it takes is "relatively fast"
            [MarshalAs(UnmanagedType.I1)]
            public bool Hiberboot;              //Bool: 1 if hiberboot is supported

            [MarshalAs(UnmanagedType.I1)]
            public bool WakeAlarmPresent;       //Bool: 1 if timed wake alarm boot is available
            [MarshalAs(UnmanagedType.I1)]
            public bool AoAc;                   //Bool: 1 if the system supports "Away From Keyboard" S0 low latency idle
            [MarshalAs(UnmanagedType.I1)]
            public bool DiskSpinDown;           //Bool: 1 if the drive can be spun down.
            public byte HiberFileType;          // Type of hiber file that is appropriate for this platform.
            [MarshalAs(UnmanagedType.I1)]
            public bool AoAcConnectivitySupported; // AoAc connectivity is supported on this platform
            /// <summary>
            /// These 6 bytes put the battery fields at their native offsets. Removing or resizing
            /// them shifts every later field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] spare3;               // This is 6 bytes of implicit padding


            //  BATTERY INFORMATION
            //
            //  This information pertains to all system batteries.  The list is left aligned.
            //
            [MarshalAs(UnmanagedType.I1)]
            public bool SystemBatteriesPresent; // 1 if at system has some batteries currently plugged in
            [MarshalAs(UnmanagedType.I1)]
            public bool BatteriesAreShortTerm;  // 0 if the batteries are likely to retain state through a power loss
            /// <summary>
            /// SizeConst must stay 3 so the array marshals inline at a fixed size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public BatteryReportingScale[] BatteryScale;
            public SystemPowerState AcOnlineWake;              // SystemPowerState value to enter based on transition from AC online
            public SystemPowerState SoftLidWake;               // Lid closed wake SystemPowerState
            public SystemPowerState RtcWake;                   // SystemPowerState when waking from the RTC alarm (applies to platforms where the RTC is used for Automatic Shutdown
            public SystemPowerState MinimumDeviceWakeState;    // The minimum supported device wake state based on platform restrictions (Modern Standby).
            public SystemPowerState DefaultLowLatencyWake;     // The power state that will be used to enter a default low latency idle state (Modern Standby).


        }



        // https://docs.microsoft.com/en-us/windows/win32/api/winternl/ne-winternl-power_information_level

        public enum PowerInformationLevel
        {
            SystemPowerPolicyAc,
            SystemPowerPolicyDc,
            VerifySystemPolicyAc,
            VerifySystemPolicyDc,
            SystemPowerCapabilities,
            SystemBatteryState,
            SystemPowerStateHandler,
            ProcessorStateHandler,
            SystemPowerPolicyCurrent,
            AdministratorPowerPolicy,
            SystemReserveHiberFile,
            ProcessorInformation,
            SystemPowerInformation,
            ProcessorStateHandler2,
            LastWakeTime,
            LastSleepTime,
            SystemExecutionState,
            SystemPowerStateNotifyHandler,
            ProcessorPowerPolicyAc,
            ProcessorPowerPolicyDc,
            VerifyProcessorPowerPolicyAc,
            VerifyProcessorPowerPolicyDc,
            ProcessorPowerPolicyCurrent,
            SystemPowerStateLogging,
            SystemPowerLoggingEntry,
            SetPowerSettingValue,
            NotifyUserPowerSetting,
            PowerInformationLevelUnused0,
            PowerInformationLevelUnused1,
            SystemVideoState,
            TraceApplicationPowerMessage,
            TraceApplicationPowerMessageEnd,
            ProcessorPerfStates,
            ProcessorIdleStates,
            ProcessorCap,
            SystemWakeSource,
            SystemHiberFileInformation,
            TraceServicePowerMessage,
            ProcessorLoad,
            PowerShutdownNotification,
            MonitorCapabilities,
            SessionPowerInit,
            SessionDisplayState,
            PowerRequestCreate,
            PowerRequestAction,
            GetPowerRequestList,
            ProcessorInformationEx,
            NotifyUserModeLegacyPowerEvent,
            GroupPark,
            ProcessorIdleDomains,
            WakeTimerList,
            SystemHiberFileSize,
            PowerInformationLevelMaximum
        };


        [DllImport("powrprof.dll", SetLastError = false)]
        internal static extern uint CallNtPowerInformation(PowerInformationLevel InformationLevel,
            IntPtr InputBuffer,
            uint InputBufferSize,
            out SystemPowerCapabilities OutputBuffer,
            uint OutputBufferSize);

        /// <summary>
        /// True only when the call returns status 0 and the AoAc flag is set. Any failure status
        /// reports no modern standby, whatever the struct holds.
        /// </summary>
        internal static bool IsModernStandbySupport()
        {
            var status = CallNtPowerInformation(
              PowerInformationLevel.SystemPowerCapabilities,
              IntPtr.Zero, // No input buffer.
              0,           // No input buffer.
              out var systemPowerCapabilities,
              (uint)Marshal.SizeOf(typeof(SystemPowerCapabilities)));

            return status == 0 ? systemPowerCapabilities.AoAc : false;
        }
        #endregion

        #region SESSION STATE
        //HKLM\System\CurrentControlSet\Services\sleepstudy\Diagnostics
        //string\ SystemAwayMode
        //type:String SystemAwayMode;Off | AC | AcAndDc | Force
        //        When set to Force, collects data when resuming from Sleep and enters Away Mode, if available.
        //        When set to AcAndDC, collects data when resuming from Sleep regardless of AC or DC power.
        //        When set to AC, collects data when resuming from Sleep and connected to AC power.
        //        When set to OFF, does not collect data.
        // 
        //string\ DiagnosticsLevel
        //type:String DiagnosticsLevel;Off | Critical | Standard | Verbose
        //	Traces verbosity level

        //  Send notifications when other Power policy status informations change, such as
        //the overall policy, the current system idle policy, processor policy and the processor idle policy.
        //
        // https://docs.microsoft.com/en-us/windows/win32/api/powrprof/nf-powrprof-powerregistersuspendresumenotification
        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern uint PowerRegisterSuspendResumeNotification(
            uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS receipient,
            ref IntPtr registrationHandle);

        // https://docs.microsoft.com/en-us/windows/win32/api/powrprof/nf-powrprof-powerunregistersuspendresumenotification
        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern uint PowerUnregisterSuspendResumeNotification(
          IntPtr registrationHandle);

        private const int DEVICE_NOTIFY_CALLBACK = 2;
        private static IntPtr _registrationHandle;
        private static DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _recipient;
        private static IntPtr _pRecipient;

        private const uint
            DEVICE_NOTIFY_WINDOW_HANDLE = 0,
            DEVICE_NOTIFY_SERVICE_HANDLE = 1;

        // The structure contains pointer to the recipient’s callback function and a context.
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public DeviceNotifyCallbackRoutine Callback;
            public IntPtr Context;
        };

        // Pointer to the callback function for notifications.
        // Context
        // Caller defined context. This same pointer is returned in the callback.
        // Type
        // Event type being notified. See the following section "Power management events".
        // Setting
        // Event specific parameters. See the MSDN topics for more information.
        // Example: to get the parameters for the following event types see the documentation and event structures:
        // PBT_APMPOWERSTATUSCHANGE     - n/a
        // PBT_APMRESUMEAUTOMATIC       - n/a
        // PBT_APMRESUMESUSPEND         - n/a
        // PBT_APMSUSPEND               - n/a
        // PBT_POWERSETTINGCHANGE       - POWERBROADCAST_SETTING
        public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

        #endregion


        #region ENERGY SAVER STATE

        // https://docs.microsoft.com/en-us/windows/win32/power/system-defined-power-setting-guids
        //{E00958C0-C213-4ACE-AC77-FECCED2EEEA5}
        static Guid GUID_POWER_SAVING_STATUS = new Guid(0xE00958C0, 0xC213, 0x4ACE, 0xAC, 0x77, 0xFE, 0xCC, 0xED, 0x2E, 0xEE, 0xA5);

        // https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-registerpowersettingnotification
        // https://docs.microsoft.com/en-us/windows/win32/power/system-power-setting-guids
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterPowerSettingNotification(
            IntPtr hRecipient, ref Guid PowerSettingGuid, uint Flags);

        // https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-unregisterpowersettingnotification
        [DllImport("user32.dll")]
        private static extern bool UnregisterPowerSettingNotification(
            IntPtr Handle);

        private static IntPtr _powerSettingHandle;
        private static HwndSource _hwndSource;
        private static EnergySaverState _energySaverState;
        // https://docs.microsoft.com/en-us/windows/win32/power/system-power-setting-guids
        // From the Windows 10 Version 2004 system, by registering this notification event, you can get the energy saver status. 
        // It's turned out that this notification event will be sent to applications only if the energy saver status has been changed.
        // For example, if you don't change the energy saver status from the last time you got it, this notification event will not be sent.
        private static Action<EnergySaverState> _energySaverStateAction;


        const int WM_POWERBROADCAST = 0x0218; // 536
        const int PBT_APMPOWERSTATUSCHANGE = 0x000A; // 10
        const int PBT_APMRESUMEAUTOMATIC = 0x0012; // 18
        const int PBT_APMRESUMESUSPEND = 0x0007; // 7
        const int PBT_APMSUSPEND = 0x0004; // 4
        const int PBT_POWERSETTINGCHANGE = 0x8013; // 32787

        #endregion


        #region NtPowerInformation
        /// <summary>
        ///     https://msdn.microsoft.com/en-us/library/windows/hardware/aa372215(v=vs.85).aspx
        /// </summary>
        public enum POWER_INFORMATION_LEVEL
        {
            /// <summary>
            /// Same ordinal as SystemExecutionState in PowerInformationLevel. Both must stay 16.
            /// </summary>
            SystemExecutionState = 16
        }
        #endregion

        [DllImport("Ntdll.dll")]
        static extern int NtPowerInformation(
            POWER_INFORMATION_LEVEL InformationLevel,
            IntPtr InputBuffer,
            uint InputBufferSize,
           ref uint OutputBuffer,
           int OutputBufferSize);

        private static Action<SessionStateChangeInfo> _sessionStateAction;

        internal static SessionState GetCurrentSessionState()
        {
            SleepStudyReportInfo sleepStudyReport = GetSleepStudyReport();

            // Element Length-1 is skipped; the state is read from Length-2. With 5 entries index
            // is 3, and if that entry is ReportGenerated it steps back to 2. At least 2 entries
            // are needed, and a ReportGenerated entry at index 0 gives Uncertain.
            if (sleepStudyReport != null && sleepStudyReport.ScenarioInstances.Length > 1)
            {
                int index = sleepStudyReport.ScenarioInstances.Length - 2;
                var scenario = sleepStudyReport.ScenarioInstances[index];
                if (scenario.Type == SessionState.ReportGenerated)
                {
                    if (index <= 0)
                    {
                        return SessionState.Uncertain;
                    }
                    index--;
                    scenario = sleepStudyReport.ScenarioInstances[index];
                }
                return scenario.Type;

            }

            return SessionState.Uncertain;
        }

        internal static SessionState GetPreviousSessionState()
        {
            SleepStudyReportInfo sleepStudyReport = GetSleepStudyReport();
            if (sleepStudyReport != null && sleepStudyReport.ScenarioInstances.Length > 1)
            {
                // Reads element Length-3, one before the current one. With 5 entries index is 2,
                // and if that entry is ReportGenerated it steps back to 1. With fewer than 3
                // entries the result is Uncertain.
                int index = sleepStudyReport.ScenarioInstances.Length;

                if (index > 2)
                {
                    index -= 3;
                }
                else
                {
                    return SessionState.Uncertain;
                }

                var scenario = sleepStudyReport.ScenarioInstances[index];
                if (scenario.Type == SessionState.ReportGenerated)
                {
                    if (index <= 0)
                    {
                        return SessionState.Uncertain;
                    }
                    index--;
                    scenario = sleepStudyReport.ScenarioInstances[index];
                }
                return scenario.Type;

            }

            return SessionState.Uncertain;
        }

        internal static bool RegisterSessionStateChanged(Action<SessionStateChangeInfo> action)
        {

            // Step 8
            // We need to allocate native memory of the recipient
            _registrationHandle = new IntPtr();
            // Keeping the delegate in a static field keeps it reachable for as long as native code
            // may call it. A delegate reachable only from a local could be collected.
            _recipient = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
            {
                Callback = DeviceNotifyCallback,
                Context = IntPtr.Zero
            };

            // https://help.syncfusion.com/file-formats/hdf/marshaling-icallback

            _pRecipient = Marshal.AllocHGlobal(Marshal.SizeOf(_recipient));
            // This unmanaged copy is released in UnregisterSessionStateChanged.
            Marshal.StructureToPtr(_recipient, _pRecipient, false);

            // Step 9
            uint result = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK,
                ref _recipient, ref _registrationHandle);
            // The action is stored only when registration returns 0 (success). A failed call
            // leaves the previous action in place.
            if (result == 0)
            {
                _sessionStateAction = action;
            }
            return result == 0;
        }

        internal static void UnregisterSessionStateChanged()
        {
            // The unmanaged recipient copy is freed before the registration is removed. Both are
            // reset to zero so a repeated call does nothing.
            if (_pRecipient != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pRecipient);
                _pRecipient = IntPtr.Zero;
            }

            if (_registrationHandle != IntPtr.Zero)
            {
                PowerUnregisterSuspendResumeNotification(_registrationHandle);
                _registrationHandle = IntPtr.Zero;

            }
        }

        internal static void RegisterEnergySaverStateChanged(Action<EnergySaverState> action)
        {

            // Starting at Unknow makes the first message after registration set the baseline
            // without invoking the action.
            _energySaverState = EnergySaverState.Unknow;
            // A zero-sized, zero-style window exists only to receive WM_POWERBROADCAST. Its hook
            // runs only while the creating thread pumps messages.
            _hwndSource = new HwndSource(0, 0, 0, 0, 0, "", IntPtr.Zero);
            _hwndSource.AddHook(new HwndSourceHook(SourceHook));
            // Flags 0 is DEVICE_NOTIFY_WINDOW_HANDLE, so notifications come as window messages to
            // the hidden window.
            _powerSettingHandle = RegisterPowerSettingNotification(_hwndSource.Handle, ref GUID_POWER_SAVING_STATUS, 0);
            _energySaverStateAction = action;

        }

        internal static void UnregisterEnergySaverStateChanged()
        {
            if (_energySaverStateAction != null)
            {
                _energySaverStateAction = null;
            }

            // Unregistered before the window is disposed, so the handle given to Windows never
            // names a destroyed window.
            if (_powerSettingHandle != IntPtr.Zero)
            {
                UnregisterPowerSettingNotification(_powerSettingHandle);
                _powerSettingHandle = IntPtr.Zero;
            }
            _hwndSource?.Dispose();
        }

        private static Action<SystemExecutionState> _systemExecutionStateAction;
        private static Timer _systemExecutionStateTimer;
        private static SystemExecutionState _systemExecutionState;
        internal static void RegisterSystemExecutionStateChanged(Action<SystemExecutionState> action, long interval)
        {
            _systemExecutionStateAction = action;
            // The baseline is read before the timer starts, so the first tick reports only a real
            // change.
            _systemExecutionState = GetSystemExecutionState();
            // A due time of 0 fires the first check at once, then every interval milliseconds on a
            // thread-pool thread.
            _systemExecutionStateTimer = new Timer(OnRegisterSystemExecutionStateChanged, null, 0, interval);
        }

        internal static void UnregisterSystemExecutionStateChanged()
        {
            _systemExecutionStateAction = null;
            _systemExecutionStateTimer?.Dispose();
        }

        //
        //  User presence states.
        //
        internal static SystemExecutionState GetSystemExecutionState()
        {
            // On a nonzero status the value stays 0 and is cast as is.
            uint systemExecutionState = 0;

          var status =  NtPowerInformation(POWER_INFORMATION_LEVEL.SystemExecutionState,
                  IntPtr.Zero,
                  0,
                  ref systemExecutionState,
                  sizeof(uint));

            return (SystemExecutionState)systemExecutionState;
        }

        #region private
        /// <summary>
        /// Only the first byte of the setting data is declared. For the energy saver setting the
        /// data is a DWORD of 0 or 1, and its low byte carries the value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POWERBROADCAST_SETTING
        {
            public Guid GUID;
            public int DataLength;
            public byte Data;
        }

        /// <summary>
        /// Of all event types, only an automatic resume starts work.
        /// </summary>
        private static int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
        {

            switch (type)
            {
                case PBT_APMPOWERSTATUSCHANGE:
                    break;

                case PBT_APMRESUMEAUTOMATIC:
                    // OnSessionStateChanged can poll for about 30 seconds and runs powercfg each
                    // time. Running it on the thread pool lets the callback return at once.
                    Task.Run(() => OnSessionStateChanged());
                    break;

                case PBT_APMRESUMESUSPEND:
                    break;

                case PBT_APMSUSPEND:
                    break;

                case PBT_POWERSETTINGCHANGE:
                    break;
            }

            // Returns 0 for every event type.
            return 0;
        }

        static SleepStudyReportInfo GetSleepStudyReport()
        {
            SleepStudyReportInfo sleepStudyReport = null;
            // powercfg writes sleepstudy-report.html into the working directory passed here. The
            // file is then looked for under the same folder.
            CommonUtils.ExecuteCommand("cmd", "powercfg /sleepstudy", _datacollection_temp_folder);
            var fileName = _datacollection_temp_folder + "\\sleepstudy-report.html";
            if (File.Exists(fileName))
            {
                try
                {

                    string jsonString = File.ReadAllText(fileName, Encoding.UTF8);

                    // The report is HTML with the data embedded as a script literal. The text is
                    // cut from the object start up to the next script statement.
                    var marker = "{\"ReportInformation\":";
                    // If a marker is absent, IndexOf returns -1 and Substring throws. The catch
                    // below turns that into a null report.
                    var str = jsonString.Substring(jsonString.IndexOf(marker));

                    marker = "var SourceElement";
                    str = str.Substring(0, str.IndexOf(marker)).Trim();

                    marker = ";";
                    // Drops the trailing semicolon that ends the script assignment, leaving only
                    // the JSON object.
                    string str2 = str.Substring(0, str.LastIndexOf(marker)).Trim();

                    // JSON has no hex literals, so a zero written as 0x0 before a closing brace is
                    // rewritten as a plain 0 before parsing.
                    var str3 = str2.Replace(":0x0}", ":0}");
                    // Any read, cut or parse failure leaves the result null. Callers treat null as
                    // Uncertain or retry.
                    sleepStudyReport = JsonSerializer.Deserialize<SleepStudyReportInfo>(str3);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs even on failure, so a later call never parses a report left over from
                    // an earlier run.
                    File.Delete(fileName);
                }
            }

            return sleepStudyReport;
        }

        /// <summary>
        /// Polls up to 30 times, about one second apart plus the powercfg run time, until the
        /// report shows a qualifying entry. If none appears in time, no change is reported.
        /// </summary>
        static void OnSessionStateChanged()
        {
            var count = 30;
            while (count-- > 0)
            {
                SleepStudyReportInfo sleepStudyReport = GetSleepStudyReport();

                // The entry before the last must exist and hold the default SessionState value.
                // Otherwise the report is read again.
                if (sleepStudyReport != null && sleepStudyReport.ScenarioInstances.Length > 1 && sleepStudyReport.ScenarioInstances[sleepStudyReport.ScenarioInstances.Length - 2].Type == default(SessionState))
                {
                    var scenario = sleepStudyReport.ScenarioInstances[sleepStudyReport.ScenarioInstances.Length - 2];
                    var sessionInfo = new SessionStateChangeInfo()
                    {
                        CurrentSessionState = scenario.Type,
                        CurrentSessionStateEntryTimestamp = scenario.EntryTimestampLocal,
                        PreviousSessionState = scenario.Type,
                        PreviousSessionStateEntryTimestamp = scenario.EntryTimestampLocal,
                    };
                    // With exactly 2 entries there is no earlier one, so previous and current keep
                    // the same state and timestamp.
                    if (sleepStudyReport.ScenarioInstances.Length > 2)
                    {
                        var previousScenario = sleepStudyReport.ScenarioInstances[sleepStudyReport.ScenarioInstances.Length - 3];
                        sessionInfo.PreviousSessionState = previousScenario.Type;
                        sessionInfo.PreviousSessionStateEntryTimestamp = previousScenario.EntryTimestampLocal;
                    }
                    _sessionStateAction?.Invoke(sessionInfo);
                    return;
                }
                Task.Delay(1000).Wait();

            }
        }

        internal static float GetBatteryLifePercentPercent()
        {
            return GetBatteryLifePercentApi();
        }

       static IntPtr SourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
        
            // lParam is read as a POWERBROADCAST_SETTING only for a power-setting-change
            // broadcast, and other messages pass through.
            if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
            {          //wparam=32787

                var setting = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
                if (setting.GUID == GUID_POWER_SAVING_STATUS)          //If the GUID_POWER_SAVING_STATUS; setting data is 1 when Energy Saver is on, 0 when it's off.
                {
                    EnergySaverState energySaverState = (EnergySaverState)setting.Data;
                    // Fires only on a real change after the baseline. A repeated value, or the
                    // first value received, only updates the stored state.
                    if (!_energySaverState.Equals(energySaverState) && _energySaverState != EnergySaverState.Unknow)
                    {
                        _energySaverStateAction.Invoke(energySaverState);
                    }
                    _energySaverState = energySaverState;
                }
            }
            // handled is never set, so other hooks on the window still see every message.
            return IntPtr.Zero;
        }

        static void OnRegisterSystemExecutionStateChanged(object state)
        {
            var systemExecutionState = GetSystemExecutionState();
            // Only a change is reported, and the new value becomes the baseline for the next tick.
            if (_systemExecutionState != systemExecutionState)
            {
                _systemExecutionState = systemExecutionState;
                _systemExecutionStateAction?.Invoke(_systemExecutionState);
            }
        }

        #endregion
    }
}
