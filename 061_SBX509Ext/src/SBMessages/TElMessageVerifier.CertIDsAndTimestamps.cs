using System.Collections;
using SBPKCS7;
using SBPKCS7Utils;
using SBTSPClient;

namespace SBMessages
{
	/// <summary>
	/// What the PDF handler reads from a verified message beside the verdict: the identifiers of
	/// its signers and the time-stamp tokens of the first signer; and verifying against a digest
	/// handed in (InputIsDigest) instead of the content.
	/// </summary>
	public partial class TElMessageVerifier
	{
		protected bool FInputIsDigest;
		protected short FVerificationOptions;
		protected ArrayList FCertIDs = new ArrayList();
		protected ArrayList FTimestamps = new ArrayList();

		void CollectSignerInfo(TElPKCS7SignedData Data)
		{
			FCertIDs.Clear();
			FTimestamps.Clear();
			for (int i = 0; i < Data.SignerCount; i++)
			{
				TElPKCS7Issuer ID = new TElPKCS7Issuer();
				ID.Assign(Data[i].Issuer);
				FCertIDs.Add(ID);
			}
			TElPKCS7Attributes Attrs = Data[0].UnauthenticatedAttributes;
			for (int i = 0; i < Attrs.Count; i++)
				if (SBUtils.__Global.CompareContent(Attrs.get_Attributes(i), SBConstants.__Global.SB_OID_TIMESTAMP_TOKEN))
					foreach (object Value in Attrs.get_Values(i))
					{
						TElClientTSPInfo Info = new TElClientTSPInfo();
						Info.ParseCMSChecked((byte[])Value);
						FTimestamps.Add(Info);
					}
		}

		public bool InputIsDigest
		{
			get { return FInputIsDigest; }
			set { FInputIsDigest = value; }
		}

		public short VerificationOptions
		{
			get { return FVerificationOptions; }
			set { FVerificationOptions = value; }
		}

		public int CertIDCount
		{
			get { return FCertIDs.Count; }
		}

		public TElPKCS7Issuer get_CertIDs(int Index)
		{
			return (TElPKCS7Issuer)FCertIDs[Index];
		}

		public int TimestampCount
		{
			get { return FTimestamps.Count; }
		}

		public TElClientTSPInfo get_Timestamps(int Index)
		{
			return (TElClientTSPInfo)FTimestamps[Index];
		}
	}
}
