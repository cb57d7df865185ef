using SBRandom;
using SBMath;
using SBPublicKeyCrypto;

namespace SBElgamal
{
/// <summary>
/// Empty holder class for this namespace; it declares no members.
/// </summary>
public class Unit
{

} // Unit

} // SBElgamal
