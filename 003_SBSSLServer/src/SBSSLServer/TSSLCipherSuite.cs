using SBSSLCommon;

namespace SBSSLServer
{
	/// <summary>
	/// A cipher suite as the server negotiated it: its table index (SBSSLConstants), wire code
	/// bytes (third only for SSL 2.0) and parameters.
	/// </summary>
	public struct TSSLCipherSuite
	{
		public short Index;
		public byte first;
		public byte second;
		public byte third;
		public bool Exportable;
		public TSBEncryptAlgorithm EncryptAlgorithm;
		public TSBDigestAlgorithm DigestAlgorithm;
		public TSBKeyExchangeAlgorithm KeyExchangeAlgorithm;
		public TSBSignatureAlgorithm SignatureAlgorithm;
		public int PRFHashAlgorithm;
		public byte HashSize;
		public byte RealHashSize;
		public byte KeySize;
		public byte IVSize;
		public byte BlockSize;
		public byte PaddingSize;
		public bool AEADCipher;
	}
}
