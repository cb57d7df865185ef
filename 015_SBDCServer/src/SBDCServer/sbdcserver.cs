/*
 * Turns a request tree into per-state request objects whose signed messages are checked before
 * their parameters are read. The root is either one async state or a collection of them. Each
 * single request asks the owner's event whether to trust each signature message, then checks each
 * trusted one with the handler whose name matches the signature type. The messages a good
 * signature covers are copied into a separate trusted state, and only that state supplies the
 * parameters, signing-certificate info and requested-certificates option. The PKCS#1 handler
 * checks an RSA signature over the computed hash, then asks an event to accept the signing
 * certificate.
 */
using SBCustomCertStorage;
using SBDC;
using SBDCCanonEnc;
using SBDCEnc;
using SBEncoding;
using SBHashFunction;
using SBPublicKeyCrypto;
using SBRDN;
using SBStrUtils;
using SBStringList;
using SBUtils;
using SBX509;
using System;
using System.Collections;
using System.IO;

namespace SBDCServer
{
    internal static class DCServerHelper
    {
        internal static void FreeAndNil<T>(ref T Obj) where T : class
        {
            // The library routine takes a ref object, so the typed field is boxed into Tmp. The
            // routine leaves Tmp null, so the cast back yields null and the caller's field is
            // cleared.
            object Tmp = Obj;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            Obj = (T)Tmp;
        }
    }

    // ****************************************************************
    // * TElDCSingleServerRequest class declaration
    // ****************************************************************
    public class TElDCSingleServerRequest : TSBDisposableBase
    {
        /// <summary>
        /// Sentinel for the hash algorithm. ValidateSignature starts with it and rejects the
        /// request if no usable HashAlg parameter replaces it.
        /// </summary>
        private const int SB_CERT_ALGORITHM_ID_UNKNOWN = 32767;

        /// <summary>
        /// The state as loaded from the request, including messages whose signatures were never
        /// checked.
        /// </summary>
        protected internal TElDCAsyncState FInState;
        /// <summary>
        /// Holds only the messages that passed signature checking, or every message for an unsigned
        /// request when unsigned requests are allowed. Parameters are read from here, never from
        /// FInState.
        /// </summary>
        protected internal TElDCAsyncState FInStateTrusted;
        /// <summary>
        /// True only when this object created FInState. Destroy frees FInState only in that case.
        /// </summary>
        protected internal bool FOwnsState;
        protected internal TElRelativeDistinguishedName FParameters;
        protected internal TSBDCRequestedCertificatesOption FRequestedCertificates;
        protected internal TElRelativeDistinguishedName FSigningCertInfo;
        protected internal TElDCStandardServer FOwner;

        /// <summary>
        /// Loads a fresh state from the node. This object owns that state, so preprocessing can run
        /// on it.
        /// </summary>
        protected internal void BeginProcess(TElDCNode Root)
        {
            FInState = new TElDCAsyncState();
            try
            {
                FInState.LoadFromNode(Root);
                FOwnsState = true;
            }
            catch (System.Exception E)
            {
                // Frees the half-loaded state before rethrowing, so no state leaks and FOwnsState
                // stays false.
                DCServerHelper.FreeAndNil(ref FInState);
                throw;
            }
            // Must come after FInState is assigned, because preprocessing reads FInState.Messages
            // and the owner's settings.
            PreprocessState();
        }

        /// <summary>
        /// With CloneState this object works on its own copy and frees it later. Without it the
        /// caller's state is used directly and stays owned by the caller.
        /// </summary>
        protected internal void BeginProcess(TElDCAsyncState State, bool CloneState)
        {
			if (CloneState)
			{
				FInState = new TElDCAsyncState();
				try
				{
					FInState = State.Clone();
					FOwnsState = true;
        		}
				catch (System.Exception Exc)
				{
					DCServerHelper.FreeAndNil(ref FInState);
					throw;
				}
			}
			else
			{
				// The state is borrowed here, so the caller must keep it alive as long as this
				// request uses it.
				FInState = State;
				FOwnsState = false;
			}
            PreprocessState();
        }

        /// <summary>
        /// Sorts messages into trusted and untrusted, then reads the request data from the trusted
        /// ones. Any exception raised here aborts the whole request.
        /// </summary>
        protected internal void PreprocessState()
        {
            ArrayList Signatures = new ArrayList();
            try
            {
                bool IsTrusted;
                int cnt = FInState.Messages.Count - 1;
				for (int i = 0; i <= cnt; i++)
                    if (FInState.Messages.get_Messages(i) is TElDCSignatureMessage)
                    {
                        // Each signature counts as trusted unless the OnSignatureFound handler
                        // sets the flag to false. Rejected signatures are never validated.
                        IsTrusted = true;
                        if (FOwner.FOnSignatureFound != null)
                            FOwner.FOnSignatureFound(this,
                                    ((TElDCSignatureMessage)(FInState.Messages.get_Messages(i) as TElDCSignatureMessage)).SignatureType,
                                    ((TElDCSignatureMessage)(FInState.Messages.get_Messages(i) as TElDCSignatureMessage)).SignatureParams,
                                    ref IsTrusted);
                        if (IsTrusted)
                            Signatures.Add(FInState.Messages.get_Messages(i));
                    }
                // Starts the trusted state from the incoming one. Messages are added to it only by
                // the steps below.
                FInStateTrusted.Assign(FInState, false);
				// If the event rejects every signature, this list is empty and the request falls
				// into the unsigned branch, which copies all messages when signatures are not
				// required.
				if (Signatures.Count > 0)
                {
                    cnt = Signatures.Count - 1;
					for (int i = 0; i <= cnt; i++)
						try
                        {
                            ValidateSignature(Signatures[i] as TElDCSignatureMessage,
                                    FInStateTrusted);
                        }
                        catch (System.Exception E)
                        {
                            // A failure of any signature except the last is swallowed. For
                            // example, with three signatures where only the first fails, the
                            // messages covered by the second and third still become trusted. If
                            // the last one fails, its exception propagates even when earlier ones
                            // passed.
                            if (i == Signatures.Count - 1)
                                throw;
                        }
                }
				else
				{
					// No trusted signature was found. This is allowed only when the owner's
					// RequireSignature is false, and then every incoming message is treated as
					// trusted.
					if (FOwner.SecurityParameters.RequireSignature)
						throw new EElDCServerError("Unsigned request received");
                    int cnt2 = FInState.Messages.Count - 1;
					for (int i = 0; i <= cnt2; i++)
						FInStateTrusted.Messages.Add(FInState.Messages.get_Messages(i), true);
                }

                // now retrieve the parameters and the request
                int cnt21 = FInStateTrusted.Messages.Count - 1;
				// Every parameters message is copied into the same FParameters object. For
				// operation requests, the last one found sets the signing-cert info and
				// requested-certificates option.
				for (int i = 0; i <= cnt21; i++)
					if (FInStateTrusted.Messages.get_Messages(i) is TElDCParametersMessage)
                        ((TElDCParametersMessage)(FInStateTrusted.Messages.get_Messages(i) as TElDCParametersMessage)).Pars.CopyTo(FParameters);
					else if (FInStateTrusted.Messages.get_Messages(i) is TElDCOperationRequestMessage)
						ExtractKnownRequestParameters(FInStateTrusted.Messages.get_Messages(i) as TElDCOperationRequestMessage);
            }
            finally
            {
                DCServerHelper.FreeAndNil(ref Signatures);
            }
        }

        /// <summary>
        /// Finds the handler and the messages the signature covers, hashes those messages in a
        /// fixed order, and asks the handler to check the signature. Covered messages reach
        /// TrustedState only if the handler returns without throwing.
        /// </summary>
        protected internal void ValidateSignature(TElDCSignatureMessage SigMsg,
                TElDCAsyncState TrustedState)
        {
            ArrayList Msgs = new ArrayList();
            try
            {
                // find the requested signature handler
                TElDCServerRequestSignatureHandler Handler = null;
                // The first registered handler whose name matches the signature type wins. A
                // base-class handler in this list throws from GetName.
                int cnt = FOwner.RequestSignatureHandlerCount - 1;
				for (int i = 0; i <= cnt; i++)
					if (SBStrUtils.__Global.StringEquals(FOwner.get_RequestSignatureHandlers(i).GetName(), SigMsg.SignatureType))
                    {
						Handler = FOwner.get_RequestSignatureHandlers(i);
						break;
                    }
                // The OnSignatureHandlerNeeded event is asked only when no registered handler
                // matched. It may return a handler through the ref argument.
                if ((Handler == null) && (FOwner.FOnSignatureHandlerNeeded != null))
					FOwner.FOnSignatureHandlerNeeded(FOwner, SigMsg.SignatureType,
						SigMsg.SignatureParams, ref Handler);
				if (Handler == null)
					throw new EElDCServerError(String.Format("Unsupported signature format ({0})", SigMsg.SignatureType));

                // collect the messages...
                int cnt2 = ((ArrayList)SigMsg.Targets).Count - 1;
				// Every target ID must match at least one message, or the whole signature is
				// rejected.
				for (int i = 0; i <= cnt2; i++)
                {
					bool found = false;
                    int cnt3 = FInState.Messages.Count - 1;
					// The scan does not stop at the first hit. Several messages with the same ID
					// are all added, and an ID listed twice in Targets adds its messages twice, so
					// they are hashed twice.
					for (int j = 0; j <= cnt3; j++)
						if (SBStrUtils.__Global.StringEquals(FInState.Messages.get_Messages(j).ID, SigMsg.Targets.get_Strings(i)))
						{
							Msgs.Add(FInState.Messages.get_Messages(j));
							found = true;
						}
					if (!found)
						throw new EElDCServerError("Bad signature target");
                }

                // now see what the hash algorithm is in use
                int hashAlg = SB_CERT_ALGORITHM_ID_UNKNOWN;
                int cnt4 = ((ArrayList)SigMsg.SignatureParams).Count - 1;
				// Only the first HashAlg parameter counts. The loop breaks after it whether or not
				// its OID parsed.
				for (int i = 0; i <= cnt4; i++)
					if (SBStrUtils.__Global.StringEquals(SigMsg.SignatureParams.Name(i), "HashAlg"))
					{
						try
                        {
							// Parse or lookup errors are swallowed. hashAlg then stays at the
							// sentinel and the check below reports an unsupported hash algorithm.
							hashAlg = SBConstants.__Global.GetAlgorithmByOID(SBStrUtils.__Global.StrToOID(SigMsg.SignatureParams.Value(i)), false);
                        }
						catch (System.Exception E)
						{
						}
						break;
					}
				if (hashAlg == SB_CERT_ALGORITHM_ID_UNKNOWN)
					throw new EElDCServerError("Unsupported hash algorithm");

                // sort the messages
                TElDCSigMessageSortComparer Comparer = new TElDCSigMessageSortComparer();
                try
                {
                    // Sorting with the comparer makes the hash follow the comparer's order, not
                    // the order in which Targets lists the IDs.
                    Msgs.Sort(Comparer);
                }
                finally
                {
                    DCServerHelper.FreeAndNil(ref Comparer);
                }

                // and calculate the hash value
                TElHashFunction HF = new TElHashFunction(hashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
                try
                {
                    MemoryStream MS = new MemoryStream();
                    try
                    {
                        int cnt5 = Msgs.Count - 1;
						for (int i = 0; i <= cnt5; i++)
						{
							// The stream is emptied for each message, so it only ever holds the
							// current message's canonical encoding.
							MS.SetLength(0);
							((TElDCBaseMessage)Msgs[i]).SaveToStream(MS, SBDCCanonEnc.__Global.DCCanonEncoding(), "");
							// Each message contributes its ID as UTF-8 and then its canonical
							// bytes. For messages with IDs "a" and "b", the digest input is "a",
							// enc(a), "b", enc(b), in sorted order.
							byte[] SIDBuf = SBStrUtils.__Global.StrToUTF8(((TElDCBaseMessage)Msgs[i]).ID);
							HF.Update(SIDBuf);
							// The ID buffer is reused, resized to the stream length, and filled
							// from the start of the stream.
							SBUtils.__Global.SetLength(ref SIDBuf, (int)MS.Length);
							MS.Position = 0;
							MS.Read(SIDBuf, 0, (SIDBuf != null ? SIDBuf.Length : 0));
							HF.Update(SIDBuf);
						}
					}
                    finally
                    {
                        DCServerHelper.FreeAndNil(ref MS);
                    }
                    // The digest is finished only after every covered message has been fed in. The
                    // handler gets this digest, not the raw messages.
                    byte[] Hash = HF.Finish();

                    // and perform the signature validation
                    Handler.ValidateSignature(SigMsg.Signature, Hash, hashAlg,
							SigMsg.SignatureParams);

                    // the signature seems to be ok, so add the messages to the list
                    int cnt6 = Msgs.Count - 1;
					// Reached only if the handler did not throw, so only verified messages enter
					// the trusted state.
					for (int i = 0; i <= cnt6; i++)
						TrustedState.Messages.Add(Msgs[i] as TElDCBaseMessage, true);
                }
                finally
                {
                    DCServerHelper.FreeAndNil(ref HF);
                }
            }
            finally
            {
                DCServerHelper.FreeAndNil(ref Msgs);
            }
        }

        /// <summary>
        /// Copies the signing-certificate info and the requested-certificates option from an
        /// operation request message.
        /// </summary>
        protected internal void ExtractKnownRequestParameters(TElDCOperationRequestMessage Msg)
        {
            FSigningCertInfo.Assign(Msg.SigningCertInfo);
            FRequestedCertificates = Msg.RequestedCertificates;
        }

        /// <summary>
        /// Starts with no incoming state and defaults to first-only certificates until an operation
        /// request message overrides it. The trusted state and parameter containers are always
        /// created here, because preprocessing writes into them.
        /// </summary>
        public TElDCSingleServerRequest(TElDCStandardServer Owner) : base()
        {
            FParameters = new TElRelativeDistinguishedName();
            FInState = null;
            FOwnsState = false;
			FOwner = Owner;
            FInStateTrusted = new TElDCAsyncState();
            FRequestedCertificates = TSBDCRequestedCertificatesOption.sbdorcFirstOnly;
            FSigningCertInfo = new TElRelativeDistinguishedName();
        }

        /// <summary>
        /// The incoming state is freed only when this object owns it. The trusted state, parameters
        /// and signing info are always owned here.
        /// </summary>
        public override void Destroy()
        {
            if (FInState != null && FOwnsState)
                DCServerHelper.FreeAndNil(ref FInState);
            DCServerHelper.FreeAndNil(ref FParameters);
            DCServerHelper.FreeAndNil(ref FInStateTrusted);
            DCServerHelper.FreeAndNil(ref FSigningCertInfo);
            base.Destroy();
        }

        /// <summary>
        /// Filled by PreprocessState. It stays empty if no trusted parameters message was found.
        /// </summary>
        public TElRelativeDistinguishedName Parameters
        {
            get
            {
                return FParameters;
            }
        }

        public TSBDCRequestedCertificatesOption RequestedCertificates
        {
            get
            {
                return FRequestedCertificates;
            }
        }

        public TElRelativeDistinguishedName SigningCertInfo
        {
            get
            {
                return FSigningCertInfo;
            }
        }
    }

    // ****************************************************************
    // * TElDCServerRequest class declaration
    // ****************************************************************
    public class TElDCServerRequest : TSBDisposableBase
    {

        /// <summary>
        /// The root node passed by the caller. It is not freed in Destroy.
        /// </summary>
        protected TElDCNode FReqRoot;

        /// <summary>
        /// One TElDCSingleServerRequest per processed state. Clear frees them all.
        /// </summary>
        protected ArrayList FRequests;

        /// <summary>
        /// Empty placeholder returned by Parameters and SigningCertInfo while no request exists.
        /// Both properties return this same object.
        /// </summary>
        protected TElRelativeDistinguishedName FDummyParams;

        protected TElDCStandardServer FOwner;

	    protected TElDCSingleServerRequest GetRequest(int Index)
	    {
            return FRequests[Index] as TElDCSingleServerRequest;
	    }

	    protected int GetRequestCount()
	    {
            return FRequests.Count;
	    }

	    /// <summary>
	    /// Reports only the first single request's parameters. Later requests in a collection are
	    /// reached through the indexer.
	    /// </summary>
	    protected TElRelativeDistinguishedName GetParameters()
	    {

            if (FRequests.Count > 0)
            {
                return (FRequests[0] as TElDCSingleServerRequest).Parameters;
            }
            else
                return FDummyParams;
	    }

	    protected TElRelativeDistinguishedName GetSigningCertInfo()
	    {

            if (FRequests.Count > 0)
            {
                return (FRequests[0] as TElDCSingleServerRequest).SigningCertInfo;
            }
            else
                return FDummyParams;
	    }

	    /// <summary>
	    /// With no requests this returns sbdorcRequestNone. That differs from a single request's
	    /// own default of sbdorcFirstOnly.
	    /// </summary>
	    protected TSBDCRequestedCertificatesOption GetRequestedCertificates()
	    {

            if (FRequests.Count > 0)
            {
                return (FRequests[0] as TElDCSingleServerRequest).RequestedCertificates;
            }
            else
                return TSBDCRequestedCertificatesOption.sbdorcRequestNone;
	    }

        /// <summary>
        /// Checks the root name and the standard Type attribute again, so a direct call with the
        /// wrong node throws. On success exactly one request is added.
        /// </summary>
        protected void BeginProcessState(TElDCNode Root)
        {
            if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Root.Name), "secureblackboxasyncstate") != 0)
                throw new EElDCServerError("Unsupported state type");

		    String Ver = Root.ReadString("Type", "", false);
		    if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Ver), SBUtils.__Global.LowerCase("standard")) != 0)
                throw new EElDCServerError("Unsupported state type");

            TElDCSingleServerRequest SReq = new TElDCSingleServerRequest(FOwner);
            try
            {
                SReq.BeginProcess(Root);
                FRequests.Add(SReq);
            }
            catch (System.Exception E)
            {
                DCServerHelper.FreeAndNil(ref SReq);
                throw;
            }
        }

        /// <summary>
        /// Loads all states from a collection node and builds one request per state. If one state
        /// fails, the exception propagates and requests already added stay in FRequests until Clear
        /// or Destroy.
        /// </summary>
        protected void BeginProcessStates(TElDCNode Root)
        {
            if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Root.Name), "secureblackboxasyncstatecollection") != 0)
                throw new EElDCServerError("Unsupported state type");

			TElDCAsyncStateCollection StateColl = new TElDCAsyncStateCollection(true);
            try
            {
                StateColl.LoadFromNode(Root);
                int cnt = StateColl.Count - 1;
				for (int i = 0; i <= cnt; i++)
				{
					TElDCSingleServerRequest SReq = new TElDCSingleServerRequest(FOwner);
					try
                    {
						// Each request takes its own clone because the collection is freed at the
						// end of this method.
						SReq.BeginProcess(StateColl.get_States(i), true);
						FRequests.Add(SReq);
					}
					catch (System.Exception E)
                    {
						DCServerHelper.FreeAndNil(ref SReq);
						throw;
					}
				}
			}
			finally
            {
				DCServerHelper.FreeAndNil(ref StateColl);
			}
        }

        /// <summary>
        /// A null root is rejected with an error, but FRequests is already allocated at that point.
        /// </summary>
        public TElDCServerRequest(TElDCStandardServer Owner, TElDCNode ReqRoot) : base()
        {
            FRequests = new ArrayList();
            if (ReqRoot == null)
                throw new EElDCServerError("Invalid request");

            FReqRoot = ReqRoot;
            FDummyParams = new TElRelativeDistinguishedName();
            FOwner = Owner;
        }

	    /// <summary>
	    /// Frees each single request through Clear before freeing the list itself.
	    /// </summary>
	    public override void Destroy()
	    {
            Clear();
		    DCServerHelper.FreeAndNil(ref FRequests);
		    DCServerHelper.FreeAndNil(ref FDummyParams);
            base.Destroy();
	    }

        /// <summary>
        /// Chooses the path by the root's name, compared in lower case. Any other name is rejected.
        /// </summary>
        public void BeginProcess()
        {
            if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(FReqRoot.Name), "secureblackboxasyncstatecollection") == 0)
                BeginProcessStates(FReqRoot);
            else if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(FReqRoot.Name), "secureblackboxasyncstate") == 0)
		    {
			    String Ver = FReqRoot.ReadString("Type", "", false);
			    // A single state whose Type is not standard adds no request and raises no error,
			    // so RequestCount stays zero.
			    if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Ver), SBUtils.__Global.LowerCase("standard")) == 0)
                    BeginProcessState(FReqRoot);
            }
            else
                throw new EElDCServerError("Unsupported state type");
        }

        /// <summary>
        /// Frees every single request and empties the list, so the object can be reprocessed.
        /// </summary>
        public void Clear()
        {
            int cnt = FRequests.Count - 1;
			for (int i = 0; i <= cnt; i++)
                (FRequests[i] as TElDCSingleServerRequest).Free();
            FRequests.Clear();
        }

        /// <summary>
        /// Gives indexed access to each single request in the order the states were processed.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Requests")]
        public TElDCSingleServerRequest this[int Index]
        {
            get
            {
                return GetRequest(Index);
            }
        }

        public int RequestCount
        {
            get
            {
                return GetRequestCount();
            }
        }

        public TElRelativeDistinguishedName Parameters
        {
            get
            {
                return GetParameters();
            }
        }

        public TElRelativeDistinguishedName SigningCertInfo
        {
            get
            {
                return GetSigningCertInfo();
            }
        }

        public TSBDCRequestedCertificatesOption RequestedCertificates
        {
            get
            {
                return GetRequestedCertificates();
            }
        }
    }

    // ****************************************************************
    // * TElDCServerSecurityParameters class declaration
    // ****************************************************************
    public class TElDCServerSecurityParameters : TSBDisposableBase
    {

        // Indicates whether the server should always require incoming requests to be signed
        protected bool FRequireSignature;

        /// <summary>
        /// RequireSignature starts as false, so unsigned requests are accepted until it is set.
        /// </summary>
        public TElDCServerSecurityParameters() : base()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public bool RequireSignature
        {
        	get
        	{
        		return FRequireSignature;
        	}
            set
            {
                FRequireSignature = value;
            }
        }
    }

    // ****************************************************************
    // * TElDCServerRequestSignatureHandler class declaration
    // ****************************************************************
    public class TElDCServerRequestSignatureHandler : TSBDisposableBase
    {

        /// <summary>
        /// The base class has no behaviour: both methods throw. Subclasses override both, and
        /// GetName must match the signature type sent in requests.
        /// </summary>
        public virtual void ValidateSignature(
                byte[] Signature, // [in]
                byte[] Hash, // [in]
                int HashAlgorithm,
                TElStringList SigParams)
        {
            throw new EElDCServerError("Unsupported operation");
        }

        public virtual String GetName()
        {
            throw new EElDCServerError("Unsupported operation");
        }
    }

    // ****************************************************************
    // * TElDCServerPKCS1RequestSignatureHandler class declaration
    // ****************************************************************
    public class TElDCServerPKCS1RequestSignatureHandler : TElDCServerRequestSignatureHandler
    {

        protected TSBDCServerCertificateValidateEvent FOnCertificateValidate;

        protected TSBDCServerCertificateNeededEvent FOnCertificateNeeded;


        /// <summary>
        /// Without a handler the certificate stays null and ValidateSignature reports that the
        /// originator's certificate was not found. A handler may set FreeOnFinish to false to keep
        /// ownership of the certificate it supplies.
        /// </summary>
        protected void DoCertificateNeeded(ref TElX509Certificate Cert,
            ref bool FreeOnFinish)
        {
            if (FOnCertificateNeeded != null)
                FOnCertificateNeeded(this, null, ref Cert, ref FreeOnFinish);
            else
            {
                Cert = null;
                FreeOnFinish = false;
            }
        }

        /// <summary>
        /// Returns false when no handler is attached, so every signature is then rejected as having
        /// an invalid certificate.
        /// </summary>
        protected bool DoCertificateValidate(TElX509Certificate SigningCert,
                TElMemoryCertStorage OtherCerts)
        {
			bool Valid = false;
			if (FOnCertificateValidate != null)
				FOnCertificateValidate(this, SigningCert, OtherCerts, ref Valid);
			return Valid;
        }

        /// <summary>
        /// Gets the signing certificate from the parameters or from the event, then checks the RSA
        /// signature over the given hash. Only after that does it ask the event to accept the
        /// certificate.
        /// </summary>
        public override void ValidateSignature(
                byte[] Signature, // [in]
                byte[] Hash, // [in]
                int HashAlgorithm,
                TElStringList SigParams)
        {
            TElX509Certificate Cert = null;
            // Certificates loaded from parameters are always freed here. Only the event can set
            // this to false.
            bool FreeOnFinish = true;
            TElMemoryCertStorage OtherCertStorage = new TElMemoryCertStorage(null);
            TElX509Certificate tmpCert = new TElX509Certificate(null);
            try
            {
                // look for certificate corresponding to the specified recipient
                int cnt = SigParams.Count - 1;
				// Certificates arrive Base16-encoded. The first SigningCertificate that loads is
				// used. A failed load resets Cert to null, so a later SigningCertificate entry is
				// tried.
				for (int i = 0; i <= cnt; i++)
					if (SBStrUtils.__Global.StringEquals(SigParams.Name(i), "SigningCertificate")
                            && (Cert == null))
                    {
						byte[] Buf = SBEncoding.__Global.Base16DecodeString(SigParams.Value(i));
						Cert = new TElX509Certificate(null);
						try
                        {
							Cert.LoadFromBuffer(Buf, 0, (Buf != null ? Buf.Length : 0));
						}
						catch (System.Exception E)
                        {
							DCServerHelper.FreeAndNil(ref Cert);
						}
                    }
					else if (SBStrUtils.__Global.StringEquals(SigParams.Name(i), "OtherCertificate"))
					{
						byte[] Buf = SBEncoding.__Global.Base16DecodeString(SigParams.Value(i));
						try
                        {
							// One scratch certificate is reloaded for each OtherCertificate entry
							// and passed to the storage. Entries that fail to decode or load are
							// skipped.
							tmpCert.LoadFromBuffer(Buf, 0, (Buf != null ? Buf.Length : 0));
							OtherCertStorage.Add(tmpCert, true);
						}
						catch (System.Exception E)
                        {
						}
					}

                if (Cert == null)
                    DoCertificateNeeded(ref Cert, ref FreeOnFinish);

                if (Cert == null)
                    throw new EElDCServerError("Originator's certificate not found");

                TElRSAPublicKeyCrypto RSAPKC = new TElRSAPublicKeyCrypto();
                try
                {
                    // The input is already a digest, so the RSA check compares it directly.
                    // HashAlgorithm must be the algorithm that produced it.
                    RSAPKC.InputIsHash = true;
                    RSAPKC.HashAlgorithm = HashAlgorithm;
                    RSAPKC.KeyMaterial = Cert.KeyMaterial;

                    TSBPublicKeyVerificationResult VR = RSAPKC.VerifyDetached(Hash, 0, (Hash != null ? Hash.Length : 0), Signature, 0, (Signature != null ? Signature.Length : 0));
                    if (VR != TSBPublicKeyVerificationResult.pkvrSuccess)
                        throw new EElDCServerError("Invalid originator's signature");

                    // Certificate acceptance is checked only after the signature itself verified.
                    if (!DoCertificateValidate(Cert, OtherCertStorage))
                        throw new EElDCServerError("Originator's certificate is not valid");
                }
                finally
                {
                    DCServerHelper.FreeAndNil(ref RSAPKC);
                }
            }
            finally
            {
                DCServerHelper.FreeAndNil(ref OtherCertStorage);
                DCServerHelper.FreeAndNil(ref tmpCert);
                // A certificate supplied by the event with FreeOnFinish false is left to its
                // supplier.
                if (FreeOnFinish)
                    DCServerHelper.FreeAndNil(ref Cert);
            }
        }

        /// <summary>
        /// Requests whose signature type is pkcs1 are matched to this handler.
        /// </summary>
        public override String GetName()
        {
            return "pkcs1";
        }

        /// <summary>
        /// The validate event decides whether the signing certificate is accepted, using the other
        /// certificates gathered from the parameters.
        /// </summary>
        public event TSBDCServerCertificateValidateEvent OnCertificateValidate
        {
            add
            {
                FOnCertificateValidate = (TSBDCServerCertificateValidateEvent)Delegate.Combine(FOnCertificateValidate, value);
            }
            remove
            {
                FOnCertificateValidate = (TSBDCServerCertificateValidateEvent)Delegate.Remove(FOnCertificateValidate, value);
            }
        }

        public event TSBDCServerCertificateNeededEvent OnCertificateNeeded
        {
            add
            {
                FOnCertificateNeeded = (TSBDCServerCertificateNeededEvent)Delegate.Combine(FOnCertificateNeeded, value);
            }
            remove
            {
                FOnCertificateNeeded = (TSBDCServerCertificateNeededEvent)Delegate.Remove(FOnCertificateNeeded, value);
            }
        }
    }

    // ***********************************************************************
    // EElDCServerError class declaration
    // ***********************************************************************
    public class EElDCServerError : ESecureBlackboxError
    {
	    /// <summary>
	    /// Each constructor only forwards its arguments to ESecureBlackboxError. The code shown
	    /// throws only the message-only form.
	    /// </summary>
	    public EElDCServerError(int AErrorCode, int ASupplErrorCode, String AMessageFormat,
                String Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat,
                Param1, Param2)
        {
	    }

        public EElDCServerError(int AErrorCode, int ASupplErrorCode, String AMessageFormat,
                int Param1, String Param2) :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCServerError(int AErrorCode, int ASupplErrorCode, String AMessageFormat,
                int Param1, int Param2) :
            base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCServerError(int AErrorCode, int ASupplErrorCode, String AMessageFormat,
                int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCServerError(int AErrorCode, int ASupplErrorCode, String AMessageFormat,
                String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat, int Param1, int Param2,
                int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat,
                int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }


        public EElDCServerError(int AErrorCode, String AMessageFormat,
                String Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat,
                String Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat, int Param1, int Param2) :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat, int Param1, String Param2) :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat, String Param1, int Param2) :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat, int Param1) :
                base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessageFormat, String Param1) :
                base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessage,
                bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessage, Exception InnerException) :
            base(AErrorCode, AMessage, InnerException)
        {
        }


        public EElDCServerError(int AErrorCode, int ASupplErrorCode, String AMessage) :
                base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        public EElDCServerError(int AErrorCode, String AMessage) : base(AErrorCode, AMessage)
        {
        }

        public  EElDCServerError(String AMessage) : base(AMessage)
        {
        }
    }

}
