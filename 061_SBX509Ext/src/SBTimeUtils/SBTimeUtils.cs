namespace SBTimeUtils
{
	public static partial class __Global
	{
	}
}
