using System;
using Evritra.Vantage.RpcCommon;
using Evritra.VantageService.Addin;
using Evritra.VantageService.ConfigService;
using Evritra.VantageService.ContractHandler.Certhash;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService
{
    /// <summary>
    /// The core service: registers the installed add-ins for events, answers the service's own
    /// contracts on its RPC endpoint, and keeps the remote config loaded and refreshed.
    /// </summary>
    public class VantageService
    {
        private RpcPipeListener _listener;

        /// <summary>
        /// Blocks until the config is loaded, which may take a download when there is no cache.
        /// </summary>
        public void Start(string endpoint)
        {
            LogUtil.Logger.Info("VantageService starting on " + endpoint);
            AddinRegistrationHelper.RegisterAddins();
            _listener = RpcPipe.Listen(endpoint, RequestMade);
            if (_listener == null)
            {
                LogUtil.Logger.Error("RPC endpoint already in use: " + endpoint);
            }

            // The first use loads the cached config or downloads it, then starts the refresh thread.
            var features = VantageConfigService.Instance.Features;
            LogUtil.Logger.Info("VantageService started, features on: " + (features == null ? 0 : features.Count));
        }

        public void Stop()
        {
            _listener?.Dispose();
            _listener = null;
            LogUtil.Logger.Info("VantageService stopped");
        }

        /// <summary>
        /// Every request gets a JSON response: the handler's, a 404 for an unknown contract or
        /// command, or the exception's code and message.
        /// </summary>
        private bool RequestMade(string request, out string response, uint clientPid)
        {
            Response result;
            try
            {
                var req = Serialization<Request>.FromJson(request);
                result = Dispatch(req) ?? new Response
                {
                    ErrorCode = 404,
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    Type = ResponseType.Sync
                };
            }
            catch (Exception e)
            {
                result = new Response { ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.EXCEPTION };
            }

            response = result.ToJson();
            return true;
        }

        private static Response Dispatch(Request req)
        {
            switch (req.Contract)
            {
                case CerthashResponder.Contract:
                    return CerthashResponder.HandleContract(req.Command, req.Payload);
                default:
                    return null;
            }
        }
    }
}
