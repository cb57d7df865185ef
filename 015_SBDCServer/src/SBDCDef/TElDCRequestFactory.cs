using System;
using System.Collections;
using System.IO;
using SBUtils;
using SBStringList;
using SBDC;
using SBDCSec;

namespace SBDCDef
{
	/// <summary>
	/// Builds the states that ask a DC server to sign, and reads the answers back. The starter's
	/// additional data travels as the state's UserData, which the server returns as it was.
	/// </summary>
	public class TElDCRequestFactory : TSBDisposableBase
	{
		/// <summary>
		/// A state asking for a PKCS#1 signature of Hash (made with HashAlgorithm). MessageID
		/// names the request message (a random ID when empty) and is returned in OperationID;
		/// RequestAllCertificates asks the signer for all its certificates, else for its own only.
		/// When Pars has a request signature handler, the request is signed with it.
		/// </summary>
		public TElDCAsyncState CreatePKCS1SignRequest(string MessageID, byte[] Hash, int HashAlgorithm, bool RequestAllCertificates,
			byte[] AdditionalData, TElDCParameters Pars, ref string OperationID)
		{
			TElDCOperationRequestMessage Req = new TElDCOperationRequestMessage();
			Req.Operation = TSBDCOperation.doSIGN;
			if (!string.IsNullOrEmpty(MessageID))
				Req.ID = MessageID;
			Req.Source = SBUtils.__Global.CloneArray(Hash);
			Req.HashAlgorithm = SBConstants.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
			Req.RequestedCertificates = RequestAllCertificates ? TSBDCRequestedCertificatesOption.rcoAll : TSBDCRequestedCertificatesOption.rcoSignerOnly;
			OperationID = Req.ID;
			return CreateRequest("pkcs1sig", Req, AdditionalData, Pars);
		}

		/// <summary>
		/// A state asking for a PKCS#7 signature of Hash, with the signature options in SignPars.
		/// </summary>
		public TElDCAsyncState CreatePKCS7SignRequest(string MessageID, byte[] Hash, int HashAlgorithm, TElDCPKCS7SignParameters SignPars,
			byte[] AdditionalData, TElDCParameters Pars, ref string OperationID)
		{
			TElDCAsyncState Result = CreatePKCS1SignRequest(MessageID, Hash, HashAlgorithm, SignPars.IncludeCertChain, AdditionalData, null, ref OperationID);
			Result.StateSubtypes.Clear();
			Result.StateSubtypes.Add("pkcs7sig");
			SignPars.SaveToRDN(((TElDCOperationRequestMessage)Result.Messages.get_Messages(0)).Pars);
			SignRequest(Result, Pars);
			return Result;
		}

		protected TElDCAsyncState CreateRequest(string Subtype, TElDCOperationRequestMessage Req, byte[] AdditionalData, TElDCParameters Pars)
		{
			TElDCAsyncState Result = new TElDCAsyncState();
			Result.StateType = "standard";
			Result.StateSubtypes.Add(Subtype);
			Result.UserData = SBUtils.__Global.CloneArray(AdditionalData);
			Result.Messages.Add(Req, false);
			SignRequest(Result, Pars);
			return Result;
		}

		/// <summary>
		/// The hash a request signature covers: for each message in ID order its ID (UTF-8) and
		/// its canonical encoding. The server (TElDCSingleServerRequest) computes the same.
		/// </summary>
		public static byte[] CalculateRequestHash(ArrayList Messages, int HashAlgorithm)
		{
			ArrayList Sorted = new ArrayList(Messages);
			Sorted.Sort(new TElDCSigMessageSortComparer());
			SBHashFunction.TElHashFunction HF = new SBHashFunction.TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				foreach (TElDCBaseMessage Msg in Sorted)
				{
					MemoryStream MS = new MemoryStream();
					Msg.SaveToStream(MS, SBDCCanonEnc.__Global.DCCanonEncoding(), "");
					HF.Update(SBStrUtils.__Global.StrToUTF8(Msg.ID));
					HF.Update(MS.ToArray());
				}
				return HF.Finish();
			}
			finally
			{
				HF.Dispose();
			}
		}

		/// <summary>
		/// Adds a signature message over all messages of State, made by the request signature
		/// handler of Pars; nothing happens without one.
		/// </summary>
		protected void SignRequest(TElDCAsyncState State, TElDCParameters Pars)
		{
			if (Pars == null || Pars.SecurityParameters.RequestSignatureHandler == null)
				return;
			ArrayList Msgs = new ArrayList();
			TElDCSignatureMessage Sig = new TElDCSignatureMessage();
			for (int i = 0; i < State.Messages.Count; i++)
			{
				Msgs.Add(State.Messages.get_Messages(i));
				Sig.Targets.Add(State.Messages.get_Messages(i).ID);
			}
			int Alg = Pars.SecurityParameters.HashAlgorithm;
			Sig.SignatureType = Pars.SecurityParameters.RequestSignatureHandler.GetName();
			Sig.SignatureParams.Add("HashAlg=" + SBStrUtils.__Global.OIDToStr(SBConstants.__Global.GetOIDByHashAlgorithm(Alg)));
			Sig.Signature = Pars.SecurityParameters.RequestSignatureHandler.SignHash(CalculateRequestHash(Msgs, Alg), Pars, Sig.SignatureParams);
			State.Messages.Add(Sig, false);
		}

		/// <summary>
		/// The additional data the state was created with.
		/// </summary>
		public byte[] ExtractAdditionalData(TElDCAsyncState State)
		{
			return SBUtils.__Global.CloneArray(State.UserData);
		}

		/// <summary>
		/// Reads the answer to a PKCS#1 sign request: the signed hash and its algorithm, the
		/// signature, the additional data, the signer's certificate first in Certs followed by the
		/// others (which also go to OtherCerts). A state without a usable answer raises
		/// EElDCProcessingError; an error answer raises it with the server's text.
		/// </summary>
		public void ProcessPKCS1SignResponse(TElDCAsyncState State, ref byte[] Hash, ref int HashAlgorithm, ref byte[] Signature,
			ref byte[] AdditionalData, TElByteArrayList OtherCerts, TElByteArrayList Certs)
		{
			TElDCOperationResponseMessage Resp = null;
			for (int i = 0; i < State.Messages.Count && Resp == null; i++)
			{
				if (State.Messages.get_Messages(i) is TElDCErrorMessage)
					throw new EElDCProcessingError((State.Messages.get_Messages(i) as TElDCErrorMessage).Code, (State.Messages.get_Messages(i) as TElDCErrorMessage).ErrorMessage);
				Resp = State.Messages.get_Messages(i) as TElDCOperationResponseMessage;
			}
			TElDCOperationRequestMessage Req = Resp != null ? Resp.OriginalMessage as TElDCOperationRequestMessage : null;
			if (Req == null || Resp.OperationResult == null || Resp.OperationResult.Length == 0)
				throw new EElDCProcessingError("Bad asynchronous state");
			Hash = SBUtils.__Global.CloneArray(Req.Source);
			HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Req.HashAlgorithm);
			Signature = SBUtils.__Global.CloneArray(Resp.OperationResult);
			AdditionalData = ExtractAdditionalData(State);
			for (int i = 0; i < Resp.KeysRDN.Count; i++)
				if (SBUtils.__Global.CompareContent(Resp.KeysRDN.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE))
					Certs.Add(Resp.KeysRDN.get_Values(i));
			for (int i = 0; i < Resp.KeysRDN.Count; i++)
				if (SBUtils.__Global.CompareContent(Resp.KeysRDN.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_CERTIFICATE))
				{
					Certs.Add(Resp.KeysRDN.get_Values(i));
					OtherCerts.Add(Resp.KeysRDN.get_Values(i));
				}
		}
	}
}
