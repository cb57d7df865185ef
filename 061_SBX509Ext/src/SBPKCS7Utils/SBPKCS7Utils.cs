/*
 * Supplies a class-reference object for TElPKCS7Attributes. It records the type handle, keeps one
 * shared Instance, and creates new TElPKCS7Attributes objects on request through CreateInstance.
 */
using System;
using System.Runtime.InteropServices;
using SecureBlackbox.System;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBUtils;
using SBX509;
using SBRDN;
using SBPublicKeyCrypto;
using SBSHA;
using SBMD;
using SBPKCS7;

namespace SBPKCS7Utils
{
	public partial class TElPKCS7Attributes : IDisposable
	{
		[System.CLSCompliantAttribute(false), ComVisible(false)]		
public partial class TElPKCS7AttributesClass : SecureBlackbox.System.TClassReference
		{
			public TElPKCS7AttributesClass() : base()
			{
				FInstanceTypeHandle = typeof(TElPKCS7Attributes).TypeHandle;
			}
	
			/// <summary>
			/// Creates the single class-reference object and stores it in Instance, then makes sure
			/// TElPKCS7Attributes itself is initialized.
			/// </summary>
			static TElPKCS7AttributesClass()
			{
				Instance = new TElPKCS7Attributes.TElPKCS7AttributesClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPKCS7Attributes).TypeHandle);
			}

			/// <summary>
			/// Each call builds a separate object; only the class-reference Instance is shared.
			/// </summary>
			public override object CreateInstance()
			{
				return new TElPKCS7Attributes();
			}
		}
}
}
