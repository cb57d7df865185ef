namespace SBUtils
{
	public partial class EElCertStorageError
	{
		public EElCertStorageError(int ErrorCode, int SupplErrorCode, string Message) : base(ErrorCode, SupplErrorCode, Message) {}

		public EElCertStorageError(int ErrorCode, string Message) : base(ErrorCode, Message) {}

		public EElCertStorageError(int ErrorCode, int SupplErrorCode, string MessageFormat, string Param1) : base(ErrorCode, SupplErrorCode, MessageFormat, Param1) {}

		public EElCertStorageError(int ErrorCode, int SupplErrorCode, string MessageFormat, int Param1) : base(ErrorCode, SupplErrorCode, MessageFormat, Param1) {}
	}
}
