/*
 * Holds an expanded key as three jagged arrays of 32-bit words.
 */
namespace SBCamellia
{
	public struct TSBCamelliaExpandedKey
	{
		public uint[][] K;

		public uint[][] KE;

		public uint[][] KW;
	}
}
