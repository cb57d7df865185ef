namespace SBUtils
{
	/// <summary>
	/// Raised when the user cancels an operation (through a progress event).
	/// </summary>
	public partial class EElOperationCancelledError : ESecureBlackboxError
	{
		public EElOperationCancelledError(string Message) : base(Message) {}
	}
}
