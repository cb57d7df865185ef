using System.Runtime.InteropServices;
using SBRDN;

namespace SBCryptoProv
{
	/// <summary>
	/// Parameters handed to crypto providers, keys and containers: a list of property ID / value
	/// pairs, kept the same way as the relative distinguished name the older calls take.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElCPParameters : TElRelativeDistinguishedName
	{
		public TElCPParameters() : base()
		{
		}
	}
}
