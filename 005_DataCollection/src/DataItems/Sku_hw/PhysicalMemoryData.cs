/*
 * Caches the machine's installed physical memory and reports it as text, and callers use it
 * through the static Instance. Initialize reads HardwareInfo.GetPhysicalMemory once and stores its
 * ToString result. The PhysicalMemory property returns that cached text. Finialize only calls the
 * base class. If the read throws, the value stays empty.
 */
using CyviVio.SKU;
using System;

namespace DataCollection.DataItems.Sku_hw
{
    /// <summary>
    /// 上報の実装メモリ量
    /// </summary>
    public class PhysicalMemoryData : DataBase
    {
        public static PhysicalMemoryData Instance { get; } = new PhysicalMemoryData();
        /// <summary>
        /// Empty until Initialize succeeds, and nothing in this class refreshes it later.
        /// </summary>
        string _report_physical_memory = string.Empty;

        private PhysicalMemoryData()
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

                //初始化需要上报の“実装メモリ量」”
                _report_physical_memory = HardwareInfo.GetPhysicalMemory().ToString();

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }    

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }

        /// <summary>
        /// アプリ終了時に,変数/imp,またはイベント登録/解除にて使用
        /// 上報の“実装メモリ量”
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
        /// 上報される行為: 実装メモリ容量
        /// </summary>
        public string PhysicalMemory
        {
            // Returns the cached text without a new hardware read.
            get { return _report_physical_memory; }
        }

    }
}
