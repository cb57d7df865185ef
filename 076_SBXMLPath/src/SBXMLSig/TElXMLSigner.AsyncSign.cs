namespace SBXMLSig
{
	/// <summary>
	/// Signing by a DC server in two steps: InitiateAsyncSign writes the signature with its
	/// SignedInfo and asks the server (PKCS#1) to sign the SignedInfo's hash; CompleteAsyncSign
	/// puts the server's answer in the SignatureValue.
	/// </summary>
	public partial class TElXMLSigner
	{
		private bool FAsyncSign;

		/// <summary>What Sign does once the licence is checked, for a signature whose value a DC server makes: the key needs no private part.</summary>
		internal void SignAsyncLicensed()
		{
			FAsyncSign = true;
			try { SignLicensed(); }
			finally { FAsyncSign = false; }
		}

		public SBDC.TElDCAsyncState InitiateAsyncSign(SBDCSec.TElDCParameters Pars, ref SBXMLCore.TElXMLDOMNode Node, byte[] AdditionalData)
		{
			FAsyncSign = true;
			try { Save(ref Node); }
			finally { FAsyncSign = false; }
			int HashAlgorithm = AsyncHashAlgorithm();
			SBHashFunction.TElHashFunction F = new SBHashFunction.TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
			F.Update(FSignedInfo, 0, FSignedInfo.Length);
			byte[] Hash = F.Finish();
			string OperationID = "";
			return SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("", Hash, HashAlgorithm, false, AdditionalData, Pars, ref OperationID);
		}

		int AsyncHashAlgorithm()
		{
			switch (FSignatureMethod)
			{
				case 2: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				case 4: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case 5: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				case 3: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				default: throw new SBXMLDefs.EElXMLSecurityError("Signature method not supported.");
			}
		}

		/// <summary>Writes the server's PKCS#1 signature into the SignatureValue of Document's signature.</summary>
		public void CompleteAsyncSign(SBXMLCore.TElXMLDOMDocument Document, SBDC.TElDCAsyncState State)
		{
			byte[] Hash = null, Value = null, Data = null;
			int HashAlgorithm = 0;
			SBDCDef.__Global.DefaultDCRequestFactory().ProcessPKCS1SignResponse(State, ref Hash, ref HashAlgorithm, ref Value, ref Data, null, null);
			SBXMLCore.TElXMLDOMElement Root = SBXMLSec.__Global.FindChildElementSig(Document.DocumentElement, "SignatureValue") != null ? Document.DocumentElement : null;
			SBXMLCore.TElXMLDOMElement Tmp = Root == null ? null : SBXMLSec.__Global.FindChildElementSig(Root, "SignatureValue");
			if (Tmp == null)
				throw new SBXMLDefs.EElXMLSecurityError("Cannot complete async sign (no signature)");
			while (Tmp.LastChild != null)
				Tmp.RemoveChild(Tmp.LastChild);
			SBXMLSec.__Global.AddTextToXMLElement(SBXMLSec.__Global.ConvertToBase64String(Value), Tmp);
		}
	}
}
