/*
 * Holds the resource keys for the public-key client's error messages, and forces the static
 * initialisation of the units this one depends on. Each key is the unit name, a colon and the
 * message name.
 */
using SecureBlackbox.System;
		using SBUtils;
		using SBStringList;
		using SBSSHCommon;
		using SBSSHKeyStorage;
		using SBSSHConstants;
		using SBSSHPubKeyCommon;
		using SBSSHUtils;

namespace SBSSHPubKeyClient {
	public class Unit {
		/// <summary>
		/// These are const fields, so code that reads them gets the string compiled in and does not
		/// trigger the static constructor below.
		/// </summary>
		[TResourceKeyStringAttribute()]
		public const string SErrorUnsupportedVersion = "SBSSHPubKeyClient:SErrorUnsupportedVersion";
		[TResourceKeyStringAttribute()]
		public const string SErrorInvalidPacket = "SBSSHPubKeyClient:SErrorInvalidPacket";
		[TResourceKeyStringAttribute()]
		public const string SErrorTunnelError = "SBSSHPubKeyClient:SErrorTunnelError";
		[TResourceKeyStringAttribute()]
		public const string SErrorConnectionClosed = "SBSSHPubKeyClient:SErrorConnectionClosed";
		[TResourceKeyStringAttribute()]
		public const string SInvalidPublicKey = "SBSSHPubKeyClient:SInvalidPublicKey";
		[TResourceKeyStringAttribute()]
		public const string SComponentBusy = "SBSSHPubKeyClient:SComponentBusy";
		[TResourceKeyStringAttribute()]
		public const string SUnsupportedByVersion = "SBSSHPubKeyClient:SUnsupportedByVersion";

		/// <summary>
		/// Each RunClassConstructor call runs that unit's static constructor if it has not run yet,
		/// in the listed order, before the empty method call at the end.
		/// </summary>
		static Unit() {
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHClient.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHCommon.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHConstants.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHKeyStorage.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHPubKeyCommon.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHUtils.Unit).TypeHandle);
			SBSSHPubKeyClient();
		}

		public static void SBSSHPubKeyClient() {}
	}
}
