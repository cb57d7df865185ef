/*
 * Lists PDF/A parts 1 to 3 with their conformance levels, plus NONE.
 */
namespace OblaTec.PDF.SBB
{
    public enum PdfAConformanceLevel
    {
        NONE,
        PDF_A_1A,
        PDF_A_1B,
        PDF_A_2A,
        PDF_A_2B,
        PDF_A_2U,
        PDF_A_3A,
        PDF_A_3B,
        PDF_A_3U
    }
}
