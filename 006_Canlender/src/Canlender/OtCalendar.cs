/*
 * Implements ICalendar for Outlook through Microsoft Graph. Login builds an MSAL public client
 * with the Windows broker, links its token cache to disk, and creates a Graph client that asks for
 * a bearer token on each request; it then loads the signed-in user and starts the scan timer. Each
 * timer tick runs ScanMeetingInfo, which queries the next 24 hours of the calendar view and passes
 * the page to ProcessMeetingEvents. That method converts the events, runs them through
 * MeetingHelper.DataAnalysis, and swaps in a filtered list for IsInProMeeting and an unfiltered
 * one for IsInNormalMeeting. Token acquisition tries the cache silently, falls back to an
 * interactive window, and turns a cancelled or failed sign-in into InterruptException.
 */
using Canlender.Helper;
using Canlender.Model;
using Google.Apis.Util.Store;
using Evritra.VantageService.Utilities;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using System;
using System.Collections.Generic;

using System.Linq;

using System.Threading;
using System.Threading.Tasks;

using System.Timers;
using BatteryCalender.Helper;
using System.Windows.Automation;
using System.Runtime.InteropServices;

namespace Canlender
{
    public class OtCalendar : ICalendar
    {
        /// <summary>
        /// Scan period in seconds, used for the timer's first interval and each time
        /// ProcessMeetingEvents resets it.
        /// </summary>
        private static int timeINterval = Constant.SCAN_INTERVAL;
        /// <summary>
        /// Static, so each new OtCalendar replaces it for every instance; supplies the client id
        /// and the window title used as the parent for sign-in.
        /// </summary>
        private static OutlookInfo info = null;
        /// <summary>
        /// Minutes; limits both the Graph client's overall request timeout and the interactive
        /// sign-in wait.
        /// </summary>
        private static int timeOut = 5;

        private Microsoft.Graph.GraphServiceClient graphClient = null;
        /// <summary>
        /// Filtered by DataAnalysis; replaced rather than changed in place, so a reader holding the
        /// old reference still sees a complete list.
        /// </summary>
        private List<MeetingData> otMeeting = new List<MeetingData>();
        /// <summary>
        /// Holds the same MeetingData objects DataAnalysis keeps, so start times moved by its
        /// merging show here too.
        /// </summary>
        private List<MeetingData> ngMeeting = new List<MeetingData>(); // all meeting not filer

        private IPublicClientApplication otApp;
        private AuthenticationResult authResult;
        private IAccount _currentUserAccount;

        /// <summary>
        /// Created with the scan interval but not started; Login starts it once the user has
        /// loaded.
        /// </summary>
        private System.Timers.Timer _otTimer = new System.Timers.Timer(TimeSpan.FromSeconds(timeINterval).TotalMilliseconds);
        private User user = null;
        private string iCalUID = string.Empty;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public System.Timers.Timer cTimer { get => _otTimer; set => _otTimer = value; }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        public OtCalendar()
        {
            // Elapsed runs ScanMeetingInfo on a thread-pool thread, so ticks can run at the same
            // time if a scan takes longer than the interval.
            cTimer.Elapsed += GTimer_Elapsed;
            
            // Overwrites the static info that all instances share.
            info = CustomHelper.GetOutlookInfo();
        }

        private void GTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ScanMeetingInfo();
        }

        public IPublicClientApplication GetOtApp()
        {
            return otApp;
        }

        public GraphServiceClient GetGraphClient() 
        {
            return graphClient;
        }

        public void DeserializeToken()
        {

        }

        public async Task<bool> Login()
        {
            try
            {
                LogUtil.Logger.Info("OtCalendar.Login Enter.");
                // The client is built once and reused by later Login calls, together with its
                // linked token cache.
                if (otApp == null)
                {
                    var brokerOptions = new BrokerOptions(BrokerOptions.OperatingSystems.Windows);
                    otApp = PublicClientApplicationBuilder.Create(info.clientId)
                        .WithAuthority("https://login.microsoftonline.com/common/oauth2/nativeclientYOUR_APP_ID", true)
                        .WithDefaultRedirectUri()
                        .WithBroker(brokerOptions)
                        .Build();

                    // Linking serialization before GetAccountsAsync lets that call load accounts
                    // saved by an earlier run.
                    this.SerializeToken();
                }
                LogUtil.Logger.Info("OtCalendar.Login Enter1.");
                var accounts = await otApp.GetAccountsAsync();
                // Null when the cache holds no account; the token method looks again, and if there
                // is still none, silent acquisition throws a UI-required error that leads to the
                // interactive path.
                this._currentUserAccount = System.Threading.Tasks.Task.Run(async () => await otApp.GetAccountsAsync()).Result.FirstOrDefault();
                // The provider runs for every Graph request, so each call asks MSAL for a token,
                // which MSAL serves from cache until a refresh or UI is needed.
                graphClient = new Microsoft.Graph.GraphServiceClient("https://graph.microsoft.com/v1.0",
                    new DelegateAuthenticationProvider(async (requestMessage) =>
                    {
                        requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("bearer",
                            await SignInUserAndGetTokenUsingMSAL(Constant.SCOPES));
                    }));
                graphClient.HttpProvider.OverallTimeout = TimeSpan.FromMinutes(timeOut);
                LogUtil.Logger.Info($"OtCalendar.Login _currentUserAccount is null:{_currentUserAccount == null}.");
                // This first request starts the token flow; if it throws, user stays null and the
                // timer does not start.
                user = await graphClient.Me.Request().GetAsync();
                this.cTimer?.Start();
            }
            catch (BatteryCalender.Calender.InterruptException ex) 
            {
                throw ex;
            }
            catch (ServiceException ex)
            {
                // Graph service errors become InterruptException so the caller handles them like a
                // cancelled sign-in; any other exception is logged and reported as false.
                throw new BatteryCalender.Calender.InterruptException($"{ex.Message}");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OtCalendar.Login Has An Exception: {ex.Message}");
                return false;
            }
            LogUtil.Logger.Info("OtCalendar.Login Exit.");
            return true;
        }

        /// <summary>
        /// scan meeting info
        /// </summary>
        public void ScanMeetingInfo()
        {
            // Skips the scan while Controller.isLogining is set.
            if(Controller.isLogining) return;
            LogUtil.Logger.Info("OtCalendar.ScanMeetingInfo Enter.");
            Console.WriteLine(Thread.CurrentThread.ManagedThreadId);
            try
            {
                if (graphClient != null)
                {
                    // The local Windows zone id goes into the Prefer header, so Graph returns
                    // start and end strings in local time for OtMeetingConvert to parse.
                    var tz = TimeZoneInfo.Local.Id;
                    // The "o" format gives an ISO 8601 UTC time, so the start and end of the view
                    // read as the same instant whatever the local culture.
                    var nowTime = DateTime.UtcNow.ToString("o");
                    var tomorrowTime = DateTime.UtcNow.AddDays(1).ToString("o");
                    var options = new List<Option>
                        {
                            new QueryOption("StartDateTime", nowTime.ToString()),
                            new QueryOption("EndDateTime", tomorrowTime.ToString()),
                            new HeaderOption("Prefer", $"outlook.timezone=\"{tz}\"")
                        };
                    Console.WriteLine(nowTime.ToString() + ", " + tomorrowTime.ToString() + ", " + tz);
                    // .Result blocks the timer thread until the request finishes or hits the Graph
                    // client's timeOut limit; results are sorted by start, which the merge step in
                    // DataAnalysis depends on.
                    var otResult = graphClient
                    .Me.CalendarView.Request(options).OrderBy("start/DateTime").GetAsync().Result;
                    ProcessMeetingEvents(otResult);     // process outlook events
                }
            }
            catch (Exception ex)
            {
                // On error the previous meeting lists stay in place.
                LogUtil.Logger.Error($"OtCalendar.ScanMeetingInfo Has An Exception: {ex.Message}");
            }
            LogUtil.Logger.Info("OtCalendar.ScanMeetingInfo Exit.");
        }

        public void SerializeToken()
        {
            TokenCacheHelper.EnableSerialization(otApp.UserTokenCache);
        }

        public bool SetDateTime(DateTime end, DateTime? start = null)
        {
            return true;
        }

        /// <summary>
        /// https://docs.microsoft.com/en-au/graph/auth-v2-user#3-get-an-access-token
        /// </summary>
        /// <param name="scopes">An array of permissions that we want access to</param>
        /// <returns></returns>
        private async Task<string> SignInUserAndGetTokenUsingMSAL(string[] scopes)
        {
           
            LogUtil.Logger.Info("OtCalendar.SignInUserAndGetTokenUsingMSAL.");
            var tcts = new CancellationTokenSource();
            // Falls back to the first cached account when Login found none.
            _currentUserAccount = _currentUserAccount ?? (await otApp.GetAccountsAsync()).FirstOrDefault();
            try
            {
                
                // When Controller.reLogin is set, the silent attempt is skipped by throwing into
                // the same handler that deals with a UI-required result.
                if (!Controller.reLogin)
                {
                    authResult = await otApp.AcquireTokenSilent(scopes, _currentUserAccount).ExecuteAsync();
                }
                else 
                {
                    throw new MsalUiRequiredException("500", "ReLogin!!");
                }

            }
            catch (MsalUiRequiredException ex)
            {
                // Tells the controller that a sign-in window is being shown.
                Controller.showUI = true;
                CancellationTokenSource cancelToken = new CancellationTokenSource();
                // The interactive wait is cancelled after timeOut minutes.
                cancelToken.CancelAfter(TimeSpan.FromMinutes(timeOut));
                // Finds a window by the title in info.appName to use as the parent of the sign-in
                // window; gives IntPtr.Zero when none matches.
                var browserHandle = FindWindow(null, info.appName);
                try
                {
                    // SelectAccount makes the user choose an account even when one is cached.
                    authResult = await otApp.AcquireTokenInteractive(scopes)
                                    .WithParentActivityOrWindow(browserHandle)
                                    .WithPrompt(Prompt.SelectAccount)
                                    .ExecuteAsync(cancelToken.Token);
                }
                catch (System.Exception ex1) 
                {
                    // Reached on cancellation, timeout or any other interactive failure.
                    LogUtil.Logger.Error($"OperationCanceledException {ex1.Message}");

                    bool isClosed = true;

                    // Searches the parent window's subtree for a window of class
                    // ApplicationFrameWindow with the given title, so that it can be posted
                    // message 0x0010 before the error is raised.
                    var conditions = new AndCondition(
                                          new PropertyCondition(AutomationElement.ClassNameProperty, "ApplicationFrameWindow"),
                                          new PropertyCondition(AutomationElement.NameProperty, "サインイン"),
                                          new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window)
                                          );

                    AutomationElement root = AutomationElement.FromHandle(browserHandle);
                    AutomationElement element = root.FindFirst(TreeScope.Subtree, conditions);
                    if (element != null)
                    {
                        PostMessage(new IntPtr(element.Current.NativeWindowHandle), 0x0010, IntPtr.Zero, IntPtr.Zero);
                    }

                    // Login rethrows this as it is, so the caller sees the failure instead of a
                    // false result.
                    throw new BatteryCalender.Calender.InterruptException(ex1.Message);
                }
                                        
            }
            finally 
            {
            }

            // authResult is a field, so this is the token from the most recent successful
            // acquisition.
            return authResult.AccessToken;
        }

        public void ProcessMeetingEvents(object obj)
        {
            LogUtil.Logger.Info("==================== ProcessMeetingEvents Enter. ====================");

            // Setting Interval on a running System.Timers.Timer restarts its countdown, so the
            // next scan comes a full interval after this point.
            this.cTimer.Interval = TimeSpan.FromSeconds(timeINterval).TotalMilliseconds;
            // Only a Graph calendar-view page is accepted; any other object throws
            // InvalidCastException, which ScanMeetingInfo's catch logs.
            var events = (IUserCalendarViewCollectionPage)obj;

            var newOtMeeting = new List<MeetingData>();
            var newNgMeeting = new List<MeetingData>();

            var allMeetingDatas = new List<MeetingData>();

            foreach (var itm in events)
            {
                // Cancelled events are skipped; a null IsCancelled throws here and ends this scan
                // through ScanMeetingInfo's catch.
                if (itm.IsCancelled.Value) continue;
                MeetingData meetingData = MeetingHelper.OtMeetingConvert(itm);
                LogUtil.Logger.Info($"Outlook: [ id:{itm.Id},iCalUID:{itm.ICalUId},Subject:{itm.Subject}, meetingStart:{itm.Start.DateTime}, meetingEnd:{itm.End.DateTime}, inMeeting:{meetingData.isInMeeting} ]\n");
                allMeetingDatas.Add(meetingData);
            }

            // Meeting Data Analysis
            newOtMeeting.AddRange(MeetingHelper.DataAnalysis(allMeetingDatas));

            // copy all meeting
            newNgMeeting.AddRange(allMeetingDatas);

            // The lists are built first and then assigned, so readers never see one half-filled.
            otMeeting = newOtMeeting;
            ngMeeting = newNgMeeting;

            LogUtil.Logger.Info("==================== ProcessMeetingEvents Exit. ====================");
        }

        /// <summary>
        /// is normal meeting and out of distance
        /// </summary>
        /// <returns></returns>
        public bool IsInNormalMeeting()
        {
            // Uses the unfiltered list, so meetings that DataAnalysis dropped as too short still
            // count here.
            foreach (var meeting in ngMeeting)
            {
                if (meeting.isInMeeting)
                {
                    // 判断是否为动画支持
                    var isAnimation = MeetingHelper.IsAnimation();
                    LogUtil.Logger.Info($"IsInNormalMeeting iCalUID:{meeting.iCalUID}, distance_start:{meeting.distance_start} isOverMinutes:{meeting.isOverMinutes}, isAnimation:{isAnimation}");
                    // Both conditions must hold; IsAnimation is queried once for each in-progress
                    // meeting.
                    if (meeting.isOverMinutes & isAnimation)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// is pro meeting
        /// </summary>
        /// <returns></returns>
        public bool IsInProMeeting()
        {
            // Uses the filtered list, so only meetings that met the length threshold count.
            foreach (var meeting in otMeeting)
            {
                if (meeting.isInMeeting)
                    return true;
            }
            return false;
        }

        public string GetLable()
        {
            return "Outlookの予定表";
        }

        public bool isLogin() 
        {
            // True only after Login's Graph call for the signed-in user has succeeded.
            return user != null;
        }
        public async void Logout()
        { 
            try
            {
                // Removes only the first cached account; since the method is async void, callers
                // cannot wait for it to finish.
                var accounts = await otApp.GetAccountsAsync().ConfigureAwait(false);
                var firstAccount = accounts.FirstOrDefault();
                await otApp.RemoveAsync(firstAccount).ConfigureAwait(false);
            }
            catch (MsalException ex) 
            {
                LogUtil.Logger.Error($"OtCalendar.Logout Has An Exception: {ex.Message}");
            }
        }

        // stop meeting scan
        public void StopMeetingScan() 
        {
           
            // Stopping does not interrupt a scan already running on a timer thread.
            this.cTimer?.Stop();
        }
        public void StatMeetingScan() {

            this.cTimer?.Start();
        }
    }

   

}
