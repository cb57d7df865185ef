/*
 * Common-name value type that inherits all its behaviour from TElNetscapeString, adding only a
 * parameterless constructor.
 */
using System.Runtime;
using System.Runtime.InteropServices;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBX509;

namespace SBX509Ext
{
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public partial class TElCommonName : TElNetscapeString {
	public TElCommonName() {
	}
}

}
