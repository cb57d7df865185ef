namespace SBSocket
{
	public static partial class __Global
	{
	}
}
