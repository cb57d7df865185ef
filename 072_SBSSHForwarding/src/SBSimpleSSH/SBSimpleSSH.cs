/*
 * Holds the resource keys for the simple SSH client's connection messages and forces the static
 * initialisation of the units it depends on. It also declares the class-reference helper for the
 * simple client component. The helper is a root with no parent link, and its static constructor
 * builds the single Instance before running the client class's static initialisation.
 */
using System;
using System.ComponentModel;
using SecureBlackbox.System;
using SBUtils;
using SBStringList;
using SBSSHCommon;
using SBSSHTerm;
using SBSocket;
using SBSSHClient;
using SBSSHConstants;
using SBSSHKeyStorage;

namespace SBSimpleSSH {
	public class Unit {
		/// <summary>
		/// Each key is the unit name, a colon and a message name. SConnError and SConnError2 are
		/// separate keys, each with its own string.
		/// </summary>
		[TResourceKeyStringAttribute()]
		public const string SConnAlreadyEstablished = "SBSimpleSSH:SConnAlreadyEstablished";
		[TResourceKeyStringAttribute()]
		public const string SConnLost = "SBSimpleSSH:SConnLost";
		[TResourceKeyStringAttribute()]
		public const string SConnFailed = "SBSimpleSSH:SConnFailed";
		[TResourceKeyStringAttribute()]
		public const string SConnError = "SBSimpleSSH:SConnError";
		[TResourceKeyStringAttribute()]
		public const string SConnError2 = "SBSimpleSSH:SConnError2";
		[TResourceKeyStringAttribute()]
		public const string SNotConnected = "SBSimpleSSH:SNotConnected";

		/// <summary>
		/// The dependency units are initialised in the listed order, and each static constructor
		/// runs at most once however many units request it.
		/// </summary>
		static Unit() {
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBStringList.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHCommon.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHTerm.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSocket.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHClient.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHConstants.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHKeyStorage.Unit).TypeHandle);
			SBSimpleSSH();
		}

		/// <summary>
		/// The static constructor calls this method last, after every dependency has been
		/// initialised.
		/// </summary>
		public static void SBSimpleSSH() {}
	}

	public partial class TElSimpleSSHClient : System.ComponentModel.Component, System.IDisposable {

		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSimpleSSHClient : SecureBlackbox.System.TClassReference {
			static MetaTElSimpleSSHClient() { Instance = new MetaTElSimpleSSHClient(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSimpleSSHClient).TypeHandle); }
			/// <summary>
			/// FClassParent is not set here, which matches the other root helpers that derive
			/// straight from TClassReference.
			/// </summary>
			public MetaTElSimpleSSHClient() { FInstanceTypeHandle = typeof(TElSimpleSSHClient).TypeHandle; }
			/// <summary>
			/// The owner overload passes AOwner to the TElSimpleSSHClient constructor, while the
			/// parameterless overload creates a client with no owner.
			/// </summary>
			public virtual object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSimpleSSHClient(AOwner); }
			public virtual object CreateInstance() { return new TElSimpleSSHClient(); }
		}
	}
}
