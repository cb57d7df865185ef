namespace SBThreading
{
	public static partial class __Global
	{
	}
}
