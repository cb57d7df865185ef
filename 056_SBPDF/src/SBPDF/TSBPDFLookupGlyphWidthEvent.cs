/*
 * Delegate taking a sender and an int UCS, returning the width through ref Width.
 */
namespace SBPDF {
	public delegate void TSBPDFLookupGlyphWidthEvent(System.Object Sender, int UCS, ref int Width);
}
