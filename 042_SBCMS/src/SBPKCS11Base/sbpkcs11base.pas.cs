/*
 * Declares Unit as a class deriving from __Global that adds no members.
 */
namespace SBPKCS11Base {
	using System.Runtime.InteropServices;
	
	using SBPKCS11Common;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global 
    {
    }
}
