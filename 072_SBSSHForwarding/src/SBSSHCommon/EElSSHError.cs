namespace SBSSHCommon
{
	/// <summary>
	/// Raised for errors of the SSH components (bad data from the peer, misuse).
	/// </summary>
	public class EElSSHError : SBUtils.ESecureBlackboxError
	{
		public EElSSHError(string AMessage) : base(AMessage) { }

		public EElSSHError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) { }
	}
}
