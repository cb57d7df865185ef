namespace SBASN1
{
	/// <summary>
	/// The unit under the name older callers use; the functions are those of __Global.
	/// </summary>
	public class Unit : __Global
	{
	}
}
