using SBUtils;

namespace SBJSON
{
	/// <summary>
	/// Raised for malformed JSON and for a value of the wrong kind.
	/// </summary>
	public partial class EElJsonError : ESecureBlackboxError
	{
		public EElJsonError(string Message) : base(Message) {}
	}
}
