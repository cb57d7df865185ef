/*
 * Defines the data objects of an ASiC signature container. These are hash records for zip entries,
 * data object references that tie a zip entry to a hash algorithm, hash and media type, and a
 * manifest that owns a list of such references and links to one signature. Further types describe
 * a timestamp signature, the settings of CAdES and XAdES signature entries, and a manifest
 * file-entry XML element. The manifest and the XAdES entry both own their references: AddReference
 * creates them, and ClearReferences and Destroy free them. A manifest and its signature point at
 * each other, and SetSignature keeps that link consistent by writing the signature's FManifest
 * field. The XAdES entry builds its signer lazily on first access, and the file entry loads from
 * and saves to a file-entry element in the OpenDocument manifest namespace, tracking edits through
 * a modified flag.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SBUtils;
using SBStrUtils;
using MelnoDex;
using SBX509;
using SBCustomCertStorage;
using SBCMS;
using SBTSPClient;
using SBXMLSec;
using SBXMLSig;
using SBXMLAdESIntf;
using SBXMLCore;
using SBXMLDefs;
#pragma warning disable 1591
namespace SBASiCContainer
{
	/// <summary>
	/// Plain record pairing a zip directory entry with a hash value and the identifier of the
	/// algorithm that produced it; nothing here computes or checks the hash.
	/// </summary>
	public class TElASiCEntryHashInfo : TSBDisposableBase
	{
		protected internal MelnoDex.TElZipArchiveDirectoryEntry FEntry;
		protected internal byte[] FHash;
		protected internal int FHashAlgorithm;
		public MelnoDex.TElZipArchiveDirectoryEntry Entry
		{
			get { return FEntry; }
			set { FEntry = value; }
		}

		public byte[] Hash
		{
			get { return FHash; }
			set { FHash = value; }
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}
	}
	/// <summary>
	/// Reference to one zip entry together with the hash algorithm, hash bytes and media type that
	/// describe it.
	/// </summary>
	public class TElASiCDataObjectReference : TSBDisposableBase
	{
		protected internal int FHashAlgorithm;
		protected internal byte[] FHash;
		protected internal bool FHashValid;
		protected internal MelnoDex.TElZipArchiveDirectoryEntry FEntry;
		protected internal string FMediaType;
		public TElASiCDataObjectReference() : base()
		{
			FHashAlgorithm = 0;
			FHash = SBUtils.__Global.EmptyArray();
			// HashValid has no public setter, so only code with access to this protected internal
			// field can change it from false.
			FHashValid = false;
			FEntry = null;
			FMediaType = SBStrUtils.__Global.EmptyString;
		}

		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FHash);
			SBUtils.__Global.ReleaseString(ref FMediaType);
			// Only the pointer is cleared; the zip entry itself is not freed here, so its lifetime
			// stays with whoever supplied it.
			Entry = null;
			base.Destroy();
		}

		public MelnoDex.TElZipArchiveDirectoryEntry Entry
		{
			get { return FEntry; }
			set { FEntry = value; }
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		public byte[] Hash
		{
			get { return FHash; }
			set { FHash = value; }
		}

		public bool HashValid
		{
			get { return FHashValid; }
		}

		public string MediaType
		{
			get { return FMediaType; }
			set { FMediaType = value; }
		}
	}
	/// <summary>
	/// Manifest that owns a list of data object references, keeps its own file name, zip entry and
	/// raw contents, and links to the signature covering it.
	/// </summary>
	public class TElASiCManifest : TSBDisposableBase
	{
		protected internal TElASiCContainer FOwner;
		/// <summary>
		/// Holds TElASiCDataObjectReference objects owned by this manifest; they are freed in
		/// ClearReferences and Destroy.
		/// </summary>
		protected internal ArrayList FReferences;
		protected internal byte[] FContents;
		protected internal string FFileName;
		protected internal MelnoDex.TElZipArchiveDirectoryEntry FFileEntry;
		protected internal TElASiCSignature FSignature;
		protected internal int FHashAlgorithm;
		protected internal void ClearReferences()
		{
			int i;
			int stop;
			stop = FReferences.Count - 1;
			i = 0;
			// With an empty list stop is -1, so the loop body is skipped and only Clear runs; with
			// three references the loop frees indexes 0, 1 and 2 and then exits when i reaches 3.
			if (i <= stop)
				do 
				{
					(FReferences[i] as TElASiCDataObjectReference).Free();
					i++;
				}
				while (!(i == stop + 1));
			FReferences.Clear();
		}

		protected internal int GetReferenceCount()
		{
			int result;
			result = FReferences.Count;
			return result;
		}

		protected internal TElASiCDataObjectReference GetReferences(int Index)
		{
			TElASiCDataObjectReference result;
			// Out-of-range indexes, including negative ones, give null instead of throwing.
			if ((Index >= 0) && (Index < FReferences.Count))
			{
				result = FReferences[Index] as TElASiCDataObjectReference;
			}
			else
			{
				result = null;
			}
			return result;
		}

		protected internal void SetSignature(TElASiCSignature Signature)
		{
			// The old signature loses its back-pointer only if it still points at this manifest,
			// so a signature already attached to another manifest keeps that link.
			if ((FSignature != null) && (FSignature.Manifest == this))
			{
				FSignature.FManifest = null;
			}
			FSignature = Signature;
			// Passing null just detaches; otherwise the new signature is pointed back at this
			// manifest so both sides agree.
			if (Signature != null)
			{
				FSignature.FManifest = this;
			}
		}

		public TElASiCManifest() : base()
		{
			FReferences = new ArrayList();
			FContents = SBUtils.__Global.EmptyArray();
			FFileName = SBStrUtils.__Global.EmptyString;
			FFileEntry = null;
			FSignature = null;
			// Default algorithm identifier copied into each reference made by AddReference;
			// changing HashAlgorithm later does not touch references already added.
			FHashAlgorithm = 28929;
		}

		public override void  Destroy()
		{
			// The owned references are freed before the list that holds them, so none are left
			// behind.
			ClearReferences();
			{
				object stablishedValue = FReferences;
				SBUtils.__Global.FreeAndNil(ref stablishedValue);
				FReferences = (ArrayList)stablishedValue;
			}
			SBUtils.__Global.ReleaseArray(ref FContents);
			SBUtils.__Global.ReleaseString(ref FFileName);
			// The zip entry is only dropped, not freed, as with the references.
			FFileEntry = null;
			base.Destroy();
		}

		public int AddReference(MelnoDex.TElZipArchiveDirectoryEntry Entry)
		{
			int result;
			// Delegates with an empty media type.
			result = AddReference(Entry, SBStrUtils.__Global.EmptyString);
			return result;
		}

		public int AddReference(MelnoDex.TElZipArchiveDirectoryEntry Entry, string MediaType)
		{
			int result;
			TElASiCDataObjectReference Reference;
			Reference = new TElASiCDataObjectReference();
			// If adding to the list throws, the new reference is freed and the exception rethrown,
			// so no unowned reference is left over.
			try
			{
				Reference.Entry = Entry;
				Reference.HashAlgorithm = FHashAlgorithm;
				Reference.MediaType = MediaType;
				result = FReferences.Add(Reference);
			}
			catch
			{
				Reference.Free();
				throw;
			}
			return result;
		}

		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}

		public MelnoDex.TElZipArchiveDirectoryEntry FileEntry
		{
			get { return FFileEntry; }
			set { FFileEntry = value; }
		}

		public byte[] Contents
		{
			get { return FContents; }
			set { FContents = value; }
		}

		public int ReferenceCount
		{
			get { return GetReferenceCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("References")]
		public TElASiCDataObjectReference this[int Index]
		{
			get { return GetReferences(Index); }
		}

		/// <summary>
		/// Assignment goes through SetSignature so both sides of the link stay in step.
		/// </summary>
		public TElASiCSignature Signature
		{
			get { return FSignature; }
			set { SetSignature(value); }
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}
	}
	/// <summary>
	/// Signature of the timestamp kind; it holds the TSP client given at construction, which is
	/// read-only afterwards, and the timestamp info, which can be set.
	/// </summary>
	public class TElASiCTimestamp : TElASiCSignature
	{
		protected internal TElCustomTSPClient FTSPClient;
		protected internal TElClientTSPInfo FTSPInfo;
		public TElASiCTimestamp() : this((TElCustomTSPClient)null)
		{
		}

		public TElASiCTimestamp(TElCustomTSPClient Client) : base()
		{
			FTSPClient = Client;
			// Marks the inherited signature type so code working with TElASiCSignature can tell a
			// timestamp apart from other kinds.
			FSignatureType = TSBASiCSignatureType.astTimestamp;
		}

		public override void  Destroy()
		{
			// The client is only dropped while TSPInfo is freed, so the timestamp owns its info
			// object but not its client.
			FTSPClient = null;
			if (FTSPInfo != null)
			{
				object stablishedValue = FTSPInfo;
				SBUtils.__Global.FreeAndNil(ref stablishedValue);
				FTSPInfo = (TElClientTSPInfo)stablishedValue;
			}
			base.Destroy();
		}

		public TElCustomTSPClient TSPClient
		{
			get { return FTSPClient; }
		}

		public TElClientTSPInfo TSPInfo
		{
			get { return FTSPInfo; }
			set { FTSPInfo = value; }
		}
	}
	/// <summary>
	/// Settings and result of one CAdES signature: signing certificate and chain, optional
	/// remote-signing callback with its parameter and on/off switch, and the CMS signature;
	/// Validity starts as unknown and has no public setter.
	/// </summary>
	public class TElASiCCAdESSignatureEntry : TSBDisposableBase
	{
		protected internal TElX509Certificate FSigningCertificate;
		protected internal TElCustomCertStorage FSigningCertificateChain;
		protected internal TSBCMSRemoteSignCallback FRemoteSignCallback;
		protected internal object FRemoteSignParam;
		protected internal bool FRemoteSign;
		protected internal TElCMSSignature FSignature;
		protected internal int FSignatureIdx;
		protected internal TSBASiCSignatureValidity FValidity;
		public TElASiCCAdESSignatureEntry() : base()
		{
			FSigningCertificate = null;
			FSigningCertificateChain = null;
			FRemoteSignCallback = null;
			FRemoteSignParam = null;
			FRemoteSign = false;
			FSignature = null;
			FValidity = TSBASiCSignatureValidity.asvUnknown;
		}

		public override void  Destroy()
		{
			// Frees nothing of its own; the certificate, chain, callback parameter and CMS
			// signature are only referenced here.
			base.Destroy();
		}

		public TElX509Certificate SigningCertificate
		{
			get { return FSigningCertificate; }
			set { FSigningCertificate = value; }
		}

		public TElCustomCertStorage SigningCertificateChain
		{
			get { return FSigningCertificateChain; }
			set { FSigningCertificateChain = value; }
		}

		public TSBCMSRemoteSignCallback RemoteSignCallback
		{
			get { return FRemoteSignCallback; }
			set { FRemoteSignCallback = value; }
		}

		public object RemoteSignParam
		{
			get { return FRemoteSignParam; }
			set { FRemoteSignParam = value; }
		}

		public bool RemoteSign
		{
			get { return FRemoteSign; }
			set { FRemoteSign = value; }
		}

		public TElCMSSignature Signature
		{
			get { return FSignature; }
			set { FSignature = value; }
		}

		public TSBASiCSignatureValidity Validity
		{
			get { return FValidity; }
		}
	}
	/// <summary>
	/// Settings and result of one XAdES signature: owned data object references, signing
	/// certificate, signature method, validity, an optional verifier and a lazily built XAdES
	/// processor.
	/// </summary>
	public class TElASiCXAdESSignatureEntry : TSBDisposableBase
	{
		protected internal ArrayList FReferences;
		protected internal TElX509Certificate FSigningCertificate;
		/// <summary>
		/// Signature method identifier; AddReference derives each new reference's hash algorithm
		/// from it.
		/// </summary>
		protected internal short FSignatureMethod;
		protected internal TSBASiCSignatureValidity FValidity;
		protected internal TElXMLVerifier FVerifier;
		protected internal TElXAdESProcessor FXAdESProcessor;
		protected internal int GetReferenceCount()
		{
			int result;
			result = FReferences.Count;
			return result;
		}

		protected internal TElASiCDataObjectReference GetReferences(int Index)
		{
			TElASiCDataObjectReference result;
			if ((Index >= 0) && (Index < FReferences.Count))
			{
				result = FReferences[Index] as TElASiCDataObjectReference;
			}
			else
			{
				result = null;
			}
			return result;
		}

		protected internal TElXAdESProcessor GetXAdESProcessor()
		{
			TElXAdESProcessor result;
			// The first call builds a signer with XAdES version and form set to 3, the current UTC
			// time as signing time and a fresh memory certificate storage marked as owned; later
			// calls return that same object.
			if (FXAdESProcessor == null)
			{
				FXAdESProcessor = new TElXAdESSigner((Component)null);
				(FXAdESProcessor as TElXAdESSigner).XAdESVersion = 3;
				(FXAdESProcessor as TElXAdESSigner).XAdESForm = 3;
				(FXAdESProcessor as TElXAdESSigner).SigningTime = SBUtils.__Global.UTCNow();
				(FXAdESProcessor as TElXAdESSigner).SigningCertificates = new TElMemoryCertStorage((Component)null);
				(FXAdESProcessor as TElXAdESSigner).OwnSigningCertificates = true;
			}
			result = FXAdESProcessor;
			return result;
		}

		protected internal void SetSigningCertificate(TElX509Certificate Value)
		{
			// Assigning the same certificate again returns early, skipping the clear-and-add.
			if (FSigningCertificate == Value)
			{
				return;
			}
			// Reading the XAdESProcessor property rather than the field forces the lazy creation,
			// so the signer exists before its certificate list is replaced; clearing first leaves
			// only the newest certificate in it.
			if (XAdESProcessor is TElXAdESSigner)
			{
				(FXAdESProcessor as TElXAdESSigner).SigningCertificates.Clear();
				(FXAdESProcessor as TElXAdESSigner).SigningCertificates.Add(Value, false);
			}
			FSigningCertificate = Value;
		}

		protected internal void ClearReferences()
		{
			int i;
			int stop;
			stop = FReferences.Count - 1;
			i = 0;
			if (i <= stop)
				do 
				{
					(FReferences[i] as TElASiCDataObjectReference).Free();
					i++;
				}
				while (!(i == stop + 1));
			FReferences.Clear();
		}

		public TElASiCXAdESSignatureEntry() : base()
		{
			FReferences = new ArrayList();
			FSigningCertificate = null;
			FSignatureMethod = 2;
			FValidity = TSBASiCSignatureValidity.asvUnknown;
			FVerifier = null;
			FXAdESProcessor = null;
		}

		public override void  Destroy()
		{
			ClearReferences();
			{
				object stablishedValue = FReferences;
				SBUtils.__Global.FreeAndNil(ref stablishedValue);
				FReferences = (ArrayList)stablishedValue;
			}
			// The verifier and the processor are owned by this entry and freed only if they were
			// ever created.
			if (FVerifier != null)
			{
				object stablishedValue = FVerifier;
				SBUtils.__Global.FreeAndNil(ref stablishedValue);
				FVerifier = (TElXMLVerifier)stablishedValue;
			}
			if (FXAdESProcessor != null)
			{
				object stablishedValue = FXAdESProcessor;
				SBUtils.__Global.FreeAndNil(ref stablishedValue);
				FXAdESProcessor = (TElXAdESProcessor)stablishedValue;
			}
			base.Destroy();
		}

		public int AddReference(MelnoDex.TElZipArchiveDirectoryEntry Entry)
		{
			int result;
			TElASiCDataObjectReference Reference;
			Reference = new TElASiCDataObjectReference();
			try
			{
				Reference.Entry = Entry;
				// The algorithm follows the current SignatureMethod, mapped to a digest method and
				// then to a hash algorithm, so SignatureMethod must be set before references are
				// added.
				Reference.HashAlgorithm = SBXMLSec.__Global.DigestMethodToHashAlgorithm(SBXMLSec.__Global.GetDigestMethodFromSignatureMethod(FSignatureMethod));
				result = FReferences.Add(Reference);
			}
			catch 
			{
				Reference.Free();
				throw;
			}
			return result;
		}

		public TElXMLVerifier Verifier
		{
			get { return FVerifier; }
		}

		public TElXAdESProcessor XAdESProcessor
		{
			get { return GetXAdESProcessor(); }
		}

		public int ReferenceCount
		{
			get { return GetReferenceCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("References")]
		public TElASiCDataObjectReference this[int Index]
		{
			get { return GetReferences(Index); }
		}

		public TElX509Certificate SigningCertificate
		{
			get { return FSigningCertificate; }
			set { SetSigningCertificate(value); }
		}

		public short SignatureMethod
		{
			get { return FSignatureMethod; }
			set { FSignatureMethod = value; }
		}

		public TSBASiCSignatureValidity Validity
		{
			get { return FValidity; }
			set { FValidity = value; }
		}
	}
	/// <summary>
	/// Base for OpenDocument manifest XML elements that adds a modified flag.
	/// </summary>
	public abstract class TElOpenDocumentXMLElement : TElXMLCustomElement
	{
		protected internal bool FModified;
		protected internal virtual bool GetIsModified()
		{
			bool result;
			result = FModified;
			return result;
		}

		protected internal virtual void SetIsModified(bool Value)
		{
			FModified = Value;
		}

		public override void  Clear()
		{
			base.Clear();
			// Reset after the base clear, so a freshly cleared element reports itself as
			// unmodified.
			FModified = false;
		}

		public bool IsModified
		{
			get { return GetIsModified(); }
			set { SetIsModified(value); }
		}
	}
	/// <summary>
	/// One manifest file-entry element: full path, media type, preferred view mode, size and
	/// version, each setter marking the entry modified.
	/// </summary>
	public class TElOpenDocumentXMLManifestFileEntry : TElOpenDocumentXMLElement
	{
		protected internal string FFullPath;
		protected internal string FMediaType;
		protected internal string FPreferredViewMode;
		protected internal int FSize;
		protected internal string FVersion;
		protected internal void SetFullPath(string Value)
		{
			FFullPath = Value;
			FModified = true;
		}

		protected internal void SetMediaType(string Value)
		{
			FMediaType = Value;
			FModified = true;
		}

		protected internal void SetPreferredViewMode(string Value)
		{
			FPreferredViewMode = Value;
			FModified = true;
		}

		protected internal void SetSize(int Value)
		{
			FSize = Value;
			FModified = true;
		}

		protected internal void SetVersion(string Value)
		{
			FVersion = Value;
			FModified = true;
		}

		protected internal override bool GetIsModified()
		{
			bool result;
			result = base.GetIsModified();
			if (result)
			{
				return result;
			}
			return result;
		}

		protected internal override void SetIsModified(bool Value)
		{
			base.SetIsModified(Value);
			if (Value)
			{
				return;
			}
		}

		public TElOpenDocumentXMLManifestFileEntry() : base()
		{
			FFullPath = SBXMLDefs.__Global.EmptyXMLString;
			FMediaType = SBXMLDefs.__Global.EmptyXMLString;
			FPreferredViewMode = SBXMLDefs.__Global.EmptyXMLString;
			FVersion = SBXMLDefs.__Global.EmptyXMLString;
			// -1 stands for no size; SaveToXML writes the size attribute only when it is 0 or
			// more.
			FSize = -1;
		}

		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FFullPath);
			SBUtils.__Global.ReleaseString(ref FMediaType);
			SBUtils.__Global.ReleaseString(ref FPreferredViewMode);
			SBUtils.__Global.ReleaseString(ref FVersion);
			base.Destroy();
		}

		public override void  Clear()
		{
			base.Clear();
			FFullPath = SBXMLDefs.__Global.EmptyXMLString;
			FMediaType = SBXMLDefs.__Global.EmptyXMLString;
			FPreferredViewMode = SBXMLDefs.__Global.EmptyXMLString;
			FVersion = SBXMLDefs.__Global.EmptyXMLString;
			FSize = -1;
		}

		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing first means a load that fails its checks leaves an empty element rather
			// than stale values.
			Clear();
			if (Element == null)
				throw new EElASiCError(737282, "No XML element available");
			// The local name must be file-entry and the namespace the OpenDocument manifest one;
			// anything else is rejected.
			if (!((Element is TElXMLDOMElement) && (Element.LocalName == "file-entry") && (Element.NamespaceURI == "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0")))
				throw new EElASiCError(737281, "Invalid XML element");
			// Fields are assigned directly rather than through the setters, so a fresh load leaves
			// IsModified false after the Clear above.
			FXMLElement = Element;
			FFullPath = __Global.GetManifestAttribute(Element, "full-path");
			FMediaType = __Global.GetManifestAttribute(Element, "media-type");
			FPreferredViewMode = __Global.GetManifestAttribute(Element, "preferred-view-mode");
			// A missing or non-numeric size becomes -1, for example "abc" gives -1 while "1024"
			// gives 1024.
			FSize = SBStrUtils.__Global.StrToIntDef(__Global.GetManifestAttribute(Element, "size"), -1);
			FVersion = __Global.GetManifestAttribute(Element, "version");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result;
			if (Document == null)
				throw new EElASiCError(737283, "No XML document available");
			// Always builds a new element; full-path and media-type are written even when empty,
			// while the optional attributes below are written only when set.
			result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "file-entry");
			// The new element replaces any previously loaded one as this object's XML element; the
			// modified flag is left as it was.
			FXMLElement = result;
			result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "full-path", FFullPath);
			result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "media-type", FMediaType);
			if ((FPreferredViewMode != null && FPreferredViewMode.Length > 0))
				result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "preferred-view-mode", FPreferredViewMode);
			if (FSize >= 0)
				result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "size", SBStrUtils.__Global.IntToStr(FSize));
			if ((FVersion != null && FVersion.Length > 0))
				result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "version", FVersion);
			return result;
		}

		/// <summary>
		/// Every assignment goes through a Set method and marks the entry modified, even when the
		/// value is unchanged.
		/// </summary>
		public string FullPath
		{
			get { return FFullPath; }
			set { SetFullPath(value); }
		}

		public string MediaType
		{
			get { return FMediaType; }
			set { SetMediaType(value); }
		}

		public string PreferredViewMode
		{
			get { return FPreferredViewMode; }
			set { SetPreferredViewMode(value); }
		}

		public int Size
		{
			get { return FSize; }
			set { SetSize(value); }
		}

		public string Version
		{
			get { return FVersion; }
			set { SetVersion(value); }
		}
	}
}
