using SBUtils;

namespace SBTarUtils
{
	/// <summary>The TAR archive is broken or can't be processed further.</summary>
	public class EElTarFatalError : EElTarError
	{
		public EElTarFatalError(string AMessage) : base(AMessage)
		{
		}

		public EElTarFatalError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
