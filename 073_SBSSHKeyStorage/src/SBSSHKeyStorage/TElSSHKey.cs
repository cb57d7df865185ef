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
}
