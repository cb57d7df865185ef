/*
 * Reads a loaded PDF's signature data into the document's collections: revocation data from the
 * DSS, a usage-rights signature under the catalog's Perms/UR3 entry, filled signature fields as
 * TElPDFSignature entries in FSignatureEntries, and unfilled ones as TElPDFSignatureInfo records
 * in FEmptySigFields. Candidate field dictionaries come from the AcroForm Fields array and, when
 * FExtractSignaturesFromPages is set, from page Annots arrays. Pages are found through the loaded
 * FPageInfos or, if none are loaded, by walking the page tree. The candidates are ordered by
 * SortSignatureFields before each one whose FT is Sig is examined. Failures while parsing one
 * signature go through DefaultExceptionHandler, which either rethrows or lets that entry be
 * dropped. FSignatureEntries is sorted with TSignatureSortFunc at the end.
 */
using System;
using SBPDFCore;
using SBUtils;
namespace SBPDF {

//------------------------- TElPDFDocument --------------------------------

public partial class TElPDFDocument : TSBControlBase
{
    /// <summary>
    /// Fills FSignatureEntries, FEmptySigFields and FUsedSignatureNames from the parsed file in
    /// FPDFFile, and adds to them rather than clearing them first. Every reference is resolved by
    /// hand through TElPDFRef.Obj.Obj. A reference whose Obj is null is either left as the
    /// TElPDFRef itself, which then fails the following type test, or set to null, so unresolved
    /// objects are skipped rather than raising errors.
    /// </summary>
    protected internal void 
        ExtractFileSignatureInformation()
    {
        TElPDFObject obj, perms, sig, v, val, sv, lck;
        TElPDFArray fieldsArr;
        TElPDFSignature sig_info;
        string name;
        TElPDFSignatureInfo empty_sig_field;
        TElPDFDictionary dict;
        int flags;
        TElPDFArray array;
        TElPDFObject item_item;
        string s;
        int algo_id;
        int i, k;
        // Work list for the page-tree walk: it starts with the Pages root and ends holding only
        // leaf page dictionaries, in document order.
        ArrayList objstack;
        TElPDFDictionary catalog;
        TSignatureSortFunc compar;
        object free_obj;
        // stemp and spext start as null because finally blocks release them even when they were
        // never assigned.
        string stemp = null;
        string spext = null;

        // Runs before anything else and does not depend on the catalog, so DSS revocation data is
        // collected even when Root cannot be resolved below.
        ExtractRevocationInfoFromDSS(FDSSRevocationInfo);

        // step 1: extracting usage rights signature from root permissions
        obj = FPDFFile.Trailer.GetItemByName("Root");

        // All field and signature extraction is nested under this test. If the trailer's Root is
        // not a resolved reference to a dictionary, only the DSS step and the final sort run.
        if ((obj is TElPDFRef) && ((obj as TElPDFRef).Obj != null) && 
            ((obj as TElPDFRef).Obj.Obj is TElPDFDictionary))
        {
            // Perms may be stored inline or by reference; the reference is unwrapped next, and
            // anything that is not a dictionary skips the usage-rights step.
            perms = ((obj as TElPDFRef).Obj.Obj as TElPDFDictionary).
                GetItemByName("Perms");

            if (perms is TElPDFRef && (perms as TElPDFRef).Obj != null)
                perms = (perms as TElPDFRef).Obj.Obj;

            if (perms != null && perms is TElPDFDictionary)
            {
                sig = (perms as TElPDFDictionary).GetItemByName("UR3");

                if (sig is TElPDFRef && (sig as TElPDFRef).Obj != null)
                    sig = (sig as TElPDFRef).Obj.Obj;

                if (sig is TElPDFDictionary)
                {
                    // The signature object is created before parsing so that the catch block can
                    // free it if ExtractSignatureInformation throws.
                    sig_info = new TElPDFSignature(this);

                    try
                    {
                        // A usage-rights signature has no form field, so null is passed where
                        // filled fields pass their field dictionary.
                        ExtractSignatureInformation(sig as TElPDFDictionary, null, sig_info);
                        sig_info.FCalculated = true;
                        sig_info.FObject = sig;
                        // A usage-rights signature has no T entry, so a name is made from a random
                        // number generated with a bound of 1000000000, e.g.
                        // "UsageRightsSignature-123456789".
                        sig_info.FSignatureName = "UsageRightsSignature-" + 
                            SBStrUtils.__Global.IntToStr((long)(SBRandom.__Global.SBRndGenerate(1000000000u)));

                        // The entry is added only after all of its fields are set, so a parse
                        // failure never leaves a partial entry in the list.
                        FSignatureEntries.Add(sig_info);
                    }
                    catch (Exception E)
                    {
                        // DefaultExceptionHandler decides the outcome. On true the exception
                        // propagates out of the whole method; on false this signature is freed and
                        // extraction carries on.
                        if (SBUtils.__Global.DefaultExceptionHandler(E))
                            throw;

                        free_obj = sig_info;
                        SBUtils.__Global.FreeAndNil(ref free_obj);
                        sig_info = null;
                    }
                }
            }

            // Collects field dictionaries from both sources before any of them is processed, so
            // that SortSignatureFields can order the combined set.
            ArrayList fields_list = new ArrayList();

            try
            {
                // obj was reused for Perms handling only through perms and sig, so Root is re-read
                // here from dict, which still points at the catalog.
                dict = ((obj as TElPDFRef).Obj.Obj as TElPDFDictionary);
                obj = dict.GetItemByName("AcroForm");

                if (obj is TElPDFRef && (obj as TElPDFRef).Obj != null)
                    obj = (obj as TElPDFRef).Obj.Obj;

                if (obj != null && obj is TElPDFDictionary)
                {
                    obj = (obj as TElPDFDictionary).GetItemByName("Fields");

                    if (obj is TElPDFRef && (obj as TElPDFRef).Obj != null)
                        obj = (obj as TElPDFRef).Obj.Obj;

                    if (obj is TElPDFArray)
                    {
                        fieldsArr = obj as TElPDFArray;
                        // Only the direct entries of Fields are gathered. A reference with a null
                        // target becomes null here and is dropped by the dictionary test below.
                        for (i = 0; i <= (int)fieldsArr.Count - 1; i++)
                        {
                            if (fieldsArr[i] is TElPDFRef)
                            {
                                if ((fieldsArr[i] as TElPDFRef).Obj != null)
                                    obj = (fieldsArr[i] as TElPDFRef).Obj.Obj;
                                else
                                    obj = null;
                            }
                            else
                                obj = fieldsArr[i];

                            if (obj is TElPDFDictionary)
                                fields_list.Add(obj);
                        }
                    }
                }

                // Page annotations are scanned only on request. This can find signature widgets
                // that are not listed in AcroForm Fields.
                if (FExtractSignaturesFromPages)
                {
                    catalog = GetDocumentCatalog();

                    if (catalog != null)
                        obj = catalog.GetItemByName("Pages");

                    if (obj is TElPDFRef && (obj as TElPDFRef).Obj != null)
                        obj = (obj as TElPDFRef).Obj.Obj;

                    if (obj is TElPDFDictionary)
                    {
                        objstack = new ArrayList();

                        try
                        {
                            // When page infos are already loaded, their page objects are used
                            // directly and the tree walk is skipped.
                            if (FPageInfos.Count > 0)
                            {
                                for (i = 0; i <= FPageInfos.Count - 1; i++)
                                    objstack.Add((FPageInfos[i] as TElPDFPageInfo).PageObject);
                            }
                            else
                            {
                                objstack.Add(obj);
                                
                                // Walks the page tree in place. A Pages node is replaced by its
                                // kids at the same position, so i stays put and the kids are
                                // examined next. For a leaf, i moves on. Example: [root] with
                                // root.Kids=[A,B] and A.Kids=[p1,p2] becomes [A,B], then
                                // [p1,p2,B], and p1, p2 and B remain.
                                i = 0;
                                while (i < objstack.Count)
                                {
                                    dict = objstack[i] as TElPDFDictionary;

                                    try
                                    {
                                        // The default "Pages" means a dictionary without a Type
                                        // entry is treated as an intermediate node and expanded if
                                        // it has Kids.
                                        stemp = SBPDFCore.__Global.GetNameObjectFromDictionary(dict, "Type", "Pages", false);

                                        if (SBUtils.__Global.CompareStr(stemp, "Pages") == 0)
                                        {
                                            obj = SBPDFCore.__Global.GetArrayObjectFromDictionary(dict, "Kids", false);

                                            if (obj is TElPDFRef && (obj as TElPDFRef).Obj != null)
                                                obj = (obj as TElPDFRef).Obj.Obj;

                                            if (obj is TElPDFArray)
                                            {
                                                // Kids are inserted starting right after the current
                                                // node, and j advances per insert so they keep their
                                                // array order; non-dictionary kids are skipped.
                                                int j = i + 1;
                                                for (int j1 = 0; j1 <= (int)(obj as TElPDFArray).Count - 1; j1++)
                                                {
                                                    item_item = (obj as TElPDFArray)[j1];

                                                    if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                        item_item = (item_item as TElPDFRef).Obj.Obj;

                                                    if (item_item is TElPDFDictionary)
                                                    {
                                                        objstack.Insert(j, item_item);
                                                        j++;
                                                    }
                                                }
                                            }

                                            // The expanded node is removed even when Kids is
                                            // missing or not an array, so such a node simply
                                            // disappears from the list.
                                            objstack.RemoveAt(i);
                                        }
                                        else
                                            i++;
                                    }
                                    finally
                                    {
                                        // stemp is released on every iteration, including when a
                                        // lookup throws.
                                        SBUtils.__Global.ReleaseString(ref stemp);
                                    }
                                }
                            }

                            // Scans each page's Annots array; entries that are not dictionaries,
                            // or are references with null targets, are skipped.
                            for (i = 0; i <= objstack.Count - 1; i++)
                            {
                                dict = objstack[i] as TElPDFDictionary;
                                obj = dict.GetItemByName("Annots");

                                if (obj is TElPDFRef && (obj as TElPDFRef).Obj != null)
                                    obj = (obj as TElPDFRef).Obj.Obj;

                                if (obj is TElPDFArray)
                                {
                                    array = obj as TElPDFArray;
                                    for (int j = 0; j <= (int)array.Count - 1; j++)
                                    {
                                        obj = array[j];

                                        if (obj is TElPDFRef)
                                        {
                                            if ((obj as TElPDFRef).Obj != null)
                                                obj = (obj as TElPDFRef).Obj.Obj;
                                            else
                                                obj = null;
                                        }

                                        if (obj is TElPDFDictionary)
                                        {
                                            // An annotation with Kids is kept whatever its type,
                                            // since it may be a field parent whose FT is checked
                                            // later; one without Kids is kept only if its own FT
                                            // is Sig.
                                            sv = (obj as TElPDFDictionary).GetItemByName("Kids");

                                            if (sv != null)
                                                fields_list.Add(obj);
                                            else
                                            {
                                                sv = (obj as TElPDFDictionary).GetItemByName("FT");
                                                // The FT name is lower-cased before comparing, so
                                                // "Sig", "SIG" and "sig" all match.
                                                if (sv is TElPDFName && SBStrUtils.__Global.StringToLowerInvariant((sv as TElPDFName).Name) == "sig")
                                                    fields_list.Add(obj);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            objstack = null;
                        }
                    }
                }

                // Orders the combined candidates before names are recorded and entries created, so
                // FUsedSignatureNames and FEmptySigFields follow the sorted order.
                SortSignatureFields(fields_list);
                
                for (i = 0; i <= fields_list.Count - 1; i++)
                {
                    v = fields_list[i] as TElPDFObject;
                    if (v is TElPDFRef && (v as TElPDFRef).Obj != null)
                        v = (v as TElPDFRef).Obj.Obj;

                    if (v is TElPDFDictionary)
                    {
                        sv = (v as TElPDFDictionary).GetItemByName("FT");
                        // Only candidates carrying their own FT of Sig are processed; others, such
                        // as parents without FT, are passed over.
                        if (sv is TElPDFName && SBStrUtils.__Global.StringToLowerInvariant((sv as TElPDFName).Name) == "sig")
                        {
                            // T is the partial field name, decoded as a PDF text string; it may be
                            // null or empty when T is absent.
                            name = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(v as 
                                TElPDFDictionary, "T", false));

                            try
                            {
                                // Every non-empty partial name is recorded, whether the field is
                                // signed or empty.
                                if (name != null && name.Length > 0)
                                    FUsedSignatureNames.Add(name);

                                // step 2.1: extract signatures from filled signature fields
                                val = (v as TElPDFDictionary).GetItemByName("V");

                                // A field counts as signed only when V is a reference whose target
                                // is a dictionary. A V stored inline, or any other value, matches
                                // neither this branch nor the empty-field branch, so that field
                                // yields no record.
                                if (val is TElPDFRef && (val as TElPDFRef).Obj != null && 
                                    (val as TElPDFRef).Obj.Obj is TElPDFDictionary)
                                {
                                    sig = (val as TElPDFRef).Obj.Obj;

                                    // The same signature dictionary can be reached through both
                                    // AcroForm and page annotations, so one that has already been
                                    // extracted is not added a second time.
                                    if (!CheckSignatureAlreadyExtracted(sig))
                                    {
                                        sig_info = new TElPDFSignature(this);
                                        try
                                        {
                                            // Unlike the usage-rights case, the field dictionary
                                            // is passed alongside the signature dictionary.
                                            ExtractSignatureInformation(sig as TElPDFDictionary, v as TElPDFDictionary, sig_info);
                                            sig_info.FCalculated = true;
                                            sig_info.FObject = sig;
                                            sig_info.FSignatureName = name;
                                            // The full name is built from the field
                                            // dictionary, as the empty-field branch also builds it
                                            // from the field dictionary.
                                            sig_info.FFullSignatureName = GetFullFieldName(v as TElPDFDictionary, name);

                                            FSignatureEntries.Add(sig_info);
                                        }
                                        catch (Exception E)
                                        {
                                            // Same policy as for the usage-rights signature:
                                            // either rethrow out of the method or drop this
                                            // signature and continue with the next field.
                                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                                throw;

                                            free_obj = sig_info;
                                            SBUtils.__Global.FreeAndNil(ref free_obj);
                                            sig_info = null;
                                        }
                                    }
                                }
                                else if (val == null)
                                {
                                    // Reached only when V is entirely absent; the record is filled
                                    // step by step and added to FEmptySigFields at the end,
                                    // whatever optional entries are found.
                                    empty_sig_field = new TElPDFSignatureInfo();

                                    // step 2.2: we've got an empty field, it means it is signable

                                    // step 2.2.1: get field names and flags
                                    empty_sig_field.FFieldName = name;

                                    // The full name is built from the field dictionary and the
                                    // partial name, the same way as for signed fields.
                                    empty_sig_field.FFullFieldName = GetFullFieldName(v as TElPDFDictionary, name);
                                    empty_sig_field.FMappingName = SBPDFCore.__Global.DecodeTextString(
                                        SBPDFCore.__Global.GetStringObjectFromDictionary(v as TElPDFDictionary,
                                                                      "TM", false));
                                    empty_sig_field.FAlternateName = SBPDFCore.__Global.DecodeTextString
                                        (SBPDFCore.__Global.GetStringObjectFromDictionary(v as TElPDFDictionary,
                                                                       "TU", false));

                                    // FAnnotObject holds the field dictionary itself, even when
                                    // the widget found later is one of its kids.
                                    empty_sig_field.FAnnotObject = v;

                                    // Only the lowest three bits of Ff are copied, so other bits
                                    // are dropped. Example: Ff=6 gives 6, and Ff=9 gives 1.
                                    empty_sig_field.FFieldFlags = 0;
                                    flags = SBPDFCore.__Global.GetIntObjectFromDictionary(v as TElPDFDictionary,
                                                                       "Ff", 0, false);
                                    if ((flags & 1) == 1)
                                        empty_sig_field.FFieldFlags = empty_sig_field.FFieldFlags | 1;
                                    if ((flags & 2) == 2)
                                        empty_sig_field.FFieldFlags = empty_sig_field.FFieldFlags | 2;
                                    if ((flags & 4) == 4)
                                        empty_sig_field.FFieldFlags = empty_sig_field.FFieldFlags | 4;

                                    // step 2.2.2: get field seed-value information
                                    empty_sig_field.FRequiredConstraints = 0;
                                    // Seed-value constraints are read only if SV is present;
                                    // otherwise FRequiredConstraints stays 0 and the other
                                    // SV-derived members keep their initial values.
                                    sv = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(v as TElPDFDictionary,
                                                                           "SV", false);
                                    if (sv != null)
                                    {
                                        // The lowest nine bits of the SV's Ff are copied one by
                                        // one into FRequiredConstraints. Example: Ff=0x205 gives
                                        // 5, because 0x200 is outside the copied range.
                                        flags = SBPDFCore.__Global.GetIntObjectFromDictionary(sv as TElPDFDictionary,
                                                                           "Ff", 0, false);
                                        if ((flags & 1) == 1)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 1;
                                        if ((flags & 2) == 2)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 2;
                                        if ((flags & 4) == 4)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 4;
                                        if ((flags & 8) == 8)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 8;
                                        if ((flags & 0x10) == 16)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 16;
                                        if ((flags & 0x20) == 32)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 32;
                                        if ((flags & 0x40) == 64)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 64;
                                        if ((flags & 0x80) == 128)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 128;
                                        if ((flags & 0x100) == 256)
                                            empty_sig_field.FRequiredConstraints = empty_sig_field.
                                                FRequiredConstraints | 256;

                                        // Filter falls back to an empty string when missing.
                                        empty_sig_field.FRequiredFilter = SBPDFCore.__Global.GetNameObjectFromDictionary
                                            (sv as TElPDFDictionary, "Filter", "", false);

                                        // Each SubFilter entry that is a name is appended; entries
                                        // of other types are ignored.
                                        array = SBPDFCore.__Global.GetArrayObjectFromDictionary
                                            (sv as TElPDFDictionary, "SubFilter", false);

                                        if (array != null)
                                        {
                                            for (k = 0; k <= (int)array.Count - 1; k++)
                                            {
                                                item_item = array[k];
                                                if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                    item_item = (item_item as TElPDFRef).Obj.Obj;

                                                if (item_item is TElPDFName)
                                                    empty_sig_field.FRequiredSubfilters.Add(
                                                        (item_item as TElPDFName).Name);
                                            }
                                        }

                                        array = SBPDFCore.__Global.GetArrayObjectFromDictionary
                                            (sv as TElPDFDictionary, "DigestMethod", false);

                                        if (array != null)
                                        {
                                            for (k = 0; k <= (int)array.Count - 1; k++)
                                            {
                                                item_item = array[k];
                                                if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                    item_item = (item_item as TElPDFRef).Obj.Obj;

                                                if (item_item is TElPDFName)
                                                {
                                                    // Digest names are matched exactly and
                                                    // case-sensitively against five names; any other
                                                    // name maps to SB_NOT_ASSIGNED and is not recorded.
                                                    s = (item_item as TElPDFName).Name;

                                                    try
                                                    {
                                                        if (s == "SHA1")
                                                            algo_id = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
                                                        else
                                                            if (s == "SHA256")
                                                                algo_id = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                                                        else
                                                            if (s == "SHA384")
                                                                algo_id = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
                                                        else
                                                            if (s == "SHA512")
                                                                algo_id = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
                                                        else
                                                            if (s == "RIPEMD160")
                                                                algo_id = SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
                                                        else
                                                            algo_id = SBConstants.__Global.SB_NOT_ASSIGNED;
                                                    }
                                                    finally
                                                    {
                                                        // s is released right after the comparison, because
                                                        // only algo_id is needed afterwards.
                                                        SBUtils.__Global.ReleaseString(ref s);
                                                    }

                                                    if (algo_id != SBConstants.__Global.SB_NOT_ASSIGNED)
                                                    {
                                                        // The array grows by one slot per recognised name,
                                                        // starting from null. Example: [SHA256, MD5, SHA512]
                                                        // yields two entries, the SHA256 and SHA512
                                                        // constants in that order.
                                                        int len = (empty_sig_field.FRequiredDigestAlgorithms == null) ? 
                                                            0 : empty_sig_field.FRequiredDigestAlgorithms.Length;
                                                        SBUtils.__Global.SetLength(ref empty_sig_field.FRequiredDigestAlgorithms, len + 1);
                                                        empty_sig_field.FRequiredDigestAlgorithms[len] = algo_id;
                                                    }
                                                }
                                            }
                                        }

                                        // Reasons are stored as raw TElPDFString.Str values,
                                        // without DecodeTextString as is used for field names.
                                        array = SBPDFCore.__Global.GetArrayObjectFromDictionary(sv as TElPDFDictionary, "Reasons", false);

                                        if (array != null)
                                        {
                                            for (k = 0; k <= (int)array.Count - 1; k++)
                                            {
                                                item_item = array[k];
                                                if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                    item_item = (item_item as TElPDFRef).Obj.Obj;

                                                if (item_item is TElPDFString)
                                                    empty_sig_field.FRequiredReasons.Add((item_item as TElPDFString).Str);
                                            }
                                        }

                                        // A TimeStamp dictionary supplies the server URL,
                                        // converted from bytes to a string. The timestamp counts
                                        // as required only when its Ff equals exactly 1.
                                        val = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(sv as TElPDFDictionary, "TimeStamp", false);

                                        if (val != null)
                                        {
                                            empty_sig_field.FTSPURL = SBUtils.__Global.StringOfBytes(
                                                SBPDFCore.__Global.GetStringObjectFromDictionary(val as TElPDFDictionary, "URL", false));
                                            empty_sig_field.FTimestampRequired = SBPDFCore.__Global.GetIntObjectFromDictionary(val as 
                                                TElPDFDictionary, "Ff", 0, false) == 1;
                                        }
                                        else
                                        {
                                            // Without a TimeStamp dictionary, the URL and the
                                            // required flag are reset explicitly.
                                            empty_sig_field.FTSPURL = SBStrUtils.__Global.EmptyString;
                                            empty_sig_field.FTimestampRequired = false;
                                        }

                                        // LegalAttestation entries are kept only when they are
                                        // names.
                                        array = SBPDFCore.__Global.GetArrayObjectFromDictionary(sv as TElPDFDictionary, "LegalAttestation", false);

                                        if (array != null)
                                        {
                                            for (k = 0; k <= (int)array.Count - 1; k++)
                                            {
                                                item_item = array[k];
                                                if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                    item_item = (item_item as TElPDFRef).Obj.Obj;

                                                if (item_item is TElPDFName)
                                                    empty_sig_field.FLegalAttestations.Add((item_item as TElPDFName).Name);
                                            }
                                        }

                                        // AddRevInfo defaults to false when absent.
                                        empty_sig_field.FAddRevInfo = SBPDFCore.__Global.GetBooleanObjectFromDictionary(sv as TElPDFDictionary, "AddRevInfo", false, false);
                                    }
                                    
                                    // step 2.2.3: get lock information

                                    empty_sig_field.FRequiredLockAction = 255;

                                    lck = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(v as TElPDFDictionary, "Lock", false);
                                    
                                    if (lck != null)
                                    {
                                        // P is mapped rather than copied: 3 stays 3, 2 becomes 1,
                                        // and a missing P (default -1) or any other value becomes
                                        // 0.
                                        k = SBPDFCore.__Global.GetIntObjectFromDictionary(lck as TElPDFDictionary, "P", -1, false);

                                        if (k == 3)
                                            empty_sig_field.FRequiredAllowedChanges = 3;
                                        else
                                            if (k == 2)
                                                empty_sig_field.FRequiredAllowedChanges = 1;
                                        else
                                            empty_sig_field.FRequiredAllowedChanges = 0;
                                        
                                        spext = SBPDFCore.__Global.GetNameObjectFromDictionary(lck as TElPDFDictionary, "Action", "", false);
                                        // Lock fields are read only when Action is non-empty,
                                        // including when Action is a name other than All, Include
                                        // or Exclude.
                                        if (spext != null && spext.Length > 0)
                                        {
                                            if (spext == "All")
                                                empty_sig_field.FRequiredLockAction = 1;
                                            else
                                                if (spext == "Include")
                                                empty_sig_field.FRequiredLockAction = 2;
                                            else
                                                if (spext == "Exclude")
                                                empty_sig_field.FRequiredLockAction = 3;

                                            // Only string entries of Fields are added to
                                            // FRequiredLockFields, as raw TElPDFString.Str values.
                                            array = SBPDFCore.__Global.GetArrayObjectFromDictionary(lck as TElPDFDictionary, "Fields", false);
                                            
                                            if (array != null)
                                            {
                                                for (k = 0; k <= (int)array.Count - 1; k++)
                                                {
                                                    item_item = array[k];
                                                    if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                        item_item = (item_item as TElPDFRef).Obj.Obj;

                                                    if (item_item is TElPDFString)
                                                        empty_sig_field.FRequiredLockFields.Add(
                                                            (item_item as TElPDFString).Str);
                                                }
                                            }
                                        }
                                    }

                                    // step 2.2.4: get widget
                                    dict = v as TElPDFDictionary;
                                    if (dict != null)
                                    {
                                        // If the field dictionary is not itself typed Annot
                                        // (including when Type is missing), the widget is looked
                                        // for among its Kids. dict is cleared first, so no widget
                                        // data is read when no kid qualifies.
                                        if (SBPDFCore.__Global.GetNameObjectFromDictionary(dict, "Type", "", false) != "Annot")
                                        {
                                            obj = SBPDFCore.__Global.GetArrayObjectFromDictionary(dict, "Kids", false);
                                            
                                            dict = null;
                                            if (obj is TElPDFRef && (obj as TElPDFRef).Obj != null)
                                                obj = (obj as TElPDFRef).Obj.Obj;

                                            if (obj is TElPDFArray)
                                            {
                                                for (k = 0; k <= (int)(obj as TElPDFArray).Count - 1; k++)
                                                {
                                                    item_item = (obj as TElPDFArray)[k];
                                                    if (item_item is TElPDFRef && (item_item as TElPDFRef).Obj != null)
                                                        item_item = (item_item as TElPDFRef).Obj.Obj;

                                                    // The first kid whose Type is Annot is taken as the
                                                    // widget; any later widgets of the same field are
                                                    // not considered.
                                                    if (item_item is TElPDFDictionary && SBPDFCore.__Global.GetNameObjectFromDictionary(
                                                        item_item as TElPDFDictionary, "Type", "", false) == "Annot")
                                                    {
                                                        dict = item_item as TElPDFDictionary;

                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // With no widget dictionary, FInvisible, FPage and the
                                    // geometry keep the values TElPDFSignatureInfo starts with.
                                    if (dict != null)
                                    {
                                        sv = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(dict, "AP", false);

                                        // A widget without an appearance dictionary is marked
                                        // invisible; a zero-size rectangle below can also set
                                        // this.
                                        empty_sig_field.FInvisible = sv == null;

                                        sv = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(dict, "P", false);

                                        // The widget's P entry is matched by object identity
                                        // against each loaded page object, and FPage receives the
                                        // index of the first match. With no loaded pages, or no
                                        // match, FPage is not set here.
                                        for (k = 0; k <= FPageInfos.Count - 1; k++)
                                        {
                                            if ((object)(FPageInfos[k] as TElPDFPageInfo).FPageObj == (object)sv)
                                            {
                                                empty_sig_field.FPage = k;
                                                break;
                                            }
                                        }

                                        array = SBPDFCore.__Global.GetArrayObjectFromDictionary(dict, "Rect", false);
                                        // The rectangle is used only when it has exactly four
                                        // entries and all of them are TElPDFReal; otherwise the
                                        // geometry is left as it is.
                                        if (array != null && array.Count == 4 && array[0] is TElPDFReal && 
                                            array[1] is TElPDFReal && array[2] is TElPDFReal && 
                                            array[3] is TElPDFReal)
                                        {
                                            // Width and height are the second corner minus the
                                            // first, using integer values. Example: Rect [100 200
                                            // 300 250] gives offset (100,200), width 200 and
                                            // height 50.
                                            empty_sig_field.FOffsetX = (int)(array[0] as TElPDFReal).IntValue;
                                            empty_sig_field.FOffsetY = (int)(array[1] as TElPDFReal).IntValue;
                                            empty_sig_field.FWidth = (int)((array[2] as TElPDFReal).IntValue - empty_sig_field.OffsetX);
                                            empty_sig_field.FHeight = (int)((array[3] as TElPDFReal).IntValue - empty_sig_field.OffsetY);

                                            // A rectangle with zero width or zero height also
                                            // marks the field invisible, even when an appearance
                                            // dictionary exists.
                                            if (empty_sig_field.Width == 0 || empty_sig_field.Height == 0)
                                                empty_sig_field.FInvisible = true;
                                        }
                                    }

                                    // Every field that reached the empty-field branch is recorded
                                    // here, whether or not SV, Lock or a widget was found.
                                    FEmptySigFields.Add(empty_sig_field);
                                }
                            }
                            finally
                            {
                                // Both strings are released per field, even when processing
                                // throws; spext keeps its last value between fields until it is
                                // released here.
                                SBUtils.__Global.ReleaseString(ref name);
                                SBUtils.__Global.ReleaseString(ref spext);
                            }
                        }
                    }
                }
            }
            finally
            {
                fields_list = null;
            }
        }

        // Sorting happens once, after all sources have been read, and only when there are at least
        // two entries to order.
        if (FSignatureEntries.Count > 1)
        {
            compar = new TSignatureSortFunc();
            // TSignatureSortFunc orders the usage-rights signature together with the field
            // signatures; list order otherwise reflects discovery order.
            FSignatureEntries.Sort(compar);
        }
    }
}
}
