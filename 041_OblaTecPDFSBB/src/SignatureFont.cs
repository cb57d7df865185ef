/*
 * Immutable holder for the four linked objects that make up one generated signature font, handed
 * from CreateSignatureFont to AddTrueTypeFont, which adds each to the widget.
 */
using System;
using SBPDF;

namespace OblaTec.PDF.SBB
{
    [Serializable]
    class SignatureFont
    {
        public readonly TElPDFCompositeFont Font0;
        public readonly TElPDFCIDFont CidFont;
        public readonly TElPDFCIDSystemInfo SystemInfo;
        public readonly TElPDFCIDFontDescriptor FontDescriptor;

        public SignatureFont(TElPDFCompositeFont font0, TElPDFCIDFont cIDFont, TElPDFCIDSystemInfo systemInfo, TElPDFCIDFontDescriptor fontDescriptor)
        {
            Font0 = font0;
            CidFont = cIDFont;
            SystemInfo = systemInfo;
            FontDescriptor = fontDescriptor;
        }
    }
}
