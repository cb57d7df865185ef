/*
 * Caches the system family string from HardwareInfo.GetSystemFamily and reports it, and callers
 * use it through the static Instance. Initialize reads the value once and stores it. The
 * SystemFamily property returns the stored string. Finialize only calls the base class between log
 * lines. A failed read is logged and leaves the value empty.
 */
using CyviVio.SKU;
using System;

namespace DataCollection.DataItems.Sku_hw
{
    /// <summary>
    /// 上報の機器の系列名
    /// </summary>
    public class SystemFamilyData : DataBase
    {
        public static SystemFamilyData Instance { get; } = new SystemFamilyData();
        /// <summary>
        /// Empty until Initialize succeeds, and nothing in this class refreshes it.
        /// </summary>
        string _report_system_family = string.Empty;

        private SystemFamilyData()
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

                //初始化需要上報の“機器の系列名”
                _report_system_family = HardwareInfo.GetSystemFamily();

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }

        /// <summary>
        /// アプリ終了時に,変数/imp,またはイベント登録/解除にて使用
        /// 上報の“系列名”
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
        /// 上報される行為: 機器の系列名 
        /// </summary>
        public string SystemFamily
        {
            // Returns the string cached at Initialize. It may be null if GetSystemFamily returned
            // null.
            get { return _report_system_family; }
        }
    }
}
