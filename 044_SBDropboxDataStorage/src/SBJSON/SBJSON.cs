namespace SBJSON
{
	public static partial class __Global
	{
	}
}
