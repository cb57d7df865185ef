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
	}
}
