using System;
using CyviVio.Utils;
using CyviVio.Helper;
using Microsoft.Win32;
using System.Text.Json;
using System.Collections.Generic;

namespace DataCollection.DataItems.State_overall
{
    public class UsageLocationData : DataBase
    {
        public static UsageLocationData Instance { get; } = new UsageLocationData();

        private static object _lock_object = new object();

        private RegistryWatcher _registry_watcher = null;

        private string _old_user_location = "0";

        private string _new_user_location = "0";

        private string _report_user_location = "0";

        #region Singleton
        private UsageLocationData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                base.Initialize();

                _new_user_location = ReadUserLocation();
                _old_user_location = _new_user_location;
                _report_user_location = _old_user_location;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize end");
        }

        public override void WatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "WatchData begin");
            try
            {
                base.WatchData();

                bool is_key_exisiting = RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\Network", "network");
                if (!is_key_exisiting)
                {
                    return;
                }
                
                _registry_watcher = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\Network\network");
                _registry_watcher.RegistryKeyValueChanged += OnUserLocationRegistryKeyValueChanged;
                _registry_watcher.Start();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "WatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "WatchData end");
        }

        public override void UnWatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "UnWatchData begin");
            try
            {
                base.UnWatchData();
                _registry_watcher?.Dispose();
                _registry_watcher = null;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "UnWatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "UnWatchData end");
        }

        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData begin");
            try
            {
                base.RefreshData();

                _new_user_location = ReadUserLocation();
                _old_user_location = _new_user_location;
                _report_user_location = _old_user_location;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "RefreshData has exception: " + e.Message);
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData end");
        }
        #endregion

        public string UsageLocation
        {
            get
            {
                string retValue = "uncertain";
                switch (_report_user_location)
                {
                    case "2":
                        retValue = "outdoor";
                        break;
                    case "1":
                        retValue = "base";
                        break;
                    default:
                        retValue = "uncertain";
                        break;
                }
                _report_user_location = _new_user_location;
                return retValue;
            }
        }

        private string ReadUserLocation()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "ReadUserLocation begin");

            string userLocation = "0";
            try
            {
                bool is_key_exisiting = RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\Network", "network");
                if (is_key_exisiting == true)
                {
                    var value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\Network\network", "network")?.ToString();

                    if (!string.IsNullOrEmpty(value))
                    {
                        // deserialization json object to dictionary
                        Dictionary<string, object> dic = JsonSerializer.Deserialize<Dictionary<string, object>>(value);

                        // find (attribute name: "idType") 
                        foreach (var key in dic.Keys)
                        {
#if DEBUG
                            System.Diagnostics.Debug.WriteLine($"ReadUserLocation get data from registry: key={key} value={dic[key]}");
#endif // DEBUG
                            if (string.Compare("idType", key, true) == 0)
                            {
                                userLocation = dic[key].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "ReadUserLocation has exception: " + e.Message);
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "ReadUserLocation end, userLocation: " + userLocation);
            return userLocation;
        }

        private void OnUserLocationRegistryKeyValueChanged(object sender, RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnUserLocationRegistryKeyValueChanged begin");
                try
                {
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnUserLocationRegistryKeyValueChanged, allow to update data");
                    _report_user_location = _old_user_location;
                    _new_user_location = ReadUserLocation();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnUserLocationRegistryKeyValueChanged, oldstate: " + _old_user_location + ", newstate: " + _new_user_location);

                    if (_old_user_location != _new_user_location)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnUserLocationRegistryKeyValueChanged StateChanged occured");
                        bool bRet = StateChanged(false);
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnUserLocationRegistryKeyValueChanged StateChanged result:{bRet}");
                        if (!bRet)
                        {
                            _report_user_location = _new_user_location;
                        }
                        _old_user_location = _new_user_location;
                    }
                }
                catch (Exception exc)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "OnUserLocationRegistryKeyValueChanged has exception: " + exc.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnUserLocationRegistryKeyValueChanged end");
            }
        }
    }
}
