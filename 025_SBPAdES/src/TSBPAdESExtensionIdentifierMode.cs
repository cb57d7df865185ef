namespace SBPAdES
{
	/// <summary>
	/// Which developer extension entries (ESIC, ADBE) the catalog is given for PAdES.
	/// </summary>
	public enum TSBPAdESExtensionIdentifierMode
	{
		peimNoExtensionIdentifier,
		peimADBEOnly,
		peimADBEOnlyWithRedundancyCheck,
		peimESICOnly,
		peimESICAndADBE
	}
}
