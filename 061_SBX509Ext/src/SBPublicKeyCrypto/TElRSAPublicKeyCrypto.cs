/*
 * Runs RSA signing, verification, encryption and decryption by handing each step to a crypto
 * provider context held in FContext. The constructors and SetCryptoType choose a scheme (PKCS1,
 * PSS, OAEP or SSL3) and set which of signing and encryption is allowed. Each operation must run
 * Init, then any number of Update calls, then Final. Init builds context properties through
 * AdjustContextProps and opens the context. Update and Final append provider output to FSpool, and
 * Final releases the context. Property setters change the fields and also push the value into an
 * open context; every setter does nothing while FBusy is set.
 */
using System;

using SBSymmetricCrypto;
using SBRDN;
using SBCustomCrypto;
using SBUtils;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	public partial class TElRSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Algorithm codes for this class; RsaAlgorithm is the code that every Init method passes
		/// to the provider, whatever the scheme, while the PSS and OAEP codes are only used to
		/// select a scheme in the int constructor and in IsAlgorithmSupported.
		/// </summary>
		private const int RsaAlgorithm = 29697;
		private const int RsaPssAlgorithm = 11;
		private const int RsaOaepAlgorithm = 12;

		/// <summary>
		/// Class-level factory and lookup. One shared instance builds objects through the
		/// constructors and reports which OIDs and codes this class accepts, so a caller can choose
		/// the class without first creating an object.
		/// </summary>
		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly TElRSAPublicKeyCrypto.MetaClass instance;
			protected internal MetaClass() { }

			public static TElRSAPublicKeyCrypto.MetaClass Instance
			{
				get { return instance; }
			}

			/// <summary>
			/// Creates the single shared instance once; GetMetaClass and the static shortcuts at
			/// the end of the class all read this field.
			/// </summary>
			static MetaClass()
			{
				instance = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto.MetaClass();
			}

			public override System.Type ActualType
			{
				get { return typeof(SBPublicKeyCrypto.TElRSAPublicKeyCrypto); }
			}

			public override object @new()
			{
				return new SBPublicKeyCrypto.TElRSAPublicKeyCrypto();
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(CryptoProvider);
			}

			public override object @new(int Alg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(Alg, CryptoProvider);
			}

			public override object @new(byte[] OID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(OID, CryptoProvider);
			}

			protected internal override string GetDescription()
			{
				return "Implements base RSA encrypting and signing functionality";
			}

			protected internal override string GetName()
			{
				return "RSA";
			}

			/// <summary>
			/// Matches the plain RSA encryption OID, the hash-with-RSA signature OIDs from MD2
			/// through SHA-512, and the PSS and OAEP OIDs. Comparison is by content, so any array
			/// holding the same bytes matches.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
			}
			/// <summary>
			/// Accepts a fixed list of integer codes plus the three named constants; any other
			/// value returns false.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				
				{
					int v = Alg;
					if (
						(v == 0
						) || (v == 1
						) || (v == 2
						) || (v == 3
						) || (v == 7
						) || (v == 8
						) || (v == 9
						) || (v == 10
						) || (v == RsaPssAlgorithm
						) || (v == RsaOaepAlgorithm
						) || (v == RsaAlgorithm))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// CryptoType, UseAlgorithmPrefix and HashFuncOID read the cached fields directly.
		/// SaltSize, TrailerField and MGFAlgorithm go through getters that refresh the field from
		/// the open context when there is one.
		/// </summary>
		public TSBRSAPublicKeyCryptoType CryptoType { get { return FCryptoType; } set { SetCryptoType(value); } }
		public bool UseAlgorithmPrefix { get { return FUseAlgorithmPrefix; } set { SetUseAlgorithmPrefix(value); } }
		public byte[] HashFuncOID { get { return FHashFuncOID; } set { SetHashFuncOID(value); } }
		public int SaltSize { get { return GetSaltSize(); } set { SetSaltSize(value); } }
		public int TrailerField { get { return GetTrailerField(); } set { SetTrailerField(value); } }
		public int MGFAlgorithm { get { return GetMGFAlgorithm(); } set { SetMGFAlgorithm(value); } }

		protected internal byte[] FOID;
		protected internal bool FSupportsEncryption;
		protected internal bool FSupportsSigning;
		protected internal TSBRSAPublicKeyCryptoType FCryptoType;
		protected internal bool FUseAlgorithmPrefix;
		/// <summary>
		/// Output gathered from the Update and Final calls of the current operation; each Init
		/// method empties it first.
		/// </summary>
		protected internal byte[] FSpool;
		protected internal byte[] FHashFuncOID;
		/// <summary>
		/// For FSaltSize, FTrailerField and FMGFAlgorithm, zero means unset: AdjustContextProps
		/// leaves the matching property out when the value is 0.
		/// </summary>
		protected internal int FSaltSize;
		protected internal int FTrailerField;
		protected internal int FMGFAlgorithm;
		/// <summary>
		/// Builds the property set that a new provider context starts with. The algorithm prefix
		/// flag and the hash function OID are always added. SSL3 gets only the SSL3 marker as its
		/// hash algorithm. Every other type gets the OID of FHashAlg plus a scheme tag, and PSS
		/// also adds salt size, trailer field and MGF, each only when it is nonzero. Example: PSS
		/// with FSaltSize 20 and FTrailerField 0 adds a salt size property but no trailer property.
		/// </summary>
		protected internal override void AdjustContextProps(SBRDN.TElRelativeDistinguishedName Params)
		{
			base.AdjustContextProps(Params);

			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(FUseAlgorithmPrefix));
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, FHashFuncOID);

			if (FCryptoType != SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktSSL3)
			{
				Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlg));

				if (FCryptoType == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP)
					Params.Add(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, SBPublicKeyCrypto.__Global.SB_ALGSCHEME_OAEP);
				else if (FCryptoType == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS)
				{
					Params.Add(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, SBPublicKeyCrypto.__Global.SB_ALGSCHEME_PSS);
					if (FSaltSize != 0)
						Params.Add(SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize));
					if (FTrailerField != 0)
						Params.Add(SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField));
					if (FMGFAlgorithm != 0)
						Params.Add(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM, SBConstants.__Global.GetOIDByAlgorithm(FMGFAlgorithm));
				}
				else if (FCryptoType == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1)
					Params.Add(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, SBPublicKeyCrypto.__Global.SB_ALGSCHEME_PKCS1);
			}
			else
				Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.SB_OID_SSL3);
		}
		protected internal override bool GetSupportsEncryption()
		{
			return FSupportsEncryption;
		}
		protected internal override bool GetSupportsSigning()
		{
			return FSupportsSigning;
		}
		/// <summary>
		/// The call is ignored while busy. Otherwise only RSA key material is accepted; any other
		/// type, or null, throws.
		/// </summary>
		protected internal override void SetKeyMaterial(SBPublicKeyCrypto.TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return;
			
			
			if (!(Material is SBPublicKeyCrypto.TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			FKeyMaterial = Material;
		}
		/// <summary>
		/// Sets both capability flags to true and then narrows them: PSS turns off encryption, OAEP
		/// turns off signing, and PKCS1 and SSL3 keep both. If a context is already open, the new
		/// scheme tag, or the SSL3 hash marker, is written into it as well.
		/// </summary>
		protected internal void SetCryptoType(TSBRSAPublicKeyCryptoType Value)
		{
			if (FBusy)
				return;
			FCryptoType = Value;
			FSupportsEncryption = true;
			FSupportsSigning = true;

			if (Value == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS)
				FSupportsEncryption = false;
			else if (Value == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP)
				FSupportsSigning = false;
			else if (
				Value == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktSSL3
				&& FContext != null
				)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.SB_OID_SSL3);
			}
			if (FContext != null)
				if (FCryptoType == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP)
					FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, SBPublicKeyCrypto.__Global.SB_ALGSCHEME_OAEP);
				else if (FCryptoType == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS)
					FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, SBPublicKeyCrypto.__Global.SB_ALGSCHEME_PSS);
				else if (FCryptoType == SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1)
					FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, SBPublicKeyCrypto.__Global.SB_ALGSCHEME_PKCS1);
		}
		protected internal void SetUseAlgorithmPrefix(bool Value)
		{
			if (FBusy)
				return;
			FUseAlgorithmPrefix = Value;
			if (FContext != null)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}
		/// <summary>
		/// The field keeps the value for later contexts, and an open context receives it at once.
		/// </summary>
		protected internal void SetHashFuncOID(byte[] Value)
		{
			if (FBusy)
				return;
			FHashFuncOID = SBUtils.__Global.CloneBuffer(Value);
			if (FContext != null)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, Value);
		}
		/// <summary>
		/// While busy, returns the cached value. Otherwise, if a context is open, it reads the salt
		/// size property back and overwrites the cached field with it. With no context, it returns
		/// whatever was last set.
		/// </summary>
		protected internal int GetSaltSize()
		{
			int rv;
			rv = FSaltSize;
			if (FBusy)
				return rv;
			
			
			if (FContext != null)
			{
				FSaltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE), 0);
				rv = FSaltSize;
			}
			return rv;
		}
		protected internal void SetSaltSize(int Value)
		{
			if (FBusy)
				return;
			FSaltSize = Value;
			if (FContext != null)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize));
		}
		/// <summary>
		/// Works like GetSaltSize, but for the trailer field property.
		/// </summary>
		protected internal int GetTrailerField()
		{
			int rv;
			rv = FTrailerField;
			if (FBusy)
				return rv;
			
			
			if (FContext != null)
			{
				FTrailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD), 0);
				rv = FTrailerField;
			}
			return rv;
		}
		protected internal void SetTrailerField(int Value)
		{
			if (FBusy)
				return;
			FTrailerField = Value;
			if (FContext != null)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField));
		}
		/// <summary>
		/// Works like GetSaltSize, but converts the context's MGF OID back into an algorithm code
		/// before caching it.
		/// </summary>
		protected internal int GetMGFAlgorithm()
		{
			int rv;
			rv = FMGFAlgorithm;
			if (FBusy)
				return rv;
			
			
			if (FContext != null)
			{
				FMGFAlgorithm = SBConstants.__Global.GetAlgorithmByOID(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM), false);
				rv = FMGFAlgorithm;
			}
			return rv;
		}
		protected internal void SetMGFAlgorithm(int Value)
		{
			if (FBusy)
				return;
			FMGFAlgorithm = Value;
			if (FContext != null)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM, SBConstants.__Global.GetOIDByAlgorithm(FMGFAlgorithm));
		}
		/// <summary>
		/// Checks run in this order: the scheme allows signing, the key is RSA, the key holds its
		/// secret part, and the signature is detached. A non-detached request throws even when the
		/// key is valid.
		/// </summary>
		protected internal override void SignInit(bool Detached)
		{
			if (!FSupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			
			if (!(FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			if (!FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			
			
			if (!Detached)
			{
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			}
			
			// Empties the spool so that output from an earlier operation is not prefixed to this
			// one.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			System.Object tmpObject = null;
			TElRelativeDistinguishedName Params = null;
			try {
				tmpObject = new SBRDN.TElRelativeDistinguishedName();
				Params = (SBRDN.TElRelativeDistinguishedName)tmpObject;
				AdjustContextProps(Params);
				// The scheme reaches the provider only through Params, because the algorithm code
				// is RsaAlgorithm for every type. Params is disposed in finally whether or not the
				// provider call succeeds.
				FContext = GetSuitableCryptoProvider().SignInit(RsaAlgorithm, FKeyMaterial.FKey, Detached, Params, null, null);
			} finally {
				if (Params != null) Params.Dispose();
			}
		}
		/// <summary>
		/// Sizes the output in two passes. The first call, with an empty buffer and TmpLen 0,
		/// learns how much room is needed. The spool grows by that amount, the second call writes
		/// from the old end, and the last SetLength trims to the count the provider reported.
		/// Example: a 10-byte spool and a need of 6 bytes grows to 16, the provider writes from
		/// offset 10, and the spool is trimmed to 10 plus the bytes actually written.
		/// </summary>
		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.SignUpdate(FContext, Buffer, Index, Size, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
		}
		/// <summary>
		/// Uses the same size-then-write pattern as SignUpdate.
		/// </summary>
		protected internal override void SignFinal()
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			SBUtils.TSBProgressFunc tmpPF;
			if (FWorkingThread != null)
				tmpPF = ((SBPublicKeyCrypto.TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			else
				tmpPF = null;
			Provider = GetSuitableCryptoProvider();
			TmpLen = 0;
			Provider.SignFinal(FContext, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.SignFinal(FContext, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			// Writes out the whole spool, including output from earlier updates, not only this
			// call's bytes.
			WriteToOutput(FSpool, 0, OutLen + TmpLen);
			// Releasing the context means another Init is needed before a further Update or Final.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		/// <summary>
		/// Needs only RSA key material. Unlike signing and decryption, it checks neither SecretKey
		/// nor PublicKey, and it tests the key type before the capability flag.
		/// </summary>
		protected internal override void EncryptInit()
		{
			if (!(FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!FSupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}

			SBUtils.__Global.SetLength(ref FSpool, 0);
			System.Object tmpObject = null;
			TElRelativeDistinguishedName Params = null;
			try {
				tmpObject = new SBRDN.TElRelativeDistinguishedName();
				Params = (SBRDN.TElRelativeDistinguishedName)tmpObject;
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().EncryptInit(RsaAlgorithm, 0, FKeyMaterial.FKey, Params, null, null);
			} finally {
				if (Params != null) Params.Dispose();
			}
		}
		/// <summary>
		/// Appends provider output to the spool using the same two-pass sizing as SignUpdate.
		/// </summary>
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.EncryptUpdate(FContext, Buffer, Index, Size, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
		}
		/// <summary>
		/// Finishes encryption the same way SignFinal finishes signing: it sizes, writes, sends the
		/// whole spool to output and releases the context.
		/// </summary>
		protected internal override void EncryptFinal()
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			SBUtils.TSBProgressFunc tmpPF;
			if (FWorkingThread != null)
				tmpPF = ((SBPublicKeyCrypto.TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			else
				tmpPF = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.EncryptFinal(FContext, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.EncryptFinal(FContext, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			WriteToOutput(FSpool, 0, OutLen + TmpLen);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		/// <summary>
		/// Decryption depends on FSupportsEncryption, so a PSS object refuses it. The key must also
		/// hold its secret part, as for signing.
		/// </summary>
		protected internal override void DecryptInit()
		{
			if (!FSupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			
			if (!(FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			
			if (!FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			SBUtils.__Global.SetLength(ref FSpool, 0);
			System.Object tmpObject = null;
			TElRelativeDistinguishedName Params = null;
			try {
				tmpObject = new SBRDN.TElRelativeDistinguishedName();
				Params = (SBRDN.TElRelativeDistinguishedName)tmpObject;
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().DecryptInit(RsaAlgorithm, 0, FKeyMaterial.FKey, Params, null, null);
			} finally {
				if (Params != null) Params.Dispose();
			}
		}
		/// <summary>
		/// Uses the same two-pass append to the spool as the other Update methods.
		/// </summary>
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.DecryptUpdate(FContext, Buffer, Index, Size, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
		}
		/// <summary>
		/// Uses the same finish as EncryptFinal: it writes the whole spool to output, then releases
		/// the context.
		/// </summary>
		protected internal override void DecryptFinal()
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			SBUtils.TSBProgressFunc tmpPF;
			if (FWorkingThread != null)
				tmpPF = ((SBPublicKeyCrypto.TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			else
				tmpPF = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.DecryptFinal(FContext, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.DecryptFinal(FContext, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			WriteToOutput(FSpool, 0, OutLen + TmpLen);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		/// <summary>
		/// Requires the public part of an RSA key and then the signing capability. The signature
		/// bytes go to the provider here, before any data is fed to it.
		/// </summary>
		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			
			if (!(FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			
			if (!FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			
			if (!FSupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			
			
			SBUtils.__Global.SetLength(ref FSpool, 0);
			System.Object tmpObject = null;
			TElRelativeDistinguishedName Params = null;
			try {
				tmpObject = new SBRDN.TElRelativeDistinguishedName();
				Params = (SBRDN.TElRelativeDistinguishedName)tmpObject;
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().VerifyInit(RsaAlgorithm, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
			} finally {
				if (Params != null) Params.Dispose();
			}
		}
		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.VerifyUpdate(FContext, Buffer, Index, Size, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			Provider.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
		}
		/// <summary>
		/// Only the second VerifyFinal call decides the result. Its numeric status becomes the
		/// verification result, and any code other than 0, 1 or 2 counts as failure. Unlike the
		/// other Final methods, nothing from the spool is written to output.
		/// </summary>
		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			
			int TmpLen;
			int OutLen;
			byte[] tmpBuf = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider Provider = null;
			SBUtils.TSBProgressFunc tmpPF;
			if (FWorkingThread != null)
				tmpPF = ((SBPublicKeyCrypto.TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			else
				tmpPF = null;
			Provider = GetSuitableCryptoProvider();

			TmpLen = 0;
			Provider.VerifyFinal(FContext, ref tmpBuf, 0, ref TmpLen, null, null, null);
			// we don't need this buffer, just want to know the length
			OutLen = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			TSBPublicKeyVerificationResult result;
			switch (Provider.VerifyFinal(FContext, ref FSpool, OutLen, ref TmpLen, null, null, null))
			{
				case 0:
					result = TSBPublicKeyVerificationResult.pkvrSuccess;
					break;
				case 1:
					result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					break;
				case 2:
					result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					break;
				default:
					result = TSBPublicKeyVerificationResult.pkvrFailure;
					break;
			}
			// The context is released before the result is returned, so a later verify must start
			// again with VerifyInit.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			
			return result;
		}
		/// <summary>
		/// When validation passes, it returns the modulus length in bytes (Bits &gt;&gt; 3). Sign
		/// and verify throw for PKCS1 and PSS, so only SSL3 and OAEP reach the later checks for
		/// those operations. Encrypt and decrypt input may not be longer than the modulus length.
		/// When InputIsHash is set, sign input must be at least 11 bytes shorter than that length.
		/// Example: a 2048-bit key gives 256, so a 257-byte encrypt input throws and hashed sign
		/// input is capped at 245 bytes.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			switch (Operation)
			{
				case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoVerify:
				case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSign:
					switch (CryptoType)
					{
						case SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1:
						case SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS:
							throw new EElPublicKeyCryptoError("Only detached signatures are supported");
					}
					break;
			}
			if (!(KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			
			switch (Operation)
			{
				case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoEncrypt:
				case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoDecrypt:
					if (InSize > (KeyMaterial.Bits >> 3))
					{
						throw new EElPublicKeyCryptoError("Input is too long");
					}
					break;
			}
			if (
				Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSign
				&& InputIsHash
				&& InSize > (KeyMaterial.Bits >> 3) - 11
				)
			{
				throw new EElPublicKeyCryptoError("Input is too long");
			}
			return (KeyMaterial.Bits >> 3);
		}
		/// <summary>
		/// Restores the defaults: PKCS1 type, algorithm prefix on, binary encodings, an empty hash
		/// function OID and zero PSS parameters. Both capability flags start false, so each
		/// constructor must set them.
		/// </summary>
		protected internal void Reset()
		{
			FSupportsEncryption = false;
			FSupportsSigning = false;

			FInputIsHash = false;
			FUseAlgorithmPrefix = true;
			FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			FInputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FSaltSize = 0;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
		}
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}
		/// <summary>
		/// Resets the object, then picks a scheme from the OID. The plain and hash-with-RSA OIDs
		/// give PKCS1 with both operations allowed. The PSS OID gives signing only, the OAEP OID
		/// gives encryption only, and any other OID throws with its text form in the message.
		/// </summary>
		public TElRSAPublicKeyCrypto(byte[] OID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			Reset();
			
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FOID = OID;
			FSaltSize = 0;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
			
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
				 || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
				)
			{
				FSupportsSigning = true;
				FSupportsEncryption = true;
				FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			}
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS))
			{
				FSupportsSigning = true;
				FSupportsEncryption = false;
				FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS;
			}
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP))
			{
				FSupportsSigning = false;
				FSupportsEncryption = true;
				FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP;
			}
			else
			{
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
			}
			
			// FHashAlg is taken from the signature algorithm that matches the OID;
			// AdjustContextProps later sends it as the hash algorithm.
			FHashAlg = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(SBConstants.__Global.GetAlgorithmByOID(OID, false));
		}
		/// <summary>
		/// Codes in the first group give PKCS1 and look up their OID in the public-key table, or in
		/// the signature table when that lookup is empty. The PSS and OAEP codes set their OIDs
		/// directly.
		/// </summary>
		public TElRSAPublicKeyCrypto(int Alg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			Reset();
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FOID = SBUtils.__Global.EmptyBuffer;
			switch (Alg)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 7:
				case 8:
				case 9:
				case 10:
				case 13:
				case RsaAlgorithm:
					FSupportsSigning = true;
					FSupportsEncryption = true;
					FOID = SBConstants.__Global.GetOIDByPKAlgorithm(Alg);
					if (FOID == null || FOID.Length == 0)
						FOID = SBConstants.__Global.GetOIDBySigAlgorithm(Alg);
					FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
					break;
				case RsaPssAlgorithm:
					FSupportsSigning = true;
					FSupportsEncryption = false;
					FOID = SBConstants.__Global.SB_OID_RSAPSS;
					FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS;
					break;
				case RsaOaepAlgorithm:
					FSupportsSigning = false;
					FSupportsEncryption = true;
					FOID = SBConstants.__Global.SB_OID_RSAOAEP;
					FCryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP;
					break;
			}
			// An unlisted code skips every case and leaves FOID empty, so this check throws for
			// it.
			if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer))
			{
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", Alg));
			}
			
			FHashAlg = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
		}
		
		/// <summary>
		/// The cast picks the provider overload over the OID and int ones, which ends in the plain
		/// RSA encryption OID: PKCS1 with both operations allowed.
		/// </summary>
		public TElRSAPublicKeyCrypto() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		public TElRSAPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(SBConstants.__Global.SB_OID_RSAENCRYPTION, CryptoProvider) 
		{	FHashFuncOID = SBUtils.__Global.EmptyBuffer; }

		
		/// <summary>
		/// Asks the provider to unwrap the encrypted key with this object's key, passing the OID of
		/// that key's algorithm.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams)
		{
			SBCryptoProv.TElCustomCryptoKey Key;
			SBCryptoProv.TElCustomCryptoProvider Provider;
			Provider = GetSuitableCryptoProvider();
			Key = Provider.DecryptKey(EncKey, EncKeyStartIndex, EncKeySize, EncKeyAlgOID, EncKeyAlgParams, KeyMaterial.FKey,
				SBConstants.__Global.GetOIDByAlgorithm(KeyMaterial.FKey.Algorithm), SBUtils.__Global.EmptyBuffer, null, null, null);
			// Only an algorithm class of 1 or 2 becomes symmetric key material. Any other class
			// has its key released before the throw, so the unwrapped key is not left behind.
			switch (Key.CryptoProvider.GetAlgorithmClass(Key.Algorithm))
			{
				case 1:
				case 2:
					return new SBSymmetricCrypto.TElSymmetricKeyMaterial(Key, null);
				default:
					Key.CryptoProvider.ReleaseKey(ref Key);
					throw new EElPublicKeyCryptoError("Unsupported key material");
			}
		}
		
		public override SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			// Returns the shared instance, so every object of this class reports the same
			// metadata.
			return TElRSAPublicKeyCrypto.MetaClass.instance;
		}



		/// <returns>string</returns>
		protected internal static string GetDescription()
		{
			// The static shortcuts forward to the shared MetaClass instance, so no object of this
			// class is needed to call them.
			return TElRSAPublicKeyCrypto.MetaClass.instance.GetDescription();
		}
		/// <returns>string</returns>
		protected internal static string GetName()
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.GetName();
		}
		/// <summary>
		/// Function <c>TElRSAPublicKeyCrypto.IsAlgorithmSupported</c>
		/// </summary>
		/// <param name="OID">byte[]</param>
		/// <returns>bool</returns>
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}
		/// <summary>
		/// Function <c>TElRSAPublicKeyCrypto.IsAlgorithmSupported</c>
		/// </summary>
		/// <param name="Alg">int</param>
		/// <returns>bool</returns>
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
	}
}
