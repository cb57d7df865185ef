/*
 * Writes PDF/A identification into XMP metadata. It maps the parameter's enum, which has a NONE
 * value, onto iText's PdfAConformanceLevel, named here with global::. It then sets the part and
 * conformance properties in the PDF/A identification namespace. NONE writes nothing, and a value
 * without a case throws NotSupportedException before the metadata is touched.
 */
using OblaTec.PDF.SBB;
using System;

namespace iText.Kernel.XMP
{
    public static class XMPMetaExtension
    {
        public static void SetPdfAConformanceLevel(this XMPMeta xmpMeta, PdfAConformanceLevel pdfAConformanceLevel)
        {
            if (pdfAConformanceLevel == PdfAConformanceLevel.NONE) {
                return;
            }

            // Only a placeholder: every path that reaches SetProperty has assigned it in a case.
            var evidenceLevel = default(global::iText.Kernel.Pdf.PdfAConformanceLevel);

            // Each case maps to the iText level of the same name. PDF_A_2B, for example, gives
            // part "2" and conformance "B".
            switch (pdfAConformanceLevel) {
                case PdfAConformanceLevel.PDF_A_1A:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_1A;
                    break;

                case PdfAConformanceLevel.PDF_A_1B:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_1B;
                    break;

                case PdfAConformanceLevel.PDF_A_2A:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_2A;
                    break;

                case PdfAConformanceLevel.PDF_A_2B:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_2B;
                    break;

                case PdfAConformanceLevel.PDF_A_2U:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_2U;
                    break;

                case PdfAConformanceLevel.PDF_A_3A:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_3A;
                    break;

                case PdfAConformanceLevel.PDF_A_3B:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_3B;
                    break;

                case PdfAConformanceLevel.PDF_A_3U:
                    evidenceLevel = global::iText.Kernel.Pdf.PdfAConformanceLevel.PDF_A_3U;
                    break;

                default:
                    throw new NotSupportedException();
            }

            // Both values come from the mapped iText level, the part as the digit and the
            // conformance as the letter A, B or U.
            xmpMeta.SetProperty("http://www.aiim.org/pdfa/ns/id/", "part", evidenceLevel.GetPart());
            xmpMeta.SetProperty("http://www.aiim.org/pdfa/ns/id/", "conformance", evidenceLevel.GetConformance());
        }
    }
}
