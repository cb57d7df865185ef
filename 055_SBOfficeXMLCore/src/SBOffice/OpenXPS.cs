/*
 * Reads and edits the fixed-document layout and signature definitions of an OpenXPS package. After
 * the base package is opened, TElOfficeOpenXPSDocument finds the fixed document sequence part
 * through a package relationship and parses it. It makes one TElOfficeOpenXPSFixedDocument per
 * listed entry, and each of those parses its own part into page sources and sizes. Signature
 * definition parts related to those fixed documents are then loaded and paired with the signature
 * handlers. AddSignatureDefinition writes a new SignatureDefinition element into the part related
 * to the fixed document that holds the target page, creating that part and its relationship when
 * needed.
 */
namespace SBOffice
{
	using System;
	using System.Collections;
	using SBOfficeCommon;
	using SBUtils;
	using SBXMLCore;
	using SBOfficeXMLCore;

	/// <summary>
	/// One fixed document of the package, holding its part URI and the page entries parsed from
	/// that part; created and filled by TElOfficeOpenXPSDocument.ExtractDocumentInfo.
	/// </summary>
	public class TElOfficeOpenXPSFixedDocument : TSBDisposableBase
	{
		/// <summary>
		/// Owning document whose package parts are read; Destroy only drops this reference and does
		/// not free it.
		/// </summary>
		internal TElOfficeOpenXMLPackage FPackage;
		
		/// <summary>
		/// Owned TElOfficeOpenXPSPageContent items, in the order the fixed document part lists
		/// them.
		/// </summary>
		internal ArrayList FPageContents;
		
		/// <summary>
		/// Absolute part URI of the fixed document, set by the owner before ExtractPageInfos is
		/// called.
		/// </summary>
		internal String FURI;
		
		/// <summary>
		/// Requires FURI to be set first. Page entries are appended, not replaced, so calling this
		/// twice would duplicate them.
		/// </summary>
		internal void ExtractPageInfos()
		{
			SBOfficePackage.TElOfficePackagePart Part;
			System.IO.Stream PartStream;
			TElXMLDOMDocument Document;
			TElOfficeXMLFixedDocument XMLFixedDocument;
			TElOfficeOpenXPSPageContent PageContent;
			object Obj;
			int i;
			
			Part = FPackage.Package.GetPart(URI);
			if (Part == null)
				throw new EElOfficeDocumentError(733233, "Fixed Document part not found");
			
			PartStream = Part.GetStream();
			try 
			{
				// Reads from the start, because the part stream may have been left at another
				// position.
				PartStream.Position = 0;
				Document = new TElXMLDOMDocument();
				XMLFixedDocument = new TElOfficeXMLFixedDocument();
				try
				{
					Document.LoadFromStream(PartStream);
					XMLFixedDocument.LoadFromXML(Document.DocumentElement);
					for (i = 0; i <= XMLFixedDocument.Count - 1; i++)
					{
						PageContent = new TElOfficeOpenXPSPageContent(FPackage);
						// Page sources in the XML are IRIs relative to the fixed document part, so
						// they are converted to URIs and resolved against that part's folder to
						// get absolute part URIs.
						PageContent.FSource = SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(XMLFixedDocument[i].Source));
						PageContent.FHeight = XMLFixedDocument[i].Height;
						PageContent.FWidth = XMLFixedDocument[i].Width;
						FPageContents.Add(PageContent);
					}
				}
				finally
				{
					// The parse objects are freed even when parsing throws; any pages added before
					// the failure stay in FPageContents.
					Obj = XMLFixedDocument;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Obj = Document;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				// Runs after the parse objects are freed, so the part stream is closed on every
				// path.
				Part.CloseStream();
			}
		}
		
		internal int GetCount()
		{
			return(FPageContents.Count);
		}
		
		/// <summary>
		/// Valid indexes are 0 to Count-1; with 3 pages, index 3 or -1 throws error 733187 rather
		/// than returning null.
		/// </summary>
		internal TElOfficeOpenXPSPageContent GetPageContent(int Index)
		{
			TElOfficeOpenXPSPageContent result = null;
			if ((0 <= Index) && (Index < FPageContents.Count))
				result = (TElOfficeOpenXPSPageContent)(FPageContents[Index]);
			else
				throw new EElOfficeDocumentError(733187, "Index out of bounds ({0})", Index);
			return result;
		}
		
		public TElOfficeOpenXPSFixedDocument(TElOfficeOpenXMLPackage APackage)
			: base()
		{
			FPackage = APackage;
			FPageContents = new ArrayList();
			FURI = "";
		}
		
		/// <summary>
		/// The page contents are owned here, so each is freed before the list itself.
		/// </summary>
		public override void Destroy()
		{
			for (int i = 0; i <= FPageContents.Count - 1; i++)
			{
				((TElOfficeOpenXPSPageContent)(FPageContents[i])).Free();
				FPageContents[i] = null;
			}
			object Obj = FPageContents;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FPageContents = (ArrayList)Obj;
			SBUtils.__Global.ReleaseString(ref FURI);
			FPackage = null;
			base.Destroy();
		}
		
		public TElOfficeOpenXMLPackage Package
		{
			get
			{
				return FPackage;
			}
		}
		
		public String URI
		{
			get
			{
				return FURI;
			}
		}
		
		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		
		/// <summary>
		/// The indexer appears as PageContents to languages that use named indexed properties.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("PageContents")]
		public TElOfficeOpenXPSPageContent this[int index] {
			get {
				return GetPageContent(index);
			}
		}
		
		/// <summary>
		/// Same lookup as the indexer, for callers that cannot use it.
		/// </summary>
		public TElOfficeOpenXPSPageContent get_PageContentsDefault(int Index)
		{
			return GetPageContent(Index);
		}
	}
	/// <summary>
	/// OpenXPS document that adds fixed documents and signature definitions to the generic OpenXML
	/// package.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElOfficeOpenXPSDocument : TElOfficeOpenXMLPackage
	{
		/// <summary>
		/// Owned TElOfficeOpenXPSSignatureDefinition items, both loaded from the package and added
		/// through AddSignatureDefinition.
		/// </summary>
		private ArrayList FSignatureDefinitions;
		
		/// <summary>
		/// Owned fixed documents, in the order of the fixed document sequence.
		/// </summary>
		private ArrayList FFixedDocuments;
		
		private int GetFixedDocumentCount()
		{
			return(FFixedDocuments.Count);
		}
		
		private int GetSignatureDefinitionCount()
		{
			return(FSignatureDefinitions.Count);
		}
		
		private TElOfficeOpenXPSFixedDocument GetFixedDocument(int Index)
		{
			TElOfficeOpenXPSFixedDocument result = null;
			if ((0 <= Index) && (Index < FFixedDocuments.Count))
				result = (TElOfficeOpenXPSFixedDocument)(FFixedDocuments[Index]);
			else
				throw new EElOfficeDocumentError(733187, "Index out of bounds ({0})", Index);
			return result;
		}
		
		private TElOfficeOpenXPSSignatureDefinition GetSignatureDefinition(int Index)
		{
			TElOfficeOpenXPSSignatureDefinition result = null;
			if ((0 <= Index) && (Index < FSignatureDefinitions.Count))
				result = (TElOfficeOpenXPSSignatureDefinition)(FSignatureDefinitions[Index]);
			else
				throw new EElOfficeDocumentError(733187, "Index out of bounds ({0})", Index);
			return result;
		}
		
		/// <summary>
		/// Runs the base extraction first, because the part lookups below depend on the package
		/// being loaded.
		/// </summary>
		protected override void ExtractDocumentInfo()
		{
			SBOfficePackage.TElOfficePackagePart xDocSeq;
			System.IO.Stream Stream = null;
			TElXMLDOMDocument Document;
			TElOfficeXMLFixedDocumentSequence XMLDocSeq;
			TElOfficeOpenXPSFixedDocument Doc;
			object Obj;
			int i;
			
			base.ExtractDocumentInfo();
			
			//get the fixed document sequence part
			xDocSeq = this.GetPackageRelatedPartByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
			// A package with no fixed representation relationship is rejected outright.
			if (xDocSeq == null)
				throw new EElOfficeDocumentError(733234, "Fixed Document Sequence part not found");
			
			//extract its properties
			Stream = xDocSeq.GetStream();
			try
			{
				Stream.Position = 0;
				Document = new TElXMLDOMDocument();
				XMLDocSeq = new TElOfficeXMLFixedDocumentSequence();
				try
				{
					Document.LoadFromStream(Stream);
					XMLDocSeq.LoadFromXML(Document.DocumentElement);
					for (i = 0; i <= XMLDocSeq.Count - 1; i++)
					{
						Doc = new TElOfficeOpenXPSFixedDocument(this);
						try
						{
							// Each sequence entry is resolved against the sequence part's folder,
							// just as page sources are resolved in ExtractPageInfos.
							Doc.FURI = SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(xDocSeq.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(XMLDocSeq[i]));
							Doc.ExtractPageInfos();
							FFixedDocuments.Add(Doc);
						}
						catch (Exception)
						{
							// A fixed document that fails to load is freed before the error is
							// rethrown; documents loaded earlier stay in FFixedDocuments.
							Obj = Doc;
							SBUtils.__Global.FreeAndNil(ref Obj);
							throw;
						}
					}
				}
				finally
				{
					Obj = XMLDocSeq;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Obj = Document;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				xDocSeq.CloseStream();
			}
			
			//extract signature definitions
			this.ExtractSignatureDefinitions();
		}
		
		/// <summary>
		/// Loads each signature definition part related to any fixed document, then links the
		/// definitions to the signature handlers.
		/// </summary>
		protected void ExtractSignatureDefinitions()
		{
			SBOfficePackage.TElOfficePackagePart Part;
			SBOfficePackage.TElOfficePackagePart SDPart;
			SBStringList.TElStringList Pages = new SBStringList.TElStringList();
			TElOfficeOpenXPSSignatureDefinition SigDef;
			int i;
			int j;
			
			//get a list of unique signatures parts
			try
			{
				for (i = 0; i <= FFixedDocuments.Count - 1; i++)
				{
					Part = FPackage.GetPart((((TElOfficeOpenXPSFixedDocument)(FFixedDocuments[i])).URI));
					SDPart = FPackage.GetRelatedPartByType(Part, "http://schemas.microsoft.com/xps/2005/06/signature-definitions");
					// Several fixed documents may point to the same definitions part, so Pages
					// tracks URIs already loaded and each part is read only once.
					if ((SDPart != null) && (Pages.IndexOf(SDPart.URI) < 0))
					{
						Pages.Add(SDPart.URI);
						LoadSignatureDefinitions(SDPart);
					}
				}
			}
			finally
			{
				object Obj = Pages;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			
			//link the signature definitions with their views
			for (i = 0; i <= FSignatureHandlers.Count - 1; i++)
				for (j = 0; j <= FSignatureDefinitions.Count - 1; j++)
				{
					SigDef = (TElOfficeOpenXPSSignatureDefinition)(FSignatureDefinitions[j]);
					// Definitions that already have a handler are skipped, and the break stops
					// after the first match, so each handler is linked to at most one definition
					// and each definition to at most one handler.
					if (SigDef.FSignatureHandler == null)
					{
						if (((TElOfficeOpenXMLCustomSignatureHandler)(FSignatureHandlers[i])).IsAttachedToSignatureView(SigDef))
						{
							SigDef.FSignatureHandler = ((TElOfficeOpenXMLCustomSignatureHandler)(FSignatureHandlers[i]));
							((TElOfficeOpenXMLCustomSignatureHandler)(FSignatureHandlers[i])).FSignatureView = SigDef;
							break;
						}
					}
				}
		}
		
		/// <summary>
		/// Appends one definition per SignatureDefinition element in Part; the root must be
		/// SignatureDefinitions in the OpenXPS signature definitions namespace.
		/// </summary>
		protected void LoadSignatureDefinitions(SBOfficePackage.TElOfficePackagePart Part)
		{
			System.IO.Stream Stream = null;
			TElXMLDOMDocument Document;
			TElXMLDOMElement RootElement;
			TElXMLDOMNode Node;
			TElOfficeXMLSignatureDefinition Def;
			TElOfficeOpenXPSSignatureDefinition SigDef;
			object Obj;
			
			Stream = Part.GetStream();
			try
			{
				Stream.Position = 0;
				Document = new TElXMLDOMDocument();
				try
				{
					Document.LoadFromStream(Stream);
					RootElement = Document.DocumentElement;
					if ((RootElement == null) || (RootElement.LocalName != "SignatureDefinitions") || (!SBOfficeXMLCore.__Global.oxpsSignatureDefinitionsNamespace.IsEqual(RootElement.NamespaceURI)))
						throw new EElOfficeDocumentError(733235, "Invalid Signature Definitions part");
					
					// Only element nodes (type 1) with the right local name and namespace are
					// read; text, comments and unknown elements are ignored.
					for (Node = RootElement.FirstChild; Node != null; Node = Node.NextSibling)
						if ((Node.NodeType == 1) && (Node.LocalName == "SignatureDefinition") && (SBOfficeXMLCore.__Global.oxpsSignatureDefinitionsNamespace.IsEqual(Node.NamespaceURI)))
						{
							Def = new TElOfficeXMLSignatureDefinition();
							try
							{
								Def.LoadFromXML((TElXMLDOMElement)Node);
								SigDef = new TElOfficeOpenXPSSignatureDefinition(this);
								// The definition is added to the list before its fields are
								// copied, so a later exception still leaves it owned by the list.
								FSignatureDefinitions.Add(SigDef);
								SigDef.FSpotID = Def.SpotID;
								SigDef.FIntent = Def.Intent;
								SigDef.FPageURI = Def.SpotLocation.PageURI;
								SigDef.FSignBy = Def.SignBy;
								SigDef.FSigningLocation = Def.SigningLocation;
								SigDef.FSignerName = Def.SignerName;
								SigDef.FStartX = Def.SpotLocation.StartX;
								SigDef.FStartY = Def.SpotLocation.StartY;
							}
							finally
							{
								Obj = Def;
								SBUtils.__Global.FreeAndNil(ref Obj);
							}
						}
				}
				finally
				{
					Obj = Document;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				Part.CloseStream();
			}
		}
		
		public TElOfficeOpenXPSDocument()
			: base()
		{
			FDocumentFormat = SBOfficeCommon.TSBOfficeDocumentFormat.OpenXPS;
			FSignatureDefinitions = new ArrayList();
			FFixedDocuments = new ArrayList();
		}
		
		/// <summary>
		/// Closes first so that owned fixed documents and definitions are freed before their lists
		/// are released.
		/// </summary>
		public override void Destroy()
		{
			if (FOpened)
				Close();
			object Obj = FFixedDocuments;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FFixedDocuments = (ArrayList)Obj;
			Obj = FSignatureDefinitions;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FSignatureDefinitions = (ArrayList)Obj;
			base.Destroy();
		}
		
		/// <summary>
		/// With an empty page URI and origin 0,0, the definition goes to the first fixed document.
		/// </summary>
		public int AddSignatureDefinition(String Intent, String SignerName, String SignerLocation, System.DateTime SignBy)
		{
			return(this.AddSignatureDefinition(Intent, SignerName, SignerLocation, SignBy, "", 0, 0));
		}
		
		/// <summary>
		/// Builds a definition with a random spot ID and adds it through the object overload; it is
		/// freed here only if that add throws.
		/// </summary>
		public int AddSignatureDefinition(String Intent, String SignerName, String SignerLocation, System.DateTime SignBy, String PageURI, double StartX, double StartY)
		{
			TElOfficeOpenXPSSignatureDefinition SigDef = null;
			byte[] SpotID = null;
			
			try
			{
				// The package stays null until the object overload adds the definition and assigns
				// this document.
				SigDef = new TElOfficeOpenXPSSignatureDefinition(null);
				// Sixteen random bytes give the spot ID, the byte length System.Guid requires.
				SBUtils.__Global.SetLength(ref SpotID, 16);
				SBRandom.__Global.SBRndGenerate(ref SpotID, SpotID == null ? 0 : SpotID.Length);
				SigDef.SpotIDGUID = new System.Guid(SpotID);
				SigDef.SignByUTC = SignBy;
				SigDef.Intent = Intent;
				SigDef.SignerName = SignerName;
				SigDef.SigningLocation = SignerLocation;
				SigDef.PageURI = PageURI;
				SigDef.StartX = StartX;
				SigDef.StartY = StartY;
				try
				{
					return(this.AddSignatureDefinition(SigDef));
				}
				catch (Exception)
				{
					object Obj = SigDef;
					SBUtils.__Global.FreeAndNil(ref Obj);
					throw;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref SpotID);
			}
		}
		
		/// <summary>
		/// Writes SigDef into the package and takes ownership of it; returns its index in the
		/// definition list.
		/// </summary>
		public int AddSignatureDefinition(TElOfficeOpenXPSSignatureDefinition SigDef)
		{
			if (FPackage == null)
				throw new EElOfficeDocumentError(733195, "Document is not opened");
			if (SigDef == null)
				throw new EElOfficeDocumentError(733236, "No signature definition available");
			
			SBOfficeXMLCore.TElOfficeOpenXMLRelationship Rel;
			SBOfficePackage.TElOfficePackagePart Part = null;
			SBOfficePackage.TElOfficePackagePart SDPart;
			System.IO.Stream Stream;
			String SDPartURI;
			TElXMLDOMDocument Document = null;
			TElOfficeXMLSignatureDefinition TempSigDef = null;
			TElXMLDOMElement RootElement;
			object Obj;
			int i;
			int j;
			
			// An empty page URI selects the first fixed document. If no page is found, and neither
			// that case nor the search below sets Part, the call throws 733233, which also happens
			// when there are no fixed documents.
			if ((SBUtils.__Global.GetStrLen(SigDef.PageURI)) == 0 && (FFixedDocuments.Count > 0))
				//copy the first observed document flow page URI
				Part = FPackage.GetPart((((TElOfficeOpenXPSFixedDocument)(FFixedDocuments[0]))).URI);
			//find the page of interest
			for (i = 0; i <= FFixedDocuments.Count - 1; i++)
			{
				// Pages are compared with ComparePartURI, so the owning fixed document is the
				// first one that lists a page equal to SigDef.PageURI.
				for (j = 0; j <= (((TElOfficeOpenXPSFixedDocument)(FFixedDocuments[i]))).Count - 1; j++)
					if (SBOfficeXMLCore.__Global.ComparePartURI((((TElOfficeOpenXPSFixedDocument)(FFixedDocuments[i])))[j].Source, SigDef.PageURI) == 0)
					{
						Part = FPackage.GetPart((((TElOfficeOpenXPSFixedDocument)(FFixedDocuments[i]))).URI);
						break;
					}
				if (Part != null)
					break;
			}
				
			if (Part == null)
				throw new EElOfficeDocumentError(733233, "Fixed Document part not found");
			
			SDPart = null;
			Rel = Part.Relationships.GetRelationshipByType("http://schemas.microsoft.com/xps/2005/06/signature-definitions");
			// An existing internal relationship is reused; if its target part is absent from the
			// package, SDPart stays null and a new part is created.
			if ((Rel != null) && (Rel.TargetMode == SBOfficeXMLCore.TargetModeEnum.tmInternal) && ((SBUtils.__Global.GetStrLen(Rel.Target)) != 0))
				SDPart = FPackage.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Rel.Target)));
			if (SDPart == null)
			{
				//assume the default URI
				SDPartURI = "/xmls/sig.def";
				if (FPackage.GetPart(SDPartURI) != null)
				{
					SDPartURI = SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI);
					for (i = 1; ((FPackage.GetPart((SDPartURI + "/sig" + SBStrUtils.__Global.IntToStr(i) + ".def")) != null)); i++)
						;
					SDPartURI = SDPartURI + "/sig" + SBStrUtils.__Global.IntToStr(i) + ".def";
				}
				
				SDPart = FPackage.CreatePart(SDPartURI, "application/vnd.ms-package.xpssignaturedefinitions+xml");
				// The new part is linked from the fixed document part through a relative target,
				// so the package relationships lead to it on the next load.
				Part.Relationships.Add(SBOfficeXMLCore.__Global.GenerateUniqueIdForRelationship(Part.Relationships), SBOfficeXMLCore.__Global.GetRelativePartURI(SDPart.URI, SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI)), "http://schemas.microsoft.com/xps/2005/06/signature-definitions");
				SBUtils.__Global.ReleaseString(ref SDPartURI);
			}
			
			//open the signature definition part
			Stream = SDPart.GetStream(false);
			try
			{
				Stream.Position = 0;
				Document = new TElXMLDOMDocument();
				try
				{
					// A newly created part has an empty stream, so it is given a fresh
					// SignatureDefinitions root instead of being parsed.
					if (Stream.Length > 0)
						Document.LoadFromStream(Stream);
					if (Document.DocumentElement == null)
						Document.AppendChild(Document.CreateElementNS(SBOfficeXMLCore.__Global.oxpsSignatureDefinitionsNamespace.DefaultVersion, "SignatureDefinitions"));
					
					//get the root element
					RootElement = Document.DocumentElement;
					// An existing part with a different root is rejected rather than extended.
					if ((RootElement.LocalName != "SignatureDefinitions") || (!SBOfficeXMLCore.__Global.oxpsSignatureDefinitionsNamespace.IsEqual(RootElement.NamespaceURI)))
						throw new EElOfficeXMLError(734210, "Invalid XML element");
					
					//add a new signature definition
					TempSigDef = new TElOfficeXMLSignatureDefinition();
					try
					{
						TempSigDef.SpotID = SigDef.SpotID;
						TempSigDef.Intent = SigDef.Intent;
						TempSigDef.SignBy = SigDef.SignBy;
						TempSigDef.SigningLocation = SigDef.SigningLocation;
						TempSigDef.SignerName = SigDef.SignerName;
						TempSigDef.SpotLocation.PageURI = SigDef.PageURI;
						TempSigDef.SpotLocation.StartX = SigDef.StartX;
						TempSigDef.SpotLocation.StartY = SigDef.StartY;
						// The new element goes after any existing definitions, keeping them in the
						// part.
						RootElement.AppendChild(TempSigDef.SaveToXML(Document));
					}
					finally
					{
						Obj = TempSigDef;
						SBUtils.__Global.FreeAndNil(ref Obj);
					}
					
					//save the document
					Stream.Position = 0;
					Document.SaveToStream(Stream);
					Stream.SetLength(Stream.Position);
				}
				finally
				{
					Obj = Document;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				SDPart.CloseStream();
			}
			// The package link is set only after the part is written, so a definition whose write
			// failed is not left attached to this document.
			SigDef.FPackage = this;
			return(FSignatureDefinitions.Add(SigDef));
		}
		
		/// <summary>
		/// Frees every owned definition and fixed document after the base close; the lists are
		/// reused if the document is opened again.
		/// </summary>
		public override void Close()
		{
			if (!FOpened)
				return;
			base.Close();
			
			for (int i = 0; i <= FSignatureDefinitions.Count - 1; i++)
			{
				((TElOfficeOpenXPSSignatureDefinition)(FSignatureDefinitions[i])).Free();
				FSignatureDefinitions[i] = null;
			}
			FSignatureDefinitions.Clear();
			for (int i = 0; i <= FFixedDocuments.Count - 1; i++)
			{
				((TElOfficeOpenXPSFixedDocument)(FFixedDocuments[i])).Free();
				FFixedDocuments[i] = null;
			}
			FFixedDocuments.Clear();
		}
		
		public int FixedDocumentCount
		{
			get
			{
				return GetFixedDocumentCount();
			}
		}
		
		public int SignatureDefinitionCount
		{
			get
			{
				return GetSignatureDefinitionCount();
			}
		}
		
		/// <summary>
		/// The indexer appears as FixedDocuments to languages that use named indexed properties.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("FixedDocuments")]
		public TElOfficeOpenXPSFixedDocument this[int index] {
			get {
				return GetFixedDocument(index);
			}
		}
		
		/// <summary>
		/// Index-checked access to signature definitions; out-of-range indexes throw 733187.
		/// </summary>
		public TElOfficeOpenXPSSignatureDefinition get_SignatureDefinitions(int Index)
		{
			return GetSignatureDefinition(Index);
		}
	}
	
	
}
