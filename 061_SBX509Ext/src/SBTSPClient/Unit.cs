/*
 * The static constructor forces the type initializers of the units this namespace depends on,
 * among them ASN.1, PKCS#7, the TSP and PKI common units, certificate storage and messages, and
 * then runs the empty SBTSPClient hook. The unit defines no other members.
 */
namespace SBTSPClient;

public class Unit
{
	/// <summary>
	/// RunClassConstructor runs each type initializer at most once, so naming a unit that is
	/// already initialized does no harm.
	/// </summary>
	static Unit()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBConstants.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1Tree.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKCS7.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKICommon.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBTSPCommon.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBCustomCertStorage.Unit).TypeHandle );
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBMessages.Unit).TypeHandle );
		SBTSPClient();
	}

	public static void SBTSPClient()
	{
	}
}
