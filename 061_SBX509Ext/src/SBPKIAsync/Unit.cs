/*
 * Holds the resource keys for asynchronous public-key errors and a single shared
 * TElPublicKeyAsyncCalculator that is created on demand. GetGlobalAsyncCalculator reads and sets
 * the static GlobalAsyncCalc field. The static constructor clears that field to null before it
 * forces the type initializers of the threading, Elgamal, DSA, RSA and math units, and then calls
 * the empty SBPKIAsync hook.
 */
using SecureBlackbox.System;

namespace SBPKIAsync;

public class Unit
{
	/// <summary>
	/// The keys follow the pattern unit name, colon, message name. They cover token type
	/// mismatches, generation and decoding failures, a DSA hash size check and cancellation.
	/// </summary>
	[TResourceKeyString]
	public const string SNotAnElgamalSigningToken = "SBPKIAsync:SNotAnElgamalSigningToken";

	[TResourceKeyString]
	public const string SNotADSASigningToken = "SBPKIAsync:SNotADSASigningToken";

	[TResourceKeyString]
	public const string SNotAPrimeGenerationToken = "SBPKIAsync:SNotAPrimeGenerationToken";

	[TResourceKeyString]
	public const string SNotAnElgamalEncryptionToken = "SBPKIAsync:SNotAnElgamalEncryptionToken";

	[TResourceKeyString]
	public const string SInvalidDSAHashSize = "SBPKIAsync:SInvalidDSAHashSize";

	[TResourceKeyString]
	public const string SNotAnRSAGenerationToken = "SBPKIAsync:SNotAnRSAGenerationToken";

	[TResourceKeyString]
	public const string SNotADSAGenerationToken = "SBPKIAsync:SNotADSAGenerationToken";

	[TResourceKeyString]
	public const string SNotAnElgamalGenerationToken = "SBPKIAsync:SNotAnElgamalGenerationToken";

	[TResourceKeyString]
	public const string SRSAGenerationFailed = "SBPKIAsync:SRSAGenerationFailed";

	[TResourceKeyString]
	public const string SRSAPrivateKeyDecodingFailed = "SBPKIAsync:SRSAPrivateKeyDecodingFailed";

	[TResourceKeyString]
	public const string SDSAGenerationFailed = "SBPKIAsync:SDSAGenerationFailed";

	[TResourceKeyString]
	public const string SElgamalGenerationFailed = "SBPKIAsync:SElgamalGenerationFailed";

	[TResourceKeyString]
	public const string SComputationCanceled = "SBPKIAsync:SComputationCanceled";

	/// <summary>
	/// Shared calculator. It stays null until the first GetGlobalAsyncCalculator call.
	/// </summary>
	internal static TElPublicKeyAsyncCalculator GlobalAsyncCalc;

	static Unit()
	{
		// Starting from null makes sure the first GetGlobalAsyncCalculator call creates the
		// instance.
		GlobalAsyncCalc = null;
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBThreading.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBElgamal.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBDSA.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBMath.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBRSA.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHMath.Unit).TypeHandle );
		SBPKIAsync();
	}

	/// <summary>
	/// Returns the shared calculator and creates it on the first call. Every later call returns
	/// that same instance, so all callers share its state.
	/// </summary>
	public static TElPublicKeyAsyncCalculator GetGlobalAsyncCalculator()
	{
		if (GlobalAsyncCalc == null)
		{
			GlobalAsyncCalc = new TElPublicKeyAsyncCalculator();
		}
		return GlobalAsyncCalc;
	}

	public static void SBPKIAsync()
	{
	}
} 
