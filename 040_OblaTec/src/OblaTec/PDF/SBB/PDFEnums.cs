using System;

namespace OblaTec.PDF.SBB
{
    /// <summary>
    /// The form to use for the conformance level in the generated PDF.
    /// </summary>
    /// <remarks>
    /// More info regarding <see href="https://redkiteparalegal.com/pdf-a-conformance/">PDF conformance clauses</see> online.
    /// </remarks>
    public enum PdfAConformanceLevel
    {
        /// <summary>
        /// No conformance level.
        /// </summary>
        NONE,

        /// <summary>
        /// Level A for PDF 1.4. Tagged PDF
        /// </summary>
        PDF_A_1A,

        /// <summary>
        /// Level B for PDF 1.4. The recommended option for PDF 1.4 conformance.
        /// </summary>
        PDF_A_1B,

        /// <summary>
        /// Level A for PDF 1.7. Tagged PDF
        /// </summary>
        PDF_A_2A,

        /// <summary>
        /// Level B for PDF 1.7. The recommended option for PDF 1.7 conformance.
        /// </summary>
        PDF_A_2B,

        /// <summary>
        /// Level U for PDF 1.7. Provides the same guarantees of optional content preservation as level B, but does not provide guarantees about reliable text extraction.
        /// </summary>
        PDF_A_2U,

        /// <summary>
        /// Level A for PDF 1.7. Tagged PDF
        /// </summary>
        PDF_A_3A,

        /// <summary>
        /// Level B for PDF 1.7.
        /// </summary>
        PDF_A_3B,

        /// <summary>
        /// Level U for PDF 1.7.
        /// </summary>
        PDF_A_3U,
    }

    /// <summary>
    /// Defines the permissions given to the PDF file
    /// ISO-32000-1: Table 22 – User Access Permissions
    /// </summary>
    [Flags]
    public enum PdfPermission
    {
        //aggregate permission options
        /// <summary>
        /// No permissions to be set.
        /// </summary>
        None = 0, // Entire permission bits zero.

        /// <summary>
        /// Remove all the permissions.
        /// </summary>
        DisableAll = 0,

        /// <summary>
        /// Allows changing the contents of the document.
        /// </summary>
        AllowModify = 1 << 0,

        /// <summary>
        /// Allows text and graphics to be copied/extracted.
        /// </summary>
        AllowExtract = 1 << 1,

        /// <summary>
        /// Allows annotations to be added or modified, including the filling of form fields.
        /// </summary>
        AllowAnnotations = 1 << 2,

        /// <summary>
        /// Allows filling in of form fields, even without modifying annotations.
        /// </summary>
        AllowFillInForms = 1 << 3,

        /// <summary>
        /// Allows text content to be accessed for the usage of accessibility technology, such as speech synthesis, Braille display and screenshot magnification.
        /// </summary>
        AllowExtractAcc = 1 << 4,

        /// <summary>
        /// Allows high level assembling or changing of the documents. Does not allow page rotation, deletion, and creation of document outline.
        /// </summary>
        AllowAssemble = 1 << 5,

        /// <summary>
        /// Allows low quality printing of the document.
        /// </summary>
        AllowLowQualityPrint = 1 << 6,

        /// <summary>
        /// Allows high quality printing of the document.
        /// </summary>
        AllowHighQualityPrint = 1 << 7,

        /// <summary>
        /// Allows printing in any quality.
        /// </summary>
        Print = AllowLowQualityPrint | AllowHighQualityPrint,

        /// <summary>
        /// Highest level available for Blackbox. Allows everything.
        /// </summary>
        EnableAll = 0xFF,

        /// <summary>
        /// Allows everything required for the default Signing process without any other PDF features enabled or modifications allowed.
        /// </summary>
        DefaultSign = Print | AllowExtract,
    }
}
