/*
 * Empty subclass of __Global, exposing its static constants and helpers under the name Unit.
 */
using System.Runtime.InteropServices;
using SBSymmetricCrypto;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBSymmetricCrypto
{
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
    }
}
