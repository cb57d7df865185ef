/*
 * Delegate taking a sender and an int UCS, returning a glyph-name string.
 */
namespace SBPDF {
	public delegate string TSBPDFLookupGlyphNameEvent(System.Object Sender, int UCS);
}
