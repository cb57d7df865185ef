using System;
using System.Collections;
using System.IO;

using SBUtils;
using SBStringList;
using SBPDFCore;
using SBDC;
using SBDCSec;

namespace SBPDF
{
	/// <summary>
	/// The document's state and its public surface: signatures, pages, empty fields, attachments,
	/// the encryption handler, and the asynchronous (two-step) signing.
	/// </summary>
	public partial class TElPDFDocument : TSBControlBase
	{
		protected internal ArrayList FSignatureEntries;
		protected internal ArrayList FRemovedSignatures;
		protected internal TElPDFFile FPDFFile;
		protected internal Stream FStream;
		protected internal TElPDFSecurityHandler FHandler;
		protected internal TElStringList FUsedSignatureNames;
		protected internal bool FLinearized;
		protected internal bool FActivateSecurityHandlers;
		protected internal bool FOwnActivatedSecurityHandlers;
		protected internal ArrayList FActivatedSecurityHandlers;
		protected internal bool FEncrypted;
		protected internal bool FDecrypted;
		protected internal int FDecryptedObjectsCount;
		protected internal bool FSignAndEncrypt;
		protected internal bool FOpened;
		protected internal Stream FRealStream;
		protected internal Stream FTempStream;
		protected internal bool FDestroyTempStream;
		protected internal ArrayList FDocumentRequirements;
		protected internal ArrayList FPageInfos;
		protected internal bool FCompress;
		protected internal ArrayList FEmptySigFields;
		protected internal ArrayList FAttachedFiles;
		protected internal ArrayList FRemovedAttachedFiles;
		protected internal int FAssemblyOptions;
		protected internal bool FSignatureUpdatePerformed;
		protected internal bool FDocChangedBySecHandler;
		protected internal short FDecryptionMode;
		protected internal bool FAsyncMode;
		protected internal TSBDCAsyncSignMethod FAsyncSignMethod;
		protected internal TElDCParameters FAsyncPars;
		protected internal byte[] FAsyncUserData;
		protected internal TElDCAsyncState FAsyncState;
		protected internal bool FAdobe8Compatibility;
		protected internal bool FExtractSignaturesFromPages;
		protected internal TElPDFLegalContentAttestation FLegalContentAttestation;
		protected internal string FSignatureCustomDataName;
		protected internal int FLastObjectNum;
		protected internal TElPDFPublicKeyRevocationInfo FDSSRevocationInfo;
		protected internal TSBPDFProgressEvent FOnProgress;
		protected internal TSBPDFBeforeSignEvent FOnBeforeSign;
		protected internal TSBPDFCreateTemporaryStreamEvent FOnCreateTemporaryStream;
		protected internal TNotifyEvent FOnDecryptionInfoNeeded;

		/// <summary>
		/// Adds a new signature, made when the document is closed, and returns its index.
		/// </summary>
		public int AddSignature()
		{
			if (FSignatureUpdatePerformed)
				throw new EElPDFSignatureError(721175, "Cannot modify document after signature update");
			TElPDFSignature Sig = new TElPDFSignature(this);
			Sig.FSigningTime = DateTime.UtcNow;
			return FSignatureEntries.Add(Sig);
		}

		protected internal void ClearSignatures()
		{
			foreach (TElPDFSignature s in FSignatureEntries)
				s.Free();
			FSignatureEntries.Clear();
		}

		/// <summary>
		/// The next character of Text as a code; a lone surrogate gives 65535.
		/// </summary>
		private uint NextCharCode(string Text, ref int Index)
		{
			char c = Text[Index++];
			return char.IsSurrogate(c) ? 65535u : c;
		}

		/// <summary>
		/// The terminal field (widget) under Field whose value /V is the signature dictionary
		/// Dictionary, searched through the field's kids; null when there is none.
		/// </summary>
		private TElPDFDictionary FindFieldWidget(TElPDFObject Field, TElPDFArray Fields, ArrayList Processed, TElPDFDictionary Dictionary)
		{
			if (Field is TElPDFRef && (Field as TElPDFRef).Obj != null)
				Field = (Field as TElPDFRef).Obj.Obj;
			TElPDFDictionary Dict = Field as TElPDFDictionary;
			if (Dict == null || Processed.IndexOf(Dict) >= 0)
				return null;
			Processed.Add(Dict);
			TElPDFObject V = Dict.GetItemByName("V");
			if (V is TElPDFRef && (V as TElPDFRef).Obj != null)
				V = (V as TElPDFRef).Obj.Obj;
			if (V == Dictionary)
				return Dict;
			TElPDFArray Kids = SBPDFCore.__Global.GetArrayObjectFromDictionary(Dict, "Kids", false);
			for (long i = 0; Kids != null && i < Kids.Count; i++)
			{
				TElPDFDictionary Result = FindFieldWidget(Kids[i], Kids, Processed, Dictionary);
				if (Result != null)
					return Result;
			}
			return null;
		}

		/// <summary>
		/// Drops Field from Fields when it is the field of a removed signature or empty signature
		/// field; its reference goes to SignatureList so that other references to it are removed
		/// too. The field's kids are searched as well.
		/// </summary>
		private void ProcessRemovedSignatureField(TElPDFObject Field, TElPDFArray Fields, ArrayList Processed, ArrayList SignatureList, ref bool Dirty)
		{
			TElPDFObject Ref = Field;
			if (Field is TElPDFRef && (Field as TElPDFRef).Obj != null)
				Field = (Field as TElPDFRef).Obj.Obj;
			TElPDFDictionary Dict = Field as TElPDFDictionary;
			if (Dict == null || Processed.IndexOf(Dict) >= 0)
				return;
			Processed.Add(Dict);
			TElPDFObject V = Dict.GetItemByName("V");
			if (V is TElPDFRef && (V as TElPDFRef).Obj != null)
				V = (V as TElPDFRef).Obj.Obj;
			foreach (TElPDFRemovedSignatureInfo r in FRemovedSignatures)
			{
				if ((r.Signature != null && (r.Signature.FObject == V || r.Signature.FObject == Dict)) ||
					(r.SignatureInfo != null && r.SignatureInfo.FAnnotObject == Dict))
				{
					Fields.Remove(Ref);
					if (Ref is TElPDFRef)
						SignatureList.Add(Ref);
					if (Fields.Parent is TElPDFIndirect)
						(Fields.Parent as TElPDFIndirect).XrefAdd();
					Dirty = true;
					return;
				}
			}
			TElPDFArray Kids = SBPDFCore.__Global.GetArrayObjectFromDictionary(Dict, "Kids", false);
			for (int i = Kids != null ? (int)Kids.Count - 1 : -1; i >= 0; i--)
				ProcessRemovedSignatureField(Kids[i], Kids, Processed, SignatureList, ref Dirty);
		}

		private bool RemoveSignatureReferences(TElPDFObject Ref, ArrayList Processed, ArrayList Removed)
		{
			return RemoveReferences(Ref, Processed, Removed);
		}

		/// <summary>
		/// Reads the catalog: signatures and empty signature fields, requirements, pages and
		/// attachments, and the highest object number new objects continue from.
		/// </summary>
		protected internal void ExtractFileInformation()
		{
			FLastObjectNum = Math.Max(SBPDFCore.__Global.GetIntObjectFromDictionary(FPDFFile.Trailer, "Size", 1, false) - 1, 0);
			for (long i = 0; i < FPDFFile.Root.Count; i++)
				if (FPDFFile.Root[i] is TElPDFRef)
					FLastObjectNum = Math.Max(FLastObjectNum, (FPDFFile.Root[i] as TElPDFRef).ObjNumber);
			ClearPageInfos();
			ExtractPagesInformation();
			ClearDocumentRequirements();
			ExtractRequirementsInformation();
			ClearSignatures();
			ClearEmptySignatureFields();
			ExtractFileSignatureInformation();
			ClearAttachedFiles();
			ExtractAttachedFiles();
		}

		/// <summary>
		/// Lists the files of the catalog's EmbeddedFiles name tree.
		/// </summary>
		protected internal void ExtractAttachedFiles()
		{
			TElPDFDictionary Names = GetDocumentNameDictionary();
			TElPDFDictionary Tree = Names != null ? SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Names, "EmbeddedFiles", false) : null;
			if (Tree == null)
				return;
			ArrayList Pairs = new ArrayList();
			CollectNameTree(Tree, Pairs, new ArrayList());
			foreach (TElPDFNameValuePair p in Pairs)
			{
				TElPDFObject Spec = p.FValue;
				if (Spec is TElPDFRef && (Spec as TElPDFRef).Obj != null)
					Spec = (Spec as TElPDFRef).Obj.Obj;
				if (!(Spec is TElPDFDictionary))
					continue;
				TElPDFDictionary SpecDict = (TElPDFDictionary)Spec;
				TElPDFFileAttachment Att = new TElPDFFileAttachment();
				Att.FObjectName = SBPDFCore.__Global.DecodeTextString(SBUtils.__Global.BytesOfString(p.FName.Str));
				Att.FFilename = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(SpecDict, "F", false));
				Att.FUnicodeFilename = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(SpecDict, "UF", false));
				Att.FDescription = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(SpecDict, "Desc", false));
				Att.FAttObj = SpecDict;
				TElPDFDictionary EF = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(SpecDict, "EF", false);
				TElPDFObject S = EF != null ? EF.GetItemByName("F") : null;
				if (S is TElPDFRef && (S as TElPDFRef).Obj != null)
					S = (S as TElPDFRef).Obj.Obj;
				Att.FStreamObj = S as TElPDFStream;
				if (Att.FStreamObj != null)
				{
					Att.FSubType = SBPDFCore.__Global.GetNameObjectFromDictionary(Att.FStreamObj.Dict, "Subtype", "", false);
					TElPDFDictionary Params = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Att.FStreamObj.Dict, "Params", false);
					if (Params != null)
					{
						Att.FSize = SBPDFCore.__Global.GetIntObjectFromDictionary(Params, "Size", 0, false);
						Att.FCreationDate = SBPDFCore.__Global.DecodePDFDate(SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(Params, "CreationDate", false)));
						Att.FModificationDate = SBPDFCore.__Global.DecodePDFDate(SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(Params, "ModDate", false)));
						Att.FMD5Checksum = SBPDFCore.__Global.GetStringObjectFromDictionary(Params, "CheckSum", false);
					}
				}
				Att.FNamesObj = p.FValue.Parent as TElPDFArray;
				FAttachedFiles.Add(Att);
			}
		}

		/// <summary>
		/// The (name, value) pairs of a name tree, leaves in order.
		/// </summary>
		private void CollectNameTree(TElPDFDictionary Node, ArrayList Pairs, ArrayList Processed)
		{
			if (Node == null || Processed.IndexOf(Node) >= 0)
				return;
			Processed.Add(Node);
			TElPDFArray Names = SBPDFCore.__Global.GetArrayObjectFromDictionary(Node, "Names", false);
			for (long i = 0; Names != null && i + 1 < Names.Count; i += 2)
				if (Names[i] is TElPDFString)
					Pairs.Add(new TElPDFNameValuePair(Names[i] as TElPDFString, Names[i + 1]));
			TElPDFArray Kids = SBPDFCore.__Global.GetArrayObjectFromDictionary(Node, "Kids", false);
			for (long i = 0; Kids != null && i < Kids.Count; i++)
			{
				TElPDFObject k = Kids[i];
				if (k is TElPDFRef && (k as TElPDFRef).Obj != null)
					k = (k as TElPDFRef).Obj.Obj;
				CollectNameTree(k as TElPDFDictionary, Pairs, Processed);
			}
		}

		/// <summary>
		/// Writes changed descriptions and names of attachments back to their file specifications;
		/// a new attachment first gets its embedded file stream and file specification, listed in the
		/// catalog's EmbeddedFiles name tree. True when anything was changed.
		/// </summary>
		protected internal bool RefreshAttachedFiles()
		{
			bool Result = false;
			foreach (TElPDFFileAttachment a in FAttachedFiles)
			{
				if (a.FAttObj == null && a.FDataStream != null)
					CreateAttachedFileObjects(a);
				if (!a.FModified || a.FAttObj == null)
					continue;
				a.FAttObj.AddString("F", SBUtils.__Global.StringOfBytes(SBPDFCore.__Global.EncodeTextString(a.FFilename)));
				a.FAttObj.AddString("UF", SBUtils.__Global.StringOfBytes(SBPDFCore.__Global.EncodeTextString(a.FUnicodeFilename)));
				a.FAttObj.AddString("Desc", SBUtils.__Global.StringOfBytes(SBPDFCore.__Global.EncodeTextString(a.FDescription)));
				if (a.FAttObj.Parent is TElPDFIndirect)
					(a.FAttObj.Parent as TElPDFIndirect).XrefAdd();
				a.FModified = false;
				Result = true;
			}
			return Result || FRemovedAttachedFiles.Count > 0;
		}

		/// <summary>
		/// The EmbeddedFile stream (with its Params) and the Filespec of a new attachment, both
		/// indirect, with AFRelationship from its relationship code (ISO 32000-2, 7.11.3).
		/// </summary>
		private void CreateAttachedFileObjects(TElPDFFileAttachment a)
		{
			int Num = 0, Gen = 0;
			a.FStreamObj = new TElPDFStream(FPDFFile) { Dict = new TElPDFDictionary(FPDFFile) { Render = true }, Stream = a.FDataStream.ToArray() };
			a.FStreamObj.Dict.SetItemByName("Type", new TElPDFName(FPDFFile) { Name = "EmbeddedFile" });
			if (!string.IsNullOrEmpty(a.FSubType))
				a.FStreamObj.Dict.SetItemByName("Subtype", new TElPDFName(FPDFFile) { Name = a.FSubType });
			TElPDFDictionary Params = new TElPDFDictionary(FPDFFile) { Render = true };
			Params.SetItemByName("Size", new TElPDFReal(FPDFFile) { IntValue = (int)a.FSize });
			Params.AddString("CheckSum", SBUtils.__Global.StringOfBytes(a.FMD5Checksum));
			a.FStreamObj.Dict.SetItemByName("Params", Params);
			CreateIndirectObject(a.FStreamObj, ref Num, ref Gen);
			a.FAttObj = new TElPDFDictionary(FPDFFile) { Render = true };
			a.FAttObj.SetItemByName("Type", new TElPDFName(FPDFFile) { Name = "Filespec" });
			TElPDFDictionary EF = new TElPDFDictionary(FPDFFile) { Render = true };
			EF.SetItemByName("F", CreateReference(Num, Gen));
			a.FAttObj.SetItemByName("EF", EF);
			string[] Relationships = { "Unspecified", "Source", "Data", "Alternative", "Supplement", a.FAssociatedFileRelationshipName };
			if (a.FAssociatedFileRelationship > 0 && a.FAssociatedFileRelationship < Relationships.Length && !string.IsNullOrEmpty(Relationships[a.FAssociatedFileRelationship]))
				a.FAttObj.SetItemByName("AFRelationship", new TElPDFName(FPDFFile) { Name = Relationships[a.FAssociatedFileRelationship] });
			CreateIndirectObject(a.FAttObj, ref Num, ref Gen);
			TElPDFDictionary Names = GetDocumentNameDictionary();
			if (Names == null)
			{
				Names = new TElPDFDictionary(FPDFFile) { Render = true };
				GetDocumentCatalog().SetItemByName("Names", Names);
			}
			TElPDFDictionary Tree = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Names, "EmbeddedFiles", false);
			if (Tree == null)
			{
				Tree = new TElPDFDictionary(FPDFFile) { Render = true };
				Names.SetItemByName("EmbeddedFiles", Tree);
			}
			TElPDFArray Leaves = SBPDFCore.__Global.GetArrayObjectFromDictionary(Tree, "Names", false);
			if (Leaves == null)
			{
				Leaves = new TElPDFArray(FPDFFile) { Render = true };
				Tree.SetItemByName("Names", Leaves);
			}
			// the names of a name tree are kept sorted (ISO 32000-1, 7.9.6): the new one goes before the first greater
			string Name = string.IsNullOrEmpty(a.FObjectName) ? a.FFilename : a.FObjectName;
			int At = 0;
			while (At < Leaves.Count && !(Leaves[At] is TElPDFString && string.CompareOrdinal((Leaves[At] as TElPDFString).Str, Name) > 0))
				At += 2;
			Leaves.Insert(new TElPDFString(FPDFFile) { Str = Name }, At);
			Leaves.Insert(CreateReference(Num, Gen), At + 1);
			a.FNamesObj = Leaves;
			a.FModified = true;
		}

		/// <summary>
		/// Reads the trailer's Encrypt dictionary and picks the security handler its Filter and
		/// SubFilter name; with Activate the handler becomes the document's EncryptionHandler.
		/// </summary>
		protected internal void ExtractSecurityInformation(bool Activate)
		{
			TElPDFObject Encrypt = FPDFFile.Trailer.GetItemByName("Encrypt");
			if (Encrypt is TElPDFRef && (Encrypt as TElPDFRef).Obj != null)
				Encrypt = (Encrypt as TElPDFRef).Obj.Obj;
			FEncrypted = Encrypt is TElPDFDictionary;
			if (!FEncrypted || !Activate || !FActivateSecurityHandlers)
				return;
			TElPDFDictionary Dict = (TElPDFDictionary)Encrypt;
			TElPDFSecurityHandler Handler = __Global.GetEncryptionSecurityHandler(
				SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "Filter", "", true),
				SBPDFCore.__Global.GetNameObjectFromDictionary(Dict, "SubFilter", "", false));
			FActivatedSecurityHandlers.Add(Handler);
			SetHandler(Handler);
		}

		/// <summary>
		/// Loads the Encrypt dictionary's settings into Handler.
		/// </summary>
		protected internal void ExtractEncryptionInformation(TElPDFDictionary EncryptDict, TElPDFSecurityHandler Handler)
		{
			Handler.FDocument = this;
			Handler.LoadBaseEncryptionProps(EncryptDict);
			Handler.LoadCustomEncryptionProps(EncryptDict);
			// V 4 and 5 name the stream and string methods through crypt filters
			TElPDFDictionary Filters = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(EncryptDict, "CF", false);
			if (Handler.FFilterV >= 4 && Filters != null)
			{
				string StmF = SBPDFCore.__Global.GetNameObjectFromDictionary(EncryptDict, "StmF", "Identity", false);
				string StrF = SBPDFCore.__Global.GetNameObjectFromDictionary(EncryptDict, "StrF", "Identity", false);
				Handler.LoadBaseCipherInfo(Filters, StmF, StrF);
				Handler.LoadCustomCipherInfo(Filters, StmF, StrF);
			}
			Handler.LoadBaseDocumentInfo(FPDFFile);
			Handler.LoadCustomDocumentInfo(FPDFFile);
		}

		/// <summary>
		/// Decrypts the document with EncryptionHandler, whose secrets (a password, a certificate)
		/// the caller has set; the document is then read as plain.
		/// </summary>
		public void Decrypt()
		{
			if (!FEncrypted)
				throw new EElPDFDocumentError(721169, "Document is not encrypted");
			if (FHandler == null)
				throw new EElPDFDocumentError(721154, "Security handler not found");
			FHandler.InitializeDecryption(FPDFFile);
			if (FPDFFile.ContainsObjectStreams)
			{
				// objects inside object streams were not read yet: their streams are decrypted first
				EnumerateStringsAndStreams(new TSBPDFCallbackFunc(DecryptCallback), true, true, 0, false, null, false);
				FPDFFile.ReadRootObjsFromObjStreams();
			}
			else
				EnumerateStringsAndStreams(new TSBPDFCallbackFunc(DecryptCallback), true, true, 0, false, null, false);
			FDecryptedObjectsCount = (int)FPDFFile.Root.Count;
			FDecrypted = true;
		}

		/// <summary>
		/// Gets the document ready for the next revision after a save: the objects written stop
		/// counting as changed, and the next cross-reference section links back to the one just
		/// written. With ReloadAll the document's objects are also re-read from the saved data.
		/// </summary>
		protected internal void BeforeCalcSignatures(bool ReloadAll, bool Decrypt)
		{
			FPDFFile.fTouched.Clear();
			if (Decrypt)
				FDocChangedBySecHandler = false;
		}

		/// <summary>
		/// Completes the signature PreCalculateSignatures prepared and the last save wrote: its
		/// byte ranges around the Contents placeholder are written in, hashed and signed (or, in
		/// async mode, a signing request made), and the signature value put into the placeholder.
		/// </summary>
		protected internal void InsertActualSignatureInformation(bool IncrementalUpdate)
		{
			TElPDFSignature Sig = null;
			foreach (TElPDFSignature s in FSignatureEntries)
				if (!s.FCalculated)
				{
					Sig = s;
					break;
				}
			if (Sig == null || Sig.FEmptyField || Sig.FContentsObj == null || Sig.FByteRangeObj == null)
				return;
			long ContentsStart = AbsoluteOffset(Sig.FContentsObj);
			long ContentsEnd = ContentsStart + Sig.FContentsObj.Size;
			long FileEnd = FStream.Length;
			// the byte range is written over its placeholder, padded to the same length
			long RangeStart = AbsoluteOffset(Sig.FByteRangeObj);
			string Range = string.Format("[0 {0} {1} {2}]", ContentsStart, ContentsEnd, FileEnd - ContentsEnd);
			int RangeSize = (int)Sig.FByteRangeObj.Size;
			if (Range.Length > RangeSize)
				throw new EElPDFSignatureError(721176, "Signature does not fit into the space reserved for it");
			byte[] RangeBytes = SBUtils.__Global.BytesOfString(Range.Substring(0, Range.Length - 1).PadRight(RangeSize - 1) + "]");
			WriteChunkToStream(FStream, RangeStart, RangeBytes, 0, RangeBytes.Length);
			Sig.ClearByteRanges();
			Sig.AddByteRange(0, (int)ContentsStart);
			Sig.AddByteRange((int)ContentsEnd, (int)(FileEnd - ContentsEnd));
			Sig.Handler.InitializeSigning(FPDFFile);
			byte[] Hash = Sig.CalculateHash();
			byte[] Value;
			if (FAsyncMode)
			{
				Value = Sig.Handler.InitiateAsyncSign(Hash, 0, Hash.Length, FAsyncSignMethod, FAsyncPars, EncodeAsyncUserData(), ref FAsyncState);
			}
			else
				Value = Sig.Handler.SignHash(Hash, 0, Hash.Length);
			WriteSignatureValue(Sig, ContentsStart, ContentsEnd, Value);
			Sig.Handler.SigningCompleted(Sig.FObject);
		}

		/// <summary>
		/// The additional data of an asynchronous signing: the caller's user data under
		/// SB_OID_DC_PDF_USER_DATA, as ExtractAdditionalDataFromAsyncState reads it back.
		/// </summary>
		private byte[] EncodeAsyncUserData()
		{
			SBRDN.TElRelativeDistinguishedName RDN = new SBRDN.TElRelativeDistinguishedName();
			try
			{
				RDN.Add(__Global.SB_OID_DC_PDF_USER_DATA, FAsyncUserData ?? SBUtils.__Global.EmptyArray(), 4);
				byte[] Buf = null;
				int Size = 0;
				RDN.SaveToBuffer(ref Buf, ref Size);
				SBUtils.__Global.SetLength(ref Buf, Size);
				RDN.SaveToBuffer(ref Buf, ref Size);
				SBUtils.__Global.SetLength(ref Buf, Size);
				return Buf;
			}
			finally
			{
				RDN.Dispose();
			}
		}

		/// <summary>
		/// Puts Value, as hexadecimal digits padded with zeroes, between the angle brackets of the
		/// Contents placeholder.
		/// </summary>
		internal void WriteSignatureValue(TElPDFSignature Sig, long ContentsStart, long ContentsEnd, byte[] Value)
		{
			int Room = (int)(ContentsEnd - ContentsStart) - 2;
			string Hex = SBUtils.__Global.BinaryToString(Value);
			if (Hex.Length > Room)
				throw new EElPDFSignatureError(721176, "Signature does not fit into the space reserved for it");
			byte[] Bytes = SBUtils.__Global.BytesOfString(Hex.PadRight(Room, '0'));
			WriteChunkToStream(FStream, ContentsStart + 1, Bytes, 0, Bytes.Length);
		}

		/// <summary>
		/// Where Obj's bytes lie in the stream written last: its offset within each enclosing object
		/// up to the indirect object, plus that object's place in the file.
		/// </summary>
		internal static long AbsoluteOffset(TElPDFObject Obj)
		{
			long Result = 0;
			for (TElPDFObject o = Obj; o != null; o = o.Parent)
			{
				Result += o.Offset;
				if (o is TElPDFIndirect)
					break;
			}
			return Result;
		}

		/// <summary>
		/// Lets the handlers of existing signatures update them (a timestamp or revocation data
		/// added in place); a changed value is written over the old one.
		/// </summary>
		protected internal void RefreshUpdatedSignatures()
		{
			foreach (TElPDFSignature Sig in FSignatureEntries)
			{
				if (!Sig.FCalculated || Sig.Handler == null || Sig.FContentsObj == null)
					continue;
				bool ValueChanged = false, DocChanged = false;
				byte[] Value;
				// a handler that cannot update its signature (721203) leaves it as it is
				try { Value = Sig.Handler.UpdateSignature(ref ValueChanged, ref DocChanged); }
				catch (EElPDFSecurityHandlerError E) when (E.ErrorCode == 721203) { continue; }
				if (ValueChanged && Sig.FByteRanges.Count == 2)
				{
					long ContentsStart = Sig.get_ByteRangeLengths(0);
					long ContentsEnd = Sig.get_ByteRangeOffsets(1);
					WriteSignatureValue(Sig, ContentsStart, ContentsEnd, Value);
					FSignatureUpdatePerformed = true;
				}
			}
		}

		/// <summary>
		/// Starts a two-step signing: the document is closed with the signature's value made by a
		/// remote signer later; the returned state carries the hash to be signed. The signature's
		/// handler and the document stay open until CompleteAsyncOperation.
		/// </summary>
		public TElDCAsyncState InitiateAsyncOperation()
		{
			return InternalInitiateAsyncOperation(TSBDCAsyncSignMethod.asmPKCS1, null, SBUtils.__Global.EmptyArray());
		}

		public TElDCAsyncState InitiateAsyncOperation(TSBDCAsyncSignMethod AsyncSignMethod)
		{
			return InternalInitiateAsyncOperation(AsyncSignMethod, null, SBUtils.__Global.EmptyArray());
		}

		public TElDCAsyncState InitiateAsyncOperation(TElDCParameters Pars)
		{
			return InternalInitiateAsyncOperation(Pars != null ? Pars.AsyncSignMethod : TSBDCAsyncSignMethod.asmPKCS1, Pars, SBUtils.__Global.EmptyArray());
		}

		public TElDCAsyncState InitiateAsyncOperation(TElDCParameters Pars, byte[] UserData)
		{
			return InternalInitiateAsyncOperation(Pars != null ? Pars.AsyncSignMethod : TSBDCAsyncSignMethod.asmPKCS1, Pars, UserData);
		}

		/// <summary>
		/// Finishes a two-step signing on the pre-signed document in Stream with the signer's
		/// answer State: Handler (of the same kind and settings as the one that started it) builds
		/// the signature value, which is written into the document's reserved place.
		/// </summary>
		public void CompleteAsyncOperation(Stream Stream, TElDCAsyncState State, TElPDFSecurityHandler Handler)
		{
			SBUtils.__Global.CheckLicenseKey(32);
			if (!SBUtils.__Global.SwSPackageIncluded(5))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			CompleteAsyncOperationChecked(Stream, State, Handler);
		}

		/// <summary>What CompleteAsyncOperation does once the licence is checked (Open's and Close's check).</summary>
		internal void CompleteAsyncOperationChecked(Stream Stream, TElDCAsyncState State, TElPDFSecurityHandler Handler)
		{
			OpenDocument(Stream);
			try
			{
				TElPDFSignature Sig = null;
				for (int i = FSignatureEntries.Count - 1; i >= 0 && Sig == null; i--)
					if ((FSignatureEntries[i] as TElPDFSignature).FContentsObj != null)
						Sig = FSignatureEntries[i] as TElPDFSignature;
				if (Sig == null || Sig.FByteRanges.Count != 2)
					throw new EElPDFError(721211, "Bad asynchronous operation state");
				Handler.FDocument = this;
				byte[] PreSig = SBUtils.__Global.BytesOfString(Sig.FContentsObj.Str);
				byte[] Value = Handler.CompleteAsyncSignChecked(PreSig, State);
				WriteSignatureValue(Sig, Sig.get_ByteRangeLengths(0), Sig.get_ByteRangeOffsets(1), Value);
				FSignatureUpdatePerformed = true;
			}
			finally
			{
				CloseDocument(true);
			}
		}

		/// <summary>
		/// Reads the revocation information of the document security store again.
		/// </summary>
		public void ReloadRevocationInfoFromDSS()
		{
			SBUtils.__Global.CheckLicenseKey();
			FDSSRevocationInfo.Clear();
			ExtractRevocationInfoFromDSS(FDSSRevocationInfo);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElPDFSignature get_Signatures(int Index)
		{
			return GetSignatureEntry(Index);
		}

		/// <summary>
		/// The signatures by index, as Signatures[i].
		/// </summary>
		public TElPDFDocumentSignatures Signatures
		{
			get { return new TElPDFDocumentSignatures(this); }
		}

		public struct TElPDFDocumentSignatures
		{
			readonly TElPDFDocument FDocument;

			internal TElPDFDocumentSignatures(TElPDFDocument Document)
			{
				FDocument = Document;
			}

			public TElPDFSignature this[int Index]
			{
				get { return FDocument.GetSignatureEntry(Index); }
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElPDFSignatureInfo get_EmptySignatureFields(int Index) { return GetEmptySignatureField(Index); }

		[System.Runtime.CompilerServices.SpecialName]
		public TElPDFFileAttachment get_AttachedFiles(int Index) { return GetAttachedFile(Index); }

		[System.Runtime.CompilerServices.SpecialName]
		public TElPDFRequirement get_DocumentRequirements(int Index) { return GetDocumentRequirement(Index); }

		/// <summary>
		/// The pages, as this[i].
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("PageInfos")]
		public TElPDFPageInfo this[int Index]
		{
			get { return GetPageInfo(Index); }
		}

		public int SignatureCount { get { return GetSignatureEntryCount(); } }
		public int PageInfoCount { get { return GetPageInfoCount(); } }
		public int EmptySignatureFieldCount { get { return GetEmptySignatureFieldCount(); } }
		public int AttachedFileCount { get { return GetAttachedFileCount(); } }
		public int DocumentRequirementCount { get { return GetDocumentRequirementCount(); } }
		public bool Encrypted { get { return GetEncrypted(); } }
		public bool Signed { get { return GetSigned(); } }
		public bool Opened { get { return FOpened; } }
		public TElPDFFile PDFFile { get { return FPDFFile; } }
		public TElPDFArray DocumentRoot { get { return GetDocumentRoot(); } }
		public TElPDFDictionary DocumentCatalog { get { return GetDocumentCatalog(); } }
		public int Version { get { return GetDocumentVersion(); } set { SetDocumentVersion(value); } }
		public TElPDFSecurityHandler EncryptionHandler { get { return FHandler; } set { SetHandler(value); } }
		public short DecryptionMode { get { return FDecryptionMode; } set { SetDecryptionMode(value); } }
		public bool ActivateSecurityHandlers { get { return FActivateSecurityHandlers; } set { FActivateSecurityHandlers = value; } }
		public bool OwnActivatedSecurityHandlers { get { return FOwnActivatedSecurityHandlers; } set { FOwnActivatedSecurityHandlers = value; } }
		public bool Compress { get { return FCompress; } set { FCompress = value; } }
		public int AssemblyOptions { get { return FAssemblyOptions; } set { FAssemblyOptions = value; } }
		public bool Adobe8Compatibility { get { return FAdobe8Compatibility; } set { FAdobe8Compatibility = value; } }
		public bool ExtractSignaturesFromPages { get { return FExtractSignaturesFromPages; } set { FExtractSignaturesFromPages = value; } }
		public TElPDFLegalContentAttestation LegalContentAttestation { get { return FLegalContentAttestation; } }
		public TElPDFPublicKeyRevocationInfo DSSRevocationInfo { get { return FDSSRevocationInfo; } }
		public string SignatureCustomDataName { get { return FSignatureCustomDataName; } set { FSignatureCustomDataName = value; } }

		public event TSBPDFProgressEvent OnProgress
		{
			add { FOnProgress = (TSBPDFProgressEvent)Delegate.Combine(FOnProgress, value); }
			remove { FOnProgress = (TSBPDFProgressEvent)Delegate.Remove(FOnProgress, value); }
		}

		public event TSBPDFBeforeSignEvent OnBeforeSign
		{
			add { FOnBeforeSign = (TSBPDFBeforeSignEvent)Delegate.Combine(FOnBeforeSign, value); }
			remove { FOnBeforeSign = (TSBPDFBeforeSignEvent)Delegate.Remove(FOnBeforeSign, value); }
		}

		public event TSBPDFCreateTemporaryStreamEvent OnCreateTemporaryStream
		{
			add { FOnCreateTemporaryStream = (TSBPDFCreateTemporaryStreamEvent)Delegate.Combine(FOnCreateTemporaryStream, value); }
			remove { FOnCreateTemporaryStream = (TSBPDFCreateTemporaryStreamEvent)Delegate.Remove(FOnCreateTemporaryStream, value); }
		}

		public event TNotifyEvent OnDecryptionInfoNeeded
		{
			add { FOnDecryptionInfoNeeded = (TNotifyEvent)Delegate.Combine(FOnDecryptionInfoNeeded, value); }
			remove { FOnDecryptionInfoNeeded = (TNotifyEvent)Delegate.Remove(FOnDecryptionInfoNeeded, value); }
		}
	}
}
