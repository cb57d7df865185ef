/*
 * Builds a per-app CPU usage report for the apps returned by GAAppCollection.Instance.GetOthers,
 * and callers use it through the static Instance. GetOthersName maps each app's name to its
 * cpu_usage_of_diff value in a dictionary, appends the current session id under "session_id", and
 * returns the dictionary wrapped in an anonymous object with the single property other_name.
 * Initialize and Finialize only wrap the base-class calls with begin and end log lines. Any
 * exception they raise is logged and swallowed, so startup or shutdown carries on.
 */
using DataCollection.Helper;
using PowerPredictLib.Processes;
using System;
using System.Collections.Generic;


namespace DataCollection.DataItems.Other_name
{
    public class OthersData : DataBase
    {
        public static OthersData Instance { get; } = new OthersData();
        

        //键
        public string key = "others";
        
        public OthersData()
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
                // A failure here is logged by the catch below, and Initialize still returns
                // normally.
                base.Initialize();//初始化需要上報の信息

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }

        /// <summary>
        /// アプリ終了時に,変数/imp,またはイベント登録/解除にて使用
        /// 上報の信息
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
        /// 获取其他上报的阈值app的app名和cpu使用率
        /// </summary>
        /// <returns>cpu使用率上报阈值以下app的名称和cpu使用率</returns>
        public object GetOthersName()
        {
            // The dictionary is created outside the try, so whatever was added before an exception
            // is still returned.
            Dictionary<string, object> othersInfo = new Dictionary<string, object>();
            try
            {

                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetOthersName  begin");
                // 从程序共通模块获取上报阈值以下app的cpu使用率和名称
                List<AllApp> others = GAAppCollection.Instance.GetOthers(); 
                // When GetOthers returns null, the report contains only the session id.
                if(others != null)
                {
                    foreach (var other in others)
                    {
                        // Dictionary.Add throws on a repeated key. Two apps with the same name,
                        // two with null names (both become ""), or an app named "session_id" end
                        // the loop early. The catch then returns the entries added so far, without
                        // session_id.
                        othersInfo.Add(((IApp)other).app_name ?? "", ((IApp)other).cpu_usage_of_diff);
                    }
                }
                
                //セッションID追加
                othersInfo.Add("session_id", SessionIdHelper.sessionId);
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetOthersName has exception: {e.Message}");
            }
            // This is reached on success and after a caught exception, so callers always get an
            // other_name object, possibly empty.
            return new { other_name = othersInfo };
        }


    }
}
