/*
 * Empty public class that exposes this namespace's __Global through inheritance, with no members
 * of its own.
 */
using System.Runtime.InteropServices;

namespace SBTSPCommon
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
    }
}
