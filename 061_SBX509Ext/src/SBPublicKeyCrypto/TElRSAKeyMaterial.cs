/*
 * Wraps an RSA key held by a crypto provider (FKey) and converts it to and from byte buffers.
 * Loading unwraps PEM when IsPEM detects it. LoadSecret then tries PKCS#8 and, if that fails,
 * passes the bytes straight to the key. Saving reverses the path: it optionally wraps the key in
 * PKCS#8 and then in PEM. FKeyFormat and FStoreFormat, set during loading, decide how SaveSecret
 * wraps the key, while the PSS and OAEP settings are stored as properties on FKey and encoded
 * through the MetaClass singleton.
 */
using System;
using SBUtils;
using SBPublicKeyCrypto;
using SBConstants;
using SBRSA;
using SBASN1;
using SBCryptoProv;
using SBPKCS8;
using SBPEM;
using SBMath;
using SBCustomCrypto;
using SBASN1Tree;

namespace SBPublicKeyCrypto
{
/// <summary>
/// Represents an RSA key pair.
/// </summary>
/// <remarks>
/// The TElRSAKeyMaterial class is used to load and save rsa keypairs, and optionally to generate them.
/// This class also accepts PEM encoded keypairs in PKCS#8, RFC3280, and raw binary formats.
///</remarks>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public partial class TElRSAKeyMaterial : SBPublicKeyCrypto.TElPublicKeyMaterial
{
	/// <summary>
	/// Selects the PKCS#8 algorithm identifier SaveSecret writes (plain, PSS or OAEP); LoadSecret
	/// sets it from the identifier it reads.
	/// </summary>
	protected internal TSBRSAKeyFormat FKeyFormat;
	/// <summary>
	/// Used both to decrypt PEM or PKCS#8 input and to protect output; Reset leaves it untouched,
	/// so it must be set before a Load method is called.
	/// </summary>
	protected internal string FPassphrase;
	/// <summary>
	/// When true, SavePublic and SaveSecret wrap their output in PEM armor; Reset clears it, so
	/// every load turns it off.
	/// </summary>
	protected internal bool FPEMEncode;
	/// <summary>
	/// Returns the format fields to raw PKCS#1 before each load so settings from a previous key do
	/// not carry into the next one; the passphrase is kept.
	/// </summary>
	protected internal void Reset()
	{
		FPEMEncode = false;
		FKeyFormat = SBPublicKeyCrypto.TSBRSAKeyFormat.rsaPKCS1;
		FStoreFormat = SBPublicKeyCrypto.TSBKeyStoreFormat.ksfRaw;
	}

	/// <summary>
	/// The RSA components are read from the provider key on every call rather than cached, so they
	/// always reflect the key's current contents.
	/// </summary>
	protected internal byte[] GetM()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, null);
	}

	protected internal byte[] GetE()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, null);
	}

	protected internal byte[] GetD()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D, null);
	}

	protected internal override bool GetValid()
	{
		return FKey.IsValid;
	}

	protected internal override int GetBits()
	{
		return FKey.Bits;
	}

	/// <summary>
	/// While FBusy is set this setter, like all the setters below, returns without storing
	/// anything, so a value assigned during a background operation is lost.
	/// </summary>
	protected internal void SetPassphrase(string Value)
	{
		if (FBusy)
			return;
		FPassphrase = Value;
	}

	protected internal void SetPEMEncode(bool Value)
	{
		if (FBusy)
			return;
		FPEMEncode = Value;
	}

	/// <summary>
	/// The label is stored on FKey as bytes and GetStrLabel converts it back, so it lives with the
	/// key rather than in a field of this object.
	/// </summary>
	protected internal void SetStrLabel(string Value)
	{
		if (FBusy)
			return;
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, SBUtils.__Global.BytesOfString(Value));
	}

	protected internal void SetSaltSize(int Value)
	{
		if (FBusy)
			return;
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
	}

	/// <summary>
	/// The algorithm code is stored on the key as an OID and mapped back to a code by
	/// GetMGFAlgorithm.
	/// </summary>
	protected internal void SetMGFAlgorithm(int Value)
	{
		if (FBusy)
			return;
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, SBConstants.__Global.GetOIDByAlgorithm(Value));
	}

	protected internal void SetTrailerField(int Value)
	{
		if (FBusy)
			return;
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
	}

	protected internal void SetHashAlgorithm(int Value)
	{
		if (FBusy)
			return;
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(Value));
	}

	protected internal void SetRawPublicKey(bool Value)
	{
		if (FBusy)
			return;
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
	}

	protected internal string GetStrLabel()
	{
		return SBUtils.__Global.StringOfBytes(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, null));
	}

	/// <summary>
	/// 0 is the fallback value passed to GetIntegerPropFromBuffer, as it is for the trailer field
	/// below.
	/// </summary>
	protected internal int GetSaltSize()
	{
		return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, null), 0);
	}

	protected internal int GetMGFAlgorithm()
	{
		return SBConstants.__Global.GetAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, null), false);
	}

	protected internal int GetTrailerField()
	{
		return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, null), 0);
	}

	protected internal int GetHashAlgorithm()
	{
		return SBConstants.__Global.GetHashAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null));
	}

	protected internal bool GetRawPublicKey()
	{
		return SBCryptoProvUtils.__Global.GetBoolFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY, null), false);
	}

	/// <summary>
	/// Progress is reported only when generation runs on a working thread; a direct call passes no
	/// callback.
	/// </summary>
	protected internal override void InternalGenerate(int Bits)
	{
		FKey.Generate(Bits, null, FWorkingThread != null ? new SBUtils.TSBProgressFunc((FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler) : null, null);
	}

	protected override void Dispose(bool Disposing)
	{
		base.Dispose(Disposing);
	}

	/// <summary>
	/// Passes a null provider to the main constructor; the base constructor determines what
	/// FProvider then holds.
	/// </summary>
	public TElRSAKeyMaterial() : this((SBCryptoProv.TElCustomCryptoProvider)null)
	{
	}

	public TElRSAKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
	{
		Reset();
		// The key is created through the provider before the remaining fields are set; the two
		// format assignments repeat what Reset already did.
		FKey = FProvider.CreateKey(29697, 0, null);
		FPassphrase = "";
		FKeyFormat = SBPublicKeyCrypto.TSBRSAKeyFormat.rsaPKCS1;
		FStoreFormat = SBPublicKeyCrypto.TSBKeyStoreFormat.ksfRaw;
	}

	/// <summary>
	/// Copies the settings and then swaps the key. The current key is released through the current
	/// provider, the source key is cloned by its own provider, and only then is FProvider switched
	/// to the source's provider. Any other key-material type throws.
	/// </summary>
	public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
	{
		if (!(Source is TElRSAKeyMaterial))
			throw new EElPublicKeyCryptoError("Invalid key material type");
		FPassphrase = (Source as TElRSAKeyMaterial).FPassphrase;
		FPEMEncode = (Source as TElRSAKeyMaterial).FPEMEncode;
		FKeyFormat = (Source as TElRSAKeyMaterial).FKeyFormat;
		FStoreFormat = (Source as TElRSAKeyMaterial).FStoreFormat;
		FProvider.ReleaseKey(ref FKey);
		FKey = (Source as TElRSAKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElRSAKeyMaterial).FKey);
		FProvider = (Source as TElRSAKeyMaterial).FProvider;
	}

	public override void LoadPublic(byte[] Buffer, int Start, int Size)
	{
		byte[] res = null;
		int sz = 0;
		string label = null;
		// Reset turns PEMEncode off and restores the PKCS#1 and raw formats, so a later save uses
		// those unless the caller changes them.
		Reset();
		if (IsPEM(Buffer, Start, Size))
		{
			sz = 0;
			byte[] tmpBuf = null;
			SBUtils.__Global.SetLength(ref tmpBuf, Size);
			SBUtils.__Global.Move(Buffer, Start, tmpBuf, 0, Size);
			// PEM decoding runs twice. The first call, with no output buffer, only reports the
			// decoded size in sz; res is then sized to that and the second call fills it. Only the
			// second call's result is checked.
			SBPEM.__Global.Decode(tmpBuf, ref res, FPassphrase, ref sz, ref label);
			SBUtils.__Global.SetLength(ref res, sz);
			if (0 != SBPEM.__Global.Decode(tmpBuf, ref res, FPassphrase, ref sz, ref label))
				throw new EElPublicKeyCryptoError("Invalid PEM data");
		}
		else
		{
			// Non-PEM input is copied unchanged, and FKey.ImportPublic decides whether the bytes
			// form a usable public key.
			SBUtils.__Global.SetLength(ref res, Size);
			SBUtils.__Global.Move(Buffer, Start, res, 0, Size);
			sz = Size;
		}
		FKey.ImportPublic(res, 0, sz, null);
	}

	/// <summary>
	/// Builds an encoded public key from a bare modulus and exponent using the rsaEncryption OID,
	/// then loads it through the buffer overload, which also resets the format fields.
	/// </summary>
	public void LoadPublic(byte[] Modulus, int ModulusStartIndex, int ModulusSize, byte[] Exponent, int ExponentStartIndex, int ExponentSize)
	{
		int sz = default(int);
		byte[] blob = null;
		sz = 0;
		// With sz at 0 the encoder only reports the needed length; blob is grown to it and the
		// same inputs are encoded again to fill it.
		SBRSA.__Global.EncodePublicKey(SBUtils.__Global.CloneBuffer(Modulus, ModulusStartIndex, ModulusSize), SBUtils.__Global.CloneBuffer(Exponent, ExponentStartIndex, ExponentSize), SBConstants.__Global.SB_OID_RSAENCRYPTION, ref blob, ref sz, false);
		SBUtils.__Global.SetLength(ref blob, sz);
		SBRSA.__Global.EncodePublicKey(SBUtils.__Global.CloneBuffer(Modulus, ModulusStartIndex, ModulusSize), SBUtils.__Global.CloneBuffer(Exponent, ExponentStartIndex, ExponentSize), SBConstants.__Global.SB_OID_RSAENCRYPTION, ref blob, ref sz, false);
		LoadPublic(blob, 0, sz);
	}

	/// <summary>
	/// Accepts PEM or binary input. The decoded or copied bytes are tried first as PKCS#8, possibly
	/// encrypted with FPassphrase. If that parse fails for any reason other than a wrong
	/// passphrase, the bytes are imported as a raw private key.
	/// </summary>
	public override void LoadSecret(byte[] Buffer, int Start, int Size)
	{
		byte[] res = null;
		byte[] tmpBuf = null;
		string label = null;
		int sz = 0;
		int r = 0;
		int hashAlgorithm = 0;
		int saltSize = 0;
		int mgf = 0;
		int mgfHashAlgorithm = 0;
		int trailerField = 0;
		string strLabel = null;
		Reset();
		FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
		FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		if (IsPEM(Buffer, Start, Size))
		{
			sz = 0;
			SBUtils.__Global.SetLength(ref tmpBuf, Size);
			SBUtils.__Global.Move(Buffer, Start, tmpBuf, 0, Size);
			SBPEM.__Global.Decode(tmpBuf, ref res, FPassphrase, ref sz, ref label);
			SBUtils.__Global.SetLength(ref res, sz);
			r = SBPEM.__Global.Decode(tmpBuf, ref res, FPassphrase, ref sz, ref label);
			switch (r)
			{
				case 0:
					break;
				// Decoder code 7426 is reported as a wrong passphrase, and any other nonzero code
				// as malformed PEM.
				case 7426:
					throw new EElPublicKeyCryptoError("Invalid passphrase");
				default:
					throw new EElPublicKeyCryptoError("Invalid PEM data");
			}
		}
		else
		{
			SBUtils.__Global.SetLength(ref res, Size);
			SBUtils.__Global.Move(Buffer, Start, res, 0, Size);
			sz = Size;
		}
		SBPKCS8.TElPKCS8PrivateKey t = default(SBPKCS8.TElPKCS8PrivateKey);
		t = new SBPKCS8.TElPKCS8PrivateKey();
		try
		{
			// On success only the inner key material from the PKCS#8 envelope reaches FKey; res
			// and sz are reused to hold it.
			r = t.LoadFromBuffer(res, 0, sz, FPassphrase);
			if (r == 0)
			{
				// Only algorithm codes 0, 11 and 12 are accepted: 11 leads into the PSS branch, 12
				// into the OAEP branch, and 0 keeps PKCS#1.
				r = SBConstants.__Global.GetPKAlgorithmByOID(t.KeyAlgorithm);
				if (r != 0 && r != 11 && r != 12)
					throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
				sz = t.KeyMaterial != null ? t.KeyMaterial.Length : 0;
				SBUtils.__Global.SetLength(ref res, sz);
				SBUtils.__Global.Move(t.KeyMaterial, 0, res, 0, sz);
				FKey.ImportSecret(res, 0, sz, null);
				if (r == 11)
				{
					(GetMetaClass() as TElRSAKeyMaterial.MetaClass).ReadPSSParams(t.KeyAlgorithmParams, 0, t.KeyAlgorithmParams != null ? t.KeyAlgorithmParams.Length : 0, ref hashAlgorithm, ref saltSize, ref mgf, ref mgfHashAlgorithm, ref trailerField);
					this.SaltSize = saltSize;
					this.HashAlgorithm = hashAlgorithm;
					FKeyFormat = TSBRSAKeyFormat.rsaPSS;
				}
				else if (r == 12)
				{
					(GetMetaClass() as TElRSAKeyMaterial.MetaClass).ReadOAEPParams(t.KeyAlgorithmParams, 0, t.KeyAlgorithmParams != null ? t.KeyAlgorithmParams.Length : 0, ref hashAlgorithm, ref mgfHashAlgorithm, ref strLabel);
					this.StrLabel = strLabel;
					this.HashAlgorithm = hashAlgorithm;
					FKeyFormat = TSBRSAKeyFormat.rsaOAEP;
				}
				// Marking the store format as PKCS#8 makes SaveSecret wrap the key the same way
				// again.
				FStoreFormat = TSBKeyStoreFormat.ksfPKCS8;
				return;
			}
			else if (r == 8964)
				throw new EElPublicKeyCryptoError("Invalid passphrase");
		}
		finally
		{
			// The PKCS#8 object is freed on every path, including the early return above.
			object tempObj = t;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			t = tempObj as SBPKCS8.TElPKCS8PrivateKey;
		}
		// Raw fallback: the bytes go to FKey as they are, and ImportSecret decides whether they
		// form a usable key.
		FKey.ImportSecret(res, 0, sz, null);
	}

	/// <summary>
	/// Uses a size-query protocol. Size 0 returns the required length without writing anything, and
	/// a positive Size smaller than that throws. Otherwise the bytes are written at Buffer[Start]
	/// and Size becomes the number of bytes written; the caller's Buffer must hold Start plus that
	/// length.
	/// </summary>
	public override void SavePublic(ref byte[] Buffer, int Start, ref int Size)
	{
		int sz = 0;
		byte[] tmp = null;
		// Export runs twice, first without a buffer to learn the size and then into a buffer of
		// that size, which is trimmed to the length actually exported.
		FKey.ExportPublic(ref tmp, 0, ref sz, null);
		byte[] res = null;
		SBUtils.__Global.SetLength(ref res, sz);
		FKey.ExportPublic(ref res, 0, ref sz, null);
		SBUtils.__Global.SetLength(ref res, sz);
		if (PEMEncode)
		{
			sz = 0;
			// The PEM length is measured first; when it fits, tmp is grown to the caller's Size
			// and the second Encode writes the real length back into Size.
			SBPEM.__Global.Encode(res, ref tmp, ref sz, "PUBLIC KEY", false, "");
			if (sz <= Size)
			{
				SBUtils.__Global.SetLength(ref tmp, Size);
				if (!SBPEM.__Global.Encode(res, ref tmp, ref Size, "PUBLIC KEY", false, ""))
					throw new EElPublicKeyCryptoError("PEM write error");
				SBUtils.__Global.Move(tmp, 0, Buffer, Start, Size);
			}
			else
				if (Size == 0)
					Size = sz;
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
		}
		else
			if (Size == 0)
				Size = res != null ? res.Length : 0;
			else
				if (Size < (res != null ? res.Length : 0))
					throw new EElPublicKeyCryptoError("Output buffer is too small");
				else
				{
					Size = res != null ? res.Length : 0;
					SBUtils.__Global.Move(res, 0, Buffer, Start, Size);
				}
	}

	/// <summary>
	/// Uses the same size protocol as SavePublic. The exported secret key is wrapped in PKCS#8 only
	/// when the store format says so, then optionally PEM-armored, and the PEM is encrypted only
	/// when the passphrase is nonempty.
	/// </summary>
	public override void SaveSecret(ref byte[] Buffer, int Start, ref int Size)
	{
		int sz = 0;
		bool enc = false;
		byte[] tmp = null;
		FKey.ExportSecret(ref tmp, 0, ref sz, null);
		byte[] res = null;
		SBUtils.__Global.SetLength(ref res, sz);
		FKey.ExportSecret(ref res, 0, ref sz, null);
		SBUtils.__Global.SetLength(ref res, sz);
		if (FStoreFormat == TSBKeyStoreFormat.ksfPKCS8)
		{
			SBPKCS8.TElPKCS8PrivateKey t = new SBPKCS8.TElPKCS8PrivateKey();
			t.UseNewFeatures = true;
			// The envelope's symmetric algorithm is fixed to code 28675; the passphrase reaches
			// SaveToBuffer separately.
			t.SymmetricAlgorithm = 28675;
			t.KeyMaterial = res;
			if (FKeyFormat == TSBRSAKeyFormat.rsaOAEP)
			{
				t.KeyAlgorithm = SBConstants.__Global.SB_OID_RSAOAEP.Data;
				t.KeyAlgorithmParams = (GetMetaClass() as TElRSAKeyMaterial.MetaClass).WriteOAEPParams(HashAlgorithm, HashAlgorithm, StrLabel);
			}
			else if (FKeyFormat == TSBRSAKeyFormat.rsaPSS)
			{
				t.KeyAlgorithm = SBConstants.__Global.SB_OID_RSAPSS.Data;
				// MGF code 513 and trailer 1 are the values WritePSSParams requires and leaves out
				// respectively, so only the key's hash and salt size end up encoded.
				t.KeyAlgorithmParams = (GetMetaClass() as TElRSAKeyMaterial.MetaClass).WritePSSParams(HashAlgorithm, SaltSize, 513, 1);
			}
			else
			{
				t.KeyAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION.Data;
				// Plain RSA gets an explicit ASN.1 NULL as its parameters.
				t.KeyAlgorithmParams = SBASN1.__Global.WriteNULL();
			}
			sz = 0;
			// Two passes again: the first call with sz at 0 reports the envelope size, res is
			// resized to it, and the second writes the envelope, which replaces the raw key for
			// the PEM and copy steps below.
			t.SaveToBuffer(res, 0, ref sz, FPassphrase, false);
			SBUtils.__Global.SetLength(ref res, sz);
			t.SaveToBuffer(res, 0, ref sz, FPassphrase, false);
		}
		if (PEMEncode)
		{
			sz = 0;
			// A null passphrase counts as empty, so it leaves PEM encryption off.
			enc = (FPassphrase != null ? FPassphrase.Length : 0) > 0;
			SBPEM.__Global.Encode(res, ref tmp, ref sz, "RSA PRIVATE KEY", enc, FPassphrase);
			if (sz <= Size)
			{
				SBUtils.__Global.SetLength(ref tmp, Size);
				if (!SBPEM.__Global.Encode(res, ref tmp, ref Size, "RSA PRIVATE KEY", enc, FPassphrase))
					throw new EElPublicKeyCryptoError("PEM write error");
				SBUtils.__Global.Move(tmp, 0, Buffer, Start, Size);
			}
			else
				if (Size == 0)
					Size = sz;
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
		}
		else
			if (Size == 0)
				Size = res != null ? res.Length : 0;
			else
				if (Size < (res != null ? res.Length : 0))
					throw new EElPublicKeyCryptoError("Output buffer is too small");
				else
				{
					Size = res != null ? res.Length : 0;
					SBUtils.__Global.Move(res, 0, Buffer, Start, Size);
				}
	}

	/// <summary>
	/// Encodes the eight RSA components into one private key blob. OutSize gives the capacity of
	/// the temporary buffer on entry and is updated by the encoder, and bytes are copied to
	/// OutBuffer at OutIndex only on success.
	/// </summary>
	public bool EncodePrivateKey(byte[] N, int NIndex, int NSize, byte[] E, int EIndex, int ESize, byte[] D, int DIndex, int DSize, byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] DP, int DPIndex, int DPSize, byte[] DQ, int DQIndex, int DQSize, byte[] QInv, int QInvIndex, int QInvSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		byte[] n = SBUtils.__Global.Copy(N, NIndex, NSize);
		byte[] e = SBUtils.__Global.Copy(E, EIndex, ESize);
		byte[] d = SBUtils.__Global.Copy(D, DIndex, DSize);
		byte[] p = SBUtils.__Global.Copy(P, PIndex, PSize);
		byte[] q = SBUtils.__Global.Copy(Q, QIndex, QSize);
		byte[] dp = SBUtils.__Global.Copy(DP, DPIndex, DPSize);
		byte[] dq = SBUtils.__Global.Copy(DQ, DQIndex, DQSize);
		byte[] qinv = SBUtils.__Global.Copy(QInv, QInvIndex, QInvSize);
		byte[] TmpBuffer = null;
		SBUtils.__Global.SetLength(ref TmpBuffer, OutSize);
		if (SBRSA.__Global.EncodePrivateKey(n, e, d, p, q, dp, dq, qinv, ref TmpBuffer, ref OutSize))
		{
			SBUtils.__Global.Move(TmpBuffer, 0, OutBuffer, OutIndex, OutSize);
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// Derives the CRT values from d, p and q and passes everything to the full overload. Example:
	/// p 11, q 13 and d 103 give dp = 103 mod 10 = 3 and dq = 103 mod 12 = 7.
	/// </summary>
	public bool EncodePrivateKey(byte[] N, int NIndex, int NSize, byte[] E, int EIndex, int ESize, byte[] D, int DIndex, int DSize, byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
	{
		SBMath.TLInt dInt;
		SBMath.__Global.LCreate(out dInt);
		SBMath.TLInt pInt;
		SBMath.__Global.LCreate(out pInt);
		SBMath.TLInt qInt;
		SBMath.__Global.LCreate(out qInt);
		SBMath.TLInt dpInt;
		SBMath.__Global.LCreate(out dpInt);
		SBMath.TLInt dqInt;
		SBMath.__Global.LCreate(out dqInt);
		SBMath.TLInt qinvInt;
		SBMath.__Global.LCreate(out qinvInt);
		SBMath.TLInt gcdInt;
		SBMath.__Global.LCreate(out gcdInt);
		byte[] dmp1 = null;
		byte[] dmq1 = null;
		byte[] iqmp = null;
		try
		{
			SBUtils.__Global.PointerToLInt(ref dInt, D, DIndex, DSize);
			SBUtils.__Global.PointerToLInt(ref pInt, P, PIndex, PSize);
			SBUtils.__Global.PointerToLInt(ref qInt, Q, QIndex, QSize);
			// The GCD step needs the original p and q, so it must run before they are decremented;
			// its second output becomes the QInv coefficient.
			SBMath.__Global.LGCD(qInt, pInt, ref gcdInt, ref qinvInt);
			// p and q are decremented in place to p-1 and q-1, so the modulo steps below produce d
			// mod (p-1) and d mod (q-1).
			SBMath.__Global.LDec(ref pInt);
			SBMath.__Global.LDec(ref qInt);
			SBMath.__Global.LModEx(dInt, pInt, ref dpInt);
			SBMath.__Global.LModEx(dInt, qInt, ref dqInt);
			// The buffers are sized at four bytes per unit of each integer's Length; LIntToPointer
			// receives the sizes by reference, and the updated sizes are what gets passed on.
			int dmp1Size = dpInt.Length * 4;
			int dmq1Size = dqInt.Length * 4;
			int iqmpSize = qinvInt.Length * 4;
			SBUtils.__Global.SetLength(ref dmp1, dmp1Size);
			SBUtils.__Global.SetLength(ref dmq1, dmq1Size);
			SBUtils.__Global.SetLength(ref iqmp, iqmpSize);
			SBUtils.__Global.LIntToPointer(dpInt, ref dmp1, ref dmp1Size);
			SBUtils.__Global.LIntToPointer(dqInt, ref dmq1, ref dmq1Size);
			SBUtils.__Global.LIntToPointer(qinvInt, ref iqmp, ref iqmpSize);
			return EncodePrivateKey(N, NIndex, NSize, E, EIndex, ESize, D, DIndex, DSize, P, PIndex, PSize, Q, QIndex, QSize, dmp1, 0, dmp1Size, dmq1, 0, dmq1Size, iqmp, 0, iqmpSize, ref OutBuffer, OutIndex, ref OutSize);
		}
		finally
		{
			// All seven big integers are destroyed even when encoding throws.
			SBMath.__Global.LDestroy(ref dInt);
			SBMath.__Global.LDestroy(ref pInt);
			SBMath.__Global.LDestroy(ref qInt);
			SBMath.__Global.LDestroy(ref dpInt);
			SBMath.__Global.LDestroy(ref dqInt);
			SBMath.__Global.LDestroy(ref qinvInt);
			SBMath.__Global.LDestroy(ref gcdInt);
		}
	}

	/// <summary>
	/// Each output size is both the capacity on entry and the decoded length on return. The
	/// temporary buffers are sized from those capacities, and the caller's arrays are written at
	/// their indexes only when decoding succeeds.
	/// </summary>
	public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] N, int NIndex, ref int NSize, ref byte[] E, int EIndex, ref int ESize, ref byte[] D, int DIndex, ref int DSize, ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] DP, int DPIndex, ref int DPSize, ref byte[] DQ, int DQIndex, ref int DQSize, ref byte[] QInv, int QInvIndex, ref int QInvSize)
	{
		byte[] n = null;
		byte[] e = null;
		byte[] d = null;
		byte[] p = null;
		byte[] q = null;
		byte[] dp = null;
		byte[] dq = null;
		byte[] qinv = null;
		byte[] blob = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
		SBUtils.__Global.SetLength(ref n, NSize);
		SBUtils.__Global.SetLength(ref e, ESize);
		SBUtils.__Global.SetLength(ref d, DSize);
		SBUtils.__Global.SetLength(ref p, PSize);
		SBUtils.__Global.SetLength(ref q, QSize);
		SBUtils.__Global.SetLength(ref dp, DPSize);
		SBUtils.__Global.SetLength(ref dq, DQSize);
		SBUtils.__Global.SetLength(ref qinv, QInvSize);
		if (SBRSA.__Global.DecodePrivateKey(blob, ref n, ref NSize, ref e, ref ESize, ref d, ref DSize, ref p, ref PSize, ref q, ref QSize, ref dp, ref DPSize, ref dq, ref DQSize, ref qinv, ref QInvSize))
		{
			SBUtils.__Global.Move(n, 0, N, NIndex, NSize);
			SBUtils.__Global.Move(e, 0, E, EIndex, ESize);
			SBUtils.__Global.Move(d, 0, D, DIndex, DSize);
			SBUtils.__Global.Move(p, 0, P, PIndex, PSize);
			SBUtils.__Global.Move(q, 0, Q, QIndex, QSize);
			SBUtils.__Global.Move(dp, 0, DP, DPIndex, DPSize);
			SBUtils.__Global.Move(dq, 0, DQ, DQIndex, DQSize);
			SBUtils.__Global.Move(qinv, 0, QInv, QInvIndex, QInvSize);
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// The copy uses the same provider and gets its own key from Assign, which obtains it through
	/// the provider's CloneKey.
	/// </summary>
	public override SBCustomCrypto.TElKeyMaterial Clone()
	{
		SBCustomCrypto.TElKeyMaterial res = new TElRSAKeyMaterial(FProvider);
		res.Assign(this);
		return res;
	}

	public override void ClearSecret()
	{
		FKey.ClearSecret();
	}

	public override void ClearPublic()
	{
		FKey.ClearPublic();
	}

	public override TElPublicKeyMaterial.MetaClass GetMetaClass()
	{
		return TElRSAKeyMaterial.MetaClass.instance;
	}

	/// <summary>
	/// These static helpers forward to the MetaClass singleton so the ASN.1 parameter code can be
	/// called without an instance.
	/// </summary>
	public static bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
	{
		return TElRSAKeyMaterial.MetaClass.instance.ReadOAEPParams(InBuffer, InBufferStart, InBufferSize, ref HashAlgorithm, ref MGFHashAlgorithm, ref StrLabel);
	}

	public static byte[] WriteOAEPParams(int HashAlgorithm, int MGFHashAlgorithm, string StrLabel)
	{
		return TElRSAKeyMaterial.MetaClass.instance.WriteOAEPParams(HashAlgorithm, MGFHashAlgorithm, StrLabel);
	}

	public static bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize, ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
	{
		return TElRSAKeyMaterial.MetaClass.instance.ReadPSSParams(InBuffer, InBufferStart, InBufferSize, ref HashAlgorithm, ref SaltSize, ref MGF, ref MGFHashAlgorithm, ref TrailerField);
	}

	public static byte[] WritePSSParams(int HashAlgorithm, int SaltSize, int MGFAlgorithm, int TrailerField)
	{
		return TElRSAKeyMaterial.MetaClass.instance.WritePSSParams(HashAlgorithm, SaltSize, MGFAlgorithm, TrailerField);
	}

	public TSBRSAKeyFormat KeyFormat
	{
		get { return FKeyFormat; }
		set { FKeyFormat = value; }
	}

	public string Passphrase
	{
		get { return FPassphrase; }
		set { SetPassphrase(value); }
	}

	public bool PEMEncode
	{
		get { return FPEMEncode; }
		set { SetPEMEncode(value); }
	}

	/// <summary>
	/// StrLabel, SaltSize, MGFAlgorithm, TrailerField, HashAlgorithm and RawPublicKey are stored as
	/// properties on FKey, not in fields of this object.
	/// </summary>
	public string StrLabel
	{
		get { return GetStrLabel(); }
		set { SetStrLabel(value); }
	}

	public int SaltSize
	{
		get { return GetSaltSize(); }
		set { SetSaltSize(value); }
	}

	public int MGFAlgorithm
	{
		get { return GetMGFAlgorithm(); }
		set { SetMGFAlgorithm(value); }
	}

	public int TrailerField
	{
		get { return GetTrailerField(); }
		set { SetTrailerField(value); }
	}

	public int HashAlgorithm
	{
		get { return GetHashAlgorithm(); }
		set { SetHashAlgorithm(value); }
	}

	public bool RawPublicKey
	{
		get { return GetRawPublicKey(); }
		set { SetRawPublicKey(value); }
	}

	/// <summary>
	/// Each read fetches a fresh value from FKey.
	/// </summary>
	public byte[] PublicModulus
	{
		get { return GetM(); }
	}

	public byte[] PublicExponent
	{
		get { return GetE(); }
	}

	public byte[] PrivateExponent
	{
		get { return GetD(); }
	}
}
} // namespace
