/*
 * Reports whether the system execution state carries the ACTIVE flag, as "on" or "off". The state
 * arrives as a JSON reply to a DataProviderHelper request and is masked to ACTIVE before it is
 * stored. Initialize and RefreshData set the old, new and report states to a fresh reading.
 * OnSystemExecutionStateChanged takes a new state, updates these fields and calls StateChanged
 * when ACTIVE flips. The report state lets the first MovieFlag read after a change return the
 * previous value. RealTimeValue queries the provider directly.
 */
using Logging;
using CyviVio.Models;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace DataCollection.DataItems.State_overall
{
    public class MovieFlagData : DataBase
    {
        // singleton
        public static MovieFlagData Instance { get; } = new MovieFlagData();
        /// <summary>
        /// Static lock that serializes OnSystemExecutionStateChanged calls.
        /// </summary>
        private static object _lock_object = new object();

        private SystemExecutionState _old_ExecutionState;
        private SystemExecutionState _new_ExecutionState;
        /// <summary>
        /// _report is what the next MovieFlag read returns, _new is the latest state, and _old is
        /// the state last compared against. Each holds either ACTIVE or no flags.
        /// </summary>
        private SystemExecutionState _report_ExecutionState;

        // construct function
        private MovieFlagData() { }

        // implement interface
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();

                // Masking drops every other flag, so the later comparisons react only to changes
                // of ACTIVE.
                _new_ExecutionState = GetSystemExecutionState() & SystemExecutionState.ACTIVE;
                _old_ExecutionState = _new_ExecutionState;
                _report_ExecutionState = _old_ExecutionState;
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
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();
                // The three states are resynced to the live value without raising StateChanged.
                _new_ExecutionState = GetSystemExecutionState() & SystemExecutionState.ACTIVE;
                _old_ExecutionState = _new_ExecutionState;
                _report_ExecutionState = _old_ExecutionState;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        // properties
        public string MovieFlag
        {
            get
            {
                // The stored states keep only the ACTIVE flag, so an exact ACTIVE reads as "on".
                string movieFlag = _report_ExecutionState == SystemExecutionState.ACTIVE ? "on" : "off";

                // update report value
                _report_ExecutionState = _new_ExecutionState;

                return movieFlag;
            }
        }

        // functions
        private SystemExecutionState GetSystemExecutionState()
        {
            Logger.Log(Logger.LogSeverity.Info, "GetSystemExecutionState begin");

            // Returned unchanged when the request or deserialization throws.
            SystemExecutionState executionState = SystemExecutionState.NONE;

            try
            {
                // The provider's reply text is parsed as JSON directly into the enum.
                executionState = JsonConvert.DeserializeObject<SystemExecutionState>(DataProviderHelper.Instance.RequestData("state_other1", "get_system_executionstate"));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetSystemExecutionState has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, $"GetSystemExecutionState end, execution state: {executionState}");
            return executionState;
        }

        public void OnSystemExecutionStateChanged(SystemExecutionState newState)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Info, $"OnSystemExecutionStateChanged begin, newState:{newState}");

                try
                {
                    // Waits while holding the lock until BlockDataUpdate lets updates through.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logger.Log(Logger.LogSeverity.Info, "OnSystemExecutionStateChanged, allow to update data");

                    // Reset so that, if a change is reported below, the next MovieFlag read
                    // returns the prior state once.
                    _report_ExecutionState = _old_ExecutionState;

                    // Execution state changed
                    if ((newState & SystemExecutionState.ACTIVE) == SystemExecutionState.ACTIVE)
                    {
                        // Any state with the ACTIVE bit, including ACTIVE combined with other
                        // flags, is stored as plain ACTIVE.
                        _new_ExecutionState = SystemExecutionState.ACTIVE;    // occupied execution state
                    }
                    else
                    {
                        // XOR clears the bit and leaves zero. If _new already lacks ACTIVE it is
                        // left as it is, so an inactive update on an inactive state causes no
                        // change.
                        if (_new_ExecutionState == SystemExecutionState.ACTIVE)
                        {
                            _new_ExecutionState ^= SystemExecutionState.ACTIVE;
                        }
                    }

                    Logger.Log(Logger.LogSeverity.Info, $"OnSystemExecutionStateChanged, oldstate: {_old_ExecutionState}, newstate: {_new_ExecutionState}");

                    if (_old_ExecutionState != _new_ExecutionState)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "OnSystemExecutionStateChanged StateChanged occured");
                        // Example: old is zero and new is ACTIVE. If StateChanged returns true,
                        // _report stays zero, so the next MovieFlag read gives "off" and the
                        // following one gives "on". If it returns false, _report becomes ACTIVE
                        // and the next read gives "on".
                        bool result = StateChanged(false);
                        Logger.Log(Logger.LogSeverity.Info, $"OnSystemExecutionStateChanged StateChanged result:{result}");
                        if (result == false)
                        {
                            _report_ExecutionState = _new_ExecutionState;
                        }

                        // Advanced only on a change; repeated same-state notifications only reset
                        // _report to _old.
                        _old_ExecutionState = _new_ExecutionState;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnSystemExecutionStateChanged has exception: " + e.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnSystemExecutionStateChanged end");
            }
        }

        public string RealTimeValue()
        {
            SystemExecutionState executionState = SystemExecutionState.NONE;

            // Like the stored states of MovieFlag, this checks the flag bit, so a state combining
            // ACTIVE with other flags gives "on".
            if ((GetSystemExecutionState() & SystemExecutionState.ACTIVE) == SystemExecutionState.ACTIVE)
            {
                executionState = SystemExecutionState.ACTIVE;    // occupied execution state
            }

            if (executionState == SystemExecutionState.ACTIVE)
            {
                return "on";
            }
            else
            {
                return "off";
            }
        }
    }
}
