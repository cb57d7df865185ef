using Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace DataCollection.DataItems.State_overall
{
    /// <summary>
    /// Follows sleep and resume from Kernel-Power entries in the System event log and reports "s0",
    /// "ms" or "s3".
    /// </summary>
    public class PowerSuspendData : DataBase
    {
        // singleton
        public static PowerSuspendData Instance { get; } = new PowerSuspendData();
        private static object _lock_object = new object();

        // power suspend event watcher
        private EventLog _event_log = null;

        // Note: Windows combine multiple state event to one power status event, it will lose a mount of data,
        //       so we need to define power status again
        // sleep state: s0 -> ms -> s3   (hibernate: s0 -> ms -> s3 -> s4->s0)
        // resume state: s3 -> s0  , ms->s0
        // current power state
        private string _report_power_state = "s0";

        // construct function
        private PowerSuspendData() { }

        public string PowerSuspend
        {
            // Unlike the other items, this is read without reset, so every reader sees the same
            // state until it changes.
            get { return _report_power_state; }
                
        }

        // implement interface
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
                // The log is dropped without unsubscribing here; UnWatchData does the
                // unsubscribing.
                _event_log = null;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void WatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "WatchData begin");
            try
            {
                base.WatchData();

                // do something here to monitor power mode
                RegistrySleepEvent();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "WatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "WatchData end");
        }

        public override void UnWatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "UnWatchData begin");
            try
            {
                base.UnWatchData();

                // do something here to unmonitor power mode
                UnRegistrySleepEvent();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "UnWatchData end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();

                // A refresh, which happens on resume, always returns the state to "s0".
                _report_power_state = "s0";
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        public override bool AllowToChange()
        {
            Logger.Log(Logger.LogSeverity.Info, "AllowToChange begin");
            bool isAllowed = true;

            try
            {
                // The base result is ignored; only the power state decides.
                base.AllowToChange();
                if (_report_power_state != "s0")
                {
                    // Changes are refused while the state is "ms" or "s3", that is, until a resume
                    // refresh sets "s0" again.
                    isAllowed = false;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "AllowToChange has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, $"AllowToChange end,allowed:{isAllowed}");
            return isAllowed;

        }



        // functions
        public void UpdatePowerState(string newState)
        {
            lock(_lock_object) {
                Logger.Log(Logger.LogSeverity.Info, "UpdatePowerState begin, newState:" + newState);
            
                try
                {
                    Logger.Log(Logger.LogSeverity.Info, "OnPowerStateChanged, oldstate: " + _report_power_state + ", newstate: " + newState);
                    // Any string is taken as it is and raises a change even when it equals the
                    // current state.
                    _report_power_state = newState;

                    Logger.Log(Logger.LogSeverity.Info, "OnPowerModeChanged StateChanged occured");
                    // Passes true to StateChanged, which the other items pass as false; the result
                    // is not checked.
                    StateChanged(true);
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnPowerModeChanged has exception: " + e.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnPowerModeChanged end");
            }
        }

        private void RegistrySleepEvent()
        {
            Logger.Log(Logger.LogSeverity.Info, "RegistrySleepEvent begin");
            try
            {
                // SYSTEM_SLEEP_TRANSITION will not occur on Modern Standby systems but the powrprof!PowerNotifyUserModeManagementEvent will signal when the system is about to go to Modern Standby
                // MS   : kernel-power 506, CLASSIC  =  1 , sleep entry reason = 1(KernelMgrInitiated), Modern Standby = 11 (SystemIdle)
                //      : kernel-power 506, CLASSIC  = 11 , sleep entry reason = 12 (KernelAPI)
                //      : kernel-power 506, CLASSIC  = 15 , sleep entry reason = 12(KernelAPI)

                // resume: Modern Standby system kernel-power 507 : CLASSIC = 32 , wake source = 15 (wake from LowPower), wake source = 1(KernelInitiated), wake source text = TIMER
                //       : Modern Standby system kernel-power 507 : CLASSIC = 31 , wake source = 15 (wake from LowPower), wake source = 1(KernelInitiated), wake source text = Resiliency
                //       : Modern Standby system kernel-power 507 : CLASSIC = 31 , wake source = 52(WakeFromLPIClient), wake source = 1(KernelInitiated), wake source text = LPIOpportunity
                //       : Modern Standby system kernel-power 507 : CLASSIC = 15 , wake source = 5(Switch), wake source = 4(UIControllerInitiated), wake source text = POWER BUTTON
                //       : Modern Standby system kernel-power 507 : CLASSIC = 15 , wake source = 5(Switch), wake source = 4(UIControllerInitiated), wake source text = LID
                // hibernate: kernel-power 42 reason = 0x00000004,(S3ToS4Transition)
                //            kernel-power 507 : CLASSIC = 5 , wake source reason=1000 (FirmwareInitiated), wake source text=GPIO9, wake source type=DevicePowerLeveltiggered(Legacy), wake source = 7(WakeFromHibernate), wake source reason = 5, wake source text = Unknown, wait hint = 10
                //            kernel-power 507 : CLASSIC = 52 , wake source reason=1000 (FirmwareInitiated), wake source text=GPIO9, wake source type=DevicePowerLeveltiggered(Legacy), wake source = 7(WakeFromHibernate), wake source reason = 5, wake source text = Unknown, wait hint = 10
                //            kernel-power 507 : CLASSIC = 33 , wake source reason=1000 (FirmwareInitiated), wake source text=GPIO9, wake source type=DevicePowerLeveltiggered(Legacy), wake source = 7(WakeFromHibernate), wake source reason = 5, wake source text = Unknown, wait hint = 10

                // hibernate, entry reason = 15(ExternalAPI), entry type = 3(AddDriver)
                // hibernate, entry reason = 1(KernelInitiated),entry type = 3(hibernate)
                // hibernate, entry reason = 32(None), entry type = 3

                _event_log = new EventLog("System", ".", "Kernel-Power");
                // Subscribing before enabling events keeps the first entries from being missed.
                _event_log.EntryWritten += new EntryWrittenEventHandler(OnEventWrittenHandler);
                // The constructor's source argument does not filter; every System log entry
                // reaches the handler, which checks IDs itself.
                _event_log.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RegistrySleepEvent has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RegistrySleepEvent end");
        }

        private void UnRegistrySleepEvent()
        {
            Logger.Log(Logger.LogSeverity.Info, "UnRegistrySleepEvent begin");
            try
            {
                if (_event_log != null)
                {
                    // Events are disabled before unsubscribing so no new entry arrives during
                    // removal.
                    _event_log.EnableRaisingEvents = false;
                    _event_log.EntryWritten -= new EntryWrittenEventHandler(OnEventWrittenHandler);
                    _event_log = null;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnRegistrySleepEvent has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "UnRegistrySleepEvent end");
        }


        private void OnEventWrittenHandler(object sender, EntryWrittenEventArgs e)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler begin");

                try
                {
                    // Waits for permission inside the lock, so later log entries queue behind it.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler, allow to update data");
                    // note: CLASSIC = POWER_STATE_INFORMATION.State
                    // kernel-power 506 entry reason:
                    // - 1  : KernelDevicePowerManager       , "KernelDevicePowerManager"
                    //- 11 : SystemIdle                     , "SystemIdle"
                    // - 12 : KernelAPI                      , "KernelAPI"

                    if (e.Entry.EventID == 506)
                    {
                        // ReplacementStrings[0] must exist; an entry with fewer strings throws and
                        // is caught below.
                        if (e.Entry.ReplacementStrings[0] == "11" || e.Entry.ReplacementStrings[0] == "1" || e.Entry.ReplacementStrings[0] == "15" || e.Entry.ReplacementStrings[0] == "12")
                        {
                            Logger.Log(Logger.LogSeverity.Info, "Windows is going to sleep(mods-support), reason:" + e.Entry.ReplacementStrings[0]);

                            // Only the move from "s0" to "ms" is reported, so repeated sleep
                            // entries raise nothing.
                            if (_report_power_state == "s0")
                            {
                                string newState = "ms";

                                Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler, oldstate: " + _report_power_state + ", newstate: " + newState);
                                _report_power_state = newState;

                                Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler StateChanged occured");
                                StateChanged(true);
                            }
                            else
                            {
                                Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler, not in s0 state, ignore");
                            }
                        }
                    }

                    // nbc: "kernel power 507" is inconsistent with "kernel power 506": from sleep to s0 or from hibernate to s0
                    // Wake up with RTC:              CONNECTED,  CLASSIC, UInt32= 32, WakeReason=UInt32=1,              WakeSourceStatus = UInt32 = 15   WakeSourceSubtype  = "CPU:TIMER" WakeSourceType  ="WakeFromLowPowerState; KernelWake;  WakeSourceSubtype  = 'CPU:TIMER' 
                    // wake up with RTC alarm:        CONNECTED,  CLASSIC, UInt32= 31, WakeReason=UInt32=1,              WakeSourceStatus = UInt32 = 15   WakeSourceSubtype  = "CPU:Resiliency"  WakeSourceType  ="WakeFromLowPowerState; KernelWake;  WakeSourceSubtype  = 'CPU:Resiliency'
                    // wake up with resume by ACPI:   CONNECTED,  CLASSIC, UInt32= 32, WakeReason="Wake Alarm Resume", WakeSourceStatus = UInt32 = 15   WakeSourceSubtype  = "CPU:TIMER" WakeSourceType  ="WakeFromLowPowerState; ACPIWakeAlarm;" & !Unknown Wake Source (x17)    WakeReason = 'Wake Alarm Resume'
                    // wake up with lid (remove S0):  CONNECTED,  CLASSIC, UInt32= 15, WakeReason="LID Open",            WakeSourceStatus = UInt32 = 5    WakeSourceSubtype  = "LID"      WakeSourceType  ="WakeFromS0;               MediaAppCommand:Play;'LID'"   WakeReason = 'LID Open'
                    // wake up with lid (with S0):    CONNECTED,  CLASSIC, UInt32= 15, WakeReason="LID Open",            WakeSourceStatus = UInt32 = 5    WakeSourceSubtype  = "LID"      WakeSourceType  ="WakeFromS0;               MediaAppCommand:Play;'LID'"   WakeReason = 'LID Open'
                    // wake up with wake on lan:      CONNECTED,  CLASSIC, UInt32= 32, WakeReason="Power Management Event",WakeSourceStatus = UInt32 = 15   WakeSourceSubtype  = "CPU:CPU"    WakeSourceType  ="WakeFromLowPowerState; DurableGPIO;       WakeSourceSubtype  = 'CPU:CPU'           WakeReason = 'Power Management Event'
                    // wake up with switch(plugin):   CONNECTED,  CLASSIC, UInt32= 15, WakeReason="Switch",              WakeSourceStatus = UInt32 = 5    WakeSourceSubtype  = "AcDc"     WakeSourceType  ="WakeFromS0;               MediaAppCommand:Play;'AcDc'"  WakeReason = 'Switch'
                    // hibernate resume: CONNECTED,  CLASSIC, UInt32= 52, WakeReason="Wake Alarm Resume", WakeSourceStatus = UInt32 = 5    WakeSourceSubtype  = "Unknown"  WakeSourceType  ="WakeFromHibernate; UI;'Unknown'"             WakeReason = 'Wake Alarm Resume'
                    // kernel power 507: 
                    // - wake_reason_text: "WakeFromLowPowerState; KernelWake;  WakeSourceSubtype  = 'CPU:TIMER'", wake_reason_value:32
                    // - wake_reason_text: "WakeFromLowPowerState; KernelWake;  WakeSourceSubtype  = 'CPU:Resiliency'", wake_reason_value:31
                    // - wake_reason_text: "WakeFromLowPowerState; ACPIWakeAlarm;" & !Unknown Wake Source (x17), wake_reason_value:32
                    // - wake_reason_text: "WakeFromS0;               MediaAppCommand:Play;'LID'", wake_reason_value : 15
                    // - wake_reason_text: "WakeFromS0;               MediaAppCommand:Play;'LID'", wake_reason_value : 15
                    // - wake_reason_text: "WakeFromLowPowerState; DurableGPIO;       WakeSourceSubtype  = 'CPU:CPU', wake_reason_value:32
                    // - wake_reason_text: "WakeFromS0;               MediaAppCommand:Play;'AcDc'", wake_reason_value:15
                    // - wake_reason_text: "WakeFromHibernate; UI;'Unknown'", wake_reason_value:52

                    // kernel power 507 wake_reason_value:
                    // - WakeFromS0 = 15;
                    // -WakeFromLowPowerState = 32;
                    // - WakeFromLowPowerStateResiliency = 31;
                    // - WakeFromLowPowerStateLPIOpportunity = 52;

                    // note: CLASSIC = POWER_STATE_INFORMATION.OldState
                    // kernel-power 507 resume reason:
                    // - 25  : BackgroundTaskExecution       , "BackgroundTaskExecution"
                    //  - 26  : LowPowerStateExit             , "LowPowerStateExit"
                    //  - 27  : LowPowerStateExitSmartDisplay , "LowPowerStateExitSmartDisplay"
                    // - 31  : Resiliency                    , "Resiliency"
                    // - 32  : KernelWake                    , "KernelWake"
                    //  - 34  : EhStorPowerManagementQuery    , "EhStorPowerManagementQuery"
                    //  - 35  : StorPortPowerManagementQuery  , "StorPortPowerManagementQuery"
                    //  - 52  : LPIOpportunity                , "LPIOpportunity"
                    //  - 53  : LowPowerStateExitPEP          , "LowPowerStateExitPEP"
                    //  - 54  : TpmDecay                      , "TpmDecay"
                    if (e.Entry.EventID == 507)
                    {
                        // Index 9 must exist on these entries; a shorter list throws and is caught
                        // below, skipping the refresh.
                        if (e.Entry.ReplacementStrings[9] == "31" || e.Entry.ReplacementStrings[9] == "32" ||
                            e.Entry.ReplacementStrings[9] == "15" || e.Entry.ReplacementStrings[9] == "1" ||
                            e.Entry.ReplacementStrings[9] == "52" || e.Entry.ReplacementStrings[9] == "5" ||
                            e.Entry.ReplacementStrings[9] == "33")
                        {
                            Logger.Log(Logger.LogSeverity.Info, "Windows is resuming from sleep/hibernate/shutdown(mods-support), reason:" + e.Entry.ReplacementStrings[9]);

                            // start refresh all power and energy sensor data
                            SettingsDataHelper.Instance.RefreshDataItems();
                        }
                    }


                    // Event 42 with reason 4 sets "s3" from any current state and raises a change
                    // even when the state is already "s3".
                    if (e.Entry.EventID == 42 && e.Entry.ReplacementStrings[0] == "4")
                    {
                        Logger.Log(Logger.LogSeverity.Info, "Windows is going to sleep(mods-non-support), reason:" + e.Entry.ReplacementStrings[0]);
                        //- 3  : EverythingElse                 , "EverythingElse"
                        //- 4  : S3ToS4Transition               , "S3ToS4Transition"
                        //- 5  : LongPowerButtonPress           , "LongPowerButtonPress"

                        // Note: currently, only process s3 to s4 event
                        string newState = "s3";

                        Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler, oldstate: " + _report_power_state + ", newstate: " + newState);
                        _report_power_state = newState;

                        Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler StateChanged occured#2");
                        StateChanged(true);

                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnEventWrittenHandler has exception: " + ex.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnEventWrittenHandler end");
            }
        }
    }
}
