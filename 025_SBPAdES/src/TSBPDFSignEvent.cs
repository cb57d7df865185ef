namespace SBPAdES
{
	/// <summary>
	/// Raised before and after the CMS message of a PAdES signature is signed.
	/// </summary>
	public delegate void TSBPDFSignEvent(object Sender, SBCMS.TElSignedCMSMessage CMS);
}
