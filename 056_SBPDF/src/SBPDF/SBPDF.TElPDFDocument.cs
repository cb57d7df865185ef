/*
 * Prepares the first not-yet-calculated entry of FSignatureEntries for signing by editing the PDF
 * object graph. It starts from the trailer's Root catalog and its AcroForm dictionary, then builds
 * a signature field that also serves as its widget annotation. Around that field it adds an
 * optional SigFieldLock, page Annots entries and, for fields that are signed, a signature value
 * dictionary referenced by V. Changed objects are flagged with Render = true or re-registered with
 * XrefAdd so they are written out, and new objects are numbered by CreateIndirectObject and linked
 * with CreateReference. WriteChunkToStream patches bytes at an absolute offset of an output
 * stream.
 */
using System;
using System.IO;
using SBUtils;
using SBTypes;
using SBPDFCore;
using Array = System.Array;


namespace SBPDF
{
	public partial class TElPDFDocument: TSBControlBase
	{
		#region Helper functions
		/// <summary>
		/// Each call processes at most one signature entry, the first one whose FCalculated is
		/// false, and then leaves the loop through the break at its end. The IncrementalUpdate
		/// parameter is not read in this body.
		/// </summary>
		protected internal void PreCalculateSignatures(bool IncrementalUpdate)
		{
			// The names acroform, mdpRef, sigLock and perms are reused for unrelated objects later
			// on; for example, acroform ends up holding a page's indirect object and sigLock holds
			// an Annots array.
			TElPDFObject acroform, fields, mdpRef, perms, sigLock;
			int i, j, minPageIndex, minPageOffset, cropWidth, cropHeight;
			TElPDFDictionary sigDictionary, sigValueDict;
			// Output slots filled by each CreateIndirectObject call; they always hold the number
			// and generation of the most recently created indirect object, so every
			// CreateReference must follow its CreateIndirectObject before the next one overwrites
			// them.
			int annotIdxGen = 0, annotIdxNum = 0;
			int x1, y1;
			uint[] buffer = null;
			int bufferLength = 0;
			int bufferSize = 32;
			string sigName = null;
			TElPDFObject annotsList;
			TElPDFObject annotRef;
			// Collects references to newly created field dictionaries; its last element is the
			// same reference that is stored in annotRef.
			TElPDFObject[] refArr = new TElPDFObject[] {  };
			int baseIndex;
			TElPDFObject root;

			// Scratch buffer handed to AddSimpleWidgetContent together with bufferLength and
			// bufferSize; it is released in the finally block.
			SBUtils.__Global.SetLength(ref buffer, 128);
			try
			{
				// Line ending used when this PDF file writes its objects.
				FPDFFile.NewLine = "\r\n";

				//	find a first signature
				i = 0;
				// Stops at the first DocMDP or approval signature, or at Count if there is none.
				// In that case the check below runs over no entries.
				while (!(i >= FSignatureEntries.Count || ((TElPDFSignature)FSignatureEntries[i]).SignatureType == TSBPDFSignatureType.spDocMDP
					|| ((TElPDFSignature)FSignatureEntries[i]).SignatureType == TSBPDFSignatureType.spApprovalSignature))
				{
					i++;
				}
				// check - only first signature should be of MDP type
				for (j = i + 1; j < FSignatureEntries.Count; j++)
				{
					// A DocMDP entry that is already calculated may follow, but any later DocMDP
					// entry still waiting to be signed is rejected.
					if (((TElPDFSignature)FSignatureEntries[j]).SignatureType == TSBPDFSignatureType.spDocMDP && 
						!((TElPDFSignature)FSignatureEntries[j]).FCalculated)
					{
						throw new EElPDFError(721181,
							"There is only one MDP signature allowed (it should be a first signature over a document)");
					}
				}

				// The catalog must be an indirect reference whose object is a dictionary; anything
				// else goes to the "Invalid ROOT entry" error below.
				root = FPDFFile.Trailer.GetItemByName("Root");

				if (root != null && root is TElPDFRef && ((TElPDFRef)root).Obj != null
					&& ((TElPDFRef)root).Obj.Obj is TElPDFDictionary)
				{
					((TElPDFRef)root).Obj.XrefAdd(); // possibly the root will be replaced due to this call
					// Re-read after XrefAdd, because that call may swap the object held by the
					// reference.
					root = ((TElPDFRef)root).Obj.Obj;

					((TElPDFDictionary)root).Render = true;

					// A missing AcroForm, or a reference to an object that does not exist, is
					// replaced by a new indirect dictionary. A resolvable reference is followed,
					// an inline dictionary is used as is, and anything else is an error.
					acroform = ((TElPDFDictionary)root).GetItemByName("AcroForm");

					if (acroform == null || 
						acroform is TElPDFRef && ((TElPDFRef)acroform).Obj == null)
					{
						if (acroform is TElPDFRef && ((TElPDFRef)acroform).Obj == null) {
							((TElPDFDictionary)root).RemoveItemByName("AcroForm");
						}
						acroform = new TElPDFDictionary(FPDFFile);
						CreateIndirectObject(acroform, ref annotIdxNum, ref annotIdxGen);
						((TElPDFDictionary)root).Add(SBUtils.__Global.BytesOfString("AcroForm"), CreateReference(annotIdxNum, annotIdxGen));
						((TElPDFDictionary)root).Render = true;
					}
					else if (acroform is TElPDFRef && ((TElPDFRef)acroform).Obj != null && 
						((TElPDFRef)acroform).Obj.Obj is TElPDFDictionary) 
					{
						((TElPDFRef)acroform).Obj.XrefAdd(); // possibly the acroform will be replaced due to this call
						acroform = ((TElPDFRef)acroform).Obj.Obj;
					}
					else if (!(acroform is TElPDFDictionary))
					{
						throw new EElPDFDocumentError(720969, "Invalid AcroForm entry");
					}

					((TElPDFDictionary)acroform).Render = true;

					// ensure "DA" attribute existence
					if (!(((TElPDFDictionary)acroform).GetItemByName("DA") is TElPDFString))
					{
						// Default appearance string required by form fields; it is added only when
						// DA is absent or not a string.
						SBPDFCore.__Global.AddStringObjectToDictionary((TElPDFDictionary)acroform, "DA",
							SBUtils.__Global.BytesOfString("/Helv 0 Tf 0 g "), TPDFStringEncoding.seBinary);
					}

					// ensure "Fields" attribute existence
					fields = ((TElPDFDictionary)acroform).GetItemByName("Fields");
					// Fields must be an array, either inline or through a resolvable reference.
					// When it is missing, a new indirect array is created and linked.
					if (fields == null)
					{
						fields = new TElPDFArray(FPDFFile);
						CreateIndirectObject(fields, ref annotIdxNum, ref annotIdxGen);
						((TElPDFDictionary)acroform).Add(SBUtils.__Global.BytesOfString("Fields"), CreateReference(annotIdxNum, annotIdxGen));
					}
					else if (fields is TElPDFRef && ((TElPDFRef)fields).Obj != null && ((TElPDFRef)fields).Obj.Obj is TElPDFArray)
					{
						((TElPDFRef)fields).Obj.XrefAdd(); // possibly the fields will be replaced due to this call
						fields = ((TElPDFRef)fields).Obj.Obj;						
					}
					else if (fields is TElPDFArray)
					{
						((TElPDFArray)fields).Render = true;
					}
					else
					{
						throw new EElPDFDocumentError(720969, "Invalid AcroForm entry");
					}
					((TElPDFArray)fields).Between = SBUtils.__Global.BytesOfString(" ");
					((TElPDFArray)fields).Render = true;

					// ensure "SigFlags" attribute existence
					mdpRef = ((TElPDFDictionary)acroform).GetItemByName("SigFlags");
					// SigFlags is forced to 3 whether it was missing or already present; a value
					// of any other object type is rejected.
					if (mdpRef == null)
					{
						mdpRef = new TElPDFReal(FPDFFile);
						((TElPDFReal)mdpRef).IntValue = 3;
						((TElPDFDictionary)acroform).Add(SBUtils.__Global.BytesOfString("SigFlags"), mdpRef);
					}
					else if (mdpRef is TElPDFReal){
						((TElPDFReal)mdpRef).IntValue = 3;
					}
					else
					{
						throw new EElPDFDocumentError(720969, "Invalid AcroForm entry");
					}

					// Lowest bit of AssemblyOptions enables the extra form flags.
					if ((AssemblyOptions & 1) == 1)
						AddFormFlags((TElPDFDictionary)acroform, acroform);
				}
				else
				{
					throw new EElPDFDocumentError(720970, "Invalid ROOT entry");
				}

				// Entries that are already calculated are skipped. The first remaining one is
				// prepared, and the loop ends after it.
				for (i = 0; i < FSignatureEntries.Count; i++)
				{
					if (((TElPDFSignature)FSignatureEntries[i]).FCalculated)
						continue;

					// A signature without an existing field object gets a new indirect dictionary,
					// which is appended to Fields. Only in this case is annotRef set, and annotRef
					// later decides whether the field is added to page Annots arrays.
					if (((TElPDFSignature)FSignatureEntries[i]).FObject == null)
					{
						sigDictionary = new TElPDFDictionary(FPDFFile);
						sigDictionary.Render = true;
						CreateIndirectObject(sigDictionary, ref annotIdxNum, ref annotIdxGen);
						((TElPDFArray)fields).Add(CreateReference(annotIdxNum, annotIdxGen));
						Array.Resize(ref refArr, refArr.Length + 1);
						annotRef = CreateReference(annotIdxNum, annotIdxGen);
						refArr[refArr.Length - 1] = annotRef;
						((TElPDFSignature)FSignatureEntries[i]).FObject = sigDictionary;
					}
					else
					{
						sigDictionary = ((TElPDFSignature)FSignatureEntries[i]).FObject as TElPDFDictionary;
						annotRef = null;
					}
					sigDictionary.Render = true;

					TElPDFSignature sig = (TElPDFSignature)FSignatureEntries[i];

					// An empty field is a placeholder with no value, so it needs no security
					// handler. Every other signature must have a handler that reports itself as a
					// signature handler before PreInitializeSigning runs.
					if (!sig.FEmptyField)
					{
						if (sig.Handler == null)
						{
							throw new EElPDFDocumentError(721157, "Security handler is not assigned");
						}

						if (!sig.Handler.IsSignatureHandler())
						{
							throw new EElPDFDocumentError(721162, "Security handler not intended for signing");
						}

						sig.Handler.PreInitializeSigning(FPDFFile);
					}

					// Unless the existing field is to be kept, the dictionary is wiped and rebuilt
					// with FT Sig and a name. The name is taken from FSignatureName, or a new one
					// is generated when it is empty.
					if (!sig.FPreserveFieldInfo)
					{
						sigDictionary.Clear();
						SBPDFCore.__Global.AddNameObjectToDictionary(sigDictionary, "FT", "Sig");

						if (((sig.FSignatureName == null) || (sig.FSignatureName.Length == 0)))
							sigName = GetNewFieldName();
						else
							sigName = sig.FSignatureName;

						sig.FSignatureName = sigName;

						// lock field name
						for (j = 0; j < sig.LockFields.Count; j++)
						{
							// Only the first blank entry in LockFields is filled with this field's
							// own name; later blank entries are left unchanged.
							if (sig.LockFields.get_Strings(j) == null || ((sig.LockFields.get_Strings(j).Length == 0)))
							{
								sig.LockFields.set_Strings(j, sigName);
								break;
							}
						}

						SBPDFCore.__Global.AddStringObjectToDictionary(sigDictionary, "T", 
							SBPDFCore.__Global.EncodeTextString(sigName), TPDFStringEncoding.seBinary);
					}
					else if (sigDictionary.Parent is TElPDFIndirect) 
					{
						((TElPDFIndirect)sigDictionary.Parent).XrefAdd();
					}

					TElPDFObject fieldLock = null;

					// DocMDP signatures always get a lock dictionary. With full locking, the lock
					// uses Exclude and names only this field. With an explicit element signature,
					// it uses Include with P 1. Approval signatures get a lock only when
					// LockAction is not full, with P taken from LockAllowedChanges.
					if (sig.SignatureType == TSBPDFSignatureType.spDocMDP)
					{
						fieldLock = new TElPDFDictionary(FPDFFile);
						if (!sig.FExplicitElementSignature)
						{
							if (sig.LockAction == TSBPDFLockAction.spmFull)
							{
								__Global.AddFieldMDPActionToDictionary((TElPDFDictionary)fieldLock, TSBPDFLockAction.spmExclude);
								__Global.AddFieldMDPFieldsToDictionary(this, (TElPDFDictionary)fieldLock, sig.FSignatureName);
							}
							else
							{
								__Global.AddFieldMDPActionToDictionary((TElPDFDictionary)fieldLock, sig.LockAction);
								__Global.AddFieldMDPFieldsToDictionary(this, (TElPDFDictionary)fieldLock, sig.LockFields);
							}
						}
						else
						{
							__Global.AddFieldMDPActionToDictionary((TElPDFDictionary)fieldLock, TSBPDFLockAction.spmInclude);
							SBPDFCore.__Global.AddIntObjectToDictionary((TElPDFDictionary)fieldLock, "P", 1);
						}

					}
					else if (sig.SignatureType == TSBPDFSignatureType.spApprovalSignature && sig.LockAction != TSBPDFLockAction.spmFull)
					{
						fieldLock = new TElPDFDictionary(FPDFFile);
						__Global.AddFieldMDPActionToDictionary((TElPDFDictionary)fieldLock, sig.LockAction);
						__Global.AddFieldMDPFieldsToDictionary(this, (TElPDFDictionary)fieldLock, sig.LockFields);
						SBPDFCore.__Global.AddIntObjectToDictionary((TElPDFDictionary)fieldLock, "P", GetMDPPermissions(sig.LockAllowedChanges));
					}
					if (fieldLock != null)
					{
						SBPDFCore.__Global.AddNameObjectToDictionary((TElPDFDictionary)fieldLock, "Type", "SigFieldLock");
						((TElPDFDictionary)fieldLock).Render = true;
						// The lock becomes an indirect object, and any previous Lock entry is
						// removed before the new reference is added under Lock.
						CreateIndirectObject((TElPDFObject)fieldLock, ref annotIdxNum, ref annotIdxGen);
						sigLock = ((TElPDFDictionary)sigDictionary).GetItemByName("Lock");
						if (sigLock != null)
						{
							((TElPDFDictionary)sigDictionary).Remove(sigLock);
						}
						
						SBPDFCore.__Global.AddReferenceToDictionary((TElPDFDictionary)sigDictionary, "Lock", CreateReference(annotIdxNum, annotIdxGen));						
					}

					// dinamically fix page number
					if (sig.Page < 0)
					{
						// The page index is clamped into range. With zero pages it ends at -1, and
						// the check below then leaves no page object.
						sig.Page = 0;
					}
					if (sig.Page >= PageInfoCount)
					{
						sig.Page = PageInfoCount - 1;
					}
					
					if (sig.Page >= 0 && sig.Page < PageInfoCount)
					{
						// From here on acroform holds the page's indirect object, or null when the
						// page is not indirect.
						acroform = this[sig.Page].FPageObj;
						acroform = acroform.Parent;
						if (!(acroform is TElPDFIndirect))
							acroform = null;
					}
					else
						acroform = null;

					if (!sig.WidgetProps.ShowOnMoreThanOnePage() || sig.SignatureType == TSBPDFSignatureType.spDocMDP)
						HidePhysicalPage(acroform, acroform);
					
					
					// Widget data is written only when there is a page object and the field is
					// being rebuilt or its existing appearance is to be ignored.
					if (acroform != null && (!sig.FPreserveFieldInfo || sig.WidgetProps.FIgnoreExistingAppearance)) // create annotation dictionary

					{
						TElPDFDictionary dict =(TElPDFDictionary)sigDictionary;
						//  get or create widget dictionary for annotation dictionary

						// if preserved field info, try to obtain annot and use it
						if (sig.FPreserveFieldInfo && 
							SBPDFCore.__Global.GetNameObjectFromDictionary(dict, "Type", "", false) != "Annot")
						{
							// For a kept field that is not itself an annotation, the first Kids
							// entry whose Type is Annot becomes the widget to update.
							TElPDFObject o = SBPDFCore.__Global.GetArrayObjectFromDictionary(dict, "Kids", false);
							if (o is TElPDFRef && ((TElPDFRef)o).Obj != null)
								o = ((TElPDFRef)o).Obj.Obj;
							if (o is TElPDFArray)
							{
								for (j = 0; j < ((TElPDFArray)o).Count; j++)
								{
									TElPDFObject t = ((TElPDFArray)o)[j];
									if (t is TElPDFRef && ((TElPDFRef)t).Obj != null)
										t = ((TElPDFRef)t).Obj.Obj;
									if ((t is TElPDFDictionary) 
										&& SBPDFCore.__Global.GetNameObjectFromDictionary((TElPDFDictionary)t, "Type", "", false) == "Annot")
									{
										dict = (TElPDFDictionary)t;
										if (t.Parent is TElPDFIndirect)
											((TElPDFIndirect)t.Parent).XrefAdd();
										break;
									}
								}
							}
						}

						SBPDFCore.__Global.AddNameObjectToDictionary(dict, "Type", "Annot" , true);
						SBPDFCore.__Global.AddNameObjectToDictionary(dict, "Subtype", "Widget", true);

						// A signature placed after a leading DocMDP signature may only change F
						// when the field is rebuilt. In Adobe 8 compatibility mode it must be
						// invisible and gets flag 128; a visible signature raises an error
						// instead.
						if ((i > 0 && ((TElPDFSignature)FSignatureEntries[0]).FSignatureType == TSBPDFSignatureType.spDocMDP))
						{
							if (!sig.FPreserveFieldInfo) // otherwise, /F was preserved
							{
								if (FAdobe8Compatibility)
								{
									if (sig.Invisible)
										SBPDFCore.__Global.AddIntObjectToDictionary(dict, "F", 128, true);
									else
										throw new 
											EElPDFSignatureError(721182, 
											"Current signature settings will make existent MDP signature invalid in Adobe Acrobat 8 and lower. Please either disable compatibility mode (Adobe8Compatibility property) or make signature invisible.");
									
								}
								else
									SBPDFCore.__Global.AddIntObjectToDictionary(dict, "F", (int)GetWidgetFlags(sig.WidgetProps), true);
							}
						}
						else if (i == 0 || !sig.FPreserveFieldInfo)
						{ 
							SBPDFCore.__Global.AddIntObjectToDictionary(dict, "F", (int)GetWidgetFlags(sig.WidgetProps), true);
						}

						// raise page pointer
						sigLock = CreateReference(((TElPDFIndirect)acroform).ObjNumber,
							((TElPDFIndirect)acroform).GenNumber);
						// Sets the widget's P entry to the page that holds it.
						SBPDFCore.__Global.AddReferenceToDictionary(dict, "P", (TElPDFRef)sigLock, true);

						minPageIndex = 0;
						minPageOffset = 0;
						x1 = 0;
						y1 = 0;
						if (!sig.Invisible)
						{
							if (sig.WidgetProps.AutoSize)
							{
								if (sig.WidgetProps.AutoFontSize)
								{
									// With automatic size and automatic font size, the widget is a
									// fixed 70 by 70 box.
									cropWidth = 70;
									cropHeight = 70;
								}
								else
								{
									// Height is derived from the font sizes, and the widget is
									// square. Example: title 12, section title 10, section text 8
									// gives 2*12 + 2*10 + 6*8 + 8 = 100, so the box is 100 by 100.
									cropHeight = (int)(2 * Math.Ceiling(sig.WidgetProps.TitleFontSize) +
										2 * Math.Ceiling(sig.WidgetProps.SectionTitleFontSize) +
										6 * Math.Ceiling(sig.WidgetProps.SectionTextFontSize)) + 8;
									cropWidth = cropHeight;
								}
							}
							else
							{
								cropWidth = sig.WidgetProps.Width;
								cropHeight = sig.WidgetProps.Height;
							}
							// A rotation of 90 or 270 swaps width and height.
							if (sig.WidgetProps.Rotate % 180 == 90)
							{
								j = cropWidth;
								cropWidth = cropHeight;
								cropHeight = j;
							}
							if (sig.WidgetProps.AutoPos)
							{
								if (this[sig.Page].CropBoxEmpty())
								{
									// With automatic placement, the box is anchored 55 units in
									// from the right edge and 45 units down from the top, and each
									// coordinate is clamped at 0. Example: page 612 by 792 with a
									// 100 by 100 box gives a Rect of 457, 647, 557, 747.
									minPageIndex = (int)Math.Max(0, this[sig.Page].Width - cropWidth - 55);
									minPageOffset = (int)Math.Max(0, this[sig.Page].Height - cropHeight - 45);
									x1 = (int)Math.Max(0, this[sig.Page].Width - 55);
									y1 = (int)Math.Max(0, this[sig.Page].Height - 45);
								}
								else
								{
									// The same placement is measured from the crop box's
									// upper-right corner when a crop box is set.
									minPageIndex = (int)Math.Max(0, Math.Round(this[sig.Page].CropURX) - cropWidth - 55);
									minPageOffset = (int)Math.Max(0, Math.Round(this[sig.Page].CropURY) - cropHeight - 45);
									x1 = (int)Math.Max(0, (long)Math.Round(this[sig.Page].CropURX) - 55);
									y1 = (int)Math.Max(0, (long)Math.Round(this[sig.Page].CropURY) - 45);
								}
							}
							else
							{
								// Manual placement uses OffsetX and OffsetY as the lower-left
								// corner, with the box size added to get the upper-right corner.
								minPageIndex = sig.WidgetProps.OffsetX;
								minPageOffset = sig.WidgetProps.OffsetY;
								x1 = sig.WidgetProps.OffsetX + cropWidth;
								y1 = sig.WidgetProps.OffsetY + cropHeight;
							}
							// Builds the visible appearance for the computed width and height.
							AddSimpleWidgetContent(sig, dict, cropWidth, cropHeight, ref bufferLength, buffer, ref bufferSize);

							if (!sig.FPreserveFieldInfo)
							{
								SBPDFCore.__Global.AddStringObjectToDictionary(dict, "DA", SBUtils.__Global.BytesOfString("/Helv 0 Tf 0 g "), TPDFStringEncoding.seBinary);
							}

							if (dict.GetItemByName("MK") == null)
							{
								sigLock = new TElPDFDictionary(FPDFFile);
								((TElPDFDictionary)sigLock).Render = true;
								dict.Add(SBUtils.__Global.BytesOfString("MK"), sigLock);
							}
						}
						else
						{
							// Invisible signatures get a blank appearance instead.
							AddBlankAppearance(dict);
						}

						//  get or create structure of annotations in the page
						if (((!sig.Invisible || ((sig.Options & 2) == 2))))
						{
							// A field is added to the page's Annots only when it is new (annotRef
							// set) and visible, unless bit 2 of Options asks for it anyway. An
							// Annots reference is replaced by a direct copy of the array it points
							// to, so the page itself carries the updated list. A dangling
							// reference is dropped and replaced with a new array.
							if (!(annotRef == null || acroform == null))
							{
								sigLock = ((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).GetItemByName("Annots");
								if (sigLock is TElPDFRef && ((TElPDFRef)sigLock).Obj == null)
								{
									((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).RemoveItemByName("Annots");
									sigLock = null;
								}
								if (sigLock == null)
								{
									sigLock = new TElPDFArray(FPDFFile);
									((TElPDFArray)sigLock).Add(annotRef);
									((TElPDFArray)sigLock).Render = true;
									((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).Add(SBUtils.__Global.BytesOfString("Annots"), sigLock);
								}
								else
								{
									if (sigLock is TElPDFRef && ((TElPDFRef)sigLock).Obj != null)
									{
										sigLock = ((TElPDFRef)sigLock).Obj.Obj;
										if (sigLock is TElPDFArray)
										{
											annotsList = ((TElPDFArray)sigLock).CreateCopy();
										}
										else
										{
											annotsList = new TElPDFArray(FPDFFile);
										}
										// fixup
										((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).RemoveItemByName("Annots");
										((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).Add(SBUtils.__Global.BytesOfString("Annots"), annotsList);
										sigLock = annotsList;
									}
									
									if (sigLock is TElPDFArray)
									{
										((TElPDFArray)sigLock).Add(annotRef);
										((TElPDFArray)sigLock).Render = true;
										if ((sigLock.Parent != null) && (sigLock.Parent is TElPDFIndirect))
										{
											((TElPDFIndirect)((TElPDFArray)sigLock).Parent).XrefAdd();
										}
									}
								}
								if (sigLock is TElPDFArray)
								{
									((TElPDFArray)sigLock).Between = SBUtils.__Global.BytesOfString(" ");
									
								}

							}
							else if (acroform != null)
							{
								// An existing field that is not added to the page still has its
								// referenced Annots array turned into a direct copy on the page.
								sigLock = ((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).GetItemByName("Annots");
								if (sigLock is TElPDFRef && ((TElPDFRef)sigLock).Obj != null)
								{
									sigLock = ((TElPDFRef)sigLock).Obj.Obj;
									if (sigLock is TElPDFArray)
									{
										annotsList = ((TElPDFArray)sigLock).CreateCopy();
									}
									else
									{
										annotsList = new TElPDFArray(FPDFFile);
									}
									// fixup
									((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).RemoveItemByName("Annots");
									((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).Add(SBUtils.__Global.BytesOfString("Annots"), annotsList);
									((TElPDFArray)annotsList).Between = SBUtils.__Global.BytesOfString(" ");

								}
							}
						}
						// Rect is rewritten unless a kept field also uses automatic placement.
						if (!sig.FPreserveFieldInfo || !sig.WidgetProps.AutoPos)
						{
							if (dict.GetItemByName("Rect") != null)
							{
								dict.RemoveItemByName("Rect");
							}
							SBPDFCore.__Global.AddRectangleObjectToDictionary(dict, "Rect", minPageIndex, minPageOffset, x1, y1);
						}
						((TElPDFIndirect)acroform).XrefAdd();
					}

					if (sig.WidgetProps.ShowOnMoreThanOnePage())
					{
						// Tracks the Annots arrays that already hold the reference, so an array
						// shared by several pages gets it only once.
						ArrayList absentPages = new ArrayList();
						try
						{
							sigLock = ((TElPDFDictionary)((TElPDFIndirect)acroform).Obj).GetItemByName("Annots");
							if (sigLock is TElPDFRef && ((TElPDFRef)sigLock).Obj != null)
							{
								absentPages.Add(((TElPDFRef)sigLock).Obj.Obj);
							}
							for (j = 0; j < PageInfoCount; j++)
							{
								if (sig.WidgetProps[j])
								{
									mdpRef = this[j].FPageObj;
									mdpRef = mdpRef.Parent;
									// The page handled above is skipped.
									if (mdpRef == acroform)
									{
										continue;
									}
									if (mdpRef is TElPDFIndirect)
									{
										if (annotRef != null)
										{
											sigLock = ((TElPDFDictionary)((TElPDFIndirect)mdpRef).Obj).GetItemByName("Annots");
											if (sigLock == null)
											{
												sigLock = new TElPDFArray(FPDFFile);
												((TElPDFArray)sigLock).Add(annotRef);
												((TElPDFArray)sigLock).Render = true;
												((TElPDFDictionary)((TElPDFIndirect)mdpRef).Obj).Add(SBUtils.__Global.BytesOfString("Annots"), sigLock);
											}
											else
											{
												// fixup
												if (sigLock is TElPDFRef && ((TElPDFRef)sigLock).Obj != null)
												{
													sigLock = ((TElPDFRef)sigLock).Obj.Obj;
													if (sigLock is TElPDFArray)
													{
														annotsList = ((TElPDFArray)sigLock).CreateCopy();
													}
													else
													{
														annotsList = new TElPDFArray(FPDFFile);
													}
													// fixup
													((TElPDFDictionary)((TElPDFIndirect)mdpRef).Obj).RemoveItemByName("Annots");
													((TElPDFDictionary)((TElPDFIndirect)mdpRef).Obj).Add(SBUtils.__Global.BytesOfString("Annots"), annotsList);
													sigLock = annotsList;
												}

												// Arrays already in absentPages are left unchanged.
												// Any other array gets the reference, is
												// re-registered, and is recorded in absentPages.
												baseIndex = absentPages.IndexOf(sigLock);
												if ((sigLock is TElPDFArray) && baseIndex < 0)
												{
													((TElPDFArray)sigLock).Add(annotRef);
													((TElPDFArray)sigLock).Render = true;
													if ((sigLock.Parent != null) && (sigLock.Parent is TElPDFIndirect))
													{
														((TElPDFIndirect)((TElPDFArray)sigLock).Parent).XrefAdd();
													}
													absentPages.Add(sigLock);
												}										

											}
											if (sigLock is TElPDFArray)
											{
												((TElPDFArray)sigLock).Between = SBUtils.__Global.BytesOfString(" ");
											}
										}
										((TElPDFIndirect)mdpRef).XrefAdd();
									}
								}
							}
						}
						finally
						{
							// FreeAndNil takes an object by ref, so the list goes through a local
							// of type object.
							object absentPagesObj = absentPages;
							SBUtils.__Global.FreeAndNil(ref absentPagesObj);
							absentPages = (ArrayList)absentPagesObj;
						}
					}

					if (!sig.FEmptyField)
					{
						// Signed fields get a separate indirect signature dictionary, filled by
						// FillSignatureDictionary and linked from the field's V entry.
						sigValueDict = new TElPDFDictionary(FPDFFile);
						sigValueDict.Render = true;
						FillSignatureDictionary(sig, sigValueDict);
						CreateIndirectObject(sigValueDict, ref annotIdxNum, ref annotIdxGen);
						sigDictionary.Add(SBUtils.__Global.BytesOfString("V"), CreateReference(annotIdxNum, annotIdxGen));

						if (sig.SignatureType == TSBPDFSignatureType.spApprovalSignature)
							sig.ClearByteRanges();
						else if (sig.SignatureType == TSBPDFSignatureType.spDocMDP) // modify /Perms
						{
							// For DocMDP, the catalog's Perms dictionary, created if absent, gets
							// DocMDP pointing to the value dictionary just created.
							perms = SBPDFCore.__Global.GetDictionaryObjectFromDictionary((TElPDFDictionary)root, "Perms", false);
							if (perms != null) 
							{
								((TElPDFDictionary)perms).Add(SBUtils.__Global.BytesOfString("DocMDP"), CreateReference(annotIdxNum, annotIdxGen));
								((TElPDFDictionary)perms).Render = true;
							}
							else
							{
								perms = new TElPDFDictionary(FPDFFile);
							
								((TElPDFDictionary)perms).Add(SBUtils.__Global.BytesOfString("DocMDP"), CreateReference(annotIdxNum, annotIdxGen));
								((TElPDFDictionary)perms).Render = true;
								((TElPDFDictionary)root).Add(SBUtils.__Global.BytesOfString("Perms"), perms);
							}
							// Every annotation on every page that is not a signature field and has
							// no NM gets a GUID string as its name. That new string is passed to
							// EncryptCallback when the document is being signed and encrypted or
							// was decrypted.
							for (j = 0; j < PageInfoCount; j++)
							{
								mdpRef = this[j].FPageObj.GetItemByName("Annots");
								if (mdpRef is TElPDFRef && ((TElPDFRef)mdpRef).Obj != null)
								{
									mdpRef = ((TElPDFRef)mdpRef).Obj.Obj;
								}
								if (mdpRef is TElPDFArray)
								{
									for (baseIndex = 0; baseIndex < ((TElPDFArray)mdpRef).Count; baseIndex++)
									{
										perms = ((TElPDFArray)mdpRef)[baseIndex];
										if (perms is TElPDFRef && ((TElPDFRef)perms).Obj != null)
										{
											perms = ((TElPDFRef)perms).Obj.Obj;
										}
										if (SBPDFCore.__Global.GetNameObjectFromDictionary(perms as TElPDFDictionary, "FT", "", false) == "Sig") 
											continue;
										if (perms is TElPDFDictionary && (SBPDFCore.__Global.GetStringObjectFromDictionary((TElPDFDictionary)perms,
											"NM", false) == null || ((SBPDFCore.__Global.GetStringObjectFromDictionary((TElPDFDictionary)perms, "NM", false).Length == 0)))) 
										{
											annotsList = SBPDFCore.__Global.AddStringObjectToDictionary((TElPDFDictionary)perms,
												"NM", SBUtils.__Global.BytesOfString(SBUtils.__Global.GenerateGUID()), TPDFStringEncoding.seBinary);
											if (((TElPDFDictionary)perms).Parent is TElPDFIndirect)
											{
												((TElPDFIndirect)((TElPDFDictionary)perms).Parent).XrefAdd();
											}
											if (FSignAndEncrypt || FDecrypted)
											{
												EncryptCallback(annotsList);
											}
										}
									}
								}
							}
						}
					}



					// Ends the loop after the first uncalculated signature has been prepared.
					break;
				}			
			}
			finally
			{
				// Runs whether or not an exception was thrown.
				SBUtils.__Global.ReleaseArray(ref buffer);
				SBUtils.__Global.ReleaseString(ref sigName);
			}
		}

		/// <summary>
		/// Writes Size bytes from Buffer at an absolute Offset, then restores the previous
		/// position, so later sequential writes are unaffected. The stream must be seekable.
		/// </summary>
		protected internal void WriteChunkToStream(Stream Stream, long Offset, byte[] Buffer,
			int StartIndex, int Size)
		{
			long oldPos = Stream.Position;
			Stream.Position = Offset;
			Stream.Write(Buffer, StartIndex, Size);
			Stream.Position = oldPos;
		}
		#endregion

	}
}
