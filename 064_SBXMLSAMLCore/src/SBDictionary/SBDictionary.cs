namespace SBDictionary
{
	public static partial class __Global
	{
	}
}
