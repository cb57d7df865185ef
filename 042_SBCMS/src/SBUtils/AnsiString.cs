namespace SBUtils
{
	/// <summary>
	/// An 8-bit string of the Pascal source, held as its bytes.
	/// </summary>
	public struct AnsiString
	{
		public byte[] Data;
	}
}
