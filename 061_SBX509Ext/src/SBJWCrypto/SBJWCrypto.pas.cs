/*
 * Holds a single JSON Web Key of elliptic-curve, octet-sequence or RSA type as raw byte-array
 * fields and converts it to and from JWK JSON, the library's key-material objects, PEM or
 * certificate text, password-encrypted compact strings, and newly generated keys. Loaders first
 * call Clear so no earlier state survives. They then fill only the fields of one key type, relying
 * on SetKeyType to empty the fields of every other type. Validate then checks required members and
 * sets FPublic, FSecret and FBits, which IsCompatible and the algorithm getters read. Savers read
 * the same fields back, and the byte arrays are shared by reference, not copied.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SBJWCrypto;
using SBUtils;
using SBConstants;
using SBSHA;
using SBMD;
using SBSHA;
using SBMD;
using SBMD;
using SBSHA;
using SBASN1Tree;
using SBASN1;
using SBASN1;
using SBRandom;
using SBStrUtils;
using SBMath;
using SBStrUtils;
using SBStrUtils;
using SBStrUtils;
using SBStrUtils;
using SBCustomCrypto;
using SBCryptoProv;
using SBX509;
using SBX509;
using SBX509;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using SBJSON;

namespace SBJWCrypto {
	internal static partial class __Global {
	}
}
namespace SBJWCrypto {
	/* TElJWKey */
	public partial class TElJWKey : TSBDisposableBase {
		/// <summary>
		/// Owner of this key; only used to reach its crypto provider manager through GetCPM, and
		/// may be null.
		/// </summary>
		protected internal TElJWCryptoBase FCrypto;
		protected internal string FKeyID;
		/// <summary>
		/// Declared use; jwuseUnknown means no use was given, and Validate may fill it from the
		/// caller's expected use.
		/// </summary>
		protected internal TSBJWKeyUse FKeyUse;
		protected internal TSBJWKeyType FKeyType;
		/// <summary>
		/// Both algorithm fields come from the same "alg" string; which one is reported depends on
		/// FKeyUse in the getters.
		/// </summary>
		protected internal TSBJWKeyAlgorithm FKeyAlgorithm;
		protected internal TSBJWSignAlgorithm FSignAlgorithm;
		/// <summary>
		/// Elliptic-curve members: curve, public point coordinates and private scalar, kept as
		/// unsigned big-endian byte arrays as read from or written to JSON and key material.
		/// </summary>
		protected internal TSBJWECCurve FECCurve;
		protected internal byte[] FECX;
		protected internal byte[] FECY;
		protected internal byte[] FECD;
		/// <summary>
		/// Raw secret bytes of an octet-sequence key; its length times 8 gives FBits after
		/// Validate.
		/// </summary>
		protected internal byte[] FKey;
		/// <summary>
		/// RSA members named after the JWK "n", "e", "d", "p", "q", "dp", "dq" and "qi" values they
		/// are loaded from and saved to.
		/// </summary>
		protected internal byte[] FModulus;
		protected internal byte[] FExponent;
		protected internal byte[] FPrivateExponent;
		protected internal byte[] FFirstPrimeFactor;
		protected internal byte[] FSecondPrimeFactor;
		protected internal byte[] FFirstFactorCRTExponent;
		protected internal byte[] FSecondFactorCRTExponent;
		protected internal byte[] FFirstCRTCoefficient;
		/// <summary>
		/// Key size in bits; taken from the curve table for EC, from the byte length for octet and
		/// RSA in Validate, or from RSA.Bits when loaded from key material.
		/// </summary>
		protected internal int FBits;
		/// <summary>
		/// Set by Validate: FPublic when public parts exist, FSecret when private or secret parts
		/// exist.
		/// </summary>
		protected internal bool FPublic;
		protected internal bool FSecret;
		/// <summary>
		/// Raises an error naming the JWK member when the caller-computed Empty flag is true; used
		/// by Validate for required members.
		/// </summary>
		protected internal void CheckNotEmpty(string ValueName, bool Empty) {
			if (Empty)
				throw new EElJWCryptoError(String.Format("Value \"{0}\" must not be empty", ValueName));
		}
		/// <summary>
		/// Raises an error when a JWK member the class cannot handle is present, such as "oth" in
		/// RSA keys.
		/// </summary>
		protected internal void CheckNotSuppoted(string ValueName, bool Exists) {
			if (Exists)
				throw new EElJWCryptoError(String.Format("Key contains value \"{0}\" which is not supported", ValueName));
		}
		/// <summary>
		/// Returns null when the key has no owner, so key-material objects created in Generate and
		/// LoadFromString then get a null manager.
		/// </summary>
		protected internal TElCustomCryptoProviderManager GetCPM() {
			TElCustomCryptoProviderManager result;
			if (FCrypto != null)
				result = FCrypto.GetCPM();
			else
				result = null;
			return result;
		}
		/// <summary>
		/// Copies an EC key-material object into the JWK fields; only the three curve codes matched
		/// here are accepted, anything else raises "Unsupported key format".
		/// </summary>
		protected internal void LoadFromECKey(TElECKeyMaterial EC) {
			this.SetKeyType(TSBJWKeyType.jwkEllipticCurve);
			// The numeric curve codes pair with the JWK curves here and again, in reverse, in
			// SaveToECKey and Generate; all three places must stay in step.
			if (EC.Curve == 25101) {
				FECCurve = TSBJWECCurve.jwecP256;
			} else if (EC.Curve == 25102) {
				FECCurve = TSBJWECCurve.jwecP384;
			} else if (EC.Curve == 25103) {
				FECCurve = TSBJWECCurve.jwecP521;
			} else {
				throw new EElJWCryptoError("Unsupported key format");
			}
			// X and Y are copied only when the material has a public key and D only when it has a
			// secret key, so a secret-only material leaves the coordinates empty.
			if (EC.PublicKey) {
				FECX = EC.QX;
				FECY = EC.QY;
			}
			if (EC.SecretKey)
				FECD = EC.D;
			FKeyType = TSBJWKeyType.jwkEllipticCurve;
			// Bits come from the curve table indexed by the curve enum, not from the length of the
			// coordinates.
			FBits = __Global.ECCurveBits[(int)(FECCurve)];
		}
		/// <summary>
		/// Copies an RSA key-material object into the JWK fields, splitting a private key into its
		/// eight components or keeping only modulus and exponent for a public key.
		/// </summary>
		protected internal void LoadFromRSAKey(TElRSAKeyMaterial RSA) {
			byte[] key = null;
			// Secret path: export the private key blob, then decode it into the separate
			// components.
			if (RSA.SecretKey) {
				int keyLen = 0;
				// The first call runs with an empty buffer and keyLen 0; the keyLen it leaves is
				// used to size the buffer before the second call fills it.
				RSA.SaveSecret(ref key, 0, ref keyLen);
				SBUtils.__Global.SetLength(ref key, keyLen);
				RSA.SaveSecret(ref key, 0, ref keyLen);
				SBUtils.__Global.SetLength(ref key, keyLen);
				// A zero or negative length after export means nothing usable was written, and
				// loading stops with an error.
				if (keyLen <= 0)
					throw new EElJWCryptoError("Unsupported key format");
				int n_len = 0;
				int e_len = 0;
				int d_len = 0;
				int p_len = 0;
				int q_len = 0;
				int dp_len = 0;
				int dq_len = 0;
				int qi_len = 0;
				// Same two-pass sizing as above: the first decode reports each component length,
				// the arrays are resized, then the second decode fills them and its result decides
				// the branch.
				RSA.DecodePrivateKey(key, 0, keyLen, ref FModulus, 0, ref n_len, ref FExponent, 0, ref e_len, ref FPrivateExponent, 0, ref d_len, ref FFirstPrimeFactor, 0, ref p_len, ref FSecondPrimeFactor, 0, ref q_len, ref FFirstFactorCRTExponent, 0, ref dp_len, ref FSecondFactorCRTExponent, 0, ref dq_len, ref FFirstCRTCoefficient, 0, ref qi_len);
				SBUtils.__Global.SetLength(ref FModulus, n_len);
				SBUtils.__Global.SetLength(ref FExponent, e_len);
				SBUtils.__Global.SetLength(ref FPrivateExponent, d_len);
				SBUtils.__Global.SetLength(ref FFirstPrimeFactor, p_len);
				SBUtils.__Global.SetLength(ref FSecondPrimeFactor, q_len);
				SBUtils.__Global.SetLength(ref FFirstFactorCRTExponent, dp_len);
				SBUtils.__Global.SetLength(ref FSecondFactorCRTExponent, dq_len);
				SBUtils.__Global.SetLength(ref FFirstCRTCoefficient, qi_len);
				// On success each array is trimmed to the length the decoder actually reported.
				if (RSA.DecodePrivateKey(key, 0, keyLen, ref FModulus, 0, ref n_len, ref FExponent, 0, ref e_len, ref FPrivateExponent, 0, ref d_len, ref FFirstPrimeFactor, 0, ref p_len, ref FSecondPrimeFactor, 0, ref q_len, ref FFirstFactorCRTExponent, 0, ref dp_len, ref FSecondFactorCRTExponent, 0, ref dq_len, ref FFirstCRTCoefficient, 0, ref qi_len)) {
					SBUtils.__Global.SetLength(ref FModulus, n_len);
					SBUtils.__Global.SetLength(ref FExponent, e_len);
					SBUtils.__Global.SetLength(ref FPrivateExponent, d_len);
					SBUtils.__Global.SetLength(ref FFirstPrimeFactor, p_len);
					SBUtils.__Global.SetLength(ref FSecondPrimeFactor, q_len);
					SBUtils.__Global.SetLength(ref FFirstFactorCRTExponent, dp_len);
					SBUtils.__Global.SetLength(ref FSecondFactorCRTExponent, dq_len);
					SBUtils.__Global.SetLength(ref FFirstCRTCoefficient, qi_len);
				} else {
					// When the blob cannot be decoded, falls back to the material's own modulus
					// and exponents and leaves the CRT and prime fields empty, so Validate will
					// not demand them.
					FModulus = RSA.PublicModulus;
					FExponent = RSA.PublicExponent;
					FPrivateExponent = RSA.PrivateExponent;
					SBUtils.__Global.SetLength(ref FFirstPrimeFactor, 0);
					SBUtils.__Global.SetLength(ref FSecondPrimeFactor, 0);
					SBUtils.__Global.SetLength(ref FFirstFactorCRTExponent, 0);
					SBUtils.__Global.SetLength(ref FSecondFactorCRTExponent, 0);
					SBUtils.__Global.SetLength(ref FFirstCRTCoefficient, 0);
				}
				SBUtils.__Global.ReleaseArray(ref key);
			} else {
				// Public-only material: just n and e are copied; the private fields stay as Clear
				// or SetKeyType left them.
				FModulus = RSA.PublicModulus;
				FExponent = RSA.PublicExponent;
			}
			FKeyType = TSBJWKeyType.jwkRSA;
			// RSA bits come from the key material here, whereas Validate recomputes them from the
			// modulus length.
			FBits = RSA.Bits;
		}
		/// <summary>
		/// Writes the EC fields into an existing key-material object, clearing it first; OnlyPublic
		/// skips the private scalar.
		/// </summary>
		protected internal void SaveToECKey(TElECKeyMaterial EC, bool OnlyPublic) {
			if (FKeyType != TSBJWKeyType.jwkEllipticCurve)
				throw new EElJWCryptoError("Invalid key type");
			(EC).Clear();
			// An unknown curve is rejected before any import, so a key loaded with an unrecognised
			// "crv" cannot be exported.
			if (FECCurve == TSBJWECCurve.jwecUnknown) {
				throw new EElJWCryptoError("Unsupported key format");
			} else if (FECCurve == TSBJWECCurve.jwecP256) {
				EC.Curve = 25101;
			} else if (FECCurve == TSBJWECCurve.jwecP384) {
				EC.Curve = 25102;
			} else if (FECCurve == TSBJWECCurve.jwecP521) {
				EC.Curve = 25103;
			}
			// Both coordinates are required even for a private export, because the public point is
			// imported before D is set.
			if ((((FECX != null) ? FECX.Length : 0) <= 0) | ((FECY != null) ? FECY.Length : 0) <= 0)
				throw new EElJWCryptoError("Incomplete key information");
			(EC).ImportPublicKey(FECX, 0, ((FECX != null) ? FECX.Length : 0), FECY, 0, ((FECY != null) ? FECY.Length : 0));
			// For private export D must be non-empty; a public-only JWK therefore fails here
			// unless OnlyPublic is true.
			if (!OnlyPublic) {
				if (((FECD != null) ? FECD.Length : 0) <= 0)
					throw new EElJWCryptoError("Incomplete key information");
				EC.D = FECD;
			}
		}
		/// <summary>
		/// Writes the RSA fields into an existing key-material object, choosing the richest private
		/// encoding the stored components allow, or a public encoding when OnlyPublic is set or no
		/// private parts exist.
		/// </summary>
		protected internal void SaveToRSAKey(TElRSAKeyMaterial RSA, bool OnlyPublic) {
			byte[] key = null;
			if (FKeyType != TSBJWKeyType.jwkRSA)
				throw new EElJWCryptoError("Invalid key type");
			(RSA).Clear();
			// n and e are required in every branch, including private ones.
			if ((((FModulus != null) ? FModulus.Length : 0) <= 0) | ((FExponent != null) ? FExponent.Length : 0) <= 0)
				throw new EElJWCryptoError("Incomplete key information");
			int keyLen = 0;
			// Branch order matters: CRT values first, then primes without CRT values, then d
			// alone, then public. A key with p, q and dp therefore takes the first branch, with
			// all eight fields passed.
			if (!OnlyPublic && (((FFirstFactorCRTExponent != null) ? FFirstFactorCRTExponent.Length : 0) > 0 || ((FSecondFactorCRTExponent != null) ? FSecondFactorCRTExponent.Length : 0) > 0 || ((FFirstCRTCoefficient != null) ? FFirstCRTCoefficient.Length : 0) > 0)) {
				SBRSA.__Global.EncodePrivateKey(FModulus, FExponent, FPrivateExponent, FFirstPrimeFactor, FSecondPrimeFactor, FFirstFactorCRTExponent, FSecondFactorCRTExponent, FFirstCRTCoefficient, ref key, ref keyLen);
				SBUtils.__Global.SetLength(ref key, keyLen);
				if (!SBRSA.__Global.EncodePrivateKey(FModulus, FExponent, FPrivateExponent, FFirstPrimeFactor, FSecondPrimeFactor, FFirstFactorCRTExponent, FSecondFactorCRTExponent, FFirstCRTCoefficient, ref key, ref keyLen))
					throw new EElJWCryptoError("Invalid key information");
				(RSA).LoadSecret(key, 0, keyLen);
			} else if (!OnlyPublic && ((((FFirstPrimeFactor != null) ? FFirstPrimeFactor.Length : 0) > 0) || (((FSecondPrimeFactor != null) ? FSecondPrimeFactor.Length : 0) > 0))) {
				// Primes present but no CRT values: the key material's own encoder is used, with
				// the same size-then-fill double call.
				int keyLen1 = 0;
				SBUtils.__Global.SetLength(ref key, 0);
				RSA.EncodePrivateKey(FModulus, 0, ((FModulus != null) ? FModulus.Length : 0), FExponent, 0, ((FExponent != null) ? FExponent.Length : 0), FPrivateExponent, 0, ((FPrivateExponent != null) ? FPrivateExponent.Length : 0), FFirstPrimeFactor, 0, ((FFirstPrimeFactor != null) ? FFirstPrimeFactor.Length : 0), FSecondPrimeFactor, 0, ((FSecondPrimeFactor != null) ? FSecondPrimeFactor.Length : 0), ref key, 0, ref keyLen1);
				SBUtils.__Global.SetLength(ref key, keyLen1);
				if (!RSA.EncodePrivateKey(FModulus, 0, ((FModulus != null) ? FModulus.Length : 0), FExponent, 0, ((FExponent != null) ? FExponent.Length : 0), FPrivateExponent, 0, ((FPrivateExponent != null) ? FPrivateExponent.Length : 0), FFirstPrimeFactor, 0, ((FFirstPrimeFactor != null) ? FFirstPrimeFactor.Length : 0), FSecondPrimeFactor, 0, ((FSecondPrimeFactor != null) ? FSecondPrimeFactor.Length : 0), ref key, 0, ref keyLen1))
					throw new EElJWCryptoError("Invalid key information");
				SBUtils.__Global.SetLength(ref key, keyLen1);
				(RSA).LoadSecret(key, 0, keyLen1);
			} else if (!OnlyPublic && (((FPrivateExponent != null) ? FPrivateExponent.Length : 0) > 0)) {
				// Only d is known: encode from n, e and d alone, again sizing the buffer with a
				// first call.
				keyLen = 0;
				SBRSA.__Global.EncodePrivateKey(FModulus, FExponent, FPrivateExponent, ref key, ref keyLen);
				SBUtils.__Global.SetLength(ref key, keyLen);
				if (!SBRSA.__Global.EncodePrivateKey(FModulus, FExponent, FPrivateExponent, ref key, ref keyLen))
					throw new EElJWCryptoError("Invalid key information");
				SBUtils.__Global.SetLength(ref key, keyLen);
				(RSA).LoadSecret(key, 0, keyLen);
			} else {
				// Public encoding tagged with the RSA encryption OID from SBConstants, then loaded
				// as a public key.
				keyLen = 0;
				SBRSA.__Global.EncodePublicKey(FModulus, FExponent, ((byte[])(SBConstants.__Global.SB_OID_RSAENCRYPTION)), ref key, ref keyLen, false);
				SBUtils.__Global.SetLength(ref key, keyLen);
				if (!SBRSA.__Global.EncodePublicKey(FModulus, FExponent, ((byte[])(SBConstants.__Global.SB_OID_RSAENCRYPTION)), ref key, ref keyLen, false))
					throw new EElJWCryptoError("Invalid key information");
				SBUtils.__Global.SetLength(ref key, keyLen);
				RSA.LoadPublic(key, 0, keyLen);
			}
		}
		/// <summary>
		/// Maps a JWK "crv" string to the curve enum by scanning the P-256 to P-521 range of
		/// SECCurveValues; no match leaves jwecUnknown, which Validate later reports as an empty
		/// "crv".
		/// </summary>
		protected internal void SetECCurveValue(string Value) {
			FECCurve = TSBJWECCurve.jwecUnknown;
			// The loop relies on the curve enum values from P-256 to P-521 being contiguous and
			// lining up with the SECCurveValues entries.
			for(TSBJWECCurve p = TSBJWECCurve.jwecP256, to_ = TSBJWECCurve.jwecP521; p <= to_; p++) {
				if (SBStrUtils.__Global.StringEquals(Value, __Global.SECCurveValues[(int)(p)], true)) {
					FECCurve = p;
					break;
				}
			}
		}
		/// <summary>
		/// Changing the key type empties every field that belongs to other types, so fields left
		/// from a previous type cannot leak into the new one; setting the same type keeps all
		/// fields.
		/// </summary>
		protected internal void SetKeyType(TSBJWKeyType Value) {
			if (FKeyType != Value) {
				// For example, switching from RSA to octet sequence clears the EC and RSA arrays
				// but leaves FKey alone.
				if (Value != TSBJWKeyType.jwkEllipticCurve) {
					FECCurve = TSBJWECCurve.jwecUnknown;
					SBUtils.__Global.SetLength(ref FECX, 0);
					SBUtils.__Global.SetLength(ref FECY, 0);
					SBUtils.__Global.SetLength(ref FECD, 0);
				}
				if (Value != TSBJWKeyType.jwkOctetSequence)
					SBUtils.__Global.SetLength(ref FKey, 0);
				if (Value != TSBJWKeyType.jwkRSA) {
					SBUtils.__Global.SetLength(ref FModulus, 0);
					SBUtils.__Global.SetLength(ref FExponent, 0);
					SBUtils.__Global.SetLength(ref FPrivateExponent, 0);
					SBUtils.__Global.SetLength(ref FFirstPrimeFactor, 0);
					SBUtils.__Global.SetLength(ref FSecondPrimeFactor, 0);
					SBUtils.__Global.SetLength(ref FFirstFactorCRTExponent, 0);
					SBUtils.__Global.SetLength(ref FSecondFactorCRTExponent, 0);
					SBUtils.__Global.SetLength(ref FFirstCRTCoefficient, 0);
				}
			}
			// Assigned even when unchanged, after the cleanup above.
			FKeyType = Value;
		}
		/// <summary>
		/// Parses a "kty" string; an unrecognised value becomes jwkUnknown, which LoadFromJSON
		/// rejects.
		/// </summary>
		protected internal void SetKeyTypeValue(string Value) {
			this.SetKeyType(__Global.ParseKeyType(Value));
		}
		/// <summary>
		/// Maps a "use" string by scanning SKeyUseValues from signature to encryption; an empty or
		/// unknown string leaves jwuseUnknown.
		/// </summary>
		protected internal void SetKeyUseValue(string Value) {
			FKeyUse = TSBJWKeyUse.jwuseUnknown;
			for(TSBJWKeyUse p = TSBJWKeyUse.jwuseSignature, to_ = TSBJWKeyUse.jwuseEncryption; p <= to_; p++) {
				if (SBStrUtils.__Global.StringEquals(Value, __Global.SKeyUseValues[(int)(p)], true)) {
					FKeyUse = p;
					break;
				}
			}
		}
		/// <summary>
		/// Checks the loaded fields against the caller's expected use and type, where jwkUnknown or
		/// jwuseUnknown mean no expectation, and derives FPublic, FSecret and FBits from what is
		/// present.
		/// </summary>
		protected internal void Validate(TSBJWKeyUse KeyUse, TSBJWKeyType KeyType) {
			if (FKeyType == TSBJWKeyType.jwkUnknown)
				throw new EElJWCryptoError("Invalid key type");
			// A mismatch names the expected "kty" value in the error, taken from SKeyTypeValues.
			if (KeyType != TSBJWKeyType.jwkUnknown && (FKeyType != KeyType))
				throw new EElJWCryptoError(String.Format("Expected key with value \"{0}\" set to \"{1}\"", "kty", __Global.SKeyTypeValues[(int)(KeyType)]));
			// An existing use must match the expected one; a key with no use instead adopts the
			// expected use, so Validate can change FKeyUse.
			if (FKeyUse != TSBJWKeyUse.jwuseUnknown) {
				if (KeyUse != TSBJWKeyUse.jwuseUnknown && (FKeyUse != KeyUse))
					throw new EElJWCryptoError(String.Format("Expected key with value \"{0}\" set to \"{1}\"", "use", __Global.SKeyUseValues[(int)(KeyUse)]));
			} else if (KeyUse != TSBJWKeyUse.jwuseUnknown) {
				FKeyUse = KeyUse;
			}
			// Per-type checks: EC needs a curve and at least X or D, octet needs non-empty k, and
			// RSA needs n and e.
			switch (FKeyType) {
				case TSBJWKeyType.jwkEllipticCurve:
					CheckNotEmpty("crv", FECCurve == TSBJWECCurve.jwecUnknown);
					// Public-ness for EC is judged by X alone, and secret-ness by D.
					FPublic = ((FECX != null) ? FECX.Length : 0) > 0;
					FSecret = ((FECD != null) ? FECD.Length : 0) > 0;
					if (!FSecret & !FPublic)
						throw new EElJWCryptoError("Incomplete key information");
					FBits = __Global.ECCurveBits[(int)(FECCurve)];
					break;
				// An octet key counts as both public and secret; for example 32 key bytes give
				// FBits 256.
				case TSBJWKeyType.jwkOctetSequence:
					CheckNotEmpty("k", ((FKey != null) ? FKey.Length : 0) == 0);
					FPublic = true;
					FSecret = true;
					FBits = ((FKey != null) ? FKey.Length : 0) * 8;
					break;
				case TSBJWKeyType.jwkRSA:
					CheckNotEmpty("n", ((FModulus != null) ? FModulus.Length : 0) == 0);
					CheckNotEmpty("e", ((FExponent != null) ? FExponent.Length : 0) == 0);
					FPublic = true;
					FSecret = ((FPrivateExponent != null) ? FPrivateExponent.Length : 0) > 0;
					// If d is present and any of p, q, dp, dq or qi appears, all five are
					// required; d with none of them is accepted as a bare private key.
					if (FSecret && (((FFirstFactorCRTExponent != null) ? FFirstFactorCRTExponent.Length : 0) > 0 || ((FSecondFactorCRTExponent != null) ? FSecondFactorCRTExponent.Length : 0) > 0 || ((FFirstCRTCoefficient != null) ? FFirstCRTCoefficient.Length : 0) > 0 || ((FFirstPrimeFactor != null) ? FFirstPrimeFactor.Length : 0) > 0 || ((FSecondPrimeFactor != null) ? FSecondPrimeFactor.Length : 0) > 0)) {
						CheckNotEmpty("p", ((FFirstPrimeFactor != null) ? FFirstPrimeFactor.Length : 0) == 0);
						CheckNotEmpty("q", ((FSecondPrimeFactor != null) ? FSecondPrimeFactor.Length : 0) == 0);
						CheckNotEmpty("dp", ((FFirstFactorCRTExponent != null) ? FFirstFactorCRTExponent.Length : 0) == 0);
						CheckNotEmpty("dq", ((FSecondFactorCRTExponent != null) ? FSecondFactorCRTExponent.Length : 0) == 0);
						CheckNotEmpty("qi", ((FFirstCRTCoefficient != null) ? FFirstCRTCoefficient.Length : 0) == 0);
					}
					// RSA bits follow the modulus byte length; for example a 256-byte modulus
					// gives 2048.
					FBits = ((FModulus != null) ? FModulus.Length : 0) * 8;
					break;
				case TSBJWKeyType.jwkUnknown:
					break;
			}
		}
	}
}

namespace SBJWCrypto
{
	/* TElJWKey.Create */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Clear puts every field in its empty, unknown state before first use.
		/// </summary>
		public TElJWKey(TElJWCryptoBase Crypto) : base() {
			FCrypto = Crypto;
			this.Clear();
		}

	} /* class TElJWKey.Create */

}

namespace SBJWCrypto
{
	/* TElJWKey.Destroy */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Releasing the key only resets its fields through Clear.
		/// </summary>
		public override void Destroy() {
			this.Clear();
		}

	} /* class TElJWKey.Destroy */

}

namespace SBJWCrypto
{
	/* TElJWKey.Assign */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Copies every key field from Source except FCrypto; the byte arrays become shared
		/// references, so changing an element in one key changes it in both.
		/// </summary>
		public void Assign(TElJWKey Source) {
			FKeyID = Source.FKeyID;
			FKeyUse = Source.FKeyUse;
			FKeyAlgorithm = Source.FKeyAlgorithm;
			FSignAlgorithm = Source.FSignAlgorithm;
			FKeyType = Source.FKeyType;
			FBits = Source.FBits;
			FPublic = Source.FPublic;
			FSecret = Source.FSecret;
			FECCurve = Source.FECCurve;
			FECX = Source.FECX;
			FECY = Source.FECY;
			FECD = Source.FECD;
			FKey = Source.FKey;
			FModulus = Source.FModulus;
			FExponent = Source.FExponent;
			FPrivateExponent = Source.FPrivateExponent;
			FFirstPrimeFactor = Source.FFirstPrimeFactor;
			FSecondPrimeFactor = Source.FSecondPrimeFactor;
			FFirstFactorCRTExponent = Source.FFirstFactorCRTExponent;
			FSecondFactorCRTExponent = Source.FSecondFactorCRTExponent;
			FFirstCRTCoefficient = Source.FFirstCRTCoefficient;
		}

	} /* class TElJWKey.Assign */

}

namespace SBJWCrypto
{
	/* TElJWKey.Clear */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Resets identification, algorithms, type, size, flags and every byte array to empty;
		/// called by the constructor, Destroy and each loader.
		/// </summary>
		public void Clear() {
			FKeyID = String.Empty;
			FKeyUse = TSBJWKeyUse.jwuseUnknown;
			FKeyAlgorithm = TSBJWKeyAlgorithm.jwkalUnknown;
			FSignAlgorithm = TSBJWSignAlgorithm.jwsalUnknown;
			FKeyType = TSBJWKeyType.jwkUnknown;
			FBits = 0;
			FPublic = false;
			FSecret = false;
			FECCurve = TSBJWECCurve.jwecUnknown;
			SBUtils.__Global.SetLength(ref FECX, 0);
			SBUtils.__Global.SetLength(ref FECY, 0);
			SBUtils.__Global.SetLength(ref FECD, 0);
			SBUtils.__Global.SetLength(ref FKey, 0);
			SBUtils.__Global.SetLength(ref FModulus, 0);
			SBUtils.__Global.SetLength(ref FExponent, 0);
			SBUtils.__Global.SetLength(ref FPrivateExponent, 0);
			SBUtils.__Global.SetLength(ref FFirstPrimeFactor, 0);
			SBUtils.__Global.SetLength(ref FSecondPrimeFactor, 0);
			SBUtils.__Global.SetLength(ref FFirstFactorCRTExponent, 0);
			SBUtils.__Global.SetLength(ref FSecondFactorCRTExponent, 0);
			SBUtils.__Global.SetLength(ref FFirstCRTCoefficient, 0);
		}

	} /* class TElJWKey.Clear */

}

namespace SBJWCrypto
{
	/* TElJWKey.Generate */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Creates a new random key of the given type; EC accepts only 256, 384 or 521 bits, and
		/// the RSA size check is left to RSA.Generate.
		/// </summary>
		public void Generate(TSBJWKeyType KeyType, int Bits) {
			if (KeyType == TSBJWKeyType.jwkUnknown)
				throw new EElJWCryptoError("Invalid key type");
			this.SetKeyType(KeyType);
			switch (KeyType) {
				case TSBJWKeyType.jwkEllipticCurve:
					{
						TElECKeyMaterial EC = new TElECKeyMaterial(GetCPM(), null);
						try {
							// Bits pick the curve code; any other size raises "Unsupported key
							// format" before generation, and the finally block still frees the
							// material.
							if (Bits == 256) {
								EC.Curve = 25101;
							} else if (Bits == 384) {
								EC.Curve = 25102;
							} else if (Bits == 521) {
								EC.Curve = 25103;
							} else {
								throw new EElJWCryptoError("Unsupported key format");
							}
							EC.Generate();
							this.LoadFromECKey(EC);
						} finally {
							object obj = EC;
							SBUtils.__Global.FreeAndNil(ref obj);
						}
					}
					break;
				case TSBJWKeyType.jwkOctetSequence:
					{
						// Bits round up to whole bytes, for example 100 bits give 13 random bytes
						// and FBits 104.
						int len = (Bits + 7) / 8;
						SBUtils.__Global.SetLength(ref FKey, len);
						SBRandom.__Global.SBRndGenerate(FKey, 0, len);
						FBits = len * 8;
					}
					break;
				case TSBJWKeyType.jwkRSA:
					{
						TElRSAKeyMaterial RSA = new TElRSAKeyMaterial(GetCPM(), null);
						try {
							// The temporary RSA material is generated, copied into the fields by
							// LoadFromRSAKey, then freed.
							RSA.Generate(Bits);
							this.LoadFromRSAKey(RSA);
						} finally {
							object obj = RSA;
							SBUtils.__Global.FreeAndNil(ref obj);
						}
					}
					break;
			}
		}

	} /* class TElJWKey.Generate */

}

namespace SBJWCrypto
{
	/* TElJWKey.GetKeyAlgorithm */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Returns the stored key-management algorithm for encryption keys, or a default chosen
		/// from type and size when none was stored; non-encryption keys always give jwkalUnknown.
		/// </summary>
		public TSBJWKeyAlgorithm GetKeyAlgorithm() {
			TSBJWKeyAlgorithm result;
			if (FKeyUse == TSBJWKeyUse.jwuseEncryption) {
				result = FKeyAlgorithm;
				if (result == TSBJWKeyAlgorithm.jwkalUnknown) {
					// EC and octet defaults split on 192 bits: below gives the 128-bit wrap,
					// exactly 192 gives 192, and above gives 256. For example a 256-bit octet key
					// gives A256KW.
					switch (FKeyType) {
						case TSBJWKeyType.jwkEllipticCurve:
							if (FBits < 192)
								result = TSBJWKeyAlgorithm.jwkalECDH_ES_A128KW;
							else if (FBits > 192) 
								result = TSBJWKeyAlgorithm.jwkalECDH_ES_A256KW;
							else
								result = TSBJWKeyAlgorithm.jwkalECDH_ES_A192KW;
							break;
						case TSBJWKeyType.jwkOctetSequence:
							if (FBits < 192)
								result = TSBJWKeyAlgorithm.jwkalA128KW;
							else if (FBits > 192) 
								result = TSBJWKeyAlgorithm.jwkalA256KW;
							else
								result = TSBJWKeyAlgorithm.jwkalA192KW;
							break;
						// RSA encryption keys default to RSA-OAEP whatever their size.
						case TSBJWKeyType.jwkRSA:
							result = TSBJWKeyAlgorithm.jwkalRSA_OAEP;
							break;
					}
				}
			} else {
				// Even a stored FKeyAlgorithm is ignored unless the use is encryption.
				result = TSBJWKeyAlgorithm.jwkalUnknown;
			}
			return result;
		}

	} /* class TElJWKey.GetKeyAlgorithm */

}

namespace SBJWCrypto
{
	/* TElJWKey.GetSignAlgorithm */
	public partial class TElJWKey 
	{
		/// <summary>
		/// A sign algorithm is derived even when the use is not signature. Only 256, 384 or 521
		/// bits match an ES choice, and only 256, 384 or 512 bits match an HS choice. RSA
		/// always falls back to RS256.
		/// </summary>
		public TSBJWSignAlgorithm GetSignAlgorithm() {
			TSBJWSignAlgorithm result;
			// A stored sign algorithm counts only for signature keys; otherwise the type and size
			// fallback below applies.
			if (FKeyUse == TSBJWKeyUse.jwuseSignature) {
				result = FSignAlgorithm;
			} else {
				result = TSBJWSignAlgorithm.jwsalUnknown;
			}
			if (result == TSBJWSignAlgorithm.jwsalUnknown) {
				switch (FKeyType) {
					case TSBJWKeyType.jwkEllipticCurve:
						if (FBits == 256 ) 
							result = TSBJWSignAlgorithm.jwsalES256;
						else if (FBits == 384 )
							result = TSBJWSignAlgorithm.jwsalES384;
						else if (FBits == 521 )
							result = TSBJWSignAlgorithm.jwsalES512;
						break;
					case TSBJWKeyType.jwkOctetSequence:
						if (FBits == 256 ) 
							result = TSBJWSignAlgorithm.jwsalHS256;
						else if (FBits == 384 )
							result = TSBJWSignAlgorithm.jwsalHS384;
						else if (FBits == 512 )
							result = TSBJWSignAlgorithm.jwsalHS512;
						break;
					case TSBJWKeyType.jwkRSA:
						result = TSBJWSignAlgorithm.jwsalRS256;
						break;
				}
			}
			return result;
		}

	} /* class TElJWKey.GetSignAlgorithm */

}

namespace SBJWCrypto
{
	/* TElJWKey.IsCompatible */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Tests whether this key suits a requested use, type and size: unknown values on either
		/// side act as wildcards for use, and an unknown requested type matches any type.
		/// </summary>
		public bool IsCompatible(TSBJWKeyUse KeyUse, TSBJWKeyType KeyType, int Bits) {
			// Non-short-circuit operators evaluate every comparison. For example, a key with no
			// use matches a request for encryption.
			bool result = (KeyUse == TSBJWKeyUse.jwuseUnknown | FKeyUse == TSBJWKeyUse.jwuseUnknown | KeyUse == FKeyUse) & (KeyType == TSBJWKeyType.jwkUnknown | KeyType == FKeyType);
			if (result) {
				// Bits above zero must match exactly, except for RSA where a larger key is also
				// accepted, so a 3072-bit RSA key passes a 2048 request. Zero means any size and a
				// negative value never matches.
				if (Bits > 0) {
					if (FKeyType == TSBJWKeyType.jwkRSA)
						result = FBits >= Bits;
					else
						result = FBits == Bits;
				} else if (Bits < 0) {
					result = false;
				}
			}
			return result;
		}

	} /* class TElJWKey.IsCompatible */

}

namespace SBJWCrypto
{
	/* TElJWKey.LoadFromJSON */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Fills the key from a JWK object, or from the best matching key of a JWK Set when a
		/// "keys" member exists, then validates against the expected use and type.
		/// </summary>
		public void LoadFromJSON(TElJsonObject JSON, TSBJWKeyUse KeyUse, TSBJWKeyType KeyType) {
			this.Clear();
			// Set path: the set is loaded with the expected use, the best key for that use and
			// type with no ID or size limit is copied by Assign, and the temporary set is freed.
			if (JSON.ValueExists("keys")) {
				TElJWKeySet keySet = new TElJWKeySet(FCrypto);
				try {
					keySet.LoadFromJSON(JSON, KeyUse);
					// If no key matches, this key stays cleared, and the final Validate rejects it
					// as "Invalid key type".
					TElJWKey key = keySet.GetBetterKey(SBStrUtils.__Global.EmptyString, KeyUse, KeyType, 0, 0);
					if (key != null)
						this.Assign(key);
				} finally {
					object obj = keySet;
					SBUtils.__Global.FreeAndNil(ref obj);
				}
			} else {
				// "kid" and "use" are optional; missing values become an empty ID and
				// jwuseUnknown.
				FKeyID = __Global.GetJSONValueIfExists(JSON, "kid", String.Empty);
				this.SetKeyUseValue(__Global.GetJSONValueIfExists(JSON, "use", String.Empty));
				// One "alg" string is parsed as both kinds of algorithm, and only the kind it
				// matches is left known.
				if (JSON.ValueExists("alg")) {
					string s = JSON.GetStringValue("alg");
					FKeyAlgorithm = __Global.ParseKeyAlgorithm(s);
					FSignAlgorithm = __Global.ParseSignAlgorithm(s);
					// Without "use", a recognised signing algorithm implies signature use, else a
					// recognised key-management algorithm implies encryption.
					if (FKeyUse == TSBJWKeyUse.jwuseUnknown) {
						if (FSignAlgorithm != TSBJWSignAlgorithm.jwsalUnknown)
							FKeyUse = TSBJWKeyUse.jwuseSignature;
						else if (FKeyAlgorithm != TSBJWKeyAlgorithm.jwkalUnknown)
							FKeyUse = TSBJWKeyUse.jwuseEncryption;
					}
				}
				// "kty" is required through GetJSONValue; an unrecognised type reaches the default
				// branch and raises "Unsupported key format".
				this.SetKeyTypeValue(__Global.GetJSONValue(JSON, "kty"));
				switch (FKeyType) {
					case TSBJWKeyType.jwkEllipticCurve:
						this.SetECCurveValue(__Global.GetJSONValue(JSON, "crv"));
						FECX = __Global.GetJSONByteArrayUrl(JSON, "x", true);
						FECY = __Global.GetJSONByteArrayUrl(JSON, "y", true);
						FECD = __Global.GetJSONByteArrayUrl(JSON, "d", false);
						break;
					case TSBJWKeyType.jwkOctetSequence:
						FKey = __Global.GetJSONByteArrayUrl(JSON, "k", true);
						break;
					case TSBJWKeyType.jwkRSA:
						// A key listing extra primes under "oth" is refused outright.
						this.CheckNotSuppoted("oth", JSON.ValueExists("oth"));
						// Public members are requested with the flag true and private ones with
						// false; Validate then decides whether the combination is complete.
						FModulus = __Global.GetJSONByteArrayUrlInt(JSON, "n", true);
						FExponent = __Global.GetJSONByteArrayUrlInt(JSON, "e", true);
						FPrivateExponent = __Global.GetJSONByteArrayUrlInt(JSON, "d", false);
						FFirstPrimeFactor = __Global.GetJSONByteArrayUrlInt(JSON, "p", false);
						FSecondPrimeFactor = __Global.GetJSONByteArrayUrlInt(JSON, "q", false);
						FFirstFactorCRTExponent = __Global.GetJSONByteArrayUrlInt(JSON, "dp", false);
						FSecondFactorCRTExponent = __Global.GetJSONByteArrayUrlInt(JSON, "dq", false);
						FFirstCRTCoefficient = __Global.GetJSONByteArrayUrlInt(JSON, "qi", false);
						break;
					case TSBJWKeyType.jwkUnknown:
					default:
						throw new EElJWCryptoError("Unsupported key format");
				}
			}
			// Both paths end here, so a key-set result is validated the same way as a single key.
			Validate(KeyUse, KeyType);
		}

	} /* class TElJWKey.LoadFromJSON */

}

namespace SBJWCrypto
{
	/* TElJWKey.SaveToJSON */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Builds a new JWK object that the caller owns; Minimal drops "kid", "use" and "alg", and
		/// OnlyPublic drops the private EC and RSA members.
		/// </summary>
		public TElJsonObject SaveToJSON(bool OnlyPublic, bool Minimal) {
			TElJWKey _this = this;
			TElJsonObject result = new TElJsonObject();
			if (!Minimal) {
				__Global.SaveStringToJSON(result, "kid", FKeyID);
				__Global.SaveStringToJSON(result, "use", __Global.SKeyUseValues[(int)(FKeyUse)]);
				// "alg" is written only for signature or encryption keys, using the getters so a
				// default is emitted when none was stored.
				switch (FKeyUse) {
					case TSBJWKeyUse.jwuseSignature:
						__Global.SaveStringToJSON(result, "alg", __Global.SSignAlgorithmValues[(int)(_this.GetSignAlgorithm())]);
						break;
					case TSBJWKeyUse.jwuseEncryption:
						__Global.SaveStringToJSON(result, "alg", __Global.SKeyAlgorithmValues[(int)(_this.GetKeyAlgorithm())]);
						break;
				}
			}
			__Global.SaveStringToJSON(result, "kty", __Global.SKeyTypeValues[(int)(FKeyType)]);
			switch (FKeyType) {
				case TSBJWKeyType.jwkEllipticCurve:
					__Global.SaveStringToJSON(result, "crv", __Global.SECCurveValues[(int)(FECCurve)]);
					__Global.SaveByteArrayUrlToJSON(result, "x", FECX);
					__Global.SaveByteArrayUrlToJSON(result, "y", FECY);
					// The EC private scalar is added only for a full export.
					if (!OnlyPublic)
						__Global.SaveByteArrayUrlToJSON(result, "d", FECD);
					break;
				case TSBJWKeyType.jwkOctetSequence:
					__Global.SaveByteArrayUrlToJSON(result, "k", FKey);
					break;
				case TSBJWKeyType.jwkRSA:
					__Global.SaveByteArrayUrlIntToJSON(result, "n", FModulus);
					__Global.SaveByteArrayUrlIntToJSON(result, "e", FExponent);
					// The six private RSA members are written together; which of them end up in
					// the output is left to SaveByteArrayUrlIntToJSON.
					if (!OnlyPublic) {
						__Global.SaveByteArrayUrlIntToJSON(result, "d", FPrivateExponent);
						__Global.SaveByteArrayUrlIntToJSON(result, "p", FFirstPrimeFactor);
						__Global.SaveByteArrayUrlIntToJSON(result, "q", FSecondPrimeFactor);
						__Global.SaveByteArrayUrlIntToJSON(result, "dp", FFirstFactorCRTExponent);
						__Global.SaveByteArrayUrlIntToJSON(result, "dq", FSecondFactorCRTExponent);
						__Global.SaveByteArrayUrlIntToJSON(result, "qi", FFirstCRTCoefficient);
					}
					break;
			}
			return result;
		}

	} /* class TElJWKey.SaveToJSON */

}

namespace SBJWCrypto
{
	/* TElJWKey.LoadFromKeyMaterial */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Clears the key, then loads it from RSA, EC or symmetric key material; any other material
		/// raises "Unsupported key format".
		/// </summary>
		public void LoadFromKeyMaterial(TElKeyMaterial Key) {
			TElJWKey _this = this;
			_this.Clear();
			if (Key is TElRSAKeyMaterial) {
				_this.LoadFromRSAKey((TElRSAKeyMaterial)(Key as TElRSAKeyMaterial));
			} else if (Key is TElECKeyMaterial) {
				_this.LoadFromECKey((TElECKeyMaterial)(Key as TElECKeyMaterial));
			} else if (Key is TElSymmetricKeyMaterial) {
				// The symmetric branch shares the material's key array and validates at once as an
				// octet key with no expected use.
				_this.SetKeyType(TSBJWKeyType.jwkOctetSequence);
				FKey = (Key as TElSymmetricKeyMaterial).Key;
				_this.Validate(TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkOctetSequence);
			} else {
				throw new EElJWCryptoError("Unsupported key format");
			}
		}

	} /* class TElJWKey.LoadFromKeyMaterial */

}

namespace SBJWCrypto
{
	/* TElJWKey.SaveToKeyMaterial */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Writes this key into an existing key-material object of the matching kind; the RSA and
		/// EC helpers check the key type themselves.
		/// </summary>
		public void SaveToKeyMaterial(TElKeyMaterial Key, bool OnlyPublic) {
			TElJWKey _this = this;
			if (Key is TElRSAKeyMaterial) {
				_this.SaveToRSAKey((TElRSAKeyMaterial)(Key as TElRSAKeyMaterial), OnlyPublic);
			} else if (Key is TElECKeyMaterial) {
				_this.SaveToECKey((TElECKeyMaterial)(Key as TElECKeyMaterial), OnlyPublic);
			} else if (Key is TElSymmetricKeyMaterial) {
				// The symmetric material receives the same FKey array reference, not a copy.
				if (FKeyType != TSBJWKeyType.jwkOctetSequence)
					throw new EElJWCryptoError("Invalid key type");
				(Key as TElSymmetricKeyMaterial).Key = FKey;
			} else {
				throw new EElJWCryptoError("Unsupported key format");
			}
		}

	} /* class TElJWKey.SaveToKeyMaterial */

}

namespace SBJWCrypto
{
	/* TElJWKey.LoadFromString */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Detects the input format from its text: certificate PEM, other PEM, JSON, encrypted
		/// compact serialization with a password, or otherwise raw secret bytes.
		/// </summary>
		public void LoadFromString(string Value, string Password, TSBJWKeyUse KeyUse, TSBJWKeyType KeyType) {
			TElJWKey _this = this;
			_this.Clear();
			// The certificate check must come first, because "-----BEGIN CERTIFICATE" would also
			// match the general "-----BEGIN" test below.
			if (SBStrUtils.__Global.StringIndexOf(Value, "-----BEGIN CERTIFICATE") >= 0) {
				byte[] bytes = SBStrUtils.__Global.StrToUTF8(Value);
				TElX509Certificate cert = new TElX509Certificate(null);
				try {
					SBX509.__Global.RaiseX509Error(cert.LoadFromBufferPEM(bytes, 0, (bytes != null) ? bytes.Length : 0, Password));
					_this.LoadFromKeyMaterial(cert.KeyMaterial);
				} finally {
					object obj = cert;
					SBUtils.__Global.FreeAndNil(ref obj);
				}
				_this.Validate(KeyUse, KeyType);
			} else if (SBStrUtils.__Global.StringIndexOf(Value, "-----BEGIN") >= 0) {
				// Other PEM blocks go through the public-key factory, which builds key material
				// using the optional password; both the material and the factory are freed after
				// copying.
				byte[] bytes = SBStrUtils.__Global.StrToUTF8(Value);
				TElPublicKeyCryptoFactory factory = new TElPublicKeyCryptoFactory(_this.GetCPM(), null);
				try {
					TElPublicKeyMaterial key = factory.CreateKeyInstance(bytes, 0, ((bytes != null) ? bytes.Length : 0), Password);
					try {
						_this.LoadFromKeyMaterial(key);
					} finally {
						object keyObj = key;
						SBUtils.__Global.FreeAndNil(ref keyObj);
					}
				} finally {
					object factoryObj = factory;
					SBUtils.__Global.FreeAndNil(ref factoryObj);
				}
				_this.Validate(KeyUse, KeyType);
			} else if (SBStrUtils.__Global.StringIndexOf(Value, '{') >= 0) {
				// Any text containing "{" is read as JSON; the parsed object is freed after
				// LoadFromJSON, which does its own validation.
				TElJsonObject JSON = __Global.GetJSONObject(TElJsonEntity.Read(Value), true);
				try {
					_this.LoadFromJSON(JSON, KeyUse, KeyType);
				} finally {
					object obj = JSON;
					SBUtils.__Global.FreeAndNil(ref obj);
				}
			} else if (__Global.IsCompactSerialized(Value) == TJWCompactSerialization.cstEncrypted && !SBStrUtils.__Global.StringIsEmpty(Password)) {
				// An encrypted compact string is decrypted with the password into a JWK object; a
				// null result raises "Invalid key information".
				TElJsonObject JSON = __Global.JWDecrypt(Value, Password, _this.GetCPM());
				if (JSON != null) {
					try {
						_this.LoadFromJSON(JSON, KeyUse, KeyType);
					} finally {
						object obj = JSON;
						SBUtils.__Global.FreeAndNil(ref obj);
					}
				} else
					throw new Exception("Invalid key information");
			} else {
				// Fallback: the UTF-8 bytes of the text become an octet key, for example "secret"
				// gives 6 bytes and 48 bits; the caller's KeyUse is not applied here.
				_this.SetOctetSequence(SBStrUtils.__Global.StrToUTF8(Value), TSBJWKeyUse.jwuseUnknown);
			}
		}

	} /* class TElJWKey.LoadFromString */

}

namespace SBJWCrypto
{
	/* TElJWKey.SaveToString */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Serialises through SaveToJSON, returning plain JSON text when the password is empty or
		/// the encrypted compact form otherwise; the temporary JSON object is freed in either case.
		/// </summary>
		public string SaveToString(string Password, bool OnlyPublic, bool Minimal) {
			TElJWKey _this = this;
			TElJsonObject JSON = _this.SaveToJSON(OnlyPublic, Minimal);
			try {
				if (SBStrUtils.__Global.StringIsEmpty(Password))
					return JSON.GetText();
				else
					return __Global.JWEncrypt(JSON.GetText(), Password, _this.GetCPM());
			} finally {
				object obj = JSON;
				SBUtils.__Global.FreeAndNil(ref obj);
			}
		}

	} /* class TElJWKey.SaveToString */

}

namespace SBJWCrypto
{
	/* TElJWKey.SetOctetSequence */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Makes this an octet-sequence key holding Value by reference and validates it; an empty
		/// or null Value raises the "k" must-not-be-empty error.
		/// </summary>
		public void SetOctetSequence(byte[] Value, TSBJWKeyUse KeyUse) {
			FKeyUse = KeyUse;
			this.SetKeyType(TSBJWKeyType.jwkOctetSequence);
			FKey = Value;
			this.Validate(KeyUse, TSBJWKeyType.jwkOctetSequence);
		}

	} /* class TElJWKey.SetOctetSequence */

}

namespace SBJWCrypto
{
	/* TElJWKey.get_KeyID */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Free-form identifier written as "kid"; setting it does not revalidate the key.
		/// </summary>
		public string KeyID {
			get { return FKeyID; }
			set { FKeyID = value; }
		}

	} /* class TElJWKey.get_KeyID */
	
	/* TElJWKey.get_KeyUse */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Setting the use bypasses Validate and changes what GetKeyAlgorithm, GetSignAlgorithm and
		/// SaveToJSON report.
		/// </summary>
		public TSBJWKeyUse KeyUse {
			get { return FKeyUse; }
			set { FKeyUse = value; }
		}

	} /* class TElJWKey.get_KeyUse */
	
	/* TElJWKey.get_KeyType */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Read-only; the type changes only through the loaders, Generate or SetOctetSequence,
		/// which go through SetKeyType.
		/// </summary>
		public TSBJWKeyType KeyType {
			get { return FKeyType; }
		}

	} /* class TElJWKey.get_KeyType */
	
	/* TElJWKey.get_Bits */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Reflects the last load, Generate or Validate; it is 0 after Clear.
		/// </summary>
		public int Bits {
			get { return FBits; }
		}

	} /* class TElJWKey.get_Bits */
	
	/* TElJWKey.get_IsPublic */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Both flags are set only by Validate and stay false after Clear until a validating load
		/// runs.
		/// </summary>
		public bool IsPublic {
			get { return FPublic; }
		}

	} /* class TElJWKey.get_IsPublic */
	
	/* TElJWKey.get_IsSecret */
	public partial class TElJWKey 
	{
		public bool IsSecret {
			get { return FSecret; }
		}

	} /* class TElJWKey.get_IsSecret */
	
	/* TElJWKey.get_ECCurve */
	public partial class TElJWKey 
	{
		/// <summary>
		/// jwecUnknown unless the key is EC with a recognised curve.
		/// </summary>
		public TSBJWECCurve ECCurve {
			get { return FECCurve; }
		}

	} /* class TElJWKey.get_ECCurve */
	
	/* TElJWKey.get_ECX */
	public partial class TElJWKey 
	{
		/// <summary>
		/// The byte-array getters return the internal arrays themselves, so changes made by a
		/// caller alter this key.
		/// </summary>
		public byte[] ECX {
			get { return FECX; }
		}

	} /* class TElJWKey.get_ECX */
	
	/* TElJWKey.get_ECY */
	public partial class TElJWKey 
	{
		public byte[] ECY {
			get { return FECY; }
		}

	} /* class TElJWKey.get_ECY */
	
	/* TElJWKey.get_ECD */
	public partial class TElJWKey 
	{
		public byte[] ECD {
			get { return FECD; }
		}

	} /* class TElJWKey.get_ECD */
	
	/* TElJWKey.get_KeyValue */
	public partial class TElJWKey 
	{
		/// <summary>
		/// Raw secret of an octet-sequence key; empty for other types.
		/// </summary>
		public byte[] KeyValue {
			get { return FKey; }
		}

	} /* class TElJWKey.get_KeyValue */
	
	/* TElJWKey.get_Modulus */
	public partial class TElJWKey 
	{
		/// <summary>
		/// RSA getters are empty for non-RSA keys; the private ones are also empty for public-only
		/// keys.
		/// </summary>
		public byte[] Modulus {
			get { return FModulus; }
		}

	} /* class TElJWKey.get_Modulus */
	
	/* TElJWKey.get_Exponent */
	public partial class TElJWKey 
	{
		public byte[] Exponent {
			get { return FExponent; }
		}

	} /* class TElJWKey.get_Exponent */
	
	/* TElJWKey.get_PrivateExponent */
	public partial class TElJWKey 
	{
		public byte[] PrivateExponent {
			get { return FPrivateExponent; }
		}

	} /* class TElJWKey.get_PrivateExponent */
	
	/* TElJWKey.get_FirstPrimeFactor */
	public partial class TElJWKey 
	{
		public byte[] FirstPrimeFactor {
			get { return FFirstPrimeFactor; }
		}

	} /* class TElJWKey.get_FirstPrimeFactor */
	
	/* TElJWKey.get_SecondPrimeFactor */
	public partial class TElJWKey 
	{
		public byte[] SecondPrimeFactor {
			get { return FSecondPrimeFactor; }
		}

	} /* class TElJWKey.get_SecondPrimeFactor */
	
	/* TElJWKey.get_FirstFactorCRTExponent */
	public partial class TElJWKey 
	{
		public byte[] FirstFactorCRTExponent {
			get { return FFirstFactorCRTExponent; }
		}

	} /* class TElJWKey.get_FirstFactorCRTExponent */
	
	/* TElJWKey.get_SecondFactorCRTExponent */
	public partial class TElJWKey 
	{
		public byte[] SecondFactorCRTExponent {
			get { return FSecondFactorCRTExponent; }
		}

	} /* class TElJWKey.get_SecondFactorCRTExponent */
	
	/* TElJWKey.get_FirstCRTCoefficient */
	public partial class TElJWKey 
	{
		public byte[] FirstCRTCoefficient {
			get { return FFirstCRTCoefficient; }
		}

	} /* class TElJWKey.get_FirstCRTCoefficient */
	
} /* namespace SBJWCrypto */
