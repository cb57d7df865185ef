/*
 * Runs a listening socket on its own thread and passes each accepted connection to the
 * OnNewConnection handler. Execute polls Accept in a loop until Terminated is set, sleeping 1 ms
 * between passes. If there is no handler, or the handler sets Reject, the socket is closed and
 * freed at once; otherwise the handler is expected to keep the socket, since FNewSocket is cleared
 * on the next pass. When the loop ends for any reason the listening socket is closed and OnClose
 * fires. Socket must be assigned before the thread starts, because Execute uses FSocket without a
 * null check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SBUtils;
using SBConstants;
using SBSocket;
using SBX509;
using SBSSLCommon;
using SBCustomCertStorage;
using SBRandom;
using SBCryptoProv;
using SBThreading;
using SBSHA2;
using SBFTPSServer;
using SBSSLServer;
using SBHTTPSClient;
using SBASN1Tree;
using SBPKCS7;
using SBEncoding;
using SBPKCS7Utils;
using SBPKCS12;
using SBOCSPClient;
using SBASN1;
using SBCRLStorage;
using SBSSHCommon;
using SBRSA;
using SBDSA;
using SBXMLUtils;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBSharedResource;
using SBEncoding;
using SBASN1Tree;
using SBConstants;
using SBDSA;
using SBHMAC;
using SBHashFunction;
using SBSSHCommon;
using SBRC4;
using SBSHA2;
using SBDSA;
using SBRSA;

namespace SBSimpleFTPSServer
{
	public class TElSimpleFTPSServerListeningThread : SBThreading.TElThread
	{
	  protected internal bool FDisposed;
		protected internal SBSocket.TElSocket FSocket;
		protected internal TElSimpleFTPSServer FOwner;
		protected internal TSBSimpleFTPSListenerNewConnectionEvent FOnNewConnection;
		protected internal SBUtils.TNotifyEvent FOnClose;
		protected internal SBSocket.TElSocket FNewSocket;
		protected internal bool FReject;
		public new class MetaClass : SBThreading.TElThread.MetaClass
		{
		  /// <summary>
		  /// Single metaclass instance that acts as a factory for creating the thread by type.
		  /// </summary>
		  internal static readonly TElSimpleFTPSServerListeningThread.MetaClass fInstance = new TElSimpleFTPSServerListeningThread.MetaClass();
		  public static TElSimpleFTPSServerListeningThread.MetaClass Instance { get {return fInstance;} }
		  public override System.Type ActualType {get { return typeof(TElSimpleFTPSServerListeningThread);}}
		  public override Object @new(Boolean CreateSuspended)
		  {
		    return new TElSimpleFTPSServerListeningThread(CreateSuspended);
		  }
		  public virtual Object @new(TElSimpleFTPSServer Owner)
		  {
		    return new TElSimpleFTPSServerListeningThread(Owner);
		  }
		}
		/// <summary>
		/// Reads FNewSocket and writes FReject, so it is only meaningful inside the accept loop
		/// after both fields are set.
		/// </summary>
		protected internal void DoNewConnection()
		{
			if (FOnNewConnection != null)
			{
				FOnNewConnection(this, FNewSocket, ref FReject);
			}
		}

		protected override void Execute()
		{
			try
			{
				try
				{
					try
					{
						while (!Terminated)
						{
							// Cleared before each Accept so a null result afterwards means nothing
							// arrived on this pass.
							FNewSocket = null;
							FSocket.Accept(1, ref FNewSocket);
							if (FNewSocket != null)
							{
								// Reset on each connection so the previous handler's decision does
								// not carry over.
								FReject = false;
								if (FOnNewConnection != null)
								{
									DoNewConnection();
								}
								else
								{
									// With no handler the connection has nobody to own it, so it
									// is rejected.
									FReject = true;
								}
								try
								{
									if (FReject)
									{
										FNewSocket.Close(true);
										// FreeAndNil needs a `ref object`, hence the temporary;
										// the cast back leaves FNewSocket null.
										object TempSocket = FNewSocket;
										SBUtils.__Global.FreeAndNil(ref TempSocket);
										FNewSocket = TempSocket as SBSocket.TElSocket;
									}
								}
								catch (System.Exception E)
								{
								  // Close errors are swallowed unless DefaultExceptionHandler
								  // returns true, in which case they are rethrown and end the
								  // loop.
								  if (SBUtils.__Global.DefaultExceptionHandler(E))
								    throw;
								}
							}
							System.Threading.Thread.Sleep((int)1);
						}
					}
					finally
					{
						// Runs on both normal termination and exceptions, so the listening port is
						// always released before OnClose.
						FSocket.Close(true);
					}
				}
				catch (System.Exception E)
				{
				  // Loop errors reach OnClose through the outer finally even when
				  // DefaultExceptionHandler lets the exception propagate.
				  if (SBUtils.__Global.DefaultExceptionHandler(E))
				    throw;
				}
			}
			finally
			{
				if (FOnClose != null)
				{
					FOnClose(this);
				}
			}
		}

		protected virtual void Dispose(bool Disposing)
		{
		  // FDisposed makes repeated calls do nothing.
		  if (!FDisposed)
		  {
		    try
		    {
		      if (Disposing)
		      {
		        // Only the listening socket is freed here; accepted sockets handed to the handler
		        // are not tracked by this object.
		        object TempSocket = FSocket;
		        SBUtils.__Global.FreeAndNil(ref TempSocket);
		        FSocket = TempSocket as TElSocket;
		        System.GC.SuppressFinalize(this);
		      }
		      FDisposed = true;
		    }
		    finally
		    {
		    }
		  }
		}
		/// <summary>
		/// CreateSuspended is ignored; this always builds an ownerless, suspended thread through
		/// the Owner constructor.
		/// </summary>
		public TElSimpleFTPSServerListeningThread(bool CreateSuspended) : this(null)
		{
		}

		/// <summary>
		/// base(true) creates the thread suspended, leaving time to set Socket and handlers before
		/// it runs.
		/// </summary>
		public TElSimpleFTPSServerListeningThread(TElSimpleFTPSServer Owner) : base(true)
		{
		  FDisposed = false;
			FOwner = Owner;
			FOnNewConnection = null;
			FOnClose = null;
		}

		public SBSocket.TElSocket Socket
		{
			get { return FSocket; }
			set { FSocket = value; }
		}

		public event TSBSimpleFTPSListenerNewConnectionEvent OnNewConnection
		{
			add { FOnNewConnection = (TSBSimpleFTPSListenerNewConnectionEvent) Delegate.Combine(FOnNewConnection, value); }
			remove { FOnNewConnection = (TSBSimpleFTPSListenerNewConnectionEvent) Delegate.Remove(FOnNewConnection, value); }
		}

		public event SBUtils.TNotifyEvent OnClose
		{
			add { FOnClose = (SBUtils.TNotifyEvent) Delegate.Combine(FOnClose, value); }
			remove { FOnClose = (SBUtils.TNotifyEvent) Delegate.Remove(FOnClose, value); }
		}

		public override SBThreading.TElThread.MetaClass GetMetaClass()
		{
			return TElSimpleFTPSServerListeningThread.MetaClass.Instance;
		}

	}
}
