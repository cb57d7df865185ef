/*
 * Abstract base whose constructor calls SBPDFSecurity.__Global.Initialize() each time any derived
 * handler is created.
 */
using System.Collections.Concurrent;
using OblaTec.Signer.Abstraction;

namespace OblaTec.PDF.SBB.Abstraction
{
    public abstract class PdfHandler
    {
        public PdfHandler()
        {
            SBPDFSecurity.__Global.Initialize();
        }
    }
}
