namespace SBLzma
{
	/// <summary>Receives Size decoded or encoded bytes of Buffer from Index.</summary>
	public delegate void TSBLzmaOutputFunc(byte[] Buffer, int Index, int Size);
	/// <summary>Fills up to Size bytes of Buffer from Index; 0 ends the input.</summary>
	public delegate int TSBLzmaInputFunc(byte[] Buffer, int Index, int Size);
	public delegate void TSBLzmaOnProgressFunc(ulong Processed, ulong Total, ref bool Cancel);

	/// <summary>The state of one LZMA run; Engine holds the working object of SBLzma.</summary>
	public struct TLzmaContext
	{
		public object Engine;
	}
}
