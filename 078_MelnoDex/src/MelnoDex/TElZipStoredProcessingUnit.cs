namespace MelnoDex
{
	/// <summary>Stored entries (method 0): the data passes as it is, under its CRC-32.</summary>
	public class TElZipStoredProcessingUnit : TElZipProcessingUnit
	{
		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			UpdateCRC32(Buffer, Index, Size);
			DoOutputData(Buffer, Index, Size);
		}
	}
}
