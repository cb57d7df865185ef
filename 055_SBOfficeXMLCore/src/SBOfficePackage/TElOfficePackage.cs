/*
 * Implements the storage-independent core of an Open Packaging Conventions package, the container
 * format of Office Open XML files. Subclasses supply stream access by path, and this class keeps
 * the package-level relationships, the [Content_Types].xml table, the core-properties model and
 * the list of parts. Opening runs through ExtractPackageInfo, which reads root relationships,
 * content types, parts and then core properties. Writing goes through FlushXMLElement, which
 * serialises a model object to the stream at a path. CreatePart and DeletePart keep parts, their
 * streams and content type entries in step, and Close flushes before freeing every part and
 * clearing the models.
 */
using System;
using System.IO;
using System.Collections;

using SBConstants;
using SBTypes;
using SBUtils;

using SBStrUtils;
using SBX509;
using SBXMLCore;

using SBOfficeCommon;
using SBOfficeXMLCore;

namespace SBOfficePackage
{
	[PopulateAsyncMethods(true)]
	abstract public class TElOfficePackage : TSBDisposableBase
	{
		/// <summary>
		/// Model of [Content_Types].xml; read by ReadContentTypes, rewritten by FlushContentTypes
		/// only when IsModified is set.
		/// </summary>
		private TElOfficeOpenXMLContentTypes FContentTypes;
		private TElOfficeOpenXMLCoreProperties FCoreProperties;
		/// <summary>
		/// Relationships of the package root; ReadCoreProperties and GetPackageRelatedPartByType
		/// resolve their targets against "/".
		/// </summary>
		private TElOfficeOpenXMLRelationships FRelationships;
		/// <summary>
		/// Part the core properties were loaded from; stays null until ReadCoreProperties loads
		/// one, and FlushCoreProperties writes nothing while it is null.
		/// </summary>
		private TElOfficePackagePart FCorePropertiesPart;

		private TSBOfficeCloseTemporaryStreamEvent FOnCloseTemporaryStream;
		private TSBOfficeCreateTemporaryStreamEvent FOnCreateTemporaryStream;

		// Protected

		protected internal ArrayList FParts; 
		/// <summary>
		/// Set to true by the constructor; CreatePart and DeletePart throw while it is set.
		/// </summary>
		protected internal bool FIsReadOnly;
		/// <summary>
		/// Guards Close so that a second Close, or Destroy after Close, does not flush or free the
		/// parts again.
		/// </summary>
		protected internal bool FOpened;

		/// <summary>
		/// Storage primitives for subclasses. The code here treats a null from GetStream as a
		/// missing stream: ReadContentTypes throws, ReadRelationships and ReadCoreProperties
		/// return, and FlushXMLElement creates the stream instead.
		/// </summary>
		abstract protected internal Stream CreateStream(string Path, ulong ExpectedStreamSize);
		abstract protected internal Stream GetStream(string Path, bool ReadOnly);
		abstract protected internal void DeleteStream(string Path);
		abstract protected internal void CloseStream(Stream Stream);
		abstract protected internal void CloseStream(string Path);
		abstract protected internal string GetPathFromURI(string URI);
		/// <summary>
		/// Called with "" for the package relationships and with a part's storage path for that
		/// part's relationships.
		/// </summary>
		abstract protected internal string GetRelationshipsPath(string PartPath);
		abstract protected internal void ReadParts();
		abstract public void Flush();

		abstract public Stream GetZipPackageStream();
		abstract public void CloseZipPackageStream();

		private int GetPartCount()
		{
			return FParts.Count;
		}

		private TElOfficePackagePart GetPartByIndex(int Index)
		{
			TElOfficePackagePart Result;
			// Valid indexes run from 0 to PartCount - 1; anything else raises a package error, not
			// an ArrayList exception.
			if (Index < 0 || Index >= FParts.Count)
				throw new EElOfficePackageError(733187, "Index out of bounds ({0})", Index);
			
			Result = (TElOfficePackagePart)(FParts[Index]);
			return Result;
		}

		protected internal Stream GetStream(string Path)
		{
			// Defaults to read-only access, which all the readers here rely on.
			return GetStream(Path, true);
		}

		protected internal void FlushContentTypes()
		{
			TElOfficePackage self = this;

			// Writing is skipped unless the model was changed, and the flag is cleared afterwards
			// so a second flush does nothing.
			if (FContentTypes.IsModified)
			{
				self.FlushXMLElement(FContentTypes, "[Content_Types].xml");
				FContentTypes.IsModified = false;
			}
		}

		// Generates Relationships for Package Part
		// and writes it

		protected internal void FlushPackageRelationships()
		{
			TElOfficePackage self = this;

			if (FRelationships.IsModified)
			{
				string Path = GetRelationshipsPath("");
				// An empty collection deletes the relationships stream instead of writing a file
				// with no entries.
				if (FRelationships.Count > 0)
					self.FlushXMLElement(FRelationships, Path);
				else
					DeleteStream(Path);

				FRelationships.IsModified = false;
				SBUtils.__Global.ReleaseString(ref Path);
			}
		}

		// Generates Relationships for all Package Parts
		// and writes them
		protected internal void FlushRelationships()
		{
			TElOfficePackage self = this;

			string Path = null;
			for (int i = 0; i < FParts.Count; ++i)
			{
				// Parts whose relationships field is still null are skipped.
				if (((TElOfficePackagePart)FParts[i]).FRelationships != null &&
					((TElOfficePackagePart)FParts[i]).Relationships.IsModified)
				{
					Path = GetRelationshipsPath(((TElOfficePackagePart)FParts[i]).FPath);
					if (((TElOfficePackagePart)FParts[i]).Relationships.Count > 0)
					{
						self.FlushXMLElement(((TElOfficePackagePart)FParts[i]).Relationships, Path);
						// Each written part relationships stream also gets its content type
						// registered under the part's relationship URI, so the content type table
						// lists it.
						self.SetContentType(
							SBOfficeXMLCore.__Global.GetRelationshipURI(((TElOfficePackagePart)FParts[i]).URI), 
							"application/vnd.openxmlformats-package.relationships+xml");
					}
					else
						DeleteStream(Path);

					((TElOfficePackagePart)FParts[i]).Relationships.IsModified = false;
				}
			} 
			SBUtils.__Global.ReleaseString(ref Path);
		}

		protected internal void FlushXMLElement(TElXMLCustomElement Element, string Path)
		{
			// The DOM document is freed in the finally block, whether saving succeeds or throws.
			TElXMLDOMDocument XMLDoc = new TElXMLDOMDocument();
			try
			{
				XMLDoc.AppendChild(Element.SaveToXML(XMLDoc));

				Stream S = GetStream(Path, false);
				if (S == null)
					S = CreateStream(Path, 65536UL);
				try
				{
					XMLDoc.SaveToStream(S);
					// Truncates at the end of the new XML, so bytes left over from longer earlier
					// content do not remain after it.
					S.SetLength(S.Position);
				}
				finally
				{
					CloseStream(S);
				}
			}
			finally
			{
				object Obj = XMLDoc;
				SBUtils.__Global.FreeAndNil(ref Obj);
				XMLDoc = (TElXMLDOMDocument)Obj;
			}
		}

		protected internal string GetContentType(string URI)
		{
			TElOfficePackage self = this;
			bool Bool = false;
			return self.GetContentType(URI, ref Bool);
		}

		/// <summary>
		/// Overrides win over defaults: the first override whose normalised part name matches URI
		/// is returned. Only when none matches is the URI's extension checked against the defaults.
		/// A URI with no extension and no override gives "" with Found false.
		/// </summary>
		protected internal string GetContentType(string URI, ref bool Found)
		{
			string Ext;

			string Result = "";
			Found = false;
			for (int i = 0; i < FContentTypes.Overrides.Count; ++i)
			{
				if (
					SBOfficeXMLCore.__Global.ComparePartURI(SBOfficeXMLCore.__Global.NormalizePartURI(
							SBOfficeXMLCore.__Global.ConvertPartIRIToURI(FContentTypes.Overrides[i].PartName)), URI) == 0
				)
				{
					Result = FContentTypes.Overrides[i].ContentType;
					Found = true;
					return Result;
				}
			}
			
			Ext = SBOfficeXMLCore.__Global.GetPartURIExtension(URI);
			if ((Ext == null ? 0 : Ext.Length) == 0)
				return Result;
 
			for (int i = 0; i < FContentTypes.Defaults.Count; ++i)
			{
					if (
						SBOfficeXMLCore.__Global.ComparePartURI(SBOfficeXMLCore.__Global.ConvertPartIRIToURI(
							FContentTypes.Defaults[i].Extension), Ext) == 0
					)
					{
						Result = FContentTypes.Defaults[i].ContentType;
						Found = true;
						break;
					}
			}
			SBUtils.__Global.ReleaseString(ref Ext);
			return Result;
		}

		/// <summary>
		/// Keeps the table minimal. If the URI's extension already has a Default with this exact
		/// content type, nothing is added. If no Default exists for the extension, a Default is
		/// added. If a Default with a different type exists, the URI gets an Override, reusing an
		/// existing one for it when present.
		/// </summary>
		protected internal void SetContentType(string URI, string ContentType)
		{
			TElOfficeOpenXMLDefault Default;
			TElOfficeOpenXMLOverride Override;

			string Ext = SBOfficeXMLCore.__Global.GetPartURIExtension(URI);
			try
			{
				// A URI without an extension can only be recorded as an Override, so the Default
				// search is skipped.
				if ((Ext == null ? 0 : Ext.Length) > 0 )
				{
					bool Found = false;
					for (int i = 0; i < FContentTypes.Defaults.Count; ++i)
					{
						if (SBOfficeXMLCore.__Global.ComparePartURI(
							SBOfficeXMLCore.__Global.ConvertPartIRIToURI(FContentTypes.Defaults[i].Extension), Ext) == 0)
						{
							// Same extension and same content type: the Default already covers
							// this URI.
							if (ContentType == FContentTypes.Defaults[i].ContentType)
								return; // Part is Default (and we need it to be Default)
							Found = true;
							break;
						}
					}
					if (!Found)
					{
						// Part is Override and we need to make it Default
						Default = new TElOfficeOpenXMLDefault();
						Default.Extension = Ext;
						Default.ContentType = ContentType;
						FContentTypes.Defaults.Add(Default);
						return;
					}
				}
				for (int i = 0; i < FContentTypes.Overrides.Count; ++i)
				{
					if (SBOfficeXMLCore.__Global.ComparePartURI(SBOfficeXMLCore.__Global.NormalizePartURI(
						SBOfficeXMLCore.__Global.ConvertPartIRIToURI(FContentTypes.Overrides[i].PartName)), URI) == 0)
					{
						// Part is Override (and we need it to be Override)
						FContentTypes.Overrides[i].ContentType = ContentType;
						return;
					}
				}
				// May reach this point only if Part is Default and we need it to be Override
				// Create Override record
				Override = new TElOfficeOpenXMLOverride();
				Override.PartName = SBOfficeXMLCore.__Global.ConvertPartURIToIRI(URI);
				Override.ContentType = ContentType;
				FContentTypes.Overrides.Add(Override);
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref Ext);
			}
		}

		/// <summary>
		/// The license check runs before anything is read, so an unlicensed call fails without
		/// touching the streams.
		/// </summary>
		protected internal virtual void ExtractPackageInfo()
		{
			TElOfficePackage self = this;
			SBUtils.__Global.CheckLicenseKey(15);
			if (!SBUtils.__Global.SwSPackageIncluded(21))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			// Order matters: ReadCoreProperties needs both the root relationships and the part
			// list, so it runs last.
			self.ReadRelationships("/", FRelationships);
			self.ReadContentTypes();
			ReadParts();
			self.ReadCoreProperties();
		}

		protected internal void ReadContentTypes()
		{
			TElOfficePackage self = this;
			Stream S = self.GetStream("[Content_Types].xml");
			// A package without the content types stream is rejected, unlike a missing
			// relationships stream.
			if (S == null)
				throw new EElOfficePackageError(733703,
					"Content Types stream not found");
			try
			{
				TElXMLDOMDocument XMLDoc = new TElXMLDOMDocument();
				try
				{
					XMLDoc.LoadFromStream(S);
					FContentTypes.LoadFromXML(XMLDoc.DocumentElement);
				}
				finally
				{
					object Obj = XMLDoc;
					SBUtils.__Global.FreeAndNil(ref Obj);
					XMLDoc = (TElXMLDOMDocument)Obj;
					// The model drops its reference to an element of the DOM document that was
					// just freed.
					FContentTypes.XMLElement = null;
				}
			}
			finally
			{
				CloseStream(S);
			}
		}

		protected internal void ReadRelationships(string PartPath, TElOfficeOpenXMLRelationships Rels)
		{
			TElOfficePackage self = this;

			// Cleared first, so a missing relationships stream leaves Rels empty, not holding
			// stale entries.
			Rels.Clear();
			Stream S = self.GetStream(GetRelationshipsPath(PartPath));
			if (S == null)
				return;
			try
			{
				TElXMLDOMDocument XMLDoc = new TElXMLDOMDocument();
				try
				{
					XMLDoc.LoadFromStream(S);
					Rels.LoadFromXML(XMLDoc.DocumentElement);
				}
				finally
				{
					object Obj = XMLDoc;
					SBUtils.__Global.FreeAndNil(ref Obj);
					XMLDoc = (TElXMLDOMDocument)Obj;
					Rels.XMLElement = null;
				}
			}
			finally
			{
				CloseStream(S);
			}
		}

		protected internal void ReadCoreProperties()
		{
			TElOfficePackage self = this;
			FCoreProperties.Clear();
			Stream S;
			TElXMLDOMDocument XMLDoc;
			TElOfficeOpenXMLRelationship Rel;
			TElOfficePackagePart Part = null;
			// The part is first looked up through the root core-properties relationship: it must
			// be internal with a non-empty target. The resolved part is accepted only if its
			// content type is the core-properties type.
			Rel = FRelationships.GetRelationshipByType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
			if (Rel != null && Rel.TargetMode == TargetModeEnum.tmInternal &&
				(Rel.Target == null ? 0 : Rel.Target.Length) > 0)
			{
				Part = self.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI(
					"/",
					SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Rel.Target)));
				if (Part != null && Part.ContentType != "application/vnd.openxmlformats-package.core-properties+xml")
					Part = null;
			}
			// Without a usable relationship, the first part with the core-properties content type
			// is taken instead.
			if (Part == null)
			{
				// Search throw all Parts to find CoreProperties Part
				for (int i = 0; i < FParts.Count; ++i)
					if (((TElOfficePackagePart)FParts[i]).ContentType == "application/vnd.openxmlformats-package.core-properties+xml")
					{
						Part = (TElOfficePackagePart)FParts[i];
						break;
					}
			}
			if (Part == null)
				return;

			S = Part.GetStream();
			if (S == null)
				return;
			try
			{
				XMLDoc = new TElXMLDOMDocument();
				try
				{
					XMLDoc.LoadFromStream(S);
					FCoreProperties.LoadFromXML(XMLDoc.DocumentElement);
				}
				finally
				{
					object Obj = XMLDoc;
					SBUtils.__Global.FreeAndNil(ref Obj);
					XMLDoc = (TElXMLDOMDocument)Obj;
					FCoreProperties.XMLElement = null;    
				}
			}
			finally
			{
				Part.CloseStream();
			}
			// Set only after a successful load, so a failed parse leaves FCorePropertiesPart
			// unchanged and FlushCoreProperties will not write.
			FCorePropertiesPart = Part;
		}

		/// <summary>
		/// A handler may supply its own stream and choose whether it is freed on close; if it
		/// leaves Stream null, a MemoryStream is used. FreeOnClose is then forced to true.
		/// </summary>
		protected internal void DoCreateTemporaryStream(ulong ExpectedSize, ref Stream Stream, ref bool FreeOnClose)
		{
			Stream = null;
			FreeOnClose = true;

			if (FOnCreateTemporaryStream != null)
				FOnCreateTemporaryStream(this, ExpectedSize, ref Stream, ref FreeOnClose);
			if (Stream == null)
			{
				Stream = new MemoryStream();
				FreeOnClose = true;
			}
		}

		protected internal void DoCloseTemporaryStream(Stream Stream, bool FreeOnClose)
		{
			// Streams marked FreeOnClose are freed here; others are handed back to the handler,
			// which owns them.
			if (FreeOnClose)
			{
				object Obj = Stream;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Stream = (Stream)Obj;
			}
			else if (FOnCloseTemporaryStream != null)
				FOnCloseTemporaryStream(this, Stream);
		}

// constructors and destructors

		public TElOfficePackage()
		{
			FParts = new ArrayList();
			FRelationships = new TElOfficeOpenXMLRelationships();
			FContentTypes = new TElOfficeOpenXMLContentTypes();
			FCoreProperties = new TElOfficeOpenXMLCoreProperties();

			FCorePropertiesPart = null;

			FOpened = false;
			// New packages start read-only; only code that sets FIsReadOnly allows parts to be
			// created or deleted.
			FIsReadOnly = true;
		}

		public override void Destroy()
		{
			// Closing first flushes pending changes while the models still exist, before they are
			// freed below.
			if (FOpened)
				Close();

			object Obj = FCoreProperties;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCoreProperties = (TElOfficeOpenXMLCoreProperties)Obj;
			Obj = FContentTypes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FContentTypes = (TElOfficeOpenXMLContentTypes)Obj;
			Obj = FRelationships;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FRelationships = (TElOfficeOpenXMLRelationships)Obj;
			Obj = FParts;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FParts = (ArrayList)Obj;

			FCorePropertiesPart = null;

			base.Destroy();
		}

		public virtual void Close()
		{
			if (!FOpened)
				return;

			// Flush runs before anything is cleared, so pending changes are written while parts
			// and models are still intact.
			Flush();
			FOpened = false;
			for (int i = 0; i < FParts.Count; ++i)
			{
				((TElOfficePackagePart)FParts[i]).Free();
				FParts[i] = null;
			}
			FParts.Clear();
			FRelationships.Clear();
			FContentTypes.Clear();
			FCoreProperties.Clear();

			FCorePropertiesPart = null;
		}

		public void FlushCoreProperties()
		{
			TElOfficePackage self = this;
			// Only written when changed and when a core-properties part was found on open;
			// otherwise nothing is written.
			if (FCoreProperties.IsModified && FCorePropertiesPart != null)
			{
				self.FlushXMLElement(FCoreProperties, FCorePropertiesPart.FPath);
			}
		}

		public TElOfficePackagePart CreatePart(string URI, string ContentType)
		{
			TElOfficePackage self = this;
			// ulong.MaxValue is passed to CreateStream as the expected stream size.
			return self.CreatePart(URI, ContentType, ulong.MaxValue);
		}

		public TElOfficePackagePart CreatePart(string URI, string ContentType, ulong ExpectedStreamSize)
		{
			TElOfficePackage self = this;

			TElOfficePackagePart result;
			string Dir = null;
			string URI2 = null;
			TElOfficePackagePart Part = null;
			if (FIsReadOnly)
				throw new EElOfficePackageError(733698, 
					"Failed to create part (package is read-only)");
			try
			{
				URI2 = SBOfficeXMLCore.__Global.NormalizePartURI(URI);
				Dir = URI2 + "/";
				// Rejects a URI that equals an existing part's URI or is a path prefix of it
				// either way. Example: with "/a/b" present, creating "/a" compares "/a/" with the
				// first 3 characters of "/a/b" and throws; creating "/a/b/c" compares "/a/b/" with
				// its first 5 characters and throws.
				for (int i = 0; i < FParts.Count; ++i)
				{
					Part = (TElOfficePackagePart)(FParts[i]);
					if (((URI2 == null ? 0 : URI2.Length) == (Part.URI == null ? 0 : Part.URI.Length)) &&
						SBOfficeXMLCore.__Global.ComparePartURI(URI2, Part.URI) == 0 ||
						((URI2 == null ? 0 : URI2.Length) < (Part.URI == null ? 0 : Part.URI.Length)) &&
						SBOfficeXMLCore.__Global.ComparePartURI(Dir, SBStrUtils.__Global.StringSubstring(Part.URI,
							0, (Dir == null ? 0 : Dir.Length))) == 0 ||
						((URI2 == null ? 0 : URI2.Length) > (Part.URI == null ? 0 : Part.URI.Length)) &&
						SBOfficeXMLCore.__Global.ComparePartURI(Part.URI + "/",
							SBStrUtils.__Global.StringSubstring(URI2, 0, (Part.URI == null ? 0 : Part.URI.Length) + 1)) == 0
					)
					{
						throw new EElOfficePackageError(733697,
														"Cannot create part ({0}) the part {{1}} already exists", 
														URI2, ((TElOfficePackagePart)FParts[i]).URI);
					}
				}
				// The stream is created before the content type and part are registered, so a
				// CreateStream exception leaves FParts and the table unchanged.
				Dir = GetPathFromURI(URI2);
				CreateStream(Dir, ExpectedStreamSize);
				self.SetContentType(URI2, ContentType);
				Part = new TElOfficePackagePart(this, Dir, URI2,
												ContentType, 0);
				FParts.Add(Part);
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref URI2);
				SBUtils.__Global.ReleaseString(ref Dir);
			}
			result = Part;
			return result;
		}

		public void DeletePart(string URI)
		{
			TElOfficePackage self = this;
			if (FIsReadOnly)
				throw new EElOfficePackageError(
						733699, 
						"Failed to delete part (package is read-only)");
			// The part's stream is closed before its storage and relationships streams are
			// deleted, and then it is removed from FParts and freed.
			TElOfficePackagePart Part = self.GetPart(URI);
			Part.CloseStream();
			DeleteStream(Part.FPath);
			DeleteStream(GetRelationshipsPath(Part.FPath));
			int I = FParts.IndexOf(Part);
			FParts.RemoveAt(I);
			object Obj = Part;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Part = (TElOfficePackagePart)Obj;
		}

		public TElOfficePackagePart GetPart(string URI)
		{
			TElOfficePackagePart result;
			result = null;
			for (int i = 0; i < FParts.Count; ++i)
			{
				// Returns the first part whose URI matches by ComparePartURI, or null when none
				// does.
				if (SBOfficeXMLCore.__Global.ComparePartURI(((TElOfficePackagePart)FParts[i]).URI, URI) == 0)
				{
					result = (TElOfficePackagePart)FParts[i];
					break;
				}
			}
			return result;
		}

		public TElOfficePackagePart GetPackageRelatedPartByType(string RelType)
		{
			TElOfficePackage self = this;

			TElOfficeOpenXMLRelationship Rel;
			TElOfficePackagePart result = null;
			if (FRelationships == null)
				return result;

			Rel = FRelationships.GetRelationshipByType(RelType);
			// External, missing or empty-target relationships yield null instead of a part.
			if (Rel == null || Rel.TargetMode != TargetModeEnum.tmInternal ||
				(Rel.Target == null ? 0 : Rel.Target.Length) == 0)
				return result;

			result = self.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI("/",
																  SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Rel.Target)));
			return result;

		}

		public TElOfficePackagePart GetRelatedPartByType(TElOfficePackagePart Part, string RelType)
		{
			TElOfficePackage self = this;

			TElOfficeOpenXMLRelationship Rel;
			TElOfficePackagePart result = null;

			if (Part == null)
				return result;

			Rel = Part.Relationships.GetRelationshipByType(RelType);
			if (Rel == null || Rel.TargetMode != TargetModeEnum.tmInternal ||
				(Rel.Target == null ? 0 : Rel.Target.Length) == 0)
				return result;
							 
			// Targets of a part's relationships resolve against that part's own URI path, whereas
			// package relationships resolve against "/".
			result = self.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI(
				SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI),
				SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Rel.Target)));
			return result;
		}

		public Stream GetPackageRelationshipsStream()
		{
			TElOfficePackage self = this;

			string Path = null;

			// Flush Relationships
			if (FRelationships != null && FRelationships.IsModified)
			{
				Path = GetRelationshipsPath("");
				if (FRelationships.Count > 0)
					self.FlushXMLElement(FRelationships, Path);
				else
					DeleteStream(Path);
				FRelationships.IsModified = false;
			}
			Stream Result = self.GetStream(GetRelationshipsPath(""));
			SBUtils.__Global.ReleaseString(ref Path);
			return Result;
		}

		public void ClosePackageRelationshipsStream()
		{
			// Pairs with GetPackageRelationshipsStream; closes the stream by its path.
			CloseStream(GetRelationshipsPath(""));
		}

        public bool IsReadOnly
        {
			get
			{
				return FIsReadOnly;
			}
		}

        public TElOfficeOpenXMLContentTypes ContentTypes
        {
			get
			{
				return FContentTypes;
			}
		}

		public TElOfficeOpenXMLCoreProperties CoreProperties
        {
			get
			{
				return FCoreProperties;
			}
		}

		public TElOfficeOpenXMLRelationships Relationships
        {
			get
			{
				return FRelationships;
			}
		}

		public int PartCount
		{
			get
			{
                // Counts the parts currently in FParts, which Close empties.
                TElOfficePackage self = this;
                return self.GetPartCount();
            }
		}

		[System.Runtime.CompilerServices.IndexerName("Parts")]
		public TElOfficePackagePart this[int Index]
		{
			get
			{
                TElOfficePackage self = this;
                // Out-of-range indexes raise a package error; see GetPartByIndex.
                return self.GetPartByIndex(Index);
            }
		}

        public event TSBOfficeCreateTemporaryStreamEvent OnCreateTemporaryStream
        {
			add
			{
				// Handlers are chained with Delegate.Combine; DoCreateTemporaryStream calls them
				// through this field.
				FOnCreateTemporaryStream = (TSBOfficeCreateTemporaryStreamEvent)Delegate.Combine(FOnCreateTemporaryStream, value);
			}
			remove
			{
				FOnCreateTemporaryStream = (TSBOfficeCreateTemporaryStreamEvent)Delegate.Remove(FOnCreateTemporaryStream, value);
			}
		}

        public event TSBOfficeCloseTemporaryStreamEvent OnCloseTemporaryStream
        {
			add
			{
				// Chained like OnCreateTemporaryStream; called only for temporary streams not
				// marked FreeOnClose.
				FOnCloseTemporaryStream = (TSBOfficeCloseTemporaryStreamEvent)Delegate.Combine(FOnCloseTemporaryStream, value);
			}
			remove
			{
				FOnCloseTemporaryStream = (TSBOfficeCloseTemporaryStreamEvent)Delegate.Remove(FOnCloseTemporaryStream, value);
			}
		}

		public virtual MetaClass GetMetaClass()
		{
			// Returns the shared MetaClass instance; subclasses may override to return their own
			// metaclass.
			return MetaClass.Instance;
		}

// class TMetaClass

		public class MetaClass
		{
			/// <summary>
			/// Single instance made in the static constructor and returned by Instance.
			/// </summary>
			internal static readonly TElOfficePackage.MetaClass fInstance;

			public MetaClass()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
            public virtual Type ActualType
            {
                get
                {
					// Always the base type; a subclass metaclass would override this.
					return typeof(TElOfficePackage);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public virtual object @new()
			{
				// The base class is abstract, so this metaclass cannot create an instance and
				// always throws.
				throw new Exception("abstract method");
			}
		}
	}
}
