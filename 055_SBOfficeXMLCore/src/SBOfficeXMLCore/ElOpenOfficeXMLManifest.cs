/*
 * Models an OpenDocument manifest (the manifest:1.0 namespace) as a tree of objects that can be
 * read from, and written back to, an XML DOM. TElOpenOfficeXMLManifest holds a list of file
 * entries. Each file entry owns one encryption-data object, which in turn owns algorithm,
 * key-derivation and start-key-generation objects. LoadFromXML clears an object and then fills it
 * from an element, descending into known child elements; SaveToXML builds a fresh element and
 * appends the children either through a formatter or directly. An object reports modified if it or
 * any child it owns is modified, resetting the flag to false cascades downward, and each parent
 * frees the children it owns in Destroy.
 */
using System;

using System.Collections;





using SBStrUtils;
using SBUtils;
using SBX509;
using SBConstants;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLParser;
using SBXMLCore;
using SBXMLSec;

using SBOfficeCommon;



namespace SBOfficeXMLCore
{
	/// <summary>
	/// Holds the encryption-data element of one manifest file entry: the checksum fields plus three
	/// child objects that are created in the constructor and freed in Destroy.
	/// </summary>
	public class TElOpenOfficeXMLManifestEncryptionData : TElOfficeOpenXMLElement
	{
		TElOpenOfficeXMLManifestAlgorithm FAlgorithm;

		TElOpenOfficeXMLManifestKeyDerivation FKeyDerivation;

		TElOpenOfficeXMLManifestStartKeyGeneration FStartKeyGeneration;

		/// <summary>
		/// Checksum bytes, written as base64 in the checksum attribute.
		/// </summary>
		byte[] FChecksum;

		String FChecksumType;



		/// <summary>
		/// Stores Value through CloneArray and marks this object modified; the other setters in
		/// this file follow the same pattern of assigning and then setting FModified.
		/// </summary>
		void SetChecksum(byte[] Value)
		{
			FChecksum = SBUtils.__Global.CloneArray(Value);
			FModified = true;
		}


		void SetChecksumType(String Value)
		{
			FChecksumType = Value;
			FModified = true;
		}



		/// <summary>
		/// True when this object's own flag is set or when any of the three owned children reports
		/// a change; a true base result skips the child checks.
		/// </summary>
		protected override bool GetIsModified()
		{
			bool Result = base.GetIsModified();
			if (Result)
				return Result;
			return FAlgorithm.IsModified || FKeyDerivation.IsModified || FStartKeyGeneration.IsModified;
		}


		/// <summary>
		/// Setting true marks only this object; setting false also clears the flags of all three
		/// children, so a later GetIsModified returns false until something changes again.
		/// </summary>
		protected override void SetIsModified(bool Value)
		{
			base.SetIsModified(Value);
			if (Value)
				return;
			FAlgorithm.IsModified = false;
			FKeyDerivation.IsModified = false;
			FStartKeyGeneration.IsModified = false;
		}



		/// <summary>
		/// The children are created eagerly so the property getters and SaveToXML never see null;
		/// the checksum starts as an empty array.
		/// </summary>
		public TElOpenOfficeXMLManifestEncryptionData()
		{
			FAlgorithm = new TElOpenOfficeXMLManifestAlgorithm();

			FKeyDerivation = new TElOpenOfficeXMLManifestKeyDerivation();

			FStartKeyGeneration = new TElOpenOfficeXMLManifestStartKeyGeneration();

			SBUtils.__Global.SetLength(ref FChecksum, 0);
			FChecksumType = SBXMLDefs.__Global.EmptyXMLString;
		}


		/// <summary>
		/// Frees the children in reverse order of creation, then releases the array and the string
		/// before the base cleanup.
		/// </summary>
		public override void Destroy()
		{
			object Temp = FStartKeyGeneration;
			SBUtils.__Global.FreeAndNil(ref Temp);
			FStartKeyGeneration = (TElOpenOfficeXMLManifestStartKeyGeneration)Temp;
			Temp = FKeyDerivation;
			SBUtils.__Global.FreeAndNil(ref Temp);
			FKeyDerivation = (TElOpenOfficeXMLManifestKeyDerivation)Temp;
			Temp = FAlgorithm;
			SBUtils.__Global.FreeAndNil(ref Temp);
			FAlgorithm = (TElOpenOfficeXMLManifestAlgorithm)Temp;
			SBUtils.__Global.ReleaseArray(ref FChecksum);
			SBUtils.__Global.ReleaseString(ref FChecksumType);
			base.Destroy();
		}


		/// <summary>
		/// Resets the children in place rather than recreating them, so references handed out by
		/// the Algorithm, KeyDerivation and StartKeyGeneration getters stay valid.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FAlgorithm.Clear();
			FKeyDerivation.Clear();
			FStartKeyGeneration.Clear();
			SBUtils.__Global.SetLength(ref FChecksum, 0);
			FChecksumType = SBXMLDefs.__Global.EmptyXMLString;
		}


		/// <summary>
		/// Clear runs before validation, so a null or mismatched element still leaves this object
		/// emptied when the parse error is thrown.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBOfficeCommon.EElOfficeXMLParseError(734211, "No XML element available");
			// The element must be named encryption-data and be in the manifest namespace; anything
			// else raises error 734210.
			if (!(Element is SBXMLCore.TElXMLDOMElement) || ((SBXMLCore.TElXMLDOMElement) Element).LocalName != "encryption-data" ||
				((SBXMLCore.TElXMLDOMElement) Element).NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0")
				throw new SBOfficeCommon.EElOfficeXMLParseError(734210, "Invalid XML element");

			FXMLElement = Element;
			FChecksumType = SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "checksum-type");
			// The text of the checksum attribute is base64-decoded into bytes.
			FChecksum = SBXMLUtils.__Global.ConvertFromBase64String(SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "checksum"));
			// Each child element is optional; when one is absent, its object keeps the cleared
			// state left by the Clear call above.
			SBXMLCore.TElXMLDOMElement AlgorithmElement = SBXMLUtils.__Global.FindChildElement(Element, "algorithm", 
				"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "manifest");
			if (AlgorithmElement != null)
				FAlgorithm.LoadFromXML(AlgorithmElement);
			SBXMLCore.TElXMLDOMElement KeyDerivationElement = SBXMLUtils.__Global.FindChildElement(Element, "key-derivation", 
				"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "manifest");
			if (KeyDerivationElement != null)
				FKeyDerivation.LoadFromXML(KeyDerivationElement);
			SBXMLCore.TElXMLDOMElement StartKeyGenerationElement = SBXMLUtils.__Global.FindChildElement(Element, 
				"start-key-generation", "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "manifest");
			if (StartKeyGenerationElement != null)
				FStartKeyGeneration.LoadFromXML(StartKeyGenerationElement);
		}


		/// <summary>
		/// Builds a new encryption-data element and records it as FXMLElement, replacing any
		/// element remembered from loading.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBOfficeCommon.EElOfficeXMLError(734212, "No XML document available");

			SBXMLCore.TElXMLDOMElement Child;
			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "encryption-data");
			FXMLElement = Result;
			Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "checksum-type", FChecksumType);
			Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "checksum", SBXMLUtils.__Global.ConvertToBase64String(FChecksum));
			// With a formatter, the formatter appends the child; without one, the child is
			// serialized and appended directly. The algorithm and key-derivation children are
			// always written.
			if (Formatter != null)
				Formatter.AppendElement(Result, FAlgorithm, Document);
			else
			{
				Child = FAlgorithm.SaveToXML(Document);
				Result.AppendChild(Child);
			}
			if (Formatter != null)
				Formatter.AppendElement(Result, FKeyDerivation, Document);
			else
			{
				Child = FKeyDerivation.SaveToXML(Document);
				Result.AppendChild(Child);
			}
			// Start-key generation is written only when its name is non-empty, so a cleared object
			// produces no element.
			if (FStartKeyGeneration.StartKeyGenerationName != null && FStartKeyGeneration.StartKeyGenerationName.Length > 0)
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, FStartKeyGeneration, Document);
				else
				{
					Child = FStartKeyGeneration.SaveToXML(Document);
					Result.AppendChild(Child);
				}
			}
			return Result;
		}



		public byte[] Checksum
		{
			get
			{
				return FChecksum;
			}
			set
			{
				SetChecksum(value);
			}
		}


		public String ChecksumType
		{
			get
			{
				return FChecksumType;
			}
			set
			{
				SetChecksumType(value);
			}
		}


		public TElOpenOfficeXMLManifestAlgorithm Algorithm
		{
			get
			{
				return FAlgorithm;
			}
		}


		public TElOpenOfficeXMLManifestKeyDerivation KeyDerivation
		{
			get
			{
				return FKeyDerivation;
			}
		}


		public TElOpenOfficeXMLManifestStartKeyGeneration StartKeyGeneration
		{
			get
			{
				return FStartKeyGeneration;
			}
		}
	}



	/// <summary>
	/// One file-entry of the manifest: a path, a media type, optional attributes and an owned
	/// encryption-data object.
	/// </summary>
	public class TElOpenOfficeXMLManifestFileEntry : TElOfficeOpenXMLElement
	{
		TElOpenOfficeXMLManifestEncryptionData FEncryptionData;

		String FFullPath;

		String FMediaType;

		String FPreferredViewMode;

		/// <summary>
		/// -1 means no size; the constructor, Clear, and a missing or non-numeric size attribute
		/// all set this value.
		/// </summary>
		int FSize;

		String FVersion;



		/// <summary>
		/// An entry counts as encrypted only when its algorithm name is non-empty; this decides
		/// whether SaveToXML writes encryption-data.
		/// </summary>
		bool GetIsEncrypted()
		{
			return EncryptionData.Algorithm.AlgorithmName != null && EncryptionData.Algorithm.AlgorithmName.Length > 0;
		}


		void SetFullPath(String Value)
		{
			FFullPath = Value;
			FModified = true;
		}


		void SetMediaType(String Value)
		{
			FMediaType = Value;
			FModified = true;
		}


		void SetPreferredViewMode(String Value)
		{
			FPreferredViewMode = Value;
			FModified = true;
		}


		void SetSize(int Value)
		{
			FSize = Value;
			FModified = true;
		}


		void SetVersion(String Value)
		{
			FVersion = Value;
			FModified = true;
		}



		/// <summary>
		/// Modified if this entry's own flag is set or if its encryption data, and through it the
		/// nested children, reports a change.
		/// </summary>
		protected override bool GetIsModified()
		{
			bool Result = base.GetIsModified();
			if (Result)
				return Result;
			return FEncryptionData.IsModified;
		}


		/// <summary>
		/// Clearing cascades into the encryption data; setting true marks only this entry.
		/// </summary>
		protected override void SetIsModified(bool Value)
		{
			base.SetIsModified(Value);
			if (Value)
				return;
			FEncryptionData.IsModified = false;
		}



		public TElOpenOfficeXMLManifestFileEntry()
		{
			FEncryptionData = new TElOpenOfficeXMLManifestEncryptionData();

			FFullPath = SBXMLDefs.__Global.EmptyXMLString;
			FMediaType = SBXMLDefs.__Global.EmptyXMLString;
			FPreferredViewMode = SBXMLDefs.__Global.EmptyXMLString;
			FVersion = SBXMLDefs.__Global.EmptyXMLString;
			FSize = -1;
		}


		/// <summary>
		/// Frees the owned encryption data before releasing the strings.
		/// </summary>
		public override void Destroy()
		{
			object Temp = FEncryptionData;
			SBUtils.__Global.FreeAndNil(ref Temp);
			FEncryptionData = (TElOpenOfficeXMLManifestEncryptionData)Temp;
			SBUtils.__Global.ReleaseString(ref FFullPath);
			SBUtils.__Global.ReleaseString(ref FMediaType);
			SBUtils.__Global.ReleaseString(ref FPreferredViewMode);
			SBUtils.__Global.ReleaseString(ref FVersion);
			base.Destroy();
		}


		/// <summary>
		/// The encryption data is cleared in place, so a held EncryptionData reference survives.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FEncryptionData.Clear();
			FFullPath = SBXMLDefs.__Global.EmptyXMLString;
			FMediaType = SBXMLDefs.__Global.EmptyXMLString;
			FPreferredViewMode = SBXMLDefs.__Global.EmptyXMLString;
			FVersion = SBXMLDefs.__Global.EmptyXMLString;
			FSize = -1;
		}


		/// <summary>
		/// Clears first, then checks that the element is a file-entry in the manifest namespace
		/// before reading any attributes.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBOfficeCommon.EElOfficeXMLParseError(734211, "No XML element available");
			if (!(Element is SBXMLCore.TElXMLDOMElement) || ((SBXMLCore.TElXMLDOMElement) Element).LocalName != "file-entry" ||
				((SBXMLCore.TElXMLDOMElement) Element).NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0")
				throw new SBOfficeCommon.EElOfficeXMLParseError(734210, "Invalid XML element");

			FXMLElement = Element;
			FFullPath = SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "full-path");
			FMediaType = SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "media-type");
			FPreferredViewMode = SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "preferred-view-mode");
			// StrToIntDef falls back to -1; for example, size="abc" yields -1, the same result as
			// having no size.
			FSize = SBStrUtils.__Global.StrToIntDef(SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "size"), -1);
			FVersion = SBOfficeXMLCore.__Global.GetManifestAttribute(Element, "version");
			// A missing encryption-data child leaves the entry unencrypted, because the cleared
			// algorithm name is empty.
			SBXMLCore.TElXMLDOMElement EncryptionDataElement = SBXMLUtils.__Global.FindChildElement(Element, 
				"encryption-data", "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "manifest");
			if (EncryptionDataElement != null)
				FEncryptionData.LoadFromXML(EncryptionDataElement);
		}


		/// <summary>
		/// full-path and media-type are always written; preferred-view-mode and version are written
		/// only when non-empty, and size only when it is 0 or more.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBOfficeCommon.EElOfficeXMLError(734212, "No XML document available");

			SBXMLCore.TElXMLDOMElement Child;
			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "file-entry");
			FXMLElement = Result;
			Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "full-path", FFullPath);
			Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "media-type", FMediaType);
			if (FPreferredViewMode != null && FPreferredViewMode.Length > 0)
				Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "preferred-view-mode", FPreferredViewMode);
			if (FSize >= 0)
				Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "size", SBStrUtils.__Global.IntToStr(FSize));
			if (FVersion != null && FVersion.Length > 0)
				Result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "version", FVersion);
			// Encryption data is emitted only for encrypted entries; an entry whose algorithm name
			// is empty gets no encryption-data child.
			if (IsEncrypted)
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, FEncryptionData, Document);
				else
				{
					Child = FEncryptionData.SaveToXML(Document);
					Result.AppendChild(Child);
				}
			}
			return Result;
		}



		public bool IsEncrypted
		{
			get
			{
				return GetIsEncrypted();
			}
		}


		public TElOpenOfficeXMLManifestEncryptionData EncryptionData
		{
			get
			{
				return FEncryptionData;
			}
		}


		public String FullPath
		{
			get
			{
				return FFullPath;
			}
			set
			{
				SetFullPath(value);
			}
		}


		public String MediaType
		{
			get
			{
				return FMediaType;
			}
			set
			{
				SetMediaType(value);
			}
		}


		public String PreferredViewMode
		{
			get
			{
				return FPreferredViewMode;
			}
			set
			{
				SetPreferredViewMode(value);
			}
		}


		public int Size
		{
			get
			{
				return FSize;
			}
			set
			{
				SetSize(value);
			}
		}


		public String Version
		{
			get
			{
				return FVersion;
			}
			set
			{
				SetVersion(value);
			}
		}
	}



	/// <summary>
	/// Root manifest object: an ordered list of file entries that it owns and frees.
	/// </summary>
	public class TElOpenOfficeXMLManifest : TElOfficeOpenXMLElement
	{
		System.Collections.ArrayList FFileEntries;



		int GetCount()
		{
			return FFileEntries.Count;
		}


		/// <summary>
		/// Valid indexes run from 0 to Count-1; any other index raises error 733187 with the index
		/// in the message.
		/// </summary>
		TElOpenOfficeXMLManifestFileEntry GetFileEntry(int Index)
		{
			TElOpenOfficeXMLManifestFileEntry Result;
			if (Index >= 0 && Index < Count)
				Result = FFileEntries[Index] as TElOpenOfficeXMLManifestFileEntry;
			else
				throw new SBOfficeCommon.EElOfficeXMLError(733187, "Index out of bounds ({0})", 
					Index);
			return Result;
		}



		/// <summary>
		/// Scans the entries only when the own flag is false, and stops at the first modified
		/// entry.
		/// </summary>
		protected override bool GetIsModified()
		{
			int I;
			bool Result = base.GetIsModified();
			if (Result)
				return Result;
			for (I = 0; I < FFileEntries.Count; I++)
			{
				if ((FFileEntries[I] as TElOpenOfficeXMLManifestFileEntry).IsModified)
				{
					Result = true;
					break;
				}
			}
			return Result;
		}


		/// <summary>
		/// Clearing cascades to every entry; setting true marks only the manifest.
		/// </summary>
		protected override void SetIsModified(bool Value)
		{
			int I;
			base.SetIsModified(Value);
			if (Value)
				return;
			for (I = 0; I < FFileEntries.Count; I++)
				(FFileEntries[I] as TElOpenOfficeXMLManifestFileEntry).IsModified = false;
		}



		public TElOpenOfficeXMLManifest()
		{
			FFileEntries = new System.Collections.ArrayList();
		}


		/// <summary>
		/// Clear frees the entries before the list itself is freed.
		/// </summary>
		public override void Destroy()
		{
			Clear();
			object Temp = FFileEntries;
			SBUtils.__Global.FreeAndNil(ref Temp);
			FFileEntries = (System.Collections.ArrayList)Temp;
			base.Destroy();
		}


		/// <summary>
		/// A null entry is not stored and yields -1, but the manifest is still marked modified.
		/// Otherwise the list index of the new entry is returned and the manifest takes ownership
		/// of the entry.
		/// </summary>
		public int Add(TElOpenOfficeXMLManifestFileEntry AFileEntry)
		{
			int Result;
			if (AFileEntry != null)
				Result = FFileEntries.Add(AFileEntry);
			else
				Result = -1;
			FModified = true;
			return Result;
		}


		/// <summary>
		/// Creates an entry with only the path and media type set; the manifest owns it after Add.
		/// </summary>
		public int Add(String FullPath, String MediaType)
		{
			TElOpenOfficeXMLManifestFileEntry FileEntry = new TElOpenOfficeXMLManifestFileEntry();
			FileEntry.FullPath = FullPath;
			FileEntry.MediaType = MediaType;
			return Add(FileEntry);
		}


		/// <summary>
		/// Inserts directly into the list; range checking is left to ArrayList.Insert, which
		/// accepts indexes from 0 through Count.
		/// </summary>
		public void Insert(int Index, TElOpenOfficeXMLManifestFileEntry AFileEntry)
		{
			FFileEntries.Insert(Index, AFileEntry);
		}


		/// <summary>
		/// Frees the entry before removing it from the list, so callers must not keep using a
		/// reference they got from the indexer. Out-of-range indexes throw before the modified flag
		/// is set.
		/// </summary>
		public void Delete(int Index)
		{
			if (Index >= 0 && Index < Count)
			{
				(FFileEntries[Index] as TElOpenOfficeXMLManifestFileEntry).Free();

				FFileEntries.RemoveAt(Index);
			}
			else
				throw new SBOfficeCommon.EElOfficeXMLError(733187, "Index out of bounds ({0})", 
					Index);
			FModified = true;
		}


		/// <summary>
		/// Frees each entry, then empties the list.
		/// </summary>
		public override void Clear()
		{
			int I;
			base.Clear();
			for (I = 0; I < FFileEntries.Count; I++)
			{
				(FFileEntries[I] as TElOpenOfficeXMLManifestFileEntry).Free();
				FFileEntries[I] = null;
			}
			FFileEntries.Clear();
		}


		/// <summary>
		/// Both the requested path and each stored path are converted from IRI to URI form and
		/// resolved against "/" before ComparePartURI; the first entry that compares equal is
		/// returned, or null when none does.
		/// </summary>
		public TElOpenOfficeXMLManifestFileEntry GetFileEntryByFullPath(String FullPath)
		{
			int I;
			TElOpenOfficeXMLManifestFileEntry Result = null;
			String TargetIRI = SBOfficeXMLCore.__Global.ResolveRelativePartURI("/", SBOfficeXMLCore.__Global.ConvertPartIRIToURI(FullPath));
			for (I = 0; I < FFileEntries.Count; I++)
			{
				if (SBOfficeXMLCore.__Global.ComparePartURI(
					SBOfficeXMLCore.__Global.ResolveRelativePartURI("/", SBOfficeXMLCore.__Global.ConvertPartIRIToURI((FFileEntries[I] as 
					TElOpenOfficeXMLManifestFileEntry).FullPath)), TargetIRI) == 0)
				{
					Result = FFileEntries[I] as TElOpenOfficeXMLManifestFileEntry;
					break;
				}
			}
			SBUtils.__Global.ReleaseString(ref TargetIRI);
			return Result;
		}


		/// <summary>
		/// After Clear and validation, walks the direct children and loads those of element type
		/// (NodeType 1) named file-entry; other nodes are skipped.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBOfficeCommon.EElOfficeXMLParseError(734211, "No XML element available");
			if (!(Element is SBXMLCore.TElXMLDOMElement) || ((SBXMLCore.TElXMLDOMElement) Element).LocalName != "manifest" ||
				((SBXMLCore.TElXMLDOMElement) Element).NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0")
				throw new SBOfficeCommon.EElOfficeXMLParseError(734210, "Invalid XML element");

			FXMLElement = Element;
			for (SBXMLCore.TElXMLDOMNode ChildElement = Element.FirstChild; ChildElement != null; ChildElement = ChildElement.NextSibling)
			{
				if (ChildElement.NodeType == 1 && ChildElement.LocalName == "file-entry" && ((SBXMLCore.TElXMLDOMElement) 
					Element).NamespaceURI == "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0")
				{
					TElOpenOfficeXMLManifestFileEntry OfficeFileEntry = new TElOpenOfficeXMLManifestFileEntry();
					// If an entry fails to load, it is freed and the exception is rethrown;
					// entries added before the failure remain in the list.
					try
					{
						OfficeFileEntry.LoadFromXML(ChildElement as SBXMLCore.TElXMLDOMElement);
						FFileEntries.Add(OfficeFileEntry);
					}
					catch (System.Exception)
					{
						object Temp = OfficeFileEntry;
						SBUtils.__Global.FreeAndNil(ref Temp);
						OfficeFileEntry = (TElOpenOfficeXMLManifestFileEntry)Temp;
						throw;
					}
				}
			}
		}


		/// <summary>
		/// Declares the manifest prefix on the root element and appends each entry in list order.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBOfficeCommon.EElOfficeXMLError(734212, "No XML document available");

			SBXMLCore.TElXMLDOMElement Child;
			int I;
			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "manifest");
			SBXMLUtils.__Global.AddPrefixes(Result, "manifest", "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0");
			FXMLElement = Result;
			for (I = 0; I < Count; I++)
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, this[I], Document);
				else
				{
					Child = this[I].SaveToXML(Document);
					Result.AppendChild(Child);
				}
			}
			return Result;
		}



		public int Count
		{
			get
			{
				return GetCount();
			}
		}


		[System.Runtime.CompilerServices.IndexerName("FileEntries")]
		public TElOpenOfficeXMLManifestFileEntry this[int Index]
		{
			get
			{
				return GetFileEntry(Index);
			}
		}
	}
}
