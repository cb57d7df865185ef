// Stand-in for the host's RPC contract types (Evritra.VantageService.Utilities.Contract):
// a request names a contract and a command and carries a payload; a response carries an error
// code, a description, a payload and how it was sent.
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.Contract
{
	public class Request : Serialization<Request>
	{
		public string Contract { get; set; }
		public string Command { get; set; }
		public string Payload { get; set; }
	}

	public class Response : Serialization<Response>
	{
		public int ErrorCode { get; set; }
		public string ErrorDesc { get; set; }
		public string Payload { get; set; }
		public ResponseType Type { get; set; }
	}

	public enum ResponseType
	{
		None,
		Sync,
		Immediate,
		RESPONSE,
		EXCEPTION
	}
}
