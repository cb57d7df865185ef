namespace MelnoDex
{
	/// <summary>The user cancelled the operation from a progress event.</summary>
	public class EElZipOperationCancelledError : SBZipUtils.EElZipError
	{
		public EElZipOperationCancelledError(string AMessage) : base(AMessage)
		{
		}

		public EElZipOperationCancelledError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
