/*
 * Keeps a count that persists across runs in the state_count value of the DataCollection registry
 * key under HKEY_LOCAL_MACHINE. Initialize loads the count into memory. StateCount reports the
 * in-memory value. UpdateSavedStateCount increments it and writes it back as a DWORD.
 */
using Logging;
using System;
using Microsoft.Win32;
using CyviVio.Utils;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class StateCountData : DataBase
    {
        /// <summary>
        /// In-memory copy of the count; 0 until Initialize runs, and it stays 0 if the key or value
        /// is missing or unreadable.
        /// </summary>
        protected int _state_count;

        static public StateCountData Instance { get; } = new StateCountData();
        private StateCountData() { }
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                _state_count = GetSavedStateCount();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }
        public string StateCount
        {
            get
            {
                try
                {
                    return _state_count.ToString();
                }
                catch (Exception ex) 
                {
                    Logger.Log(Logger.LogSeverity.Debug, "StateCount Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
        private int GetSavedStateCount()
        {
            Logger.Log(Logger.LogSeverity.Info, "GetSavedStateCount begin");
            int stateCount = 0;
            try
            {

                // When the DataCollection key does not exist, the method returns 0 without reading
                // any value.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, "SOFTWARE\\CALTETIX", "DataCollection"))
                {
                    var cnt = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, "SOFTWARE\\CALTETIX\\DataCollection", "state_count");
                    // A null or empty value also gives 0; non-numeric text makes int.Parse throw,
                    // the catch logs it and 0 is still returned.
                    if (!string.IsNullOrEmpty(cnt?.ToString()))
                    {
                        stateCount = int.Parse(cnt?.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "GetSavedStateCount has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, $"GetSavedStateCount end, stateCount: {stateCount}");
            return stateCount;
        }
        public void UpdateSavedStateCount()
        {
            Logger.Log(Logger.LogSeverity.Info, "UpdateSavedStateCount begin");
            try
            {
                // The in-memory count is incremented before the write, so a failed write leaves
                // memory one ahead of the registry. Example: stored 5, Initialize loads 5, and one
                // update writes 6.
                _state_count++;
                RegistryUtils.SetRegKeyValue(RegistryHive.LocalMachine, "SOFTWARE\\CALTETIX\\DataCollection", RegistryValueKind.DWord, "state_count", _state_count);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "UpdateSavedStateCount has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "UpdateSavedStateCount end");
        }

    }
}
