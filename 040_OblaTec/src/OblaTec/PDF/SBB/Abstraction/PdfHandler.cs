namespace OblaTec.PDF.SBB.Abstraction
{
    /// <summary>
    /// Base class for PDF handling functionality
    /// </summary>
    public abstract class PdfHandler
    {
        /// <summary>
        /// Constructor for PDF handler class.
        /// Calls the module initializer for Blackbox.
        /// </summary>
        public PdfHandler()
        {
            // SecureBlackbox PDF security has to be set up before any handler uses it, so every
            // derived handler runs this first.
            SBPDFSecurity.__Global.Initialize();
        }
    }
}
