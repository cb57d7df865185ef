/*
 * Ties initialization of the SBTSPServer unit to its dependencies. When the Unit type is first
 * used, the static constructor runs the listed units' class constructors in order, then calls an
 * empty SBTSPServer method. The unit holds no state and no other members.
 */
using SBASN1;
using SBASN1Tree;
using SecureBlackbox.System;
using SBUtils;
using SBRandom;
using SBRSA;
using SBSHA;
using SBX509;
using SBX509Ext;
using SBPublicKeyCrypto;
using SBRDN;
using SBPKCS7;
using SBPKCS7Utils;
using SBCustomCertStorage;
using SBTSPCommon;
using SBConstants;

namespace SBTSPServer
{
public class Unit
{
	/// <summary>
	/// RunClassConstructor runs a given static constructor no more than once, so other units
	/// triggering the same dependencies do not repeat their initialization.
	/// </summary>
	static Unit()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBASN1Tree.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKCS7.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBMessages.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKICommon.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBTSPCommon.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBConstants.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBCustomCertStorage.Unit).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBPKCS7Utils.Unit).TypeHandle);
		SBTSPServer();
	}

	/// <summary>
	/// This method has an empty body. The static constructor calls it last, after all dependencies
	/// have been initialized.
	/// </summary>
	public static void SBTSPServer()
	{}
}
}
