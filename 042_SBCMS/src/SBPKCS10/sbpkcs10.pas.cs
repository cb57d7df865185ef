/*
 * Declares Unit as a class deriving from __Global that adds no members.
 */
namespace SBPKCS10 {
	using System.Runtime.InteropServices;
	
	using SBPKCS7;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global 
    {
    }
}
