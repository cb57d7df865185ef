/*
 * Produces PKCS#7 signatures for DC sign requests. Sign checks the licence and hands over to
 * SignChecked, which picks a signing certificate from CertStorage, builds a message signer over
 * the already-hashed Data and applies options parsed from InputPars. It may attach a timestamp
 * client obtained through OnTSPClientNeeded. It then lets OnSignerPrepared adjust the signer and
 * signs in two passes. Afterwards it writes the signing certificate and any extra certificates
 * into the Keys RDN. CertStorage must be assigned before a sign request arrives, or signing
 * throws.
 */
using System;
using System.Collections.Generic;


using SBUtils;
using SBBinaryTreeUtils;
using SBCustomCertStorage;
using SBMessages;
using SBDC;
using SBDCDef;
using SBDCServer;
using SBPublicKeyCrypto;
using SBPKCS7;
using SBX509;
using SBRDN;
using SBTSP;
using SBTSPClient;
using SBConstants;
using SBPKCS7Utils;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBDC.__Global;
using static SBDCPKIConstants.__Global;

namespace SBDCPKCS7
{
	/// <summary>
	/// The handler receives the timestamp service ID and assigns TSPClient; setting Success to
	/// false aborts signing with an error, while leaving TSPClient null signs without a timestamp.
	/// </summary>
	public delegate void TSBDCPKCS7TSPClientNeededEvent(object Sender, byte[] TSPServiceID, ref TElCustomTSPClient TSPClient, ref bool Success);

	/// <summary>
	/// Raised after every option and the timestamp client are set, immediately before signing, so a
	/// handler can still change the signer.
	/// </summary>
	public delegate void TSBDCPKCS7SignerPreparedEvent(object Sender, TElMessageSigner Signer);

	public class TElDCPKCS7SignOperationHandler : TElDCSignOperationHandler
	{
		/// <summary>
		/// Source of the signing certificate and of the extra certificates placed in the signature;
		/// Destroy only drops this reference and does not free the storage.
		/// </summary>
		protected internal TElCustomCertStorage FCertStorage;

		protected internal TSBDCPKCS7TSPClientNeededEvent FOnTSPClientNeeded;

		protected internal TSBDCPKCS7SignerPreparedEvent FOnSignerPrepared;

		/// <summary>
		/// Runs the licence checks first and throws EElLicenseError when the required package is
		/// not enabled, then returns SignChecked's result with the same arguments.
		/// </summary>
		protected internal override byte[] Sign(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
		{
			CheckLicenseKey(4);
			if (!SwSPackageIncluded(26))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			return SignChecked(Data, HashAlg, RequestedCertificates, SigningCertInfo, InputPars, Keys, OutputPars);
		}

		/// <summary>What Sign does once the licence is checked.</summary>
		internal byte[] SignChecked(byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
		{
			byte[] Sign = null;
			TElX509Certificate CertAlias = null;

			// Checked before anything is allocated, so a missing storage fails with nothing to
			// free.
			if ((FCertStorage == null))
				throw new EElDCPKCS7SignOperationHandlerError("No signing certificate");

			// Receives the extra certificates that PrepareCertificates selects; they are copied
			// into Keys at the end and the bag itself is freed in the outer finally.
			TElMemoryCertStorage CertBag = new TElMemoryCertStorage(null);
			try
			{
				// CertAlias comes back null when nothing in the storage matches SigningCertInfo,
				// which is rejected just below.
				PrepareCertificates(RequestedCertificates, SigningCertInfo, FCertStorage, ref CertAlias, CertBag);

				if ((CertAlias == null))
					throw new EElDCPKCS7SignOperationHandlerError("No signing certificate");

				TElDCPKCS7SignParameters SignPars = new TElDCPKCS7SignParameters();
				try
				{
					SignPars.LoadFromRDN(InputPars);
					TElMessageSigner Signer = new TElMessageSigner(null);
					TElMemoryCertStorage SignerCerts = new TElMemoryCertStorage(null);
					try
					{
						// With InputIsHash set, Data is treated as a digest, and HashAlg is the
						// OID naming the algorithm that produced it.
						Signer.InputIsHash = true;
						Signer.SignatureType = TSBMessageSignatureType.mstPublicKey;

						// Only the chosen certificate keeps its private key, so it alone signs; the
						// storage's other certificates are copied without theirs.
						SignerCerts.AddChecked(CertAlias, true);
						// The skip test compares references, so only the very object chosen as
						// CertAlias is left out of this pass.
						for (int j = 0, _forj = FCertStorage.Count - 1; j <= _forj; j++)
							if (FCertStorage.get_Certificates(j) != CertAlias)
								SignerCerts.AddChecked(FCertStorage.get_Certificates(j), false);
						Signer.CertStorage = SignerCerts;
						Signer.HashAlgorithm = GetHashAlgorithmByOID(HashAlg);

						SignPars.CustomSignedAttributes.Copy(Signer.AuthenticatedAttributes);
						SignPars.CustomUnsignedAttributes.Copy(Signer.UnauthenticatedAttributes);
						Signer.ContentType = CloneArray(SignPars.ContentType);
						Signer.SigningTime = SignPars.SigningTime;

						Signer.IncludeCertificates = SignPars.IncludeCertsToSgnData;
						Signer.IncludeChain = SignPars.IncludeCertChain;

						Signer.UseUndefSize = SignPars.UseUndefSize;

						// Each request flag sets or clears one bit of SigningOptions through
						// SetSignerOption, so a false flag also removes a bit that a default had
						// set.
						SetSignerOption(32, SignPars.UseGeneralizedTimeFormat, Signer);
						SetSignerOption(1, SignPars.InsertMessageDigests, Signer);
						SetSignerOption(2, SignPars.IgnoreTimestampFailure, Signer);
						SetSignerOption(16, SignPars.InsertSigningTime, Signer);

						if (SignPars.Timestamp)
						{
							byte[] TSPServiceID = SignPars.TimestampServiceID;

							bool Success = true;
							TElCustomTSPClient TSPClient = null;
							if (FOnTSPClientNeeded != null)
								FOnTSPClientNeeded(this, TSPServiceID, ref TSPClient, ref Success);
							if (!Success)
								throw new EElDCPKCS7SignOperationHandlerError("Failed to acquire a TSP client object");
							// A null client with Success still true is not an error: signing
							// simply goes ahead without a timestamp.
							if ((TSPClient != null))
							{
								TSPClient.HashAlgorithm = SignPars.TimestampHashAlgorithm;
								Signer.TSPClient = TSPClient;
							}
						}

						if (FOnSignerPrepared != null)
							FOnSignerPrepared(this, Signer);

						int OutputLen = 0;

						// First pass with a null buffer only reports the needed size in OutputLen;
						// the second pass writes into a buffer of that size.
						Signer.Sign(Data, 0, (Data == null) ? 0 : (Data.Length), null, 0, ref OutputLen, true);
						SetLength(ref Sign, OutputLen);
						int RC = Signer.Sign(Data, 0, (Data == null) ? 0 : (Data.Length), Sign, 0, ref OutputLen, true);
						if (RC != 0)
							throw new EElDCPKCS7SignOperationHandlerError(String.Format("Signing failed (error code: {0})", RC));

						// Trims the buffer to the length the second pass actually wrote.
						SetLength(ref Sign, OutputLen);
					}
					finally
					{
						// The freeing helper takes an Object by ref, so each instance goes through
						// an Object-typed temporary and is cast back.
						Object TempObject1 = Signer;
						FreeAndNil(ref TempObject1);
						Signer = (TElMessageSigner)TempObject1;
						Object TempObject4 = SignerCerts;
						FreeAndNil(ref TempObject4);
						SignerCerts = (TElMemoryCertStorage)TempObject4;
					}
				}
				finally
				{
					Object TempObject2 = SignPars;
					FreeAndNil(ref TempObject2);
					SignPars = (TElDCPKCS7SignParameters)TempObject2;
				}

				// The signing certificate is written to Keys only when some certificate option was
				// requested, while the bag certificates are written whatever the option.
				if ((RequestedCertificates != 0))
					AddCertToRDN(CertAlias, Keys, SB_OID_DC_SIGNING_CERTIFICATE);

				for (int i = 0, _for = CertBag.Count - 1; i <= _for; i++)
				{
					AddCertToRDN(CertBag.get_Certificates(i), Keys, SB_OID_DC_CERTIFICATE);
				}
			}
			finally
			{
				Object TempObject3 = CertBag;
				FreeAndNil(ref TempObject3);
				CertBag = (TElMemoryCertStorage)TempObject3;
			}

			return Sign;
		}

		/// <summary>
		/// Scans InputPars in order and returns a copy of the value of the first entry whose OID
		/// matches ParamID, or a copy of Def when none does; with entries A and B both matching,
		/// A's value wins.
		/// </summary>
		private byte[] GetUCData(byte[] ParamID, byte[] Def, TElRelativeDistinguishedName InputPars)
		{
			for (int i = 0, _for = InputPars.Count - 1; i <= _for; i++)
			{
				if (CompareContent(ParamID, InputPars.get_OIDs(i)))
					return CloneArray(InputPars.get_Values(i));
			}

			return CloneArray(Def);
		}

		private bool GetUCDataB(byte[] ParamID, bool Def, TElRelativeDistinguishedName InputPars)
		{
			// An absent parameter yields an empty array, and DCByteArrayToBool is then given Def
			// to decide the result.
			return DCByteArrayToBool(GetUCData(ParamID, EmptyArray(), InputPars), Def);
		}

		private void GetUCDataAttrs(byte[] ParamID, TElPKCS7Attributes Attrs, TElRelativeDistinguishedName InputPars)
		{
			// Attrs is loaded only when the parameter is present and non-empty; otherwise it keeps
			// its current contents.
			byte[] Data = GetUCData(ParamID, EmptyArray(), InputPars);
			if (((Data != null) ? (Data.Length) : 0) > 0)
				Attrs.LoadFromBuffer(Data, 0, (Data == null) ? 0 : (Data.Length));
		}

		/// <summary>
		/// Example: SigningOptions 1, Option 16, Value true gives 17; the same call with false
		/// gives 1 again. The casts are needed because bitwise operators on short produce int.
		/// </summary>
		private void SetSignerOption(short Option, bool Value, TElMessageSigner Signer)
		{
			if (Value)
				Signer.SigningOptions = (short)(Signer.SigningOptions | Option);
			else
				Signer.SigningOptions = (short)(Signer.SigningOptions & (~Option));
		}

		public TElDCPKCS7SignOperationHandler() : base()
		{
			FCertStorage = null;
		}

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

		public event TSBDCPKCS7TSPClientNeededEvent OnTSPClientNeeded
		{
			add
			{
				FOnTSPClientNeeded = (TSBDCPKCS7TSPClientNeededEvent)Delegate.Combine(FOnTSPClientNeeded, value);
			}
			remove
			{
				FOnTSPClientNeeded = (TSBDCPKCS7TSPClientNeededEvent)Delegate.Remove(FOnTSPClientNeeded, value);
			}
		}

		public event TSBDCPKCS7SignerPreparedEvent OnSignerPrepared
		{
			add
			{
				FOnSignerPrepared = (TSBDCPKCS7SignerPreparedEvent)Delegate.Combine(FOnSignerPrepared, value);
			}
			remove
			{
				FOnSignerPrepared = (TSBDCPKCS7SignerPreparedEvent)Delegate.Remove(FOnSignerPrepared, value);
			}
		}

		/// <summary>
		/// Only the sign operation is supported. A non-empty OperationID must appear in
		/// FAcceptedOperationIDs. A null or empty ID is accepted when the list is empty and is
		/// otherwise looked up in the list as well. Example: with list {"x"}, "x" passes, "y"
		/// fails.
		/// </summary>
		protected internal override bool IsOperationSupported(TSBDCOperation Operation, string OperationID)
		{
			bool Result = (Operation == TSBDCOperation.DCOPSign);
			if (Result)
			{
				if (OperationID != null && OperationID.Length > 0)
					Result = FAcceptedOperationIDs.IndexOf(OperationID) >= 0;
				else
					Result = FAcceptedOperationIDs.Count == 0 ? true : FAcceptedOperationIDs.IndexOf(OperationID) >= 0;
			}
			return Result;
		}
	}

	/// <summary>
	/// Error type for this handler's failures; every constructor forwards its arguments unchanged
	/// to EElDCServerError.
	/// </summary>
	public class EElDCPKCS7SignOperationHandlerError : EElDCServerError
	{
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
		public EElDCPKCS7SignOperationHandlerError(string AMessage) : base(AMessage)
		{
		}
	}

	/// <summary>
	/// Message texts for this handler; SignChecked throws with literal strings equal to these
	/// rather than with the constants.
	/// </summary>
	public static class __Global
	{
		internal const string SNoSigningCertificate = "No signing certificate";
		internal const string SFailedToAcquireTSPClient = "Failed to acquire a TSP client object";
		internal const string SSigningFailedInt = "Signing failed (error code: {0})";
	}
}
