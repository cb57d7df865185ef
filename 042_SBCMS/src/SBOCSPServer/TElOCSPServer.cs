/*
 * Answers OCSP requests: it takes a DER or base64 request, checks its optional signature, asks a
 * handler for each certificate's status, and returns a signed, DER-encoded response.
 * ProcessRequest drives the work. It decodes the input, clears the per-request state, and calls
 * ReadRequestFromASN1. That parser fills FCertIDdata, FNonce, the signature fields and
 * FRequestCertificates, and calls AddToReply once per requested certificate. ProcessRequest then
 * calls ValidateSignature, builds the response data, signs it with CalculateSignature and wraps it
 * with WriteResponse. The per-request fields are shared instance state, so one instance must not
 * process two requests at once.
 */
using System;
using System.Collections.Generic;
using SBOCSPCommon;
using System.ComponentModel;
using SBUtils;
using System.Runtime.InteropServices;
using SBPublicKeyCrypto;
using SBCustomCertStorage;
using SBASN1;
using SBASN1Tree;
using SBPEM;
using SBX509;
using static SBUtils.__Global;
using static SBASN1.__Global;
using static SBASN1Tree.__Global;
using static SBOCSPCommon.__Global;
using static SBOCSPServer.__Global;
using static SBPKCS7.__Global;
using static SBPEM.__Global;
using static SBConstants.__Global;
using static SBEncoding.__Global;

namespace SBOCSPServer
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ToolboxItem(true)]
	public partial class TElOCSPServer : TElOCSPClass
	{
		
		/// <summary>
		/// Holds the certificates carried inside the request's signature block; ValidateSignature
		/// picks the signer from here, and ProcessRequest clears it before every parse.
		/// </summary>
		private TElMemoryCertStorage FRequestCertificates;
		
		protected TSBCertificateOCSPCheckEvent FOnCertificateCheck;
		protected TSBOCSPSignatureValidateEvent FOnSignatureValidate;
		
		/// <summary>
		/// When 0 the responder is identified by the signing certificate's subject name (tag 161);
		/// any other value uses a hash of its public key (tag 162).
		/// </summary>
		protected Int16 FResponderIdType;
		
		protected Byte[] FNonce;
		
		/// <summary>
		/// Content bytes, without their SEQUENCE header, of the most recently parsed CertID;
		/// AddToReply wraps them in a SEQUENCE again.
		/// </summary>
		protected Byte[] FCertIDdata;
		
		/// <summary>
		/// One encoded single response per request entry, appended in request order by AddToReply;
		/// emptied before and after each ProcessRequest call.
		/// </summary>
		protected Byte[][] FCertReplies;

		protected Byte[] FSigAlgorithm;
		protected int FHashAlgorithm;
		protected Byte[] FSigValue; 

		/// <summary>
		/// Position and length of the tbsRequest element inside the decoded request, so
		/// ProcessRequest can copy the exact signed bytes into FTBS.
		/// </summary>
		protected int FTBSOffset; 
		protected int FTBSSize;
		protected Byte[] FTBS;

		protected Byte[] FSignatureValue;
		protected Byte[] FSignatureAlg;
		protected Byte[] FSignatureAlgParams;

		protected bool FSignatureRequired;

		protected DateTime FProducedAt;

		/// <summary>
		/// Bit 1 makes ProcessRequest write an explicit version field of 0 into the response data.
		/// </summary>
		protected int FOptions;
		
		/// <summary>
		/// The value 32767 means unset; GetSignatureAlgorithm then derives the algorithm from the
		/// signing certificate's key type.
		/// </summary>
		protected int FSignatureAlgorithm;


		/// <summary>
		/// Signs the whole of r with the certificate's private key material through a crypto object
		/// created for SigAlg; returns an empty array if the factory cannot create one.
		/// </summary>
		protected Byte[] CalculateSignature(byte[] r, int SigAlg, TElX509Certificate Cert)
		{
			TElPublicKeyCrypto tmpCrypto;
			TElPublicKeyCryptoFactory factory;
			Byte[] outputStr = null;
			int outSz;
			object obj;

			// Starting with an empty buffer makes the first SignDetached call only report the
			// needed size in outSz.
			SetLength(ref outputStr, 0);
			factory = new TElPublicKeyCryptoFactory(null);
			try
			{
				tmpCrypto = factory.CreateInstance(SigAlg);
			}
			finally
			{
				obj = factory;
				FreeAndNil(ref obj);
				factory = obj as TElPublicKeyCryptoFactory;
			}
			if (tmpCrypto == null)
				return outputStr;
			try
			{
				tmpCrypto.InputIsHash = false;

				outSz = 0;
				if (tmpCrypto is TElRSAPublicKeyCrypto)
				{
					(tmpCrypto as TElRSAPublicKeyCrypto).KeyMaterial = Cert.KeyMaterial as TElRSAKeyMaterial;
					(tmpCrypto as TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
				}
				else if (tmpCrypto is TElDSAPublicKeyCrypto)
					(tmpCrypto as TElDSAPublicKeyCrypto).KeyMaterial = Cert.KeyMaterial as TElDSAKeyMaterial;
				else if (tmpCrypto is TElDHPublicKeyCrypto)
					(tmpCrypto as TElDHPublicKeyCrypto).KeyMaterial = Cert.KeyMaterial as TElDHKeyMaterial;
				else if (tmpCrypto is TElSRPPublicKeyCrypto)
					(tmpCrypto as TElSRPPublicKeyCrypto).KeyMaterial = Cert.KeyMaterial as TElSRPKeyMaterial;
				else if (tmpCrypto is TElElGamalPublicKeyCrypto)
					(tmpCrypto as TElElGamalPublicKeyCrypto).KeyMaterial = Cert.KeyMaterial as TElElGamalKeyMaterial;
				else
					tmpCrypto.KeyMaterial = Cert.KeyMaterial;

				// Two passes: the first fills outSz with the required length, the buffer is
				// resized, and the second writes the signature; the final SetLength trims to the
				// actual length.
				tmpCrypto.SignDetached(r, 0, (r != null) ? r.Length : 0, ref outputStr, 0, ref outSz);
				SetLength(ref outputStr, outSz);

				tmpCrypto.SignDetached(r, 0, (r != null) ? r.Length : 0, ref outputStr, 0, ref outSz);
				SetLength(ref outputStr, outSz);
				return outputStr;
			}
			finally
			{
				obj = tmpCrypto;
				FreeAndNil(ref obj);
				tmpCrypto = obj as TElPublicKeyCrypto;
			}
		}


		/// <summary>
		/// Encodes every certificate in SigningCertStorage, in storage order, and returns them as
		/// one SEQUENCE for the response's certificate field.
		/// </summary>
		protected Byte[] WriteCertificates()
		{
			Byte[][] certs = null;
			int i;
			Byte[] buf = null;
			TElX509Certificate cert;

			SetLength(ref certs, SigningCertStorage.Count);

			for (i = 0; i <= SigningCertStorage.Count - 1; i++)
			{
				cert = SigningCertStorage[i];
				
				SetLength(ref buf, 0);
				cert.SaveToBuffer(out buf);
				
				certs[i] = buf;
			}
			
			return WriteSequence(certs);
		}


		/// <summary>
		/// Verifies the request signature over FTBS with the signer's public key; returns false
		/// when no signer certificate, crypto object or valid algorithm parameters can be found.
		/// </summary>
		protected bool ValidateSignature()
		{
			TElPublicKeyCrypto tmpCrypto;
			TElPublicKeyCryptoFactory factory;
			TElX509Certificate cert;
			int hashAlgorithm = 0, saltSize = 0, mgf = 0, mgfAlgorithm = 0, trailerField = 0;
			int size;
			Byte[] p;
			Byte[] q;
			Byte[] g;
			Byte[] y = null;
			TElASN1ConstrainedTag tag;
			object obj;
			bool res = false;

			cert = null;
			if (RequestCertificates.Count > 0)
			{
				// With several request certificates and a known chain, the certificate at the
				// first chain's stored index is used; otherwise the first certificate. With none,
				// the OnCertificateNeeded handler may supply one.
				if (RequestCertificates.Count != 1 && RequestCertificates.ChainCount != 0 && RequestCertificates.get_Chains(0) != -1)
					cert = RequestCertificates[RequestCertificates.get_Chains(0)];
				else
					cert = RequestCertificates[0];
			}
			else 
				if (FOnCertificateNeeded != null)
					FOnCertificateNeeded(this, ref cert);
			if (cert == null)
				return res;

			factory = new TElPublicKeyCryptoFactory(null);
			try
			{
				tmpCrypto = factory.CreateInstance(FSignatureAlg);
			}
			finally
			{
				obj = factory;
				FreeAndNil(ref obj);
				factory = obj as TElPublicKeyCryptoFactory;
			}
			if (tmpCrypto == null)
				return res;

			tmpCrypto.InputIsHash = false;
			tmpCrypto.HashAlgorithm = GetHashAlgorithmByOID(FSignatureAlg);

			if (tmpCrypto is TElRSAPublicKeyCrypto)
			{
				(tmpCrypto as TElRSAPublicKeyCrypto).KeyMaterial = cert.KeyMaterial as TElRSAKeyMaterial;
				(tmpCrypto as TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
				// For the algorithm that GetAlgorithmByOID maps to 11, the algorithm parameters
				// are read with ReadPSSParams and copied onto the key material; unreadable
				// parameters fail verification.
				if (GetAlgorithmByOID(FSignatureAlg, false) == 11)
				{
					if (!TElRSAKeyMaterial.MetaClass.Instance.ReadPSSParams(FSignatureAlgParams, 0, (FSignatureAlgParams != null) ? FSignatureAlgParams.Length : 0,
						ref hashAlgorithm, ref saltSize, ref mgf, ref mgfAlgorithm, ref trailerField))
					{
						return res;
					}
					(((tmpCrypto as TElRSAPublicKeyCrypto).KeyMaterial) as TElRSAKeyMaterial).SaltSize = saltSize;
					(((tmpCrypto as TElRSAPublicKeyCrypto).KeyMaterial) as TElRSAKeyMaterial).HashAlgorithm = hashAlgorithm;
					(((tmpCrypto as TElRSAPublicKeyCrypto).KeyMaterial) as TElRSAKeyMaterial).TrailerField = trailerField;
					(((tmpCrypto as TElRSAPublicKeyCrypto).KeyMaterial) as TElRSAKeyMaterial).MGFAlgorithm = mgfAlgorithm;
				}
			}
			else if (tmpCrypto is TElDSAPublicKeyCrypto)
			{
				(tmpCrypto as TElDSAPublicKeyCrypto).KeyMaterial = cert.KeyMaterial as TElDSAKeyMaterial;
				
				tag = new TElASN1ConstrainedTag();
				try
				{
					// The parameters must be a SEQUENCE of exactly three INTEGERs, taken in order
					// as p, q and g; any other shape fails verification.
					if (!tag.LoadFromBuffer(FSignatureAlgParams) || !tag.GetField(0).CheckType(48, true)
						|| ((tag.GetField(0) as TElASN1ConstrainedTag).Count != 3)
						|| !(tag.GetField(0) as TElASN1ConstrainedTag).GetField(0).CheckType(2, false)
						|| !(tag.GetField(0) as TElASN1ConstrainedTag).GetField(1).CheckType(2, false)
						|| !(tag.GetField(0) as TElASN1ConstrainedTag).GetField(2).CheckType(2, false))
					{
						return res;
					}
					p = ReadAsnInteger(((tag.GetField(0) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content);
					q = ReadAsnInteger(((tag.GetField(0) as TElASN1ConstrainedTag).GetField(1) as TElASN1SimpleTag).Content);
					g = ReadAsnInteger(((tag.GetField(0) as TElASN1ConstrainedTag).GetField(2) as TElASN1SimpleTag).Content);
					
					size = 0;
					// Same sizing pattern as CalculateSignature: the first SavePublic call reports
					// the size and the second fills y, which must decode to a single INTEGER.
					cert.KeyMaterial.SavePublic(ref y, 0, ref size);
					SetLength(ref y, size);
					cert.KeyMaterial.SavePublic(ref y, 0, ref size);
					tag.Clear();
					if (!tag.LoadFromBuffer(y) || !tag.GetField(0).CheckType(2, false))
						return res;
					y = ReadAsnInteger(((tag.GetField(0) as TElASN1SimpleTag).Content));
					((tmpCrypto as TElDSAPublicKeyCrypto).KeyMaterial as TElDSAKeyMaterial).ImportPublicKey(
						p, 0, (p != null) ? p.Length : 0, 
						q, 0, (q != null) ? q.Length : 0, 
						g, 0, (g != null) ? g.Length : 0,
						y, 0, (y != null) ? y.Length : 0);
				}
				finally
				{
					obj = tag;
					FreeAndNil(ref obj);
					tag = obj as TElASN1ConstrainedTag;
				}
			}
			else if (tmpCrypto is TElDHPublicKeyCrypto)
				(tmpCrypto as TElDHPublicKeyCrypto).KeyMaterial = cert.KeyMaterial as TElDHKeyMaterial;
			else if (tmpCrypto is TElSRPPublicKeyCrypto)
				(tmpCrypto as TElSRPPublicKeyCrypto).KeyMaterial = cert.KeyMaterial as TElSRPKeyMaterial;
			else if (tmpCrypto is TElElGamalPublicKeyCrypto)
				(tmpCrypto as TElElGamalPublicKeyCrypto).KeyMaterial = cert.KeyMaterial as TElElGamalKeyMaterial;
			else
				tmpCrypto.KeyMaterial = cert.KeyMaterial;

			try
			{
				res = tmpCrypto.VerifyDetached(FTBS, 0, (FTBS != null) ? FTBS.Length : 0, 
					FSignatureValue, 0, (FSignatureValue != null) ? FSignatureValue.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess;
			}
			finally
			{
				obj = tmpCrypto;
				FreeAndNil(ref obj);
				tmpCrypto = obj as TElPublicKeyCrypto;
			}

			// The handler receives the computed result by reference and may overturn it in either
			// direction.
			if (FOnSignatureValidate != null)
				FOnSignatureValidate(this, ref res);

			return res;
		}



		/// <summary>
		/// Releases the request-certificate storage and the reply list only on explicit disposal,
		/// and always lets the base class finish even if that release throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object obj = FRequestCertificates;
						FreeAndNil(ref obj);
						FRequestCertificates = obj as TElMemoryCertStorage;
						obj = FCertReplies;
						FreeAndNil(ref obj);
						FCertReplies = obj as Byte[][];
					}
				}
				finally
				{
					base.Dispose (Disposing);
				}
			}
		}
		
		/// <summary>
		/// Builds one single response from the current FCertIDdata and the status values the
		/// handler returned, and appends it to FCertReplies.
		/// </summary>
		protected void AddToReply(int CertID, ref short CertStatus, ref int Reason, ref DateTime RevocationTime, 
			ref DateTime ThisUpdate, ref DateTime NextUpdate)
		{
			Byte[][] outer = null;
			Byte[] buf = null;

			SetLength(ref outer, 3);

			buf = WritePrimitive(48, FCertIDdata);
			outer[0] = buf;
			SetLength(ref buf, 0);
			// Status 1 writes the revocation block, status 0 an empty tag 128, and any other value
			// an empty tag 130.
			switch (CertStatus)
			{
				case 0:
					outer[1] = WritePrimitive(128, buf);break;
				case 1:
					outer[1] = WriteRevoked(RevocationTime, Reason);break;
				default:
					outer[1] = WritePrimitive(130, buf);break;
			}

			// thisUpdate and nextUpdate are always written; nextUpdate goes inside an explicit tag
			// even when it was never set.
			outer[2] = WriteGeneralizedTime(ThisUpdate);

			SetLength(ref outer, 4);
			outer[3] = WriteExplicit(WriteGeneralizedTime(NextUpdate));

			// Grows the array by one and stores the new entry in the last slot.
			SetLength(ref FCertReplies, ((FCertReplies != null) ? FCertReplies.Length : 0) + 1);
			FCertReplies[((FCertReplies != null) ? FCertReplies.Length : 0) - 1] = WriteSequence(outer);
		}

		
		/// <summary>
		/// Walks the request tree and throws through MalformedRequest on any structural mismatch.
		/// Per entry it calls OnCertificateCheck and then AddToReply. It also records the nonce,
		/// the signature algorithm, the signature value and the attached certificates.
		/// </summary>
		protected void ReadRequestFromASN1(Byte[] Request)
		{
			TElASN1ConstrainedTag req;
			TElASN1ConstrainedTag tbs, tmp, names, single, cert, ext;
			int i, j, k, l;
			Byte[] hashAlg = null, nameHash = null, keyHash = null, serial = null;
			short certStatus = 0; 
			int reason = 0;
			DateTime revocationTime = default(DateTime), thisUpdate = default(DateTime), nextUpdate = default(DateTime);
			Byte[] extnId = null;
			Byte[] extnValue = null;
			Byte[] certBuf = null;
			object obj;

			TElX509Certificate c;
		
			req = new TElASN1ConstrainedTag();
			try
			{
				if (!req.LoadFromBuffer(Request))
					MalformedRequest();
				if (req.Count != 1 || !req.GetField(0).CheckType(48, true))
					MalformedRequest();
				tbs = req.GetField(0) as TElASN1ConstrainedTag;
				if (tbs.Count < 1 || tbs.Count > 2) 
					MalformedRequest();
				if (!tbs.GetField(0).CheckType(48, true))
					MalformedRequest();
				tmp = tbs.GetField(0) as TElASN1ConstrainedTag;
				i = 0;
				// i indexes the optional leading fields of tbsRequest; each optional field found
				// advances it, so the request list is found at the right position.
				if (i >= tmp.Count)
					MalformedRequest();

				// Recorded before any parsing can fail, so FTBS in ProcessRequest always refers to
				// the tbsRequest element.
				FTBSOffset = (int)tmp.TagOffset;
				FTBSSize = (int)tmp.TagSize;

				// An optional [0] version is accepted only when it holds the integer 0.
				if (tmp.GetField(i).CheckType(160, true))
				{
					names = tmp.GetField(i) as TElASN1ConstrainedTag;
					if (names.Count == 1)
					{
						if (!names.GetField(0).CheckType(2, false))
							MalformedRequest();
						if (ASN1ReadInteger(names.GetField(0) as TElASN1SimpleTag) != 0)
							MalformedRequest();
					}
					i++;
				}

				if (i >= tmp.Count)
					MalformedRequest();

				// An optional [1] requestor name must contain exactly one element and is loaded
				// into FRequestorName.
				if (tmp.GetField(i).CheckType(161, true))
				{
					names = tmp.GetField(i) as TElASN1ConstrainedTag;
					if (names.Count != 1)
						MalformedRequest();
					FRequestorName.LoadFromTag(names.GetField(0));
					i++;
				}

				if (i >= tmp.Count)
					MalformedRequest();

				// The request list is mandatory; each entry is a SEQUENCE of one or two elements,
				// the first being a four-part CertID.
				if (tmp.GetField(i).CheckType(48, true))
				{
					names = tmp.GetField(i) as TElASN1ConstrainedTag;
					
					for (j = 0; j <= names.Count - 1; j ++)
					{
						if (names.GetField(j).CheckType(48, true))
						{
							single = names.GetField(j) as TElASN1ConstrainedTag;
							if (single.Count < 1 || single.Count > 2)
								MalformedRequest();
							if (single.GetField(0).CheckType(48, true))
							{
								cert = single.GetField(0) as TElASN1ConstrainedTag;
								
								if (cert.Count != 4)
									MalformedRequest();
								
								// Serialising without the header yields only the CertID's inner
								// fields, matching what AddToReply expects.
								cert.WriteHeader = false;
							    
								l = 0;
								cert.SaveToBuffer(ref FCertIDdata, ref l);
								SetLength(ref FCertIDdata, l);
								cert.SaveToBuffer(ref FCertIDdata, ref l);
								SetLength(ref FCertIDdata, l);

								if (ProcessAlgorithmIdentifier(cert.GetField(0), ref hashAlg, ref FSignatureAlgParams, false) != 0)
									MalformedRequest();
								if (!cert.GetField(1).CheckType(4, false) || 
									!cert.GetField(2).CheckType(4, false) ||
									!cert.GetField(3).CheckType(2, false))
									MalformedRequest();
					
								nameHash = (cert.GetField(1) as TElASN1SimpleTag).Content;
								keyHash = (cert.GetField(2) as TElASN1SimpleTag).Content;
								serial = (cert.GetField(3) as TElASN1SimpleTag).Content;
							}

							// The status variables are declared outside the loop, so a handler
							// that leaves them untouched passes on the previous entry's values.
							if (FOnCertificateCheck != null)
								FOnCertificateCheck(this, hashAlg, nameHash, keyHash, serial, ref certStatus, ref reason,
									ref revocationTime, ref thisUpdate, ref nextUpdate);
							AddToReply(j, ref certStatus, ref reason, ref revocationTime, ref thisUpdate, ref nextUpdate);
						}
						else
							MalformedRequest();
					}
					
					i++;
				}
				else
					MalformedRequest();
				// Optional [2] request extensions; only the nonce extension is kept, and a
				// critical flag before the value is skipped.
				if (i < tmp.Count && tmp.GetField(i).CheckType(162, true))
				{
					cert = tmp.GetField(i) as TElASN1ConstrainedTag;
					if (cert.Count == 1 && cert.GetField(0).CheckType(48, true))
					{
						cert = cert.GetField(0) as TElASN1ConstrainedTag;
						
						for (j = 0; j <= cert.Count - 1; j ++)
						{
							if (cert.GetField(j).CheckType(48, true))
							{
								ext = cert.GetField(j) as TElASN1ConstrainedTag;
								k = 0;
								if (k >= ext.Count)
									MalformedRequest();
								if (ext.GetField(k).CheckType(6, false))
								{
									extnId = (ext.GetField(k) as TElASN1SimpleTag).Content;
									k++;
								}
								if (k >= ext.Count)
									MalformedRequest();
								if (ext.GetField(k).CheckType(1, false))
									k++;
								if (k >= ext.Count)
									MalformedRequest();
								if (ext.GetField(k).CheckType(4, false))
									extnValue = (ext.GetField(k) as TElASN1SimpleTag).Content;

								// FNonce is copied so it stays valid after the request tree is
								// freed in the finally block.
								if (CompareContent(extnId, SB_OCSP_OID_NONCE))
									FNonce = CloneBuffer(extnValue);
							}
						}
					}
					else
						MalformedRequest();
				}

				// Optional [0] signature block: algorithm identifier, BIT STRING signature, and an
				// optional [0] list of certificates.
				if (tbs.Count == 2 && tbs.GetField(1).CheckType(160, true))
				{
					if ((tbs.GetField(1) as TElASN1ConstrainedTag).GetField(0).CheckType(48, true))
					{
						tmp = (tbs.GetField(1) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag;
						
						if (tmp.Count < 2)
							MalformedRequest();
						if (ProcessAlgorithmIdentifier(tmp.GetField(0), ref FSignatureAlg, ref FSignatureAlgParams, false) != 0)
							MalformedRequest();
						if (tmp.GetField(1).CheckType(3, false))
							FSignatureValue = (tmp.GetField(1) as TElASN1SimpleTag).Content;
						else
							MalformedRequest();
						// A leading zero byte is the BIT STRING unused-bits count and is dropped,
						// so only the signature bytes are verified.
						if ((FSignatureValue != null) && (FSignatureValue.Length > 0) && (FSignatureValue[0] == 0))
							FSignatureValue = CloneBuffer(FSignatureValue, 1, ((FSignatureValue != null) ? FSignatureValue.Length : 0) - 1);
						
						if (tmp.Count == 3 && tmp.GetField(2).CheckType(160, true))
						{
							cert = tmp.GetField(2) as TElASN1ConstrainedTag;
							
							if (cert.Count == 1 && cert.GetField(0).CheckType(48, true))
							{
								cert = cert.GetField(0) as TElASN1ConstrainedTag;
								
								c = new TElX509Certificate();
								try
								{
									// Each certificate is loaded into the same object c, using the
									// same two-pass sizing, and then added to
									// FRequestCertificates.
									for (j = 0; j <= cert.Count - 1; j ++)
									{
										l = 0;
										cert.GetField(j).SaveToBuffer(ref certBuf, ref l);
										SetLength(ref certBuf, l);
										cert.GetField(j).SaveToBuffer(ref certBuf, ref l);
										c.LoadFromBuffer(certBuf, 0, l);
										FRequestCertificates.Add(c, true);
									}
								}
								finally
								{
									obj = c;
									FreeAndNil(ref obj);
									c = obj as TElX509Certificate;
								}
							}
							else
								MalformedRequest();
						}
					}
					else
						MalformedRequest();
				}
			}
			finally
			{
				obj = req;
				FreeAndNil(ref obj);
				req = obj as TElASN1ConstrainedTag;
			}
		}


		
		/// <summary>
		/// Defaults: certificates included in responses, no signature required, and the signature
		/// algorithm left unset, so it is derived from the key.
		/// </summary>
		public TElOCSPServer(TSBComponentBase Owner) : base()
		{
			FIncludeCertificates = true;
			FRequestCertificates = new TElMemoryCertStorage(null);
			FSignatureRequired = false;
			FProducedAt = DateTime.FromOADate(0);
			FOptions = 0;
			FHashAlgorithm = 28929;
			FSignatureAlgorithm = 32767;
		}
	
	public TElOCSPServer() : this(null)
	{
	}



	/// <summary>
	/// Returns 0 and a signed response on success. Returns an error code, with Reply set to an
	/// error response, when the request is bad or its signature fails. Returns an error code with
	/// no response when the component lacks signing certificates or a status handler.
	/// </summary>
	public int ProcessRequest(Byte[] Request, ref Byte[] Reply)
	{
		Byte[] outBuf = null;
		Byte[][] outArr = new Byte[][] {};
		
		int reqBufSize = Request != null ? Request.Length : 0;
		
		Byte[] b64ConvBuf = null;
		int result;
		
		// converting input from base64
		if (IsBase64UnicodeSequence(Request))
		{
			// Decoded base64 is never longer than its input, so the input length is enough for the
			// buffer; reqBufSize then receives the decoded length.
			SetLength(ref b64ConvBuf, Request != null ? Request.Length : 0);
			Base64UnicodeDecode(Request, ref b64ConvBuf, ref reqBufSize);
			SetLength(ref b64ConvBuf, reqBufSize);
		}
		else if (IsBase64Sequence(Request))
		{
			SetLength(ref b64ConvBuf, Request != null ? Request.Length : 0);
			Base64Decode(Request, ref b64ConvBuf, ref reqBufSize);
			SetLength(ref b64ConvBuf, reqBufSize);
		}
		else
		{
			b64ConvBuf = Request;
		}
		
		try
		{
			// These checks happen before any parsing, and Reply is left unchanged in these cases.
			if (SigningCertStorage == null)
			{
				result = 79873;
			}
			else if (FOnCertificateCheck == null)
			{
				result = 79876;
			}
			else if (b64ConvBuf == null || b64ConvBuf.Length == 0)
			{
				result = 79875;
			}
			else
			{
				// recieving certificate
				TElX509Certificate cert = null;
				// The first certificate with a private key signs the response; if none has one,
				// the method returns without touching Reply.
				for (int i = 0; i <= SigningCertStorage.Count - 1; i++)
				{
					if (SigningCertStorage[i].PrivateKeyExists)
					{
						cert = SigningCertStorage[i];
						break;
					}
				}
				if (cert == null)
				{
					return 79873;
				}
				
				// perform request processing
				SetLength(ref FCertReplies, 0);
				// Per-request state is reset here so values from an earlier request cannot leak
				// into this one.
				FRequestCertificates.Clear();
				SetLength(ref FSignatureValue, 0);
				SetLength(ref FNonce, 0);
				try
				{
					ReadRequestFromASN1(b64ConvBuf);
				
					// The signed bytes are copied straight from the decoded input rather than
					// re-encoded, so the signature check sees exactly what the client signed.
					SetLength(ref FTBS, FTBSSize);
					Move(b64ConvBuf, FTBSOffset, FTBS, 0, FTBSSize);
					// A present signature must verify; an absent one is rejected only when
					// SignatureRequired is set. Both failures reply with status 6.
					if (FSignatureValue != null && FSignatureValue.Length > 0)
					{
						if (!ValidateSignature())
						{
							Reply = WriteResponse(6, outBuf);
							return 79879;
						}
					}
					else
					{
						if (FSignatureRequired)
						{
							Reply = WriteResponse(6, outBuf);
							return 79879;
						}
					}
					int i;
					
					i = 0;
					SetLength(ref outArr, 0);
					// Version = 0 is the only valid one
					if ((1 & FOptions) == 1)
					{
						// i counts the fields written so far, so each optional field lands in the
						// next slot.
						SetLength(ref outArr, i + 1);
						outArr[i] = WriteExplicit(WriteInteger(0, 2));
						i ++;
					}
					
					SetLength(ref outArr, i + 1);
					// Responder ID selected by ResponderIdType.
					if (FResponderIdType == 0)
						outArr[i] = WritePrimitive(161, WriteName(cert.SubjectRDN));
					else
						outArr[i] = WritePrimitive(162, WriteOctetString(publicKeyHash(cert)));
					i ++;
					
					SetLength(ref outArr, i + 1);
					// The produced-at time is always the current UTC time.
					outArr[i] = WriteGeneralizedTime(DateTime.Now.ToUniversalTime());
					i ++;

					SetLength(ref outArr, i + 1);
					outArr[i] = WriteSequence(FCertReplies);
					i ++;
					
					// A nonce received in the request is echoed back as a response extension.
					if (((FNonce != null) ? FNonce.Length : 0) > 0)
					{
						SetLength(ref outArr, i + 1);
						outArr[i] = WritePrimitive(161, WriteNonce(FNonce));
						i ++;
					}
					
					// outBuf now holds the response data, which is the exact input signed below.
					outBuf = WriteSequence(outArr);
					
					// CA certificate, if included
					if (FIncludeCertificates)
						SetLength(ref outArr, 4);
					else
						SetLength(ref outArr, 3);
					outArr[0] = outBuf;
					// The same algorithm value drives both the algorithm identifier written and
					// the signing call, keeping them consistent.
					int sa = GetSignatureAlgorithm(cert);
					outArr[1] = WriteHashAlgorithm(GetOIDByAlgorithm(sa), cert.KeyMaterial);
					outArr[2] = WriteBitString(CalculateSignature(outBuf, sa, cert));
					if (FIncludeCertificates)
					{
						outArr[3] = WritePrimitive(160, WriteCertificates());
					}
					
					outBuf = WriteSequence(outArr);
					
					Reply = WriteResponse(0, outBuf);
					result = 0;
				}
				catch (Exception)
				{
					// Any failure while parsing or building the response, including
					// MalformedRequest, yields status 1 with an empty body.
					SetLength(ref outBuf, 0);
					Reply = WriteResponse(1, outBuf);
					result = 79875;
				}
				// The reply list is cleared on both the success and failure paths.
				SetLength(ref FCertReplies, 0);
			}
		}
		catch (SBOCSPCommon.EOCSPParseError e)
		{
			// Parse errors that escape the inner block report their own error code with a status 2
			// response.
			result = e.ErrorCode;
			Reply = WriteResponse(2, outBuf);
		}

		return result;
	}
	
		/// <summary>
		/// Read by ProcessRequest when it writes the responder ID; see FResponderIdType.
		/// </summary>
		public Int16 ResponderIdType
		{
			get { return FResponderIdType; }
			set { FResponderIdType = value; }
		}

		public TElMemoryCertStorage RequestCertificates
		{
			get { return FRequestCertificates; }
		}

		/// <summary>
		/// Set to 32767 to let the signing certificate's key type decide.
		/// </summary>
		public int SignatureAlgorithm
		{
			get { return FSignatureAlgorithm; }
			set { FSignatureAlgorithm = value; }
		}

		public System.DateTime ProducedAt
		{
			get { return FProducedAt; }
			set { FProducedAt = value; }
		}

		/// <summary>
		/// When true, unsigned requests get a status 6 response.
		/// </summary>
		public bool SignatureRequired
		{
			get { return FSignatureRequired; }
			set { FSignatureRequired = value; }
		}

		/// <summary>
		/// Bit flags; only bit 1, which adds the version field, is read in ProcessRequest.
		/// </summary>
		public int Options
		{
			get { return FOptions; }
			set { FOptions = value; }
		}

		public int IssuerHashAlgorithm
		{
			get { return FHashAlgorithm; }
			set{ FHashAlgorithm = value; }
		}
		
		/// <summary>
		/// Required: ProcessRequest refuses to run without a handler, and the handler sets each
		/// entry's status, reason and times.
		/// </summary>
		public event TSBCertificateOCSPCheckEvent OnCertificateCheck
		{
			add { FOnCertificateCheck = (TSBCertificateOCSPCheckEvent)Delegate.Combine(FOnCertificateCheck, value); }
			remove { FOnCertificateCheck = (TSBCertificateOCSPCheckEvent)Delegate.Remove(FOnCertificateCheck, value); }
		}
		
		public event TSBOCSPSignatureValidateEvent OnSignatureValidate
		{
			add { FOnSignatureValidate = (TSBOCSPSignatureValidateEvent)Delegate.Combine(FOnSignatureValidate, value); }
			remove { FOnSignatureValidate = (TSBOCSPSignatureValidateEvent)Delegate.Remove(FOnSignatureValidate, value); }
		}

		/// <summary>
		/// Writes the revocation time and, only when Reason is above 1, a [0] reason code converted
		/// by ReasonFlagToEnum; the result goes inside tag 161.
		/// </summary>
		private Byte[] WriteRevoked(DateTime RevocationTime, int Reason)
		{
			Byte[] reasonBuf;
			Byte[][] parts = null;

			SetLength(ref parts, 1);
			parts[0] = WriteGeneralizedTime(RevocationTime);
			if (Reason > 1)
			{
				reasonBuf = WriteInteger(ReasonFlagToEnum(Reason), 10);
				SetLength(ref parts, 2);
				parts[1] = WritePrimitive(160, reasonBuf);
			}
			return WritePrimitiveSeq(161, parts);
		}

		/// <summary>
		/// Every structural error in the request parser throws this, ending the parse.
		/// </summary>
		private void MalformedRequest()
		{
			throw new EElOCSPError("");
		}

		/// <summary>
		/// An explicitly set SignatureAlgorithm wins; otherwise the value follows the key
		/// material's class, and an unrecognised key gives 32767.
		/// </summary>
		private int GetSignatureAlgorithm(TElX509Certificate ResponderCert)
		{
			if (FSignatureAlgorithm != 32767)
				return FSignatureAlgorithm;
			else if (ResponderCert.KeyMaterial is TElRSAKeyMaterial)
				return 3;
			else if (ResponderCert.KeyMaterial is TElDSAKeyMaterial)
				return 5;
			else if (ResponderCert.KeyMaterial is TElElGamalKeyMaterial)
				return 14;
			else
				return 32767;
		}
	}
}
