using SBSSLConstants;
using SBCustomCrypto;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// Supplies and checks the certificates of one certificate type (RFC 6091, RFC 7250) that a
	/// connection negotiates; registered with AddCertTypeHandler.
	/// </summary>
	public abstract class TElSSLCertificateTypeHandler : TSBDisposableBase
	{
		protected internal abstract int GetKeyCount();
		public abstract TElSSLCertificateType GetCertificateType();
		public abstract int GetDataForRemote(int CipherSuite, TSBKeyExchangeAlgorithm KeyExchange, ref byte[] Data, int Optional);
		public abstract bool ValidateRemoteCert(byte[] Data, int Optional);
		public abstract void GetRemoteKeyMaterial(byte[] Data, int KeyType, ref int PKType, ref int KeyAlgorithm, ref TElKeyMaterial KeyMaterial);
		public abstract TElKeyMaterial GetKeyMaterial();
		public abstract int GetPublicKeySize();
		public abstract int GetPublicKeyAlgorithm();

		public int KeyCount { get { return GetKeyCount(); } }
	}
}
