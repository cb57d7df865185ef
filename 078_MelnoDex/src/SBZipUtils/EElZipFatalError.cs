namespace SBZipUtils
{
	/// <summary>The ZIP archive is broken or the operation can't go on.</summary>
	public class EElZipFatalError : EElZipError
	{
		public EElZipFatalError(string AMessage) : base(AMessage)
		{
		}

		public EElZipFatalError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
