using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCustomCrypto
{
	/// <summary>
	/// The common base of the symmetric and public key crypto classes.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCrypto : TSBDisposableBase
	{
		public TElCustomCrypto() : base()
		{
		}

		/// <summary>
		/// The class reference of TElCustomCrypto; the references of its descendants derive from it.
		/// </summary>
		[ComVisible(false)]
		[CLSCompliant(false)]
		public class TElCustomCryptoClass : SecureBlackbox.System.TClassReference
		{
			public static TElCustomCryptoClass Instance = new TElCustomCryptoClass();

			public TElCustomCryptoClass()
			{
				FInstanceTypeHandle = typeof(TElCustomCrypto).TypeHandle;
			}

			public override object CreateInstance()
			{
				return new TElCustomCrypto();
			}
		}
	}
}
