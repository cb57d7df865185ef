/*
 * Renewal-URL variant of TElNetscapeString; the code here declares only the type and an empty
 * parameterless constructor.
 */
using SBX509;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElNetscapeRenewalURL : TElNetscapeString
	{
		public TElNetscapeRenewalURL()
		{
		}
	}
}
