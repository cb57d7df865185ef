namespace SBXMLDefs
{
	/// <summary>
	/// Constants shared by the XML units: the save methods of the DOM and the algorithm URIs.
	/// </summary>
	public class __Global
	{
		public const string EmptyXMLString = "";

		public const string XML_DSIG_NAMESPACE = "http://www.w3.org/2000/09/xmldsig#";
		public const string XML_ENC_NAMESPACE = "http://www.w3.org/2001/04/xmlenc#";

		/// <summary>
		/// The element node type, under the names the security units use.
		/// </summary>
		public const int ntElementNode = 1;
		public const int xetElement = 1;

		/// <summary>
		/// Save methods of TElXMLDOMNode: plain XML, inclusive C14N without and with comments,
		/// exclusive C14N without and with comments, and minimal (text) output.
		/// </summary>
		public const short cDOMMethodXML = 0;
		public const short cDOMMethodCanon = 1;
		public const short cDOMMethodCanonComments = 2;
		public const short cDOMMethodExclCanon = 3;
		public const short cDOMMethodExclCanonComments = 4;
		public const short cDOMMethodText = 5;

		public static readonly TElXMLAlgorithmURI xmlCanonicalization = new TElXMLAlgorithmURI("http://www.w3.org/TR/2001/REC-xml-c14n-20010315");
		public static readonly TElXMLAlgorithmURI xmlCanonicalizationWithComments = new TElXMLAlgorithmURI("http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments");
		public static readonly TElXMLAlgorithmURI xmlCanonicalization_v1_1 = new TElXMLAlgorithmURI("http://www.w3.org/2006/12/xml-c14n11");
		public static readonly TElXMLAlgorithmURI xmlCanonicalizationWithComments_v1_1 = new TElXMLAlgorithmURI("http://www.w3.org/2006/12/xml-c14n11#WithComments");
		public static readonly TElXMLAlgorithmURI xmlCanonicalizationExcl = new TElXMLAlgorithmURI("http://www.w3.org/2001/10/xml-exc-c14n#");
		public static readonly TElXMLAlgorithmURI xmlCanonicalizationExclWithComments = new TElXMLAlgorithmURI("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
		public static readonly TElXMLAlgorithmURI xmlXPath = new TElXMLAlgorithmURI("http://www.w3.org/TR/1999/REC-xpath-19991116");
		public static readonly TElXMLAlgorithmURI xmlXPathFilter2 = new TElXMLAlgorithmURI("http://www.w3.org/2002/06/xmldsig-filter2");
		public static readonly TElXMLAlgorithmURI xmlDigestMethodGOSTR3411 = new TElXMLAlgorithmURI("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411", "http://www.w3.org/2001/04/xmldsig-more#gostr3411");
		public static readonly TElXMLAlgorithmURI xmlSOAPEnvelopeNamespace_v1_2 = new TElXMLAlgorithmURI("http://www.w3.org/2003/05/soap-envelope");
	}
}
