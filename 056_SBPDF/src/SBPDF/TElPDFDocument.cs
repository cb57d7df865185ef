/*
 * Turns parsed PDF objects into document-level state and back: signature dictionaries become
 * TElPDFSignature entries, the requirements array becomes FDocumentRequirements, and the page tree
 * becomes FPageInfos. It also encrypts or decrypts every string and stream, and decodes stream
 * filter chains. Encryption and decryption run through EncryptCallback and DecryptCallback, which
 * EnumerateStringsAndStreams applies to each object using the shared FHandler. LoadFromStream
 * parses FPDFFile and then orders security and file extraction depending on whether the file is
 * encrypted with object streams. ExtractSignatureInformation looks up its page in FPageInfos, so
 * pages must be extracted before a signature's page can be resolved.
 */
using System;
using System.IO;

using SBUtils;
using SBPDFCore;
using SBStringList;
using SBConstants;

namespace SBPDF
{
	public partial class TElPDFDocument : TSBControlBase
	{
		/// <summary>
		/// Fills Entry from the signature dictionary and its widget annotation; SigWidget may be
		/// null and is then searched for. It throws EElPDFDocumentError 721186 when Contents is not
		/// a string, or when ByteRange has an odd count or a non-numeric element. The temporary
		/// strings and byte arrays are released in the finally block even when an exception is
		/// thrown.
		/// </summary>
		protected internal void ExtractSignatureInformation(TElPDFDictionary Dictionary, TElPDFDictionary SigWidget, TElPDFSignature Entry)
		{
			String Type = default(string);
			String Filter = default(string);
			String SubFilter = default(string);
			byte[] Name = default(byte[]);
			byte[] Contents = default(byte[]);
			byte[] SignTime = default(byte[]);
			byte[] SignLocation = default(byte[]);
			byte[] SignReason = default(byte[]);
			byte[] SignContactInfo = default(byte[]);
			byte[] Cert = default(byte[]);
			TElPDFObject Obj = default(TElPDFObject);
			TElPDFArray ByteRange = default(TElPDFArray);
			bool IsX509RSA = default(bool);
			int Index = 0;
			TElPDFObject LockObj = default(TElPDFObject);
			int i = 0;
			TElPDFSecurityHandler HandlerSec = default(TElPDFSecurityHandler);
			ArrayList MemList = null;
			int Pg = -1;
			TElPDFDictionary APDict = default(TElPDFDictionary);
			TElPDFDictionary PageDict = default(TElPDFDictionary);
			TElPDFArray Rect = default(TElPDFArray);
			TElPDFObject[] ByteRangeArr = default(TElPDFObject[]);
			short SigType = 0;

			try
			{
				// Type falls back to "Sig" when the key is absent, and Filter, SubFilter and
				// Contents are read as names or strings.
				Type = SBPDFCore.__Global.GetNameObjectFromDictionary(Dictionary, "Type", "Sig", false);
				Filter = SBPDFCore.__Global.GetNameObjectFromDictionary(Dictionary, "Filter", "", true);
				SubFilter = SBPDFCore.__Global.GetNameObjectFromDictionary(Dictionary, "SubFilter", "", false);
				Contents = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "Contents", true);
				
				// Contents is fetched again as an object, following one level of indirection, so
				// Entry keeps the string object itself and not only its bytes.
				Obj = Dictionary.GetItemByName("Contents");
                if (Obj is TElPDFRef && ((TElPDFRef)Obj).Obj != null)
                {
                    Obj = ((TElPDFRef)Obj).Obj.Obj;
                }

				if ((Obj is TElPDFString))
				{
					Entry.FContentsObj = Obj as TElPDFString;
				}
				else
				{
					throw new EElPDFDocumentError(721186, "Invalid signature information");
				}
				// Only the subfilter adbe.x509.rsa_sha1 makes the Cert array lookup below pass
				// true as its last argument; a non-empty Cert string skips that lookup.
				IsX509RSA = SubFilter == "adbe.x509.rsa_sha1";
				Cert = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "Cert", false);
				if (Cert == null || Cert.Length == 0)
				{
					SBPDFCore.__Global.GetArrayObjectFromDictionary(Dictionary, "Cert", IsX509RSA);
				}
				ByteRange = SBPDFCore.__Global.GetArrayObjectFromDictionary(Dictionary, "ByteRange", true);
				
				// A Reference array, direct or behind one reference, is parsed by
				// ExtractSigRefInformation into Entry's SigRefEntries, which the type selection
				// below depends on.
				Obj = Dictionary.GetItemByName("Reference");
                if (Obj is TElPDFRef && ((TElPDFRef)Obj).Obj != null)
                {
                    Obj = ((TElPDFRef)Obj).Obj.Obj;
                }

				if ((Obj is TElPDFArray))
				{
					ExtractSigRefInformation(Obj as TElPDFArray, Entry);
				}
				// FindWidgetForSignature may still return null, and then the lock, page and
				// rectangle steps below are skipped.
				if (SigWidget == null)
				{
					SigWidget = FindWidgetForSignature(ref MemList, Dictionary);
				}

				// Only the first reference entry's transform method picks the type: no entries
				// gives 1, 3 or 1 gives 2, 2 or 5 gives 3, 4 gives 4, and anything else gives 255.
				// For example, a first entry with transform 5 gives SigType 3.
				if (Entry.SigRefEntryCount == 0)
				{
					SigType = 1;
				}
				else if (Entry.get_SigRefEntries(0).FTransformMethod == 3 || Entry.get_SigRefEntries(0).FTransformMethod == 1)
				{
					SigType = 2;
				}
				else if (Entry.get_SigRefEntries(0).FTransformMethod == 2 || Entry.get_SigRefEntries(0).FTransformMethod == 5)
				{
					SigType = 3;
				}
				else if (Entry.get_SigRefEntries(0).FTransformMethod == 4)
				{
					SigType = 4;
				}
				else
				{
					SigType = 255;
				}
				Entry.FExplicitElementSignature = false;
				// Every entry is scanned. If some entry has transform 3 and none has transform 1,
				// the signature is explicit and SigType drops to 1. The last matching entry wins:
				// transforms [3, 3] give XREmbIndex 1 and URIndex -1, so data, lock action and
				// fields come from entry 1.
				if (SigType == 2)
				{
					int XREmbIndex = -1;
					int URIndex = -1;
					Index = Entry.SigRefEntryCount - 1;
					for (i = 0; i <= Index; i++)
					{
						if (Entry.get_SigRefEntries(i).FTransformMethod == 3)
						{
							XREmbIndex = i;
						}
						else if (Entry.get_SigRefEntries(i).FTransformMethod == 1)
						{
							URIndex = i;
						}
					}
					if (XREmbIndex >= 0 && URIndex == -1)
					{
						Entry.FExplicitElementSignature = true;
						Entry.FExplicitElement = Entry.get_SigRefEntries(XREmbIndex).FData;
						Entry.LockAction = Entry.get_SigRefEntries(XREmbIndex).FieldMDPAction;
						Entry.LockFields.Text = Entry.get_SigRefEntries(XREmbIndex).FieldMDPFields.Text;
						SigType = 1;
						if (SigWidget != null)
						{
							
							// The widget's Lock dictionary, after one level of indirection, gives
							// its P value (3 when absent) to AllowedChangesFromPerms.
							LockObj = SigWidget.GetItemByName("Lock");
                                if (LockObj is TElPDFRef && ((TElPDFRef)LockObj).Obj != null)
                                {
                                    LockObj = ((TElPDFRef)LockObj).Obj.Obj;
                                }

							if ((LockObj is TElPDFDictionary))
							{
								Entry.LockAllowedChanges = AllowedChangesFromPerms(SBPDFCore.__Global.GetIntObjectFromDictionary(LockObj as TElPDFDictionary, "P", 3, false));
							}
						}
					}
				}
				SBPDFCore.__Global.GetArrayObjectFromDictionary(Dictionary, "Changes", false);
				Name = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "Name", false);
				// M is decoded as a text string first, then parsed as a PDF date into
				// FSigningTime.
				SignTime = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "M", false);
				Entry.FSigningTime = SBPDFCore.__Global.DecodePDFDate(SBPDFCore.__Global.DecodeTextString(SignTime));
				SignLocation = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "Location", false);
				SignReason = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "Reason", false);
				SignContactInfo = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, "ContactInfo", false);
				// The custom data key is whatever FSignatureCustomDataName holds, not a fixed PDF
				// key.
				Entry.CustomData = SBPDFCore.__Global.GetStringObjectFromDictionary(Dictionary, FSignatureCustomDataName, false);
				SBPDFCore.__Global.GetIntObjectFromDictionary(Dictionary, "R", 0, false);
				SBPDFCore.__Global.GetIntObjectFromDictionary(Dictionary, "V", 0, false);
				SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Dictionary, "Prop_Build", false);
				SBPDFCore.__Global.GetIntObjectFromDictionary(Dictionary, "Prop_AuthTime", 0, false);
				SBPDFCore.__Global.GetNameObjectFromDictionary(Dictionary, "Prop_AuthType", "", false);
				Pg = -1;
				// NeedReset becomes Entry.FInvisible. It starts true, is cleared only when the
				// widget has an AP dictionary, and is set again when the rectangle yields zero
				// width or height.
				bool NeedReset = true;
				if (SigWidget != null)
				{
					APDict = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(SigWidget, "AP", false);
					NeedReset = APDict == null;
					PageDict = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(SigWidget, "P", false);
					// The page is matched by object identity between the widget's P dictionary and
					// each FPageInfos page object. With no match, or an empty FPageInfos, Page
					// stays -1.
					Index = FPageInfos.Count - 1;
					for (i = 0; i <= Index; i++)
					{
						if (object.ReferenceEquals((FPageInfos[i] as TElPDFPageInfo).FPageObj, PageDict))
						{
							Pg = i;
							break;
						}
					}
					// Rect is read as lower-left and upper-right corners, truncated to integers
					// through IntValue. For example, [100 50 300 150] gives OffsetX 100, OffsetY
					// 50, Width 200 and Height 100. A Rect that is not four numbers leaves
					// WidgetProps unchanged.
					Rect = SBPDFCore.__Global.GetArrayObjectFromDictionary(SigWidget, "Rect", false);
					if (Rect != null && Rect.Count == 4L && Rect[0] is TElPDFReal && Rect[1] is TElPDFReal && Rect[2] is TElPDFReal && Rect[3] is TElPDFReal)
					{
						Entry.WidgetProps.AutoSize = false;
						Entry.WidgetProps.AutoPos = false;
						Entry.WidgetProps.OffsetX = (int)((Rect[0] as TElPDFReal).IntValue);
						Entry.WidgetProps.OffsetY = (int)((Rect[1] as TElPDFReal).IntValue);
						Entry.WidgetProps.Width = (int)((Rect[2] as TElPDFReal).IntValue - Entry.WidgetProps.OffsetX);
						Entry.WidgetProps.Height = (int)((Rect[3] as TElPDFReal).IntValue - Entry.WidgetProps.OffsetY);
						if (Entry.WidgetProps.Width == 0 || Entry.WidgetProps.Height == 0)
						{
							NeedReset = true;
						}
					}
				}
				Entry.FAuthorName = SBPDFCore.__Global.DecodeTextString(Name);
				Entry.FContactInfo = SBPDFCore.__Global.DecodeTextString(SignContactInfo);
				Entry.FLocation = SBPDFCore.__Global.DecodeTextString(SignLocation);
				Entry.FReason = SBPDFCore.__Global.DecodeTextString(SignReason);
				Entry.FSignatureType = SigType;
				Entry.FInvisible = NeedReset;
				Entry.Page = Pg;
				// Following the PDF convention, ByteRange holds offset and length pairs. For
				// example, [0 840 960 240] adds (0, 840) and then (960, 240).
				if (ByteRange.Count % 2L != 0L)
				{
					throw new EElPDFDocumentError(721186, "Invalid signature information");
				}
				for (i = 0; i < ByteRange.Count; i += 2)
				{
					ByteRangeArr = new TElPDFObject[] {ByteRange[i + 0], ByteRange[i + 1]};
					if (!(ByteRangeArr[0] is TElPDFReal) || !(ByteRangeArr[1] is TElPDFReal))
					{
						throw new EElPDFDocumentError(721186, "Invalid signature information");
					}
					Entry.AddByteRange((int)((ByteRangeArr[0] as TElPDFReal).IntValue), (int)((ByteRangeArr[1] as TElPDFReal).IntValue));
				}
				// The handler is chosen by Filter and SubFilter. A lookup exception is swallowed
				// unless DefaultExceptionHandler asks for a rethrow, and the handler is then null.
				// A handler that is found is also appended to FActivatedSecurityHandlers.
				if (FActivateSecurityHandlers)
				{
					try
					{
						HandlerSec = __Global.GetSignatureSecurityHandler(Filter, SubFilter);
						if (HandlerSec != null)
						{
							FActivatedSecurityHandlers.Add(HandlerSec);
						}
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						HandlerSec = null;
					}
					Entry.Handler = HandlerSec;
					if (HandlerSec != null)
					{
						// The handler is linked to this document before it reads properties. Base
						// properties load before custom ones, and errors there are filtered the
						// same way, leaving the handler assigned to Entry.
						HandlerSec.FDocument = this;
						try
						{
							HandlerSec.LoadBaseSignatureProps(Dictionary, SigType);
							HandlerSec.LoadCustomSignatureProps(Dictionary, SigType);
						}
						catch (Exception E)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(E))
							{
								throw;
							}
						}
					}
				}
				else
				{
					Entry.Handler = null;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref Type);
				SBUtils.__Global.ReleaseString(ref Filter);
				SBUtils.__Global.ReleaseString(ref SubFilter);
				SBUtils.__Global.ReleaseArray(ref Contents);
				SBUtils.__Global.ReleaseArray(ref Name);
				SBUtils.__Global.ReleaseArray(ref SignTime);
				SBUtils.__Global.ReleaseArray(ref SignLocation);
				SBUtils.__Global.ReleaseArray(ref SignReason);
				SBUtils.__Global.ReleaseArray(ref SignContactInfo);
				SBUtils.__Global.ReleaseArray(ref Cert);
			}
		}

		/// <summary>
		/// Rebuilds FDocumentRequirements from the document's requirements array, returning with
		/// the list cleared when there is none. Each entry that resolves to a dictionary with a
		/// non-empty S name becomes a requirement. Each dictionary in its RH array becomes a
		/// handler carrying that dictionary's S name and decoded Script string. Entries without S,
		/// and their handlers, are skipped.
		/// </summary>
		protected internal void ExtractRequirementsInformation()
		{
			TElPDFArray ReqArray = default(TElPDFArray);
			TElPDFObject Obj = default(TElPDFObject);
			TElPDFRequirement req = default(TElPDFRequirement);
			TElPDFRequirementHandler reqHandler = default(TElPDFRequirementHandler);
			String str = null;
			TElPDFArray reqh = default(TElPDFArray);
			int i = 0;
			int j = 0;

			ClearDocumentRequirements();
			ReqArray = GetDocumentRequirementsArray();
			if (ReqArray == null)
			{
				return;
			}
			
			try
			{
				for (i = 0; i < ReqArray.Count; i++)
				{
					Obj = ReqArray[i];
					if (Obj is TElPDFRef && ((TElPDFRef)Obj).Obj != null)
					{
						Obj = ((TElPDFRef)Obj).Obj.Obj;
					}
					if (Obj is TElPDFDictionary)
					{
						str = SBPDFCore.__Global.GetNameObjectFromDictionary(Obj as TElPDFDictionary, "S", "", false);
						if (str != null && str.Length > 0)
						{
							req = new TElPDFRequirement();
							req.FReqType = str;
							FDocumentRequirements.Add(req);
							reqh = SBPDFCore.__Global.GetArrayObjectFromDictionary(Obj as TElPDFDictionary, "RH", false);
							if (reqh != null)
							{
								for (j = 0; j < reqh.Count; j++)
								{
									// Obj is reused for the handler here, and the outer loop
									// reloads it from ReqArray on each pass.
									Obj = reqh[j];
									if (Obj is TElPDFRef && ((TElPDFRef)Obj).Obj != null)
									{
										Obj = ((TElPDFRef)Obj).Obj.Obj;
									}
									if (Obj is TElPDFDictionary)
									{
										reqHandler = new TElPDFRequirementHandler();
										reqHandler.FHandlerType = SBPDFCore.__Global.GetNameObjectFromDictionary(Obj as TElPDFDictionary, "S", "", false);
										reqHandler.FScriptName = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(Obj as TElPDFDictionary, "Script", false));
										req.FReqHandlers.Add(reqHandler);
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref str);
			}
		}

		/// <summary>
		/// Rebuilds FPageInfos, leaving it empty when there is no catalog or Pages does not resolve
		/// to a dictionary. The page tree is first flattened into the leaf dictionaries in Kids, in
		/// order. Each leaf then gets its boxes and rotation, searched upward through its
		/// ancestors.
		/// </summary>
		protected internal void ExtractPagesInformation()
		{
			TElPDFDictionary Catalog = default(TElPDFDictionary);
			TElPDFObject Obj = default(TElPDFObject);
			TElPDFObject Kid = default(TElPDFObject);
			int i = 0;
			int j = 0;
			int InsertPos = 0;
			ArrayList Kids = null;
			TElPDFDictionary PgObj = default(TElPDFDictionary);
			TElPDFPageInfo pgInfo = default(TElPDFPageInfo);
			TElPDFArray MediaBox = default(TElPDFArray);
			TElPDFArray CropBox = default(TElPDFArray);
			int Rotate = 0;
			String Type = null;

			ClearPageInfos();
			Catalog = GetDocumentCatalog();
			if (Catalog == null)
			{
				return;
			}
			
            Obj = Catalog.GetItemByName("Pages");
			if (Obj is TElPDFRef && ((TElPDFRef)Obj).Obj != null)
			{
				Obj = ((TElPDFRef)Obj).Obj.Obj;
			}
			
            if (!(Obj is TElPDFDictionary))
			{
				return;
			}
			
            Kids = new ArrayList();

			try
			{
				Kids.Add(Obj);
				i = 0;
				// A Pages node is replaced in place by its dictionary children, and i is not
				// advanced, so those children are examined next. Leaves end up in reading order. A
				// node with no Type is treated as Pages because of the default. A Pages node met
				// again after its expansion, such as one listing itself, is dropped without its kids.
				ArrayList Expanded = new ArrayList();
				while (i < Kids.Count)
				{
					PgObj = Kids[i] as TElPDFDictionary;
					Type = SBPDFCore.__Global.GetNameObjectFromDictionary(PgObj, "Type", "Pages", false);
					if (SBUtils.__Global.CompareStr(Type, "Pages") == 0)
					{
						Obj = SBPDFCore.__Global.GetArrayObjectFromDictionary(PgObj, "Kids", false);
						if (Obj is TElPDFArray && Expanded.IndexOf(PgObj) < 0)
						{
							Expanded.Add(PgObj);
							InsertPos = i + 1;
							for (j = 0; j < (Obj as TElPDFArray).Count; j++)
							{
								Kid = (Obj as TElPDFArray)[j];
								if (Kid is TElPDFRef && ((TElPDFRef)Kid).Obj != null)
								{
									Kid = ((TElPDFRef)Kid).Obj.Obj;
								}
								if (Kid is TElPDFDictionary)
								{
									Kids.Insert(InsertPos, Kid);
									InsertPos++;
								}
							}
						}
						Kids.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
				
				// Each node visited overwrites MediaBox, CropBox and Rotate, so the values kept
				// come from the first node that has a MediaBox, or from the last node reached. The
				// walk follows Parent only from nodes typed Page or Pages, resolving a reference
				// on the next pass. It stops at an untyped node, a missing Parent or an unresolved
				// reference.
				int tempVar_UsageRights92 = Kids.Count - 1;
				for (i = 0; i <= tempVar_UsageRights92; i++)
				{
					pgInfo = new TElPDFPageInfo();
					pgInfo.FPageObj = Kids[i] as TElPDFDictionary;
					Obj = Kids[i] as TElPDFObject;
					MediaBox = null;
					CropBox = null;
					Rotate = 0;
					while (true)
					{
						if (Obj == null)
						{
							break;
						}
						if (Obj is TElPDFDictionary)
						{
							Type = SBPDFCore.__Global.GetNameObjectFromDictionary(Obj as TElPDFDictionary, "Type", "", false);
							MediaBox = SBPDFCore.__Global.GetArrayObjectFromDictionary(Obj as TElPDFDictionary, "MediaBox", false);
							CropBox = SBPDFCore.__Global.GetArrayObjectFromDictionary(Obj as TElPDFDictionary, "CropBox", false);
							Rotate = SBPDFCore.__Global.GetIntObjectFromDictionary(Obj as TElPDFDictionary, "Rotate", 0, false);
							if (MediaBox != null)
							{
								break;
							}
							if (SBUtils.__Global.CompareStr(Type, "Page") == 0 || SBUtils.__Global.CompareStr(Type, "Pages") == 0)
							{
								Obj = (Obj as TElPDFDictionary).GetItemByName("Parent");
							}
							else
							{
								break;
							}
						}
						else
						{
							if (Obj is TElPDFRef && ((TElPDFRef)Obj).Obj != null)
							{
								Obj = ((TElPDFRef)Obj).Obj.Obj;
							}
							else
							{
								break;
							}
						}
					}
					// Width and height are absolute differences of the integer parts; for example,
					// MediaBox [0 0 612 792] gives 612 by 792. FRotate is set only together with a
					// valid four-number MediaBox.
					if (MediaBox != null && MediaBox.Count == 4L)
					{
						if (MediaBox[0] is TElPDFReal && MediaBox[1] is TElPDFReal &&
							MediaBox[2] is TElPDFReal && MediaBox[3] is TElPDFReal)
						{
							pgInfo.FMediaLLX = ((MediaBox[0] as TElPDFReal)).RealValue;
							pgInfo.FMediaLLY = ((MediaBox[1] as TElPDFReal)).RealValue;
							pgInfo.FMediaURX = ((MediaBox[2] as TElPDFReal)).RealValue;
							pgInfo.FMediaURY = ((MediaBox[3] as TElPDFReal)).RealValue;
							pgInfo.FWidth = (int)(Math.Abs((MediaBox[2] as TElPDFReal).IntValue - (MediaBox[0] as TElPDFReal).IntValue));
							pgInfo.FHeight = (int)(Math.Abs((MediaBox[3] as TElPDFReal).IntValue - (MediaBox[1] as TElPDFReal).IntValue));
							pgInfo.FRotate = Rotate;
						}
					}
					// The crop box is stored only when it has exactly four numbers; otherwise the
					// crop fields keep their defaults.
					if (CropBox != null && CropBox.Count == 4L)
					{
						if (CropBox[0] is TElPDFReal && CropBox[1] is TElPDFReal &&
							(CropBox[2] is TElPDFReal && CropBox[3] is TElPDFReal))
						{
							pgInfo.FCropLLX = ((CropBox[0] as TElPDFReal)).RealValue;
							pgInfo.FCropLLY = ((CropBox[1] as TElPDFReal)).RealValue;
							pgInfo.FCropURX = ((CropBox[2] as TElPDFReal)).RealValue;
							pgInfo.FCropURY = ((CropBox[3] as TElPDFReal)).RealValue;
						}
					}
					FPageInfos.Add(pgInfo);
				}
			}
			finally
			{
				// Kids is freed even when extraction throws.
				object KidsObj = Kids;
				SBUtils.__Global.FreeAndNil(ref KidsObj);
				Kids = (ArrayList)KidsObj;
				SBUtils.__Global.ReleaseString(ref Type);
			}
		}

		/// <summary>
		/// Requires an unencrypted document and an FHandler that reports itself as an encryption
		/// handler. Every string and stream is encrypted through EncryptCallback. The encryption
		/// dictionary then becomes a new indirect object that the trailer's Encrypt entry points
		/// to.
		/// </summary>
		protected internal void InternalEncrypt()
		{
			TElPDFDictionary Dict = default(TElPDFDictionary);
			TElPDFIndirect Ind = default(TElPDFIndirect);
			TElPDFRef Ref = default(TElPDFRef);

			if (Encrypted)
			{
				throw new EElPDFDocumentError(721168, "Cannot encrypt encrypted document");
			}
			if (FHandler == null || !FHandler.IsEncryptionHandler())
			{
				throw new EElPDFDocumentError(721154, "Security handler not found");
			}
			RefreshAttachedFiles();
			FHandler.InitializeEncryption(FPDFFile);
			EnumerateStringsAndStreams(new TSBPDFCallbackFunc(EncryptCallback), true, true, 0, false, null, false);
			Dict = new TElPDFDictionary(FPDFFile);
			Dict.Between = (byte[])SBConstants.__Global.CRLFByteArray;
			Dict.After = (byte[])SBConstants.__Global.CRLFByteArray;
			SaveEncryptionInformation(Dict);
			Ind = new TElPDFIndirect(FPDFFile);
			Ind.Obj = Dict;
			// For example, FLastObjectNum 40 gives object 41 0, a trailer reference 41 0 R, an
			// object count of 42, and FLastObjectNum 41 afterwards.
			Ind.ObjNumber = FLastObjectNum + 1;
			Ind.GenNumber = 0;
			FPDFFile.Add(Ind);
			Ref = new TElPDFRef(FPDFFile);
			Ref.Between = SBUtils.__Global.BytesOfString(" ");
			Ref.SetNumbers(FLastObjectNum + 1, 0);
			FPDFFile.Trailer.Render = true;
			FPDFFile.Trailer.Add(SBUtils.__Global.BytesOfString("Encrypt"), Ref);
			SetObjectCount(FLastObjectNum + 2);
			FLastObjectNum++;
		}

		/// <summary>
		/// Does nothing without a handler; the handler writes its custom properties before the base
		/// ones into the rendered dictionary.
		/// </summary>
		protected internal void SaveEncryptionInformation(TElPDFDictionary Dictionary)
		{
			if (FHandler == null)
			{
				return;
			}
			Dictionary.Render = true;
			Dictionary.Between = (byte[])SBConstants.__Global.CRLFByteArray;
			FHandler.SaveCustomEncryptionProps(Dictionary);
			FHandler.SaveBaseEncryptionProps(Dictionary);
		}

		protected internal void EncodeFilterStack(TElStringList Filters, TElPDFObject Obj)
		{
			;
		}

		/// <summary>
		/// Decodes a stream's data through each filter named in Filters, in list order, with each
		/// filter's output feeding the next. A non-stream object raises error 721183. The decoded
		/// bytes replace the stream's data only after every filter succeeds.
		/// </summary>
		protected internal void DecodeFilterStack(TElStringList Filters, TElPDFObject Obj)
		{
			TElPDFEncodingHandler Handler = default(TElPDFEncodingHandler);
			byte[] TempArray = null;
			byte[] SizeArray = null;
			ArrayList Handlers = default(ArrayList);
			int i = 0;
			int DecodedSize = default(int);
			byte[] Arr2 = default(byte[]);
			int Offset = 0;

			try
			{
				if (Obj is TElPDFStream)
				{
					Arr2 = (Obj as TElPDFStream).Stream;
					Handlers = new ArrayList();
					
					try
					{
	                    for (i = 0; i <= Filters.Count - 1; i++)
	                    {
	                        // Each filter's handler reads its settings from the stream's
	                        // dictionary before decoding starts.
	                        Handler = __Global.GetEncodingHandler(Filters.get_Strings(i));
							Handler.LoadCustomEncodingProps((Obj as TElPDFStream).Dict);
							Handler.BeginDecode();
							DecodedSize = 0;
							SizeArray = SBUtils.__Global.EmptyArray();
							// A first DecodeBlock call with an empty buffer only reports the
							// needed size in DecodedSize; the second call fills a buffer of that
							// size, and failure there raises internal error 720897.
							Handler.DecodeBlock(Arr2, 0, Arr2 != null ? Arr2.Length : 0, ref SizeArray, 0, ref DecodedSize);
							SBUtils.__Global.SetLength(ref TempArray, DecodedSize);
							if (!Handler.DecodeBlock(Arr2, 0, Arr2 != null ? Arr2.Length : 0, ref TempArray, 0, ref DecodedSize))
							{
								throw new EElPDFDocumentError(720897, "Internal error {0}", "ElPDFDocument.DecodeFilterStack.1");
							}
							SBUtils.__Global.SetLength(ref Arr2, DecodedSize);
							SBUtils.__Global.SBMove(TempArray, 0, Arr2, 0, DecodedSize);
							// EndDecode output is appended after the block output using the same
							// two-call sizing. For example, 100 block bytes and 4 end bytes give a
							// 104-byte result.
							Offset = DecodedSize;
							DecodedSize = 0;
							SizeArray = SBUtils.__Global.EmptyArray();
							Handler.EndDecode(ref SizeArray, 0, ref DecodedSize);
							SBUtils.__Global.SetLength(ref TempArray, DecodedSize);
							if (!Handler.EndDecode(ref TempArray, 0, ref DecodedSize))
							{
								throw new EElPDFDocumentError(720897, "Internal error {0}", "ElPDFDocument.DecodeFilterStack.2");
							}
							SBUtils.__Global.SetLength(ref Arr2, Offset + DecodedSize);
							SBUtils.__Global.SBMove(TempArray, 0, Arr2, Offset, DecodedSize);
						}
						
						(Obj as TElPDFStream).Stream = Arr2;
					}
					finally
					{
						
	                    for (i = 0; i <= Handlers.Count - 1; i++)
	                    {
							(Handlers[i] as TElPDFEncodingHandler).Free();
							Handlers[i] = null;
						}
						object HandlersObj = Handlers;
						SBUtils.__Global.FreeAndNil(ref HandlersObj);
						Handlers = (ArrayList)HandlersObj;
					}
				}
				else
				{
					throw new EElPDFDocumentError(721183, "Cannot decode object {0}", Obj.GetType().Name);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref TempArray);
				SBUtils.__Global.ReleaseArray(ref SizeArray);
			}
		}

		/// <summary>
		/// FPDFFile is cleared and reparsed from Stream, with progress forwarded to
		/// HandlePDFFileProgress only while Load runs. For an encrypted file with object streams,
		/// security is read and Decrypt runs before file information is extracted, and
		/// FOnDecryptionInfoNeeded fires in between. Otherwise, file information is extracted
		/// before security information.
		/// </summary>
		protected internal void LoadFromStream(Stream Stream, int Count = 0)
		{
			FPDFFile.Clear(true);
			FPDFFile.Stream = Stream;
			FPDFFile.OnProgress += new TSBPDFProgressEvent(HandlePDFFileProgress);
			try
			{
				FPDFFile.Load();
			}
			finally
			{
				FPDFFile.FOnProgress = null;
			}
			if (FPDFFile.Encrypted && FPDFFile.ContainsObjectStreams)
			{
				ExtractSecurityInformation(true);
				if (FOnDecryptionInfoNeeded != null)
				{
					FOnDecryptionInfoNeeded(this);
				}
				Decrypt();
				ExtractFileInformation();
			}
			else
			{
				ExtractFileInformation();
				ExtractSecurityInformation(true);
			}
		}

		/// <summary>
		/// Called for each object during enumeration. Strings and streams are encrypted with
		/// FHandler, and their owning indirect object is passed to XrefAdd. The callback returns
		/// false for any other object type, or when there is no handler.
		/// </summary>
		protected internal bool EncryptCallback(TElPDFObject Obj)
		{
			bool Result = true;
			TElPDFObject ParentInd = default(TElPDFObject);
			if (Obj is TElPDFStream)
			{
				if (FHandler != null)
				{
					FHandler.EncryptObject(Obj);
					ParentInd = (Obj as TElPDFStream).Parent;
					
					if (ParentInd is TElPDFIndirect)
					{
						(ParentInd as TElPDFIndirect).XrefAdd();
					}
				}
				else
				{
					Result = false;
				}
			}
			else if (Obj is TElPDFString)
			{
				if (FHandler != null)
				{
					FHandler.EncryptObject(Obj);
					
					ParentInd = (Obj as TElPDFString).Parent;
					
					if ((ParentInd is TElPDFIndirect))
					{
						(ParentInd as TElPDFIndirect).XrefAdd();
					}
				}
				else
				{
					Result = false;
				}
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Mirrors EncryptCallback using DecryptObject, except that XrefAdd is skipped while
		/// FDecryptionMode is 2.
		/// </summary>
		protected internal bool DecryptCallback(TElPDFObject Obj)
		{
			bool Result = true;
			TElPDFObject ParentInd = default(TElPDFObject);
			if (Obj is TElPDFStream)
			{
				if (FHandler != null)
				{
					FHandler.DecryptObject(Obj);
					
					ParentInd = (Obj as TElPDFStream).Parent;

					if (ParentInd is TElPDFIndirect && FDecryptionMode != 2)
					{
						(ParentInd as TElPDFIndirect).XrefAdd();
					}
				}
				else
				{
					Result = false;
				}
			}
			else if (Obj is TElPDFString)
			{
				if (FHandler != null)
				{
					FHandler.DecryptObject(Obj);
					
					ParentInd = (Obj as TElPDFString).Parent;


					if ((ParentInd is TElPDFIndirect) && FDecryptionMode != 2)
					{
						(ParentInd as TElPDFIndirect).XrefAdd();
					}
				}
				else
				{
					Result = false;
				}
			}
			else
			{
				Result = false;
			}
			return Result;
		}
	}
}
