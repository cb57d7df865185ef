namespace SBOfficeCommon
{
	/// <summary>
	/// Where an OOXML signature keeps its signing certificate.
	/// </summary>
	public enum TSBOfficeOpenXMLEmbedCertificate
	{
		None,
		InSignature,
		InCertificatePart,
		InPackage,
		InPackageReference
	}
}
