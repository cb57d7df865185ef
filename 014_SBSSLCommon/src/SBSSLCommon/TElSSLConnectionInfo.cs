using System;
using SBUtils;
using SBCustomCertStorage;

namespace SBSSLCommon
{
	/// <summary>
	/// What a completed handshake agreed: the version (1 SSL 2.0, 2 SSL 3.0, 4/8/16 TLS 1.0/1.1/1.2),
	/// the suite (its table index, SBSSLConstants) and its algorithms and key sizes, the session.
	/// </summary>
	public class TElSSLConnectionInfo : TSBDisposableBase
	{
		protected internal TElSSLClass FOwner;
		protected internal short FVersion;
		protected internal short FCiphersuite;
		protected internal TSBEncryptAlgorithm FEncryptionAlgorithm;
		protected internal TSBKeyExchangeAlgorithm FKeyExchangeAlgorithm;
		protected internal TSBSignatureAlgorithm FSignatureAlgorithm;
		protected internal TSBDigestAlgorithm FDigestAlgorithm;
		protected internal bool FExportable;
		protected internal int FSymmetricKeyBits;
		protected internal int FPublicKeyBits;
		protected internal int FKeyExchangeKeyBits;
		protected internal int FSymmetricBlockSize;
		protected internal bool FAEADCipher;
		protected internal bool FPFSCipher;
		protected internal int FNamedECCurve;
		protected internal TElCustomCertStorage FServerChain;
		protected internal TElCustomCertStorage FClientChain;
		protected internal byte[] FSessionID = SBUtils.__Global.EmptyArray();
		protected internal bool FResumedSession;
		protected internal bool FInitialized;

		public TElSSLConnectionInfo(TElSSLClass Owner) : base()
		{
			FOwner = Owner;
		}

		public virtual void Initialize(short Version, short Ciphersuite, TElCustomCertStorage ServerChain, TElCustomCertStorage ClientChain, byte[] SessionID, bool ResumedSession)
		{
			FVersion = Version;
			FCiphersuite = Ciphersuite;
			FServerChain = ServerChain;
			FClientChain = ClientChain;
			FSessionID = SBUtils.__Global.CloneArray(SessionID);
			FResumedSession = ResumedSession;
			FInitialized = true;
		}

		public virtual void Reset()
		{
			FVersion = 0;
			FCiphersuite = 0;
			FServerChain = null;
			FClientChain = null;
			FSessionID = SBUtils.__Global.EmptyArray();
			FResumedSession = false;
			FNamedECCurve = 0;
			FInitialized = false;
		}

		protected int GetSymKeyBitsByAlg(TSBEncryptAlgorithm Alg, bool Exportable)
		{
			return Exportable ? 40 : SBSSLConstants.__Global.GetKeySize(Alg) * (Alg == TSBEncryptAlgorithm.eaDES || Alg == TSBEncryptAlgorithm.ea3DES ? 7 : 8);
		}

		protected int GetSymKeyBlockSizeByAlg(TSBEncryptAlgorithm Alg)
		{
			return Alg == TSBEncryptAlgorithm.eaAES128GCM || Alg == TSBEncryptAlgorithm.eaAES256GCM ? 16 : SBSSLConstants.__Global.GetIVSize(Alg);
		}

		protected bool IsAEADCipher(TSBEncryptAlgorithm Alg)
		{
			return SBSSLConstants.__Global.IsAEADCipher(Alg);
		}

		/// <summary>The key size of the first certificate of the server chain, or 0.</summary>
		protected int GetPubKeyBits()
		{
			if (FServerChain == null || FServerChain.Count == 0)
				return 0;
			return FServerChain[0].GetPublicKeySize();
		}

		public short Version { get { return FVersion; } }
		public short Ciphersuite { get { return FCiphersuite; } }
		public TSBEncryptAlgorithm EncryptionAlgorithm { get { return FEncryptionAlgorithm; } }
		public TSBKeyExchangeAlgorithm KeyExchangeAlgorithm { get { return FKeyExchangeAlgorithm; } }
		public TSBSignatureAlgorithm SignatureAlgorithm { get { return FSignatureAlgorithm; } }
		public TSBDigestAlgorithm DigestAlgorithm { get { return FDigestAlgorithm; } }
		public bool Exportable { get { return FExportable; } }
		public int SymmetricKeyBits { get { return FSymmetricKeyBits; } }
		public int PublicKeyBits { get { return FPublicKeyBits; } }
		public int KeyExchangeKeyBits { get { return FKeyExchangeKeyBits; } }
		public int SymmetricBlockSize { get { return FSymmetricBlockSize; } }
		public bool AEADCipher { get { return FAEADCipher; } }
		public bool PFSCipher { get { return FPFSCipher; } }
		public int NamedECCurve { get { return FNamedECCurve; } }
		public byte[] SessionID { get { return SBUtils.__Global.CloneArray(FSessionID); } }
		public bool ResumedSession { get { return FResumedSession; } }
		public bool Initialized { get { return FInitialized; } }
	}
}
