/*
 * Creates, loads, saves and exports an SSH key held in a TElSSHKey, and exposes its parts as
 * properties. Loading and generation write the per-algorithm fields (RSA, DSS or EC arrays plus
 * FAlgorithm and FCurveID), then call RegenerateSSHBlob so FSSHKeyBlob matches them. Public-key
 * loads and GenerateEC also call SetupKeyMaterial afterwards. File overloads open a FileStream and
 * hand it to the stream overloads, which fill a byte buffer and pass it to the parse or encode
 * routines. Save routines call the encoder twice: the first call yields the size, the second fills
 * a buffer of that size.
 */
using System;
using System.IO;
using SBUtils;
using SBTypes;
using SBStrUtils;
using SBSSHConstants;
using SBPublicKeyCrypto;
using SBStringList;
using SBCryptoProv;
using SBX509;

namespace SBSSHKeyStorage
{
	public partial class TElSSHKey : TSBDisposableBase
	{
		/// <summary>
		/// Builds a new EC key for the curve index (0 to 12, an index into the SSH curve tables)
		/// and fills FECCD, FECCQX, FECCQY and FKeyBlob. Returns 0 on success, 3339 for an index
		/// outside 0 to 12, and 3334 if anything in the try block throws. Throws EElLicenseError
		/// when neither package check passes. Headers are cleared before the range check, so a
		/// rejected index still empties them.
		/// </summary>
		public int GenerateEC(int Curve)
		{
			SBUtils.__Global.CheckLicenseKey(3);
			if (SBUtils.__Global.SwSPackageIncluded(13) || SBUtils.__Global.SwSPackageIncluded(14))
			{
				FHeaders.Clear();
				SBPublicKeyCrypto.TElECKeyMaterial LKey = new SBPublicKeyCrypto.TElECKeyMaterial();
				int Result = 0;
				try
				{
					// Returning here still runs the finally block, so LKey is freed on this path
					// too.
					if (Curve < 0 || Curve > 12)
					{
						Result = 3339;
						return Result;
					}

					LKey.Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[Curve];

					int FieldSize;

					// Byte length of a coordinate from the bit length of P. For field type 24577
					// it is ceil(bits/8); otherwise (bits+6)>>3. For a 521-bit P that gives 66 and
					// 65; for a 256-bit P both give 32.
					if (LKey.FieldType == 24577)
						FieldSize = (int)(((
							 SBUtils.__Global.BufferBitCount(LKey.P, 0, (LKey.P != null) ? LKey.P.Length : 0)+7) >> 3));
					else
						FieldSize = (int)(((
							 SBUtils.__Global.BufferBitCount(LKey.P, 0, (LKey.P != null) ? LKey.P.Length : 0)+7-1) >> 3));

					LKey.Generate();

					SBUtils.__Global.SetLength(ref FECCD, (LKey.D != null) ? LKey.D.Length : 0);
					SBUtils.__Global.SBMove(LKey.D, 0, FECCD, 0, (LKey.D != null) ? LKey.D.Length : 0);

					// QX is right-aligned into a FieldSize buffer and the leading gap is zeroed.
					// For example, with FieldSize 32 and a 31-byte QX, the copy starts at offset 1
					// and byte 0 is set to 0, so both coordinates always have the same fixed
					// width.
					SBUtils.__Global.SetLength(ref FECCQX, FieldSize);
					SBUtils.__Global.SBMove(LKey.QX, 0, FECCQX, FieldSize - ((LKey.QX != null) ? LKey.QX.Length : 0),
						(LKey.QX != null) ? LKey.QX.Length : 0);
					for (int i = 0; i <= (int)((
						 FieldSize - ((LKey.QX != null) ? LKey.QX.Length : 0) - 1)); ++i)
						FECCQX[i] = 0;

					SBUtils.__Global.SetLength(ref FECCQY, FieldSize);
					SBUtils.__Global.SBMove(LKey.QY, 0, FECCQY, FieldSize - ((LKey.QY != null) ? LKey.QY.Length : 0),
						(LKey.QY != null) ? LKey.QY.Length : 0);
					for (int i = 0; i <= (int)((
						 FieldSize - ((LKey.QY != null) ? LKey.QY.Length : 0) - 1)); ++i)
						FECCQY[i] = 0;

					// The first call is made with Size 0 and reports the needed length in Size;
					// FKeyBlob is then sized to that, and the second call does the real encoding.
					int Size = 0;
					LKey.EncodePrivateKey(FECCD, 0, (FECCD != null) ? FECCD.Length : 0, 
						FECCQX, 0, (FECCQX != null) ? FECCQX.Length : 0, FECCQY, 0, (FECCQY != null) ? FECCQY.Length : 0, LKey.Curve, ref FKeyBlob, 0, ref Size);
					SBUtils.__Global.SetLength(ref FKeyBlob, Size);
					LKey.EncodePrivateKey(FECCD, 0, (FECCD != null) ? FECCD.Length : 0, 
						FECCQX, 0, (FECCQX != null) ? FECCQX.Length : 0, FECCQY, 0, (FECCQY != null) ? FECCQY.Length : 0, LKey.Curve, ref FKeyBlob, 0, ref Size);

					FCurveID = Curve;
					FAlgorithm = 2;
				}
				catch (Exception)
				{
					Result = 3334;
				}
				finally
				{
					object copyOfLKey = LKey;
					SBUtils.__Global.FreeAndNil(ref copyOfLKey);
					LKey = (TElECKeyMaterial)copyOfLKey;
				}
				// Key state is finished only on success: params are trimmed, the SSH blob is
				// rebuilt from the new fields, and the key is marked private before
				// SetupKeyMaterial runs.
				if (Result == 0)
				{
					TrimParams();
					RegenerateSSHBlob();
					FIsPrivate = true;

					SetupKeyMaterial();
				}

				return Result;
			}
			else
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
		}

		/// <summary>
		/// Any exception while opening the file goes to DefaultExceptionHandler, which decides
		/// whether to rethrow it; otherwise the call returns 3331. The stream is freed after the
		/// stream overload returns.
		/// </summary>
		public int LoadPublicKey(string PublicKeyFile)
		{
			System.IO.FileStream KeyFile;
			try
			{
				KeyFile = new System.IO.FileStream(PublicKeyFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				return 3331;
			}
			try
			{
				return LoadPublicKey(KeyFile);
			}
			finally
			{
				// FreeAndNil takes an object by ref, so the FileStream goes through an object
				// variable and is cast back.
				object copyOfKeyFile = KeyFile;
				SBUtils.__Global.FreeAndNil(ref copyOfKeyFile);
				KeyFile = (FileStream)copyOfKeyFile;
			}
		}

		/// <summary>
		/// Reads KeyStream.Length bytes with a single Read into one buffer, then parses them.
		/// Returns 3329 if ParsePublicKey rejects the data, and in that case the blob and key
		/// material are left alone. The buffer is released on every path.
		/// </summary>
		public int LoadPublicKey(System.IO.Stream KeyStream)
		{
			byte[] Buffer = null;

			try
			{
				SBUtils.__Global.SetLength(ref Buffer, (int)KeyStream.Length);
				KeyStream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
				if (!ParsePublicKey(Buffer, (Buffer != null) ? Buffer.Length : 0))
				{
					return 3329;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}

			RegenerateSSHBlob();

			SetupKeyMaterial();

			return 0;
		}

		/// <summary>
		/// Same result codes as the stream overload, but parses the caller's buffer directly over
		/// its first Size bytes.
		/// </summary>
		public int LoadPublicKey(byte[] Buffer, int Size)
		{
			int Result;
			if (!ParsePublicKey(Buffer, Size))
			{
				Result = 3329;
			}
			else
			{
				RegenerateSSHBlob();

				SetupKeyMaterial();

				Result = 0;
			}
			return Result;
		}

		/// <summary>
		/// Opening errors follow the same path as LoadPublicKey: the handler decides whether to
		/// rethrow; otherwise the result is 3331.
		/// </summary>
		public int LoadPrivateKey(string PrivateKeyFile, string Passphrase = "")
		{
			System.IO.FileStream KeyFile;
			try
			{
				KeyFile = new System.IO.FileStream(PrivateKeyFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				return 3331;
			}
			try
			{
				return LoadPrivateKey(KeyFile, Passphrase);
			}
			finally
			{
				object copyOfKeyFile = KeyFile;
				SBUtils.__Global.FreeAndNil(ref copyOfKeyFile);
				KeyFile = (FileStream)copyOfKeyFile;
			}
		}

		/// <summary>
		/// Closes KeyStream after reading it, so the caller cannot go on using the stream. Returns
		/// whatever ParsePrivateKey returns, and rebuilds the SSH blob only when that is 0. Unlike
		/// the public loaders, SetupKeyMaterial is not called here.
		/// </summary>
		public int LoadPrivateKey(System.IO.Stream KeyStream, string Passphrase = "")
		{
			var result = default(int);
			var Buffer = SBUtils.__Global.EmptyArray();

			try
			{
				SBUtils.__Global.SetLength(ref Buffer, (int)KeyStream.Length);
				KeyStream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
				KeyStream.Close();

				int nativeResult;
				nativeResult = ParsePrivateKey(Buffer, (Buffer != null) ? Buffer.Length : 0, Passphrase);
				result = nativeResult;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}

			if (result == 0)
			{
				RegenerateSSHBlob();
			}

			return result;
		}

		public int LoadPrivateKey(byte[] Buffer, int Size, string Passphrase = "")
		{
			int Result = ParsePrivateKey(Buffer, Size, Passphrase);
			if (Result == 0)
			{
				RegenerateSSHBlob();
			}

			return Result;
		}

		/// <summary>
		/// FileMode.Create truncates or creates the file before any encoding, so the file exists
		/// even if saving fails. Exceptions from opening the file are mapped to 3332 unless the
		/// handler rethrows them.
		/// </summary>
		public int SavePublicKey(string PublicKeyFile, SBUtils.TSBEOLMarker EOLMarker = default(SBUtils.TSBEOLMarker))
		{
			try
			{
				var KeyFile = new System.IO.FileStream(PublicKeyFile, System.IO.FileMode.Create);
				try
				{
					return SavePublicKey(KeyFile, EOLMarker);
				}
				finally
				{
					KeyFile.Close();
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				return 3332;
			}

		}

		/// <summary>
		/// The sizing call always uses the default EOL marker, and its result code is ignored. The
		/// second call, with the requested marker, gives the result. A write failure becomes 3332
		/// unless the handler rethrows it.
		/// </summary>
		public int SavePublicKey(System.IO.Stream KeyStream, SBUtils.TSBEOLMarker EOLMarker = default(SBUtils.TSBEOLMarker))
		{
			byte[] Buffer = null;
			int Size = 0;
			SavePublicKey(ref Buffer, ref Size, default(SBUtils.TSBEOLMarker));

			SBUtils.__Global.SetLength(ref Buffer, Size);

			int Result = SavePublicKey(ref Buffer, ref Size, EOLMarker);
			if (Result == 0)
			{
				try
				{
					KeyStream.Write(Buffer, 0, Size);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;

					Result = 3332;
				}
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}

			return Result;
		}

		/// <summary>
		/// Two-pass encoding like SavePublicKey(Stream). The passphrase is passed to both calls,
		/// and only the second call's result counts.
		/// </summary>
		public int SavePrivateKey(System.IO.Stream KeyStream, string Passphrase = "")
		{
			byte[] Buffer = null;
			int Size = 0;

			SavePrivateKey(ref Buffer, ref Size, Passphrase);

			SBUtils.__Global.SetLength(ref Buffer, Size);

			int Result = SavePrivateKey(ref Buffer, ref Size, Passphrase);
			if (Result == 0)
			{
				try
				{
					KeyStream.Write(Buffer, 0, Size);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;

					Result = 3332;
				}
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}

			return Result;
		}

		/// <summary>
		/// Opens with FileMode.Create, so an existing file is replaced. Open errors map to 3332
		/// unless DefaultExceptionHandler rethrows.
		/// </summary>
		public int SavePrivateKey(string PrivateKeyFile, string Passphrase = "")
		{
			try
			{
				var KeyFile = new System.IO.FileStream(PrivateKeyFile, System.IO.FileMode.Create);
				try
				{
					return SavePrivateKey(KeyFile, Passphrase);
				}
				finally
				{
					KeyFile.Close();
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				return 3332;
			}
		}

		/// <summary>
		/// Copies Certificate into FCert, which is created on first use, and sets the key format to
		/// X.509. IsPrivate follows the certificate's PrivateKeyExists. The key material's type
		/// chooses the algorithm code: 2 for EC (with the curve mapped to an SSH index), 0 for RSA,
		/// 1 for DSA, and 65535 for anything else. The SSH blob is not rebuilt here.
		/// </summary>
		public void Import(SBX509.TElX509Certificate Certificate)
		{
			if ((object)FCert == null)
				FCert = new SBX509.TElX509Certificate((SBUtils.TSBComponentBase)null);

			Certificate.Clone(FCert, true);

			FKeyFormat = TSBSSHKeyFormat.kfX509;
			FIsPrivate = FCert.PrivateKeyExists;

			if ((object)FCert.KeyMaterial is SBPublicKeyCrypto.TElECKeyMaterial)
			{
				FCurveID = SBBCurveToSSHCurve((FCert.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial).Curve);

				FAlgorithm = 2;
				FECCD = (FCert.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial).D;
				FECCQX = (FCert.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial).X;
				FECCQY = (FCert.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial).Y;
			}
			else if ((object)FCert.KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial)
			{
				FAlgorithm = 0;
				FRSAPublicExponent = (FCert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).PublicExponent;
				FRSAPublicModulus = (FCert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).PublicModulus;
				FRSAPrivateExponent = (FCert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).PrivateExponent;
			}
			else if ((object)FCert.KeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)
			{
				FAlgorithm = 1;
				FDSSP = (FCert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).P;
				FDSSQ = (FCert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).Q;
				FDSSG = (FCert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).G;
				FDSSY = (FCert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).Y;
				FDSSX = (FCert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).X;
			}
			else
			{
				FAlgorithm = 65535;
			}
		}

		/// <summary>
		/// Returns 3333 if no algorithm is recognised, 3329 if parsing fails, and 0 on success.
		/// Only on success is the parsed data stored as FSSHKeyBlob.
		/// </summary>
		public int LoadPublicKeyFromBlob(string AlgName, byte[] Buffer, int StartIndex, int Count)
		{
			string str;
			string SSH2CurveIdentifierString;
			byte[] CurveName = null;

			// Reset first, so any name that matches no branch below leaves 65535 and ends in 3333.
			FAlgorithm = 65535;

			if (SBUtils.__Global.CompareStr(AlgName, "ssh-rsa") == 0)
			{
				FAlgorithm = 0;
			}
			else
				if (SBUtils.__Global.CompareStr(AlgName, "ssh-dss") == 0)
				{
					FAlgorithm = 1;
				}
				else

					if (SBStrUtils.__Global.StringIndexOf(AlgName, "ecdsa-sha2-") == 0) // name starts with ecdsa-sha2-
					{
						// The part of AlgName after the prefix must equal one of the 13 curve
						// identifier strings exactly. FCurveID stays -1 when there is no match,
						// and the algorithm then stays unknown.
						FCurveID = -1;

						str = SBStrUtils.__Global.StringSubstring(AlgName, "ecdsa-sha2-".Length);

						for (int I = 0; I <= 12; I++)
						{
							SSH2CurveIdentifierString = SBSSHConstants.__Global.SSH2CurveIdentifierStrings[I];

							if (SBUtils.__Global.CompareStr(str, SSH2CurveIdentifierString) == 0)
							{
								FCurveID = I;
								break;
							}
						}

						if (FCurveID == -1)
						{
							FAlgorithm = 65535;
						}
						else
						{
							FAlgorithm = 2;
						}
					}
					else if (((!(AlgName != null)) ? 0 : AlgName.Length) == 0)
						if (Count >= SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_RSA) && 
							SBUtils.__Global.CompareMem(Buffer, StartIndex, SBSSHConstants.__Global.SSHKEY_PREFIX_RSA, 0, SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_RSA)))
						{
							FAlgorithm = 0;
						}
						else if (Count >= SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_DSS) && 
							SBUtils.__Global.CompareMem(Buffer, StartIndex, SBSSHConstants.__Global.SSHKEY_PREFIX_DSS, 0, SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_DSS)))
						{
							FAlgorithm = 1;
						}
						else if ((Count >= SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA) || 
							Count >= SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519)) && 
							(SBUtils.__Global.CompareMem(Buffer, StartIndex, SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA, 0, SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA)) || 
							SBUtils.__Global.CompareMem(Buffer, StartIndex, SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519, 0, SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519))))
						{
							try
							{
								FCurveID = -1;

								for (int i = 0; i <= 12; i++)
								{
									CurveName = SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[i]);

									// The curve name is checked right after either ECDSA prefix,
									// whichever one matched, and the first match in table order
									// sets FCurveID.
									if (SBUtils.__Global.CompareMem(Buffer, StartIndex + 
										SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA), CurveName, 0, (CurveName != null) ? 
										CurveName.Length : 0) ||
										SBUtils.__Global.CompareMem(Buffer, StartIndex + SBUtils.__Global.ConstLength(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519), CurveName, 0, 
										(CurveName != null) ? CurveName.Length : 0))
									{
										FCurveID = i;
										break;
									}
								}

								if (FCurveID == -1)
								{
									FAlgorithm = 65535;
								}
								else
								{
									FAlgorithm = 2;
								}
							}
							finally
							{
								SBUtils.__Global.ReleaseArray(ref CurveName);
							}
						}

			if (FAlgorithm == 65535)
			{
				return 3333;
			}

			int Result = 0;

			// Parsing works on a copy of exactly Count bytes taken from StartIndex, so the
			// caller's offsets don't reach the parsers.
			byte[] Bytes = SBUtils.__Global.CloneArray(Buffer, StartIndex, Count);
			if (FAlgorithm == 0)
			{
				if (!ParsePublicKeyRSA(Bytes, (Bytes != null) ? Bytes.Length : 0))
				{
					Result = 3329;
				}
			}
			else
				if (FAlgorithm == 1)
				{
					if (!ParsePublicKeyDSS(Bytes, (Bytes != null) ? Bytes.Length : 0))
					{
						Result = 3329;
					}
				}
				else
					if (FAlgorithm == 2)
					{
						if (!ParsePublicKeyECDSA(Bytes, (Bytes != null) ? Bytes.Length : 0))
						{
							Result = 3329;
						}
					}
					else
					{
						Result = 3334;
					}

			if (Result == 0)
			{
				SBUtils.__Global.SetLength(ref FSSHKeyBlob, (Bytes != null) ? Bytes.Length : 0);
				SBUtils.__Global.SBMove(Bytes, 0, FSSHKeyBlob, 0, (Bytes != null) ? Bytes.Length : 0);
			}

			SBUtils.__Global.ReleaseArray(ref Bytes);

			return Result;
		}

		/// <summary>
		/// When Count is smaller than the blob, Count is set to the needed length and 3335 is
		/// returned with nothing copied. For example, a 51-byte blob with Count 40 gives Count 51,
		/// so a caller can ask once to learn the size and again to copy. An empty blob is rebuilt
		/// before the check.
		/// </summary>
		public int SavePublicKeyToBlob(ref string AlgName, byte[] Buffer, int StartIndex, ref int Count)
		{
			if ((FSSHKeyBlob != null ? FSSHKeyBlob.Length : 0) == 0)
				RegenerateSSHBlob();

			if (Count < (FSSHKeyBlob != null ? FSSHKeyBlob.Length : 0))
			{
				Count = (FSSHKeyBlob != null ? FSSHKeyBlob.Length : 0);
				return 3335;
			}
			else
			{
				Count = (FSSHKeyBlob != null ? FSSHKeyBlob.Length : 0);
				SBUtils.__Global.SBMove(FSSHKeyBlob, 0, Buffer, StartIndex, Count);

				if (Algorithm == 0)
				{
					AlgName = "ssh-rsa";
				}
				else
					if (Algorithm == 1)
					{
						AlgName = "ssh-dss";
					}
					else
						if (Algorithm == 2)
						{
							// An EC key whose curve index is outside the 13 table entries, or an
							// unknown algorithm, returns an empty AlgName but still 0.
							if (FCurveID >= 0 && FCurveID <= 12)
							{
								AlgName = "ecdsa-sha2-" + SBSSHConstants.__Global.SSH2CurveIdentifierStrings[FCurveID];
							}
							else
							{
								AlgName = "";
							}
						}
						else
						{
							AlgName = "";
						}

				return 0;
			}
		}

		public byte[] RSAPublicExponent
		{
			get
			{
				return FRSAPublicExponent;
			}
			set
			{
				FRSAPublicExponent = value;
			}
		}

		public byte[] RSAPublicModulus
		{
			get
			{
				return FRSAPublicModulus;
			}
			set
			{
				FRSAPublicModulus = value;
			}
		}

		public byte[] RSAPrivateExponent
		{
			get
			{
				return FRSAPrivateExponent;
			}
			set
			{
				FRSAPrivateExponent = value;
			}
		}

		public byte[] DSSP
		{
			get
			{
				return FDSSP;
			}
			set
			{
				FDSSP = value;
			}
		}

		public byte[] DSSQ
		{
			get
			{
				return FDSSQ;
			}
			set
			{
				FDSSQ = value;
			}
		}

		public byte[] DSSG
		{
			get
			{
				return FDSSG;
			}
			set
			{
				FDSSG = value;
			}
		}

		public byte[] DSSY
		{
			get
			{
				return FDSSY;
			}
			set
			{
				FDSSY = value;
			}
		}

		public byte[] DSSX
		{
			get
			{
				return FDSSX;
			}
			set
			{
				FDSSX = value;
			}
		}

		/// <summary>
		/// Used elsewhere in this file as an index into the SSH curve tables, 0 to 12, or -1 after
		/// a failed curve lookup. The setter does no range check.
		/// </summary>
		public int CurveID
		{
			get
			{
				return FCurveID;
			}
			set
			{
				FCurveID = value;
			}
		}

		public byte[] ECCD
		{
			get
			{
				return FECCD;
			}
			set
			{
				FECCD = value;
			}
		}

		/// <summary>
		/// The setter stores the array as given; the zero-padding to field width that GenerateEC
		/// applies is not applied here.
		/// </summary>
		public byte[] ECCQX
		{
			get
			{
				return FECCQX;
			}
			set
			{
				FECCQX = value;
			}
		}

		public byte[] ECCQY
		{
			get
			{
				return FECCQY;
			}
			set
			{
				FECCQY = value;
			}
		}

		/// <summary>
		/// Each read computes the fingerprint again through GetFingerprintMD5 rather than returning
		/// a stored value.
		/// </summary>
		public SBUtils.TMessageDigest128 FingerprintMD5
		{
			get
			{
				return GetFingerprintMD5();
			}
		}

		public string FingerprintMD5String
		{
			get
			{
				return GetFingerprintMD5String();
			}
		}

		public SBUtils.TMessageDigest160 FingerprintSHA1
		{
			get
			{
				return GetFingerprintSHA1();
			}
		}

		public string FingerprintSHA1String
		{
			get
			{
				return GetFingerprintSHA1String();
			}
		}

		public SBUtils.TMessageDigest256 FingerprintSHA256
		{
			get
			{
				return GetFingerprintSHA256();
			}
		}

		public string FingerprintSHA256String
		{
			get
			{
				return GetFingerprintSHA256String();
			}
		}

		/// <summary>
		/// In this file the codes are 0 for RSA, 1 for DSS, 2 for EC and 65535 for unrecognised.
		/// </summary>
		public int Algorithm
		{
			get
			{
				return FAlgorithm;
			}
			set
			{
				FAlgorithm = value;
			}
		}

		public int Bits
		{
			get
			{
				return GetBits();
			}
		}

		public string Comment
		{
			get
			{
				return GetComment();
			}
			set
			{
				SetComment(value);
			}
		}

		public string Subject
		{
			get
			{
				return GetSubject();
			}
			set
			{
				SetSubject(value);
			}
		}

		public TSBSSHKeyFormat KeyFormat
		{
			get
			{
				return FKeyFormat;
			}
			set
			{
				FKeyFormat = value;
			}
		}

		public int KeyProtectionAlgorithm
		{
			get
			{
				return FKeyProtectionAlgorithm;
			}
			set
			{
				FKeyProtectionAlgorithm = value;
			}
		}

		/// <summary>
		/// Read-only; in this file GenerateEC and Import set it.
		/// </summary>
		public bool IsPrivate
		{
			get
			{
				return FIsPrivate;
			}
		}

		public bool IsPublic
		{
			get
			{
				return FIsPublic;
			}
		}

		public bool IsExtractable
		{
			get
			{
				return GetIsExtractable();
			}
		}

		public SBStringList.TElStringList Headers
		{
			get
			{
				return FHeaders;
			}
		}

		public SBX509.TElX509Certificate Certificate
		{
			get
			{
				return FCert;
			}
		}

        public SBPublicKeyCrypto.TElPublicKeyMaterial KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}
		}

		public bool UsePlatformKeyGeneration
		{
			get
			{
				return FUsePlatformKeyGeneration;
			}
			set
			{
				FUsePlatformKeyGeneration = value;
			}
		}

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}

		public int KDFRounds
		{
			get
			{
				return FKDFRounds;
			}
			set
			{
				FKDFRounds = value;
			}
		}

		public bool PreserveLoadedKeyParams
		{
			get
			{
				return FPreserveLoadedKeyParams;
			}
			set
			{
				FPreserveLoadedKeyParams = value;
			}
		}

		/// <summary>
		/// Writes go through SetKDFSalt, unlike the plain field setters around it.
		/// </summary>
		public byte[] KDFSalt
		{
			get
			{
				return FKDFSalt;
			}
			set
			{
				SetKDFSalt(value);
			}
		}

		public uint EncryptionCheckInt
		{
			get
			{
				return FEncryptionCheckInt;
			}
			set
			{
				FEncryptionCheckInt = value;
			}
		}

		public byte[] RSAIQMP
		{
			get
			{
				return FRSAIQMP;
			}
			set
			{
				FRSAIQMP = value;
			}
		}

		public byte[] RSAP
		{
			get
			{
				return FRSAP;
			}
			set
			{
				FRSAP = value;
			}
		}

		public byte[] RSAQ
		{
			get
			{
				return FRSAQ;
			}
			set
			{
				FRSAQ = value;
			}
		}

		/// <summary>
		/// Matches FieldName at the start of the line at Index and copies the rest of that line
		/// into Res. Returns 0 when the line is shorter than the name or does not start with it,
		/// and Res is then left unchanged.
		/// </summary>
		private int ParseHeaderField(byte[] Buf, int Index, int Size, byte[] FieldName, ref byte[] Res)
		{
			int Limit;

			int NameLength;

			int LResult;

			bool HasGap = false;
			LResult = 0;

			Limit = __Global.GetLine(Buf, Index, Size, ref HasGap);
			NameLength = (FieldName != null) ? FieldName.Length : 0;
			if (Limit < NameLength || !SBUtils.__Global.CompareMem(Buf, Index, FieldName, 0, NameLength))
				return LResult;

			SBUtils.__Global.SetLength(ref Res, Limit - NameLength);

			Index += NameLength;
			SBUtils.__Global.SBMove(Buf, Index, Res, 0, Limit - NameLength);
			Index += Limit - NameLength;

			// Limit becomes Size minus the line length, and SkipEOL lowers it by any end-of-line
			// bytes it steps over. So the result, Size minus Limit, is the line length plus those
			// end-of-line bytes.
			Limit = Size - Limit;
			__Global.SkipEOL(Buf, ref Index, ref Limit);
			return Size - Limit;
		}

	}
}
