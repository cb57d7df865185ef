// Stand-in for the host RPC client and server, namespace shape (Evritra.Vantage.RpcClient.RpcClient,
// Evritra.Vantage.RpcServer.RpcServer), over the pipe transport of the host stand-in.
using System;
using Evritra.Vantage.RpcCommon;

namespace Evritra.Vantage.RpcClient
{
	public delegate void ImmediateResponse(string progressResponse);

	public class RpcClient
	{
		private readonly string _endpoint;

		public RpcClient(string endpoint)
		{
			_endpoint = endpoint;
		}

		/// <summary>
		/// Blocks until the final response; the transport sends no progress, so the callbacks
		/// are not called.
		/// </summary>
		public string MakeRequest(string request, Func<string, RpcCallbackResult> progress, Func<RpcCallbackResult> cancel)
		{
			return RpcPipe.Call(_endpoint, request);
		}
	}
}

namespace Evritra.Vantage.RpcServer
{
	public class RpcServer
	{
		private readonly string _endpoint;
		private RpcPipeListener _listener;

		public RpcServer(string endpoint)
		{
			_endpoint = endpoint;
		}

		/// <summary>
		/// False when the endpoint is already served.
		/// </summary>
		public bool Start(RpcRequestHandler handler)
		{
			_listener = RpcPipe.Listen(_endpoint, handler);
			return _listener != null;
		}

		public void Stop()
		{
			_listener?.Dispose();
			_listener = null;
		}
	}
}
