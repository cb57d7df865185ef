/*
 * Verifies the signature a client sends during SSH2 user authentication, as one part of the
 * partial server class. The method first reads the algorithm name from the key blob. It then
 * offers the signature to the registered auth handlers in turn, and verifies it itself only when
 * no handler claims it. The built-in path picks a branch by algorithm name: DSS, RSA or ECDSA keys
 * parsed from the blob, X.509 certificates parsed from the blob, or a certificate already held in
 * FPeerCert. Each branch checks the signature's own name and length, builds the signed data
 * through SSH2PrepareUserauthSignature and runs a detached verification; temporary objects and
 * arrays are released in finally blocks.
 */
using System;
using SBUtils;
using SBConstants;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBSSHCommon;
using SBSSHConstants;
using SBSSHUtils;
using SBStrUtils;
using SBX509;

#pragma warning disable 219

namespace SBSSHServer
{
	public partial class TElSSHServer : TElSSHClass
	{
		/// <summary>
		/// Returns true only when a handler or a built-in branch accepts Signature over the data
		/// built from Username, ServiceName, AlgName, KeyBlob, ClientHostname and ClientUsername;
		/// PublicKeyAuth is passed through to SSH2PrepareUserauthSignature unchanged. KeyBlob must
		/// begin with a length-prefixed algorithm name equal to AlgName, otherwise ErrorKeyBlob is
		/// called. Null KeyBlob or Signature arrays are measured as length zero instead of being
		/// dereferenced for their length.
		/// </summary>
		protected internal bool SSH2ValidateUserauthSignature(byte[] Username, byte[] ServiceName, byte[] AlgName,
			byte[] KeyBlob, byte[] Signature, byte[] ClientUsername, byte[] ClientHostname, bool PublicKeyAuth = true)
		{
			// Holds the result; it starts false and is set either by a handler through its ref
			// argument or by VerifyDetached returning 0.
			bool ValidateUserauthSignatureRet = default;
			byte[] ValBuf = null;
			bool Validated;
			int Cntr;
			TElSSHAuthHandler AuthHandler;
			bool Continue;
			byte[] Param = null;
			byte[] RawKeyBlob = null;
			byte[] R = null;
			byte[] S = null;
			byte[] P = null;
			byte[] Q = null;
			byte[] G = null;
			byte[] Y = null;
			int i;
			int buflen;
			// Each ReadSSH2MPInt call sets this to the size of the length field it consumed, so
			// adding it to the returned array's length moves i past the whole field.
			int PrefixLength = 0;
			int SigOffset;
			bool AlgIdentifierFound;
			TElPublicKeyCrypto PubKeyCrypto = null;
			TElPublicKeyMaterial PubKeyMaterial = null;
			byte[] Buf2 = null;
			byte[] TBSBuf = null;
			TElX509Certificate Cert = null;
			object TempObject;

			// The outer try turns exceptions into a rethrow or a false result, while the inner
			// try/finally releases the working arrays on every path.
			try
			{
				try
				{
					RawKeyBlob = KeyBlob;
					// buflen bounds every read from the key blob; a null KeyBlob gives 0.
					buflen = KeyBlob != null ? KeyBlob.Length : 0;
					i = 0;
					// Reads the length-prefixed algorithm name at offset 0; i then moves past its
					// 4-byte length and the name, so a 7-byte name leaves i at 11, where the key
					// fields start.
					ValBuf = SBSSHUtils.__Global.ReadBuffer(RawKeyBlob, i, buflen);
					if (!SBUtils.__Global.CompareContent(ValBuf, AlgName)) ErrorKeyBlob();
					i += 4 + (ValBuf != null ? ValBuf.Length : 0);
					Cntr = 0;
					AuthHandler = null;
					Validated = false;
					Continue = true;
					// Handlers are asked in index order from 0 until GetAuthHandler returns null
					// or one reports Validated. A handler that reports Validated takes over the
					// decision, and all built-in branches below are skipped. The signed data is
					// rebuilt for each handler call, always with false as the first argument.
					while (Continue)
					{
						AuthHandler = GetAuthHandler(Cntr);
						Cntr++;
						if (AuthHandler != null) Validated = AuthHandler.ServerValidateClientSignature(ValBuf, RawKeyBlob, Signature,
							SSH2PrepareUserauthSignature(false, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername),
							ref ValidateUserauthSignatureRet);
						if (AuthHandler == null) break;
						Continue = !Validated;
					}
					if (Validated)
					{
						// A handler that claimed the signature but left the result false is
						// treated as a signature error.
						if (!ValidateUserauthSignatureRet) ErrorPatternSignature();
					}
					else if (SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_DSS_ID))
					{
						// The DSS key blob carries four length-prefixed integers in the order P,
						// Q, G, Y; Y is the last one, so i is not advanced after it.
						P = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						i += (P != null ? P.Length : 0) + PrefixLength;
						Q = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						i += (Q != null ? Q.Length : 0) + PrefixLength;
						G = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						i += (G != null ? G.Length : 0) + PrefixLength;
						Y = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						ValBuf = Signature;
						// The signature is a length-prefixed name followed by a length-prefixed
						// blob. The name must equal the DSS identifier, and the blob must be
						// exactly 40 bytes, which are split into a 20-byte R and a 20-byte S.
						ValBuf = SBSSHUtils.__Global.ReadBuffer(ValBuf, 0, ValBuf != null ? ValBuf.Length : 0);
						if (!SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_DSS_ID)) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
						if ((ValBuf != null ? ValBuf.Length : 0) != 2 * 20) ErrorPatternSignature();
						R = new byte[20];
						S = new byte[20];
						SBUtils.__Global.SBMove(ValBuf, 0, R, 0, 20);
						SBUtils.__Global.SBMove(ValBuf, 20, S, 0, 20);
						TBSBuf = SSH2PrepareUserauthSignature(false, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
						// Key material is built from the parsed P, Q, G and Y, and both objects
						// are freed in the finally even when verification throws.
						PubKeyCrypto = new TElDSAPublicKeyCrypto(5, (TElCustomCryptoProvider)null);
						PubKeyMaterial = new TElDSAKeyMaterial();
						try
						{
							((TElDSAKeyMaterial)PubKeyMaterial).P = P;
							((TElDSAKeyMaterial)PubKeyMaterial).Q = Q;
							((TElDSAKeyMaterial)PubKeyMaterial).G = G;
							((TElDSAKeyMaterial)PubKeyMaterial).Y = Y;
							i = 0;
							// EncodeDSASignature runs twice, each time followed by SetLength to
							// the length it reports in i. ValBuf ends up holding the encoded R and
							// S in place of the raw 40 bytes, and that encoding is what
							// VerifyDetached checks.
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							// With InputIsHash set, TBSBuf is passed to VerifyDetached as the
							// input to check; only a return value of 0 counts as a valid
							// signature.
							PubKeyCrypto.InputIsHash = true;
							PubKeyCrypto.KeyMaterial = PubKeyMaterial;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
							TempObject = PubKeyMaterial;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyMaterial = null;
						}
					}
					else if (SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_RSA_ID))
					{
						// The RSA key blob holds two integers after the name: R gets the first and
						// S the second. LoadPublic receives S before R, so S serves as the
						// modulus, which is what the length check against S below also assumes.
						R = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						i += (R != null ? R.Length : 0) + PrefixLength;
						S = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						ValBuf = Signature;
						ValBuf = SBSSHUtils.__Global.ReadBuffer(ValBuf, 0, ValBuf != null ? ValBuf.Length : 0);
						if (!SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_RSA_ID)) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
						// The RSA signature blob may be at most one byte longer than S. With a
						// 256-byte S, a 257-byte blob passes and a 258-byte blob is rejected.
						if ((ValBuf != null ? ValBuf.Length : 0) > (S != null ? S.Length : 0) + 1) ErrorPatternSignature();
						// The RSA branches build the signed data with true as the first argument,
						// while the DSS branches pass false.
						TBSBuf = SSH2PrepareUserauthSignature(true, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
						PubKeyCrypto = new TElRSAPublicKeyCrypto(0, (TElCustomCryptoProvider)null);
						PubKeyMaterial = new TElRSAKeyMaterial();
						try
						{
							((TElRSAKeyMaterial)PubKeyMaterial).LoadPublic(S, 0, S != null ? S.Length : 0, R, 0, R != null ? R.Length : 0);
							PubKeyCrypto.InputIsHash = true;
							PubKeyCrypto.KeyMaterial = PubKeyMaterial;
							((TElRSAPublicKeyCrypto)PubKeyCrypto).UseAlgorithmPrefix = false;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
							TempObject = PubKeyMaterial;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyMaterial = null;
						}
					}
					else if (SBUtils.__Global.CompareContent(ValBuf, SBSSHConstants.__Global.SSH_CONST_BUF_X509V3_SIGN_RSA))
					{
						// The certificate is parsed from the rest of the key blob after the name.
						// Its public key algorithm must be the value 0 checked here before its key
						// material is used for RSA verification.
						Cert = new TElX509Certificate((TSBComponentBase)null);
						try
						{
							Cert.LoadFromBuffer(RawKeyBlob, i, (RawKeyBlob != null ? RawKeyBlob.Length : 0) - i);
							if (Cert.PublicKeyAlgorithm != 0) ErrorPatternSignature();
							ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, 0, Signature != null ? Signature.Length : 0);
							if (!SBUtils.__Global.CompareContent(ValBuf, SBSSHConstants.__Global.SSH_CONST_BUF_X509V3_SIGN_RSA)) ErrorPatternSignature();
							ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
							// Here the limit is the certificate's modulus length itself, without
							// the extra byte allowed for a raw RSA key.
							if ((ValBuf != null ? ValBuf.Length : 0) > ((Cert.KeyMaterial as TElRSAKeyMaterial).PublicModulus != null ? (Cert.KeyMaterial as TElRSAKeyMaterial).PublicModulus.Length : 0)) ErrorPatternSignature();
							TBSBuf = SSH2PrepareUserauthSignature(true, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
							PubKeyCrypto = new TElRSAPublicKeyCrypto(0, (TElCustomCryptoProvider)null);
							try
							{
								PubKeyCrypto.InputIsHash = true;
								((TElRSAPublicKeyCrypto)PubKeyCrypto).UseAlgorithmPrefix = false;
								PubKeyCrypto.KeyMaterial = Cert.KeyMaterial;
								ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
							}
							finally
							{
								// PubKeyCrypto is freed in this inner finally, before the outer
								// finally frees Cert, whose KeyMaterial it uses.
								TempObject = PubKeyCrypto;
								SBUtils.__Global.FreeAndNil(ref TempObject);
								PubKeyCrypto = null;
							}
						}
						finally
						{
							TempObject = Cert;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							Cert = null;
						}
					}
					else if (SBUtils.__Global.CompareContent(ValBuf, SBSSHConstants.__Global.SSH_CONST_BUF_X509V3_SIGN_DSS))
					{
						Cert = new TElX509Certificate((TSBComponentBase)null);
						try
						{
							Cert.LoadFromBuffer(RawKeyBlob, i, (RawKeyBlob != null ? RawKeyBlob.Length : 0) - i);
							// This branch follows the raw DSS layout, but the key comes from a
							// certificate whose public key algorithm must be 4.
							if (Cert.PublicKeyAlgorithm != 4) ErrorPatternSignature();
							ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, 0, Signature != null ? Signature.Length : 0);
							if (!SBUtils.__Global.CompareContent(ValBuf, SBSSHConstants.__Global.SSH_CONST_BUF_X509V3_SIGN_DSS)) ErrorPatternSignature();
							ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
							if ((ValBuf != null ? ValBuf.Length : 0) != 2 * 20) ErrorPatternSignature();
							R = new byte[20];
							S = new byte[20];
							SBUtils.__Global.SBMove(ValBuf, 0, R, 0, 20);
							SBUtils.__Global.SBMove(ValBuf, 20, S, 0, 20);
							TBSBuf = SSH2PrepareUserauthSignature(false, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
							// Buf2 refers to the same array as TBSBuf and is the input
							// VerifyDetached receives.
							Buf2 = TBSBuf;
							PubKeyCrypto = new TElDSAPublicKeyCrypto(5, (TElCustomCryptoProvider)null);
							try
							{
								i = 0;
								SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
								SBUtils.__Global.SetLength(ref ValBuf, i);
								SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
								SBUtils.__Global.SetLength(ref ValBuf, i);
								PubKeyCrypto.InputIsHash = true;
								PubKeyCrypto.KeyMaterial = Cert.KeyMaterial;
								ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(Buf2, 0, Buf2 != null ? Buf2.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
							}
							finally
							{
								TempObject = PubKeyCrypto;
								SBUtils.__Global.FreeAndNil(ref TempObject);
								PubKeyCrypto = null;
							}
						}
						finally
						{
							TempObject = Cert;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							Cert = null;
						}
					}
					else if (SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_ECDSA_ID, 0, SBSSHConstants.__Global.SSH_ECDSA_ID != null ? SBSSHConstants.__Global.SSH_ECDSA_ID.Length : 0))
					{
						// For ECDSA, the first field after the name is the curve identifier, read
						// with the integer reader. It must exactly equal one entry of
						// SSH2CurveIdentifierStrings, and the loop leaves Cntr at the index of the
						// match.
						P = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						AlgIdentifierFound = false;
						// PCntr is the last valid index; an empty table makes it -1, so the loop
						// is skipped and ErrorKeyBlob follows.
						int PCntr = SBSSHConstants.__Global.SSH2CurveIdentifierStrings.Length - 1;
						Cntr = 0;
						if (Cntr <= PCntr)
						{
							while (true)
							{
								if (SBUtils.__Global.CompareContent(P, SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[Cntr])))
								{
									AlgIdentifierFound = true;
									break;
								}
								if (Cntr == PCntr) break;
								Cntr++;
							}
						}
						if (!AlgIdentifierFound) ErrorKeyBlob();
						i += (P != null ? P.Length : 0) + PrefixLength;
						// Q is the public point from the key blob and is assigned to the key
						// material as it is.
						Q = SBSSHUtils.__Global.ReadSSH2MPInt(RawKeyBlob, i, buflen, ref PrefixLength);
						ValBuf = Signature;
						ValBuf = SBSSHUtils.__Global.ReadBuffer(ValBuf, 0, ValBuf != null ? ValBuf.Length : 0);
						// Only the prefix of the signature's name is compared with the ECDSA
						// identifier, so any curve suffix after it passes this check.
						if (!SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_ECDSA_ID, 0, SBSSHConstants.__Global.SSH_ECDSA_ID != null ? SBSSHConstants.__Global.SSH_ECDSA_ID.Length : 0)) ErrorPatternSignature();
						// The signature blob starts after a 4-byte length and a fixed-length name:
						// 21 bytes when Signature begins with the curve25519 prefix, 19 otherwise.
						// Inside the blob, R and S are two length-prefixed values read one after
						// the other.
						if (SBUtils.__Global.ArrayStartsWith((byte[])SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519, Signature))
						{
							SigOffset = 4 + 21;
						}
						else
						{
							SigOffset = 4 + 19;
						}
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, SigOffset, Signature != null ? Signature.Length : 0);
						R = SBSSHUtils.__Global.ReadBuffer(ValBuf, 0, ValBuf != null ? ValBuf.Length : 0);
						S = SBSSHUtils.__Global.ReadBuffer(ValBuf, (R != null ? R.Length : 0) + 4, ValBuf != null ? ValBuf.Length : 0);
						// Cntr, the matched curve index, picks both the crypto constructor
						// argument and the value passed to SSH2PrepareUserauthSignature. Indexes 1
						// and 8 use 19 with 0x7105, indexes 2, 9, 10 and 11 use 20 with 0x7106,
						// and every other index uses 18 with 0x7104. The two values in each case
						// are kept in step.
						switch (Cntr)
						{
							case 1: 
							case 8: 
								PubKeyCrypto = new TElECDSAPublicKeyCrypto(19, (TElCustomCryptoProvider)null);
								TBSBuf = SSH2PrepareUserauthSignature(0x7105, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
								break;
							case 2: 
							case 9: 
							case 10: 
							case 11: 
								PubKeyCrypto = new TElECDSAPublicKeyCrypto(20, (TElCustomCryptoProvider)null);
								TBSBuf = SSH2PrepareUserauthSignature(0x7106, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
								break;
							default: 
								PubKeyCrypto = new TElECDSAPublicKeyCrypto(18, (TElCustomCryptoProvider)null);
								TBSBuf = SSH2PrepareUserauthSignature(0x7104, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
								break;
						}
						PubKeyMaterial = new TElECKeyMaterial();
						try
						{
							// The curve is looked up by the same index in
							// SSH2EllipticCurvesConversionTable. Any exception from this lookup or
							// assignment, such as an index past the table's end, becomes
							// ErrorPatternSignature.
							try
							{
								((TElECKeyMaterial)PubKeyMaterial).Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[Cntr];
							}
							catch (Exception)
							{
								ErrorPatternSignature();
							}
							((TElECKeyMaterial)PubKeyMaterial).Q = Q;
							i = 0;
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							PubKeyCrypto.InputIsHash = true;
							PubKeyCrypto.KeyMaterial = PubKeyMaterial;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
							TempObject = PubKeyMaterial;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyMaterial = null;
						}
					}
					else if (SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_X509V3_ECDSA_SHA2_ID, 0, SBSSHConstants.__Global.SSH_X509V3_ECDSA_SHA2_ID != null ? SBSSHConstants.__Global.SSH_X509V3_ECDSA_SHA2_ID.Length : 0))
					{
						// remove leading SSH_X509V3_ECDSA_SHA2_ID
						ValBuf = SBStrUtils.__Global.SBCopy(ValBuf, SBSSHConstants.__Global.SSH_X509V3_ECDSA_SHA2_ID.Length, (ValBuf != null ? ValBuf.Length : 0) - SBSSHConstants.__Global.SSH_X509V3_ECDSA_SHA2_ID.Length);
						// The remainder of the name after the X.509 ECDSA prefix must exactly
						// equal a curve identifier, which leaves Cntr at its index for the switch
						// below.
						AlgIdentifierFound = false;
						int PCntr = SBSSHConstants.__Global.SSH2CurveIdentifierStrings.Length - 1;
						Cntr = 0;
						if (Cntr <= PCntr)
						{
							while (true)
							{
								if (SBUtils.__Global.CompareContent(ValBuf, SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[Cntr])))
								{
									AlgIdentifierFound = true;
									break;
								}
								if (Cntr == PCntr) break;
								Cntr++;
							}
						}
						if (!AlgIdentifierFound) ErrorKeyBlob();
						// This branch parses no certificate from the blob. It relies on FPeerCert,
						// and it fails if FPeerCert is null or if ECDSACheckAlgorithm rejects its
						// public key algorithm.
						if (FPeerCert == null) ErrorPatternSignature();
						if (!ECDSACheckAlgorithm(FPeerCert.PublicKeyAlgorithm)) ErrorPatternSignature();
						// The signature still carries a plain ECDSA name rather than the X.509
						// one, and it uses the same offset rule as the raw ECDSA branch.
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, 0, Signature != null ? Signature.Length : 0);
						if (!SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_ECDSA_ID, 0, SBSSHConstants.__Global.SSH_ECDSA_ID != null ? SBSSHConstants.__Global.SSH_ECDSA_ID.Length : 0)) ErrorPatternSignature();
						if (SBUtils.__Global.ArrayStartsWith((byte[])SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519, Signature))
						{
							SigOffset = 4 + 21;
						}
						else
						{
							SigOffset = 4 + 19;
						}
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, SigOffset, Signature != null ? Signature.Length : 0);
						R = SBSSHUtils.__Global.ReadBuffer(ValBuf, 0, ValBuf != null ? ValBuf.Length : 0);
						S = SBSSHUtils.__Global.ReadBuffer(ValBuf, (R != null ? R.Length : 0) + 4, ValBuf != null ? ValBuf.Length : 0);
						switch (Cntr)
						{
							case 1: 
							case 8: 
								PubKeyCrypto = new TElECDSAPublicKeyCrypto(19, (TElCustomCryptoProvider)null);
								TBSBuf = SSH2PrepareUserauthSignature(0x7105, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
								break;
							case 2: 
							case 9: 
							case 10: 
							case 11: 
								PubKeyCrypto = new TElECDSAPublicKeyCrypto(20, (TElCustomCryptoProvider)null);
								TBSBuf = SSH2PrepareUserauthSignature(0x7106, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
								break;
							default: 
								PubKeyCrypto = new TElECDSAPublicKeyCrypto(18, (TElCustomCryptoProvider)null);
								TBSBuf = SSH2PrepareUserauthSignature(0x7104, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
								break;
						}
						try
						{
							i = 0;
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							PubKeyCrypto.InputIsHash = true;
							// The key material belongs to FPeerCert, so only the crypto object is
							// freed below.
							PubKeyCrypto.KeyMaterial = FPeerCert.KeyMaterial;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
						}
					}
					else if (SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_X509V3_SSH_RSA_ID, 0, SBSSHConstants.__Global.SSH_X509V3_SSH_RSA_ID != null ? SBSSHConstants.__Global.SSH_X509V3_SSH_RSA_ID.Length : 0))
					{
						// The name is matched by prefix. The key comes from FPeerCert, which must
						// exist with algorithm 0, and the signature's name must be the plain RSA
						// identifier.
						if (FPeerCert == null || FPeerCert.PublicKeyAlgorithm != 0) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, 0, Signature != null ? Signature.Length : 0);
						if (!SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_RSA_ID)) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
						if ((ValBuf != null ? ValBuf.Length : 0) > ((FPeerCert.KeyMaterial as TElRSAKeyMaterial).PublicModulus != null ? (FPeerCert.KeyMaterial as TElRSAKeyMaterial).PublicModulus.Length : 0)) ErrorPatternSignature();
						TBSBuf = SSH2PrepareUserauthSignature(true, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
						PubKeyCrypto = new TElRSAPublicKeyCrypto(0, (TElCustomCryptoProvider)null);
						try
						{
							PubKeyCrypto.InputIsHash = true;
							((TElRSAPublicKeyCrypto)PubKeyCrypto).UseAlgorithmPrefix = false;
							PubKeyCrypto.KeyMaterial = FPeerCert.KeyMaterial;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
						}
					}
					else if (SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_X509V3_SSH_DSS_ID, 0, SBSSHConstants.__Global.SSH_X509V3_SSH_DSS_ID != null ? SBSSHConstants.__Global.SSH_X509V3_SSH_DSS_ID.Length : 0))
					{
						// FPeerCert must hold a certificate with algorithm 4. The signature uses
						// the plain DSS name and a blob of exactly 40 bytes, split into R and S.
						if (FPeerCert == null || FPeerCert.PublicKeyAlgorithm != 4) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, 0, Signature != null ? Signature.Length : 0);
						if (!SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_DSS_ID)) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
						if ((ValBuf != null ? ValBuf.Length : 0) != 2 * 20) ErrorPatternSignature();
						TBSBuf = SSH2PrepareUserauthSignature(true, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
						R = new byte[20];
						S = new byte[20];
						SBUtils.__Global.SBMove(ValBuf, 0, R, 0, 20);
						SBUtils.__Global.SBMove(ValBuf, 20, S, 0, 20);
						// The signed data that reaches VerifyDetached through Buf2 is this one,
						// built with false.
						TBSBuf = SSH2PrepareUserauthSignature(false, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
						Buf2 = TBSBuf;
						PubKeyCrypto = new TElDSAPublicKeyCrypto(5, (TElCustomCryptoProvider)null);
						try
						{
							i = 0;
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							SBUtils.__Global.EncodeDSASignature(R, S, ref ValBuf, ref i);
							SBUtils.__Global.SetLength(ref ValBuf, i);
							PubKeyCrypto.InputIsHash = true;
							PubKeyCrypto.KeyMaterial = FPeerCert.KeyMaterial;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(Buf2, 0, Buf2 != null ? Buf2.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
						}
					}
					else if (SBUtils.__Global.CompareMem(ValBuf, 0, SBSSHConstants.__Global.SSH_X509V3_RSA2048_SHA2_ID, 0, SBSSHConstants.__Global.SSH_X509V3_RSA2048_SHA2_ID != null ? SBSSHConstants.__Global.SSH_X509V3_RSA2048_SHA2_ID.Length : 0))
					{
						// This branch needs a modulus of at least 256 bytes (2048 bits) and a
						// signature blob no shorter than the modulus; with a 256-byte modulus, a
						// 255-byte blob is rejected.
						if ((FPeerCert == null) || (FPeerCert.PublicKeyAlgorithm != 0)) ErrorPatternSignature();
						if (((FPeerCert.KeyMaterial as TElRSAKeyMaterial).PublicModulus != null ? (FPeerCert.KeyMaterial as TElRSAKeyMaterial).PublicModulus.Length : 0) < 256) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, 0, Signature != null ? Signature.Length : 0);
						if (!SBUtils.__Global.CompareContent(ValBuf, (TByteArrayConst)SBSSHConstants.__Global.SSH_RSA2048_ID)) ErrorPatternSignature();
						ValBuf = SBSSHUtils.__Global.ReadBuffer(Signature, (ValBuf != null ? ValBuf.Length : 0) + 4, Signature != null ? Signature.Length : 0);
						if ((ValBuf != null ? ValBuf.Length : 0) < ((FPeerCert.KeyMaterial as TElRSAKeyMaterial).PublicModulus != null ? (FPeerCert.KeyMaterial as TElRSAKeyMaterial).PublicModulus.Length : 0)) ErrorPatternSignature();
						// Unlike the other RSA branches, this call passes an extra false argument
						// and the crypto object is created with 8 instead of 0.
						TBSBuf = SSH2PrepareUserauthSignature(true, false, ref Param, Username, ServiceName, PublicKeyAuth, AlgName, RawKeyBlob, ClientHostname, ClientUsername);
						PubKeyCrypto = new TElRSAPublicKeyCrypto(8, (TElCustomCryptoProvider)null);
						try
						{
							PubKeyCrypto.InputIsHash = true;
							((TElRSAPublicKeyCrypto)PubKeyCrypto).UseAlgorithmPrefix = false;
							PubKeyCrypto.KeyMaterial = FPeerCert.KeyMaterial;
							ValidateUserauthSignatureRet = PubKeyCrypto.VerifyDetached(TBSBuf, 0, TBSBuf != null ? TBSBuf.Length : 0, ValBuf, 0, ValBuf != null ? ValBuf.Length : 0) == 0;
						}
						finally
						{
							TempObject = PubKeyCrypto;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							PubKeyCrypto = null;
						}
					}
					else 
						throw new EElSSHError("Unsupported public key algorithm");
				}
				finally
				{
					// Every working array is released here whether verification succeeded, failed
					// or threw. This includes Param, which SSH2PrepareUserauthSignature fills by
					// reference.
					SBUtils.__Global.ReleaseArray(ref ValBuf);
					SBUtils.__Global.ReleaseArray(ref P);
					SBUtils.__Global.ReleaseArray(ref Q);
					SBUtils.__Global.ReleaseArray(ref G);
					SBUtils.__Global.ReleaseArray(ref Y);
					SBUtils.__Global.ReleaseArray(ref R);
					SBUtils.__Global.ReleaseArray(ref S);
					SBUtils.__Global.ReleaseArray(ref Buf2);
					SBUtils.__Global.ReleaseArray(ref TBSBuf);
					SBUtils.__Global.ReleaseArray(ref Param);
				}
			}
			catch (Exception E)
			{
				// When DefaultExceptionHandler returns true, the exception is rethrown unchanged.
				// Otherwise it is swallowed and the method returns false, so an unsupported
				// algorithm or a malformed blob can end either way.
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
				ValidateUserauthSignatureRet = false;
			}
			return ValidateUserauthSignatureRet;
		}
	}
}
