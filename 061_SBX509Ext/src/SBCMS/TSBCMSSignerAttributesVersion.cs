namespace SBCMS
{
	/// <summary>
	/// The version of the CAdES signer-attributes attribute.
	/// </summary>
	public enum TSBCMSSignerAttributesVersion
	{
		saVersion1,
		saVersion2
	}
}
