/*
 * Builds and reads a signed, optionally encrypted PKI response that holds control attributes,
 * content-info items and other messages. FPKIResponse owns the three body-part sequences, and
 * FControlAttributes holds one parsed wrapper for each entry of its ControlSequence, kept at the
 * same index. Saving encodes FPKIResponse, signs it as CMS content with every signing certificate,
 * encrypts it when encryption certificates are set, and can wrap it as PEM. Loading reverses this:
 * it decrypts when it can, checks each signature, fills IssuedCertificates and IssuerCRLs from the
 * signed message, then parses the inner response and rebuilds the control wrappers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using SBConstants;
using SBCustomCertStorage;
using SBCRLStorage;
using SBEncoding;
using SBUtils;
using SBCMS;
using SBX509;
using SBMessages;
using SBPKCS10;
using SBStrUtils;

namespace SBCMC
{
	public class TElFullPKIResponse : TSBDisposableBase
	{
		/// <summary>
		/// Holds the ControlSequence, CMSSequence and OtherMsgSequence lists that the Add, Remove
		/// and index methods change and that SaveToBuffer encodes.
		/// </summary>
		private TElPKIResponse FPKIResponse;
		/// <summary>
		/// Set only through the SigningCertificates property and not freed in Destroy, so the
		/// caller keeps ownership of this storage; the same holds for FEncryptionCertificates.
		/// </summary>
		private TElCustomCertStorage FSigningCertificates;
		private TElCustomCertStorage FEncryptionCertificates;
		/// <summary>
		/// Owned here and refilled on load from the certificates carried by each signature;
		/// SaveToBuffer passes it to every Sign call.
		/// </summary>
		private TElCustomCertStorage FIssuedCertificates;
		private TElMemoryCRLStorage FIssuerCRLs;
		private TSBFullPKISignatureEvent FOnSignature;
		private TSBFullPKIFormat FStoreFormat;
		/// <summary>
		/// Each entry must match ControlSequence at the same index, because RemoveControlAttribute
		/// removes the same index from both lists.
		/// </summary>
		private ArrayList FControlAttributes;

		/// <summary>
		/// Boxes the reference so the library's object-typed FreeAndNil can free it and clear it,
		/// then writes the cleared value back to the typed variable.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object Tmp = Obj;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			Obj = (T)Tmp;
		}

		/// <summary>
		/// Treats a null array as empty, so callers can pass null without a separate check.
		/// </summary>
		private static int Length(byte[] Arr)
		{
			return (Arr != null) ? Arr.Length : 0;
		}

		private int GetControlAttributeCount()
		{
			return FControlAttributes.Count;
		}

		private int GetCMSCount()
		{
			return FPKIResponse.CMSSequence.Count;
		}

		private int GetOtherMessageCount()
		{
			return FPKIResponse.OtherMsgSequence.Count;
		}

		private TElControlAttribute GetControlAttribute(int Index)
		{
			if ((Index < 0) || (Index >= FControlAttributes.Count)) {
				throw new ArgumentOutOfRangeException("Index out of range");
			}

			return FControlAttributes[Index] as TElControlAttribute;
		}

		/// <summary>
		/// Returns the inner content info of the tagged entry and not the tagged wrapper, so its
		/// BodyPartId is not reachable from here.
		/// </summary>
		private TElContentInfo GetCMS(int Index)
		{
			if ((Index < 0) || (Index >= FPKIResponse.CMSSequence.Count)) {
				throw new ArgumentOutOfRangeException("Index out of range");
			}

			return (FPKIResponse.CMSSequence[Index] as TElTaggedContentInfo).ContentInfo; 
		}
        
		private TElOtherMsg GetOtherMessage(int Index)
		{
			if ((Index < 0) || (Index >= FPKIResponse.OtherMsgSequence.Count)) {
				throw new ArgumentOutOfRangeException("Index out of range");
			}

			return FPKIResponse.OtherMsgSequence[Index] as TElOtherMsg; 
		}

		public TElFullPKIResponse()
		{
			FPKIResponse = new TElPKIResponse();
			FIssuedCertificates = new TElMemoryCertStorage(null);
			FIssuerCRLs = new TElMemoryCRLStorage((Component)null);
			FStoreFormat = TSBFullPKIFormat.fpfBinary;
			FControlAttributes = new ArrayList();
		}

		/// <summary>
		/// Frees each control wrapper before its list, then the response and the owned certificate
		/// and CRL storages; the signing and encryption storages belong to the caller and are left
		/// alone.
		/// </summary>
		public override void Destroy()
		{
			TElControlAttribute Attr;
			int i, tmpForLimit1;
			tmpForLimit1 = FControlAttributes.Count - 1;
			for (i = 0; i <= tmpForLimit1; i++) {
				Attr = FControlAttributes[i] as TElControlAttribute;
				FreeAndNil(ref Attr);
			}
			FreeAndNil(ref FControlAttributes);
			FreeAndNil(ref FPKIResponse);
			FreeAndNil(ref FIssuedCertificates);
			FreeAndNil(ref FIssuerCRLs);

			base.Destroy();
		}

		/// <summary>
		/// Uses the size-query rule of the other SaveToBuffer methods here: when the result is
		/// longer than Size, it returns false and sets Size to the needed length without writing;
		/// otherwise it copies to Buffer at StartIndex and returns true. For example, passing Size
		/// 0 returns false with Size set to the full output length.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result = false;
	
			byte[] PKIResponse = SBUtils.__Global.EmptyArray();
			SBUtils.__Global.SetLength(ref PKIResponse, 0);
			int i = 0;
			// The first call with an empty array only reports the needed length in i; the array is
			// then sized and the call repeated to get the bytes.
			FPKIResponse.SaveToBuffer(ref PKIResponse, 0, ref i);
			SBUtils.__Global.SetLength(ref PKIResponse, i);
			FPKIResponse.SaveToBuffer(ref PKIResponse, 0, ref i);
			SBUtils.__Global.SetLength(ref PKIResponse, i);

			try
			{
				TElSignedCMSMessage Msg = new TElSignedCMSMessage();
				try
				{
					TElMemoryCertStorage SigningCertificates = new TElMemoryCertStorage(null);
					try
					{
						if (FSigningCertificates != null)
							FSigningCertificates.ExportTo(SigningCertificates);
						// Signing needs at least one certificate, so a missing or empty storage
						// throws before any message is built.
						if(SigningCertificates.Count == 0)
						{
							throw new EElCertificateRequestError(
								"No signing certificates specified");
						}

						Msg.CreateNew(PKIResponse, 0, Length(PKIResponse));
						Msg.ContentType = SBConstants.__Global.SB_CMC_OID_PKI_RESPONSE;
						Msg.UseUndefSize = false;
						// Adds one signature per certificate, so with two signing certificates the
						// message carries two signatures over the same content.
						for(i = 0; i < SigningCertificates.Count; i++)
						{
							int sid;
							sid = Msg.AddSignature();
							Msg[sid].Sign((SigningCertificates.CertificateList[i] as TElX509Certificate),
								FIssuedCertificates);
						}
						MemoryStream SignedPKIResponse  = new MemoryStream();
						try
						{
							Msg.Save(SignedPKIResponse);
							SignedPKIResponse.Seek(0, SeekOrigin.Begin);
							// Encryption is skipped when no encryption storage is set or it is
							// empty, and the signed bytes are then returned as they are.
							if ((FEncryptionCertificates != null) && ((FEncryptionCertificates.Count > 0)))
							{
								TElMessageEncryptor encr = new TElMessageEncryptor();
								try
								{
									MemoryStream encrOutput = new MemoryStream();
									try
									{
										encr.CertStorage = FEncryptionCertificates;
										// Any nonzero result from Encrypt is thrown with its code
										// in the message.
										i = encr.Encrypt(SignedPKIResponse, encrOutput, 0);
										if (i != 0)
											throw new EElCertificateRequestError(
												string.Format("Encryption error {0}", i));
										encrOutput.Position = 0;
										// Writes the encrypted bytes back into the signed-message
										// stream starting at position 0, so the read below returns
										// the encrypted form.
										SBStreams.__Global.CopyStream(encrOutput, SignedPKIResponse, 0, 
											encrOutput.Length, true);
										SignedPKIResponse.Seek(0, SeekOrigin.Begin);
									}
									finally
									{
										encrOutput.Dispose();
									}
								}
								finally
								{
									FreeAndNil(ref encr);
								}
							}
							SBUtils.__Global.SetLength(ref PKIResponse, (int)SignedPKIResponse.Length);
							SignedPKIResponse.Read(PKIResponse, 0, Length(PKIResponse));
						}
						finally
						{
							FreeAndNil(ref SignedPKIResponse);
						}
					}
					finally
					{
						FreeAndNil(ref SigningCertificates);
					}
				}
				finally
				{
					FreeAndNil(ref Msg);
				}

				// PEM output is the Base64 text of the signed or encrypted bytes between header
				// and footer lines, encoded to UTF-8; in binary format the DER bytes are returned
				// as they are.
				if (FStoreFormat == TSBFullPKIFormat.fpfPEMMessage)
				{ 
					string sb;
					sb = "-----BEGIN CERTIFICATE RESPONSE-----\r\n" + 
						SBEncoding.__Global.Base64EncodeArray(PKIResponse, true) + "\r\n" + 
						"-----END CERTIFICATE RESPONSE-----" + "\r\n";
					SBUtils.__Global.ReleaseArray(ref PKIResponse);
					PKIResponse = SBStrUtils.__Global.StrToUTF8(sb);
				}

				if (Length(PKIResponse) > Size) {
					Size = Length(PKIResponse);
					Result = false;
				}
				else
				{
					SBUtils.__Global.SBMove(PKIResponse, 0, Buffer, StartIndex, Length(PKIResponse));
					Size = Length(PKIResponse);
					Result = true;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref PKIResponse);
			}
	
			return Result;
		}

		/// <summary>
		/// Tries decryption first and falls back to the raw input, then requires a valid signed CMS
		/// message around the encoded response; it throws on a decryption error, on any failed
		/// signature, or when the inner data cannot be parsed.
		/// </summary>
		public void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			byte[] PKIResponse = SBUtils.__Global.EmptyArray();
			bool wasEncr;
			int i;
			TElMessageDecryptor decr = new TElMessageDecryptor();
			try
			{
				decr.CertStorage = FEncryptionCertificates;
				wasEncr = false;
				SBUtils.__Global.SetLength(ref PKIResponse, 0);
				int rSize = 0;
				// A first call with a null output buffer only fills rSize with the needed length,
				// so the array can be sized before the real call.
				decr.Decrypt(Buffer, StartIndex, Size, null, 0, ref rSize);
				SBUtils.__Global.SetLength(ref PKIResponse, rSize);
				int err;
				err = decr.Decrypt(Buffer, StartIndex, Size, PKIResponse, 0, ref rSize);
				// Any error other than 0 and 0x2001 is thrown; with 0x2001 the input is handled as
				// not encrypted, and the original bytes are copied in below.
				if (err != 0 && err != 0x2001)
				{
					throw new EElCertificateRequestError(
						string.Format("Decryption error {0}", err));
				}
				SBUtils.__Global.SetLength(ref PKIResponse, rSize);
				wasEncr = err == 0;
			}
			finally
			{
				FreeAndNil(ref decr);
			}
			if (!wasEncr)
			{
				SBUtils.__Global.SetLength(ref PKIResponse, Size);
				SBUtils.__Global.SBMove(Buffer, StartIndex, PKIResponse, 0, Size);
			}
			MemoryStream tempStream = new MemoryStream();
			try
			{
				tempStream.Write(PKIResponse, 0, Length(PKIResponse));
				tempStream.Seek(0, SeekOrigin.Begin);
				TElSignedCMSMessage Msg = new TElSignedCMSMessage();
				try
				{
					// Sets the signing storage as the message's certificate store before opening,
					// so the caller's certificates are available when the signatures are checked.
					Msg.CertStorage = FSigningCertificates;
					Msg.Open(tempStream, null, 0, 0);
					// Clears earlier results so the issued certificates come only from this
					// message.
					FIssuedCertificates.Clear();
					bool Verified;
					Verified = true;
					for (i = 0; i < Msg.SignatureCount; i++)
					{
						// Certificates from each signature are exported before that signature is
						// checked, so on failure they are cleared again below.
						Msg[i].CertificateValues.ExportTo(FIssuedCertificates);
						// An OnSignature handler replaces the built-in check: it gets each
						// signature and can clear Verified to stop. Without a handler, each
						// signature must validate as csvValid.
						if (FOnSignature != null)
						{
							FOnSignature(this, Msg[i], ref Verified);
							if (!Verified)
								break;
						}
						else if (Msg[i].Validate() != SBPKICommon.TSBCMSSignatureValidity.csvValid)
						{
							Verified = false;
							break;
						}
					}
					if (!Verified)
					{
						FIssuedCertificates.Clear();
						throw new EElCertificateRequestError(
							"Signature verification failed");
					}
					FIssuerCRLs.Clear();
					Msg.CRLs.ExportTo(FIssuerCRLs);
					// Replaces the signed-message bytes with the signed content, which is the
					// encoded inner response parsed below.
					SBUtils.__Global.SetLength(ref PKIResponse, (int)Msg.Content.Size);
					Msg.Content.Read(ref PKIResponse, 0, Length(PKIResponse), 0);
				}
				finally
				{
					FreeAndNil(ref Msg);
				}
			}
			finally
			{
				FreeAndNil(ref tempStream);
			}
			FPKIResponse.LoadFromBuffer(PKIResponse, 0, Length(PKIResponse));
			int tmpForLimit1;
			TElTaggedAttribute Attr;
			TElControlAttribute Control;
			tmpForLimit1 = FPKIResponse.ControlSequence.Count - 1;
			for (i = 0; i <= tmpForLimit1; i++)
			{
				Attr = FPKIResponse.ControlSequence[i] as TElTaggedAttribute;
				// Picks the matching control attribute class for each tagged attribute and loads
				// it, so FControlAttributes keeps the same order as ControlSequence.
				Control = TElControlAttribute.MetaClass.Instance.CreateInstance(Attr);
				Control.LoadFromTagged(Attr);
				FControlAttributes.Add(Control);
			}

			SBUtils.__Global.ReleaseArray(ref PKIResponse);
		}

		public void LoadFromStream(Stream Strm)
		{
			byte[] PKIResponse = null;
			// Reads the whole stream from its current position into a buffer sized by Strm.Length,
			// so the stream must support Length.
			SBUtils.__Global.SetLength(ref PKIResponse, (int)Strm.Length);
			Strm.Read(PKIResponse, 0, Length(PKIResponse));
			LoadFromBuffer(PKIResponse, 0, Length(PKIResponse));
			SBUtils.__Global.ReleaseArray(ref PKIResponse);
		}

		public void SaveToStream(Stream Strm)
		{
			byte[] PKIResponse = null;
			SBUtils.__Global.SetLength(ref PKIResponse, 0);
			int i = 0;
			// Asks SaveToBuffer for the needed size with a zero-length buffer, then sizes the
			// array and calls it again to fill it.
			SaveToBuffer(ref PKIResponse, 0, ref i);
			SBUtils.__Global.SetLength(ref PKIResponse, i);
			SaveToBuffer(ref PKIResponse, 0, ref i);
			SBUtils.__Global.SetLength(ref PKIResponse, i);
			Strm.Write(PKIResponse, 0, Length(PKIResponse));
			SBUtils.__Global.ReleaseArray(ref PKIResponse);
		}

		public void SaveToFile(string FileName)
		{
			// FileMode.Create overwrites an existing file.
			FileStream Strm = new FileStream(FileName, FileMode.Create);
			try
			{
				SaveToStream(Strm);
			}
			finally
			{
				FreeAndNil(ref Strm);
			}
		}

		public void LoadFromFile(string FileName)
		{
			Stream Strm = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

			try
			{
				LoadFromStream(Strm);
			}
			finally
			{
				FreeAndNil(ref Strm);
			}
		}

		/// <summary>
		/// Returns the zero-based index of the new entry; its BodyPartId is that index plus one, so
		/// the first control added gets BodyPartId 1.
		/// </summary>
		public int AddControlAttribute(TElControlAttribute Attr)
		{
			TElTaggedAttribute taggedAttr;
			TElControlAttribute control;
			byte[] attrvalue = null;

			SBUtils.__Global.SetLength(ref attrvalue, 0);
			int i = 0;
			// Encodes the attribute with the two-pass size query and stores the bytes as the
			// single value of a new tagged attribute with the attribute's OID.
			Attr.SaveToBuffer(ref attrvalue, 0, ref i);
			SBUtils.__Global.SetLength(ref attrvalue, i);
			Attr.SaveToBuffer(ref attrvalue, 0, ref i);
			SBUtils.__Global.SetLength(ref attrvalue, i);

			taggedAttr = new TElTaggedAttribute();
			int Result = FPKIResponse.ControlSequence.Add(taggedAttr);
			taggedAttr.BodyPartId = (uint)(Result + 1);
			taggedAttr.AttrType = Attr.OID;
			taggedAttr.AttrValues.Add(new TElAttributeValue(attrvalue));

			// Stores a fresh wrapper rebuilt from the tagged form, so later changes to the passed
			// Attr do not change the stored control.
			control = TElControlAttribute.MetaClass.Instance.CreateInstance(taggedAttr);
			control.LoadFromTagged(taggedAttr);
			FControlAttributes.Add(control);
			return Result;
		}

		/// <summary>
		/// Removes the tagged attribute and its wrapper at the same index so both lists stay
		/// matched; the other entries keep their BodyPartIds and are not renumbered.
		/// </summary>
		public void RemoveControlAttribute(int Index)
		{
			// Checks the index against ControlSequence and then uses it on FControlAttributes too,
			// which works because the two lists have the same length.
			if ((Index < 0) || (Index >= FPKIResponse.ControlSequence.Count)) {
				throw new ArgumentOutOfRangeException("Index out of range");
			}

			TElTaggedAttribute Attr = FPKIResponse.ControlSequence[Index] as TElTaggedAttribute;
			FPKIResponse.ControlSequence.RemoveAt(Index);
			TElControlAttribute Control;
			FreeAndNil(ref Attr);
			Control = FControlAttributes[Index] as TElControlAttribute;
			FControlAttributes.RemoveAt(Index);
			FreeAndNil(ref Control);
		}

		/// <summary>
		/// Stores the given bytes and content type in a new tagged content info; as with controls,
		/// BodyPartId is the returned index plus one.
		/// </summary>
		public int AddCMS(byte[] CMS, byte[] ContentType)
		{
			TElTaggedContentInfo content = new TElTaggedContentInfo();
			int Result = FPKIResponse.CMSSequence.Add(content);
			content.BodyPartId = (uint)(Result + 1);
			content.ContentInfo.ContentType = ContentType;
			content.ContentInfo.Content = CMS;
			return Result;
		}

		public void RemoveCMS(int Index)
		{
			if ((Index < 0) || (Index >= FPKIResponse.CMSSequence.Count)) {
				throw new ArgumentOutOfRangeException("Index out of range");
			}

			TElTaggedContentInfo Info = FPKIResponse.CMSSequence[Index] as TElTaggedContentInfo;
			FPKIResponse.CMSSequence.RemoveAt(Index);
			FreeAndNil(ref Info);
		}

		/// <summary>
		/// Adds a message with the given type and value; BodyPartId is the returned index plus one.
		/// </summary>
		public int AddOtherMsg(byte[] Msg, byte[] ContentType)
		{
			TElOtherMsg Content = new TElOtherMsg();
			int Result = FPKIResponse.OtherMsgSequence.Add(Content);
			Content.BodyPartId = (uint)(Result + 1);
			Content.MsgType = ContentType;
			Content.MsgValue = Msg;
			return Result;
		}

		public void RemoveOtherMsg(int Index)
		{
			if ((Index < 0) || (Index >= FPKIResponse.OtherMsgSequence.Count)) {
				throw new ArgumentOutOfRangeException("Index out of range");
			}

			TElOtherMsg Message = FPKIResponse.OtherMsgSequence[Index] as TElOtherMsg;
			FPKIResponse.OtherMsgSequence.RemoveAt(Index);
			FreeAndNil(ref Message);
		}

		/// <summary>
		/// Finds a body part by its encoded bytes rather than by reference and returns the
		/// BodyPartId of the first match, or -1 when the type is not handled or nothing matches.
		/// </summary>
		public int GetBodyPartID(object Part)
		{
			int Result = -1;
	
			byte[] Value1, Value2;

			Value1 = SBUtils.__Global.EmptyArray();
			Value2 = SBUtils.__Global.EmptyArray();

			if (Part is TElControlAttribute)
			{
				TElControlAttribute control = Part as TElControlAttribute;
				SBUtils.__Global.SetLength(ref Value1, 0);
				int i = 0;
				control.SaveToBuffer(ref Value1, 0, ref i);
				SBUtils.__Global.SetLength(ref Value1, i);
				control.SaveToBuffer(ref Value1, 0, ref i);
				SBUtils.__Global.SetLength(ref Value1, i);
				// Each stored control is rebuilt and encoded again, so the comparison is between
				// two encodings made the same way.
				for (i = 0; i <= FPKIResponse.ControlSequence.Count - 1; i++)
				{
					TElControlAttribute Attr = TElControlAttribute.MetaClass.Instance.
						CreateInstance(FPKIResponse.ControlSequence[i] as TElTaggedAttribute);
					if (Attr != null)
					{
						try
						{
							Attr.LoadFromTagged(FPKIResponse.ControlSequence[i] as TElTaggedAttribute);
							SBUtils.__Global.SetLength(ref Value2, 0);
							int Len = 0;
							Attr.SaveToBuffer(ref Value2, 0, ref Len);
							SBUtils.__Global.SetLength(ref Value2, Len);
							Attr.SaveToBuffer(ref Value2, 0, ref Len);
							SBUtils.__Global.SetLength(ref Value2, Len);
							if (SBUtils.__Global.CompareMem(Value1, Value2))
							{
								Result = (int)(FPKIResponse.ControlSequence[i] as TElTaggedAttribute).BodyPartId;
								return Result;
							}
						}
						finally
						{
							FreeAndNil(ref Attr);
						}
					}
				}
			}
			else if (Part is TElFullPKIRequest)
			{
				TElFullPKIRequest request = Part as TElFullPKIRequest;
				SBUtils.__Global.SetLength(ref Value1, 0);
				int i = 0;
				request.SaveToBuffer(ref Value1, 0, ref i);
				SBUtils.__Global.SetLength(ref Value1, i);
				request.SaveToBuffer(ref Value1, 0, ref i);
				SBUtils.__Global.SetLength(ref Value1, i);
				// Compares the encoded request with the raw content bytes of each CMS entry, so
				// only an entry whose content is exactly that encoding matches.
				for (i = 0; i <= FPKIResponse.CMSSequence.Count - 1; i++)
				{
					TElTaggedContentInfo Content = FPKIResponse.CMSSequence[i] as TElTaggedContentInfo;
					if (Content != null)
					{
						Value2 = Content.ContentInfo.Content;
						if (SBUtils.__Global.CompareMem(Value1, Value2))
						{
							Result = (int)(FPKIResponse.CMSSequence[i] as 
								TElTaggedContentInfo).BodyPartId;
							return Result;
						}
					}
				}
			}
			else if (Part is TElOtherMsg)
			{
				TElOtherMsg msg = Part as TElOtherMsg;
				Value1 = msg.MsgValue;
				int i;
				// For other messages only MsgValue is compared; MsgType is ignored, so two
				// messages with equal values and different types match the first one stored.
				for (i = 0; i <= FPKIResponse.OtherMsgSequence.Count - 1; i++)
				{
					msg = FPKIResponse.OtherMsgSequence[i] as TElOtherMsg;
					if (msg != null)
					{
						Value2 = msg.MsgValue;
						if (SBUtils.__Global.CompareMem(Value1, Value2))
						{
							Result = (int)(FPKIResponse.OtherMsgSequence[i] as TElOtherMsg).BodyPartId;
							return Result;
						}
					}
				}
			}
			SBUtils.__Global.ReleaseArray(ref Value1);
			SBUtils.__Global.ReleaseArray(ref Value2);
			return Result;
		}

		/// <summary>
		/// IndexerName gives the indexer the name ControlAttributes for .NET languages that use
		/// indexers by name.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ControlAttributes")]
		public TElControlAttribute this[int Index]
		{
			get
			{
				return GetControlAttribute(Index);
			}
		}

		public TElContentInfo get_CMSs(int Index) { return GetCMS(Index); }
		public TElOtherMsg get_OtherMessages(int Index) { return GetOtherMessage(Index); }
        
		public int ControlAttributeCount { get { return GetControlAttributeCount(); } }
		public int CMSCount { get { return GetCMSCount(); } }
		public int OtherMessageCount { get { return GetOtherMessageCount(); } }
		public TSBFullPKIFormat StoreFormat { get { return FStoreFormat; } set { FStoreFormat = value; } }
		public TElCustomCertStorage SigningCertificates { get { return FSigningCertificates; } set { FSigningCertificates = value; } }
		public TElCustomCertStorage EncryptionCertificates { get { return FEncryptionCertificates; } set { FEncryptionCertificates = value; } }
		public TElCustomCertStorage IssuedCertificates { get { return FIssuedCertificates; } }
		public TElMemoryCRLStorage IssuerCRLs { get { return FIssuerCRLs; } }
		public event TSBFullPKISignatureEvent OnSignature
		{ 
			// Handlers combine as a multicast delegate; each handler gets the same ref Verified in
			// turn, so a later handler can overwrite an earlier one's choice.
			add { FOnSignature = (TSBFullPKISignatureEvent)Delegate.Combine(FOnSignature, value);  }
			remove { FOnSignature = (TSBFullPKISignatureEvent)Delegate.Remove(FOnSignature, value);  }
		}
	}
}
