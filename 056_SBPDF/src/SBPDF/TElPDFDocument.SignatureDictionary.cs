/*
 * Part of the PDF document class that writes a signature's value dictionary and prepares the text
 * and font data for a signature widget. FillSignatureDictionary lets the signature handler write
 * its own entries first. It then reserves zero-filled Contents and ByteRange placeholders, adds
 * the metadata strings, and adds a Reference array through the certification or approval helper.
 * RemoveReferences walks an object graph and drops array items that point at objects listed as
 * removed. For widget text, AppendEncString builds a table of codes above 127 and the lowest code
 * used; EncodeWidgetString and FillFontWidths both read that table, its count and FirstChar.
 */
using System;
using SBPDFCore;
using SBUtils;

namespace SBPDF
{
    /// <summary>
    /// Encapsulates a PDF document.
    /// </summary>
    public partial class TElPDFDocument : TSBControlBase
    {
        /// <summary>
        /// Returns true only when a direct (non-reference) container was changed. A change under an
        /// indirect object is recorded with XrefAdd on that object instead, so it is not reported
        /// to the caller. Processed holds every object already visited, which stops the recursion
        /// from looping on cyclic references.
        /// </summary>
        private bool RemoveReferences(TElPDFObject Ref, ArrayList Processed, ArrayList
            Removed) { TElPDFObject obj, item;
            bool found; bool changed = false;
            if (Ref is TElPDFRef) {
                // A reference whose Obj is null resolves to null; null is still added to
                // Processed, matches no branch below and yields false.
                if ((Ref as TElPDFRef).Obj != null) {
                    obj = (Ref as TElPDFRef).Obj.Obj;
                } else {
                    obj = null;
                }
            } else {
                obj = Ref;
            }
            Processed.Add(obj);
            if (obj is TElPDFArray) {
                // Walks from the end so that removing an item does not shift the indexes still to
                // be visited.
                for (int i = (int)((obj as TElPDFArray).Count - 1L); i >= 0; i--) {
                    item = (obj as TElPDFArray) [i];
                    found = false;
                    if (item is TElPDFRef) {
                        // Removed.Count is read on each pass, so references added to Removed
                        // during this walk are matched by later items too.
                        for (int j = 0; j < Removed.Count; j++) {
                            // Two references match only when both the object number and the
                            // generation number are equal.
                            if ((item as TElPDFRef).ObjNumber == (Removed [j] as
                                TElPDFRef).ObjNumber && (item as TElPDFRef).GenNumber == (Removed [j] as
                                    TElPDFRef).GenNumber) {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (found) {
                        // A container whose Type name is OBJR is emptied as a whole rather than
                        // losing one item. It is then either removed from its parent array or,
                        // when reached through a reference, added to Removed so that other
                        // pointers to it are dropped as well.
                        if (obj is TElPDFDictionary && SBUtils.__Global.CompareStr(SBPDFCore.__Global.GetNameObjectFromDictionary(obj as
                            TElPDFDictionary, "Type", "", false), "OBJR") == 0) {
                            (obj as TElPDFArray).Clear();
                            if (obj.Parent != null && obj.Parent is TElPDFArray) {
                                (obj.Parent as TElPDFArray).Remove(obj);
                            } else if (Ref is TElPDFRef) {
                                Removed.Add(Ref);
                            }
                            changed = true;
                            // Once the whole container is cleared, no items are left to scan.
                            break;
                        } else {
                            (obj as TElPDFArray).Remove(item);
                        }
                        changed = true;
                    } else {
                        try {
                            // Recursion happens only for unvisited targets. A reference whose Obj
                            // is null is never followed.
                            if ((item is TElPDFRef && (item as TElPDFRef).Obj != null && Processed.
                                IndexOf((item as TElPDFRef).Obj.Obj) < 0) || (!(item is TElPDFRef) && Processed.IndexOf(item) <
                                 0)) {
                                // The recursive call comes before the || so that it still runs once
                                // changed is already true.
                                changed = RemoveReferences(item, Processed, Removed) || changed;
                            }
                        } catch (Exception ex) {
                            // An exception from the subtree is rethrown only when the global
                            // handler returns true; otherwise it is swallowed and the scan goes on
                            // with the next item.
                            if (SBUtils.__Global.DefaultExceptionHandler(ex)) {
                                throw;
                            }
                        }
                    }
                }
                // Marks the array for rendering so its edited contents are written out.
                if (changed) {
                    (obj as TElPDFArray).Render = true;
                }
            } else if (obj is TElPDFStream) {
                // For a stream, only its dictionary is searched.
                changed = RemoveReferences((obj as TElPDFStream).Dict, Processed, Removed);
            }

            // Resetting changed after XrefAdd keeps a change inside an indirect object from also
            // counting as a change of the parent that refers to it.
            if (changed && Ref is TElPDFRef) {
                (Ref as TElPDFRef).Obj.XrefAdd();
                changed = false;
            }
            return changed;
        }

        /// <summary>
        /// Maps the widget properties onto the PDF annotation flag bits. For example, Print plus
        /// Locked gives 4 | 128 = 132, and no flags set gives 0.
        /// </summary>
        private uint GetWidgetFlags(TElPDFSignatureWidgetProps P) { uint flags = 0u;
            if (P.Print)
				flags |= 4u;
            if (P.NoZoom)
				flags |= 8u;
            if (P.NoRotate)
				flags |= 16u;
            if (P.NoView)
				flags |= 32u;
            if (P.ReadOnly)
				flags |= 64u;
            if (P.Locked)
				flags |= 128u;
            if (P.LockedContents)
				flags |= 512u;
            if (P.ToggleNoView)
				flags |= 256u;
			return flags; }

        /// <summary>
        /// Bit 2 takes precedence over bit 1, so AllowedChanges 3 gives 3, 1 gives 2, and 0 or any
        /// value with neither bit gives 1.
        /// </summary>
        private int GetMDPPermissions(short AllowedChanges) { int permissions;
            if ((2 & AllowedChanges) == 2)
            {
                permissions = 3;
            } else if ((1 & AllowedChanges) == 1)
            {
                permissions = 2;
            } else
            {
                permissions = 1;
            }
            return permissions; }

        /// <summary>
        /// Each entry is created through Sig.AddEntry before CreateDict turns it into a dictionary,
        /// and entries are appended to Reference in creation order.
        /// </summary>
        private void AddCertificationReferences(TElPDFSignature Sig, TElPDFDictionary V) {
			TElPDFArray references = new TElPDFArray(FPDFFile);
			TElPDFSigRefEntry entry;
            // Without an explicit element, two entries are written: one with transform method 1
            // that carries the permission value P, then one with transform method 3 that locks
            // fields.
            if (!Sig.FExplicitElementSignature) { entry = Sig.AddEntry();
                entry.FTransformMethod = 1;
                entry.FDigestMethod = Sig.FMDPHashAlgorithm;
                entry.FP = GetMDPPermissions(Sig.AllowedChanges);
                references.Add(entry.CreateDict(this)); entry = Sig.AddEntry();
                entry.FTransformMethod = 3;
                entry.FDigestMethod = Sig.FMDPHashAlgorithm;
                // A LockAction of 255 switches to action 2, with only this signature's own field
                // name in the field list.
                if (Sig.LockAction == 255) {
                    entry.FAction = 2;
                    entry.FFields.Add(Sig.FSignatureName);
                } else { entry.FAction = Sig.LockAction;
                    entry.FFields.Text = Sig.LockFields.Text;
                }
                references.Add(entry.CreateDict(this));
            } else { entry = Sig.AddEntry();
                entry.FTransformMethod = 3;
                entry.FDigestMethod = Sig.FMDPHashAlgorithm;
                entry.FAction = 1;
                entry.FData = Sig.FExplicitElement;
                references.Add(entry.CreateDict(this));
            }
            references.Render = true;
            V.Add(SBUtils.__Global.BytesOfString("Reference"), references);
        }

        /// <summary>
        /// Writes no Reference array at all when LockAction is 255. Otherwise it writes one entry
        /// whose P is derived from LockAllowedChanges, not AllowedChanges.
        /// </summary>
        private void AddApprovalReferences(TElPDFSignature Sig, TElPDFDictionary V) {
            if (Sig.LockAction != 255) { TElPDFArray references = new SBPDFCore.TElPDFArray(FPDFFile);
                TElPDFSigRefEntry entry = Sig.AddEntry();
                entry.FTransformMethod = 3;
                entry.FDigestMethod = Sig.FMDPHashAlgorithm;
                entry.FData = Sig.FExplicitElement;
                entry.FAction = Sig.LockAction;
                entry.FFields.Text = Sig.LockFields.Text;
                entry.FP = GetMDPPermissions(Sig.LockAllowedChanges);
                references.Add(entry.CreateDict(this));
                references.Render = true;
                V.Add(SBUtils.__Global.BytesOfString("Reference"), references);
            }
        }

        private void FillSignatureDictionary(TElPDFSignature Sig, TElPDFDictionary V) {
            TElPDFString contentsObj; int i, size; byte[] contents = null; string authorName = default;
            try {
                // The handler writes its entries first, so the Type default below applies only if
                // the handler did not set one. Entries added later in this method come after the
                // handler's.
                Sig.Handler.SaveCustomSignatureProps(V);
                Sig.Handler.SaveBaseSignatureProps(V);

                if (V.GetItemByName("Type") == null) {
                    SBPDFCore.__Global.AddNameObjectToDictionary(V, "Type", "Sig");
                }

                // The Contents placeholder is the handler's estimate plus FExtraSpace bytes, all
                // zero, written hex-encoded. Hex encoding takes two characters per byte in the
                // file.
                size = Sig.Handler.GetEstimatedSignatureSize(FAsyncMode) + Sig.FExtraSpace;
                SBUtils.__Global.SetLength(ref contents, size);
                SBUtils.__Global.FillChar(contents, size, (byte)0, 0);

                contentsObj = SBPDFCore.__Global.AddStringObjectToDictionary(V, "Contents", contents, TPDFStringEncoding.
                    seHexadecimal);
                Sig.FContentsObj = contentsObj;
                // ByteRange starts as an all-zero placeholder with nothing before it and CRLF
                // after it. The object and the Contents string are kept on Sig so they can be
                // reached after this method returns.
                Sig.FByteRangeObj = SBPDFCore.__Global.AddRectangleObjectToDictionary(V, "ByteRange", 0,
                    0, 0, 0);
                Sig.FByteRangeObj.Before = SBUtils.__Global.EmptyArray();
                Sig.FByteRangeObj.After = (byte[])SBConstants.__Global.CRLFByteArray;
                int last = (int)(Sig.FByteRangeObj.Count - 1L);
                i = 0;
                // Gives every ByteRange element ten trailing spaces. With Count 0 the guard skips
                // the loop.
                if (i <= last) {
                    last++;
                    do {
                        Sig.FByteRangeObj[i].After = SBUtils.__Global.BytesOfString("          ");
                        i++;
                    } while (i != last);
                }
                Sig.FByteRangeObj.Render = true;

                TPDFStringEncoding encoding;
                // This encoding applies to Name, Location, Reason and ContactInfo. M is always
                // written as binary.
                if (Sig.FUseHexEncoding) {
                    encoding = TPDFStringEncoding.seHexadecimal;
                } else {
                    encoding = TPDFStringEncoding.seBinary;
                }

                // A non-empty AuthorName is used as is. Otherwise option bit 1 leaves the name
                // empty, so Name is left out; without that bit, Name is "Not specified".
                if ((Sig.AuthorName != null ? Sig.AuthorName.Length : 0) > 0) {
                    authorName = Sig.AuthorName;
                } else if ((1 & Sig.Options) == 1) {
                    authorName = SBStrUtils.__Global.EmptyString;
                } else {
                    authorName = "Not specified";
                }

                if ((authorName != null ? authorName.Length : 0) > 0) {
                    SBPDFCore.__Global.AddStringObjectToDictionary(V, "Name", SBPDFCore.__Global.EncodeTextString(authorName), encoding);
                }

                // Bit 2 of FAssemblyOptions is passed to EncodePDFDate as its flag argument.
                SBPDFCore.__Global.AddStringObjectToDictionary(V, "M", SBUtils.__Global.BytesOfString(SBPDFCore.__Global.
                    EncodePDFDate(Sig.SigningTime, (2 & FAssemblyOptions) == 2)), TPDFStringEncoding.
                    seBinary);

                if ((Sig.Location != null ? Sig.Location.Length : 0) > 0) {
                    SBPDFCore.__Global.AddStringObjectToDictionary(V, "Location", SBPDFCore.__Global.EncodeTextString(Sig.Location),
                        encoding);
                }

                // When GetTimeLen is not 1, any Reason the caller set is overwritten with an
                // expiry notice that includes the remaining days.
                if (SBUtils.__Global.GetTimeLen() != 1u)
                    Sig.Reason = String.Format("This signature was generated with a TIME-LIMITED version of SecureBlackbox that will expire in {0} days.", SBUtils.__Global.GetRemainingDays());

                if ((Sig.Reason != null ? Sig.Reason.Length : 0) > 0) {
                    SBPDFCore.__Global.AddStringObjectToDictionary(V, "Reason", SBPDFCore.__Global.EncodeTextString(Sig.Reason), encoding);
                }

                if ((Sig.ContactInfo != null ? Sig.ContactInfo.Length : 0) > 0) {
                    SBPDFCore.__Global.AddStringObjectToDictionary(V, "ContactInfo", SBPDFCore.__Global.EncodeTextString(Sig.ContactInfo),
                        encoding);
                }


                // Only certified and approval signatures get a Reference array; any other type
                // gets none.
                if (Sig.SignatureType == TSBPDFSignatureType.pstCertified) {
                    AddCertificationReferences(Sig, V);
                } else if (Sig.SignatureType == TSBPDFSignatureType.pstApproval) {
                    AddApprovalReferences(Sig, V);
                }

                // CustomData is stored under the key in FSignatureCustomDataName, using its own
                // encoding rather than the one chosen above.
                if ((Sig.CustomData != null ? ((System.Array)Sig.CustomData).Length : 0) > 0) {
                    SBPDFCore.__Global.AddStringObjectToDictionary(V, FSignatureCustomDataName, Sig.CustomData,
                        Sig.CustomDataEncoding);
                }
            } finally {
                // Runs on both success and failure, releasing the local placeholder buffer and
                // name string.
                SBUtils.__Global.ReleaseArray(ref contents);
                SBUtils.__Global.ReleaseString(ref authorName);
            }
        }

        /// <summary>
        /// Builds "YYYY.MM.DD hh:mm:ss" with zero padding, so month 3 becomes "03" and year 7
        /// becomes "0007".
        /// </summary>
        private string FormatDateTime(System.DateTime D) { string part = default;
            string result = SBStrUtils.__Global.EmptyString;
            try {
                part = SBStrUtils.__Global.IntToStr((int)(ushort)D.Year).PadLeft(4, '0');
                result = part + ".";
                part = SBStrUtils.__Global.IntToStr((int)(ushort)D.Month).PadLeft(2, '0');
                result = result + part + ".";
                part = SBStrUtils.__Global.IntToStr((int)(ushort)D.Day).PadLeft(2, '0');
                result = result + part + " ";
                part = SBStrUtils.__Global.IntToStr((int)(ushort)D.Hour).PadLeft(2, '0');
                result = result + part + ":";
                part = SBStrUtils.__Global.IntToStr((int)(ushort)D.Minute).PadLeft(2, '0');
                result = result + part + ":";
                part = SBStrUtils.__Global.IntToStr((int)(ushort)D.Second).PadLeft(2, '0');
                result = result + part;
            } finally {
                SBUtils.__Global.ReleaseString(ref part);
            }
            return result; }

        /// <summary>
        /// Collects the distinct codes of 128 or higher in first-seen order into EncodingDiff, up
        /// to its length, and lowers FirstChar to the smallest code below 128. 65535 from NextCharCode also
        /// lowers FirstChar.
        /// </summary>
        private void AppendEncString(string Str, ref int EncodingCount, uint[] EncodingDiff, ref int FirstChar) {
            string text = default;
            try {
                text = Str;
                uint code;
                int index = 0;
                while ((index <= (text != null ? text.Length : 0) - 1) && (EncodingCount < (EncodingDiff != null ?
                    ((System.Array)EncodingDiff).Length : 0))) {
                    // Index is passed by reference, so the loop relies on NextCharCode to move it
                    // forward. The loop also ends as soon as EncodingDiff is full, which leaves
                    // the rest of the string unscanned.
                    code = NextCharCode(text, ref index);
                    if (code < 128u || code == 65535u) {
						if (FirstChar > (int)code)
							FirstChar = (int)code;
                    } else { int i; bool found = false;
						// Linear search keeps the table free of duplicates, so each high code
						// takes exactly one slot.
						for (i = 0; i <= EncodingCount - 1; i++)
						{
							if (EncodingDiff[i] == code)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							EncodingDiff[EncodingCount] = code;
							EncodingCount++;
						}
					}
				}
            } finally { SBUtils.__Global.ReleaseString(ref
                text); }
        }

        /// <summary>
        /// Returns a literal string in parentheses, or a hex string in angle brackets when Unicode
        /// output is chosen. With AutoAdjustEncoding, each code of 128 or higher is replaced by 128
        /// plus its index in EncodingDiff; codes absent from the table are dropped, and 65535 is
        /// skipped.
        /// </summary>
        private string EncodeWidgetString(string Str, TElPDFSignatureWidgetProps P, int EncodingCount, uint[]
            EncodingDiff) { string text = default; uint code; int index, i;
            string result = SBStrUtils.__Global.EmptyString;
            try {
                if (P.AutoAdjustEncoding) {
                    text = Str;
                    index = 0;
					while ((index <= (text != null ? text.Length : 0) - 1) && (EncodingCount < (EncodingDiff != null ?
						((System.Array)EncodingDiff).Length : 0)))
					{
						code = NextCharCode(text, ref index);
						if (code == 65535u)
							continue;
						else if (code < 128u)
						{
							result += new string((char)(ushort)code, 1);
						} else {
							
							for (i = 0; i <= EncodingCount - 1; i++)
							{
								if (EncodingDiff[i] == code)
								{
									// Example: with EncodingDiff [233, 8364], code 8364 is written
									// as character 129.
									result += new string((char)(ushort)(128 + i), 1);
								}
							}
						}
					}
					result = "(" + result + ")"; return result;
				} else { if (!P.FSaveStringsInUnicodeEncoding) {
                        if (P.FOnConvertStringToAnsi != null) {
                             result = SBUtils.__Global.StringOfBytes(P.FOnConvertStringToAnsi(this, Str));
                        } else {
							result = Str;
                        }
                        result = "(" + result + ")"; return result;
                    }

                    text = Str;
                    int last = (text != null ? text.Length : 0) - 1;
                    index = 0;
                    if(index <= last) {
						last++;
						// Each UTF-16 code unit becomes four hex digits, so "A" yields 0041 and
						// the result is <0041>.
						do { result += SBUtils.__Global.IntToHex((int)text[index], 4);
							index++;
						} while (index != last); }
                }
                result = "<" + result + ">";
            } finally {
                SBUtils.__Global.ReleaseString(ref text);
            }
            return result; }

        /// <summary>
        /// Widths covers codes FirstChar to 127, followed by one slot per table entry. For example,
        /// FirstChar 32 and EncodingCount 2 give 98 entries and LastChar 129; code 127 sits at
        /// index 95, and EncodingDiff[0] at index 96.
        /// </summary>
        private void FillFontWidths(TElPDFSignature Sig, TElPDFSimpleFont SimpleFont, int FirstChar,
            int EncodingCount, uint[] EncodingDiff) {
            int[] widths = null; ushort[] glyphWidths; int width; int charCode;
            TSBPDFStandardType1Font font = __Global.GetPDFStandardType1Font(SimpleFont.BaseFont);
            if (font == TSBPDFStandardType1Font.psfSymbol || font == TSBPDFStandardType1Font.psfZapfDingbats ||
                font == TSBPDFStandardType1Font.psfUnknown) {
                // For Symbol, ZapfDingbats or unknown fonts, widths come only from the lookup
                // callback. Without the callback, FirstChar, LastChar and Widths are left
                // untouched.
                if (Sig.WidgetProps.FOnLookupGlyphWidth != null) {
                    SimpleFont.FirstChar = FirstChar;
                    SimpleFont.LastChar = 127 + EncodingCount;
                    SBUtils.__Global.SetLength(ref widths, EncodingCount + 128 - FirstChar);
                    for (charCode = FirstChar; charCode <= 127; charCode++)
                    {
                        width = 0;
                        // The callback receives width preset to 0 by reference and may replace it.
                        Sig.WidgetProps.FOnLookupGlyphWidth(this, charCode, ref width);
                        widths[charCode - FirstChar] = width;
                    }
                    for (int i = 0; i <= EncodingCount - 1; i++)
                    {
                        width = 0;
                        Sig.WidgetProps.FOnLookupGlyphWidth(this, (int)EncodingDiff[i], ref width);
                        widths[128 + i - FirstChar] = width;
                    }
                    SimpleFont.Widths = widths;
                }
			} else { SimpleFont.FirstChar = FirstChar;
                SimpleFont.LastChar = 127 + EncodingCount;
                SBUtils.__Global.SetLength(ref widths, EncodingCount + 128 - FirstChar);
                bool monospaced;
				switch (font)
				{
					case TSBPDFStandardType1Font.psfCourier:
					case TSBPDFStandardType1Font.psfCourierBold:
					case TSBPDFStandardType1Font.psfCourierOblique:
					case TSBPDFStandardType1Font.psfCourierBoldOblique:
						monospaced = true;
						break;
					default:
						monospaced = false;
						break;
				}
				if (monospaced)
				{
					for (charCode = FirstChar; charCode <= 127; charCode++)
					{
						// Courier variants default to 600 per glyph, which the callback may
						// override.
						width = 600;
						if (Sig.WidgetProps.FOnLookupGlyphWidth != null)
							Sig.WidgetProps.FOnLookupGlyphWidth(this, charCode, ref width);
						widths[charCode - FirstChar] = width;
					}
					for (int i = 0; i <= EncodingCount - 1; i++)
					{
						width = 600;
						if (Sig.WidgetProps.FOnLookupGlyphWidth != null)
							Sig.WidgetProps.FOnLookupGlyphWidth(this, (int)EncodingDiff[i], ref width);
						widths[128 + i - FirstChar] = width;
					}
				}
				else
				{
					switch (font)
					{
						case TSBPDFStandardType1Font.psfHelvetica:
							glyphWidths = __Global.Helvetica_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfHelveticaBold:
							glyphWidths = __Global.HelveticaBold_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfHelveticaOblique:
							glyphWidths = __Global.HelveticaOblique_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfHelveticaBoldOblique:
							glyphWidths = __Global.HelveticaBoldOblique_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfTimesRoman:
							glyphWidths = __Global.TimesRoman_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfTimesBold:
							glyphWidths = __Global.TimesBold_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfTimesItalic:
							glyphWidths = __Global.TimesItalic_FontGlyphWidths;
							break;
						case TSBPDFStandardType1Font.psfTimesBoldItalic:
							glyphWidths = __Global.TimesBoldItalic_FontGlyphWidths;
							break;
						default:
							glyphWidths = null;
							break;
					}
					for (charCode = FirstChar; charCode <= 127; charCode++)
					{
						// The built-in table width comes first; a callback, if set, may still
						// override it because the width is passed by reference.
						width = __Global.GetFontGlyphWidth(glyphWidths, (uint)charCode);
						if (Sig.WidgetProps.FOnLookupGlyphWidth != null)
							Sig.WidgetProps.FOnLookupGlyphWidth(this, charCode, ref width);
						widths[charCode - FirstChar] = width;
					}
					for (int i = 0; i <= EncodingCount - 1; i++)
					{
						width = __Global.GetFontGlyphWidth(glyphWidths, EncodingDiff[i]);
						if (Sig.WidgetProps.FOnLookupGlyphWidth != null)
							Sig.WidgetProps.FOnLookupGlyphWidth(this, (int)EncodingDiff[i], ref width);
						widths[128 + i - FirstChar] = width;
					}
				}
				SimpleFont.Widths = widths;
            }
        }
    }
}
