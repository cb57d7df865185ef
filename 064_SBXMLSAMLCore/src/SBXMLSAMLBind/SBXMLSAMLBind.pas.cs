/*
 * Declares the shared types of the SAML binding layer: an enum whose members name the gzip header
 * fields in header order, ending with gzAll, enums for the kind of SAML data carried and for the
 * POST binding side, and delegates for SOAP envelopes, HTML form parsing and redirect signing or
 * verification.
 */
using SBXMLSOAP;

namespace SBXMLSAMLBind
{
	public enum TSAMLGZHeaderSkipped
	{
		gzNone,
		gzMagic,
		gzMethod,
		gzFlags,
		gzTimeXFlagsOSCode,
		gzExtra,
		gzFileName,
		gzFileComment,
		gzCRC,
		gzAll
	}

	public delegate void TSBSAMLBeforeSOAPEnvelope(object Sender, TElXMLSOAPMessage Msg);
	public delegate void TSBSAMLBindingXMLPreparedEvent(object Sender, string XML);

	public enum TSBSAMLDataType
	{
		sdtNone,
		sdtRequest,
		sdtResponse,
		sdtArtifact
	}

	public enum TSBSAMLPOSTBindingMode
	{
		spmClient,
		spmServer
	}

	/// <summary>
	/// Handlers can send back a new URL, Body and RelayState through the ref parameters.
	/// </summary>
	public delegate void TSBSAMLPOSTBindingParseForm(object Sender, string Html, string BodyName, ref string URL, ref string Body, ref string RelayState);
	public delegate byte[] TSBSAMLRedirectBinderSign(object Sender, string URL, string SignatureAlg);
	public delegate bool TSBSAMLRedirectBinderVerify(object Sender, string URL, string SignatureAlg, byte[] Signature);

	internal static class TSBSAMLBindingType
	{
		public static short Value;
	}

	internal static class TSBSAMLBindingTypes
	{
		public static short Value;
	}
}
