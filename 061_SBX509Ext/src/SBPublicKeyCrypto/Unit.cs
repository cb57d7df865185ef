/*
 * Holds the public-key error resource keys and TrimParam, a helper that removes leading zero bytes
 * from a parameter. The static constructor forces the type initializers of the RSA, DSA, PEM,
 * ASN.1 tree, X.509 and utility units before it runs the empty SBPublicKeyCrypto hook.
 */
using System;
using System.Runtime.InteropServices;
using SecureBlackbox.System;

namespace SBPublicKeyCrypto;

public class Unit
{
	/// <summary>
	/// Each key is the unit name, a colon and the message name. They cover unsupported operations
	/// and algorithms, PEM and encoding errors, key lookup and key material problems, and failed
	/// encryption, decryption or signing.
	/// </summary>
	[TResourceKeyString]
	public const string SUnsupportedOperation = "SBPublicKeyCrypto:SUnsupportedOperation";

	[TResourceKeyString]
	public const string SBufferTooSmall = "SBPublicKeyCrypto:SBufferTooSmall";

	[TResourceKeyString]
	public const string SInternalError = "SBPublicKeyCrypto:SInternalError";

	[TResourceKeyString]
	public const string SUnsupportedAlgorithm = "SBPublicKeyCrypto:SUnsupportedAlgorithm";

	[TResourceKeyString]
	public const string SUnsupportedAlgorithmInt = "SBPublicKeyCrypto:SUnsupportedAlgorithmInt";

	[TResourceKeyString]
	public const string SInvalidPEM = "SBPublicKeyCrypto:SInvalidPEM";

	[TResourceKeyString]
	public const string SPEMWriteError = "SBPublicKeyCrypto:SPEMWriteError";

	[TResourceKeyString]
	public const string SInvalidKeyMaterialType = "SBPublicKeyCrypto:SInvalidKeyMaterialType";

	[TResourceKeyString]
	public const string SInvalidPublicKey = "SBPublicKeyCrypto:SInvalidPublicKey";

	[TResourceKeyString]
	public const string SInvalidSecretKey = "SBPublicKeyCrypto:SInvalidSecretKey";

	[TResourceKeyString]
	public const string SInvalidPassphrase = "SBPublicKeyCrypto:SInvalidPassphrase";

	[TResourceKeyString]
	public const string SInputTooLong = "SBPublicKeyCrypto:SInputTooLong";

	[TResourceKeyString]
	public const string SPublicKeyNotFound = "SBPublicKeyCrypto:SPublicKeyNotFound";

	[TResourceKeyString]
	public const string SSecretKeyNotFound = "SBPublicKeyCrypto:SSecretKeyNotFound";

	[TResourceKeyString]
	public const string SBadKeyMaterial = "SBPublicKeyCrypto:SBadKeyMaterial";

	[TResourceKeyString]
	public const string SEncryptionFailed = "SBPublicKeyCrypto:SEncryptionFailed";

	[TResourceKeyString]
	public const string SDecryptionFailed = "SBPublicKeyCrypto:SDecryptionFailed";

	[TResourceKeyString]
	public const string SSigningFailed = "SBPublicKeyCrypto:SSigningFailed";

	[TResourceKeyString]
	public const string SUnsupportedEncryptionType = "SBPublicKeyCrypto:SUnsupportedEncryptionType";

	[TResourceKeyString]
	public const string SBadSignatureFormatting = "SBPublicKeyCrypto:SBadSignatureFormatting";

	[TResourceKeyString]
	public const string SOnlyDetachedSigningSupported = "SBPublicKeyCrypto:SOnlyDetachedSigningSupported";

	[TResourceKeyString]
	public const string SUnsupportedCertType = "SBPublicKeyCrypto:SUnsupportedCertType";

	[TResourceKeyString]
	public const string SInvalidSignatureEncoding = "SBPublicKeyCrypto:SInvalidSignatureEncoding";

	[TResourceKeyString]
	public const string SInvalidEncoding = "SBPublicKeyCrypto:SInvalidEncoding";

	[TResourceKeyString]
	public const string SInvalidInput = "SBPublicKeyCrypto:SInvalidInput";

	static Unit()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBConstants.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBRSA.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBDSA.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPEM.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1Tree.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBX509.Unit).TypeHandle );
		SBPublicKeyCrypto();
	}

	/// <summary>
	/// Returns a new array that holds Par without its leading zero bytes, and it never returns an
	/// empty array: if Par is null, empty or all zeros, the result is a single zero byte. Par
	/// itself is not changed. For {0, 0, 5, 7}, StartIndex stops at 2, Count is 2 and the result is
	/// {5, 7}.
	/// </summary>
	internal static byte[] TrimParam([In] byte[] Par)
	{
		int StartIndex = 0;
		// A null Par counts as length 0, so the loop does not run and Par is never indexed.
		while (StartIndex < ((Par != null) ? Par.Length : 0) && Par[StartIndex] == 0)
		{
			StartIndex++;
		}
		// For {0, 0}, StartIndex reaches 2 and Count is 0, which leaves Result empty for the check
		// below.
		int Count = ((Par != null) ? Par.Length : 0) - StartIndex;
		byte[] Result = new byte[Count];
		// Array.Copy is skipped when nothing remains after the zeros.
		if (Count > 0)
		{
			Array.Copy(Par, StartIndex, Result, 0, Count);
		}
		// An empty result becomes {0}, so callers always get at least one byte to work with.
		if (((Result != null) ? Result.Length : 0) == 0)
		{
			Result = new byte[1];
			Result[0] = 0;
		}
		return Result;
	}

	public static void SBPublicKeyCrypto()
	{
	}
}
