/*
 * Holds the PKCS#5 error resource keys and five parallel lookup tables of seven entries each,
 * covering the supported password-based algorithms. Index i in every table describes one
 * algorithm: its id, its name, its hash id, its block id and its scheme id. For this reason all
 * five arrays must keep the same length and order, and an entry added to one must be added at the
 * same index in the others. The static constructor fills the tables first. It then forces the type
 * initializers of the ASN.1, HMAC, PKCS#7, RC2 and utility units, and ends by calling the empty
 * SBPKCS5 hook.
 */
using SecureBlackbox.System;

namespace SBPKCS5;

public class Unit
{
	/// <summary>
	/// Each key has the form unit name, colon, message name, and carries the TResourceKeyString
	/// attribute.
	/// </summary>
	[TResourceKeyString]
	public const string SUnsupportedAlgorithm = "SBPKCS5:SUnsupportedAlgorithm";

	[TResourceKeyString]
	public const string SInvalidParameters = "SBPKCS5:SInvalidParameters";

	[TResourceKeyString]
	public const string SInternalError = "SBPKCS5:SInternalError";

	[TResourceKeyString]
	public const string SInvalidPassword = "SBPKCS5:SInvalidPassword";

	[TResourceKeyString]
	public const string SDigestTooShort = "SBPKCS5:SDigestTooShort";

	[TResourceKeyString]
	public const string SInvalidSaltOrIterationCount = "SBPKCS5:SInvalidSaltOrIterationCount";

	internal static readonly int[] SB_PKCS5_SUPPORTED_ALGs;

	internal static readonly SBUtils.TBufferTypeConst[] SB_PKCS5_SUPPORTED_OIDs;

	internal static readonly int[] SB_PKCS5_HASH_FUNCTIONS;

	internal static readonly int[] SB_PKCS5_BLOCK_FUNCTIONS;

	internal static readonly int[] SB_PKCS5_PBES_FUNCTIONS;

	static Unit()
	{
		// Algorithm ids. An entry's position here is the index that the four tables below use for
		// the same algorithm.
		int[] array = new int[7];
		array[0] = 29217;
		array[1] = 29219;
		array[2] = 29221;
		array[3] = 29218;
		array[4] = 29220;
		array[5] = 29222;
		array[6] = 29250;
		SB_PKCS5_SUPPORTED_ALGs = array;
		// Names for the ids above, in the same order. Only the last entry lacks the PKCS12 prefix.
		SBUtils.TBufferTypeConst[] array2 = new SBUtils.TBufferTypeConst[7];
		array2[0] = (SBUtils.TBufferTypeConst)"PKCS12/SHA1+A2";
		array2[1] = (SBUtils.TBufferTypeConst)"PKCS12/SHA1+DESEDE2";
		array2[2] = (SBUtils.TBufferTypeConst)"PKCS12/SHA1+DESEDE3";
		array2[3] = (SBUtils.TBufferTypeConst)"PKCS12/MD5+A2";
		array2[4] = (SBUtils.TBufferTypeConst)"PKCS12/MD5+DESEDE2";
		array2[5] = (SBUtils.TBufferTypeConst)"PKCS12/MD5+DESEDE3";
		array2[6] = (SBUtils.TBufferTypeConst)"PBES2";
		SB_PKCS5_SUPPORTED_OIDs = array2;
		// Hash id for each algorithm. Entries 0 to 2 and entries 3 to 5 repeat the same three
		// values in the same order. The PBES2 entry holds 32767 here and also in the block table.
		int[] array3 = new int[7];
		array3[0] = 28931;
		array3[1] = 28930;
		array3[2] = 28929;
		array3[3] = 28931;
		array3[4] = 28930;
		array3[5] = 28929;
		array3[6] = 32767;
		SB_PKCS5_HASH_FUNCTIONS = array3;
		// Block id for each algorithm. The first three entries share one value and the next three
		// share another, matching the SHA1 and MD5 name groups.
		int[] array4 = new int[7];
		array4[0] = 28674;
		array4[1] = 28674;
		array4[2] = 28674;
		array4[3] = 28676;
		array4[4] = 28676;
		array4[5] = 28676;
		array4[6] = 32767;
		SB_PKCS5_BLOCK_FUNCTIONS = array4;
		// Scheme id for each algorithm. The six PKCS12 entries share one value, while the PBES2
		// entry repeats its own algorithm id, 29250.
		int[] array5 = new int[7];
		array5[0] = 29249;
		array5[1] = 29249;
		array5[2] = 29249;
		array5[3] = 29249;
		array5[4] = 29249;
		array5[5] = 29249;
		array5[6] = 29250;
		SB_PKCS5_PBES_FUNCTIONS = array5;
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1Tree.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBConstants.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBHMAC.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKCS7.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBRC2.__Global).TypeHandle);
		SBPKCS5();
	}

	public static void SBPKCS5()
	{
	}
}
