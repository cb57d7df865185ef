/*
 * Coordinates the data collection items: it starts and stops the RPC and power prediction helpers
 * and drives each data item singleton through initialize, watch, unwatch, refresh and finalize.
 * Item setup runs from the RpcHelper.OnRpcConnected handler, not from Initialize directly. That
 * handler pre-initializes configuration and state time, initializes the items, then unwatches and
 * rewatches them. Finialize shuts RPC down and then unwatches and finalizes the items. Each
 * lifecycle method wraps its whole list in one try block, so an exception stops the rest of that
 * list and is only logged, and report listeners attach to the static DataBase report event.
 */
using DataCollection.DataItems.Battery_health;
using DataCollection.DataItems.Predicted_time;
using DataCollection.DataItems.Sku_hw;
using DataCollection.DataItems.Sku_sw;
using DataCollection.DataItems.State_battery_app;
using DataCollection.DataItems.State_other1;
using DataCollection.DataItems.State_overall;
using DataCollection.DataItems.Usage_situation_1;
using DataCollection.Helper;
using System;
using System.Threading;

namespace DataCollection
{
    public class SettingsDataHelper : DataBase
    {
        /// <summary>
        /// Created once at type initialization; the private constructor keeps this the only
        /// instance.
        /// </summary>
        public static SettingsDataHelper Instance { get; } = new SettingsDataHelper();
        /// <summary>
        /// Created in the signaled state, so waits on it pass until some code resets it; the public
        /// setter allows the event itself to be swapped.
        /// </summary>
        public static ManualResetEvent BlockDataUpdate { get; set; } = new ManualResetEvent(true);

        private SettingsDataHelper()
        {

        }

        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "Initialize begin");

            try
            {
                // Base setup runs first; if it throws, the RPC subscription and helper startup
                // below are all skipped.
                base.Initialize();
                // Attached before RpcHelper is initialized and run on every connection event, so
                // each reconnect repeats the full item setup. Calling UnWatchDataItems before
                // WatchDataItems clears watches from an earlier connection before new ones are
                // made.
                Rpc.RpcHelper.OnRpcConnected += () =>
                {
                    PreInitializeDataItems();
                    InitializeDataItems();
                    UnWatchDataItems();
                    WatchDataItems();
                };
                // If this throws, PowerPredictHelper is never initialized, although the connection
                // handler above is already attached.
                Rpc.RpcHelper.Instance.Initialize();
                PowerPredictHelper.Instance.Initialize();
            }
            catch (Exception e)
            {
                // Only the message is logged; Initialize never throws to its caller.
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "Initialize end");
        }
        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "Finialize begin");

            try
            {
                // Teardown order is base, then RPC, then unwatch, then finalize items. An
                // exception in base.Finialize or RpcHelper.Finialize skips the item teardown
                // entirely.
                base.Finialize();
                Rpc.RpcHelper.Instance.Finialize();

                // Watches are removed before items are finalized, the reverse of setup, where
                // items are initialized before they are watched.
                UnWatchDataItems();
                UnInitializeDataItems();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "Finialize end");
        }
        /// <summary>
        /// Runs inside the connection handler ahead of InitializeDataItems, so the registry
        /// configuration and StateTimeData are set up before the other items start. StateTimeData
        /// is initialized only here, though the watch, unwatch, refresh and finalize lists all
        /// include it.
        /// </summary>
        public void PreInitializeDataItems()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "PreInitializeDataItems begin");
            try
            {
                // If the registry configuration throws, StateTimeData is not initialized.
                // InitializeDataItems still runs afterwards because the exception is caught here.
                RegisryConfigHelper.Instance.Initialize();
                StateTimeData.Instance.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "PreInitializeDataItems has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "PreInitializeDataItems end");
        }
        /// <summary>
        /// Calls Initialize on each item in a fixed order. If one item throws, every item after it
        /// stays uninitialized until the next connection event. For example, a failure in CpuData
        /// leaves PhysicalMemoryData through SsdHddAccessRateData untouched, while WatchDataItems
        /// still runs on all of its items afterwards.
        /// </summary>
        public void InitializeDataItems()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "InitializeDataItems begin");
            try
            {
                SystemFamilyData.Instance.Initialize();
                ProductNameData.Instance.Initialize();
                SkuNameData.Instance.Initialize();
                CpuData.Instance.Initialize();
                PhysicalMemoryData.Instance.Initialize();
                DisplaySizeData.Instance.Initialize();
                BatteryDesigncapacityData.Instance.Initialize();

                OsVersionData.Instance.Initialize();
                PreloadVersionData.Instance.Initialize();
                AppNameData.Instance.Initialize();
                AppVersionData.Instance.Initialize();
                MeasurementReasonData.Instance.Initialize();
                MeasurementVersionData.Instance.Initialize();

                ACDCData.Instance.Initialize();
                PowerSuspendData.Instance.Initialize();
                EnergySaverData.Instance.Initialize();
                MovieFlagData.Instance.Initialize();
                UsageLocationData.Instance.Initialize();
                // MaxInputDelaySumData is initialized, refreshed and finalized here but has no
                // WatchData or UnWatchData call in this class.
                MaxInputDelaySumData.Instance.Initialize();

                EcoModeData.Instance.Initialize();
                LongBatteryAlsData.Instance.Initialize();
                LongbatteryScheduleData.Instance.Initialize();
                SmartStandyModeData.Instance.Initialize();
                SmartChargeModeData.Instance.Initialize();
                SmartChargeWeekData.Instance.Initialize();
                SmartChargeScheduleData.Instance.Initialize();

                AlsData.Instance.Initialize();
                CameraData.Instance.Initialize();
                SecondDisplayData.Instance.Initialize();
                HpdData.Instance.Initialize();

                ChargePercentData.Instance.Initialize();
                EnergyConsumptionData.Instance.Initialize();
                EstimatedRuntimeData.Instance.Initialize();
                ConstantKData.Instance.Initialize();

                BatteryFullChargedCapacityData.Instance.Initialize();
                BatteryCycleCountData.Instance.Initialize();

                StateCountData.Instance.Initialize();
                LcdBrightnessData.Instance.Initialize();
                PowerBlackoutTimeAcData.Instance.Initialize();
                PowerBlackoutTimeDcData.Instance.Initialize();
                PowerSuspendTimeAcData.Instance.Initialize();
                PowerSuspendTimeDcData.Instance.Initialize();
                // These four rate items are likewise initialized, refreshed and finalized but not
                // watched or unwatched here.
                UsbAccessRateData.Instance.Initialize();
                WiredReceivedRate.Instance.Initialize();
                WirelessReceivedRateData.Instance.Initialize();
                SsdHddAccessRateData.Instance.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "InitializeDataItems has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "InitializeDataItems end");
        }

        /// <summary>
        /// Runs after InitializeDataItems in the connection handler, and its list matches
        /// UnWatchDataItems item for item. An exception partway through leaves the later items
        /// unwatched until the next connection.
        /// </summary>
        public void WatchDataItems()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "WatchDataItems begin");
            try
            {
                SystemFamilyData.Instance.WatchData();
                ProductNameData.Instance.WatchData();
                SkuNameData.Instance.WatchData();
                CpuData.Instance.WatchData();
                PhysicalMemoryData.Instance.WatchData();
                DisplaySizeData.Instance.WatchData();
                BatteryDesigncapacityData.Instance.WatchData();

                OsVersionData.Instance.WatchData();
                PreloadVersionData.Instance.WatchData();
                AppNameData.Instance.WatchData();
                AppVersionData.Instance.WatchData();
                MeasurementReasonData.Instance.WatchData();
                MeasurementVersionData.Instance.WatchData();

                ACDCData.Instance.WatchData();
                PowerSuspendData.Instance.WatchData();
                EnergySaverData.Instance.WatchData();
                MovieFlagData.Instance.WatchData();
                UsageLocationData.Instance.WatchData();

                EcoModeData.Instance.WatchData();
                LongBatteryAlsData.Instance.WatchData();
                LongbatteryScheduleData.Instance.WatchData();
                SmartStandyModeData.Instance.WatchData();
                SmartChargeModeData.Instance.WatchData();
                SmartChargeWeekData.Instance.WatchData();
                SmartChargeScheduleData.Instance.WatchData();

                AlsData.Instance.WatchData();
                CameraData.Instance.WatchData();
                SecondDisplayData.Instance.WatchData();
                HpdData.Instance.WatchData();

                ChargePercentData.Instance.WatchData();
                EnergyConsumptionData.Instance.WatchData();
                EstimatedRuntimeData.Instance.WatchData();
                ConstantKData.Instance.WatchData();

                BatteryFullChargedCapacityData.Instance.WatchData();
                BatteryCycleCountData.Instance.WatchData();

                StateCountData.Instance.WatchData();
                // StateTimeData gets its Initialize from PreInitializeDataItems, not from
                // InitializeDataItems.
                StateTimeData.Instance.WatchData();
                LcdBrightnessData.Instance.WatchData();
                PowerBlackoutTimeAcData.Instance.WatchData();
                PowerBlackoutTimeDcData.Instance.WatchData();
                PowerSuspendTimeAcData.Instance.WatchData();
                PowerSuspendTimeDcData.Instance.WatchData();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "WatchDataItems has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "WatchDataItems end");
        }
        /// <summary>
        /// Runs both on each connection before rewatching and from Finialize. A throw partway
        /// through leaves the later items still watched.
        /// </summary>
        public void UnWatchDataItems()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "UnWatchDataItems begin");
            try
            {
                SystemFamilyData.Instance.UnWatchData();
                ProductNameData.Instance.UnWatchData();
                SkuNameData.Instance.UnWatchData();
                CpuData.Instance.UnWatchData();
                PhysicalMemoryData.Instance.UnWatchData();
                DisplaySizeData.Instance.UnWatchData();
                BatteryDesigncapacityData.Instance.UnWatchData();

                OsVersionData.Instance.UnWatchData();
                PreloadVersionData.Instance.UnWatchData();
                AppNameData.Instance.UnWatchData();
                AppVersionData.Instance.UnWatchData();
                MeasurementReasonData.Instance.UnWatchData();
                MeasurementVersionData.Instance.UnWatchData();

                ACDCData.Instance.UnWatchData();
                PowerSuspendData.Instance.UnWatchData();
                EnergySaverData.Instance.UnWatchData();
                MovieFlagData.Instance.UnWatchData();
                UsageLocationData.Instance.UnWatchData();

                EcoModeData.Instance.UnWatchData();
                LongBatteryAlsData.Instance.UnWatchData();
                LongbatteryScheduleData.Instance.UnWatchData();
                SmartStandyModeData.Instance.UnWatchData();
                SmartChargeModeData.Instance.UnWatchData();
                SmartChargeWeekData.Instance.UnWatchData();
                SmartChargeScheduleData.Instance.UnWatchData();

                AlsData.Instance.UnWatchData();
                CameraData.Instance.UnWatchData();
                SecondDisplayData.Instance.UnWatchData();
                HpdData.Instance.UnWatchData();

                ChargePercentData.Instance.UnWatchData();
                EnergyConsumptionData.Instance.UnWatchData();
                EstimatedRuntimeData.Instance.UnWatchData();
                ConstantKData.Instance.UnWatchData();

                BatteryFullChargedCapacityData.Instance.UnWatchData();
                BatteryCycleCountData.Instance.UnWatchData();

                StateCountData.Instance.UnWatchData();
                StateTimeData.Instance.UnWatchData();
                LcdBrightnessData.Instance.UnWatchData();
                PowerBlackoutTimeAcData.Instance.UnWatchData();
                PowerBlackoutTimeDcData.Instance.UnWatchData();
                PowerSuspendTimeAcData.Instance.UnWatchData();
                PowerSuspendTimeDcData.Instance.UnWatchData();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "UnWatchDataItems has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "UnWatchDataItems end");
        }
        /// <summary>
        /// Finalizes the same items as InitializeDataItems in the same order, plus StateTimeData.
        /// RegisryConfigHelper from PreInitializeDataItems has no matching call here.
        /// </summary>
        public void UnInitializeDataItems()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "UnInitializeDataItems begin");
            try
            {
                // A throw from any item skips the finalize calls for every item listed after it.
                SystemFamilyData.Instance.Finialize();
                ProductNameData.Instance.Finialize();
                SkuNameData.Instance.Finialize();
                CpuData.Instance.Finialize();
                PhysicalMemoryData.Instance.Finialize();
                DisplaySizeData.Instance.Finialize();
                BatteryDesigncapacityData.Instance.Finialize();

                OsVersionData.Instance.Finialize();
                PreloadVersionData.Instance.Finialize();
                AppNameData.Instance.Finialize();
                AppVersionData.Instance.Finialize();
                MeasurementReasonData.Instance.Finialize();
                MeasurementVersionData.Instance.Finialize();

                ACDCData.Instance.Finialize();
                PowerSuspendData.Instance.Finialize();
                EnergySaverData.Instance.Finialize();
                MovieFlagData.Instance.Finialize();
                UsageLocationData.Instance.Finialize();
                MaxInputDelaySumData.Instance.Finialize();

                EcoModeData.Instance.Finialize();
                LongBatteryAlsData.Instance.Finialize();
                LongbatteryScheduleData.Instance.Finialize();
                SmartStandyModeData.Instance.Finialize();
                SmartChargeModeData.Instance.Finialize();
                SmartChargeWeekData.Instance.Finialize();
                SmartChargeScheduleData.Instance.Finialize();

                AlsData.Instance.Finialize();
                CameraData.Instance.Finialize();
                SecondDisplayData.Instance.Finialize();
                HpdData.Instance.Finialize();

                ChargePercentData.Instance.Finialize();
                EnergyConsumptionData.Instance.Finialize();
                EstimatedRuntimeData.Instance.Finialize();
                ConstantKData.Instance.Finialize();

                BatteryFullChargedCapacityData.Instance.Finialize();
                BatteryCycleCountData.Instance.Finialize();

                StateCountData.Instance.Finialize();
                StateTimeData.Instance.Finialize();
                LcdBrightnessData.Instance.Finialize();
                PowerBlackoutTimeAcData.Instance.Finialize();
                PowerBlackoutTimeDcData.Instance.Finialize();
                PowerSuspendTimeAcData.Instance.Finialize();
                PowerSuspendTimeDcData.Instance.Finialize();
                UsbAccessRateData.Instance.Finialize();
                WiredReceivedRate.Instance.Finialize();
                WirelessReceivedRateData.Instance.Finialize();
                SsdHddAccessRateData.Instance.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "UnInitializeDataItems has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "UnInitializeDataItems end");
        }

        /// <summary>
        /// Nothing in this class calls it. It has the broadest list, including
        /// DurationAfterResumeData and FirstAfterResumeData, which no other method here
        /// initializes, watches or finalizes.
        /// </summary>
        public void RefreshDataItems()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "RefreshDataItems begin");
            try
            {
                SystemFamilyData.Instance.RefreshData();
                ProductNameData.Instance.RefreshData();
                SkuNameData.Instance.RefreshData();
                CpuData.Instance.RefreshData();
                PhysicalMemoryData.Instance.RefreshData();
                DisplaySizeData.Instance.RefreshData();
                BatteryDesigncapacityData.Instance.RefreshData();

                OsVersionData.Instance.RefreshData();
                PreloadVersionData.Instance.RefreshData();
                AppNameData.Instance.RefreshData();
                AppVersionData.Instance.RefreshData();
                MeasurementReasonData.Instance.RefreshData();
                MeasurementVersionData.Instance.RefreshData();

                ACDCData.Instance.RefreshData();
                PowerSuspendData.Instance.RefreshData();
                EnergySaverData.Instance.RefreshData();
                MovieFlagData.Instance.RefreshData();
                UsageLocationData.Instance.RefreshData();
                DurationAfterResumeData.Instance.RefreshData();
                FirstAfterResumeData.Instance.RefreshData();
                MaxInputDelaySumData.Instance.RefreshData();

                EcoModeData.Instance.RefreshData();
                LongBatteryAlsData.Instance.RefreshData();
                LongbatteryScheduleData.Instance.RefreshData();
                SmartStandyModeData.Instance.RefreshData();
                SmartChargeModeData.Instance.RefreshData();
                SmartChargeWeekData.Instance.RefreshData();
                SmartChargeScheduleData.Instance.RefreshData();

                AlsData.Instance.RefreshData();
                CameraData.Instance.RefreshData();
                SecondDisplayData.Instance.RefreshData();
                HpdData.Instance.RefreshData();

                ChargePercentData.Instance.RefreshData();
                EnergyConsumptionData.Instance.RefreshData();
                EstimatedRuntimeData.Instance.RefreshData();
                ConstantKData.Instance.RefreshData();

                BatteryFullChargedCapacityData.Instance.RefreshData();
                BatteryCycleCountData.Instance.RefreshData();

                StateCountData.Instance.RefreshData();
                StateTimeData.Instance.RefreshData();
                LcdBrightnessData.Instance.RefreshData();
                PowerBlackoutTimeAcData.Instance.RefreshData();
                PowerBlackoutTimeDcData.Instance.RefreshData();
                PowerSuspendTimeAcData.Instance.RefreshData();
                PowerSuspendTimeDcData.Instance.RefreshData();
                UsbAccessRateData.Instance.RefreshData();
                WiredReceivedRate.Instance.RefreshData();
                WirelessReceivedRateData.Instance.RefreshData();
                SsdHddAccessRateData.Instance.RefreshData();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "RefreshDataItems has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "RefreshDataItems end");
        }

        public override bool AllowToChange()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "AllowToChange begin");
            // Starts true and is narrowed with &=, so it ends false only when PowerSuspendData
            // refuses.
            bool bRet = true;
            try
            {
                // The value returned by the base check is not combined into bRet.
                base.AllowToChange();
                // Example: PowerSuspendData answers false, so bRet becomes true & false = false.
                // If it throws instead, bRet keeps true and the method reports allowed after
                // logging the error.
                bRet &= PowerSuspendData.Instance.AllowToChange();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "AllowToChange has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, string.Format("AllowToChange end, allowed:{0}", bRet));
            return bRet;
        }

        /// <summary>
        /// The event is static on DataBase, so this subscription is not tied to this instance.
        /// Adding the same delegate twice makes it run twice per report.
        /// </summary>
        public void RegisterReport(OnDataReportDelegate onReport)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "RegisterReport begin");
            try
            {
                DataBase.OnDataReportEvent += onReport;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "RegisterReport has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "RegisterReport end");
        }
        /// <summary>
        /// Pass the same delegate that was given to RegisterReport so that listener stops receiving
        /// reports from the static event.
        /// </summary>
        public void UnRegisterReport(OnDataReportDelegate onReport)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "UnRegisterReport begin");
            try
            {
                DataBase.OnDataReportEvent -= onReport;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "UnRegisterReport has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "UnRegisterReport end");
        }
    }
}
