/*
 * Enumerates instruction codes with explicit values zero through two.
 */
namespace SBCRL
{
	public enum TElInstructionCode : int
	{
		icNone			=	0,
		icCallIssuer	=	1,
		icReject		=	2
	}
}
