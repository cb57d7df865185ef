/*
 * Declares the terminal opcode range and the class-reference helpers for the terminal-info
 * component, the terminal exception and an internal change-notification class. Each helper builds
 * its single Instance in its static constructor and then forces the described class's static
 * initialisation. None of these helpers sets a parent link.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SecureBlackbox.System;

namespace SBSSHTerm {
	/// <summary>
	/// Only the bounds 1 and 93 are named. C# does not check enum casts, so a value such as
	/// (TTerminalOpCode)200 still compiles and runs, and the subrange attributes only carry the
	/// bounds 1 to 93 as data.
	/// </summary>
	[TSubrangeAttribute()]
	[TUnsignedSubrangeAttribute(1u, 93u, typeof(int))]
	public enum TTerminalOpCode : byte {MinValue = 1, MaxValue = 93};

	public partial class TElTerminalInfo : System.ComponentModel.Component, System.IDisposable {

		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElTerminalInfo : SecureBlackbox.System.TClassReference {
			static MetaTElTerminalInfo() { Instance = new MetaTElTerminalInfo(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElTerminalInfo).TypeHandle); }
			/// <summary>
			/// This is a root helper that records only the type handle.
			/// </summary>
			public MetaTElTerminalInfo() { FInstanceTypeHandle = typeof(TElTerminalInfo).TypeHandle; }
			/// <summary>
			/// The owner overload passes AOwner to the TElTerminalInfo constructor, while the other
			/// overload creates a component with no owner.
			/// </summary>
			public virtual object CreateInstance(System.ComponentModel.Component AOwner) { return new TElTerminalInfo(AOwner); }
			public virtual object CreateInstance() { return new TElTerminalInfo(); }
		}
	}

	public partial class EElTerminalException : System.Exception {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaEElTerminalException : SecureBlackbox.System.TClassReference {
			static MetaEElTerminalException() { Instance = new MetaEElTerminalException(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElTerminalException).TypeHandle); }
			public MetaEElTerminalException() { FInstanceTypeHandle = typeof(EElTerminalException).TypeHandle; }
			/// <summary>
			/// The three factories match the three Exception constructors: no arguments, a message,
			/// and a message with an inner exception.
			/// </summary>
			public virtual object CreateInstance() { return new EElTerminalException(); }
			public virtual object CreateInstance(string message) { return new EElTerminalException(message); }
			public virtual object CreateInstance(string message, System.Exception innerException) { return new EElTerminalException(message, innerException); }
		}
	}

	internal partial class TSBChangeNotification {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		protected internal partial class MetaTSBChangeNotification : SecureBlackbox.System.TClassReference {
			/// <summary>
			/// The helper is protected internal and nested in an internal class, so code outside
			/// this assembly cannot reach it.
			/// </summary>
			static MetaTSBChangeNotification() { Instance = new MetaTSBChangeNotification(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TSBChangeNotification).TypeHandle); }
			public MetaTSBChangeNotification() { FInstanceTypeHandle = typeof(TSBChangeNotification).TypeHandle; }
			/// <summary>
			/// Only a parameterless factory exists, because TSBChangeNotification is not a
			/// Component and takes no owner.
			/// </summary>
			public virtual object CreateInstance() { return new TSBChangeNotification(); }
		}
	}
}
