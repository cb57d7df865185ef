/*
 * Holds the state for one IDEA operation: 52 sixteen-bit subkeys, plus 8-byte vector and tail
 * buffers that Initialize allocates.
 */
namespace SBIDEA
{
	public struct TIDEAContext
	{
		public ushort[] ExpandedKey;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;
		public int BytesLeft;
		
		public void Initialize()
		{
			ExpandedKey = new ushort[52];
			Vector = new byte[8];
			Tail = new byte[8];
		}
	}
	
	internal static class TIDEABuffer
	{
		public static byte[] Value;
	}
}
