/*
 * Byte-level readers for PDF syntax, which all share one scheme: a one-byte buffer c holds the
 * current lookahead byte, an eof flag is passed by reference, and each reader leaves c on the
 * first byte it didn't consume. Keywords and whitespace are collected along with the values, so
 * data such as FData, FEndData and After can rebuild the exact source bytes. ReadChar1 is the
 * primitive the other readers build on; ReadStream1 leaves stream data unread and records only
 * where it is, and ReadXref1 rebuilds the text of a cross-reference section up to the end of the
 * file. The remaining helpers place values parsed into arrays or dictionaries and read fixed-size
 * numbers out of cross-reference stream data.
 */
using System;
using System.IO;
using SBUtils;

namespace SBPDFCore
{
    partial class TElPDFFile
    {
        /// <summary>
        /// Collects every byte that satisfies cnd, with no filter.
        /// </summary>
        private Byte[] ReadChar1(fcnd cnd, ref Boolean eof, byte[] c, System.IO.Stream f)
        {
            return ReadChar1(cnd, true, null, ref eof, c, f);
        }

        /// <summary>
        /// Starts with the byte already in c and reads on while cnd holds, so for "  abc" with a
        /// whitespace condition it returns the two spaces and leaves 'a' in c. The filter only
        /// decides which bytes are kept, and all matching bytes are consumed. When the stream runs
        /// out, eof is set and c keeps its last byte.
        /// </summary>
        private byte[] ReadChar1(fcnd cnd, Boolean collect, fcnd filter, ref Boolean eof, Byte[] c, Stream f)
        {
            var s = new Byte[] { };
            SBUtils.__Global.SetLength(ref s, 0);
            Int32 cp = 0;
            while (true)
            {
                if (eof)
                    break;
                else if (!cnd(c[0]))
                    break;
                if (collect && ((filter == null) || filter(c[0])))
                    __Global.AddB(ref s, ref cp, c);
                if (f.Position < f.Length)
                    f.Read(c, 0, 1);
                else
                    eof = true;
            }
            if (f.Position > f.Length)
                eof = true;
            return __Global.NormB(ref s, cp);
        }

        /// <summary>
        /// Reads a literal string from the '(' in c through its matching ')', and both brackets are
        /// part of the result. brcnt tracks the nesting, so "(a(b)c)" goes 1, 2, 1, 0 and stops at
        /// the last ')'. wasEsc becomes false right after a backslash, so the next byte is taken
        /// literally: "\)" doesn't close the string, and in "\\" the second backslash is plain
        /// text.
        /// </summary>
        private Byte[] ReadString1(ref Boolean eof, byte[] c, System.IO.Stream f)
        {
            //first char == '('
            Int32 brcnt;
            Boolean wasEsc, doneflag;
            var s = new Byte[] { };
            SBUtils.__Global.SetLength(ref s, 0);
            Int32 cp = 0;
            brcnt = 0;
            wasEsc = true;
            doneflag = false;
            while (true)
            {
                if (eof)
                    break;
                else if (doneflag)
                    break;
                else if (wasEsc && c[0] == 92) //'\'
                    wasEsc = false;
                else if (wasEsc && c[0] == 40) //'('
                    brcnt = brcnt + 1;
                else if (wasEsc && c[0] == 41) //')'
                {
                    if (brcnt > 1)
                        brcnt = brcnt - 1;
                    else
                    {
                        brcnt = brcnt - 1;
                        doneflag = true;
                    }
                }
                else
                    wasEsc = true;
                // Each byte is stored before the next one is read, which is why the closing ')'
                // ends up in the result; afterwards c holds the byte after it.
                __Global.AddB(ref s, ref cp, c);
                if (f.Position < f.Length)
                    f.Read(c, 0, 1);
                else
                    eof = true;
            }
            if (f.Position >= f.Length)
                eof = true;
            // A string that ends before its closing bracket, or with unbalanced nesting, raises a
            // parse error.
            if ((!doneflag || !wasEsc) || brcnt > 0)
                throw new EElPDFParseError("Illegal string");
            return __Global.NormB(ref s, cp);
        }

        private TElPDFArray ReadArray1(Byte[] di_sp, Stream f, byte[] c, ref Boolean eof)
        {
            // Mode 1 makes ReadObjs fill an array, where mode 2 fills a dictionary; di_sp is the
            // whitespace that came before the opening bracket.
            TElPDFArray rv = new TElPDFArray(this);
            rv.Before = di_sp;
            ReadObjs(f, rv, 1);
            // The whitespace after the closing bracket is kept as After; if no byte can be read,
            // After is left unset.
            if (f.Read(c, 0, 1) == 1)
                rv.After = ReadChar1(__Global.cndSps, ref eof, c, f);
            rv.Render = true;
            return rv;
        }

        private TElPDFDictionary ReadDictionary1(Byte[] di_sp, Stream f, byte[] c, ref bool eof)
        {
            TElPDFDictionary rv = new TElPDFDictionary(this);
            rv.Before = di_sp;
            ReadObjs(f, rv, 2);
            if (f.Read(c, 0, 1) == 1)
                rv.After = ReadChar1(__Global.cndSps, ref eof, c, f);
            rv.Render = true;
            return rv;
        }

        private TElPDFStream ReadStream1(TElPDFDictionary ad, ref Boolean eof, Byte[] c, Stream f)
        {
            TElPDFObject o;
            TElPDFIndirect ind;
            Byte[] r = new Byte[] { }, r1 = null, r2;
            var cp = 0;
            var s = new TElPDFStream(this);
            if (eof)
                throw new EElPDFParseError("Unexpected EOF");
            // get eol sequence and populate fData
            SBUtils.__Global.SetLength(ref r, 2);
            cp = 0;
            // The end-of-line after "stream" is either CR LF, LF or CR alone, or nothing at all,
            // and it is kept in r so that it can be written back.
            if (c[0] == 13)
            {
                __Global.AddB(ref r, ref cp, c);
                f.Read(c, 0, 1);
            }
            if (eof)
                throw new EElPDFParseError("Unexpected EOF");
            if (c[0] == 10)
            {
                __Global.AddB(ref r, ref cp, c);
                f.Read(c, 0, 1);
            }
            SBUtils.__Global.SetLength(ref r, cp);
            o = ad.GetItemByName("Length");
            // o can be an indirect object, resolve it right now.
            if (o is TElPDFRef)
            {
                // An indirect Length is read at once; its value is taken and detached from the
                // loaded indirect object through fObj = null.
                ind = LoadObjByRef(f, (o as TElPDFRef).ObjNumber,
                  (o as TElPDFRef).GenNumber);
                if (ind != null)
                {
                    o = ind.Obj;
                    ind.fObj = null;
                }
            }
            if (!(o is TElPDFReal && (o as TElPDFReal).IsInt))
                throw new EElPDFParseError("Illegal stream dictionary");
            // FData holds only the keyword and its EOL, and the stream bytes themselves aren't
            // read here.
            SBUtils.__Global.SetLength(ref r1, 6 + (r != null ? r.Length : 0));
            cp = 0;
            __Global.AddB(ref r1, ref cp, __Global.Str2Arr("stream"));
            __Global.AddB(ref r1, ref cp, r);
            s.FData = r1;
            s.FStreamLoaded = false;
            s.FStreamSize = (o as TElPDFReal).IntValue;
            // Minus one because c has already consumed the first data byte: for "stream\r\nABC"
            // the LF read moved 'A' into c, so Position is one past 'A'.
            s.FStreamOffset = f.Position - 1;
            // The data, together with whatever follows it, must fit inside the stream, or the
            // stream is rejected.
            if (f.Position + s.FStreamSize >= f.Length)
                throw new EElPDFParseError("Invalid stream data");
            // Moves to the end of the data, where only whitespace and the keyword "endstream" are
            // allowed.
            f.Position = s.FStreamOffset + s.FStreamSize;
            SBUtils.__Global.SetLength(ref r1, 0);
            cp = 0;
            SBUtils.__Global.SetLength(ref r1, 16);
            f.Read(c, 0, 1);
            s.Before = r;
            r = ReadChar1(__Global.cndSps, ref eof, c, f);
            s.CR2 = r;
            __Global.AddB(ref r1, ref cp, r);
            r2 = ReadChar1(__Global.cndNsps, ref eof, c, f);
            SBPDFUtils.__Global.TrimArray(ref r2);
            if (!__Global.ArrCmp(r2, __Global.Str2Arr("endstream")))
                throw new EElPDFParseError("Invalid stream data");
            __Global.AddB(ref r1, ref cp, r2);
            r1 = __Global.NormB(ref r1, cp);
            s.FEndData = r1;
            s.After = ReadChar1(__Global.cndSps, ref eof, c, f);
            s.Dict = ad;
            ad.FParent = s;
            // The source stream is kept with FStreamOffset and FStreamSize, while FStreamLoaded
            // stays false.
            s.svf = f;
            return s;
        }

        /// <summary>
        /// Rebuilds the raw text of a cross-reference section together with its trailer and parses
        /// the trailer dictionary. Without HasXref, only the trailer part is read and the keyword
        /// "trailer" is put into the data without being read.
        /// </summary>
        private TPDFXref ReadXref1(Boolean HasXref, Stream f, byte[] c, ref Boolean eof)
        {
            Byte[] rrr;
            Byte[] sr = new Byte[] { };
            SBUtils.__Global.SetLength(ref sr, 128);
            Int32 srp = 0;
            rrr = new Byte[] { };
            SBUtils.__Global.SetLength(ref rrr, 0);
            if (HasXref)
            {
                __Global.AddB(ref sr, ref srp, __Global.Str2Arr("xref"));
                __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
                // Each subsection opens with a start number and a count; the first token that
                // isn't an integer ends the list and must be "trailer". For example, "0 3" is
                // followed by three entry lines, each read up to its EOL.
                while (true)
                {
                    rrr = ReadChar1(__Global.cndNsps, ref eof, c, f);
                    if (SBStrUtils.__Global.StrToIntDef(__Global.Arr2Str(rrr), -1) == -1)
                        break;
                    __Global.AddB(ref sr, ref srp, rrr);
                    __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
                    rrr = ReadChar1(__Global.cndNsps, ref eof, c, f);
                    __Global.AddB(ref sr, ref srp, rrr);
                    __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
                    Int32 rrn = SBStrUtils.__Global.StrToIntDef(__Global.Arr2Str(rrr), -1);
                    if (rrn < 0)
                        throw new EElPDFParseError("Invalid reference table");
                    while (true)
                    {
                        if (!(rrn > 0))
                            break;
                        __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndNeol, ref eof, c, f));
                        __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
                        rrn = rrn - 1;
                    }
                }
                SBPDFUtils.__Global.TrimArray(ref rrr);
                if (!__Global.ArrCmp(rrr, __Global.Str2Arr("trailer")))
                    throw new EElPDFParseError("Invalid reference table");
                __Global.AddB(ref sr, ref srp, rrr);
            }
            else
                __Global.AddB(ref sr, ref srp, __Global.Str2Arr("trailer"));
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
            // Steps back one byte because ReadChar1 left the opening byte of the dictionary in c,
            // and Read1Obj has to see it in the stream.
            f.Position = f.Position - 1;
            TElPDFObject rrd = Read1Obj(f);
            if (rrd == null)
                throw new EElPDFParseError("Invalid reference table");
            if (!(rrd is TElPDFDictionary))
                throw new EElPDFParseError("Invalid reference table");
            if (f.Read(c, 0, 1) != 1)
                eof = true;
            __Global.AddB(ref sr, ref srp, rrd.Data);
            __Global.AddB(ref sr, ref srp, rrd.After);
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
            // Bytes between the trailer dictionary and "startxref" are skipped and not stored; the
            // loop also stops at the end of the stream, and in that case the last token read is
            // stored instead.
            while (true)
            {
                //'startxref' move on
                //check EOF
                ReadChar1(__Global.cndSpsDelims, ref eof, c, f);
                rrr = ReadChar1(__Global.cndNsps, ref eof, c, f);
                SBPDFUtils.__Global.TrimArray(ref rrr);
                if (eof || __Global.ArrCmp(rrr, __Global.Str2Arr("startxref")))
                    break;
            }
            __Global.AddB(ref sr, ref srp, rrr);
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
            //at this point it just should be digits
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndNeol, ref eof, c, f));
            // and the end-of-file
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndNeol, ref eof, c, f));
            __Global.AddB(ref sr, ref srp, ReadChar1(__Global.cndSps, ref eof, c, f));
            TPDFXref rv = new TPDFXref(this);
            rv.Trailer = rrd as TElPDFDictionary;
            rv.Data = __Global.NormB(ref sr, srp);
            return rv;
        }

        /// <summary>
        /// n counts the pending numbers n1 and n2, which are held back because they could begin a
        /// reference. Two pending numbers aren't allowed as a dictionary value; in an array both
        /// are added as plain numbers. A single number is placed like any other value, and n is set
        /// back to 0 in all cases.
        /// </summary>
        private void ProcessNewObj(ref Int32 n, Int32 mode, TElPDFArray ad, TElPDFReal
          n1, TElPDFReal n2, Byte[] di_sp, string di, ref Boolean value)
        {
            if (n == 2)
            {
                // not enough objects to build something greater
                if (mode == 2)
                    throw new EElPDFParseError("Bad object");
                ad.Add(n1);
                ad.Add(n2);
            }
            else if (n == 1)
                ProcessElObj(n1, mode, di_sp, ad, di, ref value);
            n = 0;
        }

        private void ProcessElObj(TElPDFObject o, Int32 mode, Byte[] di_sp,
          TElPDFArray ad, string di, ref Boolean value)
        {
            // In a dictionary the object becomes the value of key di, with di_sp as the whitespace
            // before it, and value is cleared after storing; ad has to be a dictionary whenever
            // mode is 2.
            if (mode == 2)
            {
                o.Between = di_sp;
                (ad as TElPDFDictionary).Add(__Global.Str2Arr(di), o);
                value = false;
            }
            else
                ad.Add(o);
        }

        private Boolean IsPNGPredictor(Int32 Value)
        {
            // In a Predictor value, 10 and above select the PNG predictors and lower values select
            // none or TIFF.
            return Value >= 10;
        }

        /// <summary>
        /// Reads an unsigned big-endian field of FieldSize bytes at Offset and moves Offset past
        /// it; for example, the bytes 01 02 with size 2 give 258. A size of 0 returns DefValue and
        /// doesn't move Offset. The bounds check runs before the size check, and sizes above 4 are
        /// rejected.
        /// </summary>
        private Int32 ReadBytes(Byte[] Buf, ref Int32 Offset, Int32 FieldSize, Int32 DefValue)
        {
            Int32 len = (Buf != null ? Buf.Length : 0);
            if (len - Offset < FieldSize)
                throw new EElPDFError("Invalid cross-reference stream data");
            Int32 rv;
            if (FieldSize > 4 || FieldSize < 0)
                throw new EElPDFError(string.Format("Unsupported field size: {0}", FieldSize));
            if (FieldSize == 0)
                rv = DefValue;
            else
            {
                rv = 0;
                while (FieldSize > 0)
                {
                    rv = (rv << 8) | Buf[Offset];
                    Offset = Offset + 1;
                    FieldSize--;
                }
            }
            return rv;
        }

    }
}
