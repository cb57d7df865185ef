/*
 * Declares an empty public class that only inherits SBMessages.__Global.
 */
namespace SBMessages {
using SBStrUtils;
using SBASN1;
using SBASN1Tree;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class Unit: SBMessages.__Global
{
}
}
