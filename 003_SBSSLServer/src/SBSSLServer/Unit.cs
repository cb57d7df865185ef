/*
 * Describes a server-side SSL/TLS connection by filling in its cipher suite properties, and holds
 * the per-connection secret material for two handshake families. The two structs group session
 * IDs, randoms, master secrets and directional MAC/key/IV buffers, and each has a Cleanup that
 * hands every byte-array field to ReleaseArray. TElServerSSLConnectionInfo.Initialize lets the
 * base class record the version and suite first. It then picks a set of parallel constant tables
 * by version flag, finds the suite's index and copies that row's algorithms into the inherited
 * fields. Key-exchange strength is read from the owning TElSSLServer's DH, EC or SRP parameters.
 * Initialize2 runs Initialize and then sets the named EC curve for elliptic-curve exchanges.
 */
using System;

using SBSSLCommon;

using SBUtils;
using SBX509;
using System.Security.Cryptography;


namespace SBSSLServer
{
	/// <summary>
	/// Holds no members of its own; it only adds a public parameterless constructor on top of
	/// __Global.
	/// </summary>
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}

	/// <summary>
	/// Secret and handshake material for the SSL2-style path, selected when the version flag is 1:
	/// session and connection IDs, challenges, a master key and separate client and server write
	/// MAC secrets, keys and IVs.
	/// </summary>
	public struct TSSL2SecureParams
	{
        public byte[] SessionID;
        public byte[] Challenge;
        public byte[] ConnectionID;
        public TSSLCipherSuite CipherSuite;
        public byte[] MasterKey;
        public byte[] ClientWriteMACSecret;
        public byte[] ServerWriteMACSecret;
        public byte[] ClientWriteKey;
        public byte[] ServerWriteKey;
        public byte[] ClientWriteIV;
        public byte[] ServerWriteIV;
        public byte[] CertificateChallenge;

        /// <summary>
        /// Each array is passed by ref, so ReleaseArray works on the struct's own field. Because
        /// this is a struct, calling Cleanup on a copy, such as a value read out of a property,
        /// affects only that copy. CipherSuite is not an array and is left unchanged.
        /// </summary>
        public void Cleanup()
		{
            SBUtils.__Global.ReleaseArray(ref this.SessionID);
            SBUtils.__Global.ReleaseArray(ref this.Challenge);
            SBUtils.__Global.ReleaseArray(ref this.ConnectionID);
            SBUtils.__Global.ReleaseArray(ref this.MasterKey);
            SBUtils.__Global.ReleaseArray(ref this.ClientWriteMACSecret);
            SBUtils.__Global.ReleaseArray(ref this.ServerWriteMACSecret);
            SBUtils.__Global.ReleaseArray(ref this.ClientWriteKey);
            SBUtils.__Global.ReleaseArray(ref this.ServerWriteKey);
            SBUtils.__Global.ReleaseArray(ref this.ClientWriteIV);
            SBUtils.__Global.ReleaseArray(ref this.ServerWriteIV);
            SBUtils.__Global.ReleaseArray(ref this.CertificateChallenge);
        }
	}

	/// <summary>
	/// Secret material for the SSL3/TLS path. The Prev* fields hold a second cipher suite and
	/// second pair of MAC secrets next to the current ones, so two sets can coexist.
	/// </summary>
	public struct TSSL3SecureParams
	{
        public byte[] ClientRandom;
        public byte[] ServerRandom;
        public byte[] SessionID;
        public TSSLCipherSuite PrevCipherSuite;
        public TSSLCipherSuite CipherSuite;
        public byte[] MasterSecret;
        public byte[] ClientWriteMACSecret;
        public byte[] ServerWriteMACSecret;
        public byte[] PrevClientWriteMACSecret;
        public byte[] PrevServerWriteMACSecret;
        public byte[] ClientWriteKey;
        public byte[] ServerWriteKey;
        public byte[] ClientWriteIV;
        public byte[] ServerWriteIV;

        /// <summary>
        /// Releases all twelve array fields, including both Prev MAC secrets. PrevCipherSuite and
        /// CipherSuite are not arrays and keep their values.
        /// </summary>
        public void Cleanup()
		{
            SBUtils.__Global.ReleaseArray(ref this.ClientRandom);
            SBUtils.__Global.ReleaseArray(ref this.ServerRandom);
            SBUtils.__Global.ReleaseArray(ref this.SessionID);
            SBUtils.__Global.ReleaseArray(ref this.MasterSecret);
            SBUtils.__Global.ReleaseArray(ref this.ClientWriteMACSecret);
            SBUtils.__Global.ReleaseArray(ref this.ServerWriteMACSecret);
            SBUtils.__Global.ReleaseArray(ref this.PrevClientWriteMACSecret);
            SBUtils.__Global.ReleaseArray(ref this.PrevServerWriteMACSecret);
            SBUtils.__Global.ReleaseArray(ref this.ClientWriteKey);
            SBUtils.__Global.ReleaseArray(ref this.ServerWriteKey);
            SBUtils.__Global.ReleaseArray(ref this.ClientWriteIV);
            SBUtils.__Global.ReleaseArray(ref this.ServerWriteIV);
        }
	}

	/// <summary>
	/// Server-side connection info whose Initialize fills the inherited algorithm and key-size
	/// fields from the constant suite tables. GetKexBits takes key-exchange sizes from the owner
	/// only when that owner is a TElSSLServer.
	/// </summary>
	public class TElServerSSLConnectionInfo : TElSSLConnectionInfo
	{
        /// <summary>
        /// Maps the current FKeyExchangeAlgorithm to a key size in bits. NULL and PSK give 0, RSA
        /// variants give the public key size, and DH, EC and SRP families give the Bits of the
        /// owning server's matching parameters. Any other owner type, or any unlisted algorithm,
        /// gives 0.
        /// </summary>
        protected int GetKexBits()
		{
            int result;
            switch (this.FKeyExchangeAlgorithm)
            {
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaNULL:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaPSK:
                    {
                        result = 0;
                        break;
                    }
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaRSA:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaRSAPSK:
                    {
                        // For RSA key transport, the key-exchange strength is the certificate's
                        // public key size.
                        result = GetPubKeyBits();
                        break;
                    }
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDH:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHE:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHanon:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHEPSK:
                    {
                        // Example: for kaDHE with a TElSSLServer owner whose FDHParams.Bits is
                        // 2048, the result is 2048. With any other owner the result is 0.
                        if (this.FOwner is TElSSLServer)
                            result = (this.FOwner as TElSSLServer).FDHParams.Bits;
                        else
                            result = 0;
                        break;
                    }
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDH:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHE:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHAnon:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEPSK:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaGOST2012_256:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEd25519:
                    {
                        // Every EC-style exchange here, including GOST2012_256 and ECDHEd25519,
                        // reports the server's FECParams.Bits.
                        if (this.FOwner is TElSSLServer)
                            result = (this.FOwner as TElSSLServer).FECParams.Bits;
                        else
                            result = 0;
                        break;
                    }
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaSRP:
                    {
                        if (this.FOwner is TElSSLServer)
                            result = (this.FOwner as TElSSLServer).FSRPParams.Bits;
                        else
                            result = 0;
                        break;
                    }
                // Covers any key-exchange value not listed above.
                default:
                    result = 0;
                    break;
            }
            return result;
		}

        /// <summary>
        /// Derives the suite properties after the base call. Version 1 uses the SSL2 tables, 2 the
        /// SSL3 tables, and 4, 8 or 16 the TLS1 tables. For any other version, a null table, or a
        /// suite not in the table, the derived fields stay as base.Initialize left them.
        /// </summary>
        public override void Initialize(short Version, short Ciphersuite, SBCustomCertStorage.TElCustomCertStorage ServerChain, SBCustomCertStorage.TElCustomCertStorage ClientChain, byte[] SessionID, bool ResumedSession)
        {
            // Runs first because the lookups below read FVersion and FCiphersuite rather than the
            // parameters.
            base.Initialize(Version, Ciphersuite, ServerChain, ClientChain, SessionID, ResumedSession);
            int i;
            if (this.FVersion == 1)
            {
                if (SBSSLConstants.Unit.SSL2Suites != null)
                {
                    for (i = 0; i < SBSSLConstants.Unit.SSL2Suites.Length; i++)
                    {
                        // The Suites array and its Encryptions and Exportables companions are
                        // indexed by the same i, so each companion must be at least as long as the
                        // suite table. The loop stops at the first match.
                        if (SBSSLConstants.Unit.SSL2Suites[i] == this.FCiphersuite)
				        {
                            this.FEncryptionAlgorithm = SBSSLConstants.Unit.SSL2SuitesEncryptions[i];
                            // SSL2 rows carry no exchange, signature or digest columns, so RSA,
                            // RSA and MD5 are fixed for every SSL2 suite.
                            this.FKeyExchangeAlgorithm = TSBKeyExchangeAlgorithm.kaRSA;
                            this.FSignatureAlgorithm = TSBSignatureAlgorithm.saRSA;
                            this.FDigestAlgorithm = TSBDigestAlgorithm.daMD5;
                            this.FExportable = SBSSLConstants.Unit.SSL2SuitesExportables[i];
                            this.FSymmetricKeyBits = this.GetSymKeyBitsByAlg(this.FEncryptionAlgorithm, this.FExportable);
                            this.FPublicKeyBits = this.GetPubKeyBits();
                            // Reuses the public key size because the exchange is always RSA here,
                            // which is what GetKexBits would return for kaRSA anyway.
                            this.FKeyExchangeKeyBits = this.FPublicKeyBits;
                            this.FSymmetricBlockSize = this.GetSymKeyBlockSizeByAlg(this.FEncryptionAlgorithm);
                            this.FAEADCipher = false;
                            this.FPFSCipher = false;	
					        break;
				        }
                    }
                }
            }
            else if (this.FVersion == 2)
            {
                if (SBSSLConstants.Unit.SSL3Suites != null)
                {
                    for (i = 0; i < SBSSLConstants.Unit.SSL3Suites.Length; i++)
                    {
                        if (SBSSLConstants.Unit.SSL3Suites[i] == this.FCiphersuite)
				        {
                            this.FEncryptionAlgorithm = SBSSLConstants.Unit.SSL3SuitesEncryptions[i];
                            this.FKeyExchangeAlgorithm = SBSSLConstants.Unit.SSL3SuitesExchanges[i];
                            this.FSignatureAlgorithm = SBSSLConstants.Unit.SSL3SuitesSignatures[i];
                            this.FDigestAlgorithm = SBSSLConstants.Unit.SSL3SuitesDigests[i];
                            this.FExportable = SBSSLConstants.Unit.SSL3SuitesExportables[i];
                            this.FSymmetricKeyBits = this.GetSymKeyBitsByAlg(this.FEncryptionAlgorithm, this.FExportable);
                            this.FPublicKeyBits = this.GetPubKeyBits();
                            // Works only because FKeyExchangeAlgorithm was assigned a few lines
                            // earlier; GetKexBits switches on that field.
                            this.FKeyExchangeKeyBits = this.GetKexBits();
                            this.FSymmetricBlockSize = this.GetSymKeyBlockSizeByAlg(this.FEncryptionAlgorithm);
                            // No SSL3 suite is marked AEAD, whatever its encryption algorithm.
                            this.FAEADCipher = false;
                            // Forward secrecy is set only for the ephemeral exchanges listed.
                            // kaDHanon, kaECDHAnon, static kaDH and kaECDH, and GOST2012_256 all
                            // give false.
                            switch (this.FKeyExchangeAlgorithm)
                            {
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHE:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHEPSK:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHE:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEPSK:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEd25519: this.FPFSCipher = true; break;
                                default: this.FPFSCipher = false; break;
                            }
					        break;
				        }
                    }
                }
            }
            else if (this.FVersion == 4 || this.FVersion == 8 ||
                this.FVersion == 16)
            {
                if (SBSSLConstants.Unit.TLS1Suites != null)
                {
                    for (i = 0; i < SBSSLConstants.Unit.TLS1Suites.Length; i++)
                    {
                        if (SBSSLConstants.Unit.TLS1Suites[i] == this.FCiphersuite)
				        {
                            this.FEncryptionAlgorithm = SBSSLConstants.Unit.TLS1SuitesEncryptions[i];
                            this.FKeyExchangeAlgorithm = SBSSLConstants.Unit.TLS1SuitesExchanges[i];
                            this.FSignatureAlgorithm = SBSSLConstants.Unit.TLS1SuitesSignatures[i];
                            this.FDigestAlgorithm = SBSSLConstants.Unit.TLS1SuitesDigests[i];
                            this.FExportable = SBSSLConstants.Unit.TLS1SuitesExportables[i];
                            this.FSymmetricKeyBits = GetSymKeyBitsByAlg(this.FEncryptionAlgorithm, this.FExportable);
                            this.FPublicKeyBits = this.GetPubKeyBits();
                            this.FKeyExchangeKeyBits = this.GetKexBits();
                            this.FSymmetricBlockSize = GetSymKeyBlockSizeByAlg(this.FEncryptionAlgorithm);
                            // Unlike the SSL3 branch, AEAD status comes from the encryption
                            // algorithm.
                            this.FAEADCipher = IsAEADCipher(FEncryptionAlgorithm);
                            switch (this.FKeyExchangeAlgorithm)
                            {
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHE:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaDHEPSK:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHE:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEPSK:
                                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEd25519: this.FPFSCipher = true; break;
                                default: this.FPFSCipher = false; break;
                            }
					        break;
				        }
                    }
                }
            }
        }        

        /// <summary>
        /// Calls Initialize first so FKeyExchangeAlgorithm is settled before it is tested. For
        /// non-EC exchanges ECCurve is ignored and FNamedECCurve is not touched.
        /// </summary>
        public void Initialize2(short  Version, short  Ciphersuite, SBCustomCertStorage.TElCustomCertStorage ServerChain, SBCustomCertStorage.TElCustomCertStorage ClientChain, byte[]  SessionID, 
            bool  ResumedSession, int ECCurve)
		{
            Initialize(Version, Ciphersuite, ServerChain, ClientChain, SessionID, ResumedSession);
            switch (FKeyExchangeAlgorithm)
            {
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDH:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHE:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHAnon:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEPSK:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaGOST2012_256:
                case SBSSLCommon.TSBKeyExchangeAlgorithm.kaECDHEd25519:
                    // The TLS group the server chose (x25519 has no curve of the EC key material);
                    // for another owner the curve value is looked up as a TLS named curve; 25088 is
                    // passed over, so FNamedECCurve then keeps whatever it held before this call.
                    if (ECCurve != 25088) 
                    {
                        FNamedECCurve = (FOwner is TElSSLServer) ? (FOwner as TElSSLServer).FTLS1ECCurve : SBSSLCommon.__Global.GetTlsCurveByCurve(ECCurve);
                    }
                    break;
            }
        }

		/// <summary>
		/// Adds nothing to the base reset; any state kept outside the inherited fields would need
		/// clearing here.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
		}

        /// <summary>
        /// Owner goes to the base constructor. GetKexBits and Initialize2 later test FOwner's type
        /// to decide whether to read server parameters.
        /// </summary>
        public TElServerSSLConnectionInfo(TElSSLClass Owner) : base(Owner)
       	{
		}

	}
}
