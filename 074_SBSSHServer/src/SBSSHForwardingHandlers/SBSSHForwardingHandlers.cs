using SBSSHCommon;
using SBSSHHandlers;
using global::System;
using System.Threading;
using SBSSHKeyStorage;
using SBSocket;
using SBUtils;




namespace SBSSHForwardingHandlers
{

	// Class TElTCPForwardingSSHSubsystemHandler

	/// <summary>
	/// Represents a TCP forwarding handler for SSH clients and servers.
	/// <para>
	/// This component employs TElSocket for the network side of the forwarded connection.
	/// </para>
	/// </summary>
	/// <remarks>
	///  <para>
	/// Errors on closing the socket are passed to the default exception handler.
	/// </para>
	/// </remarks>
	/// <seealso cref="TElBuiltinTCPForwardingSSHSubsystemHandler">TElBuiltinTCPForwardingSSHSubsystemHandler</seealso>
	internal class TElTCPForwardingSSHSubsystemHandler : TElCustomSocketForwardingSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElTCPForwardingSSHSubsystemHandler component.
		/// </summary>
		new public class MetaClass : TElCustomSocketForwardingSSHSubsystemHandler.MetaClass
		{
			internal static new readonly TElTCPForwardingSSHSubsystemHandler.MetaClass fInstance = new TElTCPForwardingSSHSubsystemHandler.MetaClass();

			new public static TElTCPForwardingSSHSubsystemHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}



			/// <inheritdoc cref="System.Object.GetType()"/>
			new public virtual System.Type ActualType
            {
				get
				{
					return typeof(TElTCPForwardingSSHSubsystemHandler);
				}
			}



			/// <summary>
			/// Creates a new instance of the TElTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElTCPForwardingSSHSubsystemHandler(Connection, Delayed);
			}

			/// <summary>
			/// Creates a new instance of the TElTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new()
			{
				return new TElTCPForwardingSSHSubsystemHandler();
			}

		}

		/// <summary>
		/// Network side of the forward. The client subclass sets it in Initialize; the server
		/// subclass takes it from the Socket property. It must be set before any of the Socket*
		/// overrides run.
		/// </summary>
		protected TElSocket FSocket;

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketDisconnect"/>
		protected override void SocketDisconnect()
		{
			// Close errors are handed to the default exception handler, and they are rethrown only
			// when that handler returns true. This lets teardown go on after a socket that is
			// already broken.
			try
            {
				FSocket.Close(true);
			}
			catch(System.Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
            }
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketShutdown"/>
		protected override void SocketShutdown()
		{
			FSocket.ShutdownSend();
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketReadable"/>
		protected override bool SocketReadable(int Timeout)
		{
			// Waits up to Timeout for data that can be read. The unit of Timeout is the one
			// TElSocket.CanReceive uses.
			return (FSocket.CanReceive(Timeout));
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketConnected"/>
		protected override bool SocketConnected()
		{
			return FSocket.State == TSBSocketState.ssConnected;
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketWrite"/>
		protected override void SocketWrite(byte[] Buffer, int Offset, int Size)
		{
			// Send may accept only part of the data, so the loop advances by Written until
			// everything is sent. For example, 10 bytes sent as 6 and then 4 take two passes.
			int Written = 0;
			byte[] Buf = Buffer;
			int Ofs = Offset;
			while (Size > 0)
			{
				FSocket.Send(Buf, Ofs, Size, ref Written);
				Ofs += Written; Size -= Written;

				// A send that writes nothing stops the loop, so that a stalled socket cannot spin
				// forever. The unsent rest is dropped without any error.
				if (Written == 0)
					break;
			}
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketRead"/>
		protected override int SocketRead(ref byte[] Buffer, int Size)
		{
			// Returns the count of bytes actually received, which may be less than Size. A result
			// of 0 is passed on as it stands.
			int result = 0;
			FSocket.Receive(ref Buffer, Size, ref result);


			return result;
		}

		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		new public virtual TElTCPForwardingSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return TElTCPForwardingSSHSubsystemHandler.MetaClass.fInstance;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElTCPForwardingSSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElTCPForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElTCPForwardingSSHSubsystemHandler.
		/// </summary>
		public TElTCPForwardingSSHSubsystemHandler() { }
	}

	//TElTCPForwardingSSHSubsystemHandler







	// Class TElClientTCPForwardingSSHSubsystemHandler

	/// <summary>
	/// Represents a client-side TCP forwarding handler for SSH clients and servers.
	/// <para>
	/// This component creates its own TElSocket and connects it to the forwarding destination.
	/// </para>
	/// </summary>
	/// <seealso cref="TElBuiltinClientTCPForwardingSSHSubsystemHandler">TElBuiltinClientTCPForwardingSSHSubsystemHandler</seealso>
	internal class TElClientTCPForwardingSSHSubsystemHandler : TElTCPForwardingSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElClientTCPForwardingSSHSubsystemHandler component.
		/// </summary>
		new public class MetaClass : TElTCPForwardingSSHSubsystemHandler.MetaClass
		{
			internal static new readonly TElClientTCPForwardingSSHSubsystemHandler.MetaClass fInstance = new TElClientTCPForwardingSSHSubsystemHandler.MetaClass();

			new public static TElClientTCPForwardingSSHSubsystemHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}



			/// <inheritdoc cref="System.Object.GetType()"/>
			override public System.Type ActualType
			{
				get
				{
					return typeof(TElClientTCPForwardingSSHSubsystemHandler);
				}
			}



			/// <summary>
			/// Creates a new instance of the TElClientTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElClientTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElClientTCPForwardingSSHSubsystemHandler(Connection, Delayed);
			}

			/// <summary>
			/// Creates a new instance of the TElClientTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElClientTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new()
			{
				return new TElClientTCPForwardingSSHSubsystemHandler();
			}

		}

		/// <summary>
		/// The socket this handler creates and frees itself. FSocket only aliases it; it does not
		/// own it.
		/// </summary>
		private TElSocket FClientSocket;

		/// <inheritdoc cref="TElTCPForwardingSSHSubsystemHandler.SocketConnect"/>
		protected override void SocketConnect()
		{
			// Host, Port and FTimeout come from the base forwarding handler, so they must be set
			// before the base code calls SocketConnect.
			FClientSocket.Address = Host;
			FClientSocket.Port = Port;
			FClientSocket.Connect(FTimeout);
		}

		/// <inheritdoc cref="TElCustomSSHSubsystemHandler.Initialize"/>
		protected override void Initialize()
		{
			// The base Initialize runs first. The socket is created only afterwards, so base
			// initialization must not touch FSocket.
			base.Initialize();

			FClientSocket = new TElSocket(null);
			// The alias lets the inherited read, write and close code act on the socket this
			// handler owns.
			FSocket = FClientSocket;
		}

		/// <inheritdoc cref="TElCustomSSHSubsystemHandler.NFinalize"/>
		protected override void NFinalize()
        {
			// Frees the owned socket. FSocket still refers to the freed object afterwards, and
			// this override does not call the base NFinalize.
			object Obj = FClientSocket;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FClientSocket = Obj as TElSocket;
		}

		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		override public TElTCPForwardingSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return TElClientTCPForwardingSSHSubsystemHandler.MetaClass.fInstance;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElClientTCPForwardingSSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElClientTCPForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElClientTCPForwardingSSHSubsystemHandler.
		/// </summary>
		public TElClientTCPForwardingSSHSubsystemHandler() { }
	}

	//TElClientTCPForwardingSSHSubsystemHandler






	// Class TElServerTCPForwardingSSHSubsystemHandler

	/// <summary>
	/// Represents a server-side TCP forwarding handler for SSH clients and servers.
	/// <para>
	/// This component works with an already connected socket that is assigned to its Socket property.
	/// </para>
	/// </summary>
	/// <seealso cref="TElBuiltinServerTCPForwardingSSHSubsystemHandler">TElBuiltinServerTCPForwardingSSHSubsystemHandler</seealso>
	internal class TElServerTCPForwardingSSHSubsystemHandler : TElTCPForwardingSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElServerTCPForwardingSSHSubsystemHandler component.
		/// </summary>
		new public class MetaClass : TElTCPForwardingSSHSubsystemHandler.MetaClass
		{
			internal static new readonly TElServerTCPForwardingSSHSubsystemHandler.MetaClass fInstance = new TElServerTCPForwardingSSHSubsystemHandler.MetaClass();

			new public static TElServerTCPForwardingSSHSubsystemHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}



			/// <inheritdoc cref="System.Object.GetType()"/>
			override public System.Type ActualType
			{
				get
				{
					return typeof(TElServerTCPForwardingSSHSubsystemHandler);
				}
			}



			/// <summary>
			/// Creates a new instance of the TElServerTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElServerTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElServerTCPForwardingSSHSubsystemHandler(Connection, Delayed);
			}

			/// <summary>
			/// Creates a new instance of the TElServerTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElServerTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new()
			{
				return new TElServerTCPForwardingSSHSubsystemHandler();
			}
			
		}
		

		/// <inheritdoc cref="TElTCPForwardingSSHSubsystemHandler.SocketConnect"/>
		protected override void SocketConnect()
		{
			//Do nothing - this is server-side pluggable socket processing
		}


		/// <summary>
		/// Represents socket to utilize connection.
		/// </summary>
		/// 
		/// <seealso cref="TElBuiltinServerTCPForwardingSSHSubsystemHandler.Socket">TElBuiltinServerTCPForwardingSSHSubsystemHandler.Socket</seealso>
		public TElSocket Socket { get { return FSocket; } set { FSocket = value; } }

		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		override public TElTCPForwardingSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return TElServerTCPForwardingSSHSubsystemHandler.MetaClass.fInstance;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElServerTCPForwardingSSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElServerTCPForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElServerTCPForwardingSSHSubsystemHandler.
		/// </summary>
		public TElServerTCPForwardingSSHSubsystemHandler() { }
	}
	//TElServerTCPForwardingSSHSubsystemHandler










	// Class TElBuiltinTCPForwardingSSHSubsystemHandler

	/// <summary>
	/// Represents TCP forwarding handler for SSH clients and servers.
	/// <para>
	/// This component employs TElSocket for the network side of the forwarded connection.
	/// </para>
	/// </summary>
	/// <seealso cref="TElTCPForwardingSSHSubsystemHandler">TElTCPForwardingSSHSubsystemHandler</seealso>
	public class TElBuiltinTCPForwardingSSHSubsystemHandler : TElCustomSocketForwardingSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElBuiltinTCPForwardingSSHSubsystemHandler component.
		/// </summary>
		new public class MetaClass : TElCustomSocketForwardingSSHSubsystemHandler.MetaClass
		{
			internal static new readonly TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass fInstance = new TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass();

			new public static TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			/// <inheritdoc cref="System.Object.GetType()"/>
			new public virtual System.Type ActualType {
				get
				{
					return typeof(TElBuiltinTCPForwardingSSHSubsystemHandler);
				}
			}

			/// <summary>
			/// Creates a new instance of the TElBuiltinTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElBuiltinTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElBuiltinTCPForwardingSSHSubsystemHandler(Connection, Delayed);
			}

			/// <summary>
			/// Creates a new instance of the TElBuiltinTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElBuiltinTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new()
            {
				return new TElBuiltinTCPForwardingSSHSubsystemHandler();
            }

		}

		/// <summary>
		/// Separate network socket for the builtin family. The client subclass sets it in
		/// Initialize; the server subclass takes it from the Socket property.
		/// </summary>
		protected TElSocket FSocket;

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketDisconnect"/>
		protected override void SocketDisconnect()
		{
			// Unlike the non-builtin handler, this passes false, and any exception from Close
			// reaches the caller.
			FSocket.Close(false);
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketShutdown"/>
		protected override void SocketShutdown()
		{
			FSocket.ShutdownSend();
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketReadable"/>
		protected override bool SocketReadable(int Timeout)
		{
			return (FSocket.CanReceive(Timeout));
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketConnected"/>
		protected override bool SocketConnected()
		{
			return FSocket.State == TSBSocketState.ssConnected;
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketWrite"/>
		protected override void SocketWrite(byte[] Buffer, int Offset, int Size)
		{
			// Same partial-send loop as in the non-builtin handler: it advances by Written and
			// stops when a send writes nothing.
			int Written = 0;
			byte[] Buf = Buffer;
			int Ofs = Offset;
			while (Size > 0)
			{
				FSocket.Send(Buf, Ofs, Size, ref Written);
				Ofs += Written; Size -= Written;

				if (Written == 0)
					break;
			}
		}

		/// <inheritdoc cref="TElCustomSocketForwardingSSHSubsystemHandler.SocketRead"/>
		protected override int SocketRead(ref byte[] Buffer, int Size)
		{
			// Returns the count of bytes actually received, which may be less than Size.
			int result = 0;
			FSocket.Receive(ref Buffer, Size, ref result);

			return result;
		}

		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		new public virtual TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass.fInstance;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElBuiltinTCPForwardingSSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElBuiltinTCPForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElBuiltinTCPForwardingSSHSubsystemHandler.
		/// </summary>
		public TElBuiltinTCPForwardingSSHSubsystemHandler() { }
	}






	// Class TElBuiltinClientTCPForwardingSSHSubsystemHandler

	/// <summary>
	/// Represents a client-side TCP forwarding handler for SSH clients and servers.
	/// <para>
	/// This component creates its own TElSocket and connects it to the forwarding destination.
	/// </para>
	/// </summary>
	internal class TElBuiltinClientTCPForwardingSSHSubsystemHandler : TElBuiltinTCPForwardingSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElBuiltinClientTCPForwardingSSHSubsystemHandler component.
		/// </summary>
		new public class MetaClass : TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass
		{
			internal static new readonly TElBuiltinClientTCPForwardingSSHSubsystemHandler.MetaClass fInstance = new TElBuiltinClientTCPForwardingSSHSubsystemHandler.MetaClass();

			new public static TElBuiltinClientTCPForwardingSSHSubsystemHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}



			/// <inheritdoc cref="System.Object.GetType()"/>
			override public System.Type ActualType
            {
				get
				{
					return typeof(TElBuiltinClientTCPForwardingSSHSubsystemHandler);
				}
			}



			/// <summary>
			/// Creates a new instance of the TElBuiltinClientTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElBuiltinClientTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElBuiltinClientTCPForwardingSSHSubsystemHandler(Connection, Delayed);
			}

			/// <summary>
			/// Creates a new instance of the TElBuiltinClientTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElBuiltinClientTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new()
			{
				return new TElBuiltinClientTCPForwardingSSHSubsystemHandler();
			}

		}

		/// <summary>
		/// The socket this handler creates and owns. FSocket aliases it, and both are cleared in
		/// NFinalize.
		/// </summary>
		private TElSocket FClientSocket;

		/// <inheritdoc cref="TElBuiltinTCPForwardingSSHSubsystemHandler.SocketConnect"/>
		protected override void SocketConnect()
		{
			FClientSocket.Address = Host;
			FClientSocket.Port = Port;
			// The connect is called with a timeout of 0, not the handler's FTimeout as in the
			// non-builtin client handler.
			FClientSocket.Connect(0);
		}

		/// <inheritdoc cref="TElCustomSSHSubsystemHandler.Initialize"/>
		protected override void Initialize()
		{
			// The base Initialize runs before the socket exists, so base initialization must not
			// touch FSocket.
			base.Initialize();

			FClientSocket = new TElSocket(null);
			FSocket = FClientSocket;
		}

		/// <inheritdoc cref="TElBuiltinTCPForwardingSSHSubsystemHandler.NFinalize"/>
		protected override void NFinalize()
		{
			object Obj = FClientSocket;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FClientSocket = Obj as TElSocket;
			// The alias is cleared as well, so later socket calls do not reach the freed object.
			FSocket = null;
		}
		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		override public TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return TElBuiltinClientTCPForwardingSSHSubsystemHandler.MetaClass.fInstance;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElBuiltinClientTCPForwardingSSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElBuiltinClientTCPForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElBuiltinClientTCPForwardingSSHSubsystemHandler.
		/// </summary>
		public TElBuiltinClientTCPForwardingSSHSubsystemHandler() { }

	}









	// Class TElBuiltinServerTCPForwardingSSHSubsystemHandler

	/// <summary>
	/// Represents a server-side TCP forwarding handler for SSH clients and servers.
	/// <para>
	/// This component works with an already connected socket that is assigned to its Socket property.
	/// </para>
	/// </summary>
	/// <seealso cref="TElServerTCPForwardingSSHSubsystemHandler">TElServerTCPForwardingSSHSubsystemHandler</seealso>
	public class TElBuiltinServerTCPForwardingSSHSubsystemHandler : TElBuiltinTCPForwardingSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElBuiltinServerTCPForwardingSSHSubsystemHandler component.
		/// </summary>
		new public class MetaClass : TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass
		{
			internal static new readonly TElBuiltinServerTCPForwardingSSHSubsystemHandler.MetaClass fInstance = new TElBuiltinServerTCPForwardingSSHSubsystemHandler.MetaClass();

			new public static TElBuiltinServerTCPForwardingSSHSubsystemHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}



			/// <inheritdoc cref="System.Object.GetType()"/>
			override public System.Type ActualType
            {
				get
				{
					return typeof(TElBuiltinServerTCPForwardingSSHSubsystemHandler);
				}
			}


			/// <summary>
			/// Creates a new instance of the TElBuiltinServerTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElBuiltinServerTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElBuiltinServerTCPForwardingSSHSubsystemHandler(Connection, Delayed);
			}

			/// <summary>
			/// Creates a new instance of the TElBuiltinServerTCPForwardingSSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElBuiltinServerTCPForwardingSSHSubsystemHandler.</returns>
			override public object @new()
			{
				return new TElBuiltinServerTCPForwardingSSHSubsystemHandler();
			}

		}

		/// <inheritdoc cref="TElBuiltinTCPForwardingSSHSubsystemHandler.SocketConnect"/>
		protected override void SocketConnect()
		{
			//Do nothing - this is server-side pluggable socket processing
		}

		/// <summary>
		/// Represents socket to utilize connection.
		/// </summary>
		/// 
		/// <seealso cref="TElServerTCPForwardingSSHSubsystemHandler.Socket">TElServerTCPForwardingSSHSubsystemHandler.Socket</seealso>
		public TElSocket Socket { get { return FSocket; } set { FSocket = value; } }


		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		override public TElBuiltinTCPForwardingSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return TElBuiltinServerTCPForwardingSSHSubsystemHandler.MetaClass.fInstance;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElBuiltinServerTCPForwardingSSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElBuiltinServerTCPForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHForwardingHandlers TElBuiltinServerTCPForwardingSSHSubsystemHandler.
		/// </summary>
		public TElBuiltinServerTCPForwardingSSHSubsystemHandler() { }

	}

}
