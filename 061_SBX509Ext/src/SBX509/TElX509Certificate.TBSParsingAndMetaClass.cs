/*
 * Parses the to-be-signed part of an X.509 certificate from a decoded ASN.1 tree into
 * FtbsCertificate and the issuer, subject and extension fields. It also reads the outer signature
 * algorithm, finishes asynchronous RSA and DSA key generation, and supplies RC4 helpers.
 * LoadTBSCertificate walks the TBS sequence with one index, checking each element's tag before
 * consuming it, and raises EElCertificateException when a required element is missing or mistyped.
 * The nested MetaClass is a singleton that guesses the format of key or certificate data. It tries
 * the instance loaders one after another on an in-memory copy and returns a small integer code.
 */
using System;

using System.Runtime.InteropServices;

namespace SBX509
{
    using SBASN1Tree;

    using SBX509Ext;

    using SBUtils;

    using SBPEM;

    using SBRDN;

    using SBPKCS12;

    using SBPKCS7;

    using SBPKCS8;

    using SBPKIAsync;

    using SBPublicKeyCrypto;

    using SBRC4;

    public partial class TElX509Certificate : System.ComponentModel.Component
    {
        /// <summary>
        /// Fills FtbsCertificate, FIssuerRDN and FSubjectRDN, the name fields and
        /// FCertificateExtensions from the TBSCertificate SEQUENCE. i is the index of the next
        /// unconsumed child, and optional elements advance it only when their tag matches. The
        /// version gates near the end reject trailing elements that the declared version does not
        /// allow.
        /// </summary>
        private void LoadTBSCertificate(TElASN1ConstrainedTag Tag)
        {
            FtbsCertificate.Clear();
            int i = 0;
            byte[] Data;
            FCertificateOffset = (int)Tag.TagOffset;
            FCertificateSize = (int)Tag.TagSize;
            // The optional version is an explicit context tag [0] (128|32 = 0xA0, constructed)
            // that must wrap exactly one INTEGER; otherwise i stays 0 and the first child is read
            // as the serial number.
            if (Tag.GetField(i).CheckType((byte)(128 | 32), true) && ((TElASN1ConstrainedTag)Tag.GetField(i)).Count == 1 && ((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0).CheckType((byte)2, false))
            {
                Data = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0)).Content;
                if (Data != null && Data.Length > 0)
                {
                    // The encoded value is zero-based and the stored one is one-based: an encoded
                    // 2 gives FVersion 3. An empty INTEGER, or an absent version, falls back to 1.
                    FtbsCertificate.FVersion = (byte)(Data[0] + 1);
                }
                else
                {
                    FtbsCertificate.FVersion = (byte)1;
                }

                i++;
            }
            else
            {
                FtbsCertificate.FVersion = (byte)1;
            }

            if (i >= Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (!Tag.GetField(i).CheckType((byte)2, false))
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            Data = ((TElASN1SimpleTag)Tag.GetField(i)).Content;
            FtbsCertificate.FSerialNumber = Data;
            FNegativeSerial = false;
            // An empty or missing serial becomes a single zero byte so the sign check below can
            // safely read index 0.
            if (FtbsCertificate.FSerialNumber == null || FtbsCertificate.FSerialNumber.Length < 1)
            {
                SBUtils.__Global.SetLength(ref FtbsCertificate.FSerialNumber, 1);
                FtbsCertificate.FSerialNumber[0] = 0;
            }

            // A first byte of 0x80 or more would read as negative in two's complement, so a zero
            // byte is prepended and FNegativeSerial set. Example: content 80 01 grows to three
            // bytes, is shifted right by one, and byte 0 is set to 0, giving 00 80 01.
            if (FtbsCertificate.FSerialNumber[0] >= (uint)128)
            {
                SBUtils.__Global.SetLength(ref FtbsCertificate.FSerialNumber, FtbsCertificate.FSerialNumber.Length + 1);
                SBUtils.__Global.Move(FtbsCertificate.FSerialNumber, 0, FtbsCertificate.FSerialNumber, 1, FtbsCertificate.FSerialNumber.Length - 1);
                FtbsCertificate.FSerialNumber[0] = 0;
                FNegativeSerial = true;
            }

            i++;
            if (i >= Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (!Tag.GetField(i).CheckType((byte)(16 | 32), true))
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            // The inner signature AlgorithmIdentifier must be a constructed SEQUENCE (16|32 =
            // 0x30); it is read into FtbsCertificate.FSignature.
            __Global.ReadAlgorithmIdentifier((TElASN1ConstrainedTag)Tag.GetField(i), ref FtbsCertificate.FSignature);
            i++;
            if (i >= Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (!Tag.GetField(i).CheckType((byte)(16 | 32), true))
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            // The issuer RDN is parsed first, then every entry is also added to FIssuerName by OID
            // together with its tag and value.
            ReadRDN((TElASN1ConstrainedTag)Tag.GetField(i), FIssuerRDN);
            for (int index = 0; index <= FIssuerRDN.Count - 1; index++)
            {
                AddFieldByOID(ref FIssuerName, FIssuerRDN.get_OIDs(index), FIssuerRDN.get_Tags(index), FIssuerRDN.get_Values(index));
            }

            i++;
            if (i >= Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (!Tag.GetField(i).CheckType((byte)(16 | 32), true))
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            // Validity must hold exactly two children, notBefore then notAfter, each decoded by
            // ReadDateTime.
            if (((TElASN1ConstrainedTag)Tag.GetField(i)).Count != 2)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            FtbsCertificate.Validity.NotBefore = ReadDateTime(((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0));
            FtbsCertificate.Validity.NotAfter = ReadDateTime(((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(1));
            i++;
            if (i >= Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (!Tag.GetField(i).CheckType((byte)(16 | 32), true))
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            ReadRDN((TElASN1ConstrainedTag)Tag.GetField(i), FSubjectRDN);
            for (int index = 0; index <= FSubjectRDN.Count - 1; index++)
            {
                AddFieldByOID(ref FSubjectName, FSubjectRDN.get_OIDs(index), FSubjectRDN.get_Tags(index), FSubjectRDN.get_Values(index));
            }

            i++;
            if (i >= Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (!Tag.GetField(i).CheckType((byte)(16 | 32), true))
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            ReadSubjectPublicKeyInfo((TElASN1ConstrainedTag)Tag.GetField(i));
            i++;
            // A certificate with FVersion 1 must end after the subject public key info, so any
            // further child is rejected. For later versions, running out of children here is a
            // normal end.
            if (FtbsCertificate.FVersion <= (uint)1 && i < Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (i >= Tag.Count)
            {
                return;
            }

            // The issuer unique ID is an implicit [1] primitive tag (0x81) and is skipped without
            // error when the tag differs. A leading zero byte, which is the unused-bits count of a
            // BIT STRING, causes the content to be trimmed with Copy.
            if (Tag.GetField(i).CheckType((byte)(128 | 1), false))
            {
                FtbsCertificate.FIssuerUniqueID = ((TElASN1SimpleTag)Tag.GetField(i)).Content;
                if (FtbsCertificate.FIssuerUniqueID != null && FtbsCertificate.FIssuerUniqueID.Length > 0 && FtbsCertificate.FIssuerUniqueID[0] == 0)
                {
                    FtbsCertificate.FIssuerUniqueID = SBUtils.__Global.Copy(FtbsCertificate.FIssuerUniqueID, 2, FtbsCertificate.FIssuerUniqueID.Length - 1);
                }

                i++;
            }

            if (i >= Tag.Count)
            {
                return;
            }

            // The subject unique ID is an implicit [2] tag (0x82) and is handled the same way as
            // the issuer ID.
            if (Tag.GetField(i).CheckType((byte)(128 | 2), false))
            {
                FtbsCertificate.FSubjectUniqueID = ((TElASN1SimpleTag)Tag.GetField(i)).Content;
                if (FtbsCertificate.FSubjectUniqueID != null && FtbsCertificate.FSubjectUniqueID.Length > 0 && FtbsCertificate.FSubjectUniqueID[0] == 0)
                {
                    FtbsCertificate.FSubjectUniqueID = SBUtils.__Global.Copy(FtbsCertificate.FSubjectUniqueID, 2, FtbsCertificate.FSubjectUniqueID.Length - 1);
                }

                i++;
            }

            // Anything left after the unique IDs needs FVersion 3 or higher, since only extensions
            // may follow.
            if (FtbsCertificate.FVersion <= (uint)2 && i < Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            if (i >= Tag.Count)
            {
                return;
            }

            // Extensions are an explicit [3] tag (0xA3) that must contain exactly one SEQUENCE of
            // Extension SEQUENCEs; any other shape throws.
            if (Tag.GetField(i).CheckType((byte)(128 | 32 | 3), true))
            {
                if (((TElASN1ConstrainedTag)Tag.GetField(i)).Count == 1 && ((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0).CheckType((byte)(16 | 32), true))
                {
                    int j = 0;
                    byte[] oid;
                    byte[] Value;
                    bool Critical;
                    // The reader stores what it parses in FCertificateExtensions and follows
                    // FStrictMode. It is freed in the finally block even when an extension throws.
                    TElExtensionReader ExtReader = new TElExtensionReader(FCertificateExtensions, FStrictMode);
                    try
                    {
                        for (int index = 0; index <= ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0)).Count - 1; index++)
                        {
                            if (!((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0)).GetField(index).CheckType((byte)(16 | 32), true))
                            {
                                throw new EElCertificateException("Invalid certificate data");
                            }

                            j = 0;
                            TElASN1ConstrainedTag SeqTag = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag.GetField(i)).GetField(0)).GetField(index);
                            // Each Extension is an OID, an optional BOOLEAN critical flag, then an
                            // OCTET STRING. j walks these children and moves past the BOOLEAN only
                            // when one is present.
                            if (j < SeqTag.Count && SeqTag.GetField(j).CheckType((byte)6, false))
                            {
                                oid = ((TElASN1SimpleTag)SeqTag.GetField(j)).Content;
                            }
                            else
                            {
                                throw new EElCertificateException("Invalid certificate data");
                            }

                            j++;
                            if (j < SeqTag.Count && SeqTag.GetField(j).CheckType((byte)1, false))
                            {
                                TElASN1SimpleTag Bl = (TElASN1SimpleTag)SeqTag.GetField(j);
                                // Only a single 0xFF byte counts as true; empty content or a value
                                // such as 0x01 leaves the extension non-critical.
                                Critical = Bl.Content != null && Bl.Content.Length == 1 && Bl.Content[0] == 255;
                                j++;
                            }
                            else
                            {
                                Critical = false;
                            }

                            if (j < SeqTag.Count && SeqTag.GetField(j).CheckType((byte)4, false))
                            {
                                Value = ((TElASN1SimpleTag)SeqTag.GetField(j)).Content;
                            }
                            else
                            {
                                throw new EElCertificateException("Invalid certificate data");
                            }

                            // The OCTET STRING content is passed as is, together with the OID and
                            // critical flag. Children after the value inside one Extension are not
                            // checked.
                            ExtReader.ParseExtension(oid, Critical, Value);
                        }
                    }
                    finally
                    {
                        object Obj = ExtReader;
                        SBUtils.__Global.FreeAndNil(ref Obj);
						ExtReader = (TElExtensionReader) Obj;
                    }
                }
                else
                {
                    throw new EElCertificateException("Invalid certificate data");
                }
            }
            else
            {
                throw new EElCertificateException("Invalid certificate data");
            }

            // The extensions tag must be the last child of the TBS sequence; anything after it is
            // invalid.
            i++;
            if (i < Tag.Count)
            {
                throw new EElCertificateException("Invalid certificate data");
            }
        }

        /// <summary>
        /// Reads the outer signatureAlgorithm into FSignatureAlgorithm, freeing any earlier
        /// parameters first so a reload replaces them. FSignatureAlgorithmInt mirrors its
        /// Algorithm, or becomes 65535 when the read leaves it null.
        /// </summary>
        private void LoadSignatureAlgorithm(TElASN1ConstrainedTag Tag)
        {
            if (FSignatureAlgorithm != null)
            {
                object Obj = FSignatureAlgorithm;
                SBUtils.__Global.FreeAndNil(ref Obj);
				FSignatureAlgorithm = Obj as TElEncryptionParameters;
            }

            __Global.ReadAlgorithmIdentifier(Tag, ref FSignatureAlgorithm);
            if (FSignatureAlgorithm != null)
            {
                FSignatureAlgorithmInt = FSignatureAlgorithm.Algorithm;
            }
            else
            {
                FSignatureAlgorithmInt = 65535;
            }
        }

        /// <summary>
        /// Completes the asynchronous RSA generation identified by FGenerationToken. The first
        /// EndRSAGeneration call passes a null buffer and is used to get the needed length into i.
        /// The buffer is then sized to i, and the second call must succeed or the method throws.
        /// The secret is loaded into FKeyMaterial, and the algorithm codes saved when generation
        /// started are applied.
        /// </summary>
        private void RSAGenerateDone()
        {
            int i = 0;
            byte[] sec = default(byte[]);
            SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndRSAGeneration(FGenerationToken, sec, 0, ref i);
            SBUtils.__Global.SetLength(ref sec, i);
            if (!SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndRSAGeneration(FGenerationToken, sec, 0, ref i))
            {
                throw new EElCertificateException("Internal Error. Please contact MivaZo support for details.");
            }

            FKeyMaterial.LoadSecret(sec, 0, i);
            FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = FGenEncryptAlgorithm;
            FSignatureAlgorithmInt = FGenSignatureAlgorithm;
        }

        /// <summary>
        /// Same two-call pattern as RSAGenerateDone, applied to DSA generation.
        /// </summary>
        private void DSAGenerateDone()
        {
            int i = 0;
            byte[] sec = default(byte[]);
            SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndDSAGeneration(FGenerationToken, sec, 0, ref i);
            SBUtils.__Global.SetLength(ref sec, i);
            if (!SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndDSAGeneration(FGenerationToken, sec, 0, ref i))
            {
                throw new EElCertificateException("Internal Error. Please contact MivaZo support for details.");
            }

            FKeyMaterial.LoadSecret(sec, 0, i);
            FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = FGenEncryptAlgorithm;
            FSignatureAlgorithmInt = FGenSignatureAlgorithm;
        }

        /// <summary>
        /// Returns 16 freshly generated random bytes from SBRndGenerate, used as an RC4 key.
        /// </summary>
        private byte[] RC4Key()
        {
            byte[] Result = default(byte[]);
            SBUtils.__Global.SetLength(ref Result, 16);
            SBRandom.__Global.SBRndGenerate(ref Result, Result.Length);
            return Result;
        }

        /// <summary>
        /// Encrypts Buffer in place: the RC4 output is produced in Outp and copied back over the
        /// first Len bytes. A null Buffer gives Len 0.
        /// </summary>
        private void EncryptRC4(byte[] Key, ref byte[] Buffer)
        {
            TRC4Context Context = default(TRC4Context);
            SBRC4.__Global.Initialize(ref Context, Key);
            int Len = Buffer != null ? Buffer.Length : 0;
            byte[] Outp = default(byte[]);
            SBRC4.__Global.Encrypt(ref Context, Buffer, ref Outp, (uint)Len);
            SBUtils.__Global.Move(Outp, 0, Buffer, 0, Len);
        }

        /// <summary>
        /// Factory and format detector for TElX509Certificate, reached through the single Instance
        /// built by the static constructor. The detect methods return 0 when no loader matched.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
		public class MetaClass : MarshalByRefObject
		{
		    /// <summary>
		    /// Loader return codes meaning the input held no item of that format. The detect
		    /// methods treat them as a match for that format rather than as a failure.
		    /// </summary>
		    private const int SB_ERROR_PEM_FILE_EMPTY = 7426;

		    private const int SB_ERROR_PVK_FILE_EMPTY = 20482;

		    private const int SB_ERROR_PFX_FILE_EMPTY = 7955;

		    private const int SB_ERROR_PKCS8_FILE_EMPTY = 8964;

		    protected internal MetaClass() : base()
		    {
		    }

		    internal static readonly TElX509Certificate.MetaClass instance;
		    public static TElX509Certificate.MetaClass Instance	{ 
			    get { 
                    return instance; 
			    }
		    }

            static MetaClass()
            {
                instance = new TElX509Certificate.MetaClass();
            }

            public virtual Type ActualType
            {
                get
                {
                    return typeof(TElX509Certificate);
                }
            }

			/// <summary>
			/// Copies the rest of Stream into a MemoryStream and restores Stream.Position, so the
			/// caller's stream is not advanced. Loaders run in this order: PEM (2), PVK (4), PFX
			/// (3), LoadKeyFromStreamNET (5), then plain LoadKeyFromStream (1). One certificate
			/// instance C serves all attempts and is freed at the end.
			/// </summary>
			public int DetectKeyFileFormat(System.IO.Stream Stream, string Password)
			{
                System.IO.MemoryStream ms;
				TElX509Certificate C;
				bool Continue;
                int r, SavedPos;
				int Result = 0;
				ms = new System.IO.MemoryStream();
				try
				{
					SavedPos = (int)Stream.Position;
                    SBStreams.__Global.CopyStream(Stream, ms, Stream.Length - Stream.Position);
					ms.Position = 0;
					Stream.Position = SavedPos;
					C = new TElX509Certificate(null);
					try
					{
						Continue = false;
						try
						{
							if (Continue == false)
							{
								try
								{
									// Every attempt rewinds the copy. A nonzero code other than
									// the empty code is raised as an exception, which the empty
									// catch swallows so the next loader runs. A match needs either
									// the empty code or a loaded private key.
									ms.Position = 0;
									r = C.LoadKeyFromStreamPEM(ms, Password, 0);
									if (r != 0 && r != SB_ERROR_PEM_FILE_EMPTY)
									{
                                        SBPEM.__Global.RaisePEMError(r);
									}

									if (r == SB_ERROR_PEM_FILE_EMPTY || C.PrivateKeyExists)
									{
										Result = 2;
										return Result;
									}
								}
								catch 
								{
								}
							}

							if (Continue == false)
							{
								try
								{
									ms.Position = 0;
									r = C.LoadKeyFromStreamPVK(ms, Password, 0);
									if (r != 0 && r != SB_ERROR_PVK_FILE_EMPTY)
									{
                                        __Global.RaiseX509Error(r);
									}

									if (r == SB_ERROR_PVK_FILE_EMPTY || C.PrivateKeyExists)
									{
										Result = 4;
										return Result;
									}
								}
								catch 
								{
								}
							}

							if (Continue == false)
							{
								try
								{
									ms.Position = 0;
                                    r = C.LoadFromStreamPFX(ms, Password, 0);
									if (r != 0 && r != SB_ERROR_PFX_FILE_EMPTY)
									{
                                        SBPKCS12.__Global.RaisePKCS12Error(r);
									}

									if (r == SB_ERROR_PFX_FILE_EMPTY || C.PrivateKeyExists)
									{
										Result = 3;
										return Result;
									}
								}
								catch 
								{
								}
							}

							if (Continue == false)
							{
								try
								{
									ms.Position = 0;
                                    r = C.LoadKeyFromStreamNET(ms, Password, 0);
									if (r != 0 && r != SB_ERROR_PKCS8_FILE_EMPTY)
									{
										SBPKCS8.__Global.RaisePKCS8Error(r);
									}

									if (r == SB_ERROR_PKCS8_FILE_EMPTY || C.PrivateKeyExists)
									{
										Result = 5;
										return Result;
									}
								}
								catch 
								{
								}
							}
							
							// This is the last resort: any load that does not throw counts as
							// format 1, without checking PrivateKeyExists.
							try
							{
								ms.Position = 0;
								C.LoadKeyFromStream(ms, 0);
								Result = 1;
								return Result;
							}
							catch 
							{
							}
						}
						catch 
						{
						}
					}
					finally
					{
						object Obj = C;
						SBUtils.__Global.FreeAndNil(ref Obj);
						C = Obj as TElX509Certificate;
					}
				}
				finally
				{
					ms.Close();
				}

				return Result;
			}
			
			/// <summary>
			/// Opens the file read-only with shared read access and delegates to the stream
			/// overload. Any exception, including a failure to open the file, yields 0.
			/// </summary>
			public int DetectKeyFileFormat(string FileName, string Password)
			{
                System.IO.FileStream F;
				int Result = 0;
				try
				{
                    F = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
					try
					{
						Result = DetectKeyFileFormat(F, Password);
					}
					finally
					{
						F.Close();
					}
				}
				catch 
				{
				}

				return Result;
			}
			
			/// <summary>
			/// Uses the same copy-and-restore scheme as DetectKeyFileFormat, but for certificates.
			/// The order is plain LoadFromStream (1), PEM (2), PFX (3), SPC (4), with an empty
			/// password where one is taken. Apart from the empty codes, a match needs
			/// CertificateSize above zero.
			/// </summary>
			public int DetectCertFileFormat(System.IO.Stream Stream)
			{
				System.IO.MemoryStream ms;
				TElX509Certificate C;
				bool Continue;
				int r, SavedPos;
				int Result = 0;
				ms = new System.IO.MemoryStream();
				try
				{
					SavedPos = (int)Stream.Position;
                    SBStreams.__Global.CopyStream(Stream, ms, Stream.Length - Stream.Position);
					ms.Position = 0;
					Stream.Position = SavedPos;
					C = new TElX509Certificate(null);
					try
					{
						Continue = false;
						try
						{
							try
							{
								// The first attempt does not rewind ms because the copy step
								// already left it at position 0.
								C.LoadFromStream(ms, 0);
								if (C.CertificateSize > 0)
								{
									Result = 1;
									return Result;
								}
							}
							catch 
							{
							}

							if (Continue == false)
							{
								try
								{
									ms.Position = 0;
                                    r = C.LoadFromStreamPEM(ms, "", 0);
									if (r != 0 && r != SB_ERROR_PEM_FILE_EMPTY)
									{
										SBPEM.__Global.RaisePEMError(r);
									}

									if (r == SB_ERROR_PEM_FILE_EMPTY || C.CertificateSize > 0)
									{
										Result = 2;
										return Result;
									}
								}
								catch 
								{
								}
							}

							if (Continue == false)
							{
								try
								{
									ms.Position = 0;
                                    r = C.LoadFromStreamPFX(ms, "", 0);
									if (r != 0 && r != SB_ERROR_PFX_FILE_EMPTY)
									{
										SBPKCS12.__Global.RaisePKCS12Error(r);
									}

									if (r == SB_ERROR_PFX_FILE_EMPTY || C.CertificateSize > 0)
									{
										Result = 3;
										return Result;
									}
								}
								catch 
								{
								}
							}

							if (Continue == false)
							{
								try
								{
									ms.Position = 0;
                                    // SPC has no empty code, so any nonzero result is raised and
                                    // that format is skipped.
                                    r = C.LoadFromStreamSPC(ms, 0);
									if (r != 0)
									{
										SBPKCS7.__Global.RaisePKCS7Error(r);
									}

									if (C.CertificateSize > 0)
									{
										Result = 4;
										return Result;
									}
								}
								catch 
								{
								}
							}
						}
						catch 
						{
						}
					}
					finally
					{
						object Obj = C;
						SBUtils.__Global.FreeAndNil(ref Obj);
						C = Obj as TElX509Certificate;
					}
				}
				finally
				{
					ms.Close();
				}

				return Result;
			}
			
			/// <summary>
			/// Opens the file read-only with shared read access; any exception, including a failure
			/// to open, yields 0.
			/// </summary>
			public int DetectCertFileFormat(string FileName)
			{
                System.IO.FileStream F;
				int Result = 0;
				try
				{
                    F = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
					try
					{
						Result = DetectCertFileFormat(F);
					}
					finally
					{
						F.Close();
					}
				}
				catch 
				{
				}

				return Result;
			}
			/// <summary>
			/// Creates a TElX509Certificate for callers that hold the metaclass; the overload below
			/// passes Owner to the constructor.
			/// </summary>
			public object @new()
			{
				return new TElX509Certificate();
			}

			public object @new(System.ComponentModel.Component Owner)
			{
				return new TElX509Certificate(Owner);
			}
		}
    }
}
