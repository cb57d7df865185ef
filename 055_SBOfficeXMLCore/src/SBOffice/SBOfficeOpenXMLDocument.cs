/*
 * Opens an Office Open XML package as a document, reads and edits part of its main part, and can
 * write an encrypted copy of it. Opening runs ExtractDocumentInfo, which works out the document
 * type from the main part's content type and then reads signature lines from that part's XML. Each
 * line is then paired with at most one signature handler. The workbook calculation mode is read
 * from or written into the main part's calcPr element on each access, with no caching. EncryptTo
 * builds a compound file that holds data-space records, transform info, encryption info and the
 * encrypted zip package. The two XPS classes hold the properties of a signature spot and of a
 * page.
 */
using System;
using SBUtils;


using SBTypes;
using SBOfficeCommon;
using SBX509;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLSec;
using SBXMLCore;
using SBOfficeXMLCore;
using SBOfficePackage;
using SBOfficeBinaryCore;
using SBCompoundFile;
using SBStrUtils;


namespace SBOffice
{
	[PopulateAsyncMethods(true)]
	public class TElOfficeOpenXMLDocument: TElOfficeOpenXMLPackage
	{
		
		protected System.Collections.ArrayList FSignatureLines;
		
		protected TElOfficeCustomEncryptionHandler FEncryptionHandler;
		
		protected bool FOwnEncryptionHandler;
		
		protected TSBOfficeOpenXMLDocumentType FDocumentType;
		
		/// <summary>
		/// The base call runs first so package parts are available. FDocumentType must be set
		/// before ExtractSignatureLines, because that method reads DocumentType and exits early for
		/// Unknown. With no main part, the type stays as it was and no lines are read.
		/// </summary>
		protected override void ExtractDocumentInfo()
		{
			base.ExtractDocumentInfo();
			TElOfficePackagePart MainPart;
			MainPart = GetOfficeDocumentPart();
			if (MainPart == null)
				return;
			FDocumentType = SBOfficeXMLCore.__Global.GetOpenXMLDocumentTypeFromContentType(MainPart.ContentType);
			ExtractSignatureLines();
		}
		
		/// <summary>
		/// Fills FSignatureLines from the main part, then links existing signature handlers to
		/// lines. It adds to the list without clearing it, so it relies on Close having emptied the
		/// list before each open. Unknown and OOXPS documents are skipped entirely.
		/// </summary>
		protected void ExtractSignatureLines()
		{
			int I;
			int J;
			TSBOfficeOpenXMLDocumentType ODT;
			TElOfficePackagePart MainPart;
			System.IO.Stream MainPartStream;
			TElXMLDOMDocument Doc;
			TElXMLNamespaceMap N;
			TElXMLNodeSet NS;
			TElXMLDOMElement E;
			TElXMLDOMNode E2;
			TElOfficeOpenXMLSignatureLine Line;
			
			int ForEachTmp1;
			int ForEachTmp2;
			ODT = DocumentType;
			if ((ODT == TSBOfficeOpenXMLDocumentType.Unknown) || (ODT == TSBOfficeOpenXMLDocumentType.OOXPS))
				return;
			MainPart = GetOfficeDocumentPart();
			if (MainPart == null)
				return;
			MainPartStream = MainPart.GetStream();
			try 
			{
				// Rewinds the part stream so the whole XML is parsed, whatever position earlier
				// readers left it at.
				MainPartStream.Position = 0;
				Doc = new TElXMLDOMDocument();
				try 
				{
					Doc.LoadFromStream(MainPartStream);
					N = new TElXMLNamespaceMap();
					try 
					{
						N.AddNamespace("o", @"urn:schemas-microsoft-com:office:office");
						// Matches o:signatureline elements at any depth in the main part, whatever
						// vendor markup surrounds them.
						NS = Doc.SelectNodes("//o:signatureline", N);
						ForEachTmp1 = NS.Count - 1;
						I = 0;
						if (I <= ForEachTmp1)
							do 
							{
								if (NS.get_NodeDefault(I) is TElXMLDOMElement)
								{
									E = NS.get_NodeDefault(I) as TElXMLDOMElement;
									// The line joins the list before its attributes are read, so
									// Close still frees it if a later read throws.
									Line = new TElOfficeOpenXMLSignatureLine(this);
									FSignatureLines.Add(Line);
									Line.FID = E.get_AttribStrings("id");
									// Most attributes are looked up first in the office namespace
									// and, when that yields null or empty, again as a plain
									// unqualified attribute. Either spelling in the file is
									// accepted.
									Line.FAdditionalSignatureInfo = (String) E.GetAttributeNS(@"urn:schemas-microsoft-com:office:office", "addlxml");
									if (Line.FAdditionalSignatureInfo == null || Line.FAdditionalSignatureInfo.Length == 0)
									 {
										Line.FAdditionalSignatureInfo = E.get_AttribStrings("addlxml");
									}
									// Each line's current value is passed as the default, so an
									// absent attribute keeps it, while any text other than
									// t/true/1 gives false.
									Line.FAllowComments = TryParseBooleanFromXMLString(E.get_AttribStrings("allowcomments"), Line.FAllowComments);
									Line.FShowSignDate = TryParseBooleanFromXMLString(E.get_AttribStrings("showsigndate"), Line.FShowSignDate);
									Line.FSignatureProviderId = E.get_AttribStrings("provid");
									Line.FSignatureProviderUrl = (String) E.GetAttributeNS(@"urn:schemas-microsoft-com:office:office", "sigprovurl");
									if (Line.FSignatureProviderUrl == null || Line.FSignatureProviderUrl.Length == 0)
									 {
										Line.FSignatureProviderUrl = E.get_AttribStrings("sigprovurl");
									}
									// Signing instructions are read only when
									// signinginstructionsset is true; when it is absent the
									// default false applies and they are ignored.
									if (TryParseBooleanFromXMLString(E.get_AttribStrings("signinginstructionsset"), false))
									{
										Line.FSigningInstructions = (String) E.GetAttributeNS(@"urn:schemas-microsoft-com:office:office", "signinginstructions");
										if (Line.FSigningInstructions == null || Line.FSigningInstructions.Length == 0)
										 {
											Line.FSigningInstructions = E.get_AttribStrings("signinginstructions");
										}
									}
									Line.FSuggestedSigner = (String) E.GetAttributeNS(@"urn:schemas-microsoft-com:office:office", "suggestedsigner");
									if (Line.FSuggestedSigner == null || Line.FSuggestedSigner.Length == 0)
									 {
										Line.FSuggestedSigner = E.get_AttribStrings("suggestedsigner");
									}
									Line.FSuggestedSigner2 = (String) E.GetAttributeNS(@"urn:schemas-microsoft-com:office:office", "suggestedsigner2");
									if (Line.FSuggestedSigner2 == null || Line.FSuggestedSigner2.Length == 0)
									 {
										Line.FSuggestedSigner2 = E.get_AttribStrings("suggestedsigner2");
									}
									Line.FSuggestedSignerEmail = (String) E.GetAttributeNS(@"urn:schemas-microsoft-com:office:office", "suggestedsigneremail");
									if (Line.FSuggestedSignerEmail == null || Line.FSuggestedSignerEmail.Length == 0)
									 {
										Line.FSuggestedSignerEmail = E.get_AttribStrings("suggestedsigneremail");
									}
									// An absent issignatureline counts as true. The image id is
									// taken only when the element sits directly inside a vml
									// shape, from the first vml imagedata child's
									// relationships-namespace id attribute. If that child has no
									// such attribute, FImageDataID is left unset.
									if (TryParseBooleanFromXMLString(E.get_AttribStrings("issignatureline"), true) && (E.ParentNode is TElXMLDOMElement) && (E.ParentNode.NamespaceURI == @"urn:schemas-microsoft-com:vml") && (E.ParentNode.LocalName == "shape"))
									{
										E2 = E.ParentNode.FirstChild;
										while (E2 != null)
										{
											// Node type 1 is an element node, so text and comment
											// siblings are passed over.
											if ((E2.NodeType == 1) && (E2.LocalName == "imagedata") && (E2.NamespaceURI == @"urn:schemas-microsoft-com:vml"))
											{
												E2 = (E2 as TElXMLDOMElement).Attributes.GetNamedItemNS(@"http://schemas.openxmlformats.org/officeDocument/2006/relationships", @"id");
												if (E2 != null)
													Line.FImageDataID = E2.NodeValue;
												break;
											}
											E2 = E2.NextSibling;
										}
									}
								}
								I++;
							}
							while (I <= ForEachTmp1);
						NS.Free();
					}
					finally
					{
						N.Free();
					}
				}
				finally
				{
					Doc.Free();
				}
			}
			finally
			{
				// Runs even if parsing throws, so the stream fetched by GetStream is always
				// released.
				MainPart.CloseStream();
			}
			
			// For each handler, the first line with no handler yet that the handler claims is
			// linked both ways, and the search stops there. Each handler gets at most one line,
			// and each line at most one handler. Example: handlers H0 and H1 both claim lines L0
			// and L1, so H0 gets L0 and H1 gets L1.
			ForEachTmp2 = FSignatureHandlers.Count - 1;
			I = 0;
			if (I <= ForEachTmp2)
				do 
				{
					int ForEachTmp3 = FSignatureLines.Count - 1;
					J = 0;
					if (J <= ForEachTmp3)
						do 
						{
							Line = FSignatureLines[J] as TElOfficeOpenXMLSignatureLine;
							if ((Line.FSignatureHandler == null) && (FSignatureHandlers[I] as TElOfficeOpenXMLCustomSignatureHandler).IsAttachedToSignatureView(Line))
							{
								Line.FSignatureHandler = FSignatureHandlers[I] as TElOfficeOpenXMLCustomSignatureHandler;
								(FSignatureHandlers[I] as TElOfficeOpenXMLCustomSignatureHandler).FSignatureView = Line;
								break;
							}
							J++;
						}
						while (J <= ForEachTmp3);
					I++;
				}
				while (I <= ForEachTmp2);
		}
		
		/// <summary>
		/// Every document of this class reports itself as encryptable, whatever its type.
		/// </summary>
		protected override bool GetEncryptable()
		{
			bool result;
			result = true;
			return result;
		}
		
		protected int GetSignatureLineCount()
		{
			int result;
			result = FSignatureLines.Count;
			return result;
		}
		
		/// <summary>
		/// Looks up the part that the package-level officeDocument relationship points to. The
		/// result may be null, and callers check for that.
		/// </summary>
		protected TElOfficePackagePart GetOfficeDocumentPart()
		{
			TElOfficePackagePart result;
			result = GetPackageRelatedPartByType(@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
			return result;
		}
		
		/// <summary>
		/// Returns Unknown for non-spreadsheets, for a missing main part and for XML with no root
		/// element. A workbook with no calcPr element is treated as Auto. A manual calcMode wins
		/// over fullCalcOnLoad, and fullCalcOnLoad wins over autoNoTable. Example:
		/// calcMode="autoNoTable" with fullCalcOnLoad="1" gives FullCalculationOnLoad. Any other
		/// calcMode value, or none, gives Auto.
		/// </summary>
		protected TSBOfficeWorkbookCalculationMode GetWorkbookCalculationMode()
		{
			TSBOfficeWorkbookCalculationMode result;
			TElOfficePackagePart OfficeDoc;
			System.IO.Stream DocStream;
			TElXMLDOMDocument Doc;
			TElXMLDOMElement E;
			string CalcMode;
			result = TSBOfficeWorkbookCalculationMode.Unknown;
			if (FDocumentType != TSBOfficeOpenXMLDocumentType.SpreadsheetML)
				return result;
			OfficeDoc = OfficeDocumentPart;
			if (OfficeDoc == null)
				return result;
			// The stream is opened with true here and with false in the setter. The finally block
			// below releases it through CloseStream along with the DOM.
			DocStream = OfficeDoc.GetStream(true);
			Doc = new TElXMLDOMDocument();
			try 
			{
				Doc.LoadFromStream(DocStream);
				if (Doc.DocumentElement != null)
				{
					E = SBXMLUtils.__Global.FindElementByName(Doc.DocumentElement, "calcPr", @"http://schemas.openxmlformats.org/spreadsheetml/2006/main");
					if (E == null)
						result = TSBOfficeWorkbookCalculationMode.Auto;
					else
					{
						CalcMode = E.get_AttribStrings("calcMode");
						if (CalcMode == "manual")
							result = TSBOfficeWorkbookCalculationMode.Manual;
						else if ((E.get_AttribStrings("fullCalcOnLoad") == "1") || (E.get_AttribStrings("fullCalcOnLoad") == "true"))
							result = TSBOfficeWorkbookCalculationMode.FullCalculationOnLoad;
						else if (CalcMode == "autoNoTable")
							result = TSBOfficeWorkbookCalculationMode.AutoNoTable;
						else
							result = TSBOfficeWorkbookCalculationMode.Auto;
					}
				}
			}
			finally
			{
				Doc.Free();
				OfficeDoc.CloseStream();
			}
			return result;
		}
		
		/// <summary>
		/// Only the reference is replaced. The old handler is not freed here even when
		/// OwnEncryptionHandler is set, so the caller should deal with it before swapping.
		/// </summary>
		protected void SetEncryptionHandler(TElOfficeCustomEncryptionHandler Value)
		{
			FEncryptionHandler = Value;
		}
		
		/// <summary>
		/// Checks run in a fixed order and raise distinct error codes: wrong document type, Unknown
		/// as the value, a spreadsheet that already has signature handlers, then a missing main
		/// part. Nothing is written if any check fails.
		/// </summary>
		protected void SetWorkbookCalculationMode(TSBOfficeWorkbookCalculationMode Value)
		{
			TElOfficePackagePart OfficeDoc;
			System.IO.Stream DocStream;
			TElXMLDOMDocument Doc;
			TElXMLDOMElement E;
			if (DocumentType != TSBOfficeOpenXMLDocumentType.SpreadsheetML)
				throw new EElOfficeDocumentError(733200, "Invalid document type");
			if (Value == TSBOfficeWorkbookCalculationMode.Unknown)
				throw new EElOfficeDocumentError(733237, "Invalid parameter value");
			if (SignatureHandlerCount > 0)
				throw new EElOfficeDocumentError(733239, "Cannot modify calculation properties for signed spreadsheet");
			OfficeDoc = OfficeDocumentPart;
			if (OfficeDoc == null)
				throw new EElOfficeDocumentError(733238, "No office document part");
			DocStream = OfficeDoc.GetStream(false);
			Doc = new TElXMLDOMDocument();
			try 
			{
				Doc.LoadFromStream(DocStream);
				if (Doc.DocumentElement == null)
					throw new EElOfficeDocumentError(734210, "Invalid XML element");
				E = SBXMLUtils.__Global.FindElementByName(Doc.DocumentElement, "calcPr", @"http://schemas.openxmlformats.org/spreadsheetml/2006/main");
				// When the workbook has no calcPr, one is appended as the last child of the root
				// element, with calcId set to "0".
				if (E == null)
				{
					E = Doc.CreateElementNS(@"http://schemas.openxmlformats.org/spreadsheetml/2006/main", "calcPr"
					);
					Doc.DocumentElement.AppendChild(E);
					E.set_AttribStrings("calcId", "0");
				}
				if (Value == TSBOfficeWorkbookCalculationMode.Manual)
					E.set_AttribStrings("calcMode", "manual");
				else if (Value == TSBOfficeWorkbookCalculationMode.Auto)
					E.set_AttribStrings("calcMode", "auto");
				else if (Value == TSBOfficeWorkbookCalculationMode.AutoNoTable)
					E.set_AttribStrings("calcMode", "autoNoTable");
				// FullCalculationOnLoad removes calcMode and sets fullCalcOnLoad to "1", which the
				// getter then reads back as that mode. Every other mode removes fullCalcOnLoad, so
				// Manual, Auto and AutoNoTable read back unchanged.
				if (Value == TSBOfficeWorkbookCalculationMode.FullCalculationOnLoad)
				{
					E.RemoveAttribute("calcMode");
					E.set_AttribStrings("fullCalcOnLoad", "1");
				}
				else
					E.RemoveAttribute("fullCalcOnLoad");
				// The XML is rewritten in place from the start, and SetLength cuts off any old
				// bytes left beyond the new end when the new XML is shorter.
				DocStream.Position = 0;
				Doc.SaveToStream(DocStream);
				DocStream.SetLength(DocStream.Position);
			}
			finally
			{
				Doc.Free();
				OfficeDoc.CloseStream();
			}
		}
		
		/// <summary>
		/// Valid indexes run from 0 to SignatureLineCount - 1. Anything else raises an error that
		/// carries the bad index, instead of returning null.
		/// </summary>
		protected TElOfficeOpenXMLSignatureLine GetSignatureLine(int Index)
		{
			TElOfficeOpenXMLSignatureLine result;
			if ((Index >= 0) && (Index < FSignatureLines.Count))
				result = FSignatureLines[Index] as TElOfficeOpenXMLSignatureLine;
			else
				throw new EElOfficeDocumentError(733187, "Index out of bounds ({0})", Index);
			return result;
		}
		
		public TElOfficeOpenXMLDocument(): base()
		{
			FSignatureLines = new System.Collections.ArrayList();
			FOwnEncryptionHandler = false;
			FDocumentType = SBOfficeCommon.TSBOfficeOpenXMLDocumentType.Unknown;
		}
		
		/// <summary>
		/// Close is called first so signature lines and an owned encryption handler are freed
		/// before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			if (FOpened)
				Close();
			FSignatureLines = null;
			base.Destroy();
		}
		
		/// <summary>
		/// Does nothing when the document is not open. Each signature line is freed and the list is
		/// emptied, ready for the next open. The encryption handler is freed only when owned and is
		/// dropped either way. Ownership is reset to false, so it must be set again after
		/// reopening.
		/// </summary>
		public override void Close()
		{
			if (!FOpened)
				return;
			base.Close();
			int I;
			
			int ForEachTmp4;
			ForEachTmp4 = FSignatureLines.Count - 1;
			I = 0;
			if (I <= ForEachTmp4)
				do 
				{
					(FSignatureLines[I] as TElOfficeOpenXMLSignatureLine).Free();
					FSignatureLines[I] = null;
					I++;
				}
				while (I <= ForEachTmp4);
			FSignatureLines.Clear();
			if (FOwnEncryptionHandler)
			{
				object Handler = FEncryptionHandler;
				SBUtils.__Global.FreeAndNil(ref Handler);
				FEncryptionHandler = null;
			}
			else
				FEncryptionHandler = null;
			FOwnEncryptionHandler = false;
			FDocumentType = SBOfficeCommon.TSBOfficeOpenXMLDocumentType.Unknown;
		}
		
		/// <summary>
		/// Requires a handler of the Open XML encryption handler type; the base handler type alone
		/// is refused. It writes a new compound file to NewStream in a fixed layout: a DataSpaces
		/// storage holding the Version, DataSpaceMap, DataSpaceInfo and TransformInfo records, then
		/// an EncryptedPackage stream and an EncryptionInfo stream at the root. Every compound-file
		/// stream is closed in a finally block as soon as it is written.
		/// </summary>
		public void EncryptTo(System.IO.Stream NewStream)
		{
			SBUtils.__Global.CheckLicenseKey(15);
			if (!SBUtils.__Global.SwSPackageIncluded(21))
				throw new SBUtils.EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			if (SBUtils.__Global.GetTimeLen() != 1)
				__Global.TickCounter();
			if (!(FEncryptionHandler is TElOfficeOpenXMLCustomEncryptionHandler))
				throw new EElOfficeDocumentError(733202, "Invalid encryption handler");
			TElCompoundFileStorage CF;
			TElCompoundFileStorageEntry CFEntry;
			TElOfficeDataSpaceVersionInfo DataSpaceVersionInfo;
			TElOfficeDataSpaceMap DataSpaceMap;
			TElOfficeDataSpaceMapEntry DataSpaceMapEntry;
			TElOfficeDataSpaceDefinition DataSpaceDef;
			TElOfficeTransformInfoHeader TransformInfoHeader;
			TElOfficeEncryptionInfo EncryptionInfo;
			TElCompoundFileVirtualStream CFStream;
			TSBOfficeVersion V;
			CF = new TElCompoundFileStorage();
			try 
			{
				// The name of the DataSpaces storage, and later of the Primary stream, begins with
				// the character 0x06, as the names written here show.
				CF.CreateNew(NewStream, 3);
				CFEntry = CF.RootEntry.CreateSubStorage("\x0006" + "DataSpaces");
				CFStream = CFEntry.CreateStream("Version").Stream;
				DataSpaceVersionInfo = new TElOfficeDataSpaceVersionInfo();
				try 
				{
					DataSpaceVersionInfo.SaveToStream(CFStream);
				}
				finally
				{
					DataSpaceVersionInfo.Free();
					CFStream.Close();
				}
				DataSpaceMap = new TElOfficeDataSpaceMap();
				try 
				{
					// One map entry links the data space named StrongEncryptionDataSpace to one
					// reference component, EncryptedPackage, with component type 0.
					DataSpaceMapEntry = new TElOfficeDataSpaceMapEntry();
					DataSpaceMap.Add(DataSpaceMapEntry);
					DataSpaceMapEntry.DataSpaceName = "StrongEncryptionDataSpace";
					DataSpaceMapEntry.Add(new TElOfficeDataSpaceReferenceComponent());
					DataSpaceMapEntry[0].ReferenceComponentType = 0;
					DataSpaceMapEntry[0].ReferenceComponent = "EncryptedPackage";
					CFStream = CFEntry.CreateStream("DataSpaceMap").Stream;
					try 
					{
						DataSpaceMap.SaveToStream(CFStream);
					}
					finally
					{
						CFStream.Close();
					}
				}
				finally
				{
					DataSpaceMap.Free();
				}
				CFStream = CFEntry.CreateSubStorage("DataSpaceInfo").CreateStream("StrongEncryptionDataSpace").Stream;
				DataSpaceDef = new TElOfficeDataSpaceDefinition();
				try 
				{
					DataSpaceDef.Add("StrongEncryptionTransform");
					DataSpaceDef.SaveToStream(CFStream);
				}
				finally
				{
					DataSpaceDef.Free();
					CFStream.Close();
				}
				// The transform header is written first and the handler appends its own transform
				// data to the same Primary stream, so the order of these two writes matters. The
				// reader, writer and updater versions are all set to 1.0.
				CFStream = CFEntry.CreateSubStorage("TransformInfo").CreateSubStorage("StrongEncryptionTransform").CreateStream("\x0006" + "Primary").Stream;
				TransformInfoHeader = new TElOfficeTransformInfoHeader();
				try 
				{
					TransformInfoHeader.TransformID = "{FF9A3F03-56EF-4613-BDD5-5A41C1D07246}";
					TransformInfoHeader.TransformName = "Microsoft.Container.EncryptionTransform";
					TransformInfoHeader.TransformType = 1;
					V.Major = 1;
					V.Minor = 0;
					TransformInfoHeader.ReaderVersion = V;
					TransformInfoHeader.WriterVersion = V;
					TransformInfoHeader.UpdaterVersion = V;
					TransformInfoHeader.SaveToStream(CFStream);
					(FEncryptionHandler as TElOfficeOpenXMLCustomEncryptionHandler).WriteEncryptionTransformInfo(CFStream);
				}
				finally
				{
					TransformInfoHeader.Free();
					CFStream.Close();
				}
				// The zipped package is read through GetZipPackageStream and encrypted into
				// EncryptedPackage. CloseZipPackageStream runs even if encryption throws.
				CFStream = (CF.RootEntry.CreateStream("EncryptedPackage").Stream as TElCompoundFileVirtualStream);
				try 
				{
					try 
					{
						(FEncryptionHandler as TElOfficeOpenXMLCustomEncryptionHandler).EncryptStream(FPackage.GetZipPackageStream(), CFStream);
					}
					finally
					{
						FPackage.CloseZipPackageStream();
					}
				}
				finally
				{
					CFStream.Close();
				}
				CFStream = (CF.RootEntry.CreateStream("EncryptionInfo").Stream as TElCompoundFileVirtualStream);
				EncryptionInfo = new TElOfficeEncryptionInfo();
				try 
				{
					// EncryptionInfo starts with the handler's version info and is followed by the
					// handler's own serialized data in the same stream.
					EncryptionInfo.EncryptionVersionInfo = (FEncryptionHandler as TElOfficeOpenXMLCustomEncryptionHandler).GetEncryptionVersionInfo();
					EncryptionInfo.SaveToStream(CFStream);
					(FEncryptionHandler as TElOfficeOpenXMLCustomEncryptionHandler).SaveToStream(CFStream);
				}
				finally
				{
					EncryptionInfo.Free();
					CFStream.Close();
				}
			}
			finally
			{
				CF.Free();
			}
		}
		
		/// <summary>
		/// Returns true for "t", "true" or "1", in any letter case. Otherwise, with Default true,
		/// it returns true only when S is null or empty, meaning the attribute is absent. Any other
		/// text gives false. Examples: ("", true) gives true; ("FALSE", true) gives false; ("",
		/// false) gives false.
		/// </summary>
		private bool TryParseBooleanFromXMLString(string S, bool Default)
		{
			bool result;
			S = SBStrUtils.__Global.StringToLowerInvariant(S);
			if ((S == "t") || (S == "true") || (S == "1"))
				result = true;
			else if (Default)
				result = (S == null) || (S.Length == 0);
			else
				result = false;
			return result;
		}
		
		public TSBOfficeOpenXMLDocumentType DocumentType
		{
			get { return FDocumentType; }
		}
		
		public TElOfficePackagePart OfficeDocumentPart
		{
			// Each read looks the part up again through the package relationships.
			get { return GetOfficeDocumentPart(); }
		}
		
		public TSBOfficeWorkbookCalculationMode WorkbookCalculationMode
		{
			get { return GetWorkbookCalculationMode(); }
			set { SetWorkbookCalculationMode(value); }
		}
		
		public TElOfficeCustomEncryptionHandler EncryptionHandler
		{
			get { return FEncryptionHandler; }
			set { SetEncryptionHandler(value); }
		}
		
		/// <summary>
		/// When true, Close frees the current encryption handler. Close then resets this flag to
		/// false.
		/// </summary>
		public bool OwnEncryptionHandler
		{
			get { return FOwnEncryptionHandler; }
			set { FOwnEncryptionHandler = value; }
		}
		
		public int SignatureLineCount
		{
			get { return GetSignatureLineCount(); }
		}
		
		/// <summary>
		/// Exposes the signature lines as an indexer under the name SignatureLines, with bounds
		/// checked by GetSignatureLine.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("SignatureLines")]
		public TElOfficeOpenXMLSignatureLine this[int Index]
		{
			get { return GetSignatureLine(Index); }
		}
	}
	
	// TElOfficeOpenXPSSignatureDefinition
	
	public class TElOfficeOpenXPSSignatureDefinition: TElOfficeOpenXMLSignatureView
	{
		
		internal string FSpotID;
		
		internal string FIntent;
		
		internal string FPageURI;
		
		internal string FSignBy;
		
		internal string FSigningLocation;
		
		internal string FSignerName;
		
		internal double FStartX;
		
		internal double FStartY;
		
		/// <summary>
		/// Parses the stored XML date string on each read, so the result reflects whatever SignBy
		/// holds at the time.
		/// </summary>
		internal System.DateTime GetSignByUTC()
		{
			System.DateTime result;
			result = SBXMLUtils.__Global.XMLStringToDateTime(FSignBy);
			return result;
		}
		
		/// <summary>
		/// Parses the stored SpotID text on each call. Text that is not a valid GUID makes the
		/// System.Guid constructor throw a FormatException.
		/// </summary>
		internal System.Guid GetSpotIdGUID()
		{
			System.Guid result;
			result = new System.Guid(FSpotID);
			return result;
		}
		
		internal void SetSpotID(string Value)
		{
			FSpotID = Value;
		}
		
		/// <summary>
		/// Stores the GUID in "D" form (32 hex digits in hyphenated groups) converted to lowercase,
		/// so the SpotID string shows the same text the GUID setter wrote.
		/// </summary>
		internal void SetSpotIdGUID(System.Guid Value)
		{
			FSpotID = SBStrUtils.__Global.StringToLowerInvariant(Value.ToString("D"));
		}
		
		internal void SetIntent(string Value)
		{
			FIntent = Value;
		}
		
		internal void SetPageURI(string Value)
		{
			FPageURI = Value;
		}
		
		/// <summary>
		/// Stores the time as an XML date-time string in the format the dfXSDateTimeZ option
		/// selects, and the SignBy property returns that string unchanged.
		/// </summary>
		internal void SetSignByUTC(System.DateTime Value)
		{
			FSignBy = SBXMLUtils.__Global.DateTimeToXMLString(Value, SBXMLUtils.TSBXMLDateTimeFormat.dfXSDateTimeZ);
		}
		
		internal void SetSigningLocation(string Value)
		{
			FSigningLocation = Value;
		}
		
		internal void SetSignerName(string Value)
		{
			FSignerName = Value;
		}
		
		internal void SetStartX(double Value)
		{
			FStartX = Value;
		}
		
		internal void SetStartY(double Value)
		{
			FStartY = Value;
		}
		
		public TElOfficeOpenXPSSignatureDefinition(TElOfficeOpenXMLPackage APackage): base(APackage)
		{
			FSpotID = SBStrUtils.__Global.EmptyString;
			FIntent = SBStrUtils.__Global.EmptyString;
			FPageURI = SBStrUtils.__Global.EmptyString;
			FSignBy = SBStrUtils.__Global.EmptyString;
			FSigningLocation = SBStrUtils.__Global.EmptyString;
			FSignerName = SBStrUtils.__Global.EmptyString;
			FStartX = 0;
			FStartY = 0;
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FSpotID);
			SBUtils.__Global.ReleaseString(ref FIntent);
			SBUtils.__Global.ReleaseString(ref FPageURI);
			SBUtils.__Global.ReleaseString(ref FSignBy);
			SBUtils.__Global.ReleaseString(ref FSigningLocation);
			SBUtils.__Global.ReleaseString(ref FSignerName);
			base.Destroy();
		}
		
		public string Intent
		{
			get { return FIntent; }
			set { SetIntent(value); }
		}
		
		public string PageURI
		{
			get { return FPageURI; }
			set { SetPageURI(value); }
		}
		
		/// <summary>
		/// The raw stored text, read-only; to change it, set SignByUTC.
		/// </summary>
		public string SignBy
		{
			get { return FSignBy; }
		}
		
		public System.DateTime SignByUTC
		{
			get { return GetSignByUTC(); }
			set { SetSignByUTC(value); }
		}
		
		public string SigningLocation
		{
			get { return FSigningLocation; }
			set { SetSigningLocation(value); }
		}
		
		public string SignerName
		{
			get { return FSignerName; }
			set { SetSignerName(value); }
		}
		
		public string SpotID
		{
			get { return FSpotID; }
			set { SetSpotID(value); }
		}
		
		public System.Guid SpotIDGUID
		{
			get { return GetSpotIdGUID(); }
			set { SetSpotIdGUID(value); }
		}
		
		public double StartX
		{
			get { return FStartX; }
			set { SetStartX(value); }
		}
		
		public double StartY
		{
			get { return FStartY; }
			set { SetStartY(value); }
		}
	}
	
	/// <summary>
	/// Holds the source, width and height of one XPS page along with the package it belongs to. The
	/// public properties are read-only, and the fields are internal for other code in this assembly
	/// to fill.
	/// </summary>
	public class TElOfficeOpenXPSPageContent: TSBDisposableBase
	{
		
		internal TElOfficeOpenXMLPackage FPackage = null;
		
		internal string FSource;
		
		internal int FHeight;
		
		internal int FWidth;
		
		public TElOfficeOpenXPSPageContent(TElOfficeOpenXMLPackage APackage) : base()
		{
			FPackage = APackage;
			FSource = SBStrUtils.__Global.EmptyString;
			FHeight = 0;
			FWidth = 0;
		}
		
		/// <summary>
		/// Only drops the package reference; the package itself is not freed here.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FSource);
			FPackage = null;
			base.Destroy();
		}
		
		public TElOfficeOpenXMLPackage Package
		{
			get { return FPackage; }
		}
		
		public string Source
		{
			get { return FSource; }
		}
		
		public int Width
		{
			get { return FWidth; }
		}
		
		public int Height
		{
			get { return FHeight; }
		}
	}
}
