using System;
using System.Runtime.InteropServices;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// An elliptic-curve key (ECDSA) on a named prime curve: Curve (25101 P-256, 25102 P-384,
	/// 25103 P-521), the public point Q = (QX, QY) and the secret D. The key lives in the crypto
	/// provider (the built-in one's TElBuiltInECCryptoKey). Secrets are read as SEC1
	/// ECPrivateKey, PKCS#8 or their PEM forms and written as SEC1; public keys are the
	/// uncompressed point.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElECKeyMaterial : TElPublicKeyMaterial
	{
		const int SB_ALGORITHM_PK_ECDSA = 29701;
		/// <summary>The field type of the supported curves: a prime field.</summary>
		const int SB_EC_FLD_TYPE_FP = 24577;

		protected internal string FPassphrase = "";
		protected internal bool FPEMEncode;

		public TElECKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		public TElECKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			FKey = FProvider.CreateKey(SB_ALGORITHM_PK_ECDSA, 0, null);
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}

		/// <summary>
		/// With no provider given, the one the manager picks for ECDSA.
		/// </summary>
		public TElECKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			: this(Prov ?? ((Manager != null) ? Manager.GetSuitableProvider(SB_ALGORITHM_PK_ECDSA, 0) : null))
		{
		}

		protected internal override bool GetValid()
		{
			return FKey.IsValid;
		}

		protected internal override int GetBits()
		{
			return FKey.Bits;
		}

		protected internal override void InternalGenerate(int Bits)
		{
			FKey.Generate(Bits, null, null, null);
		}

		/// <summary>
		/// A new key pair on the curve set in Curve.
		/// </summary>
		public void Generate()
		{
			Generate(FKey.Bits);
		}

		byte[] Prop(byte[] ID)
		{
			return FKey.GetKeyProp(ID, SBUtils.__Global.EmptyBuffer) ?? SBUtils.__Global.EmptyBuffer;
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		/// <summary>
		/// Reads a SEC1 or PKCS#8 EC private key, DER or PEM (encrypted ones opened with
		/// Passphrase).
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			byte[] Data = SBUtils.__Global.CloneBuffer(Buffer, Index, Size);
			if ((Size > 0) && (Data[0] == (byte)'-'))
			{
				byte[] Decoded = null;
				int Len = 0;
				string Header = "";
				int r = SBPEM.__Global.Decode(Data, ref Decoded, FPassphrase, ref Len, ref Header);
				if (r == SBPEM.__Global.PEM_DECODE_RESULT_INVALID_PASSPHRASE)
					throw new EElPublicKeyCryptoError("Invalid passphrase");
				if (r != 0)
					throw new EElPublicKeyCryptoError("Invalid PEM data");
				Data = SBUtils.__Global.CloneBuffer(Decoded, 0, Len);
			}
			SBPKCS8.TElPKCS8PrivateKey P8 = new SBPKCS8.TElPKCS8PrivateKey();
			{
				if (P8.LoadFromBuffer(Data, 0, Data.Length, FPassphrase) == 0)
				{
					if (SBConstants.__Global.GetPKAlgorithmByOID(P8.KeyAlgorithm) != 21)
						throw new EElPublicKeyCryptoError("Unsupported algorithm");
					byte[] Params = P8.KeyAlgorithmParams;
					if ((Params != null) && (Params.Length > 2) && (Params[0] == 6))
					{
						int Curve = SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey.CurveByOID(SBUtils.__Global.CloneBuffer(Params, 2, Params.Length - 2));
						if (Curve != 0)
							this.Curve = Curve;
					}
					Data = P8.KeyMaterial;
				}
			}
			FKey.ImportSecret(Data, 0, Data.Length, null);
		}

		/// <summary>
		/// The uncompressed point; with too small a Size, only the size needed comes back in Size.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			byte[] Probe = null;
			int Needed = 0;
			FKey.ExportPublic(ref Probe, 0, ref Needed, null);
			if ((Buffer == null) || (Size < Needed))
			{
				Size = Needed;
				return;
			}
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// The SEC1 ECPrivateKey (PEM with PEMEncode, encrypted when Passphrase is set); with too
		/// small a Size, only the size needed comes back in Size.
		/// </summary>
		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			byte[] Der = null;
			int Len = 0;
			FKey.ExportSecret(ref Der, 0, ref Len, null);
			Der = new byte[Len];
			FKey.ExportSecret(ref Der, 0, ref Len, null);
			if (FPEMEncode)
			{
				byte[] Pem = null;
				int PemLen = 0;
				bool Encrypt = !string.IsNullOrEmpty(FPassphrase);
				SBPEM.__Global.Encode(Der, ref Pem, ref PemLen, "EC PRIVATE KEY", Encrypt, FPassphrase);
				Pem = new byte[PemLen];
				SBPEM.__Global.Encode(Der, ref Pem, ref PemLen, "EC PRIVATE KEY", Encrypt, FPassphrase);
				Der = SBUtils.__Global.CloneBuffer(Pem, 0, PemLen);
			}
			if ((Buffer == null) || (Size < Der.Length))
			{
				Size = Der.Length;
				return;
			}
			SBUtils.__Global.Move(Der, 0, Buffer, Index, Der.Length);
			Size = Der.Length;
		}

		/// <summary>
		/// A SEC1 ECPrivateKey of D and the point (X, Y) on Curve; with too small a Size, only the
		/// size needed comes back in Size.
		/// </summary>
		public void EncodePrivateKey(byte[] D, int DIndex, int DSize, byte[] X, int XIndex, int XSize, byte[] Y, int YIndex, int YSize, int Curve, ref byte[] Blob, int BlobIndex, ref int BlobSize)
		{
			TElECKeyMaterial Tmp = new TElECKeyMaterial(FProvider);
			try
			{
				Tmp.Curve = Curve;
				Tmp.QX = SBUtils.__Global.CloneBuffer(X, XIndex, XSize);
				Tmp.QY = SBUtils.__Global.CloneBuffer(Y, YIndex, YSize);
				Tmp.D = SBUtils.__Global.CloneBuffer(D, DIndex, DSize);
				Tmp.SaveSecret(ref Blob, BlobIndex, ref BlobSize);
			}
			finally
			{
				Tmp.Dispose();
			}
		}

		public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			if (!(Source is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material");
			TElECKeyMaterial Src = (TElECKeyMaterial)Source;
			FProvider.ReleaseKey(ref FKey);
			FKey = Src.FKey.Clone(null);
			FPassphrase = Src.FPassphrase;
			FPEMEncode = Src.FPEMEncode;
		}

		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			TElECKeyMaterial Result = new TElECKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}

		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}

		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}

		public int Curve
		{
			get { return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Prop(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE), 0); }
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, SBCryptoProvUtils.__Global.GetBufferFromInteger(value)); }
		}

		public int FieldType
		{
			get { return SB_EC_FLD_TYPE_FP; }
		}

		/// <summary>
		/// The prime of the curve's field, big-endian.
		/// </summary>
		public byte[] P
		{
			get { return SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey.Domain(Curve).Curve.Field.Characteristic.ToByteArrayUnsigned(); }
		}

		public byte[] QX
		{
			get { return Prop(SBCryptoProv.__Global.SB_KEYPROP_EC_QX); }
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, value); }
		}

		public byte[] QY
		{
			get { return Prop(SBCryptoProv.__Global.SB_KEYPROP_EC_QY); }
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, value); }
		}

		public byte[] X
		{
			get { return QX; }
			set { QX = value; }
		}

		public byte[] Y
		{
			get { return QY; }
			set { QY = value; }
		}

		/// <summary>
		/// The public point as 04 X Y (setting also takes a compressed point).
		/// </summary>
		public byte[] Q
		{
			get { return PublicKey ? SBUtils.__Global.SBConcatArrays(new byte[] { 4 }, QX, QY) : SBUtils.__Global.EmptyBuffer; }
			set { LoadPublic(value, 0, value != null ? value.Length : 0); }
		}

		public byte[] D
		{
			get { return Prop(SBCryptoProv.__Global.SB_KEYPROP_EC_D); }
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, value); }
		}

		public int HashAlgorithm
		{
			get { return SBConstants.__Global.GetAlgorithmByOID(Prop(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM), false); }
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(value)); }
		}

		public string Passphrase
		{
			get { return FPassphrase; }
			set { FPassphrase = value; }
		}

		public bool PEMEncode
		{
			get { return FPEMEncode; }
			set { FPEMEncode = value; }
		}
	}
}
