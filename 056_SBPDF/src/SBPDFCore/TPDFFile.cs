/*
 * Reads and writes the low-level structure of a PDF file. Read1Obj turns bytes into one typed
 * object at a time. ReadObjs groups those objects into arrays and dictionaries. ReadCrossRefs
 * finds the cross-reference data from the tail of the file and follows the /Prev chain, falling
 * back to a full rescan when it must. ReadRootObjs then turns every cross-reference entry into a
 * reference in fRoot, which LoadObjFromObjStream and ExtractXRefStmObject search, so it must run
 * after ReadCrossRefs. WriteXrefTable and WriteXrefStream emit the closing section, trailer and
 * startxref pointer, and decompressed data passes through the shared FZlibOutputBuf field.
 */
using System;
using System.IO;
using System.Collections;
using SBZlib;
using SBUtils;

namespace SBPDFCore
{
    public partial class TElPDFFile : IDisposable
    {
        /// <summary>
        /// Reads one token or object starting at the stream's current position and returns it typed
        /// by its first byte, or null at end of stream. The one-byte array c is a lookahead shared
        /// with ReadChar1, ReadString1, ReadDictionary1 and ReadArray1. Compound values recurse: an
        /// 'obj' keyword reads its body with a nested Read1Obj call, while the two integers before
        /// it arrive as separate TElPDFReal results that ReadObjs or LoadObjByRef pair up
        /// afterwards.
        /// </summary>
        protected internal TElPDFObject Read1Obj(Stream f)
        {
            Boolean eof = false;
            Byte[] c = new Byte[1];
            Int64 o;
            Byte[] s = new Byte[] { };
            Byte[] r = new Byte[] { };
            Int32 pos;
            TElPDFObject rv = null;
            // The first byte is read only while data remains, and ReadChar1 with cndSps then
            // advances over the run that condition matches, so c holds the token's first byte when
            // the branches below test c[0].
            if (f.Position < f.Length)
                f.Read(c, 0, 1);
            ReadChar1(__Global.cndSps, false, null, ref eof, c, f);
            // Running out of input while skipping yields null, which ReadObjs takes as the end of
            // its sequence.
            if (eof || (f.Position >= f.Length))
                return rv;
            // The position is already one past the first byte, so o is the offset of the token
            // itself; it becomes FOrigOffset at the end.
            o = f.Position - 1;
            // r is a growable buffer with pos as its fill count: AddB appends at pos, and NormB is
            // given the final count when Data is taken from it.
            SBUtils.__Global.SetLength(ref r, 128);
            pos = 0;
            SBUtils.__Global.SetLength(ref s, 0);
            // A name keeps its leading slash in Data: r gets the '/', then the run ReadChar1
            // returns under cndNsps. The bytes read after it under cndSps become After.
            if (c[0] == 47)
            { // '/'
                __Global.AddB(ref r, ref pos, c);
                if (!eof)
                    f.Read(c, 0, 1);
                else
                    throw new EElPDFParseError("Unexpected EOF");
                __Global.AddB(ref r, ref pos, ReadChar1(__Global.cndNsps, ref eof, c, f));
                TElPDFName rv_name = new TElPDFName(this);
                rv_name.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                rv_name.Data = __Global.NormB(ref r, pos);
                rv = rv_name;
            }
            else if (c[0] == 37)
            { // '%'
                // A comment keeps the '%', the bytes read under cndNeol and the byte that ended
                // that run, all in Data.
                __Global.AddB(ref r, ref pos, c);
                if (!eof)
                    f.Read(c, 0, 1);
                else
                    throw new EElPDFParseError("Unexpected EOF");
                __Global.AddB(ref r, ref pos, ReadChar1(__Global.cndNeol, ref eof, c, f));
                Byte[] bsp = c;
                __Global.AddB(ref r, ref pos, bsp);
                if (!eof)
                {
                    f.Read(c, 0, 1);
                    if ((bsp[0] == 13) && (c[0] == 10))
                    {
                        __Global.AddB(ref r, ref pos, c);
                        if (!eof)
                            f.Read(c, 0, 1);
                    }
                }
                TElPDFComment rv_comment = new TElPDFComment(this);
                rv_comment.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                rv_comment.Data = __Global.NormB(ref r, pos);
                rv = rv_comment;
            }
            else if ((c[0] >= 48 && c[0] <= 57) || c[0] == 46 || c[0] == 43 || c[0] == 45)
            {
                TElPDFReal r1 = new TElPDFReal(this);
                r1.Data = ReadChar1(__Global.cndNsps, ref eof, c, f);
                r1.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                rv = r1;
            }
            else if (c[0] == 40)
            { // '('
                // Literal strings are handed to ReadString1 while c still holds the opening '('.
                var r1 = new TElPDFString(this);
                r1.Data = ReadString1(ref eof, c, f);
                r1.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                rv = r1;
            }
            else if (c[0] == 60)
            { // '<'
                // '<' is ambiguous: a second '<' opens a dictionary, while anything else starts a
                // hex string.
                if (!eof)
                    f.Read(c, 0, 1);
                else
                    throw new EElPDFParseError("Unexpected EOF");
                if (c[0] == 60)
                { // '<'
                    if (!eof)
                        f.Read(c, 0, 1);
                    else
                        throw new EElPDFParseError("Unexpected EOF");
                    s = ReadChar1(__Global.cndSps, ref eof, c, f);
                    // The bytes after '<<' go to ReadDictionary1 as s, and the step back lets the
                    // dictionary reader start on the byte held in c.
                    if (!eof)
                        f.Position = f.Position - 1;
                    rv = ReadDictionary1(s, f, c, ref eof);
                }
                else
                {
                    // Hex string Data keeps both angle brackets: the '<' is added here, then
                    // whatever ReadChar1 returns under cndNaBr with fltHex, then the closing byte
                    // left in c.
                    __Global.AddB(ref r, ref pos, (Byte)60);
                    __Global.AddB(ref r, ref pos, ReadChar1(
                        __Global.cndNaBr, true, __Global.fltHex, ref eof, c, f));
                    __Global.AddB(ref r, ref pos, c);
                    // Data takes r directly here rather than through NormB, so r is cut to pos
                    // first.
                    SBUtils.__Global.SetLength(ref r, pos);
                    if (!eof)
                        f.Read(c, 0, 1);
                    else
                        throw new EElPDFParseError("Unexpected EOF");
                    s = ReadChar1(__Global.cndSps, ref eof, c, f);
                    TElPDFString r1 = new TElPDFString(this);
                    r1.Data = r;
                    r1.After = s;
                    rv = r1;
                }
            }
            else if (c[0] == 91)
            { // '['
                // Arrays follow the same pattern as dictionaries: skip the '[', keep the following
                // whitespace as s, step back one byte, and let ReadArray1 read the elements.
                if (!eof)
                    f.Read(c, 0, 1);
                else
                    throw new EElPDFParseError("Unexpected EOF");
                s = ReadChar1(__Global.cndSps, ref eof, c, f);
                if (!eof)
                    f.Position = f.Position - 1;
                rv = ReadArray1(s, f, c, ref eof);
            }
            else if (c[0] == 93)
            { //']'
                if (!eof)
                    f.Read(c, 0, 1);
                // TPDFEndA marks ']'; ReadObjs stops on it only in mode 1 and raises 'Bad object'
                // in other modes.
                rv = new TPDFEndA(this);
            }
            else if (c[0] == 62)
            { // '>'
                if (!eof)
                    f.Read(c, 0, 1);
                else
                    throw new EElPDFParseError("Unexpected EOF");
                // A single '>' outside a hex string is rejected. Only '>>' produces the TPDFEndD
                // marker that ends mode 2 in ReadObjs.
                if (c[0] != 62)
                    throw new EElPDFParseError("Bad object");
                if (!eof)
                    f.Read(c, 0, 1);
                rv = new TPDFEndD(this);
            }
            else
            {
                // Anything else is a bare keyword. The run read under cndNsps is trimmed and
                // compared with fixed words; 'xref' and 'trailer' pass control to ReadXref1, and
                // unknown words raise 'Unexpected character'.
                r = ReadChar1(__Global.cndNsps, ref eof, c, f);
                SBPDFUtils.__Global.TrimArray(ref r);
                if (__Global.ArrCmp(r, __Global.Str2Arr("obj")))
                {
                    // For 'obj' only the body is read here. The object and generation numbers came
                    // from the two previous calls and are set by the caller, while s keeps the
                    // whitespace after 'obj' as Before.
                    TElPDFIndirect r1 = new TElPDFIndirect(this);
                    s = ReadChar1(__Global.cndSps, ref eof, c, f);
                    if (!eof)
                        f.Position = f.Position - 1;
                    // The nested call reads the body, e.g. the dictionary of '1 0 obj << ... >>
                    // stream'. It leaves the position on its lookahead byte, so the Read below
                    // fetches that byte into c again before the next keyword is read.
                    TElPDFObject r_obj = Read1Obj(f);
                    if (f.Read(c, 0, 1) != 1)
                        throw new EElPDFParseError("Unexpected EOF");
                    r = ReadChar1(__Global.cndNsps, ref eof, c, f);
                    SBPDFUtils.__Global.TrimArray(ref r);
                    // A body followed by 'stream' must be a dictionary, which ReadStream1 turns
                    // into the stream object. The keyword after the data is then read again, so
                    // the 'endobj' check applies to both cases.
                    if (__Global.ArrCmp(r, __Global.Str2Arr("stream")))
                    {
                        if (r_obj is TElPDFDictionary)
                            r_obj = ReadStream1(r_obj as TElPDFDictionary, ref eof, c, f);
                        else
                            throw new EElPDFParseError("Illegal stream dictionary");
                        r = ReadChar1(__Global.cndNsps, ref eof, c, f);
                    }
                    SBPDFUtils.__Global.TrimArray(ref r);
                    // Plain and stream objects alike must close with 'endobj', or the parse fails
                    // with 'Bad object'.
                    if (!__Global.ArrCmp(r, __Global.Str2Arr("endobj")))
                        throw new EElPDFParseError("Bad object");
                    r = ReadChar1(__Global.cndSps, ref eof, c, f);
                    r1.After = r;
                    r1.Before = s;
                    r1.Obj = r_obj;
                    rv = r1;
                }
                else if (__Global.ArrCmp(r, __Global.Str2Arr("R")))
                {
                    // 'R' becomes a TElPDFRef without numbers; ReadObjs supplies them from the two
                    // integers it buffered, through SetNumbers.
                    TElPDFRef r1 = new TElPDFRef(this);
                    r1.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                    r1.Data = r;
                    rv = r1;
                }
                else if (__Global.ArrCmp(r, __Global.Str2Arr("null")))
                {
                    TElPDFNull r1 = new TElPDFNull(this);
                    r1.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                    r1.Data = r;
                    rv = r1;
                }
                else if (__Global.ArrCmp(r, __Global.Str2Arr("true")) ||
                  __Global.ArrCmp(r, __Global.Str2Arr("false")))
                {
                    TElPDFBoolean r1 = new TElPDFBoolean(this);
                    r1.After = ReadChar1(__Global.cndSps, ref eof, c, f);
                    r1.Data = r;
                    rv = r1;
                }
                else if (__Global.ArrCmp(r, __Global.Str2Arr("xref")))
                    rv = ReadXref1(true, f, c, ref eof);
                else if (__Global.ArrCmp(r, __Global.Str2Arr("trailer")))
                    rv = ReadXref1(false, f, c, ref eof);
                else
                    throw new EElPDFParseError("Unexpected character");
            }
            // Every read path above consumes one byte of lookahead, and stepping back here lets
            // the next Read1Obj start on it. At end of file the position is left as it is.
            if (!eof)
                f.Position = f.Position - 1;
            if (rv != null)
            {
                rv.FFile = this;
                rv.FOrigOffset = o;
                // FSize is the byte span the object took in the file. For a stream whose content
                // is not loaded, FStreamSize and the FEndData length are added to the FData
                // length: 120 dictionary bytes, 500 data bytes and 10 closing bytes give 630.
                if (((rv is TElPDFStream) && (rv as TElPDFStream).FStreamLoaded) ||
                  !(rv is TElPDFStream))

                    rv.FSize = (rv.FData != null ? rv.FData.Length : 0);
                else
                    rv.FSize = (rv.FData != null ? rv.FData.Length : 0) +
                      (rv as TElPDFStream).FStreamSize +
                      ((rv as TElPDFStream).FEndData != null ?
                      (rv as TElPDFStream).FEndData.Length : 0);
            }
            return rv;
        }

        /// <summary>
        /// Reads objects until input ends or a closing marker appears, handing them to ad through
        /// ProcessNewObj and ProcessElObj. Mode 0 reads a top-level sequence, mode 1 an array
        /// ending at ']', and mode 2 a dictionary ending at '&gt;&gt;'; a marker in the wrong mode
        /// raises 'Bad object'. Integers are held back in r1 and r2, with n counting them, because
        /// 'a b R' and 'a b obj' are only recognised once the keyword arrives.
        /// </summary>
        protected internal void ReadObjs(Stream f, TElPDFArray ad, Int32 mode = 0)
        {
            TElPDFObject o;
            TElPDFReal r1 = null, r2 = null;
            Int32 n = 0;
            // In mode 2, di and di_sp hold the current key name and the whitespace after it, and b
            // is true while a value for that key is awaited.
            String di = null;
            Byte[] di_sp = null;
            Boolean b = false;
            while (true)
            {
                if (f.Position > f.Length)
                    break;
                o = Read1Obj(f);
                if (o == null)
                    break;
                if (o is TPDFEndA)
                {
                    if (mode == 1)
                        break;
                    else
                        throw new EElPDFParseError("Bad object");
                }

                if (o is TPDFEndD)
                {
                    if (mode == 2)
                        break;
                    else
                        throw new EElPDFParseError("Bad object");
                }
                // Before any value that is neither an integer nor an 'R' or 'obj' result,
                // ProcessNewObj is called with the pending count, so buffered integers reach ad
                // ahead of that value.
                if ((!(o is TElPDFReal) || !(o as TElPDFReal).IsInt) &&
                   !(o is TElPDFIndirect) && !(o is TElPDFRef))
                    ProcessNewObj(ref n, mode, ad, r1, r2, di_sp, di, ref b);
                // In mode 2 with no key pending, the object must be a name. It becomes the key in
                // di and b is set, so the next object is taken as its value.
                if ((mode == 2) && !b)
                {
                    if (o is TElPDFName)
                    {
                        ProcessNewObj(ref n, mode, ad, r1, r2, di_sp, di, ref b);
                        di = (o as TElPDFName).Name;
                        di_sp = o.After;
                    }
                    else
                        throw new EElPDFParseError("Bad object");
                    b = true;
                }
                else if (o is TElPDFReal && (o as TElPDFReal).IsInt)
                {
                    // Example for '[1 2 3 0 R]': 1 and 2 fill r1 and r2. Then 3 passes 1 to
                    // ProcessElObj and shifts to r1=2, r2=3, and 0 passes 2 on and leaves r1=3,
                    // r2=0. Finally 'R' receives the numbers 3 and 0.
                    if (n == 0)
                    {
                        r1 = o as TElPDFReal;
                        n++;
                    }
                    else if (n == 1)
                    {
                        r2 = o as TElPDFReal;
                        n++;
                    }
                    else if (n == 2)
                    {
                        // A third integer proves that the oldest one is a plain value, so r1 is
                        // emitted and the two-slot window slides by one.
                        ProcessElObj(r1, mode, di_sp, ad, di, ref b);
                        r1 = r2;
                        r2 = o as TElPDFReal;
                    }
                }
                else
                { // some R-like object
                    if (o is TElPDFIndirect)
                    {
                        // 'obj' and 'R' each need exactly two buffered integers. Those become its
                        // numbers, and n is reset so they are not emitted again.
                        if (n != 2)
                            throw new EElPDFParseError("Invalid indirect object");
                        (o as TElPDFIndirect).ObjNumber = (int)r1.IntValue;
                        (o as TElPDFIndirect).GenNumber = (int)r2.IntValue;
                        n = 0;
                    }
                    else if (o is TElPDFRef)
                    {
                        if (n != 2)
                            throw new EElPDFParseError("Invalid reference");
                        (o as TElPDFRef).SetNumbers((int)r1.IntValue, (int)r2.IntValue);
                        n = 0;
                    }
                    else
                        ProcessNewObj(ref n, mode, ad, r1, r2, di_sp, di, ref b);
                    // The R-like or other value is then passed on, together with the key in di
                    // when in mode 2.
                    ProcessElObj(o, mode, di_sp, ad, di, ref b);
                }
            }
            // Final flush for integers still buffered when input ends or a marker is met. In '[4
            // 5]' both numbers are still pending, because the loop breaks on ']' before flushing.
            ProcessNewObj(ref n, mode, ad, r1, r2, di_sp, di, ref b);
        }
        /// <summary>
        /// Fills fRoot with a TElPDFRef for each cross-reference entry, reporting progress and
        /// letting an OnProgress handler cancel. Entries with a file offset come first and cover
        /// 0–50%. Object-stream entries follow at 50–100%, because LoadObjFromObjStream finds the
        /// containing stream by searching fRoot, so that stream's reference must already be there.
        /// When the trailer has /Encrypt, the second pass is skipped.
        /// </summary>
        protected internal void ReadRootObjs()
        {
            // The trailer must have a /Root reference, though only its presence and type are
            // checked here.
            var n = fTrailer.GetItemByName("Root");
            if (n == null || !(n is TElPDFRef))
                throw new EElPDFParseError("Bad document trailer");
            if (!DoProgress(0))
                throw new EElPDFError("Interrupted by user");
            int i;
            for (i = 0; i < FXrefs.Count; i++)
            {
                var x = FXrefs[i];
                if (x.FEntryType != TPDFXrefEntryType.etObjStream)
                {
                    // ReadCrossRefs stores free entries with offset 0, so they get no reference.
                    if (x.Ofs <= 0)
                        continue;
                    var r = new TElPDFRef(this);
                    r.FFile = this;
                    r.fObjN = x.ObjN;
                    r.fGenN = x.GenN;
                    r.Refresh();
                    fRoot.Add(r);
                }
                // Progress is proportional to the index: with 200 entries, i = 100 reports 100 *
                // 50 / 200 = 25.
                if (!DoProgress(i * 50 / FXrefs.Count))
                    throw new EElPDFError("Interrupted by user");
            }
            if (IsEncrypted())
                return;
            for (i = 0; i < FXrefs.Count; i++)
            {
                var x = FXrefs[i];
                if (x.FEntryType == TPDFXrefEntryType.etObjStream)
                {
                    // If the containing stream or the object inside it cannot be found, the whole
                    // load fails with 'Object not found'.
                    var o = LoadObjFromObjStream(x.ObjN, x.FStreamObj, x.FStreamIndex);
                    if (o != null)
                    {
                        var r = new TElPDFRef(this);
                        r.FFile = this;
                        r.fObjN = x.ObjN;
                        r.fGenN = x.GenN;
                        r.Refresh();
                        fRoot.Add(r);
                    }
                    else
                        throw new EElPDFError("Object not found");
                }
                if (!DoProgress(50 + i * 50 / FXrefs.Count))
                    throw new EElPDFError("Interrupted by user");
            }
            DoProgress(100);
        }

        /// <summary>
        /// Sets FXRefStreamObj to the object stored at the trailer's /XRefStm offset, or leaves it
        /// null. The offset is first matched against the cross-reference entries to get an object
        /// and generation number, and that pair is then looked up in fRoot, so this must run after
        /// ReadRootObjs. Only the first entry with a matching offset is considered.
        /// </summary>
        protected internal void ExtractXRefStmObject()
        {
            // check if we need to read /XRefStm structure
            FXRefStreamObj = null;
            // A missing or non-positive /XRefStm value, whose default here is 0, skips the search
            // entirely.
            var xp = __Global.GetIntObjectFromDictionary(fTrailer, "XRefStm", 0, false);
            if (xp > 0)
            {
                // search for object on this position
                for (int i = 0; i < FXrefs.Count; i++)
                {
                    if (FXrefs[i].Ofs == xp)
                    { // found
                      // find object with this number
                        for (int j = 0; j < fRoot.Count; j++)
                        {
                            if ((fRoot[j] as TElPDFRef).ObjNumber == FXrefs[i].ObjN &&
                              (fRoot[j] as TElPDFRef).GenNumber == FXrefs[i].GenN)
                            {
                                FXRefStreamObj = (fRoot[j] as TElPDFRef).Obj;
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ReadCrossRefs calls this to drop every entry collected so far when a classic table
        /// proves malformed.
        /// </summary>
        protected internal void ClearXrefs()
        {
            FXrefs.Clear();
        }

        /// <summary>
        /// Finds and loads the cross-reference data. It scans the last 1024 bytes, or the whole
        /// file if shorter, backwards line by line for '%%EOF', and takes the line before it as the
        /// startxref offset. A classic 'xref' table at that offset is parsed entry by entry, while
        /// a number there is treated as a cross-reference stream. The /Prev chain is followed to
        /// older sections, and when a section is not a proper table, FXRefGenerated causes the
        /// table to be rebuilt by scanning the whole file.
        /// </summary>
        protected internal void ReadCrossRefs(Stream f)
        {
            Byte[] data = new Byte[] { };
            var sz = f.Length;
            if (sz > 1024)
                sz = 1024;
            f.Position = f.Length - sz;
            SBUtils.__Global.SetLength(ref data, (Int32)sz);
            __Global.ReadArr(f, data);
            // sz becomes the index of the buffer's last byte, and FindCrBack moves it backwards as
            // it finds line breaks.
            sz--;
            Int64 p, p2, l;
            Byte[] rStr = null;
            while (true)
            {
                p2 = sz;
                p = __Global.FindCrBack(ref data, ref sz);
                // When the break found lies within two bytes of the previous scan point, one more
                // line back is taken instead.
                if ((p2 - p <= 2))
                    p = __Global.FindCrBack(ref data, ref sz);
                // check for %%EOF signature - this is not a signature actually, just
                // a comment
                if (p < 0)
                    return;
                // p is moved over to the start of the line's content and p2 to its end, so p2 - p
                // is the length copied into rStr.
                __Global.SkipUntil(data, ref p, __Global.cndNeol);
                p2 = p;
                __Global.SkipWhile(data, ref p2, __Global.cndNeol);
                p2 = p2 - p;
                SBUtils.__Global.SetLength(ref rStr, 0);
                rStr = SBUtils.__Global.Copy(data, (Int32)p, (Int32)p2);
                SBPDFUtils.__Global.TrimArray(ref rStr);
                // The scan stops at '%%EOF' or on reaching the start of the buffer; in both cases
                // the line before the current point is read next as the offset.
                if (__Global.ArrCmp(rStr, __Global.Str2Arr("%%EOF")))
                    break;
                else if (sz <= 0)
                    break;
            }
            // The line just before '%%EOF' is read as a decimal offset: lines 'startxref', '4567',
            // '%%EOF' give 4567. A non-number becomes -1 and ends the load without a table.
            p = __Global.FindCrBack(ref data, ref sz);
            if (p < 0)
                return;
            __Global.SkipUntil(data, ref p, __Global.cndNeol);
            p2 = p;
            __Global.SkipWhile(data, ref p2, __Global.cndNeol);
            p2 = p2 - p;
            rStr = SBUtils.__Global.Copy(data, (Int32)p, (Int32)p2);
            p = SBStrUtils.__Global.StrToIntDef(SBUtils.__Global.Trim(__Global.Arr2Str(rStr)), -1);
            // fLastXrefPos keeps this offset; WriteXrefTable and WriteXrefStream overwrite it with
            // the position of the section they emit.
            fLastXrefPos = (Int32)p;
            if (p < 0)
                return;
            TElPDFObject o;
            while (true)
            {
                f.Position = p;
                o = Read1Obj(f);
                // At a classic section, Read1Obj sees the 'xref' keyword and returns a TPDFXref. A
                // number instead starts '<num> <gen> obj' of a cross-reference stream, which
                // ReadCrossRefStream rereads from p.
                if (o is TElPDFReal)
                {
                    FXRefStreamsUsed = true;
                    // this may be xref stream according to 3.3.7
                    o = ReadCrossRefStream(f, (Int32)p);
                    FXRefStreamObj = o;
                }
                // Anything other than a TPDFXref at the offset raises 'Unsupported document
                // version'.
                if (o == null || !(o is TPDFXref))
                    throw new EElPDFError("Unsupported document version");
                sz = 0;
                data = (o as TPDFXref).Data;
                // Only the first trailer met, the one of the newest section, becomes fTrailer;
                // older sections reached through /Prev only contribute entries.
                if (fTrailer == null)
                    fTrailer = (o as TPDFXref).fTrailer;
                var x = (o as TPDFXref).fTrailer.GetItemByName("Prev");
                Int64 prevpos = -1;
                if (x != null)
                {
                    // A /Prev that is not an integer ends the load without error, keeping the
                    // entries read so far.
                    if (!(x is TElPDFReal && (x as TElPDFReal).IsInt))
                        return;
                    prevpos = (int)(x as TElPDFReal).IntValue;
                }
                if (!(o as TPDFXref).FStreamUsed)
                {
                    // For a classic table, data is the raw section text, and its first line must
                    // be 'xref'; otherwise the table is regenerated after the loop.
                    p = __Global.FindCr(ref data, ref sz);
                    rStr = SBUtils.__Global.Copy(data, 0, (Int32)(p + 1));
                    SBPDFUtils.__Global.TrimArray(ref rStr);
                    // avoid Arr2Str here
                    if (__Global.ArrCmp(rStr, __Global.Str2Arr("xref")))
                        while (true)
                        {
                            p = sz;
                            p2 = __Global.FindCr(ref data, ref sz);
                            rStr = SBUtils.__Global.Copy(data, (Int32)p, (Int32)(p2 - p + 1));
                            SBPDFUtils.__Global.TrimArray(ref rStr);
                            if (((rStr != null) ? rStr.Length : 0) == 0)
                                continue;
                            // Each subsection starts with a header 'first count', e.g. '0 6',
                            // followed by count fixed-width entries. The 'trailer' line ends the
                            // table.
                            if (SBUtils.__Global.Pos("trailer", __Global.Arr2Str(rStr)) > 0)
                                break;
                            var xrt = __Global.Arr2Str(rStr);
                            Int32 ppwxc = xrt.IndexOf(' ');
                            if (ppwxc <= 0)
                            {
                                // A malformed header empties the whole table rather than keeping a
                                // partial one.
                                ClearXrefs();
                                break;
                            }
                            Int32 pl = SBStrUtils.__Global.StrToIntDef(SBUtils.__Global.Trim(xrt.Substring(0, ppwxc)), -1);
                            if (pl < 0)
                            {
                                ClearXrefs();
                                break;
                            }
                            ppwxc = SBStrUtils.__Global.StrToIntDef(SBUtils.__Global.Trim(xrt.Substring(ppwxc + 1)), -1);
                            if (ppwxc < 0)
                            {
                                ClearXrefs();
                                break;
                            }
                            Boolean isfree;
                            Int64 pos;
                            // Entries are numbered from the header's first number, so the header
                            // '3 2' makes the loop assign objects 3 and 4.
                            for (p = pl; p <= pl + ppwxc - 1; p++)
                            {
                                p2 = sz;
                                l = __Global.FindCr(ref data, ref sz);
                                rStr = SBUtils.__Global.Copy(data, (Int32)p2, (Int32)(l - p2 + 1));
                                isfree = false;
                                // An entry such as '0000012345 00000 n' has the offset in its
                                // first ten characters, the generation in the five after the
                                // space, and 'n' or 'f' at index 17. Any other keyword skips the
                                // entry.
                                if (rStr[17] == 'f')
                                    isfree = true;
                                else if (rStr[17] != 'n')
                                    continue;
                                var rStr_as = __Global.Arr2Str(rStr);
                                var realpos = SBStrUtils.__Global.StrToIntDef(SBUtils.__Global.Trim(SBUtils.__Global.Copy(rStr_as, 1, 10)), -1);
                                var realgen = SBStrUtils.__Global.StrToIntDef(SBUtils.__Global.Trim(SBUtils.__Global.Copy(rStr_as, 12, 5)), -1);
                                if ((realgen < 0) || (realpos < 0))
                                {
                                    ClearXrefs();
                                    break;
                                }
                                // Free entries get offset 0, which ReadRootObjs and LoadObjByRef
                                // treat as having no object in the file.
                                if (isfree)
                                    pos = 0;
                                else
                                    pos = realpos;
                                FXrefs.AddXRef((Int32)p, realgen, pos, false, false);
                            }
                        }
                    else
                        FXRefGenerated = true;
                }
                // Only a positive /Prev continues the chain, reading the older section at that
                // offset next.
                if (prevpos > 0)
                    p = prevpos;
                else
                    break;
            }
            // The rescan reads the file object by object and records, for every '<num> <gen> obj',
            // the position where reading of the object number began. m2, m and o are the last
            // three objects, and l, p2 and p track their start positions, shifted one step per
            // read.
            if (FXRefGenerated)
            { // let's generate it from scratch
                TElPDFObject m = null;
                TElPDFObject m2 = null;
                f.Position = 0;
                p = 0;
                p2 = 0;
                l = 0;
                while (true)
                {
                    if (p >= f.Length)
                        break;
                    o = Read1Obj(f);
                    // For '7 0 obj ...' the three reads yield 7, 0 and the indirect object, and
                    // the entry (7, 0) gets l, the position where the read of '7' started.
                    if (m2 is TElPDFReal && m is TElPDFReal &&
                      o is TElPDFIndirect)
                        FXrefs.AddXRef((int)(m2 as TElPDFReal).IntValue,
                            (int)(m as TElPDFReal).IntValue,
                          l, false, false);
                    m2 = m;
                    m = o;
                    l = p2;
                    p2 = p;
                    p = f.Position;
                }
            }
        }

        /// <summary>
        /// Loads object aObjN/aGenN through the cross-reference table. For an entry with a file
        /// offset, it seeks there, expects '&lt;num&gt; &lt;gen&gt; obj', checks both numbers
        /// against the request, and restores the stream position afterwards. Entries of other types
        /// are read from their object stream. It returns null when the pair is not in the table or
        /// the offset lies outside the file.
        /// </summary>
        protected internal TElPDFIndirect LoadObjByRef(System.IO.Stream f,
          Int32 aObjN, Int32 aGenN)
        {
            Int32 n, od, ocn;
            Int64 p, op;
            TElPDFObject o;
            TElPDFIndirect rv = null;
            n = FXrefs.Find(aObjN, aGenN);
            if (n < 0)
                return rv;
            if (FXrefs[n].FEntryType == TPDFXrefEntryType.etGeneric)
            {
                p = FXrefs[n].Ofs;
                if (p <= 0 || p >= f.Length)
                    return rv;
                op = f.Position;
                f.Position = p;
                o = Read1Obj(f);
                if (o == null || !(o is TElPDFReal && (o as TElPDFReal).IsInt))
                    throw new EElPDFParseError("Indirect object expected");
                od = (int)(o as TElPDFReal).IntValue;
                o = Read1Obj(f);
                if (o == null || !(o is TElPDFReal && (o as TElPDFReal).IsInt))
                    throw new EElPDFParseError("Indirect object expected");
                ocn = (int)(o as TElPDFReal).IntValue;
                // A mismatch means the table points at a different object, and loading fails with
                // a message showing both pairs.
                if (od != aObjN || ocn != aGenN)
                    throw new EElPDFParseError(
                      string.Format(
                      "possible error in Xref table: " +
                      "indirect expected {0}:{1}, got {2}:{3}",
                      aObjN, aGenN, od, ocn));
                o = Read1Obj(f);
                if (o == null || !(o is TElPDFIndirect))
                    throw new EElPDFParseError("Indirect object expected");
                rv = o as TElPDFIndirect;
                rv.fObjN = aObjN;
                rv.fGenN = aGenN;
                rv.Obj.FParent = null;
                // The position is restored only on success; an exception leaves f where parsing
                // failed.
                f.Position = op;
            }
            else
                rv = LoadObjFromObjStream(aObjN, FXrefs[n].FStreamObj,
                  FXrefs[n].FStreamIndex);
            return rv;
        }

        /// <summary>
        /// Returns object ObjNumber from object stream StreamObjNumber, parsing the stream on first
        /// use. The stream is found in fRoot with generation 0, so ReadRootObjs must have added it
        /// first. Its content is inflated when /Filter is FlateDecode and used as stored otherwise,
        /// and the result is cached in FDecompressed. Every contained object is wrapped once in a
        /// TElPDFIndirect and kept in FObjs.
        /// </summary>
        protected internal TElPDFIndirect LoadObjFromObjStream(Int32 ObjNumber,
          Int32 StreamObjNumber, Int32 ObjIndex)
        {
            Int32 i;
            TElPDFRef st = null;
            // find reference
            for (Int32 j = 0; j < fRoot.Count; j++)
            {
                if ((fRoot[j] as TElPDFRef).ObjNumber == StreamObjNumber &&
                  (fRoot[j] as TElPDFRef).GenNumber == 0)
                {
                    st = fRoot[j] as TElPDFRef;
                    break;
                }
            }
            // A missing stream, or one whose body is not a stream, returns null; LoadObjByRef
            // passes that on and ReadRootObjs turns it into an error.
            if (st == null)
                return null;
            if (!(st.Obj.Obj is TElPDFStream))
                return null;
            TElPDFStream str = (st.Obj.Obj as TElPDFStream);
            // An empty FDecompressed means the stream has not been parsed yet; later calls go
            // straight to the lookup below.
            if ((str.FDecompressed != null ? str.FDecompressed.Length : 0) == 0)
            {
                if (SBUtils.__Global.CompareStr(__Global.GetNameObjectFromDictionary(str.Dict, "Type", "", true), "ObjStm") != 0)
                    throw new EElPDFError("Invalid object stream");
                Int32 nObj = __Global.GetIntObjectFromDictionary(str.Dict, "N", 0, true);
                Int32 first = __Global.GetIntObjectFromDictionary(str.Dict, "First", 0, true);
                var filtName = __Global.GetNameObjectFromDictionary(str.Dict, "Filter", "", false);
                if (SBUtils.__Global.CompareStr(filtName, "FlateDecode") == 0)
                {
                    TZlibContext zctx = default(TZlibContext);
                    SBZlib.__Global.InitializeDecompressionEx(ref zctx, true);
                    try
                    {
                        // FZlibOutputBuf is emptied first because HandleZlibOutput appends each
                        // decompressed chunk to it.
                        SBUtils.__Global.SetLength(ref this.FZlibOutputBuf, 0);
                        SBZlib.__Global.DecompressEx(ref zctx, str.Stream,
                          (UInt32)((str.Stream != null ? str.Stream.Length : 0)), HandleZlibOutput, null);
                    }
                    finally
                    {
                        SBZlib.__Global.FinalizeDecompressionEx(ref zctx);
                    }
                }
                else
                    this.FZlibOutputBuf = str.Stream;
                Int32 bufLen = (this.FZlibOutputBuf != null ? this.FZlibOutputBuf.Length : 0);
                // N and First are bounded by the content length before any parsing starts.
                if (nObj < 0 || nObj > bufLen || first < 0 || first > bufLen)
                    throw new EElPDFError("Invalid object stream");
                str.FDecompressed = this.FZlibOutputBuf;
                var s = new MemoryStream();
                try
                {
                    s.Write(this.FZlibOutputBuf, 0, (this.FZlibOutputBuf != null ? this.FZlibOutputBuf.Length : 0));
                    s.Position = 0;
                    // this objects are always indirect
                    // the first array contains numbers of objects and offsets
                    // after that, the descriptions go in the order of those numbers
                    // and offsets.
                    SBUtils.__Global.SetLength(ref str.FObjNumbers, nObj);
                    SBUtils.__Global.SetLength(ref str.FObjOffsets, nObj);
                    TElPDFObject o;
                    // The header holds N pairs '<objnum> <offset>' with offsets relative to First.
                    // With N = 2, First = 10 and the header '5 0 6 7', object 5 starts at byte 10
                    // and object 6 at byte 17.
                    for (i = 0; i <= nObj - 1; i++)
                    {
                        o = Read1Obj(s);
                        if (o is TElPDFReal && (o as TElPDFReal).IsInt)
                            str.FObjNumbers[i] = (int)(o as TElPDFReal).IntValue;
                        else
                            throw new EElPDFError("Invalid object stream");
                        o = Read1Obj(s);
                        if (o is TElPDFReal && (o as TElPDFReal).IsInt)
                            str.FObjOffsets[i] = (int)(o as TElPDFReal).IntValue;
                        else
                            throw new EElPDFError("Invalid object stream");
                    }
                    str.FObjs = new TElPDFObject[nObj];
                    for (i = 0; i <= (str.FObjs != null ? str.FObjs.Length : 0) - 1; i++)
                        str.FObjs[i] = null;
                    for (i = 0; i <= (str.FObjNumbers != null ? str.FObjNumbers.Length : 0) - 1; i++)
                    {
                        // An offset that is negative or lands at or past the end of the content
                        // rejects the whole stream.
                        if (str.FObjOffsets[i] < 0 || (Int64)first + str.FObjOffsets[i] >= s.Length)
                            throw new EElPDFError("Invalid object stream");
                        s.Position = first + str.FObjOffsets[i];
                        o = Read1Obj(s);
                        if (o == null)
                            throw new EElPDFError("Invalid object stream");
                        // Objects inside a stream always get generation 0, and they record their
                        // stream number and index with FCompressed set.
                        TElPDFIndirect ind = new TElPDFIndirect(this);
                        ind.fObjN = str.FObjNumbers[i];
                        ind.fGenN = 0;
                        ind.fObj = o;
                        ind.FCompressed = true;
                        ind.FStreamObjNumber = StreamObjNumber;
                        ind.FStreamObjIndex = i;
                        o.FParent = ind;
                        str.FObjs[i] = ind;
                    }
                }
                finally
                {
                    // FreeAndNil takes an object reference, so the stream goes through stv.
                    object stv = s;
                    SBUtils.__Global.FreeAndNil(ref stv);
                    s = stv as MemoryStream;
                }
            }
            TElPDFIndirect rv = null;
            // This is a linear search by object number, and a number absent from the stream yields
            // null.
            for (i = 0; i <= (str.FObjNumbers != null ? str.FObjNumbers.Length : 0) - 1; i++)
            {
                if (str.FObjNumbers[i] == ObjNumber)
                {
                    rv = str.FObjs[i] as TElPDFIndirect;
                    break;
                }
            }
            return rv;
        }

        /// <summary>
        /// Writes a classic 'xref' section from the TElPDFXrefEntry items in ar, then the trailer,
        /// 'startxref' with the section's own offset, and '%%EOF'. Complete mode sorts by object
        /// number, drops duplicates and writes every entry through WriteXrefRecords. Otherwise
        /// entries are sorted with TXrefSortByGen and written as subsections of consecutive object
        /// numbers. ar is reordered, and in complete mode also shortened.
        /// </summary>
        protected internal void WriteXrefTable(Stream f, System.Collections.ArrayList ar, Boolean Complete)
        {
            // ar is array of TXrefEntries
            Int32 i;
            // tp is the position where 'xref' starts, which is the value written after
            // 'startxref'.
            Int32 tp = (Int32)f.Position;
            __Global.WriteArr(f, __Global.Str2Arr("xref\r\n"));
            if (Complete)
            {
                var cmp1 = new TXrefSortByObj();
                ar.Sort(cmp1);
                // make sure there are no duplicates - leave the one with greater generation number
                i = 0;
                // After sorting, duplicates are adjacent: for (5, 0) followed by (5, 2), the first
                // is removed. i stays put, so the survivor is compared with the next entry.
                while (i < ar.Count - 1)
                { //yes, ar.Count can change here!
                    var xa = ar[i] as TElPDFXrefEntry;
                    var xb = ar[i + 1] as TElPDFXrefEntry;
                    if (xa.ObjN == xb.ObjN)
                    {
                        if (xa.GenN < xb.GenN)
                            ar.RemoveAt(i);
                        else
                            ar.RemoveAt(i + 1);
                    }
                    else
                        i++;
                }
                WriteXrefRecords(ar, f);
                // When the trailer carries /XRefStm, its value is set to the FOffset of
                // FXRefStreamObj.
                var xrefstm = Trailer.GetItemByName("XRefStm");
                if (xrefstm != null)
                    if (xrefstm is TElPDFReal && FXRefStreamObj != null)
                        (xrefstm as TElPDFReal).IntValue = (Int32)(FXRefStreamObj.FOffset);
            }
            else
            {
                var cmp2 = new TXrefSortByGen();
                ar.Sort(cmp2);
                Int32 f2 = 1;
                Int32 p2 = 0;
                // collect all objects into groups, so it's possible to write them in 
                // single xref table entry
                i = 1;
                // Here i is 1-based. With object numbers 3, 4, 5, 9, a group starts at 3 and grows
                // to 5, and 9 breaks it, so WriteXrefGroup(0, 2, ...) writes indices 0–2. Because
                // i is not advanced, 9 starts a new group, which the flush after the loop writes
                // as (3, 3).
                while (i <= ar.Count)
                {
                    if (p2 == 0)
                    {
                        f2 = i;
                        p2 = (ar[i - 1] as TElPDFXrefEntry).ObjN;
                    }
                    else
                    {
                        // continue skips i++, so the entry that broke the run is examined again as
                        // the start of the next group.
                        if ((ar[i - 1] as TElPDFXrefEntry).ObjN != p2 + 1)
                        {
                            p2 = 0;
                            WriteXrefGroup(f2 - 1, i - 2, ar, f);
                            continue;
                        }
                        else
                            p2++;
                    }
                    i++;
                }
                if (p2 != 0) // flush remaining records
                    WriteXrefGroup(f2 - 1, i - 2, ar, f);
            }
            __Global.WriteArr(f, __Global.Str2Arr("trailer\r\n"));
            __Global.WriteArr(f, Trailer.Data);
            __Global.WriteArr(f, __Global.Str2Arr("\r\nstartxref\r\n"));
            __Global.WriteArr(f, __Global.Str2Arr(SBStrUtils.__Global.IntToStr(tp)));
            __Global.WriteArr(f, __Global.Str2Arr("\r\n%%EOF"));
            __Global.WriteArr(f, __Global.Str2Arr("\r\n"));
            // a later incremental save links back to this section
            fLastXrefPos = tp;
        }

        /// <summary>
        /// Writes the cross-reference data as a /Type /XRef stream object in place of a classic
        /// table, followed by 'startxref' and '%%EOF'. Each entry takes six bytes matching /W [1 4
        /// 1]: a type byte, a four-byte big-endian field and one more byte. /Index lists a pair
        /// '&lt;objnum&gt; 1' per entry, so the entries need not be consecutive. Trailer keys are
        /// copied into the stream dictionary, except the ones this method builds itself.
        /// </summary>
        protected internal void WriteXrefStream(Stream f, System.Collections.ArrayList ar)
        {
            TElPDFStream str = new TElPDFStream(this);
            str.fDict = new TElPDFDictionary(this);
            str.fDict.FParent = str;
            Byte[] db = new Byte[] { };
            Int32 p, l;
            Int32 mx = 0;
            TElPDFArray ar_pr = new TElPDFArray(this);
            // p is the offset where the stream object starts; it is written after 'startxref' and
            // used in the stream's own entry.
            p = (Int32)f.Position;
            TElPDFArray ar_w;
            var b = new Byte[6];
            SBUtils.__Global.SetLength(ref db, 0);
            Int32 j;
            var cmp = new TXrefSortByObj();
            ar.Sort(cmp);
            for (int i = 0; i <= ar.Count - 1; i++)
            {
                // mx tracks the largest object number seen, so that an unused number can be chosen
                // for the stream object.
                if (mx < (ar[i] as TElPDFXrefEntry).ObjN)
                    mx = (ar[i] as TElPDFXrefEntry).ObjN;
                __Global.AddIntObjectToArray(ar_pr, (ar[i] as TElPDFXrefEntry).ObjN);
                __Global.AddIntObjectToArray(ar_pr, 1);
                // Type 1 entries carry the file offset and the generation: offset 1234 = 0x4D2
                // with generation 0 encodes as 01 00 00 04 D2 00.
                if ((ar[i] as TElPDFXrefEntry).FEntryType == TPDFXrefEntryType.etGeneric)
                {
                    j = (Int32)(ar[i] as TElPDFXrefEntry).Ofs;
                    b[0] = 1;
                    b[1] = (Byte)(j >> 24);
                    b[2] = (Byte)((j >> 16) & 0xff);
                    b[3] = (Byte)((j >> 8) & 0xff);
                    b[4] = (Byte)(j & 0xff);
                    b[5] = (Byte)(ar[i] as TElPDFXrefEntry).GenN;
                }
                else if ((ar[i] as TElPDFXrefEntry).FEntryType == TPDFXrefEntryType.etObjStream)
                {
                    // Type 2 entries carry the containing stream's object number and the object's
                    // index within it.
                    j = (ar[i] as TElPDFXrefEntry).FStreamObj;
                    b[0] = 2;
                    b[1] = (Byte)(j >> 24);
                    b[2] = (Byte)((j >> 16) & 0xff);
                    b[3] = (Byte)((j >> 8) & 0xff);
                    b[4] = (Byte)(j & 0xff);
                    b[5] = (Byte)(ar[i] as TElPDFXrefEntry).FStreamIndex;
                }
                l = db.Length;
                SBUtils.__Global.SetLength(ref db, l + b.Length);
                SBUtils.__Global.Move(b, 0, db, l, b.Length);
            }
            // A numeric /Size in the trailer can raise mx, so the new number never falls below an
            // existing one: a largest entry of 10 and /Size 15 give mx 14. /Index, /W, /Length,
            // /DecodeParms, /Filter and /Type are not copied, since this stream defines its own.
            for (j = 0; j <= fTrailer.Count - 1; j++)
            {
                if ((SBUtils.__Global.CompareStr(fTrailer[j], "Size") == 0) && ((TElPDFArray)fTrailer)[j] is TElPDFReal)
                {
                    if (mx < (((TElPDFArray)fTrailer)[j] as TElPDFReal).IntValue - 1)
                        mx = (int)(((TElPDFArray)fTrailer)[j] as TElPDFReal).IntValue - 1;
                }
                else if ((SBUtils.__Global.CompareStr(fTrailer[j], "Index") == 0) ||
                  (SBUtils.__Global.CompareStr(fTrailer[j], "W") == 0) ||
                  (SBUtils.__Global.CompareStr(fTrailer[j], "Length") == 0) ||
                  (SBUtils.__Global.CompareStr(fTrailer[j], "DecodeParms") == 0) ||
                  (SBUtils.__Global.CompareStr(fTrailer[j], "Filter") == 0) ||
                  (SBUtils.__Global.CompareStr(fTrailer[j], "Type") == 0))
                    continue;
                else
                    str.Dict.Add(SBUtils.__Global.BytesOfString(fTrailer[j]),
                      ((TElPDFArray)fTrailer)[j]);
            }
            // The stream object takes number mx + 1, which is 15 in the example above, and /Size
            // is set to 16.
            mx = mx + 1;
            // the stream's own entry (at p), which Size counts
            __Global.AddIntObjectToArray(ar_pr, mx);
            __Global.AddIntObjectToArray(ar_pr, 1);
            SBUtils.__Global.SetLength(ref db, db.Length + 6);
            // The stream's own entry is type 1, with p split big-endian into bytes 1–4; the loop
            // fills only the first five of the six new bytes.
            for (j = 0; j <= 4; j++)
                db[db.Length - 6 + j] = (Byte)(j == 0 ? 1 : (p >> (32 - 8 * j)) & 0xff);
            str.CR2 = SBUtils.__Global.BytesOfString(FNewLine);
            str.Stream = db;
            str.Dict.Add(SBUtils.__Global.BytesOfString("Index"), ar_pr);
            ar_w = new TElPDFArray(this);
            __Global.AddIntObjectToArray(ar_w, 1);
            __Global.AddIntObjectToArray(ar_w, 4);
            __Global.AddIntObjectToArray(ar_w, 1);
            str.Dict.Add(SBUtils.__Global.BytesOfString("W"), ar_w);
            __Global.AddNameObjectToDictionary(str.Dict, "Type", "XRef");
            __Global.AddIntObjectToDictionary(str.Dict, "Size", mx + 1);
            str.Dict.Render = true;
            str.Refresh();
            // The object header uses mx, the same number that /Index gave the stream's own entry.
            __Global.WriteArr(f, SBUtils.__Global.BytesOfString(SBStrUtils.__Global.IntToStr(mx) + " 0 obj" + FNewLine));
            str.Write(f, true);
            __Global.WriteArr(f, SBUtils.__Global.BytesOfString("endobj" + FNewLine));
            __Global.WriteArr(f, SBUtils.__Global.BytesOfString("startxref" + FNewLine));
            __Global.WriteArr(f, SBUtils.__Global.BytesOfString(SBStrUtils.__Global.IntToStr(p) + FNewLine));
            __Global.WriteArr(f, SBUtils.__Global.BytesOfString("%%EOF"));
            fLastXrefPos = p;
        }

        /// <summary>
        /// Returns a scratch stream, asking fOnCreateTemporaryStream first; that handler may supply
        /// a stream and set FFreeTempStream. Without a handler, or when the handler leaves the
        /// stream null, a MemoryStream is created and FFreeTempStream is set to true. FTempStream
        /// is cleared first, so a stream from an earlier call is not handed back by default.
        /// </summary>
        protected internal Stream CreateTemporaryStream()
        {
            FTempStream = null;
            if (fOnCreateTemporaryStream != null)
                fOnCreateTemporaryStream(this, ref FTempStream, ref FFreeTempStream);
            if (FTempStream == null)
            {
                FTempStream = new MemoryStream();
                FFreeTempStream = true;
            }
            return FTempStream;
        }

        /// <summary>
        /// Disposes every entry in FOwnedObjects that implements IDisposable, in list order, then
        /// empties the list. An exception from Dispose leaves the loop before Clear runs.
        /// </summary>
        protected internal void DestroyOwnedObjects()
        {
            for (int i = 0; i <= FOwnedObjects.Count - 1; i++)
            {
                if (FOwnedObjects[i] is IDisposable)
                    (FOwnedObjects[i] as IDisposable).Dispose();
            }
            FOwnedObjects.Clear();
        }
        /// <summary>
        /// Reads '&lt;num&gt; &lt;gen&gt; obj' at Position and, if the body is a stream, decodes it
        /// as cross-reference data through ProcessCrossRefStream. The caller's position is restored
        /// in finally, even when parsing throws. It returns null when the three objects do not have
        /// that shape.
        /// </summary>
        protected internal TPDFXref ReadCrossRefStream(System.IO.Stream Stream, Int32 Position)
        {
            Int32 opos;
            TElPDFObject obj1, obj2, oref;
            TPDFXref rv = null;
            opos = (Int32)Stream.Position;
            try
            {
                Stream.Position = Position;
                obj1 = Read1Obj(Stream);
                obj2 = Read1Obj(Stream);
                oref = Read1Obj(Stream);
            }
            finally
            {
                Stream.Position = opos;
            }
            if (obj1 is TElPDFReal && obj2 is TElPDFReal && oref is TElPDFIndirect &&
              (oref as TElPDFIndirect).Obj is TElPDFStream)
            {
                (oref as TElPDFIndirect).fObjN = (int)(obj1 as TElPDFReal).IntValue;
                (oref as TElPDFIndirect).fGenN = (int)(obj2 as TElPDFReal).IntValue;
                rv = ProcessCrossRefStream(((oref as TElPDFIndirect).Obj as TElPDFStream));
            }
            return rv;
        }

        /// <summary>
        /// Decodes a cross-reference stream into FXrefs and returns a TPDFXref whose trailer is the
        /// stream's dictionary. With /Filter FlateDecode, the content is inflated into
        /// FZlibOutputBuf and then passed through a PNG predictor if /DecodeParms asks for one; any
        /// other filter is rejected. Entries are then read as fixed-width records whose field
        /// widths come from /W, for the object ranges listed in /Index.
        /// </summary>
        protected internal TPDFXref ProcessCrossRefStream(TElPDFStream Stream)
        {
            String filtName;
            Byte[] data1 = new Byte[] { };
            SBUtils.__Global.SetLength(ref data1, 0);
            TZlibContext zctx = default(TZlibContext);
            Int32 sz, i;
            Int32 f1, f2, f3;
            Int32 pos = 0;
            TElPDFArray ar, ar_pos;
            Int32 predictor, bpc, type, clr;
            Int32 predLength = 0;
            filtName = __Global.GetNameObjectFromDictionary(Stream.Dict, "Filter", "", false);
            if (SBUtils.__Global.CompareStr(filtName, "FlateDecode") == 0)
            {
                data1 = Stream.Stream;
                SBZlib.__Global.InitializeDecompressionEx(ref zctx, true);
                try
                {
                    try
                    {
                        SBUtils.__Global.SetLength(ref this.FZlibOutputBuf, 0);
                        SBZlib.__Global.DecompressEx(ref zctx, data1, (UInt32)(data1 != null ? data1.Length : 0), HandleZlibOutput, null);
                    }
                    finally
                    {
                        SBZlib.__Global.FinalizeDecompressionEx(ref zctx);
                    }
                }
                catch (Exception e)
                {
                    // Decompression failures are rethrown as EElPDFError carrying the inner
                    // message.
                    throw new EElPDFError(string.Format("Decompression error: {0}", e.Message));
                }
                // check for parameters
                var ar_obj = __Global.GetDictionaryObjectFromDictionary(Stream.Dict, "DecodeParms", false);
                if (ar_obj != null)
                {
                    // Without /DecodeParms or /Predictor the predictor is 1, meaning none.
                    // /Columns gives the row width for DecodePNG, e.g. 6 for /W [1 4 1].
                    predictor = __Global.GetIntObjectFromDictionary(ar_obj, "Predictor", 1, false);
                    if (predictor > 1)
                        predLength = __Global.GetIntObjectFromDictionary(ar_obj, "Columns", 1, false);
                }
                else
                    predictor = 1;
                if (predictor != 1)
                {
                    if (IsPNGPredictor(predictor))
                        FZlibOutputBuf = SBPDFUtils.__Global.DecodePNG(FZlibOutputBuf, 0,
                          (FZlibOutputBuf != null ? FZlibOutputBuf.Length : 0), predLength);
                    else
                        throw new EElPDFError(string.Format("Unsupported predictor algorithm: {0}", predictor));
                }
            }
            else
            {
                // Unfiltered data is used as stored, and a non-empty /Filter other than
                // FlateDecode is rejected.
                if ((filtName != null ? filtName.Length : 0) > 0)
                    throw new EElPDFError("Unsupported encoding filter");
                FZlibOutputBuf = Stream.Stream;
            }
            var x = new TPDFXref(this);
            x.fTrailer = Stream.Dict;
            x.FStreamUsed = true;
            x.FStream = Stream;
            try
            {
                sz = __Global.GetIntObjectFromDictionary(Stream.Dict, "Size", 0, true);
                ar = __Global.GetArrayObjectFromDictionary(Stream.Dict, "Index", false);
                // A missing /Index means one range from 0 covering /Size objects, and that default
                // is added to the dictionary.
                if (ar == null)
                {
                    ar = new TElPDFArray(this);
                    __Global.AddIntObjectToArray(ar, 0);
                    __Global.AddIntObjectToArray(ar, sz);
                    Stream.Dict.Add(SBUtils.__Global.BytesOfString("Index"), ar);
                }
                else
                {
                    // /Index must be pairs of numbers '<first> <count>': [0 3 10 2] describes
                    // objects 0, 1, 2, 10 and 11.
                    if (ar.Count % 2 == 1)
                        throw new EElPDFError("Invalid index");
                    for (int j = 0; j <= (Int32)(ar.Count - 1); j++)
                    {
                        if (!(ar[j] is TElPDFReal))
                            throw new EElPDFError("Invalid index");
                    }
                }
                ar_pos = __Global.GetArrayObjectFromDictionary(Stream.Dict, "W", true);
                if (ar_pos.Count != 3 ||
                  !(ar_pos[0] is TElPDFReal) ||
                  !(ar_pos[1] is TElPDFReal) ||
                  !(ar_pos[2] is TElPDFReal))
                    throw new EElPDFError("Invalid W entry in a cross-reference stream");
                f1 = (int)(ar_pos[0] as TElPDFReal).IntValue;
                f2 = (int)(ar_pos[1] as TElPDFReal).IntValue;
                f3 = (int)(ar_pos[2] as TElPDFReal).IntValue;
                pos = 0;
                // Records are consumed in order across all ranges, with pos advancing through
                // FZlibOutputBuf; num restarts at each range's first number.
                for (i = 0; i <= (Int32)(ar.Count / 2 - 1); i++)
                {
                    Int32 num = (int)(ar[i * 2] as TElPDFReal).IntValue;
                    for (int j = 0; j <= (int)(ar[i * 2 + 1] as TElPDFReal).IntValue - 1; j++)
                    {
                        type = ReadBytes(FZlibOutputBuf, ref pos, f1, 1);
                        clr = ReadBytes(FZlibOutputBuf, ref pos, f2, 0);
                        bpc = ReadBytes(FZlibOutputBuf, ref pos, f3, 0);
                        // Following the cross-reference stream format, type 0 is a free entry
                        // stored with offset 0, type 1 takes the offset from the second field and
                        // the generation from the third, and type 2 takes the object stream number
                        // and index from the second and third fields. Other types add nothing but
                        // still advance num.
                        switch (type)
                        {
                            case 0:
                                FXrefs.AddXRef(num, 0, (Int64)0, false, false);
                                break;
                            case 1:
                                FXrefs.AddXRef(num, bpc, (Int64)clr, false, false);
                                break;
                            case 2:
                                FXrefs.AddXRef(num, 0, clr, bpc, false, false);
                                // FContainsObjectStreams records that at least one object lives
                                // inside an object stream.
                                FContainsObjectStreams = true;
                                break;
                        }
                        num++;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while reading entries, including a bad /Size, /Index or /W, is
                // reported as an invalid cross-reference stream.
                throw new EElPDFError(string.Format("Invalid cross-reference stream: {0}", e.Message));
            }
            return x;
        }

        /// <summary>
        /// Decompression callback that appends Size bytes of Buffer to FZlibOutputBuf, growing the
        /// buffer each time, and always returns true. Callers empty the buffer before each
        /// decompression, so output from different streams does not mix.
        /// </summary>
        protected internal Boolean HandleZlibOutput(Byte[] Buffer, Int32 Size, Object Param)
        {
            Int32 l = (FZlibOutputBuf != null ? FZlibOutputBuf.Length : 0);
            SBUtils.__Global.SetLength(ref FZlibOutputBuf, l + Size);
            SBUtils.__Global.Move(Buffer, 0, FZlibOutputBuf, l, Size);
            return true;
        }

        // just a shortcut
        protected internal Byte[] pdf_eol()
        {
            // Returns FNewLine as bytes, the line end that WriteXrefStream also writes.
            return SBUtils.__Global.BytesOfString(FNewLine);
        }

        /// <summary>
        /// Returns true when the trailer has an /Encrypt entry, whatever its value; fTrailer must
        /// already have been set by ReadCrossRefs.
        /// </summary>
        protected internal bool IsEncrypted()
        {
            var e = fTrailer.GetItemByName("Encrypt");
            return e != null;
        }

        public event TSBPDFProgressEvent OnProgress
        {
            // Handlers are combined into FOnProgress, so several can be attached. DoProgress
            // invokes them all with the same ref flag, each seeing the flag as the previous
            // handler left it.
            add { FOnProgress = (TSBPDFProgressEvent)Delegate.Combine(FOnProgress, value); }
            remove { FOnProgress = (TSBPDFProgressEvent)Delegate.Remove(FOnProgress, value); }
        }

        /// <summary>
        /// Reports Percent and returns false when a handler sets the flag to cancel; with no
        /// handler it returns true and work continues. ReadRootObjs turns false into 'Interrupted
        /// by user', but ignores the result of its final call at 100.
        /// </summary>
        protected internal Boolean DoProgress(Int32 Percent)
        {
            Boolean b = false;
            if (FOnProgress != null)
                FOnProgress(this, Percent, ref b);
            return !b;
        }
    }
}
