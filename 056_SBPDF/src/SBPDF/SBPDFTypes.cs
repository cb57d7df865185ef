using SBCrypto;
using SBPKCS11;
using SBUtils;
using SBX509;
using System.IO;
using static SBUtils.__Global;

namespace SBPDF
{
	/// <summary>
	/// Holds only the static Value.
	/// </summary>
	internal static class TSBPDFEncryptionType
	{
		public static short Value;
	}

#if KEPT_OUT_REPEAT // repeat of SBPDFCore.TSBPDFCallbackFunc, the copy built
	public delegate bool TSBPDFCallbackFunc(TPDFObject Obj);
#endif

#if KEPT_OUT_REPEAT // repeat of SBPDFCore.TSBPDFCreateTemporaryStreamEvent, the copy built
	/// <summary>
	/// A handler may supply its own Stream and say whether it is freed on close.
	/// </summary>
	public delegate void TSBPDFCreateTemporaryStreamEvent(object Sender, ref Stream Stream, ref bool FreeOnClose);
#endif

}
