using System;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Parameters of a signature made by a remote party: which certificate signs, what the remote
	/// side is handed, and whether the hash is calculated outside.
	/// </summary>
	public class TElRemoteSigningParams
	{
		protected internal int FCertificateIndex;
		protected internal TSBRemoteSigningMode FSignatureType;
		protected internal bool FExternalHashCalculation;

		public TElRemoteSigningParams()
		{
			FCertificateIndex = 0;
			FSignatureType = TSBRemoteSigningMode.smDefault;
			FExternalHashCalculation = false;
		}

		public void Assign(TElRemoteSigningParams Source)
		{
			FCertificateIndex = Source.FCertificateIndex;
			FSignatureType = Source.FSignatureType;
			FExternalHashCalculation = Source.FExternalHashCalculation;
		}

		public int CertificateIndex
		{
			get { return FCertificateIndex; }
			set { FCertificateIndex = value; }
		}

		public TSBRemoteSigningMode SignatureType
		{
			get { return FSignatureType; }
			set { FSignatureType = value; }
		}

		public bool ExternalHashCalculation
		{
			get { return FExternalHashCalculation; }
			set { FExternalHashCalculation = value; }
		}
	}
}
