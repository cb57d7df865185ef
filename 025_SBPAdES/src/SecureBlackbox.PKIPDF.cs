using System.Threading.Tasks;

namespace SBPAdES
{
    /// <summary>
    /// An event introduced to support remote (server-side) signing.
    /// Launch by a signer or verifier as soon as it is ready to process the hash.
    /// </summary>
    /// <param name="sender">Event sender, normally the signer that called the event.</param>
    /// <param name="hash">The hash over which a signature is expected.</param>
    public delegate Task<byte[]> TSBPDFRemoteSignAsyncEvent(object sender, byte[] hash);
}
