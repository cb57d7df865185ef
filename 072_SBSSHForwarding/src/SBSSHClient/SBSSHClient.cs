/*
 * Defines the class-reference helpers for the SSH client's tunnel list, tunnel connection and
 * client classes, so each class can be created through its helper instead of a direct constructor
 * call. Each helper's static constructor stores the single Instance and then forces the described
 * class's own static initialisation to run. Each instance constructor records the described type
 * and sets FClassParent to the base class's helper, so the helper chain follows the inheritance
 * chain.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SecureBlackbox.System;
using SBStringList;
using SBSSHCommon;
using SBSSHTerm;
using SBSSHKeyStorage;

namespace SBSSHClient {
	[ToolboxItem(false)]
	public partial class TElSSHClientTunnelList : SBSSHCommon.TElSSHTunnelList {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSSHClientTunnelList : SBSSHCommon.TElSSHTunnelList.MetaTElSSHTunnelList {
			static MetaTElSSHClientTunnelList() { Instance = new MetaTElSSHClientTunnelList(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHClientTunnelList).TypeHandle); }
			/// <summary>
			/// Reading MetaTElSSHTunnelList.Instance here runs that helper's static constructor
			/// first if it has not run yet, so FClassParent always receives a constructed helper.
			/// </summary>
			public MetaTElSSHClientTunnelList() { FInstanceTypeHandle = typeof(TElSSHClientTunnelList).TypeHandle; FClassParent = MetaTElSSHTunnelList.Instance; }
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSSHClientTunnelList(AOwner); }
			public override object CreateInstance() { return new TElSSHClientTunnelList(); }
		}
	}

	public partial class TElSSHClientTunnelConnection : SBSSHCommon.TElSSHTunnelConnection {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElSSHClientTunnelConnection : SBSSHCommon.TElSSHTunnelConnection.MetaTElSSHTunnelConnection {
			static MetaTElSSHClientTunnelConnection() { Instance = new MetaTElSSHClientTunnelConnection(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHClientTunnelConnection).TypeHandle); }
			public MetaTElSSHClientTunnelConnection() { FInstanceTypeHandle = typeof(TElSSHClientTunnelConnection).TypeHandle; FClassParent = MetaTElSSHTunnelConnection.Instance; }
			/// <summary>
			/// The connection helper overrides only the parameterless factory, because its base
			/// helper has no owner overload to override.
			/// </summary>
			public override object CreateInstance() { return new TElSSHClientTunnelConnection(); }
		}
	}

	public partial class TElSSHClient : SBSSHCommon.TElSSHClass {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSSHClient : SBSSHCommon.TElSSHClass.MetaTElSSHClass {
			static MetaTElSSHClient() { Instance = new MetaTElSSHClient(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHClient).TypeHandle); }
			public MetaTElSSHClient() { FInstanceTypeHandle = typeof(TElSSHClient).TypeHandle; FClassParent = MetaTElSSHClass.Instance; }
			/// <summary>
			/// The owner overload passes AOwner to the TElSSHClient constructor, while the
			/// parameterless one creates a client with no owner.
			/// </summary>
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSSHClient(AOwner); }
			public override object CreateInstance() { return new TElSSHClient(); }
		}
	}
}
