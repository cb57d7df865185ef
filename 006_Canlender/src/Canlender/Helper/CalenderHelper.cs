/*
 * Turns Outlook and Google events into MeetingData, merges and filters them against a threshold
 * picked from a rate stored in the registry, and saves the result as JSON in the registry.
 * GetAcDcRate feeds both IsCoverMaxMeetingTime and DataAnalysis, so that one registry value
 * decides which threshold they use. MeetingHelper also keeps AC/DC usage counters in the registry
 * and reads a flag through a native power-information call, and its static timers are created when
 * the class is first used. TokenCacheHelper stores an MSAL token cache in a file encrypted with
 * DPAPI, and sends folder create and delete requests over RPC.
 */
using Canlender;
using Canlender.Model;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;
using Evritra.VantageService.Utilities;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using System.Timers;
using System.Windows.Forms;
using BatteryCalender.Helper;
using DataCollection.Rpc;

namespace Canlender.Helper
{
    public class MeetingHelper
    {
        /// <summary>
        /// Shared by all callers; the static constructor creates it with the default interval and
        /// does not start it.
        /// </summary>
        public static System.Timers.Timer otTimer;
        public static System.Timers.Timer gTimer;

        /// <summary>
        /// Runs once before any member is first used; gTimer is enabled at once and ticks every
        /// 1000 ms, while otTimer keeps its default interval and stays disabled.
        /// </summary>
        static MeetingHelper() 
        {
            otTimer = new System.Timers.Timer();
            gTimer = new System.Timers.Timer(1000);
            gTimer.Enabled = true;
        
        }


        /// <summary>
        /// get the meeting data which ongoing
        /// </summary>
        /// <param name="meetingDatas">meeting data list</param>
        /// <returns></returns>
        public static MeetingData GetOnGoingMeeting(List<MeetingData> meetingDatas) 
        {
            // Returns the first entry, in list order, whose isInMeeting is true; an empty list
            // gives null, and a null list throws.
            foreach (MeetingData md in meetingDatas) 
            {
                if (md.isInMeeting)
                    return md;
            }
            return null;
        }

        /// <summary>
        /// check meeting is over max meeting time
        /// </summary>
        /// <param name="meetingDatas"></param>
        /// <returns></returns>
        public static bool IsCoverMaxMeetingTime(List<MeetingData> meetingDatas) 
        {
            // Starts at 0, so an empty list returns true only if the chosen threshold is 0 or
            // less.
            int maxTotalTime = 0;
            float rate = MeetingHelper.GetAcDcRate();
            // A rate at or above METTING_RATE selects HIGHT_DC_METTING, otherwise LOW_DC_METTING;
            // when the registry read fails GetAcDcRate returns 1, and that value is compared
            // instead.
            int thresholdTime = rate >= Constant.METTING_RATE ? Constant.HIGHT_DC_METTING : Constant.LOW_DC_METTING;

            foreach (MeetingData md in meetingDatas)
            {
                maxTotalTime = Math.Max(maxTotalTime, md.total_time);
            }

            // Only the longest single meeting is compared; durations are not summed.
            return maxTotalTime >= thresholdTime;
        }


        /// <summary>
        /// Convert outlook data to meeting data
        /// </summary>
        /// <param name="meetingEvent">outlook event data</param>
        /// <returns></returns>
        public static MeetingData OtMeetingConvert(Event meetingEvent)
        {
            // Graph sends Start and End as date-time strings in the zone requested by the Prefer
            // header in ScanMeetingInfo, so the parsed values carry no offset; a malformed string
            // throws out of this method because there is no catch here.
            var meetingStart = DateTime.Parse(meetingEvent.Start.DateTime);
            var meetingEnd = DateTime.Parse(meetingEvent.End.DateTime);
            return new MeetingData()
            {
                meetingStart = meetingStart,
                meetingEnd = meetingEnd,
                iCalUID = meetingEvent.ICalUId
            };
        }


        /// <summary>
        /// Convert google data to meeting data
        /// </summary>
        /// <param name="meetingEvent"></param>
        /// <returns></returns>
        public static MeetingData GMeetingConvert(Google.Apis.Calendar.v3.Data.Event meetingEvent) 
        {
            try
            {
                // DateTimeDateTimeOffset is nullable, so an event without a date-time gives an
                // empty string, Parse throws, and the catch returns null; text that carries an
                // offset is parsed into local time.
                var meetingStart = DateTime.Parse(meetingEvent.Start.DateTimeDateTimeOffset.ToString());
                var meetingEnd = DateTime.Parse(meetingEvent.End.DateTimeDateTimeOffset.ToString());
                return new MeetingData()
                {
                    meetingStart = meetingStart,
                    meetingEnd = meetingEnd,
                    iCalUID = meetingEvent.ICalUID
                };
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"MeetingHelper.DataAnalysis Has An Exception: {ex.Message}");
                // Callers must handle a null result.
                return null;
            }
        }

        /// <summary>
        /// Data Analysis
        /// 1 filter the meeting time span minute less than 1 dc:30, ac:5
        /// 1 fill the meeting data total time less than 10s
        ///  
        /// </summary>
        /// <param name="meetingDatas"></param>
        /// <returns></returns>
        public static List<MeetingData> DataAnalysis(List<MeetingData> meetingDatas)
        {
            LogUtil.Logger.Info("DataAnalysis Start!");
            var filterMeeting = new List<MeetingData>();

            try
            {
                float rate = MeetingHelper.GetAcDcRate();
                // The same rate-selected threshold that IsCoverMaxMeetingTime uses.
                int disMinute = rate >= Constant.METTING_RATE ? Constant.HIGHT_DC_METTING : Constant.LOW_DC_METTING;

                // Walks the meetings in input order and compares each one only with the last entry
                // kept, so the merge works only on start-sorted input such as the Outlook scan
                // provides.
                foreach (var md in meetingDatas)
                {
                    if (filterMeeting.Count == 0)
                    {
                        filterMeeting.Add(md);
                    }
                    else
                    {
                        // The merge test below accepts md when it starts no earlier than lData
                        // ends and at most FILL_METTING_INTERVAL seconds later; e.g. with lData
                        // 10:00–10:30, md 10:30:05–11:00 and an interval of 10, md becomes
                        // 10:00–11:00 and replaces lData. Overlapping meetings are not merged and
                        // both are kept.
                        var lData = filterMeeting.Last();
                        var lDataIndex = filterMeeting.Count - 1;
                        // fill data less than 10s
                        if (md.meetingStart >= lData.meetingEnd &&
                            md.meetingStart.AddSeconds(-Constant.FILL_METTING_INTERVAL) <= lData.meetingEnd)
                        {
                            // md is the object from the caller's list, so moving its start also
                            // changes the caller's entry.
                            if (md.meetingEnd >= lData.meetingEnd)
                            {
                                md.meetingStart = lData.meetingStart;
                            }

                            // The earlier entry is dropped whenever the gap test passes, even when
                            // the start was not moved.
                            filterMeeting.RemoveAt(lDataIndex);
                        }
                        filterMeeting.Add(md);
                    }
                }

                // filter the time less than 30min
                for (int i = filterMeeting.Count - 1; i >= 0; i--)
                {
                    // Walking from the end keeps RemoveAt from shifting indices not yet visited;
                    // any entry whose total_time is below disMinute is dropped, merged entries
                    // included.
                    if (filterMeeting[i].total_time < disMinute)
                    {
                        filterMeeting.RemoveAt(i);
                    }
                }

                LogUtil.Logger.Info("DataAnalysis " + JsonConvert.SerializeObject(filterMeeting));
                // save meeting list to reg
                SaveMettingtoReg(filterMeeting);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"MeetingHelper.DataAnalysis Has An Exception: {ex.Message}");
                // Any failure throws away the whole result, so callers get an empty list rather
                // than a partial one, and the registry may not have been written.
                filterMeeting = new List<MeetingData>();
            }
            return filterMeeting;
        }

        /// <summary>
        /// save the all meeting list to reg
        /// </summary>
        /// <param name="meetings">all meeting list</param>
        public static void SaveMettingtoReg(List<MeetingData> meetings)
        {
            // Dates are written without offset or fractional seconds, so a reader gets wall-clock
            // text at one-second precision.
            var settings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            };

            // Overwrites the single value "meeting" under the "\meeting" subkey on every call, so
            // only the latest analysed list is kept.
            RegistryHelperEx.SetRegistryKeyValue(Constant.CALENDER_REG_PATH + "\\meeting",
                "meeting",
                JsonConvert.SerializeObject(meetings, settings),
                RegistryValueKind.String);
        }

        /// <summary>
        /// Clear the all meeting list in meeting Key
        /// </summary>
        public static void DeleteMettingInfo()
        {
            // Writes an empty string instead of deleting the value, so readers find an empty value
            // rather than a missing one.
            RegistryHelperEx.SetRegistryKeyValue(Constant.CALENDER_REG_PATH + "\\meeting",
                "meeting",
                string.Empty,
                RegistryValueKind.String);
        }

        /// <summary>
        /// meeting controller set Ac or DC info, then switch RATE
        /// </summary>
        public static float SetAcDcCount()
        {
            // Stays 1 if any step below fails.
            float rate = 1;

            try
            {
                string name = string.Empty;
                // Offline means running on battery, so the DC counter is chosen; Online and
                // Unknown both count as AC.
                if (SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline)
                {
                    name = Constant.DC_COUNT_NAME;
                }
                else
                {
                    name = Constant.AC_COUNT_NAME;
                }

                // The counter is read as text and parsed; a missing or non-numeric value throws,
                // which skips the increment and leaves rate at 1.
                var count = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALENDER_REG_PATH, name);
                int intCount = int.Parse(count);
                // Written back one higher as a DWord; for example 4 becomes 5.
                RegistryHelperEx.SetRegistryKeyValue(Constant.CALENDER_REG_PATH,name, intCount + 1, RegistryValueKind.DWord);

                // The returned rate is whatever is stored under DC_RATE_NAME; this method does not
                // compute it from the counters.
                rate = MeetingHelper.GetAcDcRate();

            }
            catch (Exception ex) 
            {
                LogUtil.Logger.Error($"MeetingHelper.SetAcDcCount Has An Exception: {ex.Message}");
            }
            return rate;
        }

        /// <summary>
        /// get meeting controller AC, then switch RATE
        /// </summary>
        public static float GetAcDcRate()
        {
            float rate = 1;
            try
            {
                var cRate = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALENDER_REG_PATH, Constant.DC_RATE_NAME);
                // float.Parse uses the current culture; a missing or unparsable value leaves rate
                // at 1.
                rate = float.Parse(cRate);
            }
            catch (Exception ex) 
            {
                LogUtil.Logger.Error($"MeetingHelper.GetAcDcRate Has An Exception: {ex.Message}");
            }
           
            return rate;
        }


        /// <summary>
        /// Is Animation support
        /// </summary>
        public static bool IsAnimation() 
        {
            int dwFlags = 0;
            // 0x20 bytes divided by 4-byte ints gives an 8-element buffer, handed to the native
            // call by reference to its first element.
            int[] outBuffer = new int[0x20 / sizeof(int)];
            Win32Helper.CallNtPowerInformation(16, IntPtr.Zero, 0, ref outBuffer[0], 0x20);
            // Only the first 32-bit word is checked, and the method returns true when bit 0x02 is
            // set in it.
            dwFlags = outBuffer[0];

            return (dwFlags & 0x02) == 0x02;
        }

    }

    /// <summary>
    /// One lock guards the shared cache file, so reads and writes from this process never
    /// interleave.
    /// </summary>
    public static class TokenCacheHelper
    {
        private static readonly object CacheFileLock = new object();
        /// <summary>
        /// Shared by both folder requests below.
        /// </summary>
        public static RpcClientEx rpcClient = new RpcClientEx();

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Skips the write when MSAL reports no change, so reading a token does not rewrite the
            // file.
            if (args.HasStateChanged)
            {
                lock (CacheFileLock)
                {
                    // create the folder
                    try
                    {
                        if (!Directory.Exists(Constant.OUTLOOK_MEETING_TOKEN_FOLDER))
                        {
                            Directory.CreateDirectory(Constant.OUTLOOK_MEETING_TOKEN_FOLDER);
                        }
                        // The serialized cache is encrypted with DPAPI in LocalMachine scope,
                        // which ties it to this machine rather than to one user; if this fails,
                        // the error is logged and the cache stays only in memory.
                        File.WriteAllBytes(Constant.MEETING_TOKEN_FILE,
                            ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.LocalMachine));
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Info($"AfterAccessNotification: {ex.Message}");
                    }
                }
            }
        }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (CacheFileLock)
            {
                try
                {
                    // reading from the cache file
                    if (File.Exists(Constant.MEETING_TOKEN_FILE))
                    {
                        LogUtil.Logger.Info($"BeforeAccessNotification1");

                        // A missing file leaves the cache as MSAL holds it; read, decrypt or
                        // deserialize errors are logged and swallowed, so silent sign-in can fall
                        // through to the interactive path.
                        var cache = File.ReadAllBytes(Constant.MEETING_TOKEN_FILE);
                        LogUtil.Logger.Info($"BeforeAccessNotification2");

                        var unProtectCache = ProtectedData.Unprotect(cache,
                                                null,
                                                DataProtectionScope.LocalMachine);
                        LogUtil.Logger.Info($"BeforeAccessNotification3");

                        args.TokenCache.DeserializeMsalV3(File.Exists(Constant.MEETING_TOKEN_FILE)
                            ? ProtectedData.Unprotect(cache,
                                                    null,
                                                    DataProtectionScope.LocalMachine)
                            : null);
                    }
                }
                catch (Exception ex) 
                {
                    LogUtil.Logger.Error($"BeforeAccessNotification {ex.Message}");
                }
              
            }
        }

        /// <summary>
        /// Must run before the first account or token call so those calls load and save the file;
        /// OtCalendar.SerializeToken calls it right after building the client app.
        /// </summary>
        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        /// <summary>
        /// Sends an RPC with contract Calender.Scan, command DeleteFolder and the path wrapped in a
        /// JSON CalenderInfoModel; no callback is passed and no reply is examined here.
        /// </summary>
        public static void DeleteTokenFolder(string path)
        {
            CalenderInfoModel calenderInfo = new CalenderInfoModel();
            calenderInfo.path = path;
            RpcRequest request = new RpcRequest() { contract = "Calender.Scan", command = "DeleteFolder", payload = JsonConvert.SerializeObject(calenderInfo) };
            rpcClient.MakeRequest(JsonConvert.SerializeObject(request), null);
        }

        /// <summary>
        /// Same request shape as DeleteTokenFolder, with command CreateFolder.
        /// </summary>
        public static void CreateTokenFolder(string path)
        {
            CalenderInfoModel calenderInfo = new CalenderInfoModel();
            calenderInfo.path = path;
            RpcRequest request = new RpcRequest() { contract = "Calender.Scan", command = "CreateFolder", payload = JsonConvert.SerializeObject(calenderInfo) };
            rpcClient.MakeRequest(JsonConvert.SerializeObject(request), null);
        }
    }

}
