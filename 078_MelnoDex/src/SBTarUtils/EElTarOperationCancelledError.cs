using SBUtils;

namespace SBTarUtils
{
	/// <summary>A handler cancelled the TAR operation.</summary>
	public class EElTarOperationCancelledError : EElTarError
	{
		public EElTarOperationCancelledError(string AMessage) : base(AMessage)
		{
		}

		public EElTarOperationCancelledError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
