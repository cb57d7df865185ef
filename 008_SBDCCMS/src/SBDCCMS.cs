/*
 * Turns hashes into CMS (PKCS#7) SignedData and checks such signatures for a distributed signing
 * scheme. On the signing side, TElDCCMSSignOperationHandler wraps a received hash in a new
 * SignedData with one signature and configures it from the input parameters. It signs the message
 * locally or through RemoteSignCallback, may add a timestamp, and returns the encoded bytes,
 * adding the certificates it used to the Keys output. TElDCServerCMSRequestSignatureHandler opens
 * a detached signature against a hash, finds or requests the signer certificate, checks the
 * signature and then leaves the certificate decision to its OnCertificateValidate handler.
 * TElDCClientCMSRequestSignatureHandler builds a detached signature over a hash with the first
 * certificate that has a private key. The signing handler needs CertStorage set before Sign is
 * called.
 */
using System;
using System.Resources;
using System.Collections;
using System.IO;
using SBUtils;
using SBRDN;
using SBDCDef;
using SBDCPKIConstants;
using SBDC;
using SBDCSec;
using SBStringList;
using SBPKICommon;
using SBCustomCertStorage;
using SBDCServer;
using SBX509;
using SBPKCS7Utils;
using SBTSPClient;
using SBCMS;
using SBConstants;

namespace SBDCCMS
{
	/// <summary>
	/// Raised once per signing, after every parameter-driven setting is applied and before the
	/// signature is computed, so a handler sees and can change the final configuration.
	/// </summary>
	public delegate void TSBDCCMSPreparedEvent(object Sender, TElSignedCMSMessage Msg);

	// The event is called when the signing subsystem needs a TSP client object, if the timestamping option is enabled.
	public delegate void TSBDCCMSTSPClientNeededEvent(object Sender, byte[] TSPServiceID, ref TElCustomTSPClient TSPClient, ref bool Success);

	/// <summary>
	/// Server-side handler that only accepts the sign operation and produces a CMS SignedData blob
	/// for a precomputed hash.
	/// </summary>
	public class TElDCCMSSignOperationHandler : TElDCSignOperationHandler
	{
		/// <summary>
		/// Certificates to sign with; Sign fails without them, and the whole store is also passed
		/// when signing.
		/// </summary>
		protected internal TElCustomCertStorage FCertStorage;
		protected internal TSBDCCMSPreparedEvent FOnCMSPrepared;
		/// <summary>
		/// Asked for a TSP client only when the Timestamp parameter is on; see the timestamp step
		/// in SignChecked.
		/// </summary>
		protected internal TSBDCCMSTSPClientNeededEvent FOnTSPClientNeeded;
		/// <summary>
		/// Runs the licence and package checks before any work; all the signing happens in
		/// SignChecked.
		/// </summary>
		protected internal override byte[] Sign(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, 
			TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys,
			TElRelativeDistinguishedName OutputPars)
		{
			SBUtils.__Global.CheckLicenseKey(4);
			if (!SBUtils.__Global.SwSPackageIncluded(26))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. " +
					"Please check if you have a license for the components that you are trying to use.");
			}
			return SignChecked(Data, HashAlg, RequestedCertificates, SigningCertInfo, InputPars, Keys, OutputPars);
		}

		/// <summary>What Sign does once the licence is checked.</summary>
		internal byte[] SignChecked(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates,
			TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys,
			TElRelativeDistinguishedName OutputPars)
		{
			byte[] Result = null;
			TElMemoryCertStorage CertStorage;
			TElX509Certificate SignCert = null;
			TElDCPKCS7SignParameters OpPars;
			TElSignedCMSMessage Msg;
			TElCMSSignature Sig;
			byte[] TSPServiceID;
			bool CreateTSPClient;
			TElCustomTSPClient TSPClient = null;
			MemoryStream ms;
			// Fails before anything is allocated; the same message is used when no usable
			// certificate is picked below.
			if (FCertStorage == null)
			{
				throw new EElDCCMSSignOperationHandlerError("No signing certificate");
			}
			// Temporary store that PrepareCertificates fills; its certificates are copied into
			// Keys at the end and it is freed in the outer finally, so nothing from it outlives
			// the call.
			CertStorage = new TElMemoryCertStorage(null);
			try 
			{
				// SignCert is passed by ref and must come back non-null, otherwise signing stops
				// with the same error as an empty store.
				PrepareCertificates(RequestedCertificates, SigningCertInfo, FCertStorage, ref SignCert, CertStorage);
				if (SignCert == null)
				{
					throw new EElDCCMSSignOperationHandlerError("No signing certificate");
				}
				OpPars = new TElDCPKCS7SignParameters();
				try
				{
					OpPars.LoadFromRDN(InputPars);
					Msg = new TElSignedCMSMessage();
					try 
					{
						// Data is the hash itself, not the document; ContentIsHash marks it as
						// such. A null Data gives length 0 instead of an exception.
						Msg.CreateNew(Data, 0, Data != null ? Data.Length : 0);
						Msg.Content.ContentIsHash = true;
						Msg.AddSignature();
						// The message is new and AddSignature has just run, so index 0 is the
						// signature that was added.
						Sig = Msg.get_Signatures(0);
						// HashAlg arrives as an OID byte array and is mapped to the library's
						// algorithm identifier.
						Sig.DigestAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(HashAlg);
						// Each bit is set when its parameter is true and cleared when it is false,
						// so defaults left by AddSignature are overridden both ways.
						SetSigningOption(0x00000001, OpPars.InsertMessageDigests, Sig);
						SetSigningOption(0x00000002, OpPars.InsertSigningTime, Sig);
						SetSigningOption(0x00000004, OpPars.InsertContentType, Sig);
						SetSigningOption(0x00000008, OpPars.UseGeneralizedTimeFormat, Sig);
						SetSigningOption(0x00000010, OpPars.IncludeCertsToSgnData, Sig);
						SetSigningOption(0x00000020, OpPars.InsertSigningCertificateAttr, Sig);
						SetSigningOption(0x00000080, OpPars.ForceSigningCertificateV2Usage, Sig);
						// A version of 0 keeps the message's default ContentVersion.
						if (OpPars.SgnDataVersion != 0)
						{
							Msg.ContentVersion = OpPars.SgnDataVersion;
						}
						OpPars.CustomSignedAttributes.Copy(Sig.CustomSignedAttributes);
						OpPars.CustomUnsignedAttributes.Copy(Sig.CustomUnsignedAttributes);
						// Cloned because OpPars is freed in a finally below while the signature
						// keeps the value.
						Sig.ContentType = SBUtils.__Global.CloneArray(OpPars.ContentType);
						Sig.SigningTime = OpPars.SigningTime;
						Msg.UseUndefSize = OpPars.UseUndefSize;
						if (FOnCMSPrepared != null)
						{
							FOnCMSPrepared(this, Msg);
						}
						// In remote mode the signature value comes back through
						// RemoteSignCallback, with this handler as the callback parameter;
						// otherwise the local private key of SignCert is used.
						if (FRemoteSigningMode)
						{
							Sig.SignRemote(SignCert, new TSBCMSRemoteSignCallback(RemoteSignCallback), RemoteSigningParams.ExternalHashCalculation, this, FCertStorage);
						} else 
						{
							Sig.Sign(SignCert, FCertStorage);
						}
						// Timestamping comes after signing because it is added to an already
						// signed signature. CreateTSPClient starts true: a handler setting it
						// false raises an error, while a handler leaving TSPClient null, or no
						// handler at all, skips the timestamp without error.
						if (OpPars.Timestamp)
						{
							TSPServiceID = OpPars.TimestampServiceID;
							CreateTSPClient = true;
							TSPClient = null;
							if (FOnTSPClientNeeded != null)
							{
								FOnTSPClientNeeded(this, TSPServiceID, ref TSPClient, ref CreateTSPClient);
							}
							if (!CreateTSPClient)
							{
								throw new EElDCCMSSignOperationHandlerError("Failed to acquire a TSP client object");
							}
							if (TSPClient != null)
							{
								TSPClient.HashAlgorithm = OpPars.TimestampHashAlgorithm;
								Sig.AddTimestampChecked(TSPClient);
							}
						}
						// Serialises through a memory stream: Save leaves the position at the end,
						// so it is rewound before copying exactly ms.Length bytes into Result.
						ms = new MemoryStream();
						try 
						{
							Msg.Save(ms);
							SBUtils.__Global.SetLength(ref Result, (int)ms.Length);
							ms.Position = 0;
							ms.Read(Result, 0, Result != null ? Result.Length : 0);
						}
						finally 
						{
							object tempRef_ms = ms;
							SBUtils.__Global.FreeAndNil(ref tempRef_ms);
							ms = (MemoryStream)tempRef_ms;
						}
					}
					finally 
					{
						object tempRef_Msg = Msg;
						SBUtils.__Global.FreeAndNil(ref tempRef_Msg);
						Msg = (TElSignedCMSMessage)tempRef_Msg;
					}
				}
				finally 
				{
					object tempRef_OpPars = OpPars;
					SBUtils.__Global.FreeAndNil(ref tempRef_OpPars);
					OpPars = (TElDCPKCS7SignParameters)tempRef_OpPars;
				}
				// Runs only after a successful save, since any exception above skips it. The
				// signing certificate is reported unless rcNoCertificates was requested; every
				// certificate collected by PrepareCertificates is always reported, under a
				// different OID.
				if (RequestedCertificates != TSBDCRequestedCertificatesOption.rcNoCertificates)
				{
					AddCertToRDN(SignCert, Keys, SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE);
				}
				for (int i = 0; i <= CertStorage.Count - 1; i++)
				{
					AddCertToRDN(CertStorage.get_Certificates(i), Keys, SBDCPKIConstants.__Global.SB_OID_DC_CERTIFICATE);
				}
			}
			finally 
			{
				object tempRef_CertStorage = CertStorage;
				SBUtils.__Global.FreeAndNil(ref tempRef_CertStorage);
				CertStorage = (TElMemoryCertStorage)tempRef_CertStorage;
			}
			return Result;
		}

		/// <summary>
		/// Example: opSign with OperationID "x" passes only if "x" is in FAcceptedOperationIDs, so
		/// an empty list rejects it. With an empty or null ID, an empty list accepts, while a
		/// non-empty list accepts only if it contains that same empty or null value. Any other
		/// operation is rejected.
		/// </summary>
		protected internal override bool IsOperationSupported(TSBDCOperation Operation, string OperationID)
		{
			bool Result = Operation == TSBDCOperation.opSign;
			if (Result)
			{
				int L = OperationID != null ? OperationID.Length : 0;
				if (L > 0)
				{
					Result = FAcceptedOperationIDs.IndexOf(OperationID) >= 0;
				} else 
				{
					Result = ((ArrayList)FAcceptedOperationIDs).Count != 0 ? FAcceptedOperationIDs.IndexOf(OperationID) >= 0 : true;
				}
			}
			return Result;
		}

		/// <summary>
		/// Forwards the hash to OnRemoteSign and returns true whether or not a handler is attached;
		/// with no handler, SignedHash is left as it was passed in.
		/// </summary>
		protected internal bool RemoteSignCallback(object Sender, object Param, byte[] Hash, ref byte[] SignedHash)
		{
			if (FOnRemoteSign != null)
			{
				FOnRemoteSign(this, Hash, ref SignedHash);
			}
			return true;
		}

		public TElDCCMSSignOperationHandler() : base()
		{
			FCertStorage = null;
		}

		/// <summary>
		/// Only drops the reference and does not free the store, so whoever assigned CertStorage
		/// keeps ownership of it.
		/// </summary>
		public override void Destroy()
		{
			FCertStorage = null;
			base.Destroy();
		}

		public TElCustomCertStorage CertStorage
		{
			get
			{
				return FCertStorage;
			}
			set
			{
				FCertStorage = value;
			}
		}

		/// <summary>
		/// Handlers are combined into one multicast delegate; with several handlers, each sees the
		/// ref values left by the one before it, and the last one's values win.
		/// </summary>
		public event TSBDCCMSTSPClientNeededEvent OnTSPClientNeeded
		{
			add
			{
				FOnTSPClientNeeded = (TSBDCCMSTSPClientNeededEvent)(Delegate)System.Delegate.Combine(FOnTSPClientNeeded, value);
			}
			remove
			{
				FOnTSPClientNeeded = (TSBDCCMSTSPClientNeededEvent)(Delegate)System.Delegate.Remove(FOnTSPClientNeeded, value);
			}
		}

		public event TSBDCCMSPreparedEvent OnCMSPrepared
		{
			add
			{
				FOnCMSPrepared = (TSBDCCMSPreparedEvent)(Delegate)System.Delegate.Combine(FOnCMSPrepared, value);
			}
			remove
			{
				FOnCMSPrepared = (TSBDCCMSPreparedEvent)(Delegate)System.Delegate.Remove(FOnCMSPrepared, value);
			}
		}

		/// <summary>
		/// Linear scan for the first OID equal to ParamID; returns a clone of its value, or a clone
		/// of Def when no OID matches, so callers never share the RDN's array.
		/// </summary>
		private byte[] GetParamValue(byte[] ParamID, byte[] Def, TElRelativeDistinguishedName InputPars)
		{
			for (int i = 0; i <= InputPars.Count - 1; i++)
			{
				if (SBUtils.__Global.CompareContent(ParamID, InputPars.get_OIDs(i)))
				{
					byte[] Result = SBUtils.__Global.CloneArray(InputPars.get_Values(i));
					return Result;
				}
			}
			return SBUtils.__Global.CloneArray(Def);
		}

		/// <summary>
		/// An absent parameter gives an empty array, which DCByteArrayToBool resolves against Def.
		/// </summary>
		private bool GetBoolParam(byte[] ParamID, bool Def, TElRelativeDistinguishedName InputPars)
		{
			TElDCCMSSignOperationHandler Self = this;
			return SBDC.__Global.DCByteArrayToBool(Self.GetParamValue(ParamID, SBUtils.__Global.EmptyArray(), InputPars), Def);
		}

		/// <summary>
		/// An absent or empty parameter leaves Attrs unchanged; only a non-empty value is parsed
		/// into it.
		/// </summary>
		private void LoadAttributesParam(byte[] ParamID, TElPKCS7Attributes Attrs, TElRelativeDistinguishedName InputPars)
		{
			TElDCCMSSignOperationHandler Self = this;
			byte[] Value = Self.GetParamValue(ParamID, SBUtils.__Global.EmptyArray(), InputPars);
			if ((Value != null ? Value.Length : 0) > 0)
			{
				Attrs.LoadFromBuffer(Value, 0, Value != null ? Value.Length : 0);
			}
		}

		/// <summary>
		/// Example: with SigningOptions 0x5, Option 0x4 and Value false, the result is 0x5 &amp;
		/// ~0x4 = 0x1; with Value true and SigningOptions 0x1 it becomes 0x5.
		/// </summary>
		private void SetSigningOption(int Option, bool Value, TElCMSSignature Sig)
		{
			if (Value)
			{
				Sig.SigningOptions = Sig.SigningOptions | Option;
			} else 
			{
				Sig.SigningOptions = Sig.SigningOptions & (~Option);
			}
		}
	}

	/// <summary>
	/// Server-side check for detached CMS signatures sent by clients; the certificate decision is
	/// left to OnCertificateValidate.
	/// </summary>
	public class TElDCServerCMSRequestSignatureHandler : TElDCServerRequestSignatureHandler
	{
		protected TSBDCServerCertificateValidateEvent FOnCertificateValidate;
		protected TSBDCServerCertificateNeededEvent FOnCertificateNeeded;

		/// <summary>
		/// With no handler, the outputs are reset to null and false, so the caller's null check
		/// rejects the request. The handler receives null as its second argument.
		/// </summary>
		protected void DoCertificateNeeded(ref TElX509Certificate Cert, ref bool FreeOnFinish)
		{
			if (FOnCertificateNeeded != null)
			{
				FOnCertificateNeeded(this, null, ref Cert, ref FreeOnFinish);
			} else 
			{
				Cert = null;
				FreeOnFinish = false;
			}
		}

		/// <summary>
		/// Starts from false, so without a handler, or if the handler does not set true, every
		/// signature is rejected.
		/// </summary>
		protected bool DoCertificateValidate(TElX509Certificate SigningCert, TElMemoryCertStorage OtherCerts)
		{
			bool Result = false;
			if (FOnCertificateValidate != null)
			{
				FOnCertificateValidate(this, SigningCert, OtherCerts, ref Result);
			}
			return Result;
		}

		/// <summary>
		/// Licence check first; the work happens in ValidateSignatureChecked.
		/// </summary>
		public override void ValidateSignature(byte[] Signature, byte[] Hash, int HashAlgorithm, TElStringList SigParams)
		{
			SBUtils.__Global.CheckLicenseKey();
			ValidateSignatureChecked(Signature, Hash, HashAlgorithm, SigParams);
		}

		/// <summary>What ValidateSignature does once the licence is checked (the PKCS#7 load's check).</summary>
		internal void ValidateSignatureChecked(byte[] Signature, byte[] Hash, int HashAlgorithm, TElStringList SigParams)
		{
			TElDCServerCMSRequestSignatureHandler Self = this;
			TElSignedCMSMessage SignedMsg;
			MemoryStream ms;
			MemoryStream data;
			TSBCMSSignatureValidity Validity;
			TElX509Certificate SignerCert;
			bool FreeCert = false;
			TElMemoryCertStorage CertStorage;
			TElMemoryCertStorage CertStorage2;
			SignedMsg = new TElSignedCMSMessage();
			try 
			{
				// The hash is the detached content and the signature is the encoded message. Both
				// streams are rewound after writing so that OpenChecked reads them from the start.
				data = new MemoryStream();
				try 
				{
					ms = new MemoryStream();
					try 
					{
						data.Write(Hash, 0, Hash != null ? Hash.Length : 0);
						ms.Write(Signature, 0, Signature != null ? Signature.Length : 0);
						data.Position = 0;
						ms.Position = 0;
						SignedMsg.OpenChecked(ms, data, 0, 0);
						// Exactly one signer is supported; zero or several signatures both raise
						// this error.
						if (SignedMsg.SignatureCount != 1)
							throw new EElDCServerError("Unsupported signature form");
						CertStorage = new TElMemoryCertStorage(null);
						try 
						{
							// The signer certificate is looked up in the message first; only if it
							// is missing is OnCertificateNeeded asked. The supplied certificate is
							// put into a temporary store attached to the message so that Validate
							// can find it.
							SignerCert = SignedMsg.get_Signatures(0).FindSigningCertificate(null);
							if (SignerCert == null)
							{
								Self.DoCertificateNeeded(ref SignerCert, ref FreeCert);
								if (SignerCert == null)
									throw new EElDCServerError("Originator's certificate was not found");
								CertStorage.AddChecked(SignerCert, true);
								SignedMsg.CertStorage = CertStorage;
							}
							try 
							{
								// Any result other than csvValid is rejected, before the
								// certificate itself is considered.
								Validity = SignedMsg.get_Signatures(0).Validate();
								if (Validity != TSBCMSSignatureValidity.csvValid)
									throw new EElDCServerError("Invalid signature");
								CertStorage2 = new TElMemoryCertStorage(null);
								try 
								{
									// Every certificate carried in the message is passed, with the
									// signer, to the validation handler, which can use them to
									// build a chain.
									SignedMsg.ExtractAllCertificates(CertStorage2, true);
									if (!Self.DoCertificateValidate(SignerCert, CertStorage2))
										throw new EElDCServerError("Failed to validate the originator's certificate");
								}
								finally 
								{
									object tempRef_CertStorage2 = CertStorage2;
									SBUtils.__Global.FreeAndNil(ref tempRef_CertStorage2);
									CertStorage2 = (TElMemoryCertStorage)tempRef_CertStorage2;
								}
							}
							finally 
							{
								// FreeCert is set only by OnCertificateNeeded, so a certificate
								// found inside the message is never freed here; it belongs to
								// SignedMsg.
								if (FreeCert)
								{
									object tempRef_SignerCert = SignerCert;
									SBUtils.__Global.FreeAndNil(ref tempRef_SignerCert);
									SignerCert = (TElX509Certificate)tempRef_SignerCert;
								}
							}
						}
						finally 
						{
							object tempRef_CertStorage3 = CertStorage;
							SBUtils.__Global.FreeAndNil(ref tempRef_CertStorage3);
							CertStorage = (TElMemoryCertStorage)tempRef_CertStorage3;
						}
					}
					finally 
					{
						object tempRef_ms = ms;
						SBUtils.__Global.FreeAndNil(ref tempRef_ms);
						ms = (MemoryStream)tempRef_ms;
					}
				}
				finally 
				{
					object tempRef_data = data;
					SBUtils.__Global.FreeAndNil(ref tempRef_data);
					data = (MemoryStream)tempRef_data;
				}
			}
			finally 
			{
				object tempRef_SignedMsg_ = SignedMsg;
				SBUtils.__Global.FreeAndNil(ref tempRef_SignedMsg_);
				SignedMsg = (TElSignedCMSMessage)tempRef_SignedMsg_;
			}
		}

		/// <summary>
		/// Same constant as the client handler returns, so both sides agree on the signature type
		/// name.
		/// </summary>
		public override string GetName()
		{
			return SBDCCMSClient.__Global.SB_DC_SIGTYPE_PKCS7;
		}

		/// <summary>
		/// Its handler must set the ref result to true for a signature to be accepted; see
		/// DoCertificateValidate.
		/// </summary>
		public event TSBDCServerCertificateValidateEvent OnCertificateValidate
		{
			add
			{
				FOnCertificateValidate = (TSBDCServerCertificateValidateEvent)(Delegate)System.Delegate.Combine(FOnCertificateValidate, value);
			}
			remove
			{
				FOnCertificateValidate = (TSBDCServerCertificateValidateEvent)(Delegate)System.Delegate.Remove(FOnCertificateValidate, value);
			}
		}

		/// <summary>
		/// Its handler may supply the signer certificate and set FreeOnFinish so that it is freed
		/// after validation.
		/// </summary>
		public event TSBDCServerCertificateNeededEvent OnCertificateNeeded
		{
			add
			{
				FOnCertificateNeeded = (TSBDCServerCertificateNeededEvent)(Delegate)System.Delegate.Combine(FOnCertificateNeeded, value);
			}
			remove
			{
				FOnCertificateNeeded = (TSBDCServerCertificateNeededEvent)(Delegate)System.Delegate.Remove(FOnCertificateNeeded, value);
			}
		}

		public TElDCServerCMSRequestSignatureHandler()
			: base()
		{
		}
	}

	/// <summary>
	/// Derives from EElDCServerError, so code catching that type also catches these; every
	/// constructor passes its arguments unchanged to the base.
	/// </summary>
	class EElDCCMSSignOperationHandlerError : EElDCServerError
	{
		public EElDCCMSSignOperationHandlerError(string AMessage)
			: base(AMessage) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessage) 
			: base(AErrorCode, AMessage) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage) 
			: base(AErrorCode, ASupplErrorCode, AMessage) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessage, Exception InnerException) 
			: base(AErrorCode, AMessage, InnerException) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElDCCMSSignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
	}

}
namespace SBDCCMSClient
{
	// The event is called before the SignedData structure is signed.
	public delegate void TSBDCBeforeCMSSignEvent(object Sender, TElCMSSignature Sig);

	// The event is called after the SignedData structure is signed.
	public delegate void TSBDCAfterCMSSignEvent(object Sender, TElCMSSignature Sig);

	/// <summary>
	/// Client-side handler that signs a hash into a detached CMS message, with events before and
	/// after signing.
	/// </summary>
	public class TElDCClientCMSRequestSignatureHandler : TElDCClientRequestSignatureHandler
	{
		protected TSBDCBeforeCMSSignEvent FOnBeforeSign;
		protected TSBDCAfterCMSSignEvent FOnAfterSign;

		public TElDCClientCMSRequestSignatureHandler()
			: base() 
		{
		}

		/// <summary>
		/// Example: with a store of [A without key, B with key, C with key], B signs. A null store
		/// and a store with no private key both raise the same error.
		/// </summary>
		public override byte[] SignHash(byte[] Hash, TElDCParameters Pars, TElStringList SigParams)
		{
			byte[] Result = null;
			TElX509Certificate SignCert = null;
			if (Pars.SecurityParameters.CertStorage == null)
			{
				throw new EElDCSigningError("No signing certificate found");
			}
			for (int i = 0; i <= Pars.SecurityParameters.CertStorage.Count - 1; i++)
			{
				if (Pars.SecurityParameters.CertStorage.get_Certificates(i).PrivateKeyExists)
				{
					SignCert = Pars.SecurityParameters.CertStorage.get_Certificates(i);
					break;
				}
			}
			if (SignCert == null)
			{
				throw new EElDCSigningError("No signing certificate found");
			}
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			try 
			{
				Msg.CreateNew(Hash, 0, Hash != null ? Hash.Length : 0);
				// Detached, so the hash is not embedded; the server side supplies the hash again
				// as detached content when it validates.
				Msg.Detached = true;
				TElCMSSignature Sig = Msg.get_Signatures(Msg.AddSignature());
				// The same algorithm from the security parameters is used for both digest and
				// fingerprint.
				Sig.DigestAlgorithm = Pars.SecurityParameters.HashAlgorithm;
				Sig.FingerprintAlgorithm = Pars.SecurityParameters.HashAlgorithm;
				// Signing time is always the current UTC time, set before OnBeforeSign so a
				// handler can change it.
				Sig.SigningTime = SBUtils.__Global.UTCNow();
				if (FOnBeforeSign != null)
				{
					FOnBeforeSign(this, Sig);
				}
				// Built-in signing runs only if the signature is still unsigned after
				// OnBeforeSign, so a handler that signs it itself replaces this step.
				if (Sig.State == TSBCMSSignatureState.cssUnsigned)
				{
					Sig.Sign(SignCert, Pars.SecurityParameters.CertStorage);
				}
				// Runs before Save, so changes made here are part of the returned bytes.
				if (FOnAfterSign != null)
				{
					FOnAfterSign(this, Sig);
				}
				// Same rewind-and-copy pattern as the server-side signer: the whole saved stream
				// becomes Result.
				MemoryStream ms = new MemoryStream();
				try 
				{
					Msg.Save(ms);
					SBUtils.__Global.SetLength(ref Result, (int)ms.Length);
					ms.Position = 0;
					ms.Read(Result, 0, Result != null ? Result.Length : 0);
				}
				finally 
				{
					object tempRef_ms = ms;
					SBUtils.__Global.FreeAndNil(ref tempRef_ms);
					ms = (MemoryStream)tempRef_ms;
				}
			}
			finally 
			{
				object tempRef_Msg = Msg;
				SBUtils.__Global.FreeAndNil(ref tempRef_Msg);
				Msg = (TElSignedCMSMessage)tempRef_Msg;
			}
			return Result;
		}

		public override string GetName()
		{
			return __Global.SB_DC_SIGTYPE_PKCS7;
		}

		public event TSBDCBeforeCMSSignEvent OnBeforeSign
		{
			add
			{
				FOnBeforeSign = (TSBDCBeforeCMSSignEvent)(Delegate)System.Delegate.Combine(FOnBeforeSign, value);
			}
			remove
			{
				FOnBeforeSign = (TSBDCBeforeCMSSignEvent)(Delegate)System.Delegate.Remove(FOnBeforeSign, value);
			}
		}

		public event TSBDCAfterCMSSignEvent OnAfterSign
		{
			add
			{
				FOnAfterSign = (TSBDCAfterCMSSignEvent)(Delegate)System.Delegate.Combine(FOnAfterSign, value);
			}
			remove
			{
				FOnAfterSign = (TSBDCAfterCMSSignEvent)(Delegate)System.Delegate.Remove(FOnAfterSign, value);
			}
		}
	}
}
namespace SBDCCMS
{
	public static class __Global
	{
		/// <summary>
		/// Message texts for this namespace's errors; the code throws literal strings equal to
		/// these rather than referring to the constants. SSigningFailedInt is a format string that
		/// expects one argument.
		/// </summary>
		internal const string SNoSigningCertificate = "No signing certificate";
		internal const string SFailedToAcquireTSPClient = "Failed to acquire a TSP client object";
		internal const string SUnsupportedSignatureForm = "Unsupported signature form";
		internal const string SOriginatorCertificateNotFound = "Originator's certificate was not found";
		internal const string SInvalidSignature = "Invalid signature";
		internal const string SOriginatorCertificateValidationFailed = "Failed to validate the originator's certificate";
		internal const string SSigningFailedInt = "Signing failed (error code: {0})";
	}
}
namespace SBDCCMSClient
{
	public static class __Global
	{
		// Defines the CMS signature type for the signing.
		public const String SB_DC_SIGTYPE_PKCS7 = "pkcs7";
		/// <summary>
		/// Equal to the literal text SignHash throws when no certificate with a private key is
		/// found.
		/// </summary>
		internal const string SNoSigningCertificateFound = "No signing certificate found";
	}
}
