/*
 * Holds the display-size string reported for the machine, and callers use it through the static
 * Instance. Initialize fetches the value once through DataProviderHelper.RequestData with "sku_hw"
 * and "get_screen_size" and caches it. UpdateDisplaySize lets other code replace the cache later,
 * and DisplaySize returns whatever was stored last. Finialize only calls the base class. Failures
 * are logged and leave the previous value, which is initially empty.
 */
using System;

namespace DataCollection.DataItems.Sku_hw
{
    /// <summary>
    /// 上报的機器の画面サイズ
    /// </summary>
    public class DisplaySizeData : DataBase
    {
        public static DisplaySizeData Instance { get; } = new DisplaySizeData();
        /// <summary>
        /// Empty until Initialize succeeds or UpdateDisplaySize is called.
        /// </summary>
        string _report_display_size = string.Empty;

        private DisplaySizeData()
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

                //初始化需要上报の“機器の画面サイズ”
                _report_display_size = GetDisplaySize();
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }

        /// <summary>
        /// アプリ終了時に,変数/imp,またはイベント登録/解除にて使用
        /// 上報の“機器の画面サイズ”
        /// </summary>
        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Finialize has exception: {ex.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Finialize end");
        }


        /// <summary>
        /// 上報される行為: 機器画面の大きさ（モニターサイズ）
        /// </summary>
        public string DisplaySize
        {
            // There is no fetch here, so the getter reflects the last Initialize or
            // UpdateDisplaySize.
            get { return _report_display_size; }
        }


        public void UpdateDisplaySize(string displaySize)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"UpdateDisplaySize begin, displaySize：{displaySize}");

            var retValue = string.Empty;
            try
            {
                // The value is stored as given with no checks. A null or empty argument replaces
                // the earlier size.
                _report_display_size = displaySize;
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"UpdateDisplaySize has exception: {ex.Message}");
            }
    
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"UpdateDisplaySize end");
        }

        /// <summary>
        /// Public so the size can be fetched afresh. It returns the result without writing it to
        /// _report_display_size.
        /// </summary>
        public string GetDisplaySize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetDisplaySize begin");

            var retValue = string.Empty;
            try
            {
                retValue = DataCollection.DataProviderHelper.Instance.RequestData("sku_hw", "get_screen_size");
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"GetDisplaySize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetDisplaySize end, retValue:{retValue}");
            // Empty string when RequestData throws.
            return retValue;
        }

    }
}
