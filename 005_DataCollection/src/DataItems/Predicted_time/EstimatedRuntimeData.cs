/*
 * Reports two estimated-runtime figures read from registry values under the power-saving-mode key,
 * each as a start and an end value per reporting interval. A ten-minute timer started in
 * Initialize captures the start values when it fires. RefreshData, and OnDataUpdateEvent
 * registered on DataBase.OnDataUpdateEvent, capture the end values, measure the interval in
 * minutes, restart the timer, and zero the start values for intervals under ten minutes. The four
 * getters return "0" unless the current power plan has one of three accepted names. Finialize
 * unregisters the handler and stops the timer.
 */
using Microsoft.Win32;
using CyviVio.SKU;
using CyviVio.Utils;
using System;


namespace DataCollection.DataItems.Predicted_time
{
    /// <summary>
    /// 上報の推定稼働時間
    /// </summary>
    public class EstimatedRuntimeData : DataBase
    {
        public static EstimatedRuntimeData Instance { get; } = new EstimatedRuntimeData();

        /// <summary>
        /// Start values come from the timer's reading. They are reset to 0 when an interval ends in
        /// under ten minutes.
        /// </summary>
        int _win_estimated_runtime_start = 0;
        int _win_estimated_runtime_end = 0;
        /// <summary>
        /// Holds the latest raw readings written by GetEstimatedRuntime. They keep their previous
        /// value when the registry value is missing or empty.
        /// </summary>
        int _win_estimated_runtime = 0; 
        int _ap_estimated_runtime_start = 0;
        int _ap_estimated_runtime_end = 0;
        int _ap_estimated_runtime = 0;
       
        /// <summary>
        /// The elapsed handler stops this timer, so it fires at most once between restarts.
        /// </summary>
        System.Timers.Timer _estimated_timer;

        /// <summary>
        /// Timestamps are stored as text in "yyyy/MM/dd HH:mm:ss" and parsed back with
        /// Convert.ToDateTime, so durations have whole-second precision.
        /// </summary>
        private string _state_start_time = string.Empty; //状態開始時刻
        private string _state_end_time = string.Empty; //状態終了時刻

        private EstimatedRuntimeData()
        {
        }

        /// <summary>
        /// 初始化，其中包含了初始化具体每个数据的操作。
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize begin");

            try
            {
                base.Initialize(); 

                //start timer
                _estimated_timer = new System.Timers.Timer(600000);
                _estimated_timer.Elapsed += OnEstimatedTimerElapsed;
                _estimated_timer.Start();

                //状態開始時刻
                _state_start_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                //イベント＊の登録
                DataBase.OnDataUpdateEvent += new OnDataUpdateDelegate(OnDataUpdateEvent);
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }


        /// <summary>
        /// アプリ終了時に,変数/imp,またはイベント登録/解除にて使用
        /// </summary>
        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Finialize begin");
            try
            {
                base.Finialize();

                // This unsubscribes the handler added in Initialize. The ?. on the timer that
                // follows covers an Initialize that threw before the timer was created.
                DataBase.OnDataUpdateEvent -= new OnDataUpdateDelegate(OnDataUpdateEvent);
                //stop timer
                _estimated_timer?.Stop();
        }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Finialize has exception: {ex.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Finialize end");
        }

        /// <summary>
        /// 刷新数据，和数据的上报时间相关。被标记为需要上报的数据，在需要上报的时候，会被刷新。
        /// 同时在开始计算数据前，方便开发获取数据，会刷新一次。
        /// </summary>
        public override void RefreshData()
        {

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData begin");
            // Logs the interval boundaries before they are changed below.
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData _state_start_time:{_state_start_time} _state_end_time:{_state_end_time}");
            try
            {
                base.RefreshData();

                //Timerもリフレッシュする
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData restart timer");
                // Stopping and starting restarts the ten-minute countdown from now, so the next
                // start capture happens ten minutes into the new interval.
                _estimated_timer?.Stop();
                _estimated_timer?.Start();

                //获取当前
                GetEstimatedRuntime();
                // 终止数据赋值
                _win_estimated_runtime_end = _win_estimated_runtime;
                // GetEstimatedRuntime runs first, so the end values are the current readings. If
                // the registry value is absent, they repeat the last known readings instead.
                _ap_estimated_runtime_end = _ap_estimated_runtime;

                //状態終了/開始時刻の差で状態継続時間を出す
                _state_end_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                // Example: 10:00:00 to 10:07:30 is 7.5 minutes, which truncates to 7. From
                // 10:00:00 to 10:25:59 it is 25.98, which truncates to 25.
                int stateDuration = (int)(Convert.ToDateTime(_state_end_time) - Convert.ToDateTime(_state_start_time)).TotalMinutes;
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData _state_end_time:{_state_end_time} state_duration:{stateDuration}");

                // The end time becomes the next interval's start, so consecutive intervals share
                // their boundary.
                _state_start_time = _state_end_time;

                // An interval shorter than the timer period ends before the timer can store new
                // start values. The values left from the previous interval are therefore cleared
                // to 0 instead of being reported.
                if (stateDuration < 10)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData reset _win_estimated_runtime_start and _ap_estimated_runtime_start");
                    _win_estimated_runtime_start = 0;
                    _ap_estimated_runtime_start = 0;
                }
                
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"RefreshData has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData end");
        }

        /// <summary>
        /// 上報される行為: 
        /// Windowsの推定稼働時間　開始時
        /// </summary>
        public string WinEstimatedRuntimeStart
        {

            get
            {
                try
                {
                    // Unsupported plans report "0" whatever is stored. A failure in the plan check
                    // also ends in "0", through its own catch or this one.
                    return IfPowerPlanSupported() ? _win_estimated_runtime_start.ToString() : "0";
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"WinEstimatedRuntimeStart Getter has exception: {ex.Message}");
                }
                return "0";
            }
        }
        public string WinEstimatedRuntimeEnd
        {
            get
            {
                try
                {
                    //Windowsの推定稼働時間　終了時
                    return IfPowerPlanSupported() ? _win_estimated_runtime_end.ToString() : "0";
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"WinEstimatedRuntimeEnd Getter has exception: {ex.Message}");
                }
                return "0";
            }
        }
        public string ApEstimatedRuntimeStart
        {
            get
            {
                try
                {
                    //省電力ユーティリティ適用時の推定稼働時間　開始時
                    return IfPowerPlanSupported() ? _ap_estimated_runtime_start.ToString() : "0";
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"ApEstimatedRuntimeStart Getter has exception: {ex.Message}");
                }
                return "0";
            }
        }
        public string ApEstimatedRuntimeEnd
        {
            get
            {
                try
                {
                    //省電力ユーティリティ適用時の推定稼働時間　終了時
                    return IfPowerPlanSupported() ? _ap_estimated_runtime_end.ToString() : "0";
                   
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"ApEstimatedRuntimeEnd Getter has exception: {ex.Message}");
                }
                return "0";
            }
        }



        private void GetEstimatedRuntime()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetEstimatedRuntime begin");

            try
            {
                // When the PowerSavingMode entry is absent, nothing is read, and both raw readings
                // keep their earlier values.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed", "PowerSavingMode"))
                {
                    //Windowsの推定稼働時間（時間）
                    var xWinEstimatedRuntime_string = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\PowerSavingMode", "BeforeLifeTime")?.ToString();
                    // An empty or missing value leaves the previous Windows reading in place.
                    if (!string.IsNullOrEmpty(xWinEstimatedRuntime_string))
                    {
                        // int.Parse throws on non-integer text. The catch logs it, and the second
                        // value is then not read in this call.
                        _win_estimated_runtime = int.Parse(xWinEstimatedRuntime_string);
                        // The values -1 and -2 are stored as 0.
                        if ((_win_estimated_runtime == -1) || (_win_estimated_runtime == -2)) { _win_estimated_runtime = 0; }
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetEstimatedRuntime win_estimated_runtime:{_win_estimated_runtime}");

                    }

                    //省電力ユーティリティを適用した時の推定稼働時間（時間）
                    var xApEstimatedRuntime_string = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\PowerSavingMode", "EffectiveLifeTime")?.ToString();
                    if (!string.IsNullOrEmpty(xApEstimatedRuntime_string))
                    {
                        _ap_estimated_runtime = int.Parse(xApEstimatedRuntime_string);
                        // The same mapping of -1 and -2 to 0 applies to the second figure.
                        if ((_ap_estimated_runtime == -1) || (_ap_estimated_runtime == -2)) { _ap_estimated_runtime = 0; }

                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetEstimatedRuntime ap_estimated_runtime:{_ap_estimated_runtime}");
                 
                    }
                }   
            }

            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"GetEstimatedRuntime has exception: {ex.Message}");
            }


            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetEstimatedRuntime end");
        }




        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs apart from the
        /// thread that calls RefreshData.
        /// </summary>
        private void OnEstimatedTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnEstimatedTimerElapsed begin");

            try
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent stop timer");
                // Stopping first keeps the timer from firing again until a refresh or state change
                // restarts it.
                _estimated_timer?.Stop();

                //获取当前
                GetEstimatedRuntime();
                // 开始数据赋值
                _win_estimated_runtime_start = _win_estimated_runtime;
                // The reading taken ten minutes into the interval becomes the start values the
                // getters report.
                _ap_estimated_runtime_start = _ap_estimated_runtime;
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"OnEstimatedTimerElapsed has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnEstimatedTimerElapsed end");
        }


        //当【休息】【睡眠】【故障】【启动】【关机】【异常关机】等等状态发生变化时，本类的该函数会被调用。
        //处理【次の上報までの状態継続時間を再カウント】
        private void OnDataUpdateEvent()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent begin");
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent _state_start_time:{_state_start_time} _state_end_time:{_state_end_time}");

            try
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent restart timer");
                _estimated_timer?.Stop();
                _estimated_timer?.Start();

                //获取当前
                GetEstimatedRuntime();
                // 终止数据赋值
                _win_estimated_runtime_end = _win_estimated_runtime;
                _ap_estimated_runtime_end = _ap_estimated_runtime;

                //状態終了/開始時刻の差で状態継続時間を出す
                _state_end_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                // Whole minutes between the stored timestamps are truncated, for example 9 minutes
                // 59 seconds gives 9.
                int stateDuration = (int)(Convert.ToDateTime(_state_end_time) - Convert.ToDateTime(_state_start_time)).TotalMinutes;
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent _state_end_time:{_state_end_time} state_duration:{stateDuration}");

                _state_start_time = _state_end_time;

                // A state change within ten minutes of the last boundary comes before the timer's
                // capture, so the old start values are cleared.
                if (stateDuration < 10)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent reset _win_estimated_runtime_start and _ap_estimated_runtime_start");
                    _win_estimated_runtime_start = 0;
                    _ap_estimated_runtime_start = 0;
                }

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"OnDataUpdateEvent has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"OnDataUpdateEvent end");
        }

        //現在の電源プランが対象かどうか
        private bool IfPowerPlanSupported()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"IfPowerPlanSupported begin");

            var portSupported = false;
            try
            {
                var powerPlanName = CyviVio.StateBatteryApp.GetCurrentPowerPlanName();
                // This is an exact string comparison. Any other name, or a null from
                // GetCurrentPowerPlanName, leaves the result false.
                if ((powerPlanName == "ECO") || (powerPlanName == "バランス") || (powerPlanName == "標準"))
                {
                    portSupported = true;
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"IfPowerPlanSupported has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"IfPowerPlanSupported end,supported:{portSupported}");
            // Also false when reading the plan name throws.
            return portSupported;
        }

    }
}
