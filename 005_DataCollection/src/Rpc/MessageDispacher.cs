/*
 * Serves the RPC server side of the data collection service: HeartBeat answers liveness probes and
 * reports cancellation through the shared event, and RequestMade turns one JSON request into one
 * JSON response. RequestMade parses the text into a Request, picks a handler by its Contract
 * string and passes the Command and Payload through. It then serialises whatever Response comes
 * back. Parse and handler failures become an EXCEPTION response instead of propagating, and the
 * method returns true in every case.
 */
using Evritra.Vantage.RpcCommon;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace DataCollection.Rpc
{
    class MessageDispacher : IDisposable
    {
        private readonly uint _requestPid;
        /// <summary>
        /// The creator supplies this event and signals it to ask for cancellation; this class only
        /// polls it.
        /// </summary>
        private readonly ManualResetEventSlim _requestCancelEvent;

        /// <summary>
        /// Set on each RequestMade call to the request just parsed, so it holds the most recent
        /// one.
        /// </summary>
        private Request _request;
        public MessageDispacher(ManualResetEventSlim manualResetEvent, uint requestPid)
        {
            _requestCancelEvent = manualResetEvent;
            _requestPid = requestPid;
        }

        /// <summary>
        /// Maintain heartbeat to tell rpc client that our service was alived
        /// </summary>
        /// <returns></returns>
        public RpcCallbackResult HeartBeat()
        {
            // Starts as cancel so that an exception from MakeHeartBeat still yields a cancel
            // result.
            var result = RpcCallbackResult.REMOTE_RPC_OPERATION_CANCEL;
            try
            {
                result = Evritra.Vantage.RpcServer.MakeHeartBeat();
                // A zero timeout polls without blocking; once the event is set, every heartbeat
                // reports cancel even if MakeHeartBeat succeeded.
                if (_requestCancelEvent.Wait(0))
                {
                    result = RpcCallbackResult.REMOTE_RPC_OPERATION_CANCEL;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("ReportProgress Failed, message:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle rpc client's request message
        /// </summary>
        /// <param name="request">request message</param>
        /// <param name="response">response message</param>
        /// <returns>message process result</returns>
        public bool RequestMade(string request, out string response)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "RequestMade begin");

            var watch = new Stopwatch();
            watch.Start();
            // With an unknown contract or a handler that returns null, response stays null while
            // the method still returns true.
            response = null;
            Response resp = null;
            try
            {
                _request = Evritra.VantageService.Utilities.SerializeUtil.Serialization<Request>.FromJson(request);

                // Matching is exact and case-sensitive, so "reconnect" falls through to the
                // default branch.
                switch (_request.Contract)
                {
                    case "ReConnect":
                        resp = Handler.ReConnectHandler.HandleCommand(_request.Command, _request.Payload);
                        break;
                    case "DataChange":
                        resp = Handler.DataChangeHandler.HandleCommand(_request.Command, _request.Payload);
                        break;
                    case "BatteryAI":
                        resp = Handler.BatteryAIHandler.HandleCommand(_request.Command, _request.Payload);
                        break;
                    case "Calender.Scan":
                        resp = Handler.CalenderScanHandler.HandleCommand(_request.Command, _request.Payload);
                        break;
                    default:
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Warning, "RequestMade unkown Contract: " + _request.Contract);
                        break;
                }
            }
            catch (Exception ex)
            {
                // If parsing or a handler throws, resp remains null, so this exception response is
                // what the caller receives. The inner exception's message is used when there is
                // one.
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "RequestMade has exception: " + ex.Message);
                response = new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.InnerException == null ? ex.Message : ex.InnerException.Message,
                    Payload = null,
                    Type = ResponseType.EXCEPTION,
                }.ToJson();
            }

            if (resp != null)
            {
                response = resp.ToJson();
            }
            watch.Stop();
            Logging.Logger.Log(Logging.Logger.LogSeverity.Information, "RequestMade end");
            return true;
        }

        public void Dispose()
        {
        }
    }
}
