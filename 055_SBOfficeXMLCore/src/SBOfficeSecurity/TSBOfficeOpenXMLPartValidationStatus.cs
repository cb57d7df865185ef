namespace SBOfficeSecurity
{
	/// <summary>
	/// The outcome of checking one signed OOXML part.
	/// </summary>
	public enum TSBOfficeOpenXMLPartValidationStatus
	{
		Unknown,
		Valid,
		InvalidDigest,
		PartIsMissing,
		InvalidSignature
	}
}
