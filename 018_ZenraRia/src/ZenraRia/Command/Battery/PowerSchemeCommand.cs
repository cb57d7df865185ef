/*
 * Performs the power-plan and battery work behind the handlers. Power-plan calls pass straight to
 * the Utils helper. PowerMgr.exe is started by a run with a Stop argument followed by a plain
 * launch. The threshold checkbox value is stored per battery under a current-user registry key.
 * Instances hold no state, so each handler creates a fresh one per request.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CALTETIXBatteryUtils;
using static CALTETIXBatteryUtils.Utils;
using Evritra.VantageService.Utilities.LogUtil;
using ZenraRia.PayloadTypes.Request;
using GenericAddin.PayloadTypes.Request.Battery;
namespace ZenraRia.Command.Battery
{
    public class PowerSchemeCommand
    {
        public bool SetActivePowerPlan(SetPowerSchemeRequest request)
        {
            return Utils.SetActivePowerPlan(request.ActivePowerSchemeGuid);
        }

        public PowerScheme GetActivePowerPlan()
        {
            return Utils.GetActivePowerPlan();
        }

        public List<PowerScheme> GetAllPowerPlan()
        {
            return Utils.GetAllPowerPlan();
        }

        public void StartPowerMgr()
        {
            try
            {
                // Fixed path; if the file is absent, nothing is started and no error reaches the
                // caller.
                var powerMgrPath = @"C:\Windows\SysWOW64\Evritra\PowerMgr\PowerMgr.exe";
                if (File.Exists(powerMgrPath))
                {
                    Logger.Info("StartPowerMgr: when to launch PowerMgr.exe, need to stop first");
                    // Process.Start returns without waiting for this Stop run to exit before the
                    // second launch.
                    Process.Start(powerMgrPath, "Stop");
                    Logger.Info("StartPowerMgr: to launch PowerMgr.exe");
                    Process.Start(powerMgrPath);
                }
                else
                {
                    Logger.Info("PowerMgr.exe not found, Evritra power and battery may not be installed");
                }
               
            }
            catch(Exception e)
            {
                // Swallowed here, so StartPowerMgrCommand still reports Success true after a
                // failed launch.
                Logger.Error("StartPowerMgr has exception: " + e.Message);
            }

        }

        /// <summary>
        /// Write Registry in CurrentUser
        /// </summary>
        public void ChangeThresholdCheckVal(ThresholdCheckRequest request)
        {
            // CreateSubKey opens or creates the key, so a write for a battery not seen before
            // works; a null BatteryNum leaves the path ending at Batterys\ itself.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\CALTETIX\EVNEDOR Settings\Batterys\" + request.BatteryNum))
            {
                if (key == null)
                {
                    return;
                }

                // Stored as the value checkboxVal; a null CheckVal makes SetValue throw, which the
                // handler turns into Success false.
                key.SetValue("checkboxVal", request.CheckVal);
            } 
        }

        /// <summary>
        /// Read Registry in CurrentUser
        /// </summary>
        public string GetThresholdCheckVal(ThresholdCheckRequest request) 
        {
            var val = string.Empty;

            // OpenSubKey gives null for a missing key, which returns the empty string rather than
            // an error.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\CALTETIX\EVNEDOR Settings\Batterys\" + request.BatteryNum))
            {
                if (key == null)
                {
                    return val;
                }

                // A missing value falls back to empty; a value that is not a string makes the cast
                // throw.
                val = (string) key.GetValue("checkboxVal", string.Empty);
            }

            return val;
        }
    }
}
