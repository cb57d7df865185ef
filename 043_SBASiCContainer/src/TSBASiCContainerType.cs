#pragma warning disable 1591
namespace SBASiCContainer
{
	/// <summary>ASiC-S holds one data file, ASiC-E any number (ETSI EN 319 162-1).</summary>
	public enum TSBASiCContainerType
	{
		actUnknown,
		actASiCS,
		actASiCE
	}
}
