namespace OblaTec.PDF.SBB
{
    /// <summary>
    /// Interface for an external PDF signer
    /// </summary>
    public interface IExternalSigner
    {
        /// <summary>
        /// callback to be passed to sigHandler.OnRemoteSign
        /// </summary>
        void SigHandler_OnRemoteSign(object Sender, byte[] Hash, ref byte[] SignedHash);
    }
}
