/*
 * Low-level helpers of the PDF document component for adding new objects, walking the object tree,
 * collecting signature data and resetting per-document state. CreateIndirectObject and
 * CreateReference together add a numbered object to FPDFFile and give a reference to it.
 * NormalizeDocumentForMDP uses that pair to give the AcroForm DR entry and the Legal dictionary
 * their own indirect objects. GetSignatureContentsObj gathers signature Contents strings and their
 * DigestValue strings: it walks the catalog when the document is not encrypted and scans every
 * top-level object when it is. Reset closes the document and empties the per-document lists
 * through the Clear helpers, and ExtractRevocationInfoFromDSS refills a revocation container from
 * the catalog's DSS dictionary.
 */
using System;
using System.IO;
using SBUtils;
using SBX509;
using SBPDFCore;

namespace SBPDF
{
	//Component TElPDFDocument
	public partial class TElPDFDocument : TSBControlBase
	{

		#region Methods
		/// <summary>
		/// Appends Obj to FPDFFile as a new indirect object numbered one above FLastObjectNum, with
		/// generation 0, registers it through XrefAdd and returns the wrapper. ObjNum and GenNum
		/// receive the numbers so the caller can pass them to CreateReference. Example: with
		/// FLastObjectNum at 10 the object becomes 11 0, SetObjectCount receives 12 and
		/// FLastObjectNum ends at 11.
		/// </summary>
		protected internal SBPDFCore.TElPDFIndirect CreateIndirectObject(SBPDFCore.TElPDFObject Obj, ref int ObjNum, ref int GenNum)
		{
			SBPDFCore.TElPDFIndirect Result = default(SBPDFCore.TElPDFIndirect);
			// An object with no trailing bytes gets the file's newline as its After bytes.
			if (Obj.After == null || Obj.After.Length == 0)
			{
				Obj.After = SBUtils.__Global.BytesOfString(FPDFFile.NewLine);
			}
			Result = new SBPDFCore.TElPDFIndirect(FPDFFile);
			Result.Obj = Obj;
			Result.ObjNumber = FLastObjectNum + 1;
			Result.GenNumber = 0;
			ObjNum = Result.ObjNumber;
			GenNum = Result.GenNumber;
			FPDFFile.Add(Result);
			Result.XrefAdd();
			// The count passed is one above the new number because it is computed before
			// FLastObjectNum is advanced; swapping these two lines would pass a count two above
			// it.
			SetObjectCount(FLastObjectNum + 2);
			FLastObjectNum++;
			return Result;
		}

		/// <summary>
		/// Builds a reference to an existing object and generation number; the single-space Between
		/// bytes are set on it before SetNumbers.
		/// </summary>
		protected internal SBPDFCore.TElPDFRef CreateReference(int ObjNum, int GenNum)
		{
			SBPDFCore.TElPDFRef Result = new SBPDFCore.TElPDFRef(FPDFFile);
			Result.Between = SBUtils.__Global.BytesOfString(" ");
			Result.SetNumbers(ObjNum, GenNum);
			return Result;
		}

		/// <summary>
		/// Flattens a node and all its Kids descendants into one list that starts with the node
		/// itself. Returns null when RootObj, after resolving a loaded reference, is not a
		/// dictionary. Only dictionaries are collected; a Kids entry that is an unloaded reference
		/// stays a reference and is skipped.
		/// </summary>
		protected internal System.Collections.ArrayList ExpandKids(SBPDFCore.TElPDFObject RootObj)
		{
			SBPDFCore.TElPDFObject Item = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFObject KidObj = default(SBPDFCore.TElPDFObject);
			int i = 0;
			int j = 0;
			int k = 0;
			System.Collections.ArrayList Result = default(System.Collections.ArrayList);
			// A reference whose target is not loaded (Obj null) is kept as is, then fails the
			// dictionary test, so the result is null.
			if (RootObj is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(RootObj)).Obj != null)
				RootObj = ((SBPDFCore.TElPDFRef)(RootObj)).Obj.Obj;
			if (!(RootObj is SBPDFCore.TElPDFDictionary))
				return Result;
			Result = new System.Collections.ArrayList();
			try
			{
				Result.Add(RootObj);
				i = 0;
				while (i < Result.Count)
				{
					Item = ((SBPDFCore.TElPDFDictionary)(Result[i])).GetItemByName("Kids");
					if (Item is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Item)).Obj != null)
						Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
					if (Item is SBPDFCore.TElPDFArray)
					{
						// Kids go right after the current item in array order, so the outer loop
						// visits the first kid before its siblings and the list ends in pre-order.
						// Example: root R with kids A and B, where A has kid C: [R] becomes
						// [R,A,B] at i=0, then [R,A,C,B] at i=1.
						k = i;
						for (j = 0; j <= ((SBPDFCore.TElPDFArray)(Item)).Count - 1; j++)
						{
							KidObj = ((SBPDFCore.TElPDFArray)(Item))[j];
							if (KidObj is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(KidObj)).Obj != null)
								KidObj = ((SBPDFCore.TElPDFRef)(KidObj)).Obj.Obj;
							// IndexOf skips dictionaries already in the list, so a kid that
							// appears twice or a cycle in the tree cannot make the loop run
							// forever. k counts only the kids inserted, so a skipped entry
							// leaves no gap.
							if (KidObj is SBPDFCore.TElPDFDictionary && Result.IndexOf(KidObj) < 0)
								Result.Insert(++k, KidObj);
						}
					}
					i++;
				}
			}
			catch (System.Exception)
			{
				{
					// On any failure the partly built list is freed and the exception rethrown, so
					// callers get either the full list or nothing.
					object __o = Result;
					SBUtils.__Global.FreeAndNil(ref __o);
					Result = (System.Collections.ArrayList)__o;
				}
				throw;
			}
			return Result;
		}

		/// <summary>
		/// Refills List with the Contents strings of signature dictionaries, then appends the
		/// DigestValue strings found under their Reference arrays. Nothing is added when no
		/// signature dictionary is found.
		/// </summary>
		protected internal void GetSignatureContentsObj(System.Collections.ArrayList List)
		{
			SBPDFCore.TElPDFObject Obj = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFObject V = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFObject Root = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFObject Item = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFArray JF = default(SBPDFCore.TElPDFArray);
			System.Collections.ArrayList Fields = default(System.Collections.ArrayList);
			System.Collections.ArrayList Refs = default(System.Collections.ArrayList);
			string TypeVal = null;
			int i = 0;
			int j = 0;
			// List is cleared first so entries from an earlier call never mix with this one.
			List.Clear();
			if (!FEncrypted)
			{
				// The usage-rights entry Perms/UR3 is looked up before the form fields, so its
				// Contents string comes first in the list.
				Root = FPDFFile.Trailer.GetItemByName("Root");
				if (Root != null && Root is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Root)).Obj.Obj is SBPDFCore.TElPDFDictionary)
				{
					Obj = ((SBPDFCore.TElPDFDictionary)(((SBPDFCore.TElPDFRef)(Root)).Obj.Obj)).GetItemByName("Perms");
					if (Obj is SBPDFCore.TElPDFRef)
					{
						Obj = ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj;
					}
					if (Obj != null && Obj is SBPDFCore.TElPDFDictionary)
					{
						Obj = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("UR3");
						if (Obj is SBPDFCore.TElPDFRef)
						{
							Obj = ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj;
						}
						if (Obj is SBPDFCore.TElPDFDictionary)
						{
							Obj = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("Contents");
							if (Obj is SBPDFCore.TElPDFString)
								List.Add(Obj);
						}
					}
					Obj = ((SBPDFCore.TElPDFDictionary)(((SBPDFCore.TElPDFRef)(Root)).Obj.Obj)).GetItemByName("AcroForm");
					if (Obj is SBPDFCore.TElPDFRef)
					{
						Obj = ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj;
					}
					if (Obj != null && Obj is SBPDFCore.TElPDFDictionary)
					{
						Obj = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("Fields");
						// Fields is dereferenced only when the reference points to an array; a
						// direct array reaches the next test unchanged.
						if (Obj != null && Obj is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj is SBPDFCore.TElPDFArray)
						{
							Obj = ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj;
						}
						if (Obj != null && Obj is SBPDFCore.TElPDFArray)
						{
							JF = (SBPDFCore.TElPDFArray)(Obj);
							// Top-level field entries that resolve to dictionaries are gathered,
							// and ExpandFieldKids runs on that list before the signature test.
							Fields = new System.Collections.ArrayList();
							try
							{
								for (i = 0; i <= JF.Count - 1; i++)
								{
									if (JF[i] is SBPDFCore.TElPDFRef)
									{
										Obj = ((SBPDFCore.TElPDFRef)(JF[i])).Obj.Obj;
									}
									else
									{
										Obj = JF[i];
									}
									if (Obj is SBPDFCore.TElPDFDictionary)
									{
										Fields.Add(Obj);
									}
								}
								ExpandFieldKids(Fields);
								for (i = 0; i <= Fields.Count - 1; i++)
								{
									Obj = Fields[i] as SBPDFCore.TElPDFObject;
									if (Obj is SBPDFCore.TElPDFRef)
									{
										Obj = ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj;
									}
									if (Obj is SBPDFCore.TElPDFDictionary)
									{
										Item = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("FT");
										// The field type is compared in lower case, so Sig, sig
										// and SIG all match; only a V dictionary holding a string
										// Contents adds an entry.
										if (Item is SBPDFCore.TElPDFName && SBStrUtils.__Global.StringToLowerInvariant(((SBPDFCore.TElPDFName)(Item)).Name) == "sig")
										{
											V = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("V");
											if (V is SBPDFCore.TElPDFRef)
											{
												V = ((SBPDFCore.TElPDFRef)(V)).Obj.Obj;
											}
											if (V is SBPDFCore.TElPDFDictionary)
											{
												V = ((SBPDFCore.TElPDFDictionary)(V)).GetItemByName("Contents");
												if (V is SBPDFCore.TElPDFString)
													List.Add(V);
											}
										}
									}
								}
							}
							finally
							{
								{
									object __o = Fields;
									SBUtils.__Global.FreeAndNil(ref __o);
									Fields = (System.Collections.ArrayList)__o;
								}
							}
						}
					}
				}
			}
			else
			{
				// Encrypted branch: instead of walking from the catalog, every top-level object in
				// FPDFFile.Root is inspected in turn.
				try
				{
					for (i = 0; i <= FPDFFile.Root.Count - 1; i++)
					{
						Obj = FPDFFile.Root[i];
						if (Obj is SBPDFCore.TElPDFRef)
						{
							// A reference that throws while resolving is treated as null unless
							// DefaultExceptionHandler asks for a rethrow, so one bad object does
							// not stop the scan.
							try
							{
								if (((SBPDFCore.TElPDFRef)(Obj)).Obj != null)
								{
									Obj = ((SBPDFCore.TElPDFRef)(Obj)).Obj.Obj;
								}
								else
								{
									Obj = null;
								}
							}
							catch (System.Exception E)
							{
								if (SBUtils.__Global.DefaultExceptionHandler(E))
									throw;
								Obj = null;
							}
						}
						else
							if (Obj is SBPDFCore.TElPDFIndirect)
							{
								Obj = ((SBPDFCore.TElPDFIndirect)(Obj)).Obj;
							}
						if (Obj is SBPDFCore.TElPDFDictionary)
						{
							// Type is read first; FT is used only when Type is missing or empty.
							TypeVal = SBPDFCore.__Global.GetNameObjectFromDictionary((SBPDFCore.TElPDFDictionary)(Obj), "Type", "", false);
							if (string.IsNullOrEmpty(TypeVal))
							{
								TypeVal = SBPDFCore.__Global.GetNameObjectFromDictionary((SBPDFCore.TElPDFDictionary)(Obj), "FT", "", false);
							}
							// For the catalog the scan moves on to its Perms dictionary and clears
							// TypeVal so that the UR3 lookup below runs on it; a catalog without a
							// Perms dictionary is skipped.
							if (SBUtils.__Global.CompareStr(TypeVal, "Catalog") == 0)
							{
								Obj = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("Perms");
								if (!(Obj is SBPDFCore.TElPDFDictionary))
									continue;
								TypeVal = "";
							}
							if (string.IsNullOrEmpty(TypeVal))
							{
								// A dictionary with neither Type nor FT (Perms included) that
								// holds UR3 is replaced by UR3, whose own Type decides the test
								// below; a UR3 that is not a dictionary skips the object.
								Item = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("UR3");
								if (Item != null)
								{
									if (!(Item is SBPDFCore.TElPDFDictionary))
										continue;
									Obj = Item;
									TypeVal = SBPDFCore.__Global.GetNameObjectFromDictionary((SBPDFCore.TElPDFDictionary)(Obj), "Type", "", false);
								}
							}
							// A dictionary counts as a signature when its name is Sig or
							// DocTimeStamp, or when it has both SubFilter and ByteRange; its
							// Contents is added only if it is a string.
							if (SBUtils.__Global.CompareStr(TypeVal, "Sig") == 0 || SBUtils.__Global.CompareStr(TypeVal, "DocTimeStamp") == 0 || (((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("SubFilter") != null && ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("ByteRange") != null))
							{
								Obj = ((SBPDFCore.TElPDFDictionary)(Obj)).GetItemByName("Contents");
								if (Obj is SBPDFCore.TElPDFString)
									List.Add(Obj);
							}
						}
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref TypeVal);
				}
			}
			// Second pass: for each collected Contents string, the Reference array of its parent
			// dictionary is read, and the DigestValue string of each referenced dictionary is
			// gathered.
			Refs = new System.Collections.ArrayList();
			try
			{
				for (i = 0; i <= List.Count - 1; i++)
				{
					if (List[i] is SBPDFCore.TElPDFString)
					{
						Item = ((SBPDFCore.TElPDFString)(List[i])).Parent;
						if (Item is SBPDFCore.TElPDFDictionary)
						{
							Item = SBPDFCore.__Global.GetArrayObjectFromDictionary((SBPDFCore.TElPDFDictionary)(Item), "Reference", false);
							if (Item is SBPDFCore.TElPDFArray)
							{
								JF = (SBPDFCore.TElPDFArray)(Item);
								for (j = 0; j <= JF.Count - 1; j++)
								{
									Item = JF[j];
									if (Item is SBPDFCore.TElPDFRef)
									{
										Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
									}
									if (Item is SBPDFCore.TElPDFDictionary)
									{
										Obj = ((SBPDFCore.TElPDFDictionary)(Item)).GetItemByName("DigestValue");
										if (Obj is SBPDFCore.TElPDFString)
											Refs.Add(Obj);
									}
								}
							}
						}
					}
				}
				// The DigestValue strings are held in Refs and appended only after the scan, so
				// the loop above covers only the Contents entries. The final list holds all
				// Contents strings followed by all DigestValue strings.
				for (i = 0; i <= Refs.Count - 1; i++)
					List.Add(Refs[i]);
			}
			finally
			{
				{
					object __o = Refs;
					SBUtils.__Global.FreeAndNil(ref __o);
					Refs = (System.Collections.ArrayList)__o;
				}
			}
		}

		/// <summary>
		/// Returns true to go on. The handler sets its ref flag to cancel and the flag is inverted
		/// here, so a missing handler or an untouched flag gives true.
		/// </summary>
		protected internal bool DoProgress(int Percent)
		{
			bool Result = false;
			if (FOnProgress != null)
				FOnProgress(this, Percent, ref Result);
			return !Result;
		}

		protected internal System.IO.Stream CreateTemporaryStream()
		{
			// Both fields are reset before the handler runs, so a handler that supplies nothing
			// leaves FTempStream null and the fallback below is taken.
			FDestroyTempStream = false;
			FTempStream = null;
			if (FOnCreateTemporaryStream != null)
				FOnCreateTemporaryStream(this, ref FTempStream, ref FDestroyTempStream);
			if (FTempStream == null)
			{
				// The fallback MemoryStream is marked as owned through FDestroyTempStream; a
				// stream supplied by the handler keeps the ownership flag the handler returned.
				FTempStream = new System.IO.MemoryStream();
				FDestroyTempStream = true;
			}
			return FTempStream;
		}

		protected internal void ClearDocumentRequirements()
		{
			int i;
			// Each requirement is freed and its slot nulled before the list is emptied.
			// ClearPageInfos, ClearEmptySignatureFields, ClearRemovedSignatures and
			// ClearAttachedFiles follow the same pattern.
			for (i = 0; i <= FDocumentRequirements.Count - 1; i++)
			{
				((TElPDFRequirement)(FDocumentRequirements[i])).Free();
				FDocumentRequirements[i] = null;
			}
			FDocumentRequirements.Clear();
		}

		protected internal void ClearPageInfos()
		{
			int i;
			for (i = 0; i <= FPageInfos.Count - 1; i++)
			{
				((TElPDFPageInfo)(FPageInfos[i])).Free();
				FPageInfos[i] = null;
			}
			FPageInfos.Clear();
		}

		protected internal void ClearEmptySignatureFields()
		{
			int i;
			for (i = 0; i <= FEmptySigFields.Count - 1; i++)
			{
				((TElPDFSignatureInfo)(FEmptySigFields[i])).Free();
				FEmptySigFields[i] = null;
			}
			FEmptySigFields.Clear();
		}

		protected internal void ClearActivatedSecurityHandlers()
		{
			int i;
			TElPDFSecurityHandler SH = default(TElPDFSecurityHandler);
			// Handlers are freed, and FHandler cleared, only when the document owns them.
			// Otherwise the list is just emptied and the handler objects are left alive.
			if (FOwnActivatedSecurityHandlers)
			{
				FHandler = null;
				for (i = 0; i <= FActivatedSecurityHandlers.Count - 1; i++)
				{
					SH = ((TElPDFSecurityHandler)(FActivatedSecurityHandlers[i]));
					FActivatedSecurityHandlers[i] = null;
					{
						object __o = SH;
						SBUtils.__Global.FreeAndNil(ref __o);
						SH = (TElPDFSecurityHandler)__o;
					}
				}
			}
			FActivatedSecurityHandlers.Clear();
		}

		protected internal void Reset()
		{
			// Close runs first, then signature lists, counters and flags go back to their start
			// values. With FLastObjectNum at 0, the next CreateIndirectObject call yields object
			// number 1 unless something sets the counter in between.
			Close(false);
			ClearSignatures();
			ClearRemovedSignatures();
			FLastObjectNum = 0;
			FUsedSignatureNames.Clear();
			FEncrypted = false;
			FDecrypted = false;
			FDecryptedObjectsCount = 0;
			FSignAndEncrypt = false;
			FOpened = false;
			FSignatureUpdatePerformed = false;
			FDocChangedBySecHandler = false;
			ClearActivatedSecurityHandlers();
			ClearDocumentRequirements();
			ClearPageInfos();
			ClearEmptySignatureFields();
			ClearAttachedFiles();
			FRemovedAttachedFiles.Clear();
			FDSSRevocationInfo.Clear();
		}

		/// <summary>
		/// Returns false only when the catalog's Names, Templates, Names chain ends in a non-empty
		/// array. A missing catalog, or any link that is missing or of another type, leaves true.
		/// Example: an empty Templates Names array gives true, and a one-entry array gives false.
		/// </summary>
		protected internal bool DocumentSupportsMDP()
		{
			SBPDFCore.TElPDFDictionary DocCatalog = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFObject Item = default(SBPDFCore.TElPDFObject);
			bool Result = true;
			DocCatalog = GetDocumentCatalog();
			if (DocCatalog != null)
			{
				Item = DocCatalog.GetItemByName("Names");
				if (Item is SBPDFCore.TElPDFRef)
				{
					Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
				}
				if (Item is SBPDFCore.TElPDFDictionary)
				{
					Item = ((SBPDFCore.TElPDFDictionary)(Item)).GetItemByName("Templates");
					if (Item is SBPDFCore.TElPDFRef)
					{
						Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
					}
					if (Item is SBPDFCore.TElPDFDictionary)
					{
						Item = ((SBPDFCore.TElPDFDictionary)(Item)).GetItemByName("Names");
						if (Item is SBPDFCore.TElPDFRef)
						{
							Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
						}
						if (Item is SBPDFCore.TElPDFArray && ((SBPDFCore.TElPDFArray)(Item)).Count > 0)
						{
							Result = false;
						}
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Runs two steps. First it gives the AcroForm DR entry its own object when DR shares an
		/// object with any page's resources. Then it writes the Legal attestation dictionary when
		/// inclusion is enabled.
		/// </summary>
		protected internal void NormalizeDocumentForMDP()
		{
			SBPDFCore.TElPDFDictionary Cat = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFDictionary PageObj = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFDictionary Dict = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFObject Resources = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFDictionary Legal = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFObject Item = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFObject Obj = default(SBPDFCore.TElPDFObject);
			SBPDFCore.TElPDFObject AcroForm = default(SBPDFCore.TElPDFObject);
			System.Collections.ArrayList CommonReources = default(System.Collections.ArrayList);
			int i = 0;
			bool Found = false;
			int RefNum = 0;
			int RefGen = 0;
			CommonReources = new System.Collections.ArrayList();
			try
			{
				// For each page, Resources is taken from the page or from the nearest ancestor up
				// the Parent chain; only values held as references are recorded for comparison
				// with DR.
				for (i = 0; i <= PageInfoCount - 1; i++)
				{
					PageObj = this[i].FPageObj;
					Resources = PageObj.GetItemByName("Resources");
					if (Resources == null)
					{
						Item = PageObj.GetItemByName("Parent");
						// The climb stops at the first ancestor that has Resources, or at any
						// Parent that does not resolve to a dictionary.
						while (Item != null)
						{
							if (Item is SBPDFCore.TElPDFRef)
							{
								Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
							}
							if (Item is SBPDFCore.TElPDFDictionary)
							{
								Obj = ((SBPDFCore.TElPDFDictionary)(Item)).GetItemByName("Resources");
								if (Obj != null)
								{
									Resources = Obj;
									break;
								}
								Item = ((SBPDFCore.TElPDFDictionary)(Item)).GetItemByName("Parent");
							}
							else
							{
								break;
							}
						}
					}
					if (Resources is SBPDFCore.TElPDFRef)
					{
						CommonReources.Add(Resources);
					}
				}
				Item = FPDFFile.Trailer.GetItemByName("Root");
				if (Item != null && Item is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj is SBPDFCore.TElPDFDictionary)
				{
					AcroForm = ((SBPDFCore.TElPDFDictionary)(((SBPDFCore.TElPDFRef)(Item)).Obj.Obj)).GetItemByName("AcroForm");
					if (AcroForm is SBPDFCore.TElPDFRef)
					{
						AcroForm = ((SBPDFCore.TElPDFRef)(AcroForm)).Obj.Obj;
					}
					if (AcroForm is SBPDFCore.TElPDFDictionary)
					{
						Item = ((SBPDFCore.TElPDFDictionary)(AcroForm)).GetItemByName("DR");
						Found = false;
						if (Item is SBPDFCore.TElPDFRef)
						{
							for (i = 0; i <= CommonReources.Count - 1; i++)
							{
								// References are matched by object and generation number, not by
								// object instance, since two separate reference objects can point
								// at the same indirect object.
								if (((SBPDFCore.TElPDFRef)(CommonReources[i])).ObjNumber == ((SBPDFCore.TElPDFRef)(Item)).ObjNumber && ((SBPDFCore.TElPDFRef)(CommonReources[i])).GenNumber == ((SBPDFCore.TElPDFRef)(Item)).GenNumber)
								{
									Found = true;
									break;
								}
							}
						}
						if (Found)
						{
							if (Item is SBPDFCore.TElPDFRef)
							{
								Item = ((SBPDFCore.TElPDFRef)(Item)).Obj.Obj;
							}
							if (Item is SBPDFCore.TElPDFDictionary)
							{
								// When DR shares its object with a page's resources, its
								// dictionary is copied into a new indirect object and DR is
								// repointed there, so DR and the pages no longer refer to the same
								// object number.
								Dict = (SBPDFCore.TElPDFDictionary)(((SBPDFCore.TElPDFDictionary)(Item)).CreateCopy());
								Dict.Render = true;
								CreateIndirectObject(Dict, ref RefNum, ref RefGen);
								((SBPDFCore.TElPDFDictionary)(AcroForm)).SetItemByName("DR", CreateReference(RefNum, RefGen));
							}
						}
					}
				}
			}
			finally
			{
				{
					object __o = CommonReources;
					SBUtils.__Global.FreeAndNil(ref __o);
					CommonReources = (System.Collections.ArrayList)__o;
				}
			}
			// An existing Legal dictionary in the catalog is updated in place; otherwise a new
			// indirect one is created and linked from the catalog.
			if (FLegalContentAttestation.FInclude)
			{
				Cat = GetDocumentCatalog();
				if (Cat != null)
				{
					Legal = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Cat, "Legal", false);
					if (Legal == null)
					{
						Legal = new SBPDFCore.TElPDFDictionary(FPDFFile);
						Legal.Render = true;
						CreateIndirectObject(Legal, ref RefNum, ref RefGen);
						Cat.SetItemByName("Legal", CreateReference(RefNum, RefGen));
					}
					// A negative count writes nothing for its key, while 0 writes an explicit
					// zero.
					if (FLegalContentAttestation.FJavascriptActions >= 0)
						Legal.AddInt("JavaScriptActions", FLegalContentAttestation.FJavascriptActions, true);
					if (FLegalContentAttestation.FLaunchActions >= 0)
						Legal.AddInt("LaunchActions", FLegalContentAttestation.FLaunchActions, true);
					if (FLegalContentAttestation.FURIActions >= 0)
						Legal.AddInt("URIActions", FLegalContentAttestation.FURIActions, true);
					if (FLegalContentAttestation.FMovieActions >= 0)
						Legal.AddInt("MovieActions", FLegalContentAttestation.FMovieActions, true);
					if (FLegalContentAttestation.FSoundActions >= 0)
						Legal.AddInt("SoundActions", FLegalContentAttestation.FSoundActions, true);
					if (FLegalContentAttestation.FHideAnnotationActions >= 0)
						Legal.AddInt("HideAnnotationActions", FLegalContentAttestation.FHideAnnotationActions, true);
					if (FLegalContentAttestation.FGoToRemoteActions >= 0)
						Legal.AddInt("GoToRemoteActions", FLegalContentAttestation.FGoToRemoteActions, true);
					if (FLegalContentAttestation.FAlternateImages >= 0)
						Legal.AddInt("AlternateImages", FLegalContentAttestation.FAlternateImages, true);
					if (FLegalContentAttestation.FExternalStreams >= 0)
						Legal.AddInt("ExternalStreams", FLegalContentAttestation.FExternalStreams, true);
					if (FLegalContentAttestation.FTrueTypeFonts >= 0)
						Legal.AddInt("TrueTypeFonts", FLegalContentAttestation.FTrueTypeFonts, true);
					if (FLegalContentAttestation.FExternalRefXObjects >= 0)
						Legal.AddInt("ExternalRefXobjects", FLegalContentAttestation.FExternalRefXObjects, true);
					if (FLegalContentAttestation.FExternalOPIDicts >= 0)
						Legal.AddInt("ExternalOPIdicts", FLegalContentAttestation.FExternalOPIDicts, true);
					if (FLegalContentAttestation.FNonEmbeddedFonts >= 0)
						Legal.AddInt("NonEmbeddedFonts", FLegalContentAttestation.FNonEmbeddedFonts, true);
					if (FLegalContentAttestation.FDevDepGSOP >= 0)
						Legal.AddInt("DevDepGS_OP", FLegalContentAttestation.FDevDepGSOP, true);
					if (FLegalContentAttestation.FDevDepGSHT >= 0)
						Legal.AddInt("DevDepGS_HT", FLegalContentAttestation.FDevDepGSHT, true);
					if (FLegalContentAttestation.FDevDepGSTR >= 0)
						Legal.AddInt("DevDepGS_TR", FLegalContentAttestation.FDevDepGSTR, true);
					if (FLegalContentAttestation.FDevDepGSUCR >= 0)
						Legal.AddInt("DevDepGS_UCR", FLegalContentAttestation.FDevDepGSUCR, true);
					if (FLegalContentAttestation.FDevDepGSBG >= 0)
						Legal.AddInt("DevDepGS_BG", FLegalContentAttestation.FDevDepGSBG, true);
					if (FLegalContentAttestation.FDevDepGSFL >= 0)
						Legal.AddInt("DevDepGS_FL", FLegalContentAttestation.FDevDepGSFL, true);
					if (FLegalContentAttestation.FAnnotations >= 0)
						Legal.AddInt("Annotations", FLegalContentAttestation.FAnnotations, true);
					// OptionalContent is written only when true and Attestation only when
					// non-empty, so a false or empty value leaves any existing entry as it was.
					if (FLegalContentAttestation.FOptionalContent)
						Legal.AddBoolean("OptionalContent", FLegalContentAttestation.FOptionalContent, true);
					if (!string.IsNullOrEmpty(FLegalContentAttestation.FAttestation))
						Legal.AddString("Attestation", FLegalContentAttestation.FAttestation, SBPDFCore.TPDFStringEncoding.seBinary, true);
				}
			}
		}

		protected internal void ClearRemovedSignatures()
		{
			int i;
			for (i = 0; i <= FRemovedSignatures.Count - 1; i++)
			{
				((TElPDFRemovedSignatureInfo)(FRemovedSignatures[i])).Free();
				FRemovedSignatures[i] = null;
			}
			FRemovedSignatures.Clear();
		}

		/// <summary>
		/// Forwards FPDFFile progress with this document as sender. Unlike DoProgress, Cancel
		/// passes through without inversion, and with no handler it keeps the value the caller set.
		/// </summary>
		protected internal void HandlePDFFileProgress(object Sender, int Percent, ref bool Cancel)
		{
			if (FOnProgress != null)
				FOnProgress(this, Percent, ref Cancel);
		}

		/// <summary>
		/// Frees the entries of both the current and the removed attachment lists, then empties
		/// both lists.
		/// </summary>
		protected internal void ClearAttachedFiles()
		{
			int i;
			for (i = 0; i <= FAttachedFiles.Count - 1; i++)
			{
				((TElPDFFileAttachment)(FAttachedFiles[i])).Free();
				FAttachedFiles[i] = null;
			}
			for (i = 0; i <= FRemovedAttachedFiles.Count - 1; i++)
			{
				((TElPDFFileAttachment)(FRemovedAttachedFiles[i])).Free();
				FRemovedAttachedFiles[i] = null;
			}
			FAttachedFiles.Clear();
			FRemovedAttachedFiles.Clear();
		}

		/// <summary>
		/// Rebuilds RevInfo from the catalog's DSS entry. Only array items that are references to
		/// streams are read, and entries that fail to parse are dropped unless
		/// DefaultExceptionHandler asks for a rethrow. Its callers are past a licence check (Open's,
		/// or ReloadRevocationInfoFromDSS's), so the entries load with the checked reads.
		/// </summary>
		protected internal void ExtractRevocationInfoFromDSS(TElPDFPublicKeyRevocationInfo RevInfo)
		{
			SBPDFCore.TElPDFDictionary Cat = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFDictionary DSS = default(SBPDFCore.TElPDFDictionary);
			SBPDFCore.TElPDFArray Arr = default(SBPDFCore.TElPDFArray);
			TElX509Certificate Cert = default(TElX509Certificate);
			byte[] Data = null;
			int i = 0;
			int ri = 0;
			int ei = 0;
			// Data starts empty and is released in the finally block, whatever happens.
			SBUtils.__Global.SetLength(ref Data, 0);
			try
			{
				// RevInfo is cleared first, so a document without a DSS dictionary leaves it
				// empty.
				RevInfo.Clear();
				Cat = GetDocumentCatalog();
				DSS = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Cat, "DSS", false);
				if (DSS != null)
				{
					Arr = SBPDFCore.__Global.GetArrayObjectFromDictionary(DSS, "Certs", false);
					if (Arr != null)
					{
						for (i = 0; i <= (int)(Arr.Count - 1); i++)
						{
							if (Arr[i] is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Arr[i])).Obj != null && ((SBPDFCore.TElPDFRef)(Arr[i])).Obj.Obj is SBPDFCore.TElPDFStream)
							{
								Data = ((SBPDFCore.TElPDFStream)(((SBPDFCore.TElPDFRef)(Arr[i])).Obj.Obj)).DecompressedStream;
								// A fresh certificate object is made for each entry and freed in
								// the finally block, whether loading and adding succeed or not.
								Cert = new TElX509Certificate((TSBComponentBase)null);
								try
								{
									try
									{
										Cert.LoadFromBufferChecked(Data, 0, Data != null ? Data.Length : 0);
										RevInfo.Certificates.AddChecked(Cert, true);
									}
									catch (System.Exception E)
									{
										if (SBUtils.__Global.DefaultExceptionHandler(E))
											throw;
									}
								}
								finally
								{
									{
										object __o = Cert;
										SBUtils.__Global.FreeAndNil(ref __o);
										Cert = (TElX509Certificate)__o;
									}
								}
							}
						}
					}
					Arr = SBPDFCore.__Global.GetArrayObjectFromDictionary(DSS, "OCSPs", false);
					if (Arr != null)
					{
						for (i = 0; i <= (int)(Arr.Count - 1); i++)
						{
							if (Arr[i] is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Arr[i])).Obj != null && ((SBPDFCore.TElPDFRef)(Arr[i])).Obj.Obj is SBPDFCore.TElPDFStream)
							{
								Data = ((SBPDFCore.TElPDFStream)(((SBPDFCore.TElPDFRef)(Arr[i])).Obj.Obj)).DecompressedStream;
								// OCSP responses are stored as raw decompressed bytes and are not
								// parsed here.
								ri = RevInfo.AddOCSPResponse();
								RevInfo.set_OCSPResponses(ri, Data);
							}
						}
					}
					Arr = SBPDFCore.__Global.GetArrayObjectFromDictionary(DSS, "CRLs", false);
					if (Arr != null)
					{
						for (i = 0; i <= (int)(Arr.Count - 1); i++)
						{
							if (Arr[i] is SBPDFCore.TElPDFRef && ((SBPDFCore.TElPDFRef)(Arr[i])).Obj != null && ((SBPDFCore.TElPDFRef)(Arr[i])).Obj.Obj is SBPDFCore.TElPDFStream)
							{
								Data = ((SBPDFCore.TElPDFStream)(((SBPDFCore.TElPDFRef)(Arr[i])).Obj.Obj)).DecompressedStream;
								ei = RevInfo.AddCRL();
								// ri starts at -1, so a swallowed load exception leaves it nonzero
								// and the CRL slot is removed below; an exception that is rethrown
								// removes the slot first. Example: a load returning 0 keeps the
								// CRL at index ei, and any other result drops it.
								ri = -1;
								try
								{
									ri = RevInfo[ei].LoadFromBufferChecked(Data, 0, Data != null ? Data.Length : 0);
								}
								catch (System.Exception E)
								{
									if (SBUtils.__Global.DefaultExceptionHandler(E))
									{
										RevInfo.RemoveCRL(ei);
										throw;
									}
								}
								if (ri != 0)
								{
									RevInfo.RemoveCRL(ei);
								}
							}
						}
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Data);
			}
		}
		#endregion
	} // class TElPDFDocument

} // namespace SBPDF
