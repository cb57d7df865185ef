using SBDataStorage;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// Raised by the blob store; passes its arguments unchanged to EElDataStorageError.
	/// </summary>
	public class EElWinAzureDataStorageError : EElDataStorageError
	{
		public EElWinAzureDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElWinAzureDataStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
