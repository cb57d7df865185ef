/*
 * Lookup tables for the PKCS#5 password-based schemes. The five arrays run in parallel with 7
 * entries each, so index i in every array describes the same scheme. In order, they hold its
 * algorithm number, its OID bytes, a hash function code, a block cipher code and a scheme family
 * code. The message strings are texts for errors; SUnsupportedAlgorithm takes one format argument.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBPKCS5
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global
	{
		internal const string SUnsupportedAlgorithm = "Unsupported algorithm: {0}";
		internal const string SInvalidParameters = "Invalid parameters";
		internal const string SInternalError = "Internal error";
		internal const string SDigestTooShort = "Digest too short";
		internal const string SInvalidSaltOrIterationCount = "Invalid salt or iteration count";
		/// <summary>
		/// All five arrays must keep this length and stay in the same order, or indexes will pair
		/// the wrong values.
		/// </summary>
		internal const int SB_PKCS5_SUPPORTED_COUNT = 7;
		internal static readonly int[] SB_PKCS5_SUPPORTED_ALGs;
		internal static readonly SBUtils.TBufferTypeConst[] SB_PKCS5_SUPPORTED_OIDs;
		internal static readonly int[] SB_PKCS5_HASH_FUNCTIONS;
		internal static readonly int[] SB_PKCS5_BLOCK_FUNCTIONS;
		internal static readonly int[] SB_PKCS5_PBES_FUNCTIONS;
		private __Global()
		{
		}
		static __Global()
		{
			// Six entries share PBES code 29249. The last entry, 29250, lists itself as its PBES
			// code and has 32767 in its hash and block slots instead of a real function code.
			SB_PKCS5_SUPPORTED_ALGs = new int[7]
			{
				29217, 29219, 29221, 29218, 29220, 29222, 29250
			};
			// Each OID is a raw byte string that shares a common prefix and differs only in its
			// final byte.
			SB_PKCS5_SUPPORTED_OIDs = new SBUtils.TBufferTypeConst[7]
			{
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u0001",
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u0003",
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u000A",
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u0004",
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u0006",
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u000B",
				(SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0005\u000D"
			};
			SB_PKCS5_HASH_FUNCTIONS = new int[7]
			{
				28931, 28930, 28929, 28931, 28930, 28929, 32767
			};
			SB_PKCS5_BLOCK_FUNCTIONS = new int[7]
			{
				28674, 28674, 28674, 28676, 28676, 28676, 32767
			};
			SB_PKCS5_PBES_FUNCTIONS = new int[7]
			{
				29249, 29249, 29249, 29249, 29249, 29249, 29250
			};
		}
	}
}
