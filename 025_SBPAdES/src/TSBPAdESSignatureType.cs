namespace SBPAdES
{
	/// <summary>
	/// The PAdES signature form: basic (PAdES-BES as an adbe.pkcs7.detached signature), enhanced
	/// (ETSI.CAdES.detached) or a document timestamp (ETSI.RFC3161).
	/// </summary>
	public enum TSBPAdESSignatureType
	{
		pastBasic,
		pastEnhanced,
		pastDocumentTimestamp
	}
}
