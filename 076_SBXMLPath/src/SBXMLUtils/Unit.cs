namespace SBXMLUtils
{
	/// <summary>
	/// The unit's helpers under the name older callers use.
	/// </summary>
	public class Unit : __Global
	{
	}
}
