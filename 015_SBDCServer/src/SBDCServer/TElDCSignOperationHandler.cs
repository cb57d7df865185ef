/*
 * Handles SIGN requests for the DC server. Process builds a response whose result bytes come from
 * Sign, which passes the data, hash algorithm and parameter lists to the OnSignRequest event and
 * returns whatever a handler assigns. Exceptions that DefaultExceptionHandler does not ask to
 * rethrow become an error message carrying the exception text and a code. IsOperationSupported
 * filters by operation kind and the AcceptedOperationIDs list. PrepareCertificates picks a signing
 * certificate from a storage and gathers extra certificates per the requested option, and
 * AddCertToRDN stores a certificate's encoding in a parameter list.
 */
using System;

using SBX509;
using SBRDN;
using SBDC;
using SBCustomCertStorage;
using SBPublicKeyCrypto;

namespace SBDCServer
{
	/// <summary>
	///   Operation handler class for SIGN operation.
	/// </summary>
	public class TElDCSignOperationHandler : TElDCOperationHandler
	{

		protected internal TSBDCSignRequestEvent FOnSignRequest;
		protected internal TSBDCRemoteSignEvent FOnRemoteSign;
		
		//remote signing mode
		protected internal Boolean FRemoteSigningMode;                       
		/// <summary>
		/// Created in the constructor and freed in Destroy; in remote mode an in-range
		/// CertificateIndex selects the signing certificate.
		/// </summary>
		protected internal TElRemoteSigningParams FRemoteSigningParams;
		
		protected internal override TElDCBaseMessage Process(TElDCOperationRequestMessage Msg)
		{
			TElDCBaseMessage result;
			TElDCOperationResponseMessage resp = null;

			try 
			{
				// create the response message
				resp = new TElDCOperationResponseMessage(Msg);

				// prepare the response message
				resp.Operation = Msg.Operation;
				// Sign returns null when no OnSignRequest handler is attached, so OperationResult
				// is then null.
				resp.OperationResult = Sign(Msg.Source, Msg.HashAlgorithm, Msg.RequestedCertificates, 
					Msg.SigningCertInfo, Msg.Pars, resp.KeysRDN, resp.Pars);

				result = resp;
			}
			catch(Exception E)
			{
				// When DefaultExceptionHandler returns true the exception propagates as is and no
				// error message is built.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				// The partly filled response is freed so only the error message is returned.
				object obj = resp;
				SBUtils.__Global.FreeAndNil(ref obj);
				resp = (TElDCOperationResponseMessage)obj;

				result = new TElDCErrorMessage(Msg);
				(result as TElDCErrorMessage).ErrorMessage = E.Message;
				// SecureBlackbox errors keep their own code; any other exception gets -1.
				if (E is SBUtils.ESecureBlackboxError)
					(result as TElDCErrorMessage).Code = (E as SBUtils.ESecureBlackboxError).ErrorCode;
				else
					(result as TElDCErrorMessage).Code = -1;
			}

			return result;
		}

		protected internal override bool IsOperationSupported(TSBDCOperation Operation, String OperationID)
		{
			bool result;

			result = (Operation == TSBDCOperation.doSIGN);
			if (result)
			{
				// A non-empty ID is accepted only if listed, e.g. with an empty list the ID "x" is
				// rejected.
				if (((OperationID != null) ? OperationID.Length : 0) > 0)
				{
					result = FAcceptedOperationIDs.IndexOf(OperationID) >= 0;
				}
				else
				{
					// A missing ID is accepted when the list is empty; otherwise only if IndexOf
					// finds it in the list.
					result = (FAcceptedOperationIDs.Count == 0) ? true : (FAcceptedOperationIDs.IndexOf(OperationID) >= 0);
				}
			}

			return result;
		}

		protected internal virtual Byte[] Sign(Byte[] Data, Byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, 
			TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, 
			TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars)
		{
			Byte[] result = null;

			// With several handlers attached, each runs in turn on the same ref result, so the
			// last one to assign it wins.
			if (FOnSignRequest != null) 
				FOnSignRequest(this, Data, HashAlg, RequestedCertificates, SigningCertInfo, InputPars, Keys, OutputPars, ref result);

			return result;
		}

		protected internal void PrepareCertificates(TSBDCRequestedCertificatesOption RequestedCertificates, 
			TElRelativeDistinguishedName SigningCertInfo, TElCustomCertStorage Storage, 
			ref TElX509Certificate SigningCert, TElCustomCertStorage OtherCerts)
		{
			int i;
			int idx;
			TElX509Certificate curCert;

			// Outputs are reset first so callers see null and an empty list when nothing matches.
			SigningCert = null;
			OtherCerts.Clear();

			// choose certificate
			if (FRemoteSigningMode)
			{
				// An in-range CertificateIndex picks the certificate directly, ignoring
				// SigningCertInfo and private key presence.
				if (FRemoteSigningParams.CertificateIndex >= 0 && FRemoteSigningParams.CertificateIndex < Storage.Count) 
				{
					SigningCert = Storage.get_Certificates(FRemoteSigningParams.CertificateIndex);
					idx = FRemoteSigningParams.CertificateIndex;
				} 
				else 
				{
					idx = -1;
					for (i = 0; i <= Storage.Count-1; i++)
					{
						// Empty SigningCertInfo takes the first certificate; otherwise the first
						// whose subject RDN contains the requested values.
						if ((SigningCertInfo.Count == 0) || (Storage.get_Certificates(i).SubjectRDN.Contains(SigningCertInfo, true)))
						{
							SigningCert = Storage.get_Certificates(i);
							idx = i;
							break;
						}
					}
				}
			}
			else
			{
				idx = -1;
				for (i = 0; i <= Storage.Count-1; i++)
				{
					// Outside remote mode only certificates with a private key are candidates.
					if (Storage.get_Certificates(i).PrivateKeyExists)
					{
						if ((SigningCertInfo.Count == 0) || (Storage.get_Certificates(i).SubjectRDN.Contains(SigningCertInfo, true)))
						{
							SigningCert = Storage.get_Certificates(i);
							idx = i;
							break;
						}
					}
				}
			}

			// No extra certificates are gathered when no signer was found or only the signer or
			// nothing is requested.
			if ((SigningCert == null) || (RequestedCertificates == TSBDCRequestedCertificatesOption.rcoNONE) 
				|| (RequestedCertificates == TSBDCRequestedCertificatesOption.rcoSignerOnly))
			{
				return;
			}

			if (RequestedCertificates == TSBDCRequestedCertificatesOption.rcoSignerWithChain) 
			{
				curCert = SigningCert;
				// Walks up issuers until none is found or a self-signed one has been added, e.g.
				// leaf, intermediate, self-signed root adds two certificates.
				do 
				{
					idx = Storage.GetIssuerCertificate(curCert);
					if (idx >= 0) 
					{
						curCert = Storage.get_Certificates(idx);
						OtherCerts.Add(curCert, false);
					}
					else
						curCert = null;
				} 
				while (!((curCert == null) || (curCert.SelfSigned)));
			} 
			else if (RequestedCertificates == TSBDCRequestedCertificatesOption.rcoAll) 
			{
				// idx still holds the signer's position here, so every storage certificate except
				// the signer is added.
				for (i = 0; i <= Storage.Count-1; i++)
				{
					if (i != idx) 
					{
						OtherCerts.Add(Storage.get_Certificates(i), false);
					}
				}
			}
		}

		protected internal void AddCertToRDN(TElX509Certificate Cert, TElRelativeDistinguishedName Rdn, Byte[] OID)
		{
			Byte[] arr = null;
			int len = 0;

			// The first call, made with no buffer, reports the needed size in len; the array is
			// sized to it, then the second call fills it and the final SetLength trims to the
			// written length.
			Cert.SaveToBuffer(ref arr, ref len);
			SBUtils.__Global.SetLength(ref arr, len);
			Cert.SaveToBuffer(ref arr, ref len);
			SBUtils.__Global.SetLength(ref arr, len);
			Rdn.Add(OID, arr, 4/*ber_OCTET_STRING*/);
			SBUtils.__Global.ReleaseArray(ref arr);
		}

		public TElDCSignOperationHandler() : base()
		{
			FRemoteSigningMode = false;
			// Remote signing is off by default, and RemoteSigningParams exists from construction
			// on.
			FRemoteSigningParams = new TElRemoteSigningParams();
		}

		/// <summary>
		///   Performs destructor for The TElDCSignOperationHandler component.
		/// </summary>
		public override void Destroy()
		{
			// The params are freed before base.Destroy releases the accepted ID list.
			object obj = FRemoteSigningParams;
			SBUtils.__Global.FreeAndNil(ref obj);
			FRemoteSigningParams = (TElRemoteSigningParams)obj;
			base.Destroy();
		}

		public Boolean RemoteSigningMode
		{
			get
			{
				return FRemoteSigningMode;
			}
			set
			{
				FRemoteSigningMode = value;
			}
		}

		public TElRemoteSigningParams RemoteSigningParams
		{
			get
			{
				return FRemoteSigningParams;
			}
		}
	
		/// <summary>
		///   This event occurs when SIGN operation is being processed by the operation handler.
		/// </summary>
		public event TSBDCSignRequestEvent OnSignRequest
		{
			// Handlers are combined into one multicast delegate that Sign invokes.
			add {FOnSignRequest = (TSBDCSignRequestEvent) System.Delegate.Combine(FOnSignRequest, value);}
			remove {FOnSignRequest = (TSBDCSignRequestEvent) System.Delegate.Remove(FOnSignRequest, value);}
		}

		/// <summary>
		///   This event is used for decrypting hash with remote-stored keys (OperationHandler App side).
		/// </summary>
		public event TSBDCRemoteSignEvent OnRemoteSign
		{
			add {FOnRemoteSign = (TSBDCRemoteSignEvent) System.Delegate.Combine(FOnRemoteSign, value);}
			remove {FOnRemoteSign = (TSBDCRemoteSignEvent) System.Delegate.Remove(FOnRemoteSign, value);}
		}
	}
}
