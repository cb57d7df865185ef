namespace SBPKCS7
{
	/// <summary>
	/// The content type of a PKCS#7 message, in the order of the PKCS#7 OIDs.
	/// </summary>
	public enum TSBPKCS7ContentType
	{
		ctData,
		ctSignedData,
		ctEnvelopedData,
		ctSignedAndEnvelopedData,
		ctDigestedData,
		ctEncryptedData,
		ctAuthenticatedData,
		ctCustom
	}
}
