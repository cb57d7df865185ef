/*
 * Decrypts PKCS#7 messages, writing the plaintext to a caller buffer or a stream. Enveloped data
 * is decrypted with a recipient certificate found in the assigned certificate storage, and
 * encrypted data with a symmetric key the caller supplies. Each Decrypt overload loads the message
 * and checks its content type. It returns 0 on success or one of 8193–8198 for the failing step,
 * freeing the message before each return. The enveloped paths record the recipient identifiers,
 * which also raises OnCertIDs, and pick a certificate with a private key. They then obtain Key
 * through DecryptKey, or KeyMaterial through ImportEncryptedSymmetricKey if that fails.
 * DecryptContent is the shared core that streams the content parts through the cipher. Results of
 * the last call are kept in fields read through Algorithm, BitsInKey, UsedCertificate and the
 * CertIDs indexer.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using SBCustomCertStorage;
using SBPKCS7;
using SBX509;
using SBUtils;
using SBSymmetricCrypto;
using SBPKCS7Utils;
namespace SBMessages
{
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElMessageDecryptor : TElMessageProcessor
	{
		/// <summary>
		/// Searched by FindRecipientCertificate; while it is null, every enveloped Decrypt returns
		/// 8194.
		/// </summary>
		private TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Algorithm id taken from the content encryption OID in DecryptContent; the constructor
		/// starts it at 65535. It is set even when the decryption later fails.
		/// </summary>
		private int FAlgorithm;
		/// <summary>
		/// Key length in bits, e.g. a 16-byte key gives 128; a null key gives 0.
		/// </summary>
		private int FBitsInKey;
		/// <summary>
		/// Index into FCertStorage of the certificate behind the last successful enveloped
		/// decryption; every Decrypt overload resets it to -1 first.
		/// </summary>
		private int FUsedCertificate;
		/// <summary>
		/// Issuer copies of the last enveloped message's recipients; owned by this object, cleared
		/// by the key-based overloads and freed in Dispose.
		/// </summary>
		private ArrayList FCertIDs;
		private TSBCertIDsEvent FOnCertIDs;
		
		/// <summary>
		/// Only the reference is stored; the storage is not copied, so later changes to it affect
		/// later decryptions.
		/// </summary>
		protected void SetCertStorage(TElCustomCertStorage Value)
		{
			FCertStorage = Value;
		}

		/// <summary>
		/// Decrypts every part of Content into OutBuffer when OutStream is null, otherwise into
		/// OutStream, and returns true only if all steps finish. The key comes either from Key or
		/// from ready KeyMaterial, which the caller keeps and frees. Any exception, including a
		/// user cancel, is swallowed and gives false.
		/// </summary>
		protected bool DecryptContent(TElPKCS7EncryptedContent Content, byte[] Key, TElSymmetricKeyMaterial KeyMaterial, ref byte[] OutBuffer, ref int OutSize, [System.Runtime.InteropServices.DefaultParameterValue(null)] System.IO.Stream OutStream)
		{
			byte[] IV = new byte[0];
			byte[] OutMemBuf = new byte[0];
			byte[] InMemBuf = new byte[0];
			int nInDataLength;
			long realOutSize;
			TElSymmetricCryptoFactory Fct;
			TElSymmetricCrypto Cnt;
			bool KeyMaterialPassed;
			int WrittenBytes;
			long BytesRead;
			long CurrentProgress;
			long MaxProgress = 0;
			TSBSymmetricCryptoMode Mode;
			bool result = false;
            // Buffer mode checks room first: the ciphertext total is the bound. E.g. parts of
            // 40000 and 10000 bytes with OutSize 32768 set OutSize to 50000 and return false
            // without decrypting.
            if (OutStream == null)
		    {
			    MaxProgress = 0;
			    for (int stmp = Content.EncryptedContentPartCount - 1, I1 = 0; I1 <= stmp; I1++)
			    {
				    MaxProgress += Content[I1].Size;
			    }
			    if (MaxProgress > OutSize)
			    {
				    OutSize = (int) (MaxProgress);
				    return result;
			    }
            }

			// This numeric id picks both the cipher mode and the IV handling below.
			nInDataLength = SBConstants.__Global.GetAlgorithmByOID(Content.ContentEncryptionAlgorithm, false);
			FAlgorithm = nInDataLength;
			FBitsInKey = ((Key != null) ? Key.Length : 0) * 8;
			// Remembers whether the caller owns KeyMaterial. Only material created here gets Key
			// and IV filled from Key and the parameters, and only that material is freed in the
			// finally.
			KeyMaterialPassed = KeyMaterial != null;
			try
			{
				Fct = new TElSymmetricCryptoFactory();
				try
				{
					// Id 28673 gets the cipher's default mode; every other id is decrypted in CBC.
					if (FAlgorithm != 28673)
						Mode = TSBSymmetricCryptoMode.cmCBC;
					else
						Mode = TSBSymmetricCryptoMode.cmDefault;
					Cnt = Fct.CreateInstance(Content.ContentEncryptionAlgorithm, Mode);
				}
				finally
				{
					object tempObject;
					tempObject = Fct;
					// The factory is needed only to create the cipher, so it is freed straight
					// away even if CreateInstance throws.
					SBUtils.__Global.FreeAndNil(ref tempObject);
					Fct = tempObject as TElSymmetricCryptoFactory;
				}
				// A null cipher skips decryption, so the result stays false.
				if (Cnt != null)
				{
					try
					{
						if (KeyMaterial == null)
							KeyMaterial = new TElSymmetricKeyMaterial(null);
						try
						{
							if (!KeyMaterialPassed)
							{
								KeyMaterial.Key = Key;
								// For ids other than 28673 and 28676, the IV is the last BlockSize
								// bytes of the algorithm parameters. E.g. 18 bytes of parameters
								// and a 16-byte block copy bytes 2–17; shorter parameters return
								// false.
								if ((nInDataLength != 28673) && (nInDataLength != 28676))
								{
									if (((Content.ContentEncryptionAlgorithmParams != null) ? Content.ContentEncryptionAlgorithmParams.Length : 0) < Cnt.BlockSize)
									{
                                        return result;
									}
									SBUtils.__Global.SetLength(ref IV, Cnt.BlockSize);
									SBUtils.__Global.Move(Content.ContentEncryptionAlgorithmParams, ((Content.ContentEncryptionAlgorithmParams != null) ? Content.ContentEncryptionAlgorithmParams.Length : 0) - Cnt.BlockSize, IV, 0, Cnt.BlockSize);
								}
								else if (nInDataLength == 28676)
								{
									// For id 28676 the IV comes from ExtractRC2KeyParameters, and
									// a false result there aborts with false.
									if (!ExtractRC2KeyParameters(Content, Key, ref IV))
									{
                                        return result;
									}
								}
								else
									SBUtils.__Global.SetLength(ref IV, 0);
								KeyMaterial.IV = IV;
							}
							Cnt.KeyMaterial = KeyMaterial;
							// With PKCS5 padding, FinalizeDecryption removes the padding, so the
							// plaintext can be shorter than the ciphertext.
							Cnt.Padding = TSBSymmetricCipherPadding.cpPKCS5;
							// Cipher progress is forwarded to OnProgress through
							// DecryptProgressFunc.
							Cnt.OnProgress += new SBUtils.TSBProgressEvent(DecryptProgressFunc);
							Cnt.InitializeDecryption();
							// 32 KB chunk buffers: OutMemBuf receives ciphertext read from the
							// parts, and InMemBuf receives the plaintext from the cipher.
							SBUtils.__Global.SetLength(ref OutMemBuf, 32768);
							SBUtils.__Global.SetLength(ref InMemBuf, 32768);
							CurrentProgress = 0L;
							// The total is recomputed because stream mode skipped the earlier sum.
							MaxProgress = 0L;
							for (int stmp = Content.EncryptedContentPartCount - 1, I1 = 0; I1 <= stmp; I1++)
							{
								MaxProgress += Content[I1].Size;
							}
							for (int stmp1 = Content.EncryptedContentPartCount - 1, I2 = 0; I2 <= stmp1; I2++)
							{
								BytesRead = 0L;
								while (BytesRead < Content[I2].Size)
								{
									// Each part is read at offset BytesRead until Size bytes have
									// been consumed.
									realOutSize = Content[I2].Read(OutMemBuf, 0, (OutMemBuf != null) ? OutMemBuf.Length : 0, BytesRead);
									BytesRead += realOutSize;
									// WrittenBytes goes in as the capacity of InMemBuf and comes
									// back as the number of plaintext bytes produced.
									WrittenBytes = (InMemBuf != null) ? InMemBuf.Length : 0;
									Cnt.DecryptUpdate(OutMemBuf, 0, (int) (realOutSize), ref InMemBuf, 0, ref WrittenBytes);
									// Buffer mode appends at CurrentProgress, relying on the size
									// check at the top.
									if (OutStream == null)
										SBUtils.__Global.Move(InMemBuf, 0, OutBuffer, (int) (CurrentProgress), WrittenBytes);
									else
										OutStream.Write(InMemBuf, 0, WrittenBytes);
									CurrentProgress += WrittenBytes;
									// A false from DoProgress raises an exception, which the outer
									// catch turns into false.
									if (!DoProgress(MaxProgress, CurrentProgress))
										RaiseCancelledByUserException();
								}
							}
							WrittenBytes = (InMemBuf != null) ? InMemBuf.Length : 0;
							// Finalization emits the held-back tail. E.g. 32 bytes from the
							// updates plus 12 here set OutSize to 44 in buffer mode.
							Cnt.FinalizeDecryption(ref InMemBuf, 0, ref WrittenBytes);
							if (OutStream == null)
							{
								SBUtils.__Global.Move(InMemBuf, 0, OutBuffer, (int) (CurrentProgress), WrittenBytes);
								OutSize = (int) (CurrentProgress + WrittenBytes);
							}
							else
								OutStream.Write(InMemBuf, 0, WrittenBytes);
							result = true;
						}
						finally
						{
							if (!KeyMaterialPassed)
							{
								object tempObject2;
								tempObject2 = KeyMaterial;
								SBUtils.__Global.FreeAndNil(ref tempObject2);
								KeyMaterial = tempObject2 as TElSymmetricKeyMaterial;
							}
						}
					}
					finally
					{
						object tempObject3;
						tempObject3 = Cnt;
						SBUtils.__Global.FreeAndNil(ref tempObject3);
						Cnt = tempObject3 as TElSymmetricCrypto;
					}
				}
			}
			catch
			{}
			return result;
		}

		/// <summary>
		/// Looks up the table by the last byte of Id, or by its only byte. E.g. Id {0x02, 0x01,
		/// 0x3A} uses index 0x3A; an empty or null Id uses index 0.
		/// </summary>
		protected uint GetRC2KeyLengthByIdentifier(byte[] Id)
		{
			if (((Id != null) ? Id.Length : 0) > 1)
				return __Global.RC2Identifiers2KeyLength[Id[((Id != null) ? Id.Length : 0) - 1]];
			else if (((Id != null) ? Id.Length : 0) == 1)
				return __Global.RC2Identifiers2KeyLength[Id[0]];
			else
				return __Global.RC2Identifiers2KeyLength[0];
		}

		protected TElPKCS7Issuer GetCertIDs(int Index)
		{
			// An out-of-range index returns null rather than throwing.
			if ((Index >= 0) && (Index < FCertIDs.Count))
				return FCertIDs[Index] as TElPKCS7Issuer;
			else
				return null;
		}

		protected void ClearCertIDs()
		{
			FCertIDs.Clear();
		}

		protected int GetCertIDCount()
		{
			return FCertIDs.Count;
		}

		protected int GetUsedCertificate()
		{
			return FUsedCertificate;
		}

		/// <summary>
		/// Goes through recipients in order and, for each, takes the first stored certificate whose
		/// issuer RDN and serial number both match. It stops at the first match that has a private
		/// key. E.g. recipient A matching cert 3 without a key and recipient B matching cert 5 with
		/// one return cert 5 and CertIndex 5. If B had no match, the result is null, yet Recipient
		/// and CertIndex still point at A and 3.
		/// </summary>
		protected TElX509Certificate FindRecipientCertificate(TElPKCS7Message Msg, ref TElPKCS7Recipient Recipient, ref int CertIndex)
		{
			bool found = false;
			TElX509Certificate result = null;
			for (int stmp = Msg.EnvelopedData.RecipientCount - 1, I = 0; I <= stmp; I++)
			{
				for (int stmp1 = FCertStorage.Count - 1, J = 0; J <= stmp1; J++)
				{
					if (__Global.CompareRDN(FCertStorage[J].IssuerRDN, Msg.EnvelopedData[I].Issuer.Issuer) && SBUtils.__Global.CompareMem(FCertStorage[J].SerialNumber, Msg.EnvelopedData[I].Issuer.SerialNumber))
					{
						result = FCertStorage[J];
						Recipient = Msg.EnvelopedData[I];
						CertIndex = J;
						found = true;
						break;
					}
				}
				if ((found && result.PrivateKeyExists))
					break;
			}
			// A match without a private key is reported as no certificate at all.
			if ((found && result != null && !result.PrivateKeyExists))
				result = null;
			return result;
		}

		/// <summary>
		/// Rebuilds FCertIDs from the message's recipients, cloning OID and value buffers into new
		/// issuer objects so they outlive Msg, which the callers free. The handler then receives
		/// FCertIDs itself, not a copy.
		/// </summary>
		protected void ExtractRecipientIDs(TElPKCS7Message Msg)
		{
			TElPKCS7Issuer Issuer;
			ClearCertIDs();
			for (int stmp = Msg.EnvelopedData.RecipientCount - 1, I = 0; I <= stmp; I++)
			{
				Issuer = new TElPKCS7FakedIssuer();
				Issuer.SerialNumber = Msg.EnvelopedData[I].Issuer.SerialNumber;
				// Sizing the RDN list first makes the indexed setters below valid.
				Issuer.Issuer.Count = Msg.EnvelopedData[I].Issuer.Issuer.Count;
				for (int stmp1 = Msg.EnvelopedData[I].Issuer.Issuer.Count - 1, J = 0; J <= stmp1; J++)
				{
					Issuer.Issuer.set_OIDs(J, SBUtils.__Global.CloneBuffer(Msg.EnvelopedData[I].Issuer.Issuer.get_OIDs(J)));
					Issuer.Issuer.set_Values(J, SBUtils.__Global.CloneBuffer(Msg.EnvelopedData[I].Issuer.Issuer.get_Values(J)));
					Issuer.Issuer.set_Tags(J, Msg.EnvelopedData[I].Issuer.Issuer.get_Tags(J));
					Issuer.Issuer.set_Groups(J, Msg.EnvelopedData[I].Issuer.Issuer.get_Groups(J));
				}
				FCertIDs.Add(Issuer);
			}
			if (FOnCertIDs != null)
				FOnCertIDs(this, FCertIDs);
		}

		protected void DecryptProgressFunc(System.Object Sender, long Total, long Current, ref bool Cancel)
		{
			// Cancel starts false, so with no handler attached the cipher is told to continue.
			Cancel = false;
			if (FOnProgress != null)
				FOnProgress(this, (long) (Total), (long) (Current), ref Cancel);
		}
		
		/// <summary>
		/// FDisposed makes later calls no-ops. Managed parts are released only when Disposing is
		/// true, and base.Dispose runs on the first call even if the clean-up throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						ClearCertIDs();
						object tempObject;
						tempObject = FCertIDs;
						SBUtils.__Global.FreeAndNil(ref tempObject);
						FCertIDs = tempObject as ArrayList;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElMessageDecryptor(System.ComponentModel.Component AOwner) : base()
		{
			FAlgorithm = 65535;
			FCertIDs = new ArrayList();
			FDisposed = false;
			FErrorInfo = "";
		}
		
		public TElMessageDecryptor() : this((System.ComponentModel.Component) null) {}

		/// <summary>
		/// After the licence checks, this can throw ESecureBlackboxError or pause 1.5 seconds; the
		/// work is done by DecryptChecked.
		/// </summary>
		public int Decrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			SBUtils.__Global.CheckLicenseKey();
			if (!SBUtils.TSBLicenseTypes.op_In(SBUtils.TSBLicenseType.ltPKI, SBUtils.__Global.GetLicense()))
				throw new SBUtils.ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
			{
				SBUtils.__Global.ShowNagScreen();
				Thread.Sleep(1500);
			}
			return DecryptChecked(InBuffer, ref OutBuffer, ref OutSize);
		}

		/// <summary>What Decrypt does once the licence is checked.</summary>
		internal int DecryptChecked(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			TElPKCS7Message Msg;
			TElX509Certificate Cert;
			TElPKCS7Recipient Recipient;
			byte[] Key = new byte[0];
			TElSymmetricKeyMaterial KeyMaterial = null;
			int result = 0;
			Msg = new TElPKCS7Message();
			FUsedCertificate = -1;
			bool KeyImported;
			int index = -1;
			Recipient = null;
			FErrorInfo = "";
			// Any load failure is reported as 8198, not as the loader's own code.
			result = Msg.LoadFromBufferChecked(InBuffer);
			if (result != 0)
			{
				object tempObject;
				tempObject = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Msg = tempObject as TElPKCS7Message;
				result = 8198;
				return result;
			}
			if (Msg.ContentType != TSBPKCS7ContentType.ctEnvelopedData)
			{
				result = 8193;
				object tempObject2;
				tempObject2 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				Msg = tempObject2 as TElPKCS7Message;
				return result;
			}
			// Too small an output buffer gives 8196, with OutSize set to the whole input length.
			// E.g. a 1000-byte message with OutSize 512 returns OutSize 1000, so the caller can
			// retry with a larger buffer.
			if (OutSize < ((InBuffer != null) ? InBuffer.Length : 0))
			{
				OutSize = (InBuffer != null) ? InBuffer.Length : 0;
				result = 8196;
				object tempObject3;
				tempObject3 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject3);
				Msg = tempObject3 as TElPKCS7Message;
				return result;
			}
			// Recipient IDs are recorded before the storage check, so CertIDs and OnCertIDs are
			// available even when the result is 8194.
			ExtractRecipientIDs(Msg);
			if (FCertStorage == null)
			{
				result = 8194;
				object tempObject4;
				tempObject4 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject4);
				Msg = tempObject4 as TElPKCS7Message;
				return result;
			}
			Cert = FindRecipientCertificate(Msg, ref Recipient, ref index);
			if ((Cert == null) || (!Cert.PrivateKeyExists))
			{
				result = 8194;
				object tempObject5;
				tempObject5 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject5);
				Msg = tempObject5 as TElPKCS7Message;
				return result;
			}
			// A second bound against the encrypted content length, again reporting the needed size
			// with 8196.
			if (OutSize < ((Msg.EnvelopedData.EncryptedContent.EncryptedContent != null) ? Msg.EnvelopedData.EncryptedContent.EncryptedContent.Length : 0))
			{
				OutSize = (Msg.EnvelopedData.EncryptedContent.EncryptedContent != null) ? Msg.EnvelopedData.EncryptedContent.EncryptedContent.Length : 0;
				result = 8196;
				object tempObject6;
				tempObject6 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject6);
				Msg = tempObject6 as TElPKCS7Message;
				return result;
			}
			// Key is tried first; KeyMaterial is imported only if DecryptKey fails, and both
			// failing gives 8195.
			if (!DecryptKey(Cert, Recipient, ref Key))
			{
				KeyImported = ImportEncryptedSymmetricKey(Cert, Recipient, Msg, ref KeyMaterial);
				if (!KeyImported)
				{
					result = 8195;
					object tempObject7;
					tempObject7 = Msg;
					SBUtils.__Global.FreeAndNil(ref tempObject7);
					Msg = tempObject7 as TElPKCS7Message;
					return result;
				}
			}
			// DecryptContent does not free caller material, so KeyMaterial is freed right after
			// this call.
			KeyImported = DecryptContent(Msg.EnvelopedData.EncryptedContent, Key, KeyMaterial, ref OutBuffer, ref OutSize, null);
			if (KeyMaterial != null)
			{
				object tempObject8;
				tempObject8 = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tempObject8);
				KeyMaterial = tempObject8 as TElSymmetricKeyMaterial;
			}
			if (!KeyImported)
			{
				result = 8197;
				object tempObject9;
				tempObject9 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject9);
				Msg = tempObject9 as TElPKCS7Message;
				return result;
			}
			object tempObject10;
			tempObject10 = Msg;
			SBUtils.__Global.FreeAndNil(ref tempObject10);
			Msg = tempObject10 as TElPKCS7Message;
			// The certificate index is published only after the content decrypted.
			FUsedCertificate = index;
			return result;
		}

		/// <summary>
		/// Works on a copy of InBuffer[InStartIndex .. InStartIndex+InSize-1] and a temporary
		/// output of OutSize bytes. OutSize bytes are copied to OutBuffer at OutStartIndex only on
		/// 0; on 8196, OutSize holds the needed size.
		/// </summary>
		public int Decrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			byte[] MInBuffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] MOutBuffer = new byte[0];
			SBUtils.__Global.SetLength(ref MOutBuffer, OutSize);
			int result = Decrypt(MInBuffer, ref MOutBuffer, ref OutSize);
			if (result == 0)
				SBUtils.__Global.Move(MOutBuffer, 0, OutBuffer, OutStartIndex, OutSize);
			return result;
		}

		/// <summary>
		/// Decrypts encrypted data with the caller's Key, so no certificate storage or recipient
		/// lookup is involved. Error codes follow the enveloped overload.
		/// </summary>
		public int Decrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
		{
			TElPKCS7Message Msg;
			int KeySize = ((Key != null) ? Key.Length : 0);
			int result;
			byte[] TempKey = new byte[0];
			SBUtils.__Global.CheckLicenseKey();
			if (!SBUtils.TSBLicenseTypes.op_In(SBUtils.TSBLicenseType.ltPKI, SBUtils.__Global.GetLicense()))
				throw new SBUtils.ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
			{
				SBUtils.__Global.ShowNagScreen();
				Thread.Sleep(1500);
			}
			Msg = new TElPKCS7Message();
			FUsedCertificate = -1;
			FErrorInfo = "";
			result = Msg.LoadFromBuffer(InBuffer);
			if (result != 0)
			{
				object tempObject;
				tempObject = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Msg = tempObject as TElPKCS7Message;
				result = 8198;
				return result;
			}
			if (Msg.ContentType != TSBPKCS7ContentType.ctEncryptedData)
			{
				result = 8193;
				object tempObject2;
				tempObject2 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				Msg = tempObject2 as TElPKCS7Message;
				return result;
			}
			if (OutSize < ((InBuffer != null) ? InBuffer.Length : 0))
			{
				OutSize = (InBuffer != null) ? InBuffer.Length : 0;
				result = 8196;
				object tempObject3;
				tempObject3 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject3);
				Msg = tempObject3 as TElPKCS7Message;
				return result;
			}
			ClearCertIDs();
			// Versions above 2 are treated as unreadable and return 8198.
			if (Msg.EncryptedData.Version > 2)
			{
				result = 8198;
				object tempObject4;
				tempObject4 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject4);
				Msg = tempObject4 as TElPKCS7Message;
				return result;
			}
			// Only an inner content type of PKCS#7 data is accepted; anything else gives 8193.
			if (!SBUtils.__Global.CompareContent(Msg.EncryptedData.EncryptedContent.ContentType, SBPKCS7.__Global.SB_OID_PKCS7_DATA))
			{
				result = 8193;
				object tempObject5;
				tempObject5 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject5);
				Msg = tempObject5 as TElPKCS7Message;
				return result;
			}
			// TempKey holds exactly Key's bytes, so a null Key becomes an empty key and BitsInKey
			// 0.
			SBUtils.__Global.SetLength(ref TempKey, KeySize);
			SBUtils.__Global.Move(Key, 0, TempKey, 0, (TempKey != null) ? TempKey.Length : 0);
			// With null KeyMaterial, DecryptContent builds the key material itself from TempKey
			// and the algorithm parameters.
			if (DecryptContent(Msg.EncryptedData.EncryptedContent, TempKey, null, ref OutBuffer, ref OutSize, null))
				result = 0;
			else
				result = 8197;
			return result;
		}

		/// <summary>
		/// Same slice-and-copy-back wrapper as the offset overload above, for the key-based form.
		/// </summary>
		public int Decrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte[] Key)
		{
			byte[] MInBuffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] MOutBuffer = new byte[0];
			SBUtils.__Global.SetLength(ref MOutBuffer, OutSize);
			int result = Decrypt(MInBuffer, ref MOutBuffer, ref OutSize, Key);
			if (result == 0)
				SBUtils.__Global.Move(MOutBuffer, 0, OutBuffer, OutStartIndex, OutSize);
			return result;
		}

		/// <summary>
		/// Stream form of enveloped decryption: the plaintext goes to OutStream, so no output size
		/// checks are made. InCount is passed to LoadFromStream as an int.
		/// </summary>
		public int Decrypt(System.IO.Stream InStream, System.IO.Stream OutStream, [System.Runtime.InteropServices.DefaultParameterValue(0)] long InCount)
		{
			TElPKCS7Message Msg;
			TElX509Certificate Cert;
			TElPKCS7Recipient Recipient;
			byte[] Key = new byte[0];
			int index = -1;
			int OutSize = 0;
			byte[] Buffer = new byte[0];
			TElSymmetricKeyMaterial KeyMaterial = null;
			int result;
			bool bResult;
			SBUtils.__Global.CheckLicenseKey();
			if (!SBUtils.TSBLicenseTypes.op_In(SBUtils.TSBLicenseType.ltPKI, SBUtils.__Global.GetLicense()))
				throw new SBUtils.ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
			{
				SBUtils.__Global.ShowNagScreen();
				Thread.Sleep(1500);
			}
			Msg = new TElPKCS7Message();
			FUsedCertificate = -1;
			Recipient = null;
			FErrorInfo = "";
			result = Msg.LoadFromStream(InStream, (int) (InCount));
			if (result != 0)
			{
				object tempObject;
				tempObject = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Msg = tempObject as TElPKCS7Message;
				result = 8198;
				return result;
			}
			if (Msg.ContentType != TSBPKCS7ContentType.ctEnvelopedData)
			{
				result = 8193;
				object tempObject2;
				tempObject2 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				Msg = tempObject2 as TElPKCS7Message;
				return result;
			}
			ExtractRecipientIDs(Msg);
			if (FCertStorage == null)
			{
				result = 8194;
				object tempObject3;
				tempObject3 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject3);
				Msg = tempObject3 as TElPKCS7Message;
				return result;
			}
			Cert = FindRecipientCertificate(Msg, ref Recipient, ref index);
			// FindRecipientCertificate already returns null for a certificate without a private
			// key, so one null test covers both cases.
			if (Cert == null)
			{
				result = 8194;
				object tempObject4;
				tempObject4 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject4);
				Msg = tempObject4 as TElPKCS7Message;
				return result;
			}
			if (!DecryptKey(Cert, Recipient, ref Key))
			{
				// Import is tried only when the private key is not extractable; an extractable key
				// that DecryptKey could not use gives 8195.
				if (Cert.PrivateKeyExtractable)
					bResult = false;
				else
					bResult = ImportEncryptedSymmetricKey(Cert, Recipient, Msg, ref KeyMaterial);
				if (!bResult)
				{
					result = 8195;
					object tempObject5;
					tempObject5 = Msg;
					SBUtils.__Global.FreeAndNil(ref tempObject5);
					Msg = tempObject5 as TElPKCS7Message;
					return result;
				}
			}
			// Buffer and OutSize are used only if OutStream is null. In that case OutSize 0 fails
			// the size check for any non-empty content, and the call returns 8197.
			bResult = DecryptContent(Msg.EnvelopedData.EncryptedContent, Key, KeyMaterial, ref Buffer, ref OutSize, OutStream);
			if (KeyMaterial != null)
			{
				object tempObject6;
				tempObject6 = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tempObject6);
				KeyMaterial = tempObject6 as TElSymmetricKeyMaterial;
			}
			if (!bResult)
			{
				result = 8197;
				object tempObject7;
				tempObject7 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject7);
				Msg = tempObject7 as TElPKCS7Message;
				return result;
			}
			object tempObject8;
			tempObject8 = Msg;
			SBUtils.__Global.FreeAndNil(ref tempObject8);
			Msg = tempObject8 as TElPKCS7Message;
			FUsedCertificate = index;
			return result;
		}

		/// <summary>
		/// Stream form of the key-based decryption, with the same version and inner-type checks and
		/// the same codes.
		/// </summary>
		public int Decrypt(System.IO.Stream InStream, System.IO.Stream OutStream, byte[] Key, [System.Runtime.InteropServices.DefaultParameterValue(0)] long InCount)
		{
			TElPKCS7Message Msg;
			int OutSize;
			int result;
			byte[] Buffer = new byte[0];
			byte[] TempKey = new byte[0];
			int KeySize = ((Key != null) ? Key.Length : 0);
			SBUtils.__Global.CheckLicenseKey();
			if (!SBUtils.TSBLicenseTypes.op_In(SBUtils.TSBLicenseType.ltPKI, SBUtils.__Global.GetLicense()))
				throw new SBUtils.ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
			{
				SBUtils.__Global.ShowNagScreen();
				Thread.Sleep(1500);
			}
			Msg = new TElPKCS7Message();
			FUsedCertificate = -1;
			FErrorInfo = "";
			OutSize = 0;
			result = Msg.LoadFromStream(InStream, (int) (InCount));
			if (result != 0)
			{
				object tempObject;
				tempObject = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Msg = tempObject as TElPKCS7Message;
				result = 8198;
				return result;
			}
			if (Msg.ContentType != TSBPKCS7ContentType.ctEncryptedData)
			{
				result = 8193;
				object tempObject2;
				tempObject2 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				Msg = tempObject2 as TElPKCS7Message;
				return result;
			}
			ClearCertIDs();
			if (Msg.EncryptedData.Version > 2)
			{
				result = 8198;
				object tempObject3;
				tempObject3 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject3);
				Msg = tempObject3 as TElPKCS7Message;
				return result;
			}
			if (!SBUtils.__Global.CompareContent(Msg.EncryptedData.EncryptedContent.ContentType, SBPKCS7.__Global.SB_OID_PKCS7_DATA))
			{
				result = 8193;
				object tempObject4;
				tempObject4 = Msg;
				SBUtils.__Global.FreeAndNil(ref tempObject4);
				Msg = tempObject4 as TElPKCS7Message;
				return result;
			}
			SBUtils.__Global.SetLength(ref TempKey, KeySize);
			SBUtils.__Global.Move(Key, 0, TempKey, 0, (TempKey != null) ? TempKey.Length : 0);
			if (DecryptContent(Msg.EncryptedData.EncryptedContent, TempKey, null, ref Buffer, ref OutSize, OutStream))
				result = 0;
			else
				result = 8197;
			return result;
		}

		/// <summary>
		/// True only when Buffer parses as PKCS#7 and its type is encrypted data. A parse failure
		/// gives false, and no instance state is touched.
		/// </summary>
		public static bool IsConventionallyEncrypted(byte[] Buffer)
		{
			TElPKCS7Message Msg;
			bool result;
			int Res;
			SBUtils.__Global.CheckLicenseKey();
			Msg = new TElPKCS7Message();
			Res = Msg.LoadFromBuffer(Buffer);
			if (Res == 0)
				result = Msg.ContentType == TSBPKCS7ContentType.ctEncryptedData;
			else
				result = false;
			object tempObject;
			tempObject = Msg;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			Msg = tempObject as TElPKCS7Message;
			return result;
		}
		
		/// <summary>
		/// 65535 until the first DecryptContent call.
		/// </summary>
		public int Algorithm
		{
			get { return FAlgorithm; }
		}
		
		public int BitsInKey
		{
			get { return FBitsInKey; }
		}

		/// <summary>
		/// Reads the recipient list built by the last enveloped decryption; out-of-range indexes
		/// give null.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElPKCS7Issuer this[int Index]
		{
			get { return GetCertIDs(Index); }
		}
		
		public int CertIDCount
		{
			get { return GetCertIDCount(); }
		}
		
		/// <summary>
		/// -1 unless the last Decrypt call was a successful enveloped one.
		/// </summary>
		public int UsedCertificate
		{
			get { return GetUsedCertificate(); }
		}
		
		public bool UseOAEP
		{
			get { return FUseOAEP; }
		}
		
		public TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { SetCertStorage(value); }
		}
		
		/// <summary>
		/// Handlers are combined, so each one receives the recipient list.
		/// </summary>
		public event TSBCertIDsEvent OnCertIDs
		{
			add { FOnCertIDs = (TSBCertIDsEvent) Delegate.Combine(FOnCertIDs, value); }
			remove { FOnCertIDs = (TSBCertIDsEvent) Delegate.Remove(FOnCertIDs, value); }
		}
	}
}
