/*
 * Reads a per-model coefficient from the registry once, at Initialize, and exposes it as the
 * string ConstantK. GetConstantK first reads the machine's ProductName value. If a Coefficient
 * entry exists under the power-saving-mode key, it then reads the value named after that product
 * from the Coefficient subkey. Any exception is logged, and the result stays at its empty default.
 */
using Microsoft.Win32;
using CyviVio.Utils;
using System;

namespace DataCollection.DataItems.Predicted_time
{
    /// <summary>
    /// 上報の定数K
    /// </summary>
    public class ConstantKData : DataBase
    {
        public static ConstantKData Instance { get; } = new ConstantKData();
        string _constant_k = string.Empty;

        private ConstantKData()
        { }

        /// <summary>
        /// 初始化，其中包含了初始化具体每个数据的操作。
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize begin");
            
            try
            {
                base.Initialize();

                // The value is read only here and stays the same until Initialize runs again.
                _constant_k = GetConstantK();
                
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }
    
        /// <summary>
        /// 上報される行為: 定数K
        /// </summary>
        public string ConstantK
        {
    
            get
            {
                // Returns the cached lookup. It is empty when the lookup failed or the entry was
                // absent. It is null if GetRegKeyValue returned null for the product value,
                // because ?.ToString() then yields null.
                return _constant_k;
            }
        }

        private string GetConstantK()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetConstantK begin");

            var constantK = string.Empty;
            try
            {
                //get product name
                var productName = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\\NEC\\MachineInfo", "ProductName")?.ToString();

                //定数K
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\PowerSavingMode", "Coefficient"))
                {
                    // The product name picks which value under the Coefficient key is read, so
                    // each model has its own constant.
                    constantK = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\NEC\NPSpeed\PowerSavingMode\Coefficient", productName)?.ToString();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"GetConstantK has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetConstantK end, constantK:{constantK}");
            // Returns the empty string when an exception occurred before assignment.
            return constantK;
        }
    }
}
