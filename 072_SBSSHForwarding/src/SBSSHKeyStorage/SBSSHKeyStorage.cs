/*
 * Defines the class-reference helpers for the SSH key class and the key-storage classes, so keys
 * and storages can be created through a helper's factory methods. Each helper's static constructor
 * builds its single Instance and then forces the described class's static initialisation. The
 * memory storage helper sets FClassParent to the custom storage helper and overrides both
 * factories to build a memory storage. The key helper and the custom storage helper are roots with
 * no parent link.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SecureBlackbox.System;
using SBUtils;
using SBStringList;

namespace SBSSHKeyStorage {
	public partial class TElSSHKey : System.IDisposable {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElSSHKey : SecureBlackbox.System.TClassReference {
			static MetaTElSSHKey() { Instance = new MetaTElSSHKey(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHKey).TypeHandle); }
			/// <summary>
			/// The key helper is a root: it sets only the type handle and has one factory with no
			/// owner, because TElSSHKey is not a Component.
			/// </summary>
			public MetaTElSSHKey() { FInstanceTypeHandle = typeof(TElSSHKey).TypeHandle; }
			public virtual object CreateInstance() { return new TElSSHKey(); }
		}
	}

	[ToolboxItem(false)]
	public partial class TElSSHCustomKeyStorage : System.ComponentModel.Component, System.IDisposable {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSSHCustomKeyStorage : SecureBlackbox.System.TClassReference {
			/// <summary>
			/// This is the base helper for key storages. Its static field Instance is what derived
			/// storage helpers use as their parent link.
			/// </summary>
			static MetaTElSSHCustomKeyStorage() { Instance = new MetaTElSSHCustomKeyStorage(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHCustomKeyStorage).TypeHandle); }
			public MetaTElSSHCustomKeyStorage() { FInstanceTypeHandle = typeof(TElSSHCustomKeyStorage).TypeHandle; }
			/// <summary>
			/// The owner overload passes the given Component to the storage constructor, while the
			/// other overload creates a storage with no owner.
			/// </summary>
			public virtual object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSSHCustomKeyStorage(AOwner); }
			public virtual object CreateInstance() { return new TElSSHCustomKeyStorage(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElSSHMemoryKeyStorage : SBSSHKeyStorage.TElSSHCustomKeyStorage {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElSSHMemoryKeyStorage : TElSSHCustomKeyStorage.MetaTElSSHCustomKeyStorage {
			static MetaTElSSHMemoryKeyStorage() { Instance = new MetaTElSSHMemoryKeyStorage(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHMemoryKeyStorage).TypeHandle); }
			/// <summary>
			/// Reading MetaTElSSHCustomKeyStorage.Instance here makes the base helper's static
			/// constructor run before the link is stored.
			/// </summary>
			public MetaTElSSHMemoryKeyStorage() { FInstanceTypeHandle = typeof(TElSSHMemoryKeyStorage).TypeHandle; FClassParent = MetaTElSSHCustomKeyStorage.Instance; }
			/// <summary>
			/// Both overrides construct TElSSHMemoryKeyStorage, so a caller holding the base
			/// storage helper's reference gets the memory storage.
			/// </summary>
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSSHMemoryKeyStorage(AOwner); }
			public override object CreateInstance() { return new TElSSHMemoryKeyStorage(); }
		}
	}
}
