namespace SBOfficeXMLCore
{
	/// <summary>Where a relationship target lives: inside the package or outside it.</summary>
	public enum TargetModeEnum
	{
		tmInternal,
		tmExternal
	}
}
