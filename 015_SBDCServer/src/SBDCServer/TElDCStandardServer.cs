using System;
using System.Collections;
using System.ComponentModel;
using System.IO;

using SBDC;
using SBDCEnc;

namespace SBDCServer
{
	[ToolboxItem(true)]
	public class TElDCStandardServer : SBUtils.TSBDisposableBase
	{
		protected internal ArrayList FOperationHandlers;
		protected internal ArrayList FRequestSignatureHandlers; // of TElDCServerRequestSignatureHandler
		protected internal TElDCAsyncState FState;
		protected internal TElDCServerSecurityParameters FSecurityParameters;
		protected internal TSBDCServerSignatureFoundEvent FOnSignatureFound;
		protected internal TSBDCServerSignatureHandlerNeededEvent FOnSignatureHandlerNeeded;
		protected internal TSBDCServerParametersReceivedEvent FOnParametersReceived;

		/// <summary>
		/// Builds one response state from one request state. Each incoming message maps to at most
		/// one outgoing message, in the same order.
		/// </summary>
		protected internal void InternalProcessState(TElDCAsyncState StateIn, TElDCAsyncState StateOut)
		{
			bool procOk;
			int i;
			int j;
			TElDCBaseMessage msg;
			TElDCBaseMessage msgOut;

			// User data is cloned into the response so the response does not share the request's
			// array.
			StateOut.UserData = SBUtils.__Global.CloneArray(StateIn.UserData);

			for (i = 0; i <= StateIn.Messages.Count - 1; i++)
			{
				if (StateIn.Messages.get_Messages(i) is TElDCOperationRequestMessage)
				{
					procOk = false;
					// The first registered handler that accepts the operation handles it, so
					// registration order decides precedence.
					for (j = 0; j <= OperationHandlerCount - 1; j++)
					{
						if (this[j].IsOperationSupported((StateIn.Messages.get_Messages(i) as TElDCOperationRequestMessage).Operation, (StateIn.Messages.get_Messages(i) as TElDCOperationRequestMessage).OperationID))
						{
							msg = this[j].Process(StateIn.Messages.get_Messages(i) as TElDCOperationRequestMessage);
							// A null result from a handler still produces a plain message copied
							// from the request, so every request gets a reply.
							if (msg == null)
								msg = new TElDCBaseMessage(StateIn.Messages.get_Messages(i));
							StateOut.Messages.Add(msg, false);
							procOk = true;
							break;
						}
					}

					// If no handler accepts the request, the reply is an error message with code 0
					// instead of an exception.
					if (!procOk)
					{
						msgOut = new TElDCErrorMessage(StateIn.Messages.get_Messages(i));
						(msgOut as TElDCErrorMessage).Code = 0;
						(msgOut as TElDCErrorMessage).ErrorMessage = __Global.SUnsupportedRequestType;
						StateOut.Messages.Add(msgOut, false);
					}
				}
				else if (StateIn.Messages.get_Messages(i) is TElDCMessageMDCMessage)
				{
					msgOut = new TElDCMessageMDCMessage();
					msgOut.Assign(StateIn.Messages.get_Messages(i));
					StateOut.Messages.Add(msgOut, false);

				}
				else if (StateIn.Messages.get_Messages(i) is TElDCDataMessage)
				{
					msgOut = new TElDCDataMessage();
					msgOut.Assign(StateIn.Messages.get_Messages(i));
					StateOut.Messages.Add(msgOut, false);
				}
				else if (StateIn.Messages.get_Messages(i) is TElDCParametersMessage)
				{
					/*Do not pass parameters, client should not care about them*/
				}
				else if (StateIn.Messages.get_Messages(i).GetType() == typeof(TElDCBaseMessage))
				{
					msgOut = new TElDCBaseMessage();
					msgOut.Assign(StateIn.Messages.get_Messages(i));
					StateOut.Messages.Add(msgOut, false);
				}
				else
				{
					msgOut = new TElDCErrorMessage(StateIn.Messages.get_Messages(i));
					(msgOut as TElDCErrorMessage).Code = 0;
					(msgOut as TElDCErrorMessage).ErrorMessage = "Unexpected message";
					StateOut.Messages.Add(msgOut, false);

				}
			}
			// The response is always marked "standard", whatever the incoming type, and keeps the
			// request's subtypes.
			StateOut.StateType = "standard";
			StateOut.StateSubtypes.Assign(StateIn.StateSubtypes);
		}

		protected internal TElDCOperationHandler GetOperationHandler(int Index)
		{
			return (FOperationHandlers[Index] as TElDCOperationHandler);
		}

		protected internal int GetOperationHandlerCount()
		{
			return FOperationHandlers.Count;
		}

		protected internal TElDCServerRequestSignatureHandler GetRequestSignatureHandler(int Index)
		{
			return (FRequestSignatureHandlers[Index] as TElDCServerRequestSignatureHandler);
		}

		protected internal int GetRequestSignatureHandlerCount()
		{
			return FRequestSignatureHandlers.Count;
		}

		public TElDCStandardServer() : base()
		{
			FOperationHandlers = new ArrayList();
			FState = new TElDCAsyncState();
			FSecurityParameters = new TElDCServerSecurityParameters();
			FRequestSignatureHandlers = new ArrayList();
		}

		/// <summary>
		///   Performs destructor for the TElDCStandardServer component.
		/// </summary>
		public override void Destroy()
		{
			// Frees every owned list and object. Handlers in the lists are not freed here, since
			// only the lists themselves are released.
			object obj = FOperationHandlers;
			SBUtils.__Global.FreeAndNil(ref obj);
			FOperationHandlers = (ArrayList)obj;
			obj = FState;
			SBUtils.__Global.FreeAndNil(ref obj);
			FState = (TElDCAsyncState)obj;
			obj = FSecurityParameters;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSecurityParameters = (TElDCServerSecurityParameters)obj;
			obj = FRequestSignatureHandlers;
			SBUtils.__Global.FreeAndNil(ref obj);
			FRequestSignatureHandlers = (ArrayList)obj;
			base.Destroy();
		}

		/// <summary>
		///   This method processes the message received by the server.
		/// </summary>
		/// <param name="InStream">
		///   Incoming message.
		/// </param>
		/// <param name="OutStream">
		///   Response message.
		/// </param>
		/// <param name="InEncoding">
		///   Input encoding.
		/// </param>
		/// <param name="OutEncoding">
		///   Output encoding.
		/// </param>
		public void Process(Stream InStream, Stream OutStream, TElDCEncoding InEncoding, TElDCEncoding OutEncoding)
		{
			TElDCServerRequest req;
			SBUtils.__Global.CheckLicenseKey(4);
			if ((SBUtils.__Global.SwSPackageIncluded(26) == false)) {
				throw(new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use."));
			}

			// The request is always freed, even if the parameters event or EndProcess throws.
			req = BeginProcess(InStream, InEncoding);
			try 
			{
				// The event fires only when a handler is attached and at least one parameter is
				// left on the request.
				if ((FOnParametersReceived != null) && (req.Parameters.Count > 0))
					FOnParametersReceived (this, req.Parameters);
				EndProcess(req, OutStream, OutEncoding);
			}
			finally 
			{
				object obj = req;
				SBUtils.__Global.FreeAndNil(ref obj);
				req = (TElDCServerRequest)obj;
			}
		}

		/// <summary>
		///   This method processes the message received by the client.
		/// </summary>
		/// <param name="InStream">
		///   Incoming message.
		/// </param>
		/// <param name="OutStream">
		///   Response message.
		/// </param>
		public void Process(Stream InStream, Stream OutStream)
		{
			Process(InStream, OutStream, null, null);
		}

		/// <summary>
		///   This method begins processing the message received by the client.
		/// </summary>
		/// <param name="InStream">
		///   Incoming message.
		/// </param>
		/// <param name="InEncoding">
		///   Input encoding.
		/// </param>
		public TElDCServerRequest BeginProcess(Stream InStream, TElDCEncoding InEncoding)
		{
			TElDCNode nd;
			TElDCServerRequest ret;
			object obj;

			SBUtils.__Global.CheckLicenseKey(4);
			if ((SBUtils.__Global.SwSPackageIncluded(26) == false)) {
				throw(new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use."));
			}

			// Seeds the random generator with an empty array before decoding any request.
			SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());

			nd = new TElDCNode();
			try 
			{
				nd.LoadFromStream(InStream, 0, InEncoding);
				// The root name is compared case-insensitively, and only a single state or a state
				// collection is accepted.
				if ((SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(nd.Name), "secureblackboxasyncstatecollection") != 0) && (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(nd.Name), "secureblackboxasyncstate") != 0))
				{
					throw(new EElDCServerError(__Global.SUnsupportedStateType));
				}
				// The request takes the node. If the request's own BeginProcess fails, both the
				// request and the node are freed before the exception is rethrown.
				ret = new TElDCServerRequest(this, nd);

				try 
				{
					ret.BeginProcess();
				}
				catch(Exception)
				{
					obj = ret;
					SBUtils.__Global.FreeAndNil(ref obj);
					ret = (TElDCServerRequest)obj;
					throw;
				}
			}
			catch(Exception)
			{
				obj = nd;
				SBUtils.__Global.FreeAndNil(ref obj);
				nd = (TElDCNode)obj;
				throw;
			}
			return ret;
		}

		/// <summary>
		///   This method begins processing the message received by the client.
		/// </summary>
		/// <param name="InStream">
		///   Incoming message.
		/// </param>
		public TElDCServerRequest BeginProcess(Stream InStream)
		{
			return BeginProcess(InStream, null);
		}

		/// <summary>
		///   This method ends processing the message received by the client.
		/// </summary>
		public void EndProcess(TElDCServerRequest Request, Stream OutStream, TElDCEncoding OutEncoding)
		{
			TElDCAsyncState state;
			TElDCNode nd;
			TElDCAsyncStateCollection coll;
			int i;
			object obj;
			
			nd = new TElDCNode();
			try 
			{
				// A single request is answered with one bare state node; any other count, zero
				// included, is answered with a collection node.
				if (Request.RequestCount == 1)
				{
					state = new TElDCAsyncState();
					try 
					{
						// The trusted state the request prepared is processed, not the raw
						// incoming node.
						InternalProcessState(Request[0].FInStateTrusted, state);
						state.SaveToNode(nd);
						nd.Name = "SecureBlackboxAsyncState";
						nd.SaveToStream(OutStream, OutEncoding);
					}
					finally 
					{
						obj = state;
						SBUtils.__Global.FreeAndNil(ref obj);
						state = (TElDCAsyncState)obj;
					}
				}
				else
				{
					// The collection owns the states added to it, so it frees them when it is
					// freed. A state that fails processing is freed on its own, because it was
					// never added.
					coll = new TElDCAsyncStateCollection(true);
					try 
					{
						for (i = 0; i <= Request.RequestCount-1; i++)
						{
							state = new TElDCAsyncState();
							try 
							{
								InternalProcessState(Request[i].FInStateTrusted, state);
							}
							catch(Exception)
							{
								obj = state;
								SBUtils.__Global.FreeAndNil(ref obj);
								state = (TElDCAsyncState)obj;
								throw;
							}
							coll.Add(state, false);
						}

						// The collection is serialized into the node before it is freed, and the
						// node is written out afterwards.
						coll.SaveToNode(nd);
					}
					finally 
					{
						obj = coll;
						SBUtils.__Global.FreeAndNil(ref obj);
						coll = (TElDCAsyncStateCollection)obj;
					}

					nd.SaveToStream(OutStream, OutEncoding);
				}
			}
			finally 
			{
				obj = nd;
				SBUtils.__Global.FreeAndNil(ref obj);
				nd = (TElDCNode)obj;
			}
		}

		/// <summary>
		///   This method ends processing the message received by the client.
		/// </summary>
		public void EndProcess(TElDCServerRequest Request, Stream OutStream)
		{
			EndProcess(Request, OutStream, null);
		}

		/// <summary>
		///   Adds the operation handler to the pool.
		/// </summary>
		public int AddOperationHandler(TElDCOperationHandler Handler)
		{
			// Returns the handler's index in the list. Removing a handler shifts the indexes of
			// the ones after it.
			return FOperationHandlers.Add(Handler);
		}

		/// <summary>
		///   Removes the operation handler from the pool.
		/// </summary>
		public void RemoveOperationHandler(int Index)
		{
			FOperationHandlers.RemoveAt(Index);
		}

		/// <summary>
		///   Clears the operation handlers pool.
		/// </summary>
		public void ClearOperationHandlers()
		{
			FOperationHandlers.Clear();
		}

		/// <summary>
		///   Adds the request signature handler to the pool.
		/// </summary>
		public int AddRequestSignatureHandler(TElDCServerRequestSignatureHandler Handler)
		{
			return FRequestSignatureHandlers.Add(Handler);
		}

		/// <summary>
		///   Removes the request signature handler from the pool.
		/// </summary>
		public void RemoveRequestSignatureHandler(int Index)
		{
			FRequestSignatureHandlers.RemoveAt(Index);
		}

		/// <summary>
		///   Clears the request signature handlers pool.
		/// </summary>
		public void ClearRequestSignatureHandlers()
		{
			FRequestSignatureHandlers.Clear();
		}

		/// <summary>
		///   Read-only array of all operation handlers known to the server.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("OperationHandlers")]
		public TElDCOperationHandler this[int Index]
		{
			get
			{
				return GetOperationHandler(Index);
			}
		}

		/// <summary>
		///   Number of operation handlers known to the server.
		/// </summary>
		public int OperationHandlerCount
		{
			get
			{
				return GetOperationHandlerCount();
			}
		}

		/// <summary>
		///   Read-only array of all request signature handlers known to the server.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public TElDCServerRequestSignatureHandler get_RequestSignatureHandlers(int Index)
		{
			return GetRequestSignatureHandler(Index);
		}

		/// <summary>
		///   Number of request signature handlers known to the server.
		/// </summary>
		public int RequestSignatureHandlerCount
		{
			get
			{
				return GetRequestSignatureHandlerCount();
			}
		}

		public TElDCServerSecurityParameters SecurityParameters
		{
			get
			{
				return FSecurityParameters;
			}
		}

		/// <summary>
		///   This event occurs when a signed request is processed and the
		///   signature is found.
		/// </summary>
		public event TSBDCServerSignatureFoundEvent OnSignatureFound
		{
			add {FOnSignatureFound = (TSBDCServerSignatureFoundEvent) System.Delegate.Combine(FOnSignatureFound, value);}
			remove {FOnSignatureFound = (TSBDCServerSignatureFoundEvent) System.Delegate.Remove(FOnSignatureFound, value);}
		}

		/// <summary>
		///   This event occurs when a request signature is processed and a proper
		///   handler needs to be found.
		/// </summary>
		public event TSBDCServerSignatureHandlerNeededEvent OnSignatureHandlerNeeded
		{
			add {FOnSignatureHandlerNeeded = (TSBDCServerSignatureHandlerNeededEvent) System.Delegate.Combine(FOnSignatureHandlerNeeded, value);}
			remove {FOnSignatureHandlerNeeded = (TSBDCServerSignatureHandlerNeededEvent) System.Delegate.Remove(FOnSignatureHandlerNeeded, value);}
		}

		/// <summary>
		///   This event occurs when the request processor encounters
		///   unsupported client-side parameters that were not removed by
		///   request signature handlers.
		/// </summary>
		public event TSBDCServerParametersReceivedEvent OnParametersReceived
		{
			add {FOnParametersReceived = (TSBDCServerParametersReceivedEvent) System.Delegate.Combine(FOnParametersReceived, value);}
			remove {FOnParametersReceived = (TSBDCServerParametersReceivedEvent) System.Delegate.Remove(FOnParametersReceived, value);}
		}

	} // class TElDCStandardServer

} // namespace
