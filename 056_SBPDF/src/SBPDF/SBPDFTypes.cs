using SBCrypto;
using SBPKCS11;
using SBUtils;
using SBX509;
using System.IO;
using SBUtils.Unit;

namespace SBPDF
{
	/// <summary>
	/// Holds only the static value cx.
	/// </summary>
	internal static class TSBPDFEncryptionType
	{
		public static short cx;
	}

	public delegate bool TSBPDFCallbackFunc(TPDFObject Obj);

	/// <summary>
	/// A handler may supply its own Stream and say whether it is freed on close.
	/// </summary>
	public delegate void TSBPDFCreateTemporaryStreamEvent(object Sender, ref Stream Stream, ref bool FreeOnClose);

}
