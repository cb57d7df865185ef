namespace SBDC
{
	/// <summary>
	/// How a remote signature is made: the signer returns a bare PKCS#1 value that the local side
	/// wraps, or the signer builds the whole PKCS#7 (dedicated P7) message.
	/// </summary>
	public enum TSBDCAsyncSignMethod
	{
		asmPKCS1,
		amDedicatedP7
	}
}
