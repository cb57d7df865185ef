/*
 * Gives PdfDocument the attachment's file specification and embedded-stream dictionaries, which it
 * types and links from the AF array.
 */
using SBPDF;
using SBPDFCore;

namespace OblaTec.PDF.SBB
{
    public class PdfEmbedded : TElPDFFileAttachment
    {
        internal TElPDFDictionary GetFileSpec()
        {
            return FAttObj;
        }

        internal TElPDFDictionary GetStreamDict()
        {
            return FStreamObj.Dict;
        }
    }
}
