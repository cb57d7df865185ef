/*
 * Declares the callback signatures the SSH components use for connection, transport, key checks,
 * authentication, channel and tunnel events, plus the class-reference helpers for the shared
 * tunnel, tunnel list, SSH base and exception classes. Each helper keeps one Instance, created in
 * its static constructor, which then runs the described class's static constructor through its
 * type handle. Root helpers derive straight from TClassReference and do not assign FClassParent.
 * The concrete tunnel helpers set FClassParent to MetaTElCustomSSHTunnel.Instance. The factories
 * return object, so callers must cast the result to the type they need.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ComponentModel;
using SecureBlackbox.System;
using SBUtils;
using SBStringList;
using SBSSHTerm;
using SBSSHKeyStorage;
using SBSSHConstants;

namespace SBSSHCommon {
	/// <summary>
	/// Only the sender is passed, so a handler that needs connection details has to read them from
	/// the Sender object.
	/// </summary>
	public delegate void TSSHOpenConnectionEvent(System.Object Sender);

	/// <summary>
	/// Has the same shape as the open event, but it is a separate delegate type, so a handler of
	/// one type cannot be assigned to the other without wrapping.
	/// </summary>
	public delegate void TSSHCloseConnectionEvent(System.Object Sender);

	/// <summary>
	/// The handler returns nothing and has no out count, so it has no way to report a partial write
	/// of Buffer back to the caller.
	/// </summary>
	public delegate void TSSHSendEvent(System.Object Sender,byte[] Buffer);

	/// <summary>
	/// Written is an out parameter, so every handler must assign it before returning. Buffer is
	/// passed by ref, so if the handler replaces the array, the caller sees the new one. MaxSize
	/// comes alongside, so the handler can keep the count it reports within that limit.
	/// </summary>
	public delegate void TSSHReceiveEvent(System.Object Sender,ref byte[] Buffer,int MaxSize,out int Written);

	/// <summary>
	/// Validate is passed by ref, so the caller reads back whatever the handler leaves in it. When
	/// several handlers are attached, each one sees the previous handler's value, and the last
	/// assignment is the one returned.
	/// </summary>
	public delegate void TSSHKeyValidateEvent(System.Object Sender,TElSSHKey ServerKey,ref bool Validate);

	/// <summary>
	/// The error arrives as a bare int code with no message text, so any description must be looked
	/// up from the code.
	/// </summary>
	public delegate void TSSHErrorEvent(System.Object Sender,int ErrorCode);

	/// <summary>
	/// The size arrives as four separate int values: Cols and Rows, then Width and Height.
	/// </summary>
	public delegate void TSSHWindowChangedEvent(System.Object Sender,int Cols,int Rows,int Width,int Height);

	/// <summary>
	/// Matches TSSHSendEvent in shape but is a distinct delegate type, so the two kinds of handler
	/// cannot be swapped without wrapping.
	/// </summary>
	public delegate void TSSHDataEvent(System.Object Sender,byte[] Buffer);

	/// <summary>
	/// Text and Language arrive as raw byte arrays rather than strings, so the handler chooses how
	/// to decode them.
	/// </summary>
	public delegate void TSSHBannerEvent(System.Object Sender,byte[] Text, byte[] Language);

	public delegate void TSSHAuthenticationFailedEvent(System.Object Sender,int AuthenticationType);

	public delegate void TSSHAuthenticationStartEvent(System.Object Sender, int SupportedAuths);

	/// <summary>
	/// AuthParam is typed as object, so the handler has to cast it according to the value of
	/// AuthType.
	/// </summary>
	public delegate void TSSHAuthenticationAttemptEvent(System.Object Sender, int AuthType, System.Object AuthParam);

	/// <summary>
	/// Prompts, Echo and Responses are passed by value, not by ref. A handler therefore answers by
	/// filling the Responses list it is given, because assigning a new list to the parameter would
	/// never reach the caller.
	/// </summary>
	public delegate void TSSHAuthenticationKeyboardEvent(System.Object Sender, TElStringList Prompts, bool[] Echo, TElStringList Responses);

	/// <summary>
	/// The close kind comes as a TSSHCloseType value rather than an int code.
	/// </summary>
	public delegate void TSSHChannelCloseEvent(System.Object Sender,TSSHCloseType CloseType);

	/// <summary>
	/// The peer will send no more data on the channel; the handler may set CloseChannel.
	/// </summary>
	public delegate void TSSHEOFEvent(System.Object Sender, ref bool CloseChannel);

	/// <summary>
	/// Tunnel events pass the specific TElSSHTunnelConnection as well as the sender, so one handler
	/// can serve every connection opened on the same tunnel.
	/// </summary>
	public delegate void TTunnelEvent(System.Object Sender,TElSSHTunnelConnection TunnelConnection);

	/// <summary>
	/// Sender is written as object here, which is the same type as System.Object in the
	/// neighbouring delegates.
	/// </summary>
	public delegate void TTunnelDataEvent(object Sender,TElSSHTunnelConnection TunnelConnection, byte[] Buffer);

	/// <summary>
	/// Data is typed as object, so the handler has to cast it according to the Error value.
	/// </summary>
	public delegate void TTunnelErrorEvent(System.Object Sender, int Error, System.Object Data);

	public abstract partial class TElSSHTunnelConnection : System.IDisposable {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSSHTunnelConnection : SecureBlackbox.System.TClassReference {
			/// <summary>
			/// RunClassConstructor runs a type's static constructor at most once, so this call
			/// costs nothing if TElSSHTunnelConnection was already initialised.
			/// </summary>
			static MetaTElSSHTunnelConnection() { Instance = new MetaTElSSHTunnelConnection(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHTunnelConnection).TypeHandle); }
			/// <summary>
			/// This is a root helper: it records only the type handle and leaves FClassParent
			/// unassigned.
			/// </summary>
			public MetaTElSSHTunnelConnection() { FInstanceTypeHandle = typeof(TElSSHTunnelConnection).TypeHandle; }
			/// <summary>
			/// MetaTElSSHClientTunnelConnection in SBSSHClient overrides this factory to construct
			/// TElSSHClientTunnelConnection.
			/// </summary>
			public virtual object CreateInstance() { return System.Activator.CreateInstance(typeof(TElSSHTunnelConnection), true); }
		}
	}

	[ToolboxItem(false)]
	public partial class TElCustomSSHTunnel : System.ComponentModel.Component, System.IDisposable {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElCustomSSHTunnel : SecureBlackbox.System.TClassReference {
			/// <summary>
			/// Every concrete tunnel helper's instance constructor reads this Instance, which makes
			/// this static constructor run before any of them links to it.
			/// </summary>
			static MetaTElCustomSSHTunnel() { Instance = new MetaTElCustomSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCustomSSHTunnel).TypeHandle); }
			public MetaTElCustomSSHTunnel() { FInstanceTypeHandle = typeof(TElCustomSSHTunnel).TypeHandle; }
			/// <summary>
			/// The owner overload hands AOwner to the TElCustomSSHTunnel constructor, while the
			/// parameterless overload creates a tunnel with no owner.
			/// </summary>
			public virtual object CreateInstance(System.ComponentModel.Component AOwner) { return new TElCustomSSHTunnel(AOwner); }
			public virtual object CreateInstance() { return new TElCustomSSHTunnel(); }
		}
	}

	[ToolboxItem(false)]
	public partial class TElSSHTunnelList : System.ComponentModel.Component, System.IDisposable {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSSHTunnelList : SecureBlackbox.System.TClassReference {
			static MetaTElSSHTunnelList() { Instance = new MetaTElSSHTunnelList(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHTunnelList).TypeHandle); }
			/// <summary>
			/// This is a root helper with no FClassParent, and MetaTElSSHClientTunnelList names it
			/// as its parent.
			/// </summary>
			public MetaTElSSHTunnelList() { FInstanceTypeHandle = typeof(TElSSHTunnelList).TypeHandle; }
			public virtual object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSSHTunnelList(AOwner); }
			/// <summary>
			/// MetaTElSSHClientTunnelList overrides both factories to construct
			/// TElSSHClientTunnelList instead.
			/// </summary>
			public virtual object CreateInstance() { return new TElSSHTunnelList(); }
		}
	}

	public abstract partial class TElSSHClass : System.ComponentModel.Component, System.IDisposable {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSSHClass : SecureBlackbox.System.TClassReference {
			static MetaTElSSHClass() { Instance = new MetaTElSSHClass(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSSHClass).TypeHandle); }
			public MetaTElSSHClass() { FInstanceTypeHandle = typeof(TElSSHClass).TypeHandle; }
			/// <summary>
			/// Activator picks the TElSSHClass constructor whose parameter matches the single
			/// AOwner argument, and MetaTElSSHClient overrides this factory to build TElSSHClient
			/// directly.
			/// </summary>
			public virtual object CreateInstance(System.ComponentModel.Component AOwner) { return System.Activator.CreateInstance(typeof(TElSSHClass), new object[] { AOwner }); }
			/// <summary>
			/// The true argument lets Activator use a non-public parameterless constructor, and
			/// MetaTElSSHClient overrides this overload as well.
			/// </summary>
			public virtual object CreateInstance() { return System.Activator.CreateInstance(typeof(TElSSHClass), true); }
		}
	}

	public partial class EElSSHException : System.Exception {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaEElSSHException : SecureBlackbox.System.TClassReference {
			static MetaEElSSHException() { Instance = new MetaEElSSHException(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElSSHException).TypeHandle); }
			/// <summary>
			/// The exception helper is a root with no parent link, even though EElSSHException
			/// derives from System.Exception.
			/// </summary>
			public MetaEElSSHException() { FInstanceTypeHandle = typeof(EElSSHException).TypeHandle; }
			/// <summary>
			/// The three factories mirror the three usual Exception constructors: no arguments, a
			/// message, and a message with an inner exception.
			/// </summary>
			public virtual object CreateInstance() { return new EElSSHException(); }
			public virtual object CreateInstance(string message) { return new EElSSHException(message); }
			public virtual object CreateInstance(string message, System.Exception innerException) { return new EElSSHException(message, innerException); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElShellSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElShellSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			/// <summary>
			/// Constructing Instance runs the instance constructor below, which in turn forces
			/// MetaTElCustomSSHTunnel's static constructor before the parent link is stored.
			/// </summary>
			static MetaTElShellSSHTunnel() { Instance = new MetaTElShellSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElShellSSHTunnel).TypeHandle); }
			/// <summary>
			/// FClassParent links this helper to the base tunnel helper, giving a chain that
			/// mirrors the class inheritance. Reading the base helper's Instance first runs its static
			/// constructor, so the link is never left unassigned.
			/// </summary>
			public MetaTElShellSSHTunnel() { FInstanceTypeHandle = typeof(TElShellSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			/// <summary>
			/// Overrides the base tunnel factory so a caller holding only the base helper still
			/// gets a TElShellSSHTunnel.
			/// </summary>
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElShellSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElShellSSHTunnel(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElCommandSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElCommandSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			/// <summary>
			/// Runs TElCommandSSHTunnel's static constructor after Instance is assigned, so that
			/// code can already find a ready helper.
			/// </summary>
			static MetaTElCommandSSHTunnel() { Instance = new MetaTElCommandSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCommandSSHTunnel).TypeHandle); }
			/// <summary>
			/// Same parent link as the other tunnel kinds; every concrete tunnel helper points at
			/// MetaTElCustomSSHTunnel.Instance.
			/// </summary>
			public MetaTElCommandSSHTunnel() { FInstanceTypeHandle = typeof(TElCommandSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			/// <summary>
			/// Both overrides return a TElCommandSSHTunnel, typed as object like every other
			/// factory here.
			/// </summary>
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElCommandSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElCommandSSHTunnel(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElSubsystemSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElSubsystemSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			static MetaTElSubsystemSSHTunnel() { Instance = new MetaTElSubsystemSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSubsystemSSHTunnel).TypeHandle); }
			/// <summary>
			/// The subsystem tunnel helper uses the same parent link and both factory overrides as
			/// the shell and command helpers.
			/// </summary>
			public MetaTElSubsystemSSHTunnel() { FInstanceTypeHandle = typeof(TElSubsystemSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElSubsystemSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElSubsystemSSHTunnel(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElRemotePortForwardSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElRemotePortForwardSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			static MetaTElRemotePortForwardSSHTunnel() { Instance = new MetaTElRemotePortForwardSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElRemotePortForwardSSHTunnel).TypeHandle); }
			/// <summary>
			/// Sets the parent link for the remote port-forward tunnel helper, so a walk up
			/// FClassParent reaches the custom tunnel helper in one step.
			/// </summary>
			public MetaTElRemotePortForwardSSHTunnel() { FInstanceTypeHandle = typeof(TElRemotePortForwardSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElRemotePortForwardSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElRemotePortForwardSSHTunnel(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElLocalPortForwardSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElLocalPortForwardSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			static MetaTElLocalPortForwardSSHTunnel() { Instance = new MetaTElLocalPortForwardSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElLocalPortForwardSSHTunnel).TypeHandle); }
			/// <summary>
			/// The local port-forward helper follows the same pattern, linking to
			/// MetaTElCustomSSHTunnel.Instance.
			/// </summary>
			public MetaTElLocalPortForwardSSHTunnel() { FInstanceTypeHandle = typeof(TElLocalPortForwardSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElLocalPortForwardSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElLocalPortForwardSSHTunnel(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElX11ForwardSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElX11ForwardSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			static MetaTElX11ForwardSSHTunnel() { Instance = new MetaTElX11ForwardSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElX11ForwardSSHTunnel).TypeHandle); }
			/// <summary>
			/// The X11 tunnel helper has the same parent link as the other tunnel helpers.
			/// </summary>
			public MetaTElX11ForwardSSHTunnel() { FInstanceTypeHandle = typeof(TElX11ForwardSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElX11ForwardSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElX11ForwardSSHTunnel(); }
		}
	}

	[ToolboxItem(true)]
	public partial class TElAuthenticationAgentSSHTunnel : SBSSHCommon.TElCustomSSHTunnel {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaTElAuthenticationAgentSSHTunnel : TElCustomSSHTunnel.MetaTElCustomSSHTunnel {
			static MetaTElAuthenticationAgentSSHTunnel() { Instance = new MetaTElAuthenticationAgentSSHTunnel(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElAuthenticationAgentSSHTunnel).TypeHandle); }
			/// <summary>
			/// The agent tunnel helper is the last concrete tunnel helper in this file, and it uses
			/// the same parent link as the rest.
			/// </summary>
			public MetaTElAuthenticationAgentSSHTunnel() { FInstanceTypeHandle = typeof(TElAuthenticationAgentSSHTunnel).TypeHandle; FClassParent = MetaTElCustomSSHTunnel.Instance; }
			public override object CreateInstance(System.ComponentModel.Component AOwner) { return new TElAuthenticationAgentSSHTunnel(AOwner); }
			public override object CreateInstance() { return new TElAuthenticationAgentSSHTunnel(); }
		}
	}

	public partial class EElSSHSilentException : System.Exception {
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		[System.CLSCompliantAttribute(false)]
		public partial class MetaEElSSHSilentException : SecureBlackbox.System.TClassReference {
			static MetaEElSSHSilentException() { Instance = new MetaEElSSHSilentException(); System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElSSHSilentException).TypeHandle); }
			/// <summary>
			/// Like the helper for EElSSHException, this one is a root and sets no FClassParent.
			/// </summary>
			public MetaEElSSHSilentException() { FInstanceTypeHandle = typeof(EElSSHSilentException).TypeHandle; }
			/// <summary>
			/// Offers the same three factory overloads as the EElSSHException helper, each matching
			/// an Exception constructor.
			/// </summary>
			public virtual object CreateInstance() { return new EElSSHSilentException(); }
			public virtual object CreateInstance(string message) { return new EElSSHSilentException(message); }
			public virtual object CreateInstance(string message, System.Exception innerException) { return new EElSSHSilentException(message, innerException); }
		}
	}
}
