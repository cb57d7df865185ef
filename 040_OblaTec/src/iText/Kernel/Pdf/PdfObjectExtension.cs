/*
 * Converts iText PDF objects into engine objects owned by the given TElPDFFile. Names, strings and
 * numbers are copied by value, and any other type throws NotSupportedException.
 */
using iText.Kernel.Pdf;
using SBPDFCore;
using System;

namespace iText.Kernel.Pdf
{
    public static class PdfObjectExtension
    {
        /// <summary>
        /// Chosen over the general overload when the argument's static type is PdfName.
        /// </summary>
        public static TElPDFName ToSsb(this PdfName pdfName, TElPDFFile owner)
        {
            return new TElPDFName(owner) { Name = (pdfName as PdfName).GetValue() };
        }

        public static TElPDFObject ToSsb(this PdfObject obj, TElPDFFile owner)
        {
            if (obj.IsName())
            {
                return new TElPDFName(owner) { Name = (obj as PdfName).GetValue() };
            }
            else if (obj.IsString())
            {
                return new TElPDFString(owner) { Str = (obj as PdfString).GetValue() };
            }
            else if (obj.IsNumber())
            {
                // Every number, whether integer or not, becomes a real.
                return new TElPDFReal(owner) { RealValue = (obj as PdfNumber).GetValue() };
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
