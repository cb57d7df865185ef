namespace SBCMS
{
	/// <summary>
	/// Makes a signature value elsewhere: Hash (or, with external hash calculation, the data to
	/// hash) goes out, the signature value comes back in SignedHash; false when it failed.
	/// </summary>
	public delegate bool TSBCMSRemoteSignCallback(object Sender, object Param, byte[] Hash, ref byte[] SignedHash);
}
