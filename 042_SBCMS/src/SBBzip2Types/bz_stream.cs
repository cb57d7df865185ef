namespace SBBzip2Types
{
	/// <summary>
	/// The state of one bzip2 run, kept in the caller's context record; Engine holds the working
	/// object of SBBzip2.
	/// </summary>
	public struct bz_stream
	{
		public object Engine;
		public uint total_in_lo32;
		public uint total_out_lo32;
	}
}
