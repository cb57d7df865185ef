namespace SBUtils
{
	/// <summary>
	/// Raised by a method that a class doesn't implement.
	/// </summary>
	public partial class EElNotImplementedError : ESecureBlackboxError
	{
		public EElNotImplementedError(string Message) : base(Message) {}
	}
}
