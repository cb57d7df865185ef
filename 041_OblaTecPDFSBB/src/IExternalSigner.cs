/*
 * Callback contract that receives hash bytes and hands back the signed bytes through the ref
 * parameter.
 */
using System.Runtime.CompilerServices;

namespace OblaTec.PDF.SBB
{
    public interface IExternalSigner
    {
        void SigHandler_OnRemoteSign(object Sender, byte[] Hash, ref byte[] SignedHash);
    }
}
