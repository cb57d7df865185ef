namespace SBCMS
{
	/// <summary>
	/// How a signature policy store holds the policy: the document itself or its URI.
	/// </summary>
	public enum TSBCMSSignaturePolicyStoreType
	{
		pstDocument,
		pstURI
	}
}
