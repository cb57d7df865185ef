namespace SBCMC
{
	/// <summary>
	/// Reports each signed CMC message so the host can check its signature.
	/// </summary>
	public delegate void TSBFullPKISignatureEvent(object Sender, SBCMS.TElSignedCMSMessage Message, ref bool Verified);
}
