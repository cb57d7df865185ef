namespace SBOfficeCommon
{
	/// <summary>
	/// The outcome of validating an OOXML signature.
	/// </summary>
	public enum TSBOfficeOpenXMLSignatureValidationStatus
	{
		Valid,
		ValidButNotParts,
		ValidButInvalidTimestamp,
		InvalidSignature,
		InvalidReferenceDigest,
		InvalidPackageObjectReferenceDigest,
		InvalidApplicationObjectReferenceDigest,
		NoCertificate
	}
}
