using SBUtils;

namespace SBPEM
{
	/// <summary>
	/// The state of a streamed Base64 encoding or decoding: the bytes or characters left over from
	/// the last call, and the line layout of the output.
	/// </summary>
	public struct TSBBase64Context
	{
		public byte[] Tail;
		public int TailSize;
		public int LineSize;
		public int LinePos;
		public TSBEOLMarker EOLMarker;
		public bool TrailingEOL;
		public bool LiberalMode;
		public bool PaddingSeen;
	}
}
