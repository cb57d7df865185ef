/*
 * Serves incoming RPC requests. MessageDispacher parses the request JSON, picks a handler by
 * contract (sku_hw, usage_situation_1, state_other1 or app), passes it the command and payload,
 * and serializes the handler's Response as the reply. An exception while parsing or handling
 * becomes an immediate error Response that carries the exception's HResult. RpcRequest is a
 * separate data-contract shape with lower-case contract, command and payload members.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using Logging;
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;

namespace DataCollection.Rpc
{
    public class MessageDispacher : IDisposable
    {
        /// <summary>
        /// Both values come from the constructor and are not changed afterwards.
        /// </summary>
        private readonly uint _requestPid;
        private readonly ManualResetEventSlim _requestCancelEvent;
        private Request _request;

        public MessageDispacher(ManualResetEventSlim manualResetEvent, uint requestPid)
        {
            _requestCancelEvent = manualResetEvent;
            _requestPid = requestPid;
        }

        /// <summary>
        /// Always returns true; the outcome is carried in response. response stays null when the
        /// contract is unknown or when the handler returns null.
        /// </summary>
        public bool RequestMade(string request, out string response)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            response = null;
            Response responseFinal = null;
            try
            {
                _request = Serialization<Request>.FromJson(request);
                // Requests on the app contract are not logged here; every other contract is
                // logged.
                if (_request.Contract != Constants.CONTRACT_APP)
                {
                    Logger.Log(Logger.LogSeverity.Info, $"RequestMade Contract: {_request.Contract}");
                }
                switch (_request.Contract)
                {
                    case Constants.CONTRACT_SKU_HW:
                        {
                            responseFinal = Handler.SkuHwHandler.HandleCommand(_request.Command, _request.Payload);
                            break;
                        }
                    case Constants.CONTRACT_USAGE_SITUATION_1:
                        {
                            responseFinal = Handler.UsageSituation1Handler.HandleCommand(_request.Command, _request.Payload);
                            break;
                        }
                    case Constants.CONTRACT_STATE_OTHER1:
                        {
                            responseFinal = Handler.StateOther1Handler.HandleCommand(_request.Command, _request.Payload);
                            break;
                        }
                    case Constants.CONTRACT_APP:
                        {
                            responseFinal = Handler.AppHandler.HandleCommand(_request.Command, _request.Payload);
                            break;
                        }
                    // An unknown contract is only logged as a warning, and responseFinal stays
                    // null.
                    default:
                        Logger.Log(Logger.LogSeverity.Warning, $"RequestMade unkown Contract: {_request.Contract}");
                        break;
                }
            }
            catch (Exception exception)
            {

                Logger.Log(Logger.LogSeverity.Error, $"RequestMade has exception: {exception.Message}");
                // ErrorDesc uses the inner exception's message when there is one, otherwise the
                // outer message. Payload is left null.
                var errorResponse = new Response()
                {
                    ErrorCode = exception.HResult,
                    ErrorDesc = (exception.InnerException == null) ? exception.Message : exception.InnerException.Message,
                    Payload = null,
                    Type = ResponseType.Immediate,
                };

                response = errorResponse.ToJson();
            }

            // responseFinal is set only when a handler returns normally, so this never overwrites
            // the error reply built in the catch block.
            if (responseFinal != null)
            {
                response = responseFinal.ToJson();
            }

            stopwatch.Stop();
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Members are serialized under the lower-case names given in the DataMember attributes.
    /// </summary>
    [DataContract]
    public sealed class RpcRequest
    {
        /// <summary>
        /// These empty-string defaults apply only when this constructor runs.
        /// DataContractSerializer does not call constructors when deserializing, so members missing
        /// from the input stay null.
        /// </summary>
        public RpcRequest()
        {
            contract = "";
            command = "";
            payload = "";
        }
        [DataMember(Name = "contract")]
        public string contract { get; set; }
        [DataMember(Name = "command")]
        public string command { get; set; }
        [DataMember(Name = "payload")]
        public string payload { get; set; }
    }
}
