namespace SBCMC
{
	/// <summary>
	/// The kind of request a CMC tagged request carries.
	/// </summary>
	public enum TSBTaggedRequestType
	{
		trtUnknown,
		trtPKCS10,
		trtCRMF,
		trtExternal
	}
}
