using System;
using System.Collections;
using System.IO;
using System.Text;
using MelnoDex;
using SBCMS;
using SBUtils;
using SBXMLAdESIntf;
using SBXMLCore;
using SBXMLSec;
using SBXMLSig;
#pragma warning disable 1591
namespace SBASiCContainer
{
	/// <summary>
	/// An ASiC container (ETSI EN 319 162-1): a ZIP archive that starts with a stored "mimetype"
	/// entry and holds data files beside signature files under META-INF. ASiC-S signs its one data
	/// file directly (signatures.xml, signature.p7s, timestamp.tst); ASiC-E signs all its data
	/// files with XAdES (signatures*.xml), or with CAdES over an ASiCManifest*.xml that lists them.
	/// </summary>
	public class TElASiCContainer : TSBDisposableBase
	{
		protected internal TSBASiCContainerType FContainerType;
		protected internal TElZipWriter FArchive;
		protected internal ArrayList FFiles;
		protected internal Hashtable FData;
		protected internal Hashtable FMediaTypes;
		protected internal ArrayList FSignatures;
		protected internal ArrayList FSignatureFiles;

		public TElASiCContainer() : base()
		{
			FContainerType = TSBASiCContainerType.actUnknown;
			FArchive = new TElZipWriter();
			FFiles = new ArrayList();
			FData = new Hashtable();
			FMediaTypes = new Hashtable();
			FSignatures = new ArrayList();
			FSignatureFiles = new ArrayList();
		}

		public override void Destroy()
		{
			foreach (TElASiCSignature Sig in FSignatures)
				Sig.Free();
			FSignatures.Clear();
			FArchive.Dispose();
			base.Destroy();
		}

		/// <summary>Starts an empty container of the given type.</summary>
		public void CreateNew(TSBASiCContainerType ContainerType)
		{
			FArchive.CreateArchive();
			InitNew(ContainerType);
		}

		/// <summary>What CreateNew does once the archive is created.</summary>
		protected internal void InitNew(TSBASiCContainerType ContainerType)
		{
			FContainerType = ContainerType;
			FFiles.Clear();
			FData.Clear();
			FMediaTypes.Clear();
			FSignatures.Clear();
			FSignatureFiles.Clear();
			// the media type entry comes first and is stored, so it can be read at a fixed offset
			FArchive.CompressionAlgorithm = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_STORED;
			byte[] Mime = Encoding.ASCII.GetBytes(MimeType);
			FArchive.Add(Mime, 0, Mime.Length, "mimetype");
			FArchive.CompressionAlgorithm = TElZipArchiveDirectoryEntry.SB_ZIP_COMPRESSION_DEFLATED;
		}

		public string MimeType
		{
			get { return FContainerType == TSBASiCContainerType.actASiCS ? "application/vnd.etsi.asic-s+zip" : "application/vnd.etsi.asic-e+zip"; }
		}

		/// <summary>Adds a data file; an ASiC-S container holds one.</summary>
		public TElZipArchiveDirectoryEntry AddFile(string FileName, byte[] Data, string MediaType = "")
		{
			if ((FContainerType == TSBASiCContainerType.actASiCS) && (FFiles.Count > 0))
				throw new EElASiCError(737284, "ASiC-S container holds one data file only");
			if (FileName.StartsWith("META-INF/") || (FileName == "mimetype"))
				throw new EElASiCError(737285, "Reserved file name");
			TElZipArchiveDirectoryEntry Entry = FArchive.Add(Data, 0, Data.Length, FileName);
			FFiles.Add(Entry);
			FData[Entry] = Data;
			FMediaTypes[Entry] = MediaType;
			return Entry;
		}

		public int AddSignature(TElASiCSignature Signature)
		{
			return FSignatures.Add(Signature);
		}

		public byte[] GetFileData(TElZipArchiveDirectoryEntry Entry)
		{
			return FData[Entry] as byte[];
		}

		public int FileCount
		{
			get { return FFiles.Count; }
		}

		public TElZipArchiveDirectoryEntry get_Files(int Index)
		{
			return FFiles[Index] as TElZipArchiveDirectoryEntry;
		}

		public int SignatureCount
		{
			get { return FSignatures.Count; }
		}

		public TElASiCSignature get_Signatures(int Index)
		{
			return FSignatures[Index] as TElASiCSignature;
		}

		public TSBASiCContainerType ContainerType
		{
			get { return FContainerType; }
		}

		/// <summary>The archive the container writes to.</summary>
		public TElZipWriter Archive
		{
			get { return FArchive; }
		}

		static void CheckLicense()
		{
			if (!SBUtils.TSBLicenseTypes.op_In(SBUtils.TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
				throw new SBUtils.ESecureBlackboxError("Your SecureBlackbox license key doesn't enable the requested functionality.");
		}

		/// <summary>Signs the data files with each signature added and not yet signed, and puts the signature files in the archive.</summary>
		public void Sign()
		{
			CheckLicense();
			SignLicensed();
		}

		/// <summary>What Sign does once the licence is checked.</summary>
		internal void SignLicensed()
		{
			if (FFiles.Count == 0)
				throw new EElASiCError(737286, "No data files to sign");
			foreach (TElASiCSignature Sig in FSignatures)
			{
				if (Sig.FContents.Length > 0)
					continue;
				int n = FSignatureFiles.Count + 1;
				bool Single = FContainerType == TSBASiCContainerType.actASiCS;
				switch (Sig.FSignatureType)
				{
					case TSBASiCSignatureType.astXAdES:
						Sig.FFileName = Single ? "META-INF/signatures.xml" : "META-INF/signatures" + n.ToString("D3") + ".xml";
						Sig.FContents = SignXAdES(Sig);
						break;
					case TSBASiCSignatureType.astCAdES:
						Sig.FFileName = Single ? "META-INF/signature.p7s" : "META-INF/signature" + n.ToString("D3") + ".p7s";
						byte[] Signed = GetFileData(get_Files(0));
						if (!Single)
						{
							if (Sig.FManifest == null)
								Sig.FManifest = new TElASiCManifest();
							Sig.FManifest.Signature = Sig;
							Sig.FManifest.FileName = "META-INF/ASiCManifest" + n.ToString("D3") + ".xml";
							Signed = SaveManifest(Sig.FManifest, Sig.FFileName);
							AddArchiveFile(Sig.FManifest.FileName, Signed, ref Sig.FManifest.FFileEntry);
						}
						Sig.FContents = SignCAdES(Sig, Signed);
						break;
					case TSBASiCSignatureType.astTimestamp:
						if (!Single)
							throw new EElASiCError(737287, "Timestamp files are for ASiC-S containers");
						Sig.FFileName = "META-INF/timestamp.tst";
						Sig.FContents = Timestamp(Sig as TElASiCTimestamp);
						break;
					default:
						throw new EElASiCError(737288, "Unknown signature type");
				}
				TElZipArchiveDirectoryEntry Entry = null;
				AddArchiveFile(Sig.FFileName, Sig.FContents, ref Entry);
				FSignatureFiles.Add(Sig.FFileName);
			}
			if (FContainerType == TSBASiCContainerType.actASiCE)
				SaveODFManifest();
		}

		void AddArchiveFile(string FileName, byte[] Data, ref TElZipArchiveDirectoryEntry Entry)
		{
			FArchive.Directory.RemoveEntry(FileName);
			Entry = FArchive.Add(Data, 0, Data.Length, FileName);
		}

		byte[] SignXAdES(TElASiCSignature Sig)
		{
			if (Sig.FXAdESSignatures.Count == 0)
				throw new EElASiCError(737289, "No XAdES signature entries");
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			TElXMLDOMElement Root = Doc.CreateElementNS(__Global.ASiCNamespace, "asic:XAdESSignatures");
			Doc.AppendChild(Root);
			foreach (TElASiCXAdESSignatureEntry Entry in Sig.FXAdESSignatures)
			{
				if (Entry.ReferenceCount == 0)
					foreach (TElZipArchiveDirectoryEntry File in FFiles)
						Entry.AddReference(File);
				TElXMLSigner Signer = new TElXMLSigner();
				Signer.SignatureType = SBXMLSec.__Global.xstDetached;
				Signer.SignatureMethodType = SBXMLSec.__Global.xmtSig;
				Signer.SignatureMethod = Entry.SignatureMethod;
				Signer.References = new TElXMLReferenceList();
				for (int i = 0; i < Entry.ReferenceCount; i++)
					Signer.References.Add(DataReference(Entry[i]));
				TElXMLKeyInfoX509Data Key = new TElXMLKeyInfoX509Data(true);
				Key.Certificate = Entry.SigningCertificate;
				// the certificate goes into KeyInfo as X509Data; a verifier reads the key from it
				Key.IncludeKeyValue = false;
				Signer.KeyData = Key;
				(Entry.XAdESProcessor as TElXAdESSigner).Generate();
				Signer.XAdESProcessor = Entry.XAdESProcessor as TElXAdESSigner;
				Signer.UpdateReferencesDigest();
				Signer.SignLicensed();
				TElXMLDOMNode Node = Root;
				Signer.Save(ref Node);
			}
			MemoryStream Out = new MemoryStream();
			Doc.SaveToStream(Out);
			return Out.ToArray();
		}

		TElXMLReference DataReference(TElASiCDataObjectReference Ref)
		{
			TElXMLReference Result = new TElXMLReference();
			Result.DigestMethod = SBXMLSec.__Global.HashAlgorithmToDigestMethod(Ref.HashAlgorithm);
			Result.URI = Ref.Entry.Path;
			Result.URIData = GetFileData(Ref.Entry);
			return Result;
		}

		byte[] SignCAdES(TElASiCSignature Sig, byte[] Signed)
		{
			if (Sig.FCAdESSignatures.Count == 0)
				throw new EElASiCError(737290, "No CAdES signature entries");
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			Msg.CreateNew(Signed, 0, Signed.Length);
			Msg.Detached = true;
			foreach (TElASiCCAdESSignatureEntry Entry in Sig.FCAdESSignatures)
			{
				TElCMSSignature S = Msg[Msg.AddSignature()];
				S.SigningOptions = 1 | 2 | 4 | 32;
				S.DigestAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				S.SigningTime = SBUtils.__Global.UTCNow();
				if (Entry.RemoteSign)
					S.SignRemote(Entry.SigningCertificate, Entry.RemoteSignCallback, false, Entry.RemoteSignParam, Entry.SigningCertificateChain);
				else
					S.Sign(Entry.SigningCertificate, Entry.SigningCertificateChain);
				Entry.Signature = S;
			}
			return Msg.SaveToBuffer();
		}

		byte[] Timestamp(TElASiCTimestamp Sig)
		{
			if ((Sig == null) || (Sig.TSPClient == null))
				throw new EElASiCError(737291, "No TSP client");
			byte[] Hash = SBXMLSec.__Global.CalculateDigest(GetFileData(get_Files(0)), SBXMLSec.__Global.HashAlgorithmToDigestMethod(Sig.TSPClient.HashAlgorithm));
			int ServerResult, FailureInfo;
			byte[] Reply;
			int Res = Sig.TSPClient.Timestamp(Hash, out ServerResult, out FailureInfo, out Reply);
			if ((Res != 0) || (Reply == null) || (Reply.Length == 0))
				throw new EElASiCError(737292, "Timestamping failed (" + Res.ToString() + ")");
			return Reply;
		}

		/// <summary>The ASiCManifest a CAdES signature of an ASiC-E container signs: its signature file and each data file's digest.</summary>
		byte[] SaveManifest(TElASiCManifest Manifest, string SignatureFile)
		{
			if (Manifest.ReferenceCount == 0)
				foreach (TElZipArchiveDirectoryEntry File in FFiles)
					Manifest.AddReference(File, FMediaTypes[File] as string);
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			TElXMLDOMElement Root = Doc.CreateElementNS(__Global.ASiCNamespace, "asic:ASiCManifest");
			Doc.AppendChild(Root);
			TElXMLDOMElement SigRef = Doc.CreateElementNS(__Global.ASiCNamespace, "asic:SigReference");
			SigRef.SetAttribute("URI", SignatureFile);
			SigRef.SetAttribute("MimeType", "application/x-pkcs7-signature");
			Root.AppendChild(SigRef);
			for (int i = 0; i < Manifest.ReferenceCount; i++)
			{
				TElASiCDataObjectReference Ref = Manifest[i];
				short Method = SBXMLSec.__Global.HashAlgorithmToDigestMethod(Ref.HashAlgorithm);
				Ref.Hash = SBXMLSec.__Global.CalculateDigest(GetFileData(Ref.Entry), Method);
				TElXMLDOMElement E = Doc.CreateElementNS(__Global.ASiCNamespace, "asic:DataObjectReference");
				E.SetAttribute("URI", Ref.Entry.Path);
				if (Ref.MediaType.Length > 0)
					E.SetAttribute("MimeType", Ref.MediaType);
				TElXMLDOMElement DM = Doc.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "ds:DigestMethod");
				DM.SetAttribute("Algorithm", SBXMLSec.__Global.DigestMethodToURI(Method));
				E.AppendChild(DM);
				TElXMLDOMElement DV = Doc.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "ds:DigestValue");
				DV.AppendChild(Doc.CreateTextNode(Convert.ToBase64String(Ref.Hash)));
				E.AppendChild(DV);
				Root.AppendChild(E);
			}
			MemoryStream Out = new MemoryStream();
			Doc.SaveToStream(Out);
			Manifest.Contents = Out.ToArray();
			return Manifest.Contents;
		}

		/// <summary>META-INF/manifest.xml of an ASiC-E container: the container and each data file with its media type.</summary>
		void SaveODFManifest()
		{
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			TElXMLDOMElement Root = Doc.CreateElementNS(__Global.ManifestNamespace, "manifest:manifest");
			Doc.AppendChild(Root);
			TElOpenDocumentXMLManifestFileEntry Item = new TElOpenDocumentXMLManifestFileEntry();
			Item.FullPath = "/";
			Item.MediaType = MimeType;
			Root.AppendChild(Item.SaveToXML(Doc, null));
			foreach (TElZipArchiveDirectoryEntry File in FFiles)
			{
				Item.Clear();
				Item.FullPath = File.Path;
				Item.MediaType = FMediaTypes[File] as string;
				Root.AppendChild(Item.SaveToXML(Doc, null));
			}
			MemoryStream Out = new MemoryStream();
			Doc.SaveToStream(Out);
			TElZipArchiveDirectoryEntry Entry = null;
			AddArchiveFile("META-INF/manifest.xml", Out.ToArray(), ref Entry);
		}

		/// <summary>Writes the container.</summary>
		public void Save(Stream Stream)
		{
			FArchive.Compress(Stream);
		}

		/// <summary>Reads a container: its type, data files and signatures.</summary>
		public void Open(Stream Stream)
		{
			TElZipReader Reader = new TElZipReader();
			Reader.Open(Stream);
			ArrayList Entries = new ArrayList();
			ListEntries(Reader.Directory, Entries);
			Hashtable Contents = new Hashtable();
			foreach (TElZipArchiveDirectoryEntry Entry in Entries)
				Contents[Entry.Path] = Reader.ExtractContents(Entry);
			Load(Contents);
		}

		static void ListEntries(TElZipArchiveDirectoryEntry Dir, ArrayList Entries)
		{
			for (int i = 0; i < Dir.EntriesCount; i++)
			{
				if (Dir[i].IsDirectory)
					ListEntries(Dir[i], Entries);
				else
					Entries.Add(Dir[i]);
			}
		}

		/// <summary>What Open does with the archive's files, path to contents.</summary>
		protected internal void Load(Hashtable Contents)
		{
			byte[] Mime = Contents["mimetype"] as byte[];
			if (Mime == null)
				throw new EElASiCError(737293, "Not an ASiC container: no mimetype entry");
			string Type = Encoding.ASCII.GetString(Mime).Trim();
			TSBASiCContainerType ContainerType;
			if (Type == "application/vnd.etsi.asic-s+zip")
				ContainerType = TSBASiCContainerType.actASiCS;
			else if (Type == "application/vnd.etsi.asic-e+zip")
				ContainerType = TSBASiCContainerType.actASiCE;
			else
				throw new EElASiCError(737294, "Unknown container media type " + Type);
			FArchive.Dispose();
			FArchive = new TElZipWriter();
			FArchive.FNewArchive = true;
			FArchive.FOpened = true;
			InitNew(ContainerType);
			ArrayList Names = new ArrayList(Contents.Keys);
			Names.Sort(StringComparer.Ordinal);
			foreach (string Name in Names)
			{
				if ((Name == "mimetype") || Name.StartsWith("META-INF/"))
					continue;
				FContainerType = TSBASiCContainerType.actASiCE;
				AddFile(Name, Contents[Name] as byte[]);
				FContainerType = ContainerType;
			}
			foreach (string Name in Names)
			{
				if (!Name.StartsWith("META-INF/"))
					continue;
				byte[] Data = Contents[Name] as byte[];
				TElASiCSignature Sig = null;
				if (Name.EndsWith(".p7s"))
					Sig = new TElASiCSignature(TSBASiCSignatureType.astCAdES);
				else if (Name.StartsWith("META-INF/signatures") && Name.EndsWith(".xml"))
					Sig = new TElASiCSignature(TSBASiCSignatureType.astXAdES);
				else if (Name.EndsWith(".tst"))
					Sig = new TElASiCTimestamp();
				TElZipArchiveDirectoryEntry Entry = null;
				AddArchiveFile(Name, Data, ref Entry);
				if (Name == "META-INF/manifest.xml")
					LoadODFManifest(Data);
				if (Sig == null)
					continue;
				Sig.FFileName = Name;
				Sig.FContents = Data;
				FSignatures.Add(Sig);
				FSignatureFiles.Add(Name);
			}
			foreach (TElASiCSignature Sig in FSignatures)
				if ((Sig.FSignatureType == TSBASiCSignatureType.astCAdES) && (FContainerType == TSBASiCContainerType.actASiCE))
					LoadManifest(Sig, Contents);
		}

		static TElXMLDOMDocument LoadXML(byte[] Data)
		{
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			Doc.LoadFromStream(new MemoryStream(Data));
			return Doc;
		}

		void LoadODFManifest(byte[] Data)
		{
			TElXMLDOMNodeList Items = LoadXML(Data).DocumentElement.GetElementsByTagNameNS(__Global.ManifestNamespace, "file-entry");
			TElOpenDocumentXMLManifestFileEntry Item = new TElOpenDocumentXMLManifestFileEntry();
			for (int i = 0; i < Items.Length; i++)
			{
				Item.LoadFromXML(Items.get_Item(i) as TElXMLDOMElement);
				foreach (TElZipArchiveDirectoryEntry File in FFiles)
					if (File.Path == Item.FullPath)
						FMediaTypes[File] = Item.MediaType;
			}
		}

		/// <summary>The ASiCManifest whose SigReference names the signature's file.</summary>
		void LoadManifest(TElASiCSignature Sig, Hashtable Contents)
		{
			foreach (string Name in Contents.Keys)
			{
				if (!Name.StartsWith("META-INF/ASiCManifest"))
					continue;
				TElXMLDOMElement Root = LoadXML(Contents[Name] as byte[]).DocumentElement;
				TElXMLDOMElement SigRef = Root.GetElementsByTagNameNS(__Global.ASiCNamespace, "SigReference").get_Item(0) as TElXMLDOMElement;
				if ((SigRef == null) || (SigRef.GetAttribute("URI") != Sig.FFileName))
					continue;
				TElASiCManifest Manifest = new TElASiCManifest();
				Manifest.FileName = Name;
				Manifest.Contents = Contents[Name] as byte[];
				Manifest.FileEntry = FArchive.Directory.EntryWithPath(Name);
				TElXMLDOMNodeList Refs = Root.GetElementsByTagNameNS(__Global.ASiCNamespace, "DataObjectReference");
				for (int i = 0; i < Refs.Length; i++)
				{
					TElXMLDOMElement E = Refs.get_Item(i) as TElXMLDOMElement;
					TElZipArchiveDirectoryEntry File = FArchive.Directory.EntryWithPath(E.GetAttribute("URI"));
					TElASiCDataObjectReference Ref = Manifest[Manifest.AddReference(File, E.GetAttribute("MimeType"))];
					TElXMLDOMElement DM = E.GetElementsByTagNameNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod").get_Item(0) as TElXMLDOMElement;
					TElXMLDOMElement DV = E.GetElementsByTagNameNS("http://www.w3.org/2000/09/xmldsig#", "DigestValue").get_Item(0) as TElXMLDOMElement;
					Ref.HashAlgorithm = SBXMLSec.__Global.DigestMethodToHashAlgorithm(SBXMLSec.__Global.URIToDigestMethod(DM.GetAttribute("Algorithm")));
					Ref.Hash = Convert.FromBase64String(DV.TextContent.Trim());
				}
				Manifest.Signature = Sig;
				return;
			}
			throw new EElASiCError(737295, "No ASiCManifest for " + Sig.FFileName);
		}

		/// <summary>Verifies each signature over the container's data files; true when all are valid.</summary>
		public bool Verify()
		{
			CheckLicense();
			return VerifyLicensed();
		}

		/// <summary>What Verify does once the licence is checked.</summary>
		internal bool VerifyLicensed()
		{
			bool Result = FSignatures.Count > 0;
			foreach (TElASiCSignature Sig in FSignatures)
			{
				if (Sig.FSignatureType == TSBASiCSignatureType.astXAdES)
					Sig.FValidity = VerifyXAdES(Sig);
				else if (Sig.FSignatureType == TSBASiCSignatureType.astCAdES)
					Sig.FValidity = VerifyCAdES(Sig);
				else
					continue;
				Result = Result && (Sig.FValidity == TSBASiCSignatureValidity.asvValid);
			}
			return Result;
		}

		TSBASiCSignatureValidity VerifyXAdES(TElASiCSignature Sig)
		{
			TElXMLDOMNodeList Sigs = LoadXML(Sig.FContents).DocumentElement.GetElementsByTagNameNS("http://www.w3.org/2000/09/xmldsig#", "Signature");
			TSBASiCSignatureValidity Result = Sigs.Length > 0 ? TSBASiCSignatureValidity.asvValid : TSBASiCSignatureValidity.asvInvalid;
			for (int i = 0; i < Sigs.Length; i++)
			{
				TElASiCXAdESSignatureEntry Entry = i < Sig.FXAdESSignatures.Count ? Sig.get_XAdESSignatures(i) : Sig.get_XAdESSignatures(Sig.AddXAdESSignature());
				if (Entry.FVerifier == null)
					Entry.FVerifier = new TElXMLVerifier();
				Entry.FXAdESProcessor = new TElXAdESVerifier();
				Entry.FVerifier.XAdESProcessor = Entry.FXAdESProcessor as TElXAdESVerifier;
				if (Entry.SigningCertificate != null)
				{
					TElXMLKeyInfoX509Data Key = new TElXMLKeyInfoX509Data(true);
					Key.Certificate = Entry.SigningCertificate;
					Entry.FVerifier.KeyData = Key;
				}
				Entry.FVerifier.Load(Sigs.get_Item(i) as TElXMLDOMElement);
				Entry.ClearReferences();
				Entry.Validity = TSBASiCSignatureValidity.asvValid;
				if (!Entry.FVerifier.ValidateSignatureLicensed())
					Entry.Validity = TSBASiCSignatureValidity.asvInvalid;
				else
					for (int j = 0; j < Entry.FVerifier.References.Count; j++)
					{
						TElXMLReference Ref = Entry.FVerifier.References[j];
						if ((Ref.RefType != null) && Ref.RefType.EndsWith("#SignedProperties"))
						{
							if (!Entry.FVerifier.ValidateReferenceLicensed(Ref))
								Entry.Validity = TSBASiCSignatureValidity.asvReferenceCorrupted;
							continue;
						}
						TElZipArchiveDirectoryEntry File = FindFile(Ref.URI);
						if (File == null)
						{
							Entry.Validity = TSBASiCSignatureValidity.asvReferenceCorrupted;
							continue;
						}
						TElASiCDataObjectReference DataRef = Entry[Entry.AddReference(File)];
						Ref.URIData = GetFileData(File);
						DataRef.FHashValid = Entry.FVerifier.ValidateReferenceLicensed(Ref);
						DataRef.HashAlgorithm = SBXMLSec.__Global.DigestMethodToHashAlgorithm(Ref.DigestMethod);
						DataRef.Hash = Ref.DigestValue;
						if (!DataRef.HashValid)
							Entry.Validity = TSBASiCSignatureValidity.asvReferenceCorrupted;
					}
				if (Entry.Validity != TSBASiCSignatureValidity.asvValid)
					Result = Entry.Validity;
			}
			return Result;
		}

		TElZipArchiveDirectoryEntry FindFile(string URI)
		{
			foreach (TElZipArchiveDirectoryEntry File in FFiles)
				if (File.Path == Uri.UnescapeDataString(URI ?? ""))
					return File;
			return null;
		}

		TSBASiCSignatureValidity VerifyCAdES(TElASiCSignature Sig)
		{
			byte[] Signed;
			TSBASiCSignatureValidity Result = TSBASiCSignatureValidity.asvValid;
			if (FContainerType == TSBASiCContainerType.actASiCE)
			{
				Signed = Sig.FManifest.Contents;
				for (int i = 0; i < Sig.FManifest.ReferenceCount; i++)
				{
					TElASiCDataObjectReference Ref = Sig.FManifest[i];
					Ref.FHashValid = (Ref.Entry != null) && SBUtils.__Global.CompareMem(Ref.Hash, SBXMLSec.__Global.CalculateDigest(GetFileData(Ref.Entry), SBXMLSec.__Global.HashAlgorithmToDigestMethod(Ref.HashAlgorithm)));
					if (!Ref.HashValid)
						Result = TSBASiCSignatureValidity.asvReferenceCorrupted;
				}
			}
			else
				Signed = GetFileData(get_Files(0));
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			Msg.Open(Sig.FContents, Signed);
			for (int i = 0; i < Msg.SignatureCount; i++)
			{
				TElASiCCAdESSignatureEntry Entry = i < Sig.FCAdESSignatures.Count ? Sig.get_CAdESSignatures(i) : Sig.get_CAdESSignatures(Sig.AddCAdESSignature());
				Entry.Signature = Msg[i];
				Entry.FValidity = Msg[i].Validate() == SBPKICommon.TSBCMSSignatureValidity.csvValid ? TSBASiCSignatureValidity.asvValid : TSBASiCSignatureValidity.asvInvalid;
				if (Entry.FValidity != TSBASiCSignatureValidity.asvValid)
					Result = TSBASiCSignatureValidity.asvInvalid;
			}
			return Msg.SignatureCount > 0 ? Result : TSBASiCSignatureValidity.asvInvalid;
		}
	}
}
