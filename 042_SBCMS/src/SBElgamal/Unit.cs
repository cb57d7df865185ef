using SBRandom;
using SBMath;

namespace SBElgamal
{
/// <summary>
/// Empty holder class for this namespace; it declares no members.
/// </summary>
public class Unit : __Global
{

} // Unit

} // SBElgamal
