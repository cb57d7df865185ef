namespace SBSSHKeyStorage
{
	using System;

	///<summary>
	///	Stores an SSH key.
	///</summary>
	public partial class TElSSHKey : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Checks if the key is valid.
		/// </summary>
		/// <returns>If the method succeeds, the return value is true. Otherwise if the key is invalid, the return value is false.</returns>
		public bool IsKeyValid()
		{
			// Algorithm codes used throughout are 0 for RSA, 1 for DSA and 2 for ECC. Private keys
			// are checked for every algorithm; any other code is reported as invalid.
			if (FIsPrivate)
			{
				if (FAlgorithm == 0)
				{
					using (SBPublicKeyCrypto.TElRSAKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElRSAKeyMaterial())
					{
						// RSA validity is judged only from the stored secret blob, not from the
						// separate modulus and exponent fields. A null blob is passed as length 0.
						keyMaterial.LoadSecret(FKeyBlob, 0, (FKeyBlob != null) ? FKeyBlob.Length : 0);
						return keyMaterial.Valid;
					}
				}
				else if (FAlgorithm == 1)
				{
					using (SBPublicKeyCrypto.TElDSAKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElDSAKeyMaterial())
					{
						keyMaterial.P = FDSSP;
						keyMaterial.Q = FDSSQ;
						keyMaterial.G = FDSSG;
						keyMaterial.Y = FDSSY;
						keyMaterial.X = FDSSX;
						return keyMaterial.Valid;
					}
				}
				else if (FAlgorithm == 2)
				{
					using (SBPublicKeyCrypto.TElECKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElECKeyMaterial())
					{
						// A curve ID outside the conversion table, or a rejected component,
						// throws; the catch reports this as an invalid key instead of letting it
						// escape.
						try
						{
							keyMaterial.Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[FCurveID];
							keyMaterial.D = FECCD;
							keyMaterial.QX = FECCQX;
							keyMaterial.QY = FECCQY;
							return keyMaterial.Valid;
						}
						catch (Exception)
						{
							return false;
						}
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				// For public keys only DSA is checked, using its parameters without X. All other
				// public keys, including unknown algorithms, are treated as valid.
				if (FAlgorithm == 1)
				{
					using (SBPublicKeyCrypto.TElDSAKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElDSAKeyMaterial())
					{
						keyMaterial.P = FDSSP;
						keyMaterial.Q = FDSSQ;
						keyMaterial.G = FDSSG;
						keyMaterial.Y = FDSSY;
						return keyMaterial.Valid;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Assigns the object's properties to the destination key.
		/// </summary>
		public virtual void Copy(ref TElSSHKey Dest)
		{
			// Copying requires the license check and at least one of packages 13 or 14; otherwise
			// it throws before Dest is touched.
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(13) && !SBUtils.__Global.SwSPackageIncluded(14))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			// When Dest is null a new key is created and returned through the ref parameter.
			if (Dest == null)
				Dest = new TElSSHKey();
			Dest.FAlgorithm = FAlgorithm;
			Dest.FIsPrivate = FIsPrivate;
			Dest.FIsPublic = FIsPublic;
			Dest.FCryptoProviderManager = FCryptoProviderManager;

            // Only the component fields of the current algorithm are copied. Components of other
            // algorithms keep whatever values Dest already had.
            if (FAlgorithm == 0)
            {
                SBUtils.__Global.SetLength(ref Dest.FRSAPublicModulus, (FRSAPublicModulus != null) ? FRSAPublicModulus.Length : 0);
                SBUtils.__Global.SBMove(FRSAPublicModulus, 0, Dest.FRSAPublicModulus, 0, (FRSAPublicModulus != null) ? FRSAPublicModulus.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FRSAPublicExponent, (FRSAPublicExponent != null) ? FRSAPublicExponent.Length : 0);
                SBUtils.__Global.SBMove(FRSAPublicExponent, 0, Dest.FRSAPublicExponent, 0, (FRSAPublicExponent != null) ? FRSAPublicExponent.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FRSAPrivateExponent, (FRSAPrivateExponent != null) ? FRSAPrivateExponent.Length : 0);
                SBUtils.__Global.SBMove(FRSAPrivateExponent, 0, Dest.FRSAPrivateExponent, 0, (FRSAPrivateExponent != null) ? FRSAPrivateExponent.Length : 0);
            }
            else if (FAlgorithm == 1)
            {
                SBUtils.__Global.SetLength(ref Dest.FDSSP, (FDSSP != null) ? FDSSP.Length : 0);
                SBUtils.__Global.SBMove(FDSSP, 0, Dest.FDSSP, 0, (FDSSP != null) ? FDSSP.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FDSSQ, (FDSSQ != null) ? FDSSQ.Length : 0);
                SBUtils.__Global.SBMove(FDSSQ, 0, Dest.FDSSQ, 0, (FDSSQ != null) ? FDSSQ.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FDSSG, (FDSSG != null) ? FDSSG.Length : 0);
                SBUtils.__Global.SBMove(FDSSG, 0, Dest.FDSSG, 0, (FDSSG != null) ? FDSSG.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FDSSY, (FDSSY != null) ? FDSSY.Length : 0);
                SBUtils.__Global.SBMove(FDSSY, 0, Dest.FDSSY, 0, (FDSSY != null) ? FDSSY.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FDSSX, (FDSSX != null) ? FDSSX.Length : 0);
                SBUtils.__Global.SBMove(FDSSX, 0, Dest.FDSSX, 0, (FDSSX != null) ? FDSSX.Length : 0);
            }
            else if (FAlgorithm == 2)
            {
                Dest.FCurveID = FCurveID;
                SBUtils.__Global.SetLength(ref Dest.FECCD, (FECCD != null) ? FECCD.Length : 0);
                SBUtils.__Global.SBMove(FECCD, 0, Dest.FECCD, 0, (FECCD != null) ? FECCD.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FECCQX, (FECCQX != null) ? FECCQX.Length : 0);
                SBUtils.__Global.SBMove(FECCQX, 0, Dest.FECCQX, 0, (FECCQX != null) ? FECCQX.Length : 0);
                SBUtils.__Global.SetLength(ref Dest.FECCQY, (FECCQY != null) ? FECCQY.Length : 0);
                SBUtils.__Global.SBMove(FECCQY, 0, Dest.FECCQY, 0, (FECCQY != null) ? FECCQY.Length : 0);
            }

            // The blobs are sized here but filled further down, after the certificate and key
            // material are copied.
            SBUtils.__Global.SetLength(ref Dest.FKeyBlob, (FKeyBlob != null) ? FKeyBlob.Length : 0);
            SBUtils.__Global.SetLength(ref Dest.FPublicKeyBlob, (FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
            Dest.FComment = FComment;
            Dest.FSubject = FSubject;
            Dest.FHeaders.Assign(FHeaders);
            Dest.FKeyFormat = FKeyFormat;

            if (FCert != null)
            {
                // The existing certificate in Dest is reused when there is one. Dest's certificate
                // is left unchanged when the source has none.
                if (Dest.FCert == null)
                    Dest.FCert = new SBX509.TElX509Certificate(null);
                FCert.Clone(Dest.FCert, true);
            }

            if (FKeyMaterial != null)
            {
                // Dest gets its own clone of the key material rather than a shared reference.
                // Dest's key material is left unchanged when the source has none.
                Dest.FKeyMaterial = (FKeyMaterial.Clone() as SBPublicKeyCrypto.TElPublicKeyMaterial);
            }

            SBUtils.__Global.SBMove(FKeyBlob, 0, Dest.FKeyBlob, 0, (FKeyBlob != null) ? FKeyBlob.Length : 0);
            SBUtils.__Global.SBMove(FPublicKeyBlob, 0, Dest.FPublicKeyBlob, 0, (FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
            SBUtils.__Global.SetLength(ref Dest.FSSHKeyBlob, (FSSHKeyBlob != null) ? FSSHKeyBlob.Length : 0);
            SBUtils.__Global.SBMove(FSSHKeyBlob, 0, Dest.FSSHKeyBlob, 0, (FSSHKeyBlob != null) ? FSSHKeyBlob.Length : 0);
        }

        /// <summary>
        /// Clears the key of all information it hosts.
        /// </summary>
        public virtual void Clear()
        {
            // 65535 marks "no algorithm"; it matches none of the codes 0, 1 or 2 used elsewhere.
            FAlgorithm = 65535;
            FKeyBlob = SBUtils.__Global.EmptyArray();
            FPublicKeyBlob = SBUtils.__Global.EmptyArray();
            FIsPrivate = false;
            FIsPublic = false;
            FComment = SBUtils.__Global.EmptyArray();
            FSubject = SBUtils.__Global.EmptyArray();
            FHeaders.Clear();
            FKeyFormat = TSBSSHKeyFormat.kfOpenSSH;
            FRSAPublicExponent = SBUtils.__Global.EmptyArray();
            FRSAPrivateExponent = SBUtils.__Global.EmptyArray();
            FRSAPublicModulus = SBUtils.__Global.EmptyArray();
            FRSAIQMP = SBUtils.__Global.EmptyArray();
            FRSAP = SBUtils.__Global.EmptyArray();
            FRSAQ = SBUtils.__Global.EmptyArray();
            FDSSP = SBUtils.__Global.EmptyArray();
            FDSSQ = SBUtils.__Global.EmptyArray();
            FDSSG = SBUtils.__Global.EmptyArray();
            FDSSY = SBUtils.__Global.EmptyArray();
            FDSSX = SBUtils.__Global.EmptyArray();
            FECCD = SBUtils.__Global.EmptyArray();
            FECCQX = SBUtils.__Global.EmptyArray();
            FECCQY = SBUtils.__Global.EmptyArray();
            FSSHKeyBlob = SBUtils.__Global.EmptyArray();
        }

        /// <summary>
        /// Creates a new instance of the object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new instance of the object that is a copy of the current instance.</returns>
        public virtual TElSSHKey Clone()
		{
			// Clone creates the instance first, so Copy never takes its null branch. The license
			// check inside Copy still applies.
			TElSSHKey result = new TElSSHKey();
			Copy(ref result);
			return result;
		}

		/// <summary>
		/// Creates a new instance of the object.
		/// </summary>
		/// <returns>A new instance of the object.</returns>
		public virtual TElSSHKey CreateObjectInstance()
		{
			return new TElSSHKey();
		}

		/// <summary>
		/// Generates the asymmetric key pair of the specified algorithm and size.
		/// </summary>
		/// <param name="Algorithm">The key algorithm (RSA, DSS or ECC).</param>
		/// <param name="Bits">The key size.</param>
		/// <returns>If the method succeeds, the return value is 0.
		/// Otherwise the return value is an SSH error code.</returns>
		public int Generate(int Algorithm, int Bits)
		{
			const int NoError = 0;
			const int GeneralError = 3334;
			const int InvalidKeyError = 3333;
			const int PrimeFieldType = 24577;
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(13) && !SBUtils.__Global.SwSPackageIncluded(14))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			// Headers are cleared even when generation later fails or the algorithm is not
			// recognised.
			FHeaders.Clear();
			int result = GeneralError;
			int i;
			if (Algorithm == 0)
			{
				int l;
				using (SBPublicKeyCrypto.TElRSAKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElRSAKeyMaterial())
				{
					keyMaterial.Generate(Bits);
					l = 0;
					// The first call runs with l = 0 to learn the required size in l; the blob is
					// then resized and the second call writes the encoding.
					keyMaterial.SaveSecret(ref FKeyBlob, 0, ref l);
					SBUtils.__Global.SetLength(ref FKeyBlob, l);
					keyMaterial.SaveSecret(ref FKeyBlob, 0, ref l);
					SBUtils.__Global.SetLength(ref FRSAPublicExponent, (keyMaterial.PublicExponent != null) ? keyMaterial.PublicExponent.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.PublicExponent, 0, FRSAPublicExponent, 0, (keyMaterial.PublicExponent != null) ? keyMaterial.PublicExponent.Length : 0);
					SBUtils.__Global.SetLength(ref FRSAPrivateExponent, (keyMaterial.PrivateExponent != null) ? keyMaterial.PrivateExponent.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.PrivateExponent, 0, FRSAPrivateExponent, 0, (keyMaterial.PrivateExponent != null) ? keyMaterial.PrivateExponent.Length : 0);
					SBUtils.__Global.SetLength(ref FRSAPublicModulus, (keyMaterial.PublicModulus != null) ? keyMaterial.PublicModulus.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.PublicModulus, 0, FRSAPublicModulus, 0, (keyMaterial.PublicModulus != null) ? keyMaterial.PublicModulus.Length : 0);
				}
				FAlgorithm = 0;
				result = NoError;
			}
			else if (Algorithm == 1)
			{
				int l;
				using (SBPublicKeyCrypto.TElDSAKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElDSAKeyMaterial())
				{
					keyMaterial.Generate(Bits);
					l = 0;
					// Encoding is done in two passes: the first call reports the needed length in
					// l, and the second fills the resized blob.
					keyMaterial.EncodePrivateKey(keyMaterial.P, 0, (keyMaterial.P != null) ? keyMaterial.P.Length : 0,
						keyMaterial.Q, 0, (keyMaterial.Q != null) ? keyMaterial.Q.Length : 0,
						keyMaterial.G, 0, (keyMaterial.G != null) ? keyMaterial.G.Length : 0,
						keyMaterial.Y, 0, (keyMaterial.Y != null) ? keyMaterial.Y.Length : 0,
						keyMaterial.X, 0, (keyMaterial.X != null) ? keyMaterial.X.Length : 0,
						ref FKeyBlob, 0, ref l);

					SBUtils.__Global.SetLength(ref FKeyBlob, l);
					keyMaterial.EncodePrivateKey(keyMaterial.P, 0, (keyMaterial.P != null) ? keyMaterial.P.Length : 0, keyMaterial.Q, 0, (keyMaterial.Q != null) ? keyMaterial.Q.Length : 0,
						keyMaterial.G, 0, (keyMaterial.G != null) ? keyMaterial.G.Length : 0, keyMaterial.Y, 0, (keyMaterial.Y != null) ? keyMaterial.Y.Length : 0,
						keyMaterial.X, 0, (keyMaterial.X != null) ? keyMaterial.X.Length : 0, ref FKeyBlob, 0, ref l);

					SBUtils.__Global.SetLength(ref FDSSP, (keyMaterial.P != null) ? keyMaterial.P.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.P, 0, FDSSP, 0, (keyMaterial.P != null) ? keyMaterial.P.Length : 0);
					SBUtils.__Global.SetLength(ref FDSSQ, (keyMaterial.Q != null) ? keyMaterial.Q.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.Q, 0, FDSSQ, 0, (keyMaterial.Q != null) ? keyMaterial.Q.Length : 0);
					SBUtils.__Global.SetLength(ref FDSSG, (keyMaterial.G != null) ? keyMaterial.G.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.G, 0, FDSSG, 0, (keyMaterial.G != null) ? keyMaterial.G.Length : 0);
					SBUtils.__Global.SetLength(ref FDSSY, (keyMaterial.Y != null) ? keyMaterial.Y.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.Y, 0, FDSSY, 0, (keyMaterial.Y != null) ? keyMaterial.Y.Length : 0);
					SBUtils.__Global.SetLength(ref FDSSX, (keyMaterial.X != null) ? keyMaterial.X.Length : 0);
					SBUtils.__Global.SBMove(keyMaterial.X, 0, FDSSX, 0, (keyMaterial.X != null) ? keyMaterial.X.Length : 0);
				}
				FAlgorithm = 1;
				result = NoError;
			}
			else if (Algorithm == 2)
			{
				// Bits picks one of the first three entries of the curve table: up to 256 gives
				// index 0, up to 384 gives index 1, and anything larger gives index 2.
				int curveIndex;
				if (Bits <= 256)
					curveIndex = 0;
				else if (Bits <= 384)
					curveIndex = 1;
				else
					curveIndex = 2;
				using (SBPublicKeyCrypto.TElECKeyMaterial ckeyMaterial = new SBPublicKeyCrypto.TElECKeyMaterial())
				{
					// Any failure while setting the curve or generating leaves result as
					// GeneralError; the fields assigned before the failure are kept.
					try
					{
						ckeyMaterial.Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[curveIndex];
						int z;
						// z is the coordinate width in bytes, rounded up from the bit count of P.
						// On a prime field a 256-bit P gives (256 + 7) >> 3 = 32; on other field
						// types one bit is subtracted first, so a 233-bit P gives (233 + 6) >> 3 =
						// 29.
						if (ckeyMaterial.FieldType == PrimeFieldType)
							z = (SBUtils.__Global.BufferBitCount(ckeyMaterial.P, 0, (ckeyMaterial.P != null) ? ckeyMaterial.P.Length : 0) + 7) >> 3;
						else
							z = (SBUtils.__Global.BufferBitCount(ckeyMaterial.P, 0, (ckeyMaterial.P != null) ? ckeyMaterial.P.Length : 0) + 7 - 1) >> 3;
						ckeyMaterial.Generate();
						SBUtils.__Global.SetLength(ref FECCD, (ckeyMaterial.D != null) ? ckeyMaterial.D.Length : 0);
						SBUtils.__Global.SBMove(ckeyMaterial.D, 0, FECCD, 0, (ckeyMaterial.D != null) ? ckeyMaterial.D.Length : 0);
						SBUtils.__Global.SetLength(ref FECCQX, z);
						// QX is right-aligned in a buffer of z bytes so both coordinates have the
						// fixed field width; a shorter QX leaves leading bytes that are zeroed by
						// the loop below. For example, with z = 32 and a 31-byte QX, the copy
						// starts at offset 1 and byte 0 is set to 0.
						SBUtils.__Global.SBMove(ckeyMaterial.QX, 0, FECCQX, z - ((ckeyMaterial.QX != null) ? ckeyMaterial.QX.Length : 0), (ckeyMaterial.QX != null) ? ckeyMaterial.QX.Length : 0);
						for (i = 0; i <= z - ((ckeyMaterial.QX != null) ? ckeyMaterial.QX.Length : 0) - 1; i++)
							FECCQX[i] = 0;
						SBUtils.__Global.SetLength(ref FECCQY, z);
						// QY is padded the same way as QX, so both coordinates always have exactly
						// z bytes before they are encoded.
						SBUtils.__Global.SBMove(ckeyMaterial.QY, 0, FECCQY, z - ((ckeyMaterial.QY != null) ? ckeyMaterial.QY.Length : 0), (ckeyMaterial.QY != null) ? ckeyMaterial.QY.Length : 0);
						for (i = 0; i <= z - ((ckeyMaterial.QY != null) ? ckeyMaterial.QY.Length : 0) - 1; i++)
							FECCQY[i] = 0;
						int l = 0;
						// The padded FECCQX and FECCQY are encoded here rather than the raw
						// coordinates, so the blob has fixed-width points. As in the other
						// branches, the first call only sizes the blob.
						ckeyMaterial.EncodePrivateKey(ckeyMaterial.D, 0, (ckeyMaterial.D != null) ? ckeyMaterial.D.Length : 0, FECCQX, 0, (FECCQX != null) ? FECCQX.Length : 0, FECCQY, 0, (FECCQY != null) ? FECCQY.Length : 0, ckeyMaterial.Curve, ref FKeyBlob, 0, ref l);
						SBUtils.__Global.SetLength(ref FKeyBlob, l);
						ckeyMaterial.EncodePrivateKey(ckeyMaterial.D, 0, (ckeyMaterial.D != null) ? ckeyMaterial.D.Length : 0, FECCQX, 0, (FECCQX != null) ? FECCQX.Length : 0, FECCQY, 0, (FECCQY != null) ? FECCQY.Length : 0, ckeyMaterial.Curve, ref FKeyBlob, 0, ref l);
						// FCurveID and FAlgorithm are set only after the encoding succeeds, so a
						// failed ECC generation does not change the stored algorithm.
						FCurveID = curveIndex;
						FAlgorithm = 2;
						result = NoError;
					}
					catch (Exception)
					{
					}
				}
			}
			else
				result = InvalidKeyError;
			// The follow-up steps run only on success. TrimParams comes before RegenerateSSHBlob,
			// so the SSH blob is built from the trimmed parameters.
			if (result == NoError)
			{
				TrimParams();
				RegenerateSSHBlob();
				FIsPrivate = true;
				SetupKeyMaterial();
			}
			return result;
		}
	}

	public partial class TElSSHKey
	{
		#region Fields

		protected internal int FAlgorithm = 65535;
		protected internal bool FIsPrivate;
		protected internal bool FIsPublic;
		/// <summary>The private key in its key material's own form (PKCS #1 for RSA, the DSA or EC private-key structure).</summary>
		protected internal byte[] FKeyBlob;
		protected internal byte[] FPublicKeyBlob;
		/// <summary>The public key as SSH writes it on the wire (RFC 4253 section 6.6).</summary>
		protected internal byte[] FSSHKeyBlob;
		protected internal byte[] FComment;
		protected internal byte[] FSubject;
		protected internal SBStringList.TElStringList FHeaders = new SBStringList.TElStringList();
		protected internal TSBSSHKeyFormat FKeyFormat = TSBSSHKeyFormat.kfOpenSSH;
		protected internal byte[] FRSAPublicExponent, FRSAPublicModulus, FRSAPrivateExponent, FRSAP, FRSAQ, FRSAIQMP;
		protected internal byte[] FDSSP, FDSSQ, FDSSG, FDSSY, FDSSX;
		protected internal byte[] FECCD, FECCQX, FECCQY;
		protected internal int FCurveID = -1;
		protected internal SBX509.TElX509Certificate FCert;
		protected internal SBPublicKeyCrypto.TElPublicKeyMaterial FKeyMaterial;
		protected internal bool FUsePlatformKeyGeneration;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal int FKDFRounds = 16;
		protected internal bool FPreserveLoadedKeyParams;
		protected internal byte[] FKDFSalt;
		protected internal uint FEncryptionCheckInt;
		protected internal int FKeyProtectionAlgorithm;

		static readonly byte[] OpenSSHMagic = SBUtils.__Global.BytesOfString("openssh-key-v1\0");
		const string OpenSSHBegin = "-----BEGIN OPENSSH PRIVATE KEY-----", OpenSSHEnd = "-----END OPENSSH PRIVATE KEY-----";
		const string IETFPrivBegin = "---- BEGIN SSH2 ENCRYPTED PRIVATE KEY ----", IETFPrivEnd = "---- END SSH2 ENCRYPTED PRIVATE KEY ----";
		const string IETFPubBegin = "---- BEGIN SSH2 PUBLIC KEY ----", IETFPubEnd = "---- END SSH2 PUBLIC KEY ----";
		const uint IETFMagic = 0x3f6ff9eb;
		const string IETFRSAType = "if-modn{sign{rsa-pkcs1-sha1},encrypt{rsa-pkcs1v2-oaep}}", IETFDSSType = "dl-modp{sign{dsa-nist-sha1},dh{plain}}";

		#endregion

		public TElSSHKey() : base()
		{
		}

		public override void Destroy()
		{
			object Tmp = FKeyMaterial;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FKeyMaterial = null;
			base.Destroy();
		}

		#region Helpers

		static int Len(byte[] A) => A == null ? 0 : A.Length;

		static byte[] TrimZeros(byte[] V)
		{
			int i = 0;
			while (i < Len(V) - 1 && V[i] == 0)
				i++;
			return i == 0 ? V : SBUtils.__Global.CloneArray(V, i, V.Length - i);
		}

		/// <summary>
		/// The number of significant bits of a big-endian number.
		/// </summary>
		private int BitCount(byte[] V)
		{
			V = TrimZeros(V);
			if (Len(V) == 0)
				return 0;
			int Bits = (V.Length - 1) * 8;
			for (int b = V[0]; b != 0; b >>= 1)
				Bits++;
			return Bits;
		}

		/// <summary>
		/// A number in the IETF (ssh.com) private-key form: its bit count as a 32-bit word, then its
		/// bytes without leading zeros.
		/// </summary>
		private byte[] Remove0(byte[] V)
		{
			V = TrimZeros(V);
			if (Len(V) == 1 && V[0] == 0)
				V = SBUtils.__Global.EmptyArray();
			return SBUtils.__Global.SBConcatArrays(SBUtils.__Global.GetBytes32((uint)BitCount(V)), V);
		}

		static byte[] ReadIETFNumber(byte[] B, ref int Pos)
		{
			int Bits = (int)SBSSHUtils.__Global.ReadLength(B, Pos, B.Length - Pos);
			int Size = (Bits + 7) / 8;
			if (Pos + 4 + Size > B.Length)
				throw new EElSSHKeyStorageError("Invalid private key");
			byte[] R = SBUtils.__Global.CloneArray(B, Pos + 4, Size);
			Pos += 4 + Size;
			return R;
		}

		static byte[] ReadField(byte[] B, ref int Pos)
		{
			if (Pos + 4 > Len(B))
				throw new EElSSHKeyStorageError("Invalid key blob");
			int L = (int)SBSSHUtils.__Global.ReadLength(B, Pos, B.Length - Pos);
			if (L < 0 || Pos + 4 + L > B.Length)
				throw new EElSSHKeyStorageError("Invalid key blob");
			byte[] R = SBUtils.__Global.CloneArray(B, Pos + 4, L);
			Pos += 4 + L;
			return R;
		}

		static byte[] MPInt(byte[] V)
		{
			V = TrimZeros(V);
			return SBSSHUtils.__Global.WriteSSH2MPInt(V, Len(V));
		}

		static byte[] Str(byte[] V) => SBSSHUtils.__Global.WriteString(V ?? SBUtils.__Global.EmptyArray(), false);

		static byte[] Str(string V) => Str(SBUtils.__Global.BytesOfString(V));

		/// <summary>
		/// Strips the leading zero bytes of the RSA and DSA numbers (the EC coordinates keep their
		/// fixed width).
		/// </summary>
		protected internal void TrimParams()
		{
			FRSAPublicExponent = TrimZeros(FRSAPublicExponent);
			FRSAPublicModulus = TrimZeros(FRSAPublicModulus);
			FRSAPrivateExponent = TrimZeros(FRSAPrivateExponent);
			FRSAP = TrimZeros(FRSAP);
			FRSAQ = TrimZeros(FRSAQ);
			FRSAIQMP = TrimZeros(FRSAIQMP);
			FDSSP = TrimZeros(FDSSP);
			FDSSQ = TrimZeros(FDSSQ);
			FDSSG = TrimZeros(FDSSG);
			FDSSY = TrimZeros(FDSSY);
			FDSSX = TrimZeros(FDSSX);
		}

		protected internal byte[] CalculateDSAPublicValue()
		{
			System.Numerics.BigInteger P = ToBig(FDSSP), G = ToBig(FDSSG), X = ToBig(FDSSX);
			byte[] L = System.Numerics.BigInteger.ModPow(G, X, P).ToByteArray();
			Array.Reverse(L);
			return TrimZeros(L);
		}

		static System.Numerics.BigInteger ToBig(byte[] V)
		{
			byte[] L = new byte[Len(V) + 1];
			for (int i = 0; i < Len(V); i++)
				L[i] = V[V.Length - 1 - i];
			return new System.Numerics.BigInteger(L);
		}

		/// <summary>
		/// The numbers of an RSA private-key blob: n, e, d, p, q, dp, dq, iqmp.
		/// </summary>
		static byte[][] DecodeRSABlob(byte[] Blob)
		{
			byte[][] C = new byte[8][];
			int[] S = new int[8];
			for (int i = 0; i < 8; i++)
			{
				S[i] = Len(Blob);
				C[i] = new byte[S[i]];
			}
			if (!SBRSA.__Global.DecodePrivateKey(Blob, ref C[0], ref S[0], ref C[1], ref S[1], ref C[2], ref S[2], ref C[3], ref S[3], ref C[4], ref S[4], ref C[5], ref S[5], ref C[6], ref S[6], ref C[7], ref S[7]))
				return null;
			for (int i = 0; i < 8; i++)
				C[i] = TrimZeros(SBUtils.__Global.CloneArray(C[i], 0, S[i]));
			return C;
		}

		/// <summary>
		/// Fills the key's numbers from FKeyBlob, the private key in its key material's form.
		/// </summary>
		bool LoadKeyBlob()
		{
			if (FAlgorithm == 0)
			{
				byte[][] C = DecodeRSABlob(FKeyBlob);
				if (C == null)
					return false;
				FRSAPublicModulus = C[0]; FRSAPublicExponent = C[1]; FRSAPrivateExponent = C[2];
				FRSAP = C[3]; FRSAQ = C[4]; FRSAIQMP = C[7];
			}
			else if (FAlgorithm == 1)
			{
				using (var M = new SBPublicKeyCrypto.TElDSAKeyMaterial())
				{
					M.LoadSecret(FKeyBlob, 0, Len(FKeyBlob));
					FDSSP = M.P; FDSSQ = M.Q; FDSSG = M.G; FDSSY = M.Y; FDSSX = M.X;
				}
			}
			else if (FAlgorithm == 2)
			{
				// The blob is SEC1's ECPrivateKey, read by the built-in EC key.
				var M = new SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey(null);
				M.ImportSecret(FKeyBlob, 0, Len(FKeyBlob));
				FCurveID = SBBCurveToSSHCurve(M.FCurve);
				if (FCurveID < 0)
					return false;
				FECCD = M.FD; FECCQX = M.FQX; FECCQY = M.FQY;
			}
			else
				return false;
			TrimParams();
			FIsPrivate = true;
			FIsPublic = true;
			return true;
		}

		/// <summary>
		/// Builds FKeyBlob from the private numbers.
		/// </summary>
		bool BuildKeyBlob()
		{
			if (FAlgorithm == 0)
				FKeyBlob = __Global.BuildPKCSRSABlob(FRSAPublicModulus, FRSAPublicExponent, FRSAPrivateExponent, FRSAP, FRSAQ, FRSAIQMP);
			else if (FAlgorithm == 1)
				FKeyBlob = __Global.BuildPKCSDSSBlob(FDSSP, FDSSQ, FDSSG, FDSSY, FDSSX);
			else if (FAlgorithm == 2 && FCurveID >= 0 && FCurveID <= 12)
				using (var M = new SBPublicKeyCrypto.TElECKeyMaterial())
				{
					int Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[FCurveID], Size = 0;
					M.EncodePrivateKey(FECCD, 0, Len(FECCD), FECCQX, 0, Len(FECCQX), FECCQY, 0, Len(FECCQY), Curve, ref FKeyBlob, 0, ref Size);
					SBUtils.__Global.SetLength(ref FKeyBlob, Size);
					M.EncodePrivateKey(FECCD, 0, Len(FECCD), FECCQX, 0, Len(FECCQX), FECCQY, 0, Len(FECCQY), Curve, ref FKeyBlob, 0, ref Size);
				}
			else
				return false;
			FIsPrivate = Len(FKeyBlob) > 0;
			FIsPublic = FIsPrivate;
			return FIsPrivate;
		}

		protected internal int SBBCurveToSSHCurve(int Curve)
		{
			for (int i = 0; i <= 12; i++)
				if (Curve != 0 && SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[i] == Curve)
					return i;
			return -1;
		}

		/// <summary>
		/// Rebuilds the public-key blob (FSSHKeyBlob) from the key's numbers.
		/// </summary>
		protected internal void RegenerateSSHBlob()
		{
			if (FAlgorithm == 0)
				FSSHKeyBlob = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str("ssh-rsa"), MPInt(FRSAPublicExponent), MPInt(FRSAPublicModulus) });
			else if (FAlgorithm == 1)
				FSSHKeyBlob = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str("ssh-dss"), MPInt(FDSSP), MPInt(FDSSQ), MPInt(FDSSG), MPInt(FDSSY) });
			else if (FAlgorithm == 2 && FCurveID >= 0 && FCurveID <= 12)
			{
				string Curve = SBSSHConstants.__Global.SSH2CurveIdentifierStrings[FCurveID];
				FSSHKeyBlob = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str("ecdsa-sha2-" + Curve), Str(Curve),
					Str(SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { new byte[] { 4 }, FECCQX, FECCQY })) });
			}
			else
				FSSHKeyBlob = SBUtils.__Global.EmptyArray();
			FPublicKeyBlob = FSSHKeyBlob;
		}

		/// <summary>
		/// Makes FKeyMaterial, the key material the crypto classes sign and verify with, from the
		/// key's numbers.
		/// </summary>
		protected internal void SetupKeyMaterial()
		{
			SBPublicKeyCrypto.TElPublicKeyMaterial M = null;
			try
			{
				if (FAlgorithm == 0)
				{
					var R = new SBPublicKeyCrypto.TElRSAKeyMaterial();
					if (FIsPrivate && Len(FKeyBlob) > 0)
						R.LoadSecret(FKeyBlob, 0, FKeyBlob.Length);
					else
						R.LoadPublic(FRSAPublicModulus, 0, Len(FRSAPublicModulus), FRSAPublicExponent, 0, Len(FRSAPublicExponent));
					M = R;
				}
				else if (FAlgorithm == 1)
				{
					var D = new SBPublicKeyCrypto.TElDSAKeyMaterial();
					if (FIsPrivate && Len(FKeyBlob) > 0)
						D.LoadSecret(FKeyBlob, 0, FKeyBlob.Length);
					else
						D.ImportPublicKey(FDSSP, 0, Len(FDSSP), FDSSQ, 0, Len(FDSSQ), FDSSG, 0, Len(FDSSG), FDSSY, 0, Len(FDSSY));
					M = D;
				}
				else if (FAlgorithm == 2 && FCurveID >= 0 && FCurveID <= 12)
				{
					var E = new SBPublicKeyCrypto.TElECKeyMaterial();
					E.Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[FCurveID];
					if (FIsPrivate && Len(FKeyBlob) > 0)
						E.LoadSecret(FKeyBlob, 0, FKeyBlob.Length);
					else
					{
						E.QX = FECCQX;
						E.QY = FECCQY;
					}
					M = E;
				}
			}
			catch (Exception Ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(Ex))
					throw;
				M = null;
			}
			IntSetKeyMaterial(M);
		}

		protected internal virtual void IntSetKeyMaterial(SBPublicKeyCrypto.TElPublicKeyMaterial Value)
		{
			if (FKeyMaterial != null && FKeyMaterial != Value)
				FKeyMaterial.Dispose();
			FKeyMaterial = Value;
		}

		protected internal virtual void IntSetIsPrivate(bool Value)
		{
			FIsPrivate = Value;
		}

		protected internal virtual void IntSetAlgorithm(int Value)
		{
			FAlgorithm = Value;
		}

		protected internal virtual bool GetIsExtractable()
		{
			return true;
		}

		protected internal void SetKDFSalt(byte[] Value)
		{
			FKDFSalt = SBUtils.__Global.CloneArray(Value);
		}

		#endregion

		#region Properties' accessors

		protected internal int GetBits()
		{
			if (FAlgorithm == 0)
				return BitCount(FRSAPublicModulus);
			if (FAlgorithm == 1)
				return BitCount(FDSSP);
			if (FAlgorithm == 2)
				return FCurveID == 2 ? 521 : Len(FECCQX) * 8;
			return 0;
		}

		protected internal string GetComment() => SBStrUtils.__Global.UTF8ToStr(FComment ?? SBUtils.__Global.EmptyArray());

		protected internal void SetComment(string Value) => FComment = SBStrUtils.__Global.StrToUTF8(Value ?? "");

		protected internal string GetSubject() => SBStrUtils.__Global.UTF8ToStr(FSubject ?? SBUtils.__Global.EmptyArray());

		protected internal void SetSubject(string Value) => FSubject = SBStrUtils.__Global.StrToUTF8(Value ?? "");

		byte[] Fingerprint(int HashAlgorithm)
		{
			if (Len(FSSHKeyBlob) == 0)
				RegenerateSSHBlob();
			return SBHashFunction.TElHashFunction.Hash(HashAlgorithm, FSSHKeyBlob, 0, Len(FSSHKeyBlob));
		}

		static string Colons(byte[] D) => BitConverter.ToString(D).Replace('-', ':').ToLowerInvariant();

		protected internal SBUtils.TMessageDigest128 GetFingerprintMD5() => SBUtils.__Global.ByteArrayToStructure<SBUtils.TMessageDigest128>(Fingerprint(SBConstants.__Global.SB_ALGORITHM_DGST_MD5));

		/// <summary>
		/// The MD5 fingerprint as OpenSSH's "-E md5" prints it: lower-case hex bytes joined by colons.
		/// </summary>
		protected internal string GetFingerprintMD5String() => Colons(Fingerprint(SBConstants.__Global.SB_ALGORITHM_DGST_MD5));

		protected internal SBUtils.TMessageDigest160 GetFingerprintSHA1() => SBUtils.__Global.ByteArrayToStructure<SBUtils.TMessageDigest160>(Fingerprint(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1));

		protected internal string GetFingerprintSHA1String() => Colons(Fingerprint(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1));

		protected internal SBUtils.TMessageDigest256 GetFingerprintSHA256() => SBUtils.__Global.ByteArrayToStructure<SBUtils.TMessageDigest256>(Fingerprint(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256));

		/// <summary>
		/// The SHA-256 fingerprint as OpenSSH prints it: base64 without the trailing '='.
		/// </summary>
		protected internal string GetFingerprintSHA256String() => Convert.ToBase64String(Fingerprint(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256)).TrimEnd('=');

		#endregion

		#region Public key parsers

		bool ParsePublicKeyRSA(byte[] Blob, int Size)
		{
			try
			{
				int Pos = 0;
				if (SBUtils.__Global.StringOfBytes(ReadField(Blob, ref Pos)) != "ssh-rsa")
					return false;
				FRSAPublicExponent = TrimZeros(ReadField(Blob, ref Pos));
				FRSAPublicModulus = TrimZeros(ReadField(Blob, ref Pos));
				FIsPublic = true;
				return Len(FRSAPublicModulus) > 0;
			}
			catch (EElSSHKeyStorageError)
			{
				return false;
			}
		}

		bool ParsePublicKeyDSS(byte[] Blob, int Size)
		{
			try
			{
				int Pos = 0;
				if (SBUtils.__Global.StringOfBytes(ReadField(Blob, ref Pos)) != "ssh-dss")
					return false;
				FDSSP = TrimZeros(ReadField(Blob, ref Pos));
				FDSSQ = TrimZeros(ReadField(Blob, ref Pos));
				FDSSG = TrimZeros(ReadField(Blob, ref Pos));
				FDSSY = TrimZeros(ReadField(Blob, ref Pos));
				FIsPublic = true;
				return true;
			}
			catch (EElSSHKeyStorageError)
			{
				return false;
			}
		}

		/// <summary>
		/// An ECDSA blob: the name, the curve's name (one of the table, FCurveID) and the point
		/// 04 X Y, each coordinate half of what follows the 04.
		/// </summary>
		bool ParsePublicKeyECDSA(byte[] Blob, int Size)
		{
			try
			{
				int Pos = 0;
				ReadField(Blob, ref Pos);
				string Curve = SBUtils.__Global.StringOfBytes(ReadField(Blob, ref Pos));
				byte[] Q = ReadField(Blob, ref Pos);
				if (FCurveID < 0 || Curve != SBSSHConstants.__Global.SSH2CurveIdentifierStrings[FCurveID] || Len(Q) < 3 || Q[0] != 4 || (Q.Length & 1) == 0)
					return false;
				int Half = (Q.Length - 1) / 2;
				FECCQX = SBUtils.__Global.CloneArray(Q, 1, Half);
				FECCQY = SBUtils.__Global.CloneArray(Q, 1 + Half, Half);
				FIsPublic = true;
				return true;
			}
			catch (EElSSHKeyStorageError)
			{
				return false;
			}
		}

		/// <summary>
		/// A public-key file: OpenSSH's one line ("name base64 comment") or the IETF form (RFC 4716,
		/// with its Subject and Comment headers).
		/// </summary>
		protected internal bool ParsePublicKey(byte[] Buffer, int Size)
		{
			string Text = SBUtils.__Global.StringOfBytes(Buffer, 0, Size).Trim();
			byte[] Blob;
			string Comment = null, Subject = null;
			FHeaders.Clear();
			try
			{
				if (Text.StartsWith(IETFPubBegin))
				{
					int End = Text.IndexOf(IETFPubEnd, StringComparison.Ordinal);
					if (End < 0)
						return false;
					string[] Lines = Text.Substring(IETFPubBegin.Length, End - IETFPubBegin.Length).Replace("\r", "").Split('\n');
					var B64 = new System.Text.StringBuilder();
					for (int i = 0; i < Lines.Length; i++)
					{
						string L = Lines[i].Trim();
						if (L.IndexOf(':') > 0)
						{
							while (L.EndsWith("\\") && i + 1 < Lines.Length)
								L = L.Substring(0, L.Length - 1) + Lines[++i].Trim();
							FHeaders.Add(L);
							string Value = L.Substring(L.IndexOf(':') + 1).Trim().Trim('"');
							if (L.StartsWith("Comment:", StringComparison.OrdinalIgnoreCase))
								Comment = Value;
							else if (L.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
								Subject = Value;
						}
						else
							B64.Append(L);
					}
					Blob = Convert.FromBase64String(B64.ToString());
					FKeyFormat = TSBSSHKeyFormat.kfIETF;
				}
				else
				{
					string[] Parts = Text.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
					if (Parts.Length < 2)
						return false;
					Blob = Convert.FromBase64String(Parts[1]);
					Comment = Parts.Length > 2 ? Parts[2].Trim() : "";
					FKeyFormat = TSBSSHKeyFormat.kfOpenSSH;
				}
			}
			catch (FormatException)
			{
				return false;
			}
			if (LoadPublicKeyFromBlob("", Blob, 0, Blob.Length) != 0)
				return false;
			SetComment(Comment);
			SetSubject(Subject);
			FIsPrivate = false;
			FKeyBlob = SBUtils.__Global.EmptyArray();
			return true;
		}

		#endregion

		#region Private key parsers

		/// <summary>
		/// A private-key file in any of the forms the key saves: OpenSSH's (openssh-key-v1, or the
		/// PEM "RSA/DSA/EC PRIVATE KEY" blocks), the IETF (ssh.com) one or PuTTY's. Returns 0 or an
		/// SB_ERROR_SSH_KEYS_ code.
		/// </summary>
		protected internal int ParsePrivateKey(byte[] Buffer, int Size, string Passphrase)
		{
			string Text = SBUtils.__Global.StringOfBytes(Buffer, 0, Size);
			int Result;
			FHeaders.Clear();
			try
			{
				if (Text.Contains(OpenSSHBegin))
					Result = ParseOpenSSHPrivateKey(Text, Passphrase);
				else if (Text.Contains(IETFPrivBegin))
					Result = ParseIETFPrivateKey(Text, Passphrase);
				else if (Text.StartsWith("PuTTY-User-Key-File-2:"))
					Result = ParsePuTTYPrivateKey(Buffer, Size, Passphrase);
				else if (Text.Contains("-----BEGIN "))
					Result = ParsePEMPrivateKey(Buffer, Size, Passphrase);
				else
					Result = 3330;
			}
			catch (Exception Ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(Ex))
					throw;
				Result = 3330;
			}
			return Result;
		}

		int ParsePEMPrivateKey(byte[] Buffer, int Size, string Passphrase)
		{
			byte[] Der = null;
			int DerSize = 0;
			string Header = "";
			int R = SBPEM.__Global.Decode(SBUtils.__Global.CloneArray(Buffer, 0, Size), ref Der, Passphrase, ref DerSize, ref Header);
			if (R == SBPEM.__Global.PEM_DECODE_RESULT_INVALID_PASSPHRASE)
				return 3337;
			if (R == SBPEM.__Global.PEM_DECODE_RESULT_UNKNOWN_CIPHER)
				return 3338;
			if (R != SBPEM.__Global.PEM_DECODE_RESULT_OK)
				return 3330;
			if (Header == "RSA PRIVATE KEY")
				FAlgorithm = 0;
			else if (Header == "DSA PRIVATE KEY")
				FAlgorithm = 1;
			else if (Header == "EC PRIVATE KEY")
				FAlgorithm = 2;
			else
				return 3333;
			FKeyBlob = SBUtils.__Global.CloneArray(Der, 0, DerSize);
			FKeyFormat = TSBSSHKeyFormat.kfOpenSSH;
			// A wrong passphrase deciphers to bytes that are no key (or that the key parser refuses).
			bool Loaded;
			try
			{
				Loaded = LoadKeyBlob();
			}
			catch (Exception) when (Passphrase.Length > 0)
			{
				Loaded = false;
			}
			if (!Loaded)
				return Passphrase.Length > 0 ? 3337 : 3330;
			return 0;
		}

		static byte[] Base64Between(string Text, string Begin, string End, out string Head)
		{
			int B = Text.IndexOf(Begin, StringComparison.Ordinal) + Begin.Length;
			int E = Text.IndexOf(End, B, StringComparison.Ordinal);
			if (E < 0)
				throw new EElSSHKeyStorageError("Invalid private key");
			var Head64 = new System.Text.StringBuilder();
			var Body = new System.Text.StringBuilder();
			string[] Lines = Text.Substring(B, E - B).Replace("\r", "").Split('\n');
			for (int i = 0; i < Lines.Length; i++)
			{
				string L = Lines[i].Trim();
				if (L.IndexOf(':') > 0)
				{
					while (L.EndsWith("\\") && i + 1 < Lines.Length)
						L = L.Substring(0, L.Length - 1) + Lines[++i].Trim();
					Head64.Append(L).Append('\n');
				}
				else
					Body.Append(L);
			}
			Head = Head64.ToString();
			return Convert.FromBase64String(Body.ToString());
		}

		/// <summary>
		/// The AES cipher of an OpenSSH key file (CTR or CBC, 128/192/256-bit) over Data in place.
		/// </summary>
		static void OpenSSHCrypt(string Cipher, byte[] KeyIV, byte[] Data, bool Encrypt)
		{
			int KeySize = Cipher.StartsWith("aes128") ? 16 : Cipher.StartsWith("aes192") ? 24 : 32;
			var St = new SBSSHCommon.TElSSHCipherState(Cipher, "hmac-sha1");
			St.Init(SBUtils.__Global.CloneArray(KeyIV, KeySize, 16), SBUtils.__Global.CloneArray(KeyIV, 0, KeySize), new byte[20], Encrypt);
			byte[] R = St.Transform(Data, 0, Data.Length);
			Array.Copy(R, Data, R.Length);
		}

		/// <summary>
		/// openssh-key-v1: magic, cipher, KDF (bcrypt with salt and rounds), one public key and the
		/// (enciphered) private section: two equal check words, the key's numbers and its comment.
		/// </summary>
		int ParseOpenSSHPrivateKey(string Text, string Passphrase)
		{
			string Head;
			byte[] B = Base64Between(Text, OpenSSHBegin, OpenSSHEnd, out Head);
			if (!SBUtils.__Global.CompareMem(B, 0, OpenSSHMagic, 0, OpenSSHMagic.Length))
				return 3330;
			int Pos = OpenSSHMagic.Length;
			string Cipher = SBUtils.__Global.StringOfBytes(ReadField(B, ref Pos));
			string Kdf = SBUtils.__Global.StringOfBytes(ReadField(B, ref Pos));
			byte[] KdfOptions = ReadField(B, ref Pos);
			int Count = (int)SBSSHUtils.__Global.ReadLength(B, Pos, B.Length - Pos);
			Pos += 4;
			if (Count != 1)
				return 3330;
			ReadField(B, ref Pos);
			byte[] Priv = ReadField(B, ref Pos);
			if (Cipher != "none")
			{
				if (Kdf != "bcrypt" || !Cipher.StartsWith("aes"))
					return 3338;
				if (string.IsNullOrEmpty(Passphrase))
					return 3337;
				int KPos = 0;
				FKDFSalt = ReadField(KdfOptions, ref KPos);
				FKDFRounds = (int)SBSSHUtils.__Global.ReadLength(KdfOptions, KPos, KdfOptions.Length - KPos);
				int KeySize = Cipher.StartsWith("aes128") ? 16 : Cipher.StartsWith("aes192") ? 24 : 32;
				OpenSSHCrypt(Cipher, BCrypt_PBKDF(Passphrase, FKDFSalt, KeySize + 16, FKDFRounds), Priv, false);
			}
			Pos = 0;
			uint Check1 = SBSSHUtils.__Global.ReadLength(Priv, 0, Priv.Length), Check2 = SBSSHUtils.__Global.ReadLength(Priv, 4, Priv.Length - 4);
			if (Check1 != Check2)
				return 3337;
			FEncryptionCheckInt = Check1;
			Pos = 8;
			string Type = SBUtils.__Global.StringOfBytes(ReadField(Priv, ref Pos));
			if (Type == "ssh-rsa")
			{
				FAlgorithm = 0;
				FRSAPublicModulus = ReadField(Priv, ref Pos);
				FRSAPublicExponent = ReadField(Priv, ref Pos);
				FRSAPrivateExponent = ReadField(Priv, ref Pos);
				FRSAIQMP = ReadField(Priv, ref Pos);
				FRSAP = ReadField(Priv, ref Pos);
				FRSAQ = ReadField(Priv, ref Pos);
			}
			else if (Type == "ssh-dss")
			{
				FAlgorithm = 1;
				FDSSP = ReadField(Priv, ref Pos);
				FDSSQ = ReadField(Priv, ref Pos);
				FDSSG = ReadField(Priv, ref Pos);
				FDSSY = ReadField(Priv, ref Pos);
				FDSSX = ReadField(Priv, ref Pos);
			}
			else if (Type.StartsWith("ecdsa-sha2-"))
			{
				FAlgorithm = 2;
				FCurveID = Array.IndexOf(SBSSHConstants.__Global.SSH2CurveIdentifierStrings, SBUtils.__Global.StringOfBytes(ReadField(Priv, ref Pos)));
				if (FCurveID < 0)
					return 3333;
				byte[] Q = ReadField(Priv, ref Pos);
				int Half = (Len(Q) - 1) / 2;
				FECCQX = SBUtils.__Global.CloneArray(Q, 1, Half);
				FECCQY = SBUtils.__Global.CloneArray(Q, 1 + Half, Half);
				FECCD = TrimZeros(ReadField(Priv, ref Pos));
			}
			else
				return 3333;
			FComment = ReadField(Priv, ref Pos);
			TrimParams();
			FKeyFormat = TSBSSHKeyFormat.kfOpenSSH;
			return BuildKeyBlob() ? 0 : 3330;
		}

		/// <summary>
		/// The IETF (ssh.com) private key: magic, the key type, the cipher (none or 3des-cbc under
		/// SSHCOMDeriveKey) and the numbers, each as a bit count and its bytes.
		/// </summary>
		int ParseIETFPrivateKey(string Text, string Passphrase)
		{
			string Head;
			byte[] B = Base64Between(Text, IETFPrivBegin, IETFPrivEnd, out Head);
			foreach (string H in Head.Split('\n'))
				if (H.Length > 0)
				{
					FHeaders.Add(H);
					string Value = H.Substring(H.IndexOf(':') + 1).Trim().Trim('"');
					if (H.StartsWith("Comment:", StringComparison.OrdinalIgnoreCase))
						SetComment(Value);
					else if (H.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
						SetSubject(Value);
				}
			if (SBSSHUtils.__Global.ReadLength(B, 0, B.Length) != IETFMagic)
				return 3330;
			int Pos = 8;
			string Type = SBUtils.__Global.StringOfBytes(ReadField(B, ref Pos));
			string Cipher = SBUtils.__Global.StringOfBytes(ReadField(B, ref Pos));
			byte[] Data = ReadField(B, ref Pos);
			if (Cipher == "3des-cbc")
			{
				if (string.IsNullOrEmpty(Passphrase) || Len(Data) % 8 != 0)
					return 3337;
				RecodeBlob(__Global.SSHCOMDeriveKey(SBUtils.__Global.BytesOfString(Passphrase)), ref Data);
			}
			else if (Cipher != "none")
				return 3338;
			// A wrong passphrase deciphers to a length that doesn't fit the data (as an int, half of them negative).
			long DataLen = SBSSHUtils.__Global.ReadLength(Data, 0, Data.Length);
			if (DataLen + 4 > Data.Length)
				return 3337;
			Pos = 4;
			if (Type.StartsWith("if-modn"))
			{
				FAlgorithm = 0;
				FRSAPublicExponent = ReadIETFNumber(Data, ref Pos);
				FRSAPrivateExponent = ReadIETFNumber(Data, ref Pos);
				FRSAPublicModulus = ReadIETFNumber(Data, ref Pos);
				FRSAIQMP = ReadIETFNumber(Data, ref Pos);
				FRSAP = ReadIETFNumber(Data, ref Pos);
				FRSAQ = ReadIETFNumber(Data, ref Pos);
			}
			else if (Type.StartsWith("dl-modp"))
			{
				FAlgorithm = 1;
				Pos += 4;
				FDSSP = ReadIETFNumber(Data, ref Pos);
				FDSSG = ReadIETFNumber(Data, ref Pos);
				FDSSQ = ReadIETFNumber(Data, ref Pos);
				FDSSY = ReadIETFNumber(Data, ref Pos);
				FDSSX = ReadIETFNumber(Data, ref Pos);
			}
			else
				return 3333;
			TrimParams();
			FKeyFormat = TSBSSHKeyFormat.kfIETF;
			return BuildKeyBlob() ? 0 : 3330;
		}

		/// <summary>
		/// PuTTY's key file, version 2: the public blob, the private blob (aes256-cbc under
		/// PuTTYDeriveKey when encrypted) and their HMAC-SHA1, which also tells a wrong passphrase.
		/// </summary>
		int ParsePuTTYPrivateKey(byte[] Buffer, int Size, string Passphrase)
		{
			var Fields = new System.Collections.Generic.Dictionary<string, string>();
			byte[] Public = null, Private = null;
			int Index = 0;
			while (Size > 0)
			{
				bool Colon = false;
				int L = __Global.GetLine(Buffer, Index, Size, ref Colon);
				string Line = SBUtils.__Global.StringOfBytes(Buffer, Index, L);
				int Used = L;
				__Global.SkipEOL(Buffer, ref Index, ref Size);
				Index += 0;
				int Sep = Line.IndexOf(": ", StringComparison.Ordinal);
				if (Sep > 0)
				{
					string Name = Line.Substring(0, Sep), Value = Line.Substring(Sep + 2);
					Index += Used;
					Size -= Used;
					__Global.SkipEOL(Buffer, ref Index, ref Size);
					Fields[Name] = Value;
					if (Name == "Public-Lines" || Name == "Private-Lines")
					{
						byte[] Lines = null;
						int Read = ReadLines(Buffer, Index, Size, int.Parse(Value), ref Lines);
						Index += Read;
						Size -= Read;
						byte[] Data = Convert.FromBase64String(SBUtils.__Global.StringOfBytes(Lines));
						if (Name == "Public-Lines") Public = Data; else Private = Data;
					}
				}
				else
				{
					Index += Used;
					Size -= Used;
				}
			}
			string Alg, Enc, Comment, Mac;
			if (!Fields.TryGetValue("PuTTY-User-Key-File-2", out Alg) || !Fields.TryGetValue("Encryption", out Enc) || Public == null || Private == null)
				return 3330;
			Fields.TryGetValue("Comment", out Comment);
			if (Enc == "aes256-cbc")
			{
				if (string.IsNullOrEmpty(Passphrase) || !DecryptBlobAES(Private, 0, Private.Length, __Global.PuTTYDeriveKey(Passphrase)))
					return 3337;
			}
			else if (Enc != "none")
				return 3338;
			byte[] MacData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str(Alg), Str(Enc), Str(SBStrUtils.__Global.StrToUTF8(Comment ?? "")), Str(Public), Str(Private) });
			if (Fields.TryGetValue("Private-MAC", out Mac) && Colons(SBUtils.__Global.DigestToBinary160(__Global.PuTTYHMACSimple(Enc == "none" ? "" : Passphrase, MacData))).Replace(":", "") != Mac.ToLowerInvariant())
				return Enc == "none" ? 3330 : 3337;
			if (LoadPublicKeyFromBlob(Alg, Public, 0, Public.Length) != 0)
				return 3333;
			SetComment(Comment);
			FKeyFormat = TSBSSHKeyFormat.kfPuTTY;
			if (FAlgorithm == 2)
			{
				int Pos = 0;
				FECCD = TrimZeros(ReadField(Private, ref Pos));
				return BuildKeyBlob() ? 0 : 3330;
			}
			return ParsePrivateKeyParams(Private, 0, Private.Length) && LoadKeyBlob() ? 0 : 3330;
		}

		#endregion

		#region Writers

		string EOL(SBUtils.TSBEOLMarker Marker) => Marker == SBUtils.TSBEOLMarker.emCRLF ? "\r\n" : "\n";

		static int PutResult(byte[] Data, ref byte[] Buffer, ref int Size)
		{
			if (Buffer == null || Buffer.Length < Data.Length || Size < Data.Length)
			{
				Size = Data.Length;
				return 3335;
			}
			Array.Copy(Data, Buffer, Data.Length);
			Size = Data.Length;
			return 0;
		}

		static string Wrap(string S, int Width, string Eol)
		{
			var R = new System.Text.StringBuilder();
			for (int i = 0; i < S.Length; i += Width)
				R.Append(S, i, Math.Min(Width, S.Length - i)).Append(Eol);
			return R.ToString();
		}

		/// <summary>
		/// The public key in the form of KeyFormat: the IETF block (RFC 4716) or OpenSSH's line.
		/// When Size is too small, 3335 and the size needed.
		/// </summary>
		public int SavePublicKey(ref byte[] Buffer, ref int Size, SBUtils.TSBEOLMarker EOLMarker)
		{
			if (FAlgorithm == 65535)
				return 3333;
			if (Len(FSSHKeyBlob) == 0)
				RegenerateSSHBlob();
			string Eol = EOL(EOLMarker), Text;
			if (FKeyFormat == TSBSSHKeyFormat.kfIETF)
			{
				UpdateHeaders();
				var S = new System.Text.StringBuilder(IETFPubBegin + Eol);
				for (int i = 0; i < FHeaders.Count; i++)
				{
					string H = FHeaders.get_Strings(i);
					int C = H.IndexOf(':');
					S.Append(get_save_item(H.Substring(0, C + 2), H.Substring(C + 2)).Replace("\r\n", Eol));
				}
				S.Append(EncodeBase64Lines(FSSHKeyBlob).Replace("\n", Eol)).Append(IETFPubEnd).Append(Eol);
				Text = S.ToString();
			}
			else
			{
				string Alg = "";
				int Cnt = Len(FSSHKeyBlob);
				SavePublicKeyToBlob(ref Alg, new byte[Cnt], 0, ref Cnt);
				Text = Alg + " " + Convert.ToBase64String(FSSHKeyBlob) + (Len(FComment) > 0 ? " " + GetComment() : "") + Eol;
			}
			return PutResult(SBStrUtils.__Global.StrToUTF8(Text), ref Buffer, ref Size);
		}

		/// <summary>
		/// The private key in the form of KeyFormat (OpenSSH's openssh-key-v1, IETF, PuTTY, or the
		/// bare key-material blob), enciphered when Passphrase isn't empty.
		/// </summary>
		public int SavePrivateKey(ref byte[] Buffer, ref int Size, string Passphrase)
		{
			if (!FIsPrivate || Len(FKeyBlob) == 0)
				return 3336;
			if (Passphrase == null)
				Passphrase = "";
			byte[] Data;
			try
			{
				switch (FKeyFormat)
				{
					case TSBSSHKeyFormat.sshkfRaw:
						Data = SBUtils.__Global.CloneArray(FKeyBlob);
						break;
					case TSBSSHKeyFormat.kfIETF:
						Data = WriteIETFPrivateKey(Passphrase);
						break;
					case TSBSSHKeyFormat.kfPuTTY:
						Data = WritePuTTYPrivateKey(Passphrase);
						break;
					case TSBSSHKeyFormat.kfOpenSSH:
						Data = WriteOpenSSHPrivateKey(Passphrase);
						break;
					default:
						return 3333;
				}
			}
			catch (Exception Ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(Ex))
					throw;
				return 3334;
			}
			if (Data == null)
				return 3333;
			return PutResult(Data, ref Buffer, ref Size);
		}

		/// <summary>
		/// The key's numbers as the private section of openssh-key-v1 and PuTTY write them.
		/// </summary>
		byte[] OpenSSHPrivateNumbers()
		{
			if (FAlgorithm == 0)
			{
				LoadKeyBlob();
				return SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str("ssh-rsa"), MPInt(FRSAPublicModulus), MPInt(FRSAPublicExponent), MPInt(FRSAPrivateExponent), MPInt(FRSAIQMP), MPInt(FRSAP), MPInt(FRSAQ) });
			}
			if (FAlgorithm == 1)
				return SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str("ssh-dss"), MPInt(FDSSP), MPInt(FDSSQ), MPInt(FDSSG), MPInt(FDSSY), MPInt(FDSSX) });
			if (FAlgorithm == 2)
			{
				string Curve = SBSSHConstants.__Global.SSH2CurveIdentifierStrings[FCurveID];
				return SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str("ecdsa-sha2-" + Curve), Str(Curve),
					Str(SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { new byte[] { 4 }, FECCQX, FECCQY })), MPInt(FECCD) });
			}
			return null;
		}

		byte[] WriteOpenSSHPrivateKey(string Passphrase)
		{
			byte[] Numbers = OpenSSHPrivateNumbers();
			if (Numbers == null)
				return null;
			if (Len(FSSHKeyBlob) == 0)
				RegenerateSSHBlob();
			bool Encrypt = Passphrase.Length > 0;
			if (!FPreserveLoadedKeyParams || FEncryptionCheckInt == 0)
				FEncryptionCheckInt = SBRandom.__Global.SBRndGenerate(uint.MaxValue);
			if (Encrypt && (!FPreserveLoadedKeyParams || Len(FKDFSalt) == 0))
			{
				FKDFSalt = new byte[16];
				SBRandom.__Global.SBRndGenerate(FKDFSalt, 0, 16);
			}
			byte[] Priv = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { SBUtils.__Global.GetBytes32(FEncryptionCheckInt), SBUtils.__Global.GetBytes32(FEncryptionCheckInt), Numbers, Str(FComment) });
			int Block = Encrypt ? 16 : 8, Pad = (Block - Priv.Length % Block) % Block;
			byte[] Padding = new byte[Pad];
			for (int i = 0; i < Pad; i++)
				Padding[i] = (byte)(i + 1);
			Priv = SBUtils.__Global.SBConcatArrays(Priv, Padding);
			if (Encrypt)
				OpenSSHCrypt("aes256-ctr", BCrypt_PBKDF(Passphrase, FKDFSalt, 48, FKDFRounds), Priv, true);
			byte[] File = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { OpenSSHMagic, Str(Encrypt ? "aes256-ctr" : "none"), Str(Encrypt ? "bcrypt" : "none"),
				Str(Encrypt ? SBUtils.__Global.SBConcatArrays(Str(FKDFSalt), SBUtils.__Global.GetBytes32((uint)FKDFRounds)) : SBUtils.__Global.EmptyArray()),
				SBUtils.__Global.GetBytes32(1), Str(FSSHKeyBlob), Str(Priv) });
			return SBUtils.__Global.BytesOfString(OpenSSHBegin + "\n" + Wrap(Convert.ToBase64String(File), 70, "\n") + OpenSSHEnd + "\n");
		}

		byte[] WriteIETFPrivateKey(string Passphrase)
		{
			if (FAlgorithm != 0 && FAlgorithm != 1)
				return null;
			byte[] Numbers = Tel_ssh_write_encrypted_private_key();
			if (FAlgorithm == 1)
				Numbers = SBUtils.__Global.SBConcatArrays(SBUtils.__Global.GetBytes32(0), Numbers);
			byte[] Data = SBUtils.__Global.SBConcatArrays(SBUtils.__Global.GetBytes32((uint)Numbers.Length), Numbers);
			bool Encrypt = Passphrase.Length > 0;
			if (Encrypt)
			{
				Data = SBUtils.__Global.SBConcatArrays(Data, new byte[(8 - Data.Length % 8) % 8]);
				EncryptBlob3DES(__Global.SSHCOMDeriveKey(SBUtils.__Global.BytesOfString(Passphrase)), ref Data);
			}
			byte[] Body = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str(FAlgorithm == 0 ? IETFRSAType : IETFDSSType), Str(Encrypt ? "3des-cbc" : "none"), Str(Data) });
			byte[] File = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { SBUtils.__Global.GetBytes32(IETFMagic), SBUtils.__Global.GetBytes32((uint)(Body.Length + 8)), Body });
			UpdateHeaders();
			var S = new System.Text.StringBuilder(IETFPrivBegin + "\r\n");
			for (int i = 0; i < FHeaders.Count; i++)
			{
				string H = FHeaders.get_Strings(i);
				int C = H.IndexOf(':');
				S.Append(get_save_item(H.Substring(0, C + 2), H.Substring(C + 2)));
			}
			S.Append(EncodeBase64Lines(File).Replace("\n", "\r\n")).Append(IETFPrivEnd).Append("\r\n");
			return SBStrUtils.__Global.StrToUTF8(S.ToString());
		}

		byte[] WritePuTTYPrivateKey(string Passphrase)
		{
			byte[] Private;
			if (FAlgorithm == 0)
			{
				LoadKeyBlob();
				Private = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { MPInt(FRSAPrivateExponent), MPInt(FRSAP), MPInt(FRSAQ), MPInt(FRSAIQMP) });
			}
			else if (FAlgorithm == 1)
				Private = MPInt(FDSSX);
			else if (FAlgorithm == 2)
				Private = MPInt(FECCD);
			else
				return null;
			if (Len(FSSHKeyBlob) == 0)
				RegenerateSSHBlob();
			string Alg = "";
			int Cnt = Len(FSSHKeyBlob);
			SavePublicKeyToBlob(ref Alg, new byte[Cnt], 0, ref Cnt);
			bool Encrypt = Passphrase.Length > 0;
			string Enc = Encrypt ? "aes256-cbc" : "none";
			if (Encrypt)
			{
				byte[] Pad = new byte[(16 - Private.Length % 16) % 16];
				byte[] Hash = SBHashFunction.TElHashFunction.Hash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, Private, 0, Private.Length);
				Array.Copy(Hash, Pad, Pad.Length);
				Private = SBUtils.__Global.SBConcatArrays(Private, Pad);
			}
			byte[] MacData = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str(Alg), Str(Enc), Str(FComment), Str(FSSHKeyBlob), Str(Private) });
			string Mac = Colons(SBUtils.__Global.DigestToBinary160(__Global.PuTTYHMACSimple(Passphrase, MacData))).Replace(":", "");
			if (Encrypt)
				TransformBlobCBC(Private, 0, Private.Length, __Global.PuTTYDeriveKey(Passphrase));
			string Pub64 = Wrap(Convert.ToBase64String(FSSHKeyBlob), 64, "\r\n"), Priv64 = Wrap(Convert.ToBase64String(Private), 64, "\r\n");
			string Text = "PuTTY-User-Key-File-2: " + Alg + "\r\nEncryption: " + Enc + "\r\nComment: " + GetComment() + "\r\nPublic-Lines: " + (Pub64.Split('\n').Length - 1) + "\r\n" + Pub64 +
				"Private-Lines: " + (Priv64.Split('\n').Length - 1) + "\r\n" + Priv64 + "Private-MAC: " + Mac + "\r\n";
			return SBStrUtils.__Global.StrToUTF8(Text);
		}

		#endregion
	}
}
