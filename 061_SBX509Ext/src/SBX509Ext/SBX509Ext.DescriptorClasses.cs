using System;
using System.Runtime.InteropServices;
using SecureBlackbox.System;
using SBUtils;
using SBRDN;
using SBASN1;
using SBASN1Tree;

namespace SBX509Ext
{
	public partial class EElCertificateException : System.Exception
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]		
public partial class EElCertificateExceptionClass : SecureBlackbox.System.TClassReference
		{
			/// <summary>
			/// Ties this class-reference object to the exception type it creates.
			/// </summary>
			public EElCertificateExceptionClass() : base()
			{
				FInstanceTypeHandle = typeof(EElCertificateException).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then runs the
			/// exception type's class constructor.
			/// </summary>
			static EElCertificateExceptionClass()
			{
				Instance = new EElCertificateException.EElCertificateExceptionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElCertificateException).TypeHandle);
			}

			/// <summary>
			/// The three overloads mirror the exception's parameterless, message, and
			/// message-plus-inner constructors; each call returns a new instance.
			/// </summary>
			public override object CreateInstance()
			{
				return new EElCertificateException();
			}

			public override object CreateInstance(string message)
			{
				return new EElCertificateException(message);
			}

			public override object CreateInstance(string message, System.Exception innerException)
			{
				return new EElCertificateException(message, innerException);
			}
		}
}

	public partial class TElEDIPartyName : MarshalByRefObject
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElEDIPartyNameClass : SecureBlackbox.System.TClassReference
		{
			public TElEDIPartyNameClass() : base()
			{
				FInstanceTypeHandle = typeof(TElEDIPartyName).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then initializes
			/// TElEDIPartyName.
			/// </summary>
			static TElEDIPartyNameClass()
			{
				Instance = new TElEDIPartyName.TElEDIPartyNameClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElEDIPartyName).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElEDIPartyName();
			}
		}
}

	public partial class TElOtherName : MarshalByRefObject
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElOtherNameClass : SecureBlackbox.System.TClassReference
		{
			public TElOtherNameClass() : base()
			{
				FInstanceTypeHandle = typeof(TElOtherName).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then initializes
			/// TElOtherName.
			/// </summary>
			static TElOtherNameClass()
			{
				Instance = new TElOtherName.TElOtherNameClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOtherName).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElOtherName();
			}
		}
}

	public partial class TElPermanentIdentifier : MarshalByRefObject
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElPermanentIdentifierClass : SecureBlackbox.System.TClassReference
		{
			public TElPermanentIdentifierClass() : base()
			{
				FInstanceTypeHandle = typeof(TElPermanentIdentifier).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then initializes
			/// TElPermanentIdentifier.
			/// </summary>
			static TElPermanentIdentifierClass()
			{
				Instance = new TElPermanentIdentifier.TElPermanentIdentifierClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPermanentIdentifier).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElPermanentIdentifier();
			}
		}
}

	public partial class TElGeneralName : MarshalByRefObject, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElGeneralNameClass : SecureBlackbox.System.TClassReference
		{
			public TElGeneralNameClass() : base()
			{
				FInstanceTypeHandle = typeof(TElGeneralName).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then initializes
			/// TElGeneralName.
			/// </summary>
			static TElGeneralNameClass()
			{
				Instance = new TElGeneralName.TElGeneralNameClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElGeneralName).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElGeneralName();
			}
		}
}

	public partial class TElGeneralNames : MarshalByRefObject, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElGeneralNamesClass : SecureBlackbox.System.TClassReference
		{
			public TElGeneralNamesClass() : base()
			{
				FInstanceTypeHandle = typeof(TElGeneralNames).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then initializes
			/// TElGeneralNames.
			/// </summary>
			static TElGeneralNamesClass()
			{
				Instance = new TElGeneralNames.TElGeneralNamesClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElGeneralNames).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElGeneralNames();
			}
		}
}

	public partial class TElCustomExtension : MarshalByRefObject
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElCustomExtensionClass : SecureBlackbox.System.TClassReference
		{
			/// <summary>
			/// Base class reference for all extension types; subclasses point FClassParent at its
			/// singleton, Instance.
			/// </summary>
			public TElCustomExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElCustomExtension).TypeHandle;
			}
	
			/// <summary>
			/// Instance must be set here before any subclass constructor reads it; reading it from a
			/// subclass triggers this constructor first.
			/// </summary>
			static TElCustomExtensionClass()
			{
				Instance = new TElCustomExtension.TElCustomExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCustomExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElCustomExtension();
			}
		}
}
	
		
	public  partial class TElAuthorityKeyIdentifierExtension : TElCustomExtension, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElAuthorityKeyIdentifierExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			/// <summary>
			/// The subclass constructor sets FClassParent to the extension base singleton, so this
			/// class reference reports its parent as TElCustomExtensionClass.
			/// </summary>
			public TElAuthorityKeyIdentifierExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElAuthorityKeyIdentifierExtension).TypeHandle;
				// Reading Instance runs TElCustomExtensionClass's static constructor if it has not run
				// yet, so the value is not null here.
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then initializes the
			/// extension type.
			/// </summary>
			static TElAuthorityKeyIdentifierExtensionClass()
			{
				Instance = new TElAuthorityKeyIdentifierExtension.TElAuthorityKeyIdentifierExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElAuthorityKeyIdentifierExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElAuthorityKeyIdentifierExtension();
			}
		}
}
	
	public  partial class TElSubjectKeyIdentifierExtension : TElCustomExtension
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElSubjectKeyIdentifierExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			/// <summary>
			/// Same pattern as the other extensions: record the instance type, then link to the
			/// parent singleton TElCustomExtensionClass.Instance.
			/// </summary>
			public TElSubjectKeyIdentifierExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElSubjectKeyIdentifierExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElSubjectKeyIdentifierExtensionClass()
			{
				Instance = new TElSubjectKeyIdentifierExtension.TElSubjectKeyIdentifierExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSubjectKeyIdentifierExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElSubjectKeyIdentifierExtension();
			}
		}
}
	
	public  partial class TElKeyUsageExtension : TElCustomExtension
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElKeyUsageExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElKeyUsageExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElKeyUsageExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElKeyUsageExtensionClass()
			{
				Instance = new TElKeyUsageExtension.TElKeyUsageExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElKeyUsageExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElKeyUsageExtension();
			}
		}
}
	
	public  partial class TElPrivateKeyUsagePeriodExtension : TElCustomExtension
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElPrivateKeyUsagePeriodExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElPrivateKeyUsagePeriodExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElPrivateKeyUsagePeriodExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElPrivateKeyUsagePeriodExtensionClass()
			{
				Instance = new TElPrivateKeyUsagePeriodExtension.TElPrivateKeyUsagePeriodExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPrivateKeyUsagePeriodExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElPrivateKeyUsagePeriodExtension();
			}
		}
}
	
	public  partial class TElNetscapeCertTypeExtension : TElCustomExtension
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeCertTypeExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElNetscapeCertTypeExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeCertTypeExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeCertTypeExtensionClass()
			{
				Instance = new TElNetscapeCertTypeExtension.TElNetscapeCertTypeExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeCertTypeExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeCertTypeExtension();
			}
		}
}
	
	public  partial class TElNetscapeString : TElCustomExtension
	{		
[System.CLSCompliantAttribute(false), ComVisible(false)]
		public partial class TElNetscapeStringClass : TElCustomExtension.TElCustomExtensionClass
		{
			/// <summary>
			/// Parent class reference for the string-valued extensions below; each of them points
			/// FClassParent at its Instance rather than at TElCustomExtensionClass.Instance.
			/// </summary>
			public TElNetscapeStringClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeString).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Instance must be assigned before any string-extension subclass reads it; each read
			/// triggers this constructor first.
			/// </summary>
			static TElNetscapeStringClass()
			{
				Instance = new TElNetscapeString.TElNetscapeStringClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeString).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeString();
			}
		}
}
	
	public  partial class TElNetscapeBaseURL : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeBaseURLClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeBaseURLClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeBaseURL).TypeHandle;
				// The parent is the string extension's singleton, which itself links to the custom
				// extension's, giving a two-level chain.
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeBaseURLClass()
			{
				Instance = new TElNetscapeBaseURL.TElNetscapeBaseURLClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeBaseURL).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeBaseURL();
			}
		}
}
	
	public  partial class TElNetscapeRevokeURL : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeRevokeURLClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeRevokeURLClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeRevokeURL).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeRevokeURLClass()
			{
				Instance = new TElNetscapeRevokeURL.TElNetscapeRevokeURLClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeRevokeURL).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeRevokeURL();
			}
		}
}
	
	public  partial class TElNetscapeCARevokeURL : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeCARevokeURLClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeCARevokeURLClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeCARevokeURL).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeCARevokeURLClass()
			{
				Instance = new TElNetscapeCARevokeURL.TElNetscapeCARevokeURLClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeCARevokeURL).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeCARevokeURL();
			}
		}
}
	
	public  partial class TElNetscapeRenewalURL : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeRenewalURLClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeRenewalURLClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeRenewalURL).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeRenewalURLClass()
			{
				Instance = new TElNetscapeRenewalURL.TElNetscapeRenewalURLClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeRenewalURL).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeRenewalURL();
			}
		}
}
	
	public  partial class TElNetscapeCAPolicy : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeCAPolicyClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeCAPolicyClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeCAPolicy).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeCAPolicyClass()
			{
				Instance = new TElNetscapeCAPolicy.TElNetscapeCAPolicyClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeCAPolicy).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeCAPolicy();
			}
		}
}
	
	public  partial class TElNetscapeServerName : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeServerNameClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeServerNameClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeServerName).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeServerNameClass()
			{
				Instance = new TElNetscapeServerName.TElNetscapeServerNameClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeServerName).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeServerName();
			}
		}
}
	
	public  partial class TElNetscapeComment : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNetscapeCommentClass : TElNetscapeString.TElNetscapeStringClass
		{
			public TElNetscapeCommentClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNetscapeComment).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNetscapeCommentClass()
			{
				Instance = new TElNetscapeComment.TElNetscapeCommentClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNetscapeComment).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNetscapeComment();
			}
		}
}
	
	public  partial class TElCommonName : TElNetscapeString
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElCommonNameClass : TElNetscapeString.TElNetscapeStringClass
		{
			/// <summary>
			/// TElCommonName derives from TElNetscapeString, so its parent link is
			/// TElNetscapeStringClass.Instance, not TElCustomExtensionClass.Instance.
			/// </summary>
			public TElCommonNameClass() : base()
			{
				FInstanceTypeHandle = typeof(TElCommonName).TypeHandle;
				FClassParent = TElNetscapeString.TElNetscapeStringClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElCommonNameClass()
			{
				Instance = new TElCommonName.TElCommonNameClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCommonName).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElCommonName();
			}
		}
}
	
	public  partial class TElUserNotice : MarshalByRefObject
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElUserNoticeClass : SecureBlackbox.System.TClassReference
		{
			/// <summary>
			/// Not an extension, so no FClassParent is set; only the instance type is recorded.
			/// </summary>
			public TElUserNoticeClass() : base()
			{
				FInstanceTypeHandle = typeof(TElUserNotice).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElUserNoticeClass()
			{
				Instance = new TElUserNotice.TElUserNoticeClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElUserNotice).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElUserNotice();
			}
		}
}

	public  partial class TElSinglePolicyInformation : MarshalByRefObject, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElSinglePolicyInformationClass : SecureBlackbox.System.TClassReference
		{
			public TElSinglePolicyInformationClass() : base()
			{
				FInstanceTypeHandle = typeof(TElSinglePolicyInformation).TypeHandle;
			}
		
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElSinglePolicyInformationClass()
			{
				Instance = new TElSinglePolicyInformation.TElSinglePolicyInformationClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSinglePolicyInformation).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElSinglePolicyInformation();
			}
		}
}

	public partial class TElCertificatePoliciesExtension : TElCustomExtension, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElCertificatePoliciesExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElCertificatePoliciesExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElCertificatePoliciesExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElCertificatePoliciesExtensionClass()
			{
				Instance = new TElCertificatePoliciesExtension.TElCertificatePoliciesExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCertificatePoliciesExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElCertificatePoliciesExtension();
			}
		}
}

	public  partial class TElPolicyMapping : MarshalByRefObject
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElPolicyMappingClass : SecureBlackbox.System.TClassReference
		{
			public TElPolicyMappingClass() : base()
			{
				FInstanceTypeHandle = typeof(TElPolicyMapping).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance; this standalone item
			/// has no parent link.
			/// </summary>
			static TElPolicyMappingClass()
			{
				Instance = new TElPolicyMapping.TElPolicyMappingClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPolicyMapping).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElPolicyMapping();
			}
		}
}

	public  partial class TElPolicyMappingsExtension : TElCustomExtension, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElPolicyMappingsExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElPolicyMappingsExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElPolicyMappingsExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElPolicyMappingsExtensionClass()
			{
				Instance = new TElPolicyMappingsExtension.TElPolicyMappingsExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPolicyMappingsExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElPolicyMappingsExtension();
			}
		}
}
	
	public  partial class TElAlternativeNameExtension : TElCustomExtension, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElAlternativeNameExtensionClass :TElCustomExtension.TElCustomExtensionClass
		{
			public TElAlternativeNameExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElAlternativeNameExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElAlternativeNameExtensionClass()
			{
				Instance = new TElAlternativeNameExtension.TElAlternativeNameExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElAlternativeNameExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElAlternativeNameExtension();
			}
		}
}
	
	public  partial class TElBasicConstraintsExtension : TElCustomExtension
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElBasicConstraintsExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElBasicConstraintsExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElBasicConstraintsExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElBasicConstraintsExtensionClass()
			{
				Instance = new TElBasicConstraintsExtension.TElBasicConstraintsExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElBasicConstraintsExtension).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElBasicConstraintsExtension();
			}
		}
}

	public  partial class TElNameConstraint : MarshalByRefObject, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNameConstraintClass : SecureBlackbox.System.TClassReference
		{
			public TElNameConstraintClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNameConstraint).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance; this standalone item
			/// has no parent link.
			/// </summary>
			static TElNameConstraintClass()
			{
				Instance = new TElNameConstraint.TElNameConstraintClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNameConstraint).TypeHandle);
			}

			public override object CreateInstance()
			{
				return new TElNameConstraint();
			}
		}
}

	public  partial class TElNameConstraintsExtension : TElCustomExtension, IDisposable
	{
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public partial class TElNameConstraintsExtensionClass : TElCustomExtension.TElCustomExtensionClass
		{
			public TElNameConstraintsExtensionClass() : base()
			{
				FInstanceTypeHandle = typeof(TElNameConstraintsExtension).TypeHandle;
				FClassParent = TElCustomExtension.TElCustomExtensionClass.Instance;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance.
			/// </summary>
			static TElNameConstraintsExtensionClass()
			{
				Instance = new TElNameConstraintsExtension.TElNameConstraintsExtensionClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElNameConstraintsExtension).TypeHandle);
			}

			/// <summary>
			/// Factory override: each call returns a new, separate extension instance.
			/// </summary>
			public override object CreateInstance()
			{
				return new TElNameConstraintsExtension();
			}
		}
	}
}
