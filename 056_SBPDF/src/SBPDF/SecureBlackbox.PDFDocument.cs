/*
 * These helpers of the PDF document class work on the parsed object graph. They give pages their
 * own annotation arrays, hash a byte range of the document stream, flatten form field trees, and
 * build dotted field names. They also read signature reference dictionaries, find the widget for a
 * signature, and gather strings and streams with progress reporting. They share the document
 * stream FStream, the parsed file FPDFFile, the FSignatureEntries list and the per-page info
 * reached through the indexer. HashStreamRange moves FStream's position, and
 * CollectStringsAndStreams reports progress in the 45–84 band.
 */
namespace SBPDF
{
    using SBPDFCore;
    using SBUtils;

    /// <summary>
    /// Represents a PDF document.
    /// </summary>
    public partial class TElPDFDocument : TSBControlBase
    {
        /// <summary>
        /// Finds every other page whose Annots entry is a reference to the same indirect array that
        /// P's Annots references. Each such page gets its own new indirect array holding fresh
        /// references with the same object and generation numbers. After this, changes to one
        /// page's annotation list no longer show up on the others.
        /// </summary>
        private void HidePhysicalPage(TElPDFObject P, TElPDFObject Page)
        {
            if (!(P is TElPDFIndirect))
                return;
            TElPDFObject annots = ((TElPDFDictionary) ((TElPDFIndirect) P).Obj).GetItemByName("Annots");
            if (annots == null)
                return;

            // Only a referenced Annots array can be shared, so a direct Annots value ends the
            // method; annots then holds the referenced indirect object, whose identity is compared
            // for each page below.
            if (!(annots is TElPDFRef))
                return;
            annots = ((TElPDFRef) annots).Obj;
            TElPDFArray annotsArray;
            if (annots != null && ((TElPDFIndirect) annots).Obj is TElPDFArray)
                annotsArray = (TElPDFArray) ((TElPDFIndirect) annots).Obj;
            else
                return;

            TElPDFObject pageObj;
            TElPDFObject newArray;
            TElPDFObject pageAnnots;
            int objNumber = 0;
            int genNumber = 0;
            int i, j, lastEntry;
            int lastPage = PageInfoCount - 1;

            for (i = 0; i <= lastPage; i++)
            {
                pageObj = this[i].FPageObj;
                pageObj = pageObj.Parent;
                // The page matching Page keeps the original shared array; every other page found
                // is repointed to a copy.
                if (pageObj == Page)
                    continue;

                if (!(pageObj is TElPDFIndirect))
                    continue;
                pageAnnots = ((TElPDFDictionary) ((TElPDFIndirect) pageObj).Obj).GetItemByName("Annots");
                // Pages are matched by object identity with the indirect that P's Annots
                // references, not by comparing array contents.
                if (pageAnnots == null || !(pageAnnots is TElPDFRef) || (object) ((TElPDFRef) pageAnnots).Obj != (object) annots)
                    continue;
                newArray = new TElPDFArray(FPDFFile);
                lastEntry = (int) (annotsArray.Count - 1);

                // Only reference entries are copied into the new array; direct annotation objects
                // in the shared array are not carried over.
                for (j = 0; j <= lastEntry; j++)
                {
                    if (annotsArray[j] is TElPDFRef)
                        ((TElPDFArray) newArray).Add(CreateReference(((TElPDFRef) annotsArray[j]).ObjNumber, ((TElPDFRef) annotsArray[j]).GenNumber));
                }
                ((TElPDFArray) newArray).Render = true;
                // CreateIndirectObject writes the new object and generation numbers into objNumber
                // and genNumber, which the next line turns into the page's Annots reference; the
                // two variables are reused on each iteration.
                CreateIndirectObject(newArray, ref objNumber, ref genNumber);
                ((TElPDFDictionary) ((TElPDFIndirect) pageObj).Obj).SetItemByName("Annots", (TElPDFObject) CreateReference(objNumber, genNumber));
                ((TElPDFIndirect) pageObj).XrefAdd();
            }
        }

        /// <summary>
        /// Feeds Count bytes of FStream, starting at StartOffset, to Handler.HashBlock in chunks of
        /// at most 8192 bytes; afterwards FStream is left positioned just past the last byte read.
        /// </summary>
        internal void HashStreamRange(TElPDFSecurityHandler Handler, int StartOffset, int Count)
        {
            byte[] buf = null;
            SBUtils.__Global.SetLength(ref buf, 8192);
            try
            {
                FStream.Position = StartOffset;
                int toRead;
                int readed;
                while (Count > 0)
                {
                    // Each chunk is the smaller of the bytes still due and the buffer size, e.g.
                    // Count 20000 gives reads of 8192, 8192 and 3616.
                    toRead = (int)SBUtils.__Global.Min((long)Count, (long)((buf != null)?buf.Length:0));
                    readed = FStream.Read(buf, 0, toRead);
                    Handler.HashBlock(buf, 0, readed);
                    Count -= readed;
                    // A zero-byte read ends the loop, so a range running past the end of the
                    // stream hashes only the bytes present and raises no error.
                    if (readed == 0)
                        break;
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref buf);
            }
        }

        /// <summary>
        /// Linear search of FSignatureEntries comparing each entry's FObject by reference with
        /// SigObj.
        /// </summary>
        private bool CheckSignatureAlreadyExtracted(TElPDFObject SigObj)
        {
            int i;
            bool result = false;
            int last = FSignatureEntries.Count - 1;
            for (i = 0; i <= last; i++)
                if (((TElPDFSignature) FSignatureEntries[i]).FObject == SigObj)
                {
                    result = true;
                    break;
                }

            return result;
        }

        /// <summary>
        /// Replaces F with a flattened list of the fields and all their dictionary descendants,
        /// each kid placed right after its parent in Kids order. For example, F=[A,D] where A has
        /// kids B and C gives F=[A,B,C,D]. Kids may be direct dictionaries or references, which are
        /// resolved through Obj.Obj.
        /// </summary>
        private void ExpandFieldKids(ArrayList F)
        {
            ArrayList pending = new ArrayList();
            try
            {
                TElPDFObject kids;
                TElPDFObject kid;
                int i, index, n;
                int last = F.Count - 1;

                for (i = 0; i <= last; i++)
                    pending.Add(F[i]);
                F.Clear();
                index = 0;

                // pending is never shrunk; index walks forward while inserted kids extend it, so
                // the loop ends once every queued item has been visited.
                while (pending.Count > index)
                {
                    kids = ((TElPDFDictionary)pending[index]).GetItemByName("Kids");
                    if (kids is TElPDFRef && ((TElPDFRef) kids).Obj != null)
                        kids = ((TElPDFRef) kids).Obj.Obj;
                    if (kids is TElPDFArray)
                    {
                        last = (int) ((TElPDFArray) kids).Count - 1;
                        n = 0;

                        for (i = 0; i <= last; i++)
                        {
                            kid = ((TElPDFArray) kids)[i];
                            if (kid is TElPDFRef && ((TElPDFRef) kid).Obj != null)
                                kid = ((TElPDFRef) kid).Obj.Obj;
                            // A kid already in F is not queued again, which keeps fields already
                            // emitted from being expanded a second time.
                            if (kid is TElPDFDictionary && F.IndexOf(kid) < 0)
                            {
                                // The n-th kid inserted goes n places after the item being
                                // processed, so kids stay in array order right behind their
                                // parent. When that position is past the end of pending, the kid
                                // is appended instead.
                                if (++n > (pending.Count - index))
                                    pending.Add(kid);
                                else
                                    pending.Insert(n + index, kid);
                            }
                        }
                    }
                    // An item can be queued twice, for example when two parents list it, but only
                    // its first visit adds it to F.
                    if (F.IndexOf(pending[index]) < 0)
                        F.Add(pending[index]);
                    index++;
                }
            }
            finally
            {
                // The temporary list is passed through FreeAndNil in finally, so it is released
                // even when a cast above throws.
                object tmp = pending;
                SBUtils.__Global.FreeAndNil(ref tmp);
                pending = (ArrayList) tmp;
            }
        }

        /// <summary>
        /// Same flattening as ExpandFieldKids, but it consumes pending from the front. Kids are inserted
        /// directly after the head, so the output is in pre-order. For example, F=[A] where A has
        /// kids B and C gives pending [A,B,C], then F=[A] with [B,C] left to process.
        /// </summary>
        private void SortSignatureFields(ArrayList F)
        {
            ArrayList pending = new ArrayList();
            try
            {
                TElPDFObject kids, kid;
                int i, n;
                int last = F.Count - 1;

                for (i = 0; i <= last; i++)
                    pending.Add(F[i]);

                F.Clear();
                while (pending.Count > 0)
                {
                    kids = ((TElPDFDictionary) pending[0]).GetItemByName("Kids");
                    if (kids is TElPDFRef && ((TElPDFRef) kids).Obj != null)
                        kids = ((TElPDFRef) kids).Obj.Obj;
                    if (kids is TElPDFArray)
                    {
                        last = (int) ((TElPDFArray) kids).Count - 1;
                        n = 0;

                        for (i = 0; i <= last; i++)
                        {
                            kid = ((TElPDFArray) kids)[i];
                            if (kid is TElPDFRef && ((TElPDFRef) kid).Obj != null)
                                kid = ((TElPDFRef) kid).Obj.Obj;
                            // Kid n goes to position n, so the kids follow the head at position 0
                            // in their array order.
                            if (kid is TElPDFDictionary && F.IndexOf(kid) < 0)
                                pending.Insert(++n, kid);
                        }
                    }
                    // Unlike ExpandFieldKids, the head is added to F without an IndexOf check.
                    F.Add(pending[0]);
                    pending.RemoveAt(0);
                }
            }
            finally
            {
                object tmp = pending;
                SBUtils.__Global.FreeAndNil(ref tmp);
                pending = (ArrayList) tmp;
            }
        }

        /// <summary>
        /// Builds the dotted full name by walking up Parent links from ADict and prefixing each
        /// ancestor's non-empty T value. For example, local name "sig" under a parent with T
        /// "form", itself under T "root", gives "root.form.sig". ADict's own T is not read; the
        /// caller supplies ALocalName.
        /// </summary>
        private string GetFullFieldName(TElPDFDictionary ADict, string ALocalName)
        {
            TElPDFDictionary current, parent;
            TElPDFObject parentObj;
            string name;
            string result = ALocalName;
            current = ADict;
            while (current != null)
            {
                parentObj = ((TElPDFDictionary) current).GetItemByName("Parent");
                if (parentObj is TElPDFRef && ((TElPDFIndirect) ((TElPDFRef) parentObj).Obj).Obj is TElPDFDictionary)
                    parent = (TElPDFDictionary) ((TElPDFIndirect) ((TElPDFRef) parentObj).Obj).Obj;
                else if (parentObj is TElPDFDictionary)
                    parent = (TElPDFDictionary) parentObj;
                else
                    parent = null;
                // A dictionary whose Parent is itself ends the walk instead of looping forever on
                // that entry.
                if (current == parent)
                    current = null;
                else
                    current = parent;

                if (current != null)
                {
                    name = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(current, "T", false));
                    // An ancestor with a missing or empty T adds no segment and no extra dot.
                    if ((name != null? name.Length : 0) > 0)
                        result = name + "." + result;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps P 3 to 3 and 2 to 1; P 1 and any other value give 0.
        /// </summary>
        private short AllowedChangesFromPerms(int P)
        {
            short result;
            if (P == 3)
                result = (short) 3;
            else if (P == 2)
                result = (short) 1;
            else
                result = (short) 0;

            return result;
        }

        /// <summary>
        /// Adds one reference entry to Entry for each item of References, loading it from the
        /// resolved dictionary.
        /// </summary>
        private void ExtractSigRefInformation(TElPDFArray References, TElPDFSignature Entry)
        {
            TElPDFObject reference;
            TElPDFSigRefEntry refEntry;
            int i;
            int last = (int) (References.Count - 1);
            for (i = 0; i <= last; i++)
            {
                reference = References[i];
                // A reference whose Obj is null stays a TElPDFRef, so it fails the dictionary test
                // and raises the error below, as any non-dictionary item does.
                if (reference is TElPDFRef && ((TElPDFRef) reference).Obj != null)
                    reference = ((TElPDFRef) reference).Obj.Obj;
                if (reference is TElPDFDictionary)
                {
                    refEntry = Entry.AddEntry();
                    refEntry.LoadFromDictionary((TElPDFDictionary) reference);
                    // Both fields are overwritten per entry, so with several references the last
                    // one wins; AllowedChanges changes only for entries with TransformMethod 1.
                    Entry.FMDPHashAlgorithm = refEntry.DigestMethod;
                    if (refEntry.TransformMethod == 1)
                        Entry.AllowedChanges = AllowedChangesFromPerms(refEntry.FP);
                }
                else
                    throw new EElPDFDocumentError(721186, "Invalid signature information");
            }
        }

        /// <summary>
        /// Looks through the document's AcroForm Fields array from the last field to the first. It
        /// returns the first non-null result from FindFieldWidget, or null if the Root, AcroForm or Fields
        /// structure is missing or has the wrong type.
        /// </summary>
        private TElPDFDictionary FindWidgetForSignature(ref ArrayList Processed, TElPDFDictionary Dictionary)
        {
            TElPDFObject root, acroForm, fields;
            int i;
            TElPDFDictionary result = null;
            // Root must be a resolved reference to a dictionary, while AcroForm and Fields below
            // may be either direct or referenced.
            root = FPDFFile.Trailer.GetItemByName("Root");
            if (root != null && root is TElPDFRef && ((TElPDFRef) root).Obj != null && ((TElPDFRef) root).Obj.Obj is TElPDFDictionary)
            {
                root = ((TElPDFRef) root).Obj.Obj;
                acroForm = ((TElPDFDictionary) root).GetItemByName("AcroForm");
                if (acroForm is TElPDFRef && ((TElPDFRef) acroForm).Obj != null && ((TElPDFRef) acroForm).Obj.Obj is TElPDFDictionary)
                    acroForm = ((TElPDFRef) acroForm).Obj.Obj;
                else if (!(acroForm is TElPDFDictionary))
                    return result;

                fields = ((TElPDFDictionary) acroForm).GetItemByName("Fields");
                if (fields is TElPDFRef && ((TElPDFRef) fields).Obj != null && ((TElPDFRef) fields).Obj.Obj is TElPDFArray)
                    fields = ((TElPDFRef) fields).Obj.Obj;
                else if (!(fields is TElPDFArray))
                    return result;
                // A fresh Processed list is shared by every FindFieldWidget call in this search,
                // so visited objects are tracked across the whole Fields array. In the finally
                // block it passes through FreeAndNil, and the resulting value is what the caller's
                // ref variable holds.
                Processed = new ArrayList();
                try
                {
                    // Fields are searched from last to first, so when several fields match, the
                    // one nearest the end of the array is returned.
                    for (i = (int) (((TElPDFArray) fields).Count - 1); i >= 0; i--)
                    {
                        result = FindFieldWidget(((TElPDFArray) fields)[i], (TElPDFArray) fields, Processed, Dictionary);
                        if (result != null)
                            break;
                    }
                }
                finally
                {
                    object tmp = Processed;
                    SBUtils.__Global.FreeAndNil(ref tmp);
                    Processed = (ArrayList) tmp;
                }
            }

            return result;
        }

        /// <summary>
        /// Walks every object reachable from the starting items of ComplexList breadth-first,
        /// appending each child to ComplexList as it goes. Strings and streams are copied once each
        /// into OpaqueList, as selected by the two flags. ComplexList is not deduplicated, so an
        /// object reached twice is walked twice.
        /// </summary>
        private void CollectStringsAndStreams(ArrayList ComplexList, ArrayList OpaqueList, bool IncludeStrings, bool IncludeStreams)
        {
            TElPDFObject item;
            TElPDFDictionary dict;
            int i;
            int lastPercent = 0;
            int percent, index;

            index = 0;
            while (ComplexList.Count > index)
            {
                item = ((TElPDFObject)ComplexList[index]);
                if (item is TElPDFString && IncludeStrings && OpaqueList.IndexOf(item) < 0)
                    OpaqueList.Add(item);
                if (item is TElPDFStream)
                {
                    if (IncludeStreams && OpaqueList.IndexOf(item) < 0)
                        OpaqueList.Add(item);
                    dict = ((TElPDFStream) item).Dict;
                    // A stream's dictionary items are walked as well, so strings and streams
                    // inside stream dictionaries are also collected.
                    for (i = 0; i <= (int) (dict.Count - 1); i++)
                        ComplexList.Add(((TElPDFArray) dict)[i]);
                }
                else if (item is TElPDFDictionary)
                {
                    dict = (TElPDFDictionary) item;
                    for (i = 0; i <= (int) (dict.Count - 1); i++)
                        ComplexList.Add(((TElPDFArray) dict)[i]);
                }
                else if (item is TElPDFArray)
                {
                    for (i = 0; i <= (int) (((TElPDFArray) item).Count - 1); i++)
                        ComplexList.Add(((TElPDFArray) item)[i]);
                }

                index++;
                // ComplexList grows while it is walked, so the raw ratio can fall; it is clamped
                // to the previous value so progress never goes backwards. For example, index 10 of
                // 40 gives 25, and index 11 of 100 would give 11, which stays 25.
                percent = (int) (index * 100L / ComplexList.Count);
                if (percent < lastPercent)
                    percent = lastPercent;
                lastPercent = percent;
                // Progress maps 0–100 onto 45–84, e.g. 25 gives 45 + 975/100 = 54; a false return
                // from DoProgress aborts the walk with an exception.
                if (!DoProgress(45 + percent * 39 / 100))
                    throw new EElPDFDocumentError(720901, "Operation was interrupted by user");
            }
        }

        /// <summary>
        /// Recursively removes Obj and every stream dictionary, dictionary or array item under it
        /// from List; it adds nothing to List.
        /// </summary>
        private void CollectObjectStringsAndStreams(ArrayList List, TElPDFObject Obj)
        {
            TElPDFDictionary dict;
            int i;
            // IndexOf and RemoveAt drop only the first occurrence, so an object listed twice in
            // List keeps its second copy.
            int index = List.IndexOf(Obj);
            if (index >= 0)
                List.RemoveAt(index);

            int last;
            if (Obj is TElPDFStream)
            {
                dict = ((TElPDFStream) Obj).Dict;
                last = (int) (dict.Count - 1);
                for (i = 0; i <= last; i++)
                    CollectObjectStringsAndStreams(List, ((TElPDFArray) dict)[i]);
            }
            else if (Obj is TElPDFDictionary)
            {
                dict = (TElPDFDictionary) Obj;
                last = (int) (dict.Count - 1);
                for (i = 0; i <= last; i++)
                    CollectObjectStringsAndStreams(List, ((TElPDFArray) dict)[i]);
            }
            else if (Obj is TElPDFArray)
            {
                last = (int) (((TElPDFArray) Obj).Count - 1);
                for (i = 0; i <= last; i++)
                    CollectObjectStringsAndStreams(List, ((TElPDFArray) Obj)[i]);
            }
        }
    }

}
