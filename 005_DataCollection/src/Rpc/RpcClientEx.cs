/*
 * Wraps an RpcClient bound to one endpoint, with a default endpoint string equal to the one
 * RpcService and RpcHelper start the server on. It offers a blocking request that forwards
 * progress data to an optional callback, and a Task-based variant that ignores progress. Both log
 * and swallow exceptions.
 */
using Evritra.Vantage;
using Evritra.Vantage.RpcCommon;
using Evritra.VantageService.Utilities;
using System;
using System.Text;
using System.Threading.Tasks;

namespace DataCollection.Rpc
{
    public class RpcClientEx
    {
        public RpcClient _rpcClient ;
        public RpcClientEx()
        {
            _rpcClient = new RpcClient("1B730CEB-F3EB-4A63-86F5-17FF8841F572");
        }
        public RpcClientEx(string endpoint)
        {
            _rpcClient = new RpcClient(endpoint);
        }
        /// <summary>
        /// Runs the blocking call on the thread pool. On an exception the task completes with null
        /// instead of faulting, whereas MakeRequest returns an empty string.
        /// </summary>
        public Task<string> MakeRequestAsync(string request)
        {
            return Task.Run(() =>
            {
                try
                {
                    var response = _rpcClient.MakeRequest(request, (process) =>
                    {
                        return RpcCallbackResult.Success;
                    }, () =>
                    {
                        return RpcCallbackResult.Success;
                    });

                    return response;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error(ex.ToString());
                    return null;
                }
            });
        }
        public string MakeRequest(string request, ImmediateResponse immediateResponse)
        {
            var response = string.Empty;
            try
            {
                // Each progress chunk goes to immediateResponse when one is given and is always
                // acknowledged with Success. null is passed as the second callback.
                response = _rpcClient.MakeRequest(request, data =>
                {
                    immediateResponse?.Invoke(data);
                    return RpcCallbackResult.Success;
                }, null);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.ToString());
            }
            return response;
        }
        public delegate void ImmediateResponse(string progressResponse);


        /// <summary>
        /// Decodes UTF-8 bytes. Null or empty input throws instead of producing an empty string.
        /// </summary>
        internal static string RetrieveString(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length == 0)
            {
                throw new ArgumentException("Value cannot be an empty collection.", "data");
            }
            return Encoding.UTF8.GetString(data);
        }


    }
}
