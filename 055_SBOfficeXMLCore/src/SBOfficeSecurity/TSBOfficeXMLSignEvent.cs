using SBXMLSig;

namespace SBOfficeSecurity
{
	/// <summary>
	/// Lets the application see or change the XML signer before and after an OOXML, XPS or ODF
	/// document is signed.
	/// </summary>
	public delegate void TSBOfficeXMLSignEvent(object Sender, TElXMLSigner Signer);
}
