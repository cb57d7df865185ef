/*
 * Enumerates digested object kinds, with zero meaning unknown.
 */
namespace SBAttrCert
{
	public enum TSBDigestedObjectType : int
	{
		dotUnknown		=	0,
		dotPublicKey	=	1,
		dotPublicKeyCert=	2
	}
}
