/*
 * Delegate that can set a Stream and its FreeOnClose flag through ref parameters.
 */
namespace SBPDFCore {
	public delegate void TSBPDFCreateTemporaryStreamEvent(System.Object Sender, ref System.IO.Stream Stream, ref bool FreeOnClose);
}
