/*
 * Shows the battery notice in the bottom-right corner of the work area and closes it on many
 * triggers, each passing through CloseWindow so the close runs on the UI thread. Construction
 * copies the formatted times and checkbox state from Entry, records the opening through
 * Entry.SaveHKCU, and starts timers and system event subscriptions, with a WMI watcher and a
 * registry poll running alongside. DataRefresh reads the machine key into visualState, and the
 * four Visibility properties derive from it, so it raises PropertyChanged for each. User actions
 * and some close paths write state back through the Save methods of Entry.
 */
using Fluent;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Management;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using evnedor.WPF.BatterySaver.Utility;
using static evnedor.WPF.BatterySaver.Utility.PinvokeHelper;
using static evnedor.WPF.BatterySaver.Utility.LockScreenHelper;
using static evnedor.WPF.BatterySaver.Constants;
using System.Windows.Shell;
using Input = System.Windows.Input;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using Logging;
using static Logging.Logger;

namespace evnedor.WPF.BatterySaver
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Private message id in the WM_USER range (0x0400 + 0x20), sent synchronously by
        /// accept_Click.
        /// </summary>
        private const int WM_SHOWMODELSETTINGDIALOG = 0x0420;

        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// The timer fields are initialized before this body runs, so Entry.product must already be
        /// loaded. DataContext is the window itself so that XAML bindings resolve the visibility
        /// properties.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            DataContext = this;
            Instance = this;
            Init();

            // Refreshes once the window has loaded, so the display reflects the machine registry
            // rather than only the command-line times.
            Loaded += async (s, e) =>
            {
                await Task.Delay(0);
                DataRefresh();
            };
            Logger.Log(Logger.LogSeverity.Information, "Window showing!");
        }

        /// <summary>
        /// Wires everything up inside one try. An exception stops the remaining steps, is only
        /// logged, and leaves the window open with whatever was already set.
        /// </summary>
        private void Init()
        {
            try
            {
                new WmiRegistryEventListener(DataRefresh);
                // Anchors the window's bottom-right corner to the work area, which excludes the
                // taskbar; SystemEvents_DisplaySettingsChanged repeats this when the display
                // changes.
                Rect r = SystemParameters.WorkArea;
                this.Left = r.Right - this.Width;
                this.Top = r.Bottom - this.Height;

                now.Text = Entry.nowTime;
                after.Text = Entry.afterTime;
                bool check = Entry.product.openAgain == 1 ? true : false;
                checkbox.IsChecked = check;

                timer.Elapsed += Timer_Elapsed;
                closeTimer.Elapsed += CloseTimer_Elapsed;
                timerLongTermCustody.Elapsed += TimerLongTermCustody_Elapsed;
                timerLongTermCustody.Start();

                // Writes openAgain, possibly cleared by IfOpenWindow, together with the current
                // time.
                Entry.SaveHKCU();

                // Starts topmost so the window appears above others; MainWindow_ContentRendered
                // clears the flag once the content is drawn.
                this.Topmost = true;
                SystemEvents.DisplaySettingsChanging += SystemEvents_DisplaySettingsChanged;
                this.SourceInitialized += MainWindow_SourceInitialized;
                this.ContentRendered += MainWindow_ContentRendered;

                Application.Current.MainWindow.Title = Entry.product.model == MODELVALUE_CONSUMER ? WINDOWNAME_CONSUMER : WINDOWNAME_COMMERCIAL;
                // Starts the auto-close timer here only when the session flags equal 1 and
                // autoClose is set. SystemEvents_SessionSwitch can also start it on unlock.
                if (LockScreenHelper.IsLockScreen() == 1)
                {
                    if (Entry.autoClose)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "MainWindows init to launch close timer");
                        timer.Start();
                    }
                }
                

                // closeTimer always starts, so the window closes after closeDuuratin milliseconds
                // even without user action.
                closeTimer.Start();
                

                MonitorStateController.Instance.Initialize(this);
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                // Sets up the WMI watcher off the UI thread. Its events arrive on other threads,
                // which is why CloseWindow dispatches.
                Task.Run(() => {
                    StartWorkTypeWatcher();
                });
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "MainWindows init has exception: " + e.Message);
            }
        }

        private ManagementEventWatcher _workTypeWatcher = null;
        /// <summary>
        /// Subscribes to WMI registry value change events for WorkModelType under the machine
        /// power-saving key. The watcher is held in a field so it stays referenced while running.
        /// </summary>
        public void StartWorkTypeWatcher()
        {
            string query = @"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SOFTWARE\\CALTETIX\\NPSpeed\\PowerSavingMode' AND ValueName='WorkModelType'";
            WqlEventQuery evtQuery = new WqlEventQuery(query);
            _workTypeWatcher = new ManagementEventWatcher(evtQuery);
            _workTypeWatcher.EventArrived += RegChangedHandleEvent;
            _workTypeWatcher.Start();
        }

        /// <summary>
        /// 调整外出模式
        /// </summary>
        private void RegChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            // Rereads WorkModelType when the event fires; a value of 1 marks the first open done
            // and closes the window. A missing value reads as 0. Any exception, including a
            // non-DWORD value failing the cast, is silently ignored.
            try
            {
                using (RegistryKey npspeed = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode"))
                {
                    if (npspeed != null)
                    {
                        int state = (int)npspeed.GetValue("WorkModelType", 0);
                        if(state == 1)
                        {
                            Entry.SaveFirstOpen();
                            CloseWindow();
                        }
                    }
                }
                
            }
            catch (Exception)
            {

            }

        }

        //  关闭消息框。
        private void CloseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// 系统事件对于不在消息框界面，观察电量锁屏情况
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Suspend always closes the window. StatusChange closes it only when the power line
            // reports Online, so switching to battery keeps the window open.
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    Logger.Log(Logger.LogSeverity.Information, "System Suspend");
                    CloseWindow();
                    break;
                case PowerModes.StatusChange:
                    Logger.Log(Logger.LogSeverity.Information, "Power StatusChange");
                    if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                        CloseWindow();
                    break;
            }
        }

        //  内容渲染，置顶关掉
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        //  关闭按钮
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Removes system menu entries from the last position down to position 2, keeping
            // positions 0 and 1; with 7 items it removes positions 6, 5, 4, 3 and 2. Deleting from
            // the end keeps the remaining lower positions stable.
            Window win = (Window)sender;
            IntPtr hwnd = new WindowInteropHelper(win).Handle;
            IntPtr hmenu = GetSystemMenu(hwnd, 0);

            int cnt = GetMenuItemCount(hmenu);
            for(int i = cnt - 1; i >= 2; i--)
            {
                if (i == 1)
                    break;

                RemoveMenu(hmenu, i, MF_BYPOSITION | MF_DISABLED);
            }
        }

        //  显示器设置改变，重新设置显示位置
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Rect r = SystemParameters.WorkArea;
            this.Left = r.Right - this.Width;
            this.Top = r.Bottom - this.Height;
        }

        /// <summary>
        /// Fires after product.duration milliseconds and also marks the first open done.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Information, "Auto close window");
            Entry.SaveFirstOpen();
            CloseWindow();
        }

        /// <summary>
        /// Polls every two seconds; a RuningMode value of 1 or 2 stops the poll and closes the
        /// window. A missing key gives a null RegistryKey, the resulting exception is swallowed,
        /// and polling continues.
        /// </summary>
        private void TimerLongTermCustody_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                using (RegistryKey regKeyLocalMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\LongTermCustody"))
                {
                    int value = (int)regKeyLocalMachine.GetValue("RuningMode", -1);
                    if (value == 1 || value == 2)
                    {
                        timerLongTermCustody.Stop();
                        CloseWindow();
                    }
                }
            }
            catch (Exception)
            {

            }
            
        }

        #region 刷新数据
        //  刷新数据
        private void DataRefresh()
        {
            // Maps three machine values to visualState in priority order: beforeLifeTime -2 wins
            // over outOfScheme 1, which wins over beforeLifeTime -1; otherwise the state is 0 and
            // both times are reformatted. A missing value reads as -1. Example: beforeLifeTime 90,
            // effectiveTime 150 and outOfScheme 0 give state 0 and texts 1時間30分 and 2時間30分.
            try
            {
                using (RegistryKey regKeyLocalMachine = Registry.LocalMachine.OpenSubKey(REGKEY_POWERSAVINGMODE_LOCAL))
                {
                    int beforeLifeTime = (int)regKeyLocalMachine.GetValue(REGSUBKEY_BEFORELIFETIME, -1);
                    int effectiveTime = (int)regKeyLocalMachine.GetValue(REGSUBKEY_EFFECTIVETIME, -1);
                    int outOfScheme = (int)regKeyLocalMachine.GetValue(REGSUBKEY_OUTOFSCHEME, -1);
                    if (beforeLifeTime == -2)
                    {
                        visualState = -2;
                    }
                    else if (outOfScheme == 1)
                    {
                        visualState = 1;
                    }
                    else if (beforeLifeTime == -1)
                    {
                        visualState = -1;
                    }
                    else
                    {
                        visualState= 0;
                        Entry.SetBatteryLifeRemainingText(beforeLifeTime.ToString(), effectiveTime.ToString());

                        // Uses Dispatcher.Invoke because DataRefresh can be called from a non-UI
                        // thread, and the text controls may only be touched on the UI thread.
                        Dispatcher.Invoke(() =>
                        {
                            now.Text = Entry.nowTime;
                            after.Text = Entry.afterTime;
                        });
                    }

                    // All four are raised because each visibility depends only on visualState, so
                    // every binding has to re-query.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(visibilityNormal)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(visibilityOut)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(visibilityAC)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(visibilityWait)));

                    Logger.Log(Logger.LogSeverity.Information, "Refresh Info Success");
                }
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each getter returns Visible for exactly one visualState value: 0 here, -2 for
        /// visibilityAC, 1 for visibilityOut and -1 for visibilityWait. At most one panel shows,
        /// and any other value collapses all four.
        /// </summary>
        public Visibility visibilityNormal
        {
            get
            {
                return visualState == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
                visibilityNormal = value;
            }
        }

        public Visibility visibilityAC
        {
            get
            {
                return this.visualState == -2 ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
                visibilityAC = value;
            }
        }

        public Visibility visibilityOut
        {
            get
            {
                return visualState == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
                visibilityOut = value;
            }
        }

        public Visibility visibilityWait
        {
            get
            {
                return visualState == -1 ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
                visibilityWait = value;
            }
        }


        public bool isReject = false;
        /// <summary>
        /// These initializers read Entry.product when the window is constructed.
        /// System.Timers.Timer rejects an interval of zero or less, so a zero duration throws
        /// during construction.
        /// </summary>
        public Timer timer = new Timer(Entry.product.duration);
        public Timer closeTimer = new Timer(Entry.product.closeDuuratin);
        public Timer timerLongTermCustody = new Timer(2 * 1000);
        /// <summary>
        /// Selects which visibility property is Visible; written by DataRefresh.
        /// </summary>
        public int visualState = 0;
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SaveOpenAgain(checkbox.IsChecked.Value);
        }

        /// <summary>
        /// Stores the checkbox as 1 or 0 in product.openAgain and writes it to the per-user key
        /// immediately.
        /// </summary>
        private void SaveOpenAgain(bool isChecked)
        {
            Entry.product.openAgain = isChecked?1:0; 
            Entry.SaveOpenAgain();
        }

        #region 【确认】节点

        //  【确认】按钮
        private void accept_Click(object sender, RoutedEventArgs e)
        {
            // FindWindow looks the target up by class and title. SendMessage waits until that
            // window handles the message, and only then is the notice marked done and closed.
            IntPtr hwnd = FindWindow(NPSPEEDHOST_CLASSNAME, NPSPEEDHOST_WINDOWSNAME);
            SendMessage(hwnd, WM_SHOWMODELSETTINGDIALOG, 0, 0);
            Entry.SaveFirstOpen();
            CloseWindow();
        }

        #endregion

        #region 【拒绝】节点
        /// <summary>
        /// Does the same bookkeeping as accept_Click without messaging the other window.
        /// </summary>
        private void reject_Click(object sender, RoutedEventArgs e)
        {
            Entry.SaveFirstOpen();
            CloseWindow();
        }

        #endregion

        #region 界面相关
        /// <summary>
        /// Every close path ends here. Dispatcher.Invoke runs Close synchronously on the UI thread,
        /// so handlers for timers, WMI and system events on other threads can call it.
        /// </summary>
        public void CloseWindow()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }

        private void RibbonWindow_MouseLeftButtonDown(object sender, Input.MouseButtonEventArgs e)
        {
            // The threshold is the CaptionHeight of a newly constructed WindowChrome, which is its
            // default value. A left press at or above that height starts a drag.
            var outerMargin = new WindowChrome();
            var titleHeight = outerMargin.CaptionHeight;
            if (Input.Mouse.GetPosition(this).Y <= titleHeight)
            {
                DragMove();
            }

        }

        private void StackPanel_KeyDown(object sender, Input.KeyEventArgs e)
        {
            // Space or Enter toggles the checkbox and saves the new value directly.
            if (e.Key == Input.Key.Space || e.Key == Input.Key.Return)
            {
                checkbox.IsChecked = !checkbox.IsChecked;
                SaveOpenAgain(checkbox.IsChecked.Value);
            }
        }
        #endregion

        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {  
            Logger.Log(Logger.LogSeverity.Information, "SystemEvents_SessionSwitch begin: " + e.Reason);
            try
            {
                // Only SessionUnlock is handled. When autoClose is set it starts the auto-close
                // timer, alongside the start in Init.
                switch (e.Reason)
                {
                    case SessionSwitchReason.SessionUnlock:
                        if (Entry.autoClose)
                        {
                            Logger.Log(Logger.LogSeverity.Information, "SystemEvents_SessionSwitch to launch close timer");
                            timer.Start();

                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Critical, "SystemEvents_SessionSwitch failed: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "SystemEvents_SessionSwitch end");
        }

    }



}
