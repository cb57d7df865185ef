// The class-reference objects of the descriptor classes: each descriptor's static constructor
// stores its single instance here; the descendants' descriptors take it as their class parent.

namespace SBX509Ext
{
	public partial class EElCertificateException
	{
		public partial class EElCertificateExceptionClass
		{
			public static EElCertificateExceptionClass Instance;
		}
	}
	public partial class TElEDIPartyName
	{
		public partial class TElEDIPartyNameClass
		{
			public static TElEDIPartyNameClass Instance;
		}
	}
	public partial class TElOtherName
	{
		public partial class TElOtherNameClass
		{
			public static TElOtherNameClass Instance;
		}
	}
	public partial class TElPermanentIdentifier
	{
		public partial class TElPermanentIdentifierClass
		{
			public static TElPermanentIdentifierClass Instance;
		}
	}
	public partial class TElGeneralName
	{
		public partial class TElGeneralNameClass
		{
			public static TElGeneralNameClass Instance;
		}
	}
	public partial class TElGeneralNames
	{
		public partial class TElGeneralNamesClass
		{
			public static TElGeneralNamesClass Instance;
		}
	}
	public partial class TElCustomExtension
	{
		public partial class TElCustomExtensionClass
		{
			public static TElCustomExtensionClass Instance;
		}
	}
	public partial class TElAuthorityKeyIdentifierExtension
	{
		public partial class TElAuthorityKeyIdentifierExtensionClass
		{
			public static TElAuthorityKeyIdentifierExtensionClass Instance;
		}
	}
	public partial class TElSubjectKeyIdentifierExtension
	{
		public partial class TElSubjectKeyIdentifierExtensionClass
		{
			public static TElSubjectKeyIdentifierExtensionClass Instance;
		}
	}
	public partial class TElKeyUsageExtension
	{
		public partial class TElKeyUsageExtensionClass
		{
			public static TElKeyUsageExtensionClass Instance;
		}
	}
	public partial class TElPrivateKeyUsagePeriodExtension
	{
		public partial class TElPrivateKeyUsagePeriodExtensionClass
		{
			public static TElPrivateKeyUsagePeriodExtensionClass Instance;
		}
	}
	public partial class TElNetscapeCertTypeExtension
	{
		public partial class TElNetscapeCertTypeExtensionClass
		{
			public static TElNetscapeCertTypeExtensionClass Instance;
		}
	}
	public partial class TElNetscapeString
	{
		public partial class TElNetscapeStringClass
		{
			public static TElNetscapeStringClass Instance;
		}
	}
	public partial class TElNetscapeBaseURL
	{
		public partial class TElNetscapeBaseURLClass
		{
			public static TElNetscapeBaseURLClass Instance;
		}
	}
	public partial class TElNetscapeRevokeURL
	{
		public partial class TElNetscapeRevokeURLClass
		{
			public static TElNetscapeRevokeURLClass Instance;
		}
	}
	public partial class TElNetscapeCARevokeURL
	{
		public partial class TElNetscapeCARevokeURLClass
		{
			public static TElNetscapeCARevokeURLClass Instance;
		}
	}
	public partial class TElNetscapeRenewalURL
	{
		public partial class TElNetscapeRenewalURLClass
		{
			public static TElNetscapeRenewalURLClass Instance;
		}
	}
	public partial class TElNetscapeCAPolicy
	{
		public partial class TElNetscapeCAPolicyClass
		{
			public static TElNetscapeCAPolicyClass Instance;
		}
	}
	public partial class TElNetscapeServerName
	{
		public partial class TElNetscapeServerNameClass
		{
			public static TElNetscapeServerNameClass Instance;
		}
	}
	public partial class TElNetscapeComment
	{
		public partial class TElNetscapeCommentClass
		{
			public static TElNetscapeCommentClass Instance;
		}
	}
	public partial class TElCommonName
	{
		public partial class TElCommonNameClass
		{
			public static TElCommonNameClass Instance;
		}
	}
	public partial class TElUserNotice
	{
		public partial class TElUserNoticeClass
		{
			public static TElUserNoticeClass Instance;
		}
	}
	public partial class TElSinglePolicyInformation
	{
		public partial class TElSinglePolicyInformationClass
		{
			public static TElSinglePolicyInformationClass Instance;
		}
	}
	public partial class TElCertificatePoliciesExtension
	{
		public partial class TElCertificatePoliciesExtensionClass
		{
			public static TElCertificatePoliciesExtensionClass Instance;
		}
	}
	public partial class TElPolicyMapping
	{
		public partial class TElPolicyMappingClass
		{
			public static TElPolicyMappingClass Instance;
		}
	}
	public partial class TElPolicyMappingsExtension
	{
		public partial class TElPolicyMappingsExtensionClass
		{
			public static TElPolicyMappingsExtensionClass Instance;
		}
	}
	public partial class TElAlternativeNameExtension
	{
		public partial class TElAlternativeNameExtensionClass
		{
			public static TElAlternativeNameExtensionClass Instance;
		}
	}
	public partial class TElBasicConstraintsExtension
	{
		public partial class TElBasicConstraintsExtensionClass
		{
			public static TElBasicConstraintsExtensionClass Instance;
		}
	}
	public partial class TElNameConstraint
	{
		public partial class TElNameConstraintClass
		{
			public static TElNameConstraintClass Instance;
		}
	}
	public partial class TElNameConstraintsExtension
	{
		public partial class TElNameConstraintsExtensionClass
		{
			public static TElNameConstraintsExtensionClass Instance;
		}
	}
}
