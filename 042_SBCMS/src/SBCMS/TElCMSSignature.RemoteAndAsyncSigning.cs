using System;
using SBUtils;
using SBX509;
using SBCustomCertStorage;
using SBDC;
using SBDCSec;
using SBDCDef;

namespace SBCMS
{
	/// <summary>
	/// Signing by a remote party: at once through a callback (SignRemote), or in two steps through
	/// a DC server (InitiateAsyncSign here, CompleteAsyncSign once the answer is back).
	/// </summary>
	public partial class TElCMSSignature
	{
		protected internal TSBCMSRemoteSignCallback FRemoteSignCallback;
		protected internal object FRemoteSignParam;
		protected internal bool FRemoteExternalHash;

		/// <summary>
		/// Signs as Sign does, with the signature value made by Callback; Cert needs no private
		/// key. With ExternalHashCalculation the callback is handed the signed attributes to hash
		/// itself, else their hash.
		/// </summary>
		public void SignRemote(TElX509Certificate Cert, TSBCMSRemoteSignCallback Callback, bool ExternalHashCalculation, object Param, TElCustomCertStorage Chain)
		{
			FRemoteSignCallback = Callback;
			FRemoteSignParam = Param;
			FRemoteExternalHash = ExternalHashCalculation;
			try
			{
				Sign(Cert, Chain);
			}
			finally
			{
				FRemoteSignCallback = null;
				FRemoteSignParam = null;
			}
		}

		protected internal byte[] SignHashRemotely(byte[] Hash)
		{
			byte[] Data = Hash;
			if (FRemoteExternalHash && (FPKCS7Signer.AuthenticatedAttributes.Count > 0))
				Data = FPKCS7Signer.AuthenticatedAttributesPlain;
			byte[] Result = SBUtils.__Global.EmptyArray();
			if (!FRemoteSignCallback(this, FRemoteSignParam, Data, ref Result))
				throw new EElCMSError("Remote signing failed");
			return Result;
		}

		/// <summary>
		/// First step of a PKCS#1 signature by a DC server with the signer's certificate known
		/// here: the signature is prepared as Sign prepares it, a nonce is put in an unsigned
		/// attribute, and State asks the server to sign the hash.
		/// </summary>
		public void InitiateAsyncSign(TElX509Certificate Cert, TElCustomCertStorage Chain, TElDCParameters Pars, TSBDCAsyncSignMethod AsyncSignMethod, byte[] AdditionalData, ref TElDCAsyncState State)
		{
			if (AsyncSignMethod != TSBDCAsyncSignMethod.asmPKCS1)
			{
				InitiateAsyncSign(Pars, AsyncSignMethod, AdditionalData, ref State);
				return;
			}
			byte[] Hash = null;
			SignRemote(Cert, delegate (object Sender, object Param, byte[] Data, ref byte[] SignedHash)
			{
				Hash = SBUtils.__Global.CloneArray(Data);
				SignedHash = SBUtils.__Global.EmptyArray();
				return true;
			}, false, null, Chain);
			State = CreateAsyncRequest(Hash, AdditionalData, Pars, AsyncSignMethod);
		}

		/// <summary>
		/// First step without the signer's certificate: with PKCS#1 the signed attributes (no
		/// signing-certificate attribute) are hashed here and the issuer is filled in on
		/// completion; with a dedicated PKCS#7 the server signs the content digest and its message
		/// replaces this one.
		/// </summary>
		public void InitiateAsyncSign(TElDCParameters Pars, TSBDCAsyncSignMethod AsyncSignMethod, byte[] AdditionalData, ref TElDCAsyncState State)
		{
			byte[] Hash;
			FSigningCertificate.Clear();
			if (AsyncSignMethod == TSBDCAsyncSignMethod.asmPKCS1)
			{
				AdjustAttributes();
				Hash = CalculateSignatureHash();
				FPKCS7Signer.DigestEncryptionAlgorithm = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
				FPKCS7Signer.DigestEncryptionAlgorithmParams = SBUtils.__Global.EmptyBuffer;
				FPKCS7Signer.EncryptedDigest = SBUtils.__Global.EmptyArray();
			}
			else
				Hash = CalculateDigest(GetMessage().FContent);
			FState = TSBCMSSignatureState.cssSigned;
			State = CreateAsyncRequest(Hash, AdditionalData, Pars, AsyncSignMethod);
		}

		TElDCAsyncState CreateAsyncRequest(byte[] Hash, byte[] AdditionalData, TElDCParameters Pars, TSBDCAsyncSignMethod AsyncSignMethod)
		{
			byte[] Nonce = new byte[16];
			SBRandom.__Global.SBRndGenerate(Nonce, 0, Nonce.Length);
			byte[] Data = EncodeAsyncData(Nonce, AdditionalData);
			string OperationID = "";
			if (AsyncSignMethod == TSBDCAsyncSignMethod.asmPKCS1)
			{
				int Index = FCustomUnsignedAttributes.Count;
				FCustomUnsignedAttributes.Count = Index + 1;
				FCustomUnsignedAttributes[Index] = __Global.SB_OID_MIVAZO_PKI_CMS_ASYNCID;
				FCustomUnsignedAttributes.get_Values(Index).Add(SBASN1Tree.__Global.FormatAttributeValue(SBASN1.__Global.SB_ASN1_OCTETSTRING, Nonce));
				return SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("", Hash, DigestAlgorithm, (__Global.csoIncludeCertToMessage & SigningOptions) == __Global.csoIncludeCertToMessage, Data, Pars, ref OperationID);
			}
			TElDCPKCS7SignParameters SignPars = new TElDCPKCS7SignParameters();
			try
			{
				SignPars.InsertMessageDigests = true;
				SignPars.InsertSigningTime = (__Global.csoInsertSigningTime & SigningOptions) == __Global.csoInsertSigningTime;
				SignPars.InsertContentType = (__Global.csoInsertContentType & SigningOptions) == __Global.csoInsertContentType;
				SignPars.UseGeneralizedTimeFormat = (__Global.csoUseGeneralizedTimeFormat & SigningOptions) == __Global.csoUseGeneralizedTimeFormat;
				SignPars.IncludeCertsToSgnData = (__Global.csoIncludeCertToMessage & SigningOptions) == __Global.csoIncludeCertToMessage;
				SignPars.InsertSigningCertificateAttr = (__Global.csoIncludeCertToAttributes & SigningOptions) == __Global.csoIncludeCertToAttributes;
				SignPars.ForceSigningCertificateV2Usage = (128 & SigningOptions) == 128;
				SignPars.SigningTime = SigningTime;
				FCustomSignedAttributes.Copy(SignPars.CustomSignedAttributes);
				return SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS7SignRequest("", Hash, DigestAlgorithm, SignPars, Data, Pars, ref OperationID);
			}
			finally
			{
				SignPars.Dispose();
			}
		}

		/// <summary>The nonce and the caller's data as the state carries them: SEQUENCE { OCTET STRING, OCTET STRING }.</summary>
		protected internal static byte[] EncodeAsyncData(byte[] Nonce, byte[] Data)
		{
			return SBASN1.__Global.WriteSequence(new byte[][] { SBASN1.__Global.WriteOctetString(Nonce), SBASN1.__Global.WriteOctetString(Data ?? SBUtils.__Global.EmptyArray()) });
		}

		protected internal static void DecodeAsyncData(byte[] Buffer, ref byte[] Nonce, ref byte[] Data)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				SBASN1Tree.TElASN1ConstrainedTag Seq;
				if ((Buffer == null) || !Tag.LoadFromBuffer(Buffer, 0, Buffer.Length) || (Tag.Count != 1) || ((Seq = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag) == null)
					|| (Seq.Count != 2) || !Seq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false) || !Seq.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					throw new EElCMSError(131074, "Bad asynchronous data");
				Nonce = SBUtils.__Global.CloneArray(((SBASN1Tree.TElASN1SimpleTag)Seq.GetField(0)).Content);
				Data = SBUtils.__Global.CloneArray(((SBASN1Tree.TElASN1SimpleTag)Seq.GetField(1)).Content);
			}
			finally
			{
				Tag.Dispose();
			}
		}
	}
}
