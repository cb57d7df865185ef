namespace SBZCommonUnit
{
	/// <summary>
	/// The state of one compression or decompression run, kept in the caller's context record;
	/// Engine holds the working object of SBZlib (a deflater or inflater).
	/// </summary>
	public struct TZStreamRec
	{
		public object Engine;
		public int total_in;
		public int total_out;
	}
}
