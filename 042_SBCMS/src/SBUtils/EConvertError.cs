namespace SBUtils
{
	/// <summary>
	/// Raised when a value can't be converted (Pascal's EConvertError).
	/// </summary>
	public partial class EConvertError : ESecureBlackboxError
	{
		public EConvertError(string Message) : base(Message) {}
	}
}
