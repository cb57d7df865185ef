using SBUtils;
using SBASN1;
using SBStrUtils;
using SBASN1Tree;
using SBURL;
using SBRandom;
using SBRSA;
using SBDSAUtils;
using SBConstants;
using SB68168;
using SBHashFunction;
using SBRDN;


namespace SBX509
{
	/// <summary>
	/// Plain record of distinguished-name parts. Every field is a string and defaults to null.
	/// </summary>
	public struct TName
	{
		public string Country;
		public string StateOrProvince;
		public string Locality;
		public string Organization;
		public string OrganizationUnit;
		public string CommonName;
		public string EMailAddress;
	}
}
