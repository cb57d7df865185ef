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
		public class __n50bbc1b0be593e3822157901 : SecureBlackbox.System.__na21253d601aa31a4612b438b
		{
			public static __n50bbc1b0be593e3822157901 __nb235c1e93c71e7796b98d39c = new __n50bbc1b0be593e3822157901();

			public __n50bbc1b0be593e3822157901()
			{
				FInstanceTypeHandle = typeof(TElCustomCrypto).TypeHandle;
			}

			public override object __n44d8890f883820620ec58307()
			{
				return new TElCustomCrypto();
			}
		}
	}
}
