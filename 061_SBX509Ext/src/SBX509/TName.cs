/*
 * Groups seven independent string fields for name parts such as country, organization, common name
 * and e-mail address; it has no logic.
 */
using SBUtils;
using SBASN1;
using SBStrUtils;
using SBASN1Tree;
using SBRandom;
using SBRSA;
using SBConstants;
using SBHashFunction;
using SBRDN;


namespace SBX509
{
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
