/*
 * Wraps a provider-created DSA key as public key material, keeping the domain parameters P, Q, G
 * and the public and secret values Y and X as properties of FKey. Generate runs generation
 * directly and BeginGenerate hands it to a worker thread; both paths end in InternalGenerate,
 * which passes the Q size to the provider. LoadSecret accepts raw or PEM input, SaveSecret writes
 * raw or PKCS#8 form with optional PEM wrapping, and SavePublic writes Y as an ASN.1 INTEGER.
 * While FBusy is set, Generate, BeginGenerate and the passphrase, PEM and strict-validation
 * setters return without effect.
 */
using System;
using System.Runtime.InteropServices;
using SBPublicKeyCrypto;
using SBUtils;
using SBCustomCrypto;
using SBConstants;
using SBPKCS8;
using SBDSA;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBPEM;

namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDSAKeyMaterial : TElPublicKeyMaterial
	{
		
		/// <summary>
		/// Set to dsaFIPS by the constructor, Reset and LoadSecret, and copied from the source by
		/// Assign.
		/// </summary>
		protected internal TSBDSAKeyFormat FKeyFormat;
		
		/// <summary>
		/// Used to decrypt PEM input in LoadSecret and to protect PKCS#8 and PEM output in
		/// SaveSecret; the constructor makes it empty, which turns PEM encryption off.
		/// </summary>
		protected internal string FPassphrase;
		protected internal bool FPEMEncode;

		/// <summary>
		/// Restores the export defaults: no PEM wrapping, FIPS format and raw storage; passphrase
		/// and key contents stay as they are.
		/// </summary>
		protected internal void Reset()
		{
			FPEMEncode = false;
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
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
		/// Reads the Q size property from the provider key, passing 0 as the default value.
		/// </summary>
		protected internal int GetQBits()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(
				FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, null), 0);
		}

		/// <summary>
		/// The key stores the hash algorithm as an OID; this converts it to an algorithm constant,
		/// and SetHashAlgorithm converts the other way.
		/// </summary>
		protected internal int GetHashAlgorithm()
		{
			return SBConstants.__Global.GetAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null), 
				false);
		}

		protected internal void SetHashAlgorithm(int Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM,
				SBConstants.__Global.GetOIDByHashAlgorithm(Value));
		}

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

		protected internal void SetStrictKeyValidation(bool Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, 
				SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}

		protected internal bool GetStrictKeyValidation()
		{
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer(
				FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, null), false);
		}

		protected internal byte[] GetP()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
		}

		protected internal byte[] GetQ()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
		}

		protected internal byte[] GetG()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
		}

		protected internal byte[] GetX()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
		}

		protected internal byte[] GetY()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
		}

		protected internal override void InternalGenerate(int Bits)
		{
			InternalGenerate(Bits, 0);
		}

		/// <summary>
		/// Progress is reported only when a worker thread started by BeginGenerate exists; a direct
		/// Generate call passes no callback. QBits reaches the provider as a property in a
		/// temporary RDN list, so the single-argument overload passes 0.
		/// </summary>
		protected internal virtual void InternalGenerate(int PBits, int QBits)
		{
			TElRelativeDistinguishedName aRDN;
			SBUtils.TSBProgressFunc APF;
			if (FWorkingThread != null)
				APF =  ((TElPublicKeyMaterialWorkingThread)FWorkingThread).ProgressHandler;
			else
				APF = null;
			aRDN = new TElRelativeDistinguishedName();
			try
			{
				aRDN.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, SBCryptoProvUtils.__Global.GetBufferFromInteger(QBits), (byte)0);
				FKey.Generate(PBits, aRDN, APF, null);
			}
			finally
			{
				// Frees the temporary list even when generation throws.
				object aRDNObj = aRDN;
				SBUtils.__Global.FreeAndNil(ref aRDNObj);
				aRDN = aRDNObj as TElRelativeDistinguishedName;
			}
		}

		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		/// <summary>
		/// A null provider goes to the base constructor, which must leave FProvider set, because
		/// the other constructor calls CreateKey on it.
		/// </summary>
		public TElDSAKeyMaterial() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		public TElDSAKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			FKey = FProvider.CreateKey(29698, 0, null);
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			// Strict validation starts off, and the empty passphrase means saved output is not
			// encrypted until one is set.
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(false));
			FPassphrase = "";
		}

		

		/// <summary>
		/// Accepts only another DSA key material and throws otherwise. The current key is released
		/// before the source key is cloned through the source key's own provider.
		/// </summary>
		public override void Assign(TElKeyMaterial Source)
		{
			if (!(Source is TElDSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			FKeyFormat = ((TElDSAKeyMaterial)Source).FKeyFormat;
			FPassphrase = ((TElDSAKeyMaterial)Source).FPassphrase;
			FPEMEncode = ((TElDSAKeyMaterial)Source).FPEMEncode;
			FProvider.ReleaseKey(ref FKey);
			FKey = ((TElDSAKeyMaterial)Source).FKey.CryptoProvider.CloneKey(((TElDSAKeyMaterial)Source).FKey);
		}

		public override void Generate(int Bits)
		{
			if (FBusy)
				return;
			InternalGenerate(Bits);
		}

		public virtual void Generate(int PBits, int QBits)
		{
			if (FBusy)
				return;
			InternalGenerate(PBits, QBits);
		}

		/// <summary>
		/// Returns at once; the outcome is reported through FAsyncOperationFinished and
		/// FAsyncOperationSucceeded, which are cleared before the thread starts. The thread frees
		/// itself on termination.
		/// </summary>
		public virtual void BeginGenerate(int PBits, int QBits)
		{
			if (FBusy)
				return;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FBusy = true;
			FWorkingThread = new TElPublicKeyMaterialWorkingThread(this);
			((TElPublicKeyMaterialWorkingThread)FWorkingThread).Bits = PBits;
			((TElPublicKeyMaterialWorkingThread)FWorkingThread).QBits = QBits;
			FWorkingThread.FreeOnTerminate = true;
			FWorkingThread.Resume();
		}

		/// <summary>
		/// Reset runs first, so the format and PEM flags revert to their defaults. PEM input is
		/// decoded with the current passphrase, other input is copied as it is, and the result is
		/// imported into FKey.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			byte[] ABuf = null;
			byte[] ABuf1 = null;
			int len;
			string s = null;
			Reset();
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
			if (IsPEM(Buffer, Index, Size))
			{
				len = 0;
				SBUtils.__Global.SetLength(ref ABuf1, Size);
				SBUtils.__Global.Move(Buffer, Index, ABuf1, 0, Size);
				// The result of this first call is ignored; the len it reports sizes ABuf before
				// the second call decodes into it.
				SBPEM.__Global.Decode(ABuf1, ref ABuf, FPassphrase, ref len, ref s);
				SBUtils.__Global.SetLength(ref ABuf, len);
				// Only result 0 continues to the import; 7426 raises the passphrase error and any
				// other code raises the PEM data error.
				switch(SBPEM.__Global.Decode(ABuf1, ref ABuf, FPassphrase, ref len, ref s))
				{
					case 7426:
						throw new EElPublicKeyCryptoError("Invalid passphrase");
						
					default:
						throw new EElPublicKeyCryptoError("Invalid PEM data");
						
					case 0:
						
						break;
				}
			}
			else
			{
				SBUtils.__Global.SetLength(ref ABuf, Size);
				SBUtils.__Global.Move(Buffer, Index, ABuf, 0, Size);
				len = Size;
			}

			FKey.ImportSecret(ABuf, 0, len, null);
		}

		/// <summary>
		/// Size follows a two-step protocol: with Size 0 the call only returns the needed length, a
		/// second call with a large enough buffer writes the data, and a nonzero Size that is too
		/// small throws. PKCS#8 output is built only when a secret key is present.
		/// </summary>
		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			int ALen = 0;
			bool FPEM;
			byte[] ABuf = null;
			byte[] AKeyBlob = null;
			TElPKCS8PrivateKey AKey;
			byte[][] AQPG = new byte[][] {}; 
			// P, Q and G go into a SEQUENCE of INTEGERs as the algorithm parameters, and X alone
			// becomes the key material. SaveToBuffer runs once without a buffer to learn ALen,
			// then again to fill a buffer of that size.
			if ((FStoreFormat == TSBKeyStoreFormat.ksfPKCS8) && SecretKey)
			{
				AKey = new TElPKCS8PrivateKey();
				AKey.UseNewFeatures = true;
				AKey.SymmetricAlgorithm = 28675;
				SBUtils.__Global.SetLength(ref AQPG, 3);
				AQPG[0] = SBASN1.__Global.WriteInteger(P, 2);
				AQPG[1] = SBASN1.__Global.WriteInteger(Q, 2);
				AQPG[2] = SBASN1.__Global.WriteInteger(G, 2);
				byte[] AParams = SBASN1.__Global.WriteSequence(AQPG);
				AKey.KeyAlgorithm = SBConstants.__Global.SB_OID_DSA.Data;
				AKey.KeyAlgorithmParams = AParams;
				AKey.KeyMaterial = SBASN1.__Global.WriteInteger(X, 2);
				ALen = 0;
				AKey.SaveToBuffer(null, 0, ref ALen, FPassphrase, false);
				SBUtils.__Global.SetLength(ref ABuf, ALen);
				AKey.SaveToBuffer(ABuf, 0, ref ALen, FPassphrase, false);
			}

			if (FStoreFormat == TSBKeyStoreFormat.ksfRaw)
			{
				// ExportSecret runs first with an empty blob to get ALen, then into a buffer of
				// that size, and ABuf is trimmed to the length actually written.
				FKey.ExportSecret(ref AKeyBlob, 0, ref ALen, null);
				SBUtils.__Global.SetLength(ref ABuf, ALen);
				FKey.ExportSecret(ref ABuf, 0, ref ALen, null);
				SBUtils.__Global.SetLength(ref ABuf, ALen);
			}

			if (PEMEncode)
			{
				ALen = 0;
				// Encryption of the PEM block is on only for a non-empty passphrase.
				FPEM = ((FPassphrase != null) ? FPassphrase.Length : 0) > 0;
				SBPEM.__Global.Encode(ABuf, ref AKeyBlob, ref ALen, "DSA PRIVATE KEY", (FPEM),
					FPassphrase);
				// ALen from the first Encode is the needed size; the second Encode writes only
				// when the caller's Size can hold it.
				if (ALen <= Size)
				{
					SBUtils.__Global.SetLength(ref AKeyBlob, Size);
					if (!SBPEM.__Global.Encode(ABuf, ref AKeyBlob, ref Size, "DSA PRIVATE KEY", (FPEM), 
						FPassphrase))
					{
						throw new EElPublicKeyCryptoError("PEM write error");
					}

					SBUtils.__Global.Move(AKeyBlob, 0, Buffer, Index, Size);
				}
				else
				{
					// With Size 0 only the needed length is returned, and nothing is written.
					if (Size == 0)
						Size = ALen;
					else
			throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
			}
			else
			{
				if (Size == 0)
					Size = SBUtils.__Global.Length(ABuf);
				else
				{
					if (Size < SBUtils.__Global.Length(ABuf))
						throw new EElPublicKeyCryptoError("Output buffer is too small");
					Size = SBUtils.__Global.Length(ABuf);
					SBUtils.__Global.Move(ABuf, 0, Buffer, Index, Size);
				}
			}
		}

		/// <summary>
		/// Writes only Y, wrapped as a single ASN.1 INTEGER tag, without the domain parameters. A
		/// Size of 0 or a null Buffer returns the needed length without writing.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			TElASN1SimpleTag AKeyTag = new TElASN1SimpleTag();
			byte[] ATmpBuf = null;
			try
			{
				AKeyTag.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
				byte[] ADSABuf = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
				AKeyTag.Content = ADSABuf;
				int Len = 0;
				// The first save sets Len; the tag is then saved again into an array of exactly
				// that size before copying.
				AKeyTag.SaveToBuffer(ref ATmpBuf, ref Len);
				if (Size == 0 || Buffer == null)
					Size = Len;
				else if (Len <= Size)
				{
					ATmpBuf = new byte[Len];
					AKeyTag.SaveToBuffer(ref ATmpBuf, ref Len);
					Array.Copy(ATmpBuf, 0, Buffer, Index, Len);
					Size = Len;
				}
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			finally
			{
				object AKeyTagObj = AKeyTag;
				SBUtils.__Global.FreeAndNil(ref AKeyTagObj);
				AKeyTag = AKeyTagObj as TElASN1SimpleTag;
			}
		}

		/// <summary>
		/// Each part is copied from its slice, and X is set to an empty buffer, which replaces any
		/// earlier secret value.
		/// </summary>
		public void ImportPublicKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize,
			byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P,
				SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, 
				SBUtils.__Global.CloneBuffer(Q, QIndex, QSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G,
				SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, 
				SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, SBUtils.__Global.EmptyBuffer);
		}

		/// <summary>
		/// A PSize of 0 makes this a size query that fills all four sizes and copies nothing.
		/// Otherwise each buffer must hold its part, or the call throws before copying; on success
		/// each size is set to the bytes written.
		/// </summary>
		public void ExportPublicKey(ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, 
			ref int QSize, ref byte[] G, int GIndex, ref int GSize, ref byte[] Y, int YIndex, ref int YSize)
		{
			byte[] ATmp1 = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
			byte[] ATmp2 = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
			byte[] ATmp3 = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
			byte[] ATmp4 = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
			if (PSize == 0)
			{
				PSize = SBUtils.__Global.Length(ATmp1);
				QSize = SBUtils.__Global.Length(ATmp2);
				GSize = SBUtils.__Global.Length(ATmp3);
				YSize = SBUtils.__Global.Length(ATmp4);
			    return;
			}

			if (SBUtils.__Global.Length(ATmp1) > PSize || 
				SBUtils.__Global.Length(ATmp2) > QSize ||
				SBUtils.__Global.Length(ATmp3) > GSize ||
				SBUtils.__Global.Length(ATmp4) > YSize)
			{
			    throw new EElPublicKeyCryptoError("Output buffer is too small");
			}

			PSize = SBUtils.__Global.Length(ATmp1);
			QSize = SBUtils.__Global.Length(ATmp2);
			GSize = SBUtils.__Global.Length(ATmp3);
			YSize = SBUtils.__Global.Length(ATmp4);
			SBUtils.__Global.Move(ATmp1, 0, P, PIndex, PSize);
			SBUtils.__Global.Move(ATmp2, 0, Q, QIndex, QSize);
			SBUtils.__Global.Move(ATmp3, 0, G, GIndex, GSize);
			SBUtils.__Global.Move(ATmp4, 0, Y, YIndex, YSize);
		}

		/// <summary>
		/// Copies each slice, then lets the DSA encoder write into a buffer of OutSize bytes. On
		/// success OutSize holds the encoded length and the result is copied to OutBuffer at
		/// OutIndex; on failure false is returned and nothing is copied.
		/// </summary>
		public bool EncodePrivateKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize,
			byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize, byte[] X,
			int XIndex, int XSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			byte[] tmpP = SBUtils.__Global.Copy(P, PIndex, PSize);
			byte[] tmpQ = SBUtils.__Global.Copy(Q, QIndex, QSize);
			byte[] tmpG = SBUtils.__Global.Copy(G, GIndex, GSize);
			byte[] tmpY = SBUtils.__Global.Copy(Y, YIndex, YSize);
			byte[] tmpX = SBUtils.__Global.Copy(X, XIndex, XSize);
			byte[] tmpPK = null;
			SBUtils.__Global.SetLength(ref tmpPK, OutSize);
			if (SBDSA.__Global.EncodePrivateKey(tmpP, tmpQ, tmpG, tmpY, tmpX, ref tmpPK, ref OutSize))
			{
				SBUtils.__Global.Move(tmpPK, 0, OutBuffer, OutIndex, OutSize);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The scratch buffers take their sizes from the incoming size values, so the caller states
		/// the capacity of each output. On success each size holds the decoded length and the parts
		/// are copied to their offsets; otherwise false is returned and nothing is copied.
		/// </summary>
		public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] P,
			int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] G,
			int GIndex, ref int GSize, ref byte[] Y, int YIndex, ref int YSize, ref byte[] X,
			int XIndex, ref int XSize)
		{
			byte[] tmpP = null;
			byte[] tmpQ = null;
			byte[] tmpG = null;
			byte[] tmpY = null;
			byte[] tmpX = null;
			byte[] FBlob = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
			SBUtils.__Global.SetLength(ref tmpP, PSize);
			SBUtils.__Global.SetLength(ref tmpQ, QSize);
			SBUtils.__Global.SetLength(ref tmpG, GSize);
			SBUtils.__Global.SetLength(ref tmpY, YSize);
			SBUtils.__Global.SetLength(ref tmpX, XSize);
			if (SBDSA.__Global.DecodePrivateKey(FBlob, tmpP, ref PSize, ref tmpQ, ref QSize, ref tmpG, ref GSize, ref tmpY, 
				ref YSize, ref tmpX, ref XSize))
			{
				SBUtils.__Global.Move(tmpP, 0, P, PIndex, PSize);
				SBUtils.__Global.Move(tmpQ, 0, Q, QIndex, QSize);
				SBUtils.__Global.Move(tmpG, 0, G, GIndex, GSize);
				SBUtils.__Global.Move(tmpY, 0, Y, YIndex, YSize);
				SBUtils.__Global.Move(tmpX, 0, X, XIndex, XSize);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Creates the copy on the same provider; Assign then copies the settings and clones the
		/// key.
		/// </summary>
		public override TElKeyMaterial Clone()
		{
			TElKeyMaterial obj = new TElDSAKeyMaterial(FProvider);
			obj.Assign(this);
			return obj;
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
			return MetaClass.Instance;
		}

		/// <summary>
		/// Class reference for this type: one shared instance, created by the static constructor,
		/// reports the type and creates DSA key materials with or without a provider.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			static internal readonly MetaClass instance;

			protected internal MetaClass() 
			{}

			static public new MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElDSAKeyMaterial);
				}
			}

			public override object @new()
			{
				return new TElDSAKeyMaterial();
			}

			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElDSAKeyMaterial(Prov);
			}

			static MetaClass()
			{
				instance = new MetaClass();
			}

		}

		public TSBDSAKeyFormat KeyFormat
		{
			get
			{
				return FKeyFormat;
			}
		}

		/// <summary>
		/// QBits, HashAlgorithm and StrictKeyValidation read and write properties of the provider
		/// key directly instead of fields.
		/// </summary>
		public int QBits
		{
			get
			{
				return GetQBits();
			}
		}

		public int HashAlgorithm
		{
			get
			{
				return GetHashAlgorithm();
			}
			set
			{
				SetHashAlgorithm(value);
			}
		}

		public string Passphrase
		{
			get
			{
				return FPassphrase;
			}
			set
			{
				SetPassphrase(value);
			}
		}

		public bool PEMEncode
		{
			get
			{
				return FPEMEncode;
			}
			set
			{
				SetPEMEncode(value);
			}
		}

		public bool StrictKeyValidation
		{
			get
			{
				return GetStrictKeyValidation();
			}
			set
			{
				SetStrictKeyValidation(value);
			}
		}

		/// <summary>
		/// The component setters pass the array straight to the key without the FBusy check;
		/// ImportPublicKey instead copies each slice first.
		/// </summary>
		public byte[] P
		{
			get
			{
				return GetP();
			}
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, value); }
		}

		public byte[] Q
		{
			get
			{
				return GetQ();
			}
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, value); }
		}

		public byte[] G
		{
			get
			{
				return GetG();
			}
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, value); }
		}

		public byte[] Y
		{
			get
			{
				return GetY();
			}
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, value); }
		}

		public byte[] X
		{
			get
			{
				return GetX();
			}
			set { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, value); }
		}
	}
}
