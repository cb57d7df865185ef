/*
 * Two-way choice between a default and a custom XMP template.
 */
namespace OblaTec.PDF.SBB.PdfA
{
    public enum XmpTemplate
    {
        Default,
        Custom
    }
}
