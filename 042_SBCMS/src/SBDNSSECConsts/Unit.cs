/*
 * Declares an empty public class Unit deriving from __Global.
 */
namespace SBDNSSECConsts
{
	using SBUtils;

	public class Unit : __Global
	{
	}
}
