/*
 * Declares a delegate through which a handler supplies a temporary stream and says whether it is
 * freed when finished.
 */
using SBCrypto;
using SBUtils;
using System.IO;
using static SBUtils.__Global;
using static SBPDF.TSBPDFEncryptionType;
namespace SBPDFCore
{
	public delegate void TCreateTemporaryStreamEvent(object Sender, ref Stream Stream, ref bool FreeOnFinish);

}
