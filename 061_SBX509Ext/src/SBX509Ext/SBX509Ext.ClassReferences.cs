// The class-reference objects of the descriptor classes: each descriptor's static constructor
// stores its single instance here; the descendants' descriptors take it as their class parent.

namespace SBX509Ext
{
	public partial class EElCertificateException
	{
		public partial class EElCertificateExceptionClass
		{
			public static EElCertificateExceptionClass fg;
		}
	}
	public partial class TElEDIPartyName
	{
		public partial class TElEDIPartyNameClass
		{
			public static TElEDIPartyNameClass fh;
		}
	}
	public partial class TElOtherName
	{
		public partial class TElOtherNameClass
		{
			public static TElOtherNameClass fi;
		}
	}
	public partial class TElPermanentIdentifier
	{
		public partial class TElPermanentIdentifierClass
		{
			public static TElPermanentIdentifierClass fj;
		}
	}
	public partial class TElGeneralName
	{
		public partial class TElGeneralNameClass
		{
			public static TElGeneralNameClass fk;
		}
	}
	public partial class TElGeneralNames
	{
		public partial class TElGeneralNamesClass
		{
			public static TElGeneralNamesClass fl;
		}
	}
	public partial class TElCustomExtension
	{
		public partial class TElCustomExtensionClass
		{
			public static TElCustomExtensionClass fm;
		}
	}
	public partial class TElAuthorityKeyIdentifierExtension
	{
		public partial class TElAuthorityKeyIdentifierExtensionClass
		{
			public static TElAuthorityKeyIdentifierExtensionClass fn;
		}
	}
	public partial class TElSubjectKeyIdentifierExtension
	{
		public partial class TElSubjectKeyIdentifierExtensionClass
		{
			public static TElSubjectKeyIdentifierExtensionClass fo;
		}
	}
	public partial class TElKeyUsageExtension
	{
		public partial class TElKeyUsageExtensionClass
		{
			public static TElKeyUsageExtensionClass fp;
		}
	}
	public partial class TElPrivateKeyUsagePeriodExtension
	{
		public partial class TElPrivateKeyUsagePeriodExtensionClass
		{
			public static TElPrivateKeyUsagePeriodExtensionClass fq;
		}
	}
	public partial class TElNetscapeCertTypeExtension
	{
		public partial class TElNetscapeCertTypeExtensionClass
		{
			public static TElNetscapeCertTypeExtensionClass fr;
		}
	}
	public partial class TElNetscapeString
	{
		public partial class TElNetscapeStringClass
		{
			public static TElNetscapeStringClass fs;
		}
	}
	public partial class TElNetscapeBaseURL
	{
		public partial class TElNetscapeBaseURLClass
		{
			public static TElNetscapeBaseURLClass ft;
		}
	}
	public partial class TElNetscapeRevokeURL
	{
		public partial class TElNetscapeRevokeURLClass
		{
			public static TElNetscapeRevokeURLClass fu;
		}
	}
	public partial class TElNetscapeCARevokeURL
	{
		public partial class TElNetscapeCARevokeURLClass
		{
			public static TElNetscapeCARevokeURLClass fv;
		}
	}
	public partial class TElNetscapeRenewalURL
	{
		public partial class TElNetscapeRenewalURLClass
		{
			public static TElNetscapeRenewalURLClass fw;
		}
	}
	public partial class TElNetscapeCAPolicy
	{
		public partial class TElNetscapeCAPolicyClass
		{
			public static TElNetscapeCAPolicyClass fx;
		}
	}
	public partial class TElNetscapeServerName
	{
		public partial class TElNetscapeServerNameClass
		{
			public static TElNetscapeServerNameClass fy;
		}
	}
	public partial class TElNetscapeComment
	{
		public partial class TElNetscapeCommentClass
		{
			public static TElNetscapeCommentClass fz;
		}
	}
	public partial class TElCommonName
	{
		public partial class TElCommonNameClass
		{
			public static TElCommonNameClass ga;
		}
	}
	public partial class TElUserNotice
	{
		public partial class TElUserNoticeClass
		{
			public static TElUserNoticeClass gb;
		}
	}
	public partial class TElSinglePolicyInformation
	{
		public partial class TElSinglePolicyInformationClass
		{
			public static TElSinglePolicyInformationClass gc;
		}
	}
	public partial class TElCertificatePoliciesExtension
	{
		public partial class TElCertificatePoliciesExtensionClass
		{
			public static TElCertificatePoliciesExtensionClass gd;
		}
	}
	public partial class TElPolicyMapping
	{
		public partial class TElPolicyMappingClass
		{
			public static TElPolicyMappingClass ge;
		}
	}
	public partial class TElPolicyMappingsExtension
	{
		public partial class TElPolicyMappingsExtensionClass
		{
			public static TElPolicyMappingsExtensionClass gf;
		}
	}
	public partial class TElAlternativeNameExtension
	{
		public partial class TElAlternativeNameExtensionClass
		{
			public static TElAlternativeNameExtensionClass gg;
		}
	}
	public partial class TElBasicConstraintsExtension
	{
		public partial class TElBasicConstraintsExtensionClass
		{
			public static TElBasicConstraintsExtensionClass gh;
		}
	}
	public partial class TElNameConstraint
	{
		public partial class TElNameConstraintClass
		{
			public static TElNameConstraintClass gi;
		}
	}
	public partial class TElNameConstraintsExtension
	{
		public partial class TElNameConstraintsExtensionClass
		{
			public static TElNameConstraintsExtensionClass gj;
		}
	}
}
