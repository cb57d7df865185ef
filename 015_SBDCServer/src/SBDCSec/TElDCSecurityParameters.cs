using SBUtils;
using SBCustomCertStorage;

namespace SBDCSec
{
	/// <summary>
	/// How a client signs its requests: with RequestSignatureHandler, a certificate with a key
	/// from CertStorage and the hash algorithm HashAlgorithm. Without a handler requests go
	/// unsigned.
	/// </summary>
	public class TElDCSecurityParameters : TSBDisposableBase
	{
		protected TElCustomCertStorage FCertStorage;
		protected int FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
		protected TElDCClientRequestSignatureHandler FRequestSignatureHandler;

		public TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		public TElDCClientRequestSignatureHandler RequestSignatureHandler
		{
			get { return FRequestSignatureHandler; }
			set { FRequestSignatureHandler = value; }
		}
	}
}
