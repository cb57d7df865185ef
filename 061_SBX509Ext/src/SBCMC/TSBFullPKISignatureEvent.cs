namespace SBCMC
{
	/// <summary>
	/// Reports each signature of a signed CMC message so the host can check it.
	/// </summary>
	public delegate void TSBFullPKISignatureEvent(object Sender, SBCMS.TElCMSSignature Signature, ref bool Verified);
}
