/*
 * Unit exposes the SBRSA __Global members by inheritance and adds nothing.
 */
using SBASN1Tree;
using SBUtils;
using SBConstants;
using SBMath;

namespace SBRSA
{
	public class Unit : __Global
	{
	}
}
