using SBUtils;
using SBXMLCore;
using SBXMLSAMLProtocol;

namespace SBSAMLServiceProvider
{
	/// <summary>
	/// The reply of SendRequest: the document received and the response read from it; both are
	/// freed with the result.
	/// </summary>
	public class TElSAMLRequestResult : TSBDisposableBase
	{
		protected TElXMLDOMDocument FDocument;
		protected TElSAMLStatusResponseType FResponse;

		public TElSAMLRequestResult(TElXMLDOMDocument Document, TElSAMLStatusResponseType Response)
		{
			FDocument = Document;
			FResponse = Response;
		}

		public override void Destroy()
		{
			SBUtils.__Global.FreeAndNil(ref FResponse);
			SBUtils.__Global.FreeAndNil(ref FDocument);
			base.Destroy();
		}

		public TElXMLDOMDocument Document
		{
			get { return FDocument; }
		}

		public TElSAMLStatusResponseType Response
		{
			get { return FResponse; }
		}
	}
}
