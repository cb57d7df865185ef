/*
 * Exposes the attachment's file specification and stream dictionaries, which
 * PdfDocument.AddAttachedFile edits after registering it.
 */
namespace OblaTec.PDF.SBB
{
    /// <inheritdoc />
    public class PdfEmbedded : SBPDF.TElPDFFileAttachment
    {
        internal SBPDFCore.TElPDFDictionary GetFileSpec() => FAttObj;
        internal SBPDFCore.TElPDFDictionary GetStreamDict() => FStreamObj.Dict;
    }
}
