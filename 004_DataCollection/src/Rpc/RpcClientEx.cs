/*
 * A thin wrapper over RpcClient that is bound to a fixed server endpoint. It offers an async call
 * run on the thread pool and a blocking call that forwards progress messages to an optional
 * ImmediateResponse callback. Both calls log exceptions instead of throwing them.
 */
using Evritra.Vantage.RpcClient;
using Evritra.Vantage.RpcCommon;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.Text;
using System.Threading.Tasks;

namespace DataCollection.Rpc
{
    public class RpcClientEx
    {
        public RpcClient _rpcClient;
        /// <summary>
        /// Holds the same value as Constants.RPC_ENDPOINT_GUID. It is read only in the constructor,
        /// so changing it later does not affect _rpcClient.
        /// </summary>
        public string serverPoint = @"1B730CEB-F3EB-4A63-86F5-17FF8841F572";
        public RpcClientEx()
        {
            _rpcClient = new RpcClient(serverPoint);
        }

        public Task<string> MakeRequestAsync(string request)
        {
            // Both callbacks always return Continue. If the call throws, the task finishes with a
            // null result instead of faulting.
            return Task.Run(() =>
            {
                try
                {
                    return _rpcClient.MakeRequest(request,
                        progress =>
                        {
                            return RpcCallbackResult.Continue;
                        },
                        () => {
                            return RpcCallbackResult.Continue;
                        });
                }
                catch (Exception e)
                {
                    Logger.Error(e.ToString());
                }
                return null;
            });
        }

        public string MakeRequest(string request, ImmediateResponse immediateResponse)
        {
            // This empty string is returned unchanged when MakeRequest throws, so callers see an
            // empty string on failure.
            string responseFinal = string.Empty;
            try
            {
                // Each progress message is passed to immediateResponse when one was given, and the
                // call always continues. The third callback is null here.
                responseFinal = _rpcClient.MakeRequest(request, progress =>
                {
                    if (immediateResponse != null)
                    {
                        immediateResponse(progress);
                    }
                    return RpcCallbackResult.Continue;
                }, null);
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
            return responseFinal;
        }

        static string RetrieveString(byte[] data)
        {
            // Null and zero-length input are rejected before the bytes are decoded as UTF-8.
            if (data == null) throw new ArgumentNullException("data");
            if (data.Length == 0) throw new ArgumentException("Value cannot be an empty collection.", "data");

            return Encoding.UTF8.GetString(data);
        }
    }
}
