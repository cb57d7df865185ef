/*
 * Implements two PDF object types: a dictionary of name/value pairs and a stream that pairs such a
 * dictionary with raw data bytes. The dictionary keeps its entries in flist and, after each
 * change, rebuilds its serialized "<< ... >>" bytes in FData. The stream's bytes either sit in
 * FData as a whole "stream ... endstream" block (FStreamLoaded) or stay in the source stream svf
 * at FStreamOffset and are read on demand. When the owning file sets FOnDecryptStream, decrypted
 * bytes travel through that callback, guarded by FDecryptingStream and handed back in FOrigStream.
 * Flate-encoded data is decoded, with optional PNG predictors, and cached in FDecompressed.
 */
using System;

namespace SBPDFCore
{
    /// <summary>
    /// Entries live in flist as a key string plus a TElPDFObject value, so the base array indexer
    /// and Count address the values and the Names indexer addresses the keys at the same position.
    /// </summary>
    public class TElPDFDictionary : TElPDFArray
    {

        private string getNames(long Index)
        {
            string Result;
            Result = flist.get_Strings((int)Index);
            return Result;
        }

        /// <summary>
        /// Emits each entry as "/", the formatted key, one space, then the value's own
        /// serialization. Entries are written in list order, and nothing is added between them
        /// beyond what each value writes.
        /// </summary>
        protected internal void WriteChildren(System.IO.Stream s, bool Assemble = true)
        {
            int i;
            
            byte[] StrSlash = SBUtils.__Global.BytesOfString("/");
            byte[] tmps;
            string tmpS;
            // Count - 1 is -1 for an empty dictionary, so the loop body is skipped and nothing is
            // written.
            int stop = ((System.Collections.ArrayList)flist).Count - 1;
            i = 0;
            if (i <= stop)
            {
                stop++;
                do
                {
                    s.Write(StrSlash, 0, StrSlash != null ? StrSlash.Length : 0);
                    tmpS = __Global.FormatName(flist.get_Strings(i));
                    tmps = SBUtils.__Global.BytesOfString(tmpS);
                    __Global.WriteArr(s, tmps);
                    SBUtils.__Global.ReleaseArray(ref(tmps));
                    SBUtils.__Global.ReleaseString(ref(tmpS));
                    tmps = SBUtils.__Global.BytesOfString(" ");
                    __Global.WriteArr(s, tmps);
                    SBUtils.__Global.ReleaseArray(ref(tmps));
                    (flist.get_Objects(i) as TElPDFObject).Write(s, Assemble);
                    i++;
                }
                while (i != stop);
            }
        }

        /// <summary>
        /// Does nothing unless fRender is set. Otherwise it serializes the children into a scratch
        /// memory stream and copies those bytes into a temporary array. FData is then rebuilt as
        /// "&lt;&lt;", sp_before, the children and "&gt;&gt;".
        /// </summary>
        protected internal override void Refresh()
        {
            System.IO.MemoryStream ms;
            int i;
            int j;
            byte[] tmps = null;
            if (!fRender) {
                return;
            }
            try {
                ms = new System.IO.MemoryStream();
                object msObj;
                try {
                    WriteChildren(ms, true);
                    SBUtils.__Global.SetLength(ref(tmps), (int)ms.Length);
                    ms.Position = 0L;
                    __Global.ReadArr(ms, tmps);
                }
                finally
                {
                    msObj = ms;
                    SBUtils.__Global.FreeAndNil(ref(msObj));
                    ms = (System.IO.MemoryStream)msObj;
                }
                // FData starts at 128 bytes and AddB appends at position i. The final SetLength
                // trims it to the i bytes actually written.
                SBUtils.__Global.SetLength(ref(FData), 128);
                i = 0;
                __Global.AddB(ref(FData), ref(i), SBUtils.__Global.BytesOfString("<<"));
                __Global.AddB(ref(FData), ref(i), sp_before);
                // Each child's FOffset was taken against the scratch stream, so it is shifted by
                // the header length i to make it relative to FData. For example, with a one-byte
                // sp_before, i is 3, and a child written at scratch offset 5 ends up at 8.
                int stop2 = ((System.Collections.ArrayList)flist).Count - 1;
                j = 0;
                if (j <= stop2)
                {
                    stop2++;
                    do
                    {
                        ref long offset = ref (flist.get_Objects(j) as TElPDFObject).FOffset;
                        offset = offset + i;
                        j++;
                    }
                    while (j != stop2);
                }
                __Global.AddB(ref(FData), ref(i), tmps);
                __Global.AddB(ref(FData), ref(i), SBUtils.__Global.BytesOfString(">>"));
                SBUtils.__Global.SetLength(ref(FData), i);
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref(tmps));
            }
        }

        /// <summary>
        /// Deep copy: every value is cloned with its own CreateCopy and reparented to the new
        /// dictionary, keeping the same keys and order. A value that is a TElPDFStream throws,
        /// because stream cloning is refused. fRender is forced on so that the copy's FData is
        /// built at once.
        /// </summary>
        public override TElPDFObject CreateCopy()
        {
            int i;
            TElPDFObject val;
            TElPDFObject copy;
            TElPDFObject Result = new TElPDFDictionary(FFile);
            CopyBaseProps(Result);
            int stop = (int)(Count - 1L);
            i = 0;
            if (i <= stop)
            {
                stop++;
                do
                {
                    val = ((TElPDFArray)this)[i];
                    copy = val.CreateCopy();
                    (Result as TElPDFDictionary).flist.AddObject(this[i], (object)copy);
                    copy.FParent = Result;
                    i++;
                }
                while (i != stop);
            }
            (Result as TElPDFDictionary).fRender = true;
            (Result as TElPDFDictionary).Refresh();
            return Result;
        }

        /// <summary>
        /// Appends without looking for an existing key, unlike SetItemByName. Each call
        /// re-serializes the whole dictionary through Refresh.
        /// </summary>
        public virtual void Add(byte[] Name, TElPDFObject v)
        {
            flist.AddObject(SBUtils.__Global.StringOfBytes(Name), (object)v);
            v.FParent = this;
            Refresh();
        }

        public virtual void Add(string Name, TElPDFObject v)
        {
            flist.AddObject(Name, (object)v);
            v.FParent = this;
            Refresh();
        }

        public TElPDFObject GetItemByName(byte[] Name)
        {
            TElPDFObject Result;
            Result = GetItemByName(SBUtils.__Global.StringOfBytes(Name));
            return Result;
        }

        /// <summary>
        /// Returns the value for the first position IndexOf reports for the key, or null when the
        /// key is absent. A value that is a reference is returned as the reference object, not the
        /// object it points to.
        /// </summary>
        public TElPDFObject GetItemByName(string S)
        {
            int i;
            TElPDFObject Result;
            i = flist.IndexOf(S);
            if (!(i < 0)) {
                Result = flist.get_Objects(i) as TElPDFObject;
            }
            else {
                Result = null;
            }
            return Result;
        }

        public void SetItemByName(byte[] Name, TElPDFObject Item)
        {
            SetItemByName(SBUtils.__Global.StringOfBytes(Name), Item);
        }

        /// <summary>
        /// Replaces the value of an existing key in place, keeping its position, or appends a new
        /// key at the end. In both cases the item is reparented to this dictionary and the
        /// dictionary is re-serialized.
        /// </summary>
        public void SetItemByName(string S, TElPDFObject Item)
        {
            int i;
            i = flist.IndexOf(S);
            if (!(i < 0)) {
                flist.set_Objects(i, (object)Item);
            }
            else {
                i = flist.Add(S);
                flist.set_Objects(i, (object)Item);
            }
            Item.FParent = this;
            Refresh();
        }

        /// <summary>
        /// An existing entry that is a reference with a resolved target is followed to that target.
        /// An existing string is updated in place only when Overwrite is true. In that case the
        /// string and this dictionary are both re-rendered. A missing key, a value of another type,
        /// or Overwrite false all go to the shared helper instead.
        /// </summary>
        public void AddString(string Name, string Data, SBPDFCore.TPDFStringEncoding Enc = SBPDFCore.TPDFStringEncoding.seBinary, bool Overwrite = true)
        {
            TElPDFObject val;
            val = GetItemByName(Name);
            if ((!(val is TElPDFRef) ? false : (val as TElPDFRef).Obj != null)) {
                val = (val as TElPDFRef).Obj.Obj;
            }
            if (((val is TElPDFString) ? Overwrite : false)) {
                (val as TElPDFString).Str = Data;
                (val as TElPDFString).Encoding = Enc;
                (val as TElPDFString).Refresh();
                Refresh();
            }
            else {
                __Global.AddStringObjectToDictionary(this, Name, SBUtils.__Global.BytesOfString(Data), Enc);
            }
        }

        /// <summary>
        /// Same pattern as AddString: an existing name, reached directly or through a resolved
        /// reference, is renamed in place when Overwrite is true. Otherwise the shared helper is
        /// used.
        /// </summary>
        public void AddName(string Name, string Data, bool Overwrite = true)
        {
            TElPDFObject val = GetItemByName(Name);
            if ((!(val is TElPDFRef) ? false : (val as TElPDFRef).Obj != null)) {
                val = (val as TElPDFRef).Obj.Obj;
            }
            if (((val is TElPDFName) ? Overwrite : false)) {
                (val as TElPDFName).Name = Data;
                (val as TElPDFName).Refresh();
                Refresh();
            }
            else {
                __Global.AddNameObjectToDictionary(this, Name, Data);
            }
        }

        /// <summary>
        /// Integers are stored as TElPDFReal, so an existing numeric entry is updated through
        /// IntValue. Value is narrowed to int only on the helper path.
        /// </summary>
        public void AddInt(string Name, long Value, bool Overwrite = true)
        {
            TElPDFObject val = GetItemByName(Name);
            if ((!(val is TElPDFRef) ? false : (val as TElPDFRef).Obj != null)) {
                val = (val as TElPDFRef).Obj.Obj;
            }
            // This matches any existing TElPDFReal, so an entry that held a real number is
            // switched to an integer value.
            if (((val is TElPDFReal) ? Overwrite : false)) {
                (val as TElPDFReal).IntValue = Value;
                (val as TElPDFReal).Refresh();
                Refresh();
            }
            else {
                __Global.AddIntObjectToDictionary(this, Name, (int)Value);
            }
        }

        public void AddBoolean(string Name, bool Value, bool Overwrite = true)
        {
            TElPDFObject val = GetItemByName(Name);
            if ((!(val is TElPDFRef) ? false : (val as TElPDFRef).Obj != null)) {
                val = (val as TElPDFRef).Obj.Obj;
            }
            if (((val is TElPDFBoolean) ? Overwrite : false)) {
                (val as TElPDFBoolean).Bool = Value;
                (val as TElPDFBoolean).Refresh();
                Refresh();
            }
            else {
                __Global.AddBooleanObjectToDictionary(this, Name, Value);
            }
        }

        /// <summary>
        /// Shares the TElPDFReal check with AddInt, so an existing integer entry is turned into a
        /// real value in place.
        /// </summary>
        public void AddReal(string Name, double Value, bool Overwrite = true)
        {
            TElPDFObject val = GetItemByName(Name);
            if ((!(val is TElPDFRef) ? false : (val as TElPDFRef).Obj != null)) {
                val = (val as TElPDFRef).Obj.Obj;
            }
            if (((val is TElPDFReal) ? Overwrite : false)) {
                (val as TElPDFReal).RealValue = Value;
                (val as TElPDFReal).Refresh();
                Refresh();
            }
            else {
                __Global.AddRealObjectToDictionary(this, Name, Value);
            }
        }

        /// <summary>
        /// Writes a four-number array, such as a box, in X1 Y1 X2 Y2 order. An existing array is
        /// reused when Overwrite is true.
        /// </summary>
        public void AddRect(string Name, int X1, int Y1, int X2, int Y2, bool Overwrite = true)
        {
            TElPDFArray arr;
            int i;
            int j;
            TElPDFObject val = GetItemByName(Name);
            if ((!(val is TElPDFRef) ? false : (val as TElPDFRef).Obj != null)) {
                val = (val as TElPDFRef).Obj.Obj;
            }
            if (((val is TElPDFArray) ? Overwrite : false)) {
                arr = val as TElPDFArray;
                // True when the array does not hold exactly four elements or any of the first four
                // is not a TElPDFReal. The array is then emptied and refilled with four fresh
                // numbers, so the IntValue assignments below always find four TElPDFReal items.
                if ((!(!(!(arr.Count == 4L ? !(arr[0L] is TElPDFReal) : true) ? !(arr[1L] is TElPDFReal) : true) ? !(arr[2L] is TElPDFReal) : true) ? !(arr[3L] is TElPDFReal) : true)) {
                    arr.Clear();
                    j = 3;
                    i = 0;
                    if (i <= j)
                    {
                        j++;
                        do
                        {
                            arr.Add(new TElPDFReal(FFile));
                            i++;
                        }
                        while (i != j);
                    }
                }
                (arr[0L] as TElPDFReal).IntValue = X1;
                (arr[1L] as TElPDFReal).IntValue = Y1;
                (arr[2L] as TElPDFReal).IntValue = X2;
                (arr[3L] as TElPDFReal).IntValue = Y2;
                // Each element is refreshed first, then the array, then this dictionary, so every
                // level re-serializes from the bytes of the level below it.
                j = 3;
                i = 0;
                if (i <= j)
                {
                    j++;
                    do
                    {
                        arr[i].Refresh();
                        i++;
                    }
                    while (i != j);
                }
                arr.Refresh();
                Refresh();
            }
            else {
                __Global.AddRectangleObjectToDictionary(this, Name, X1, Y1, X2, Y2);
            }
        }

        /// <summary>
        /// Does nothing if the key is absent. Removal goes through the inherited Remove with the
        /// value object.
        /// </summary>
        public void RemoveItemByName(string S)
        {
            TElPDFObject val = GetItemByName(S);
            if (val != null) {
                Remove(val);
            }
        }

        /// <summary>
        /// Read-only access to the key at a position, exposed under the name "Names" so it does not
        /// clash with the base value indexer.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Names")]
        public string this[long Index]
        {

            get {
                string Result;
                Result = getNames(Index);
                return Result;
            }
            
        }

        public TElPDFDictionary(TElPDFFile Owner) : base(Owner)
        {
        }
    }

    /// <summary>
    /// A PDF stream object. Dict holds its dictionary, and the data bytes come either from FData
    /// or, when FStreamLoaded is false, from FStreamSize bytes of svf starting at FStreamOffset.
    /// </summary>
    public class TElPDFStream : TElPDFCpxObj
    {
        /// <summary>
        /// Bytes placed between the data and "endstream" when wStream rebuilds FData.
        /// </summary>
        protected internal byte[] fCR2;

        protected internal TElPDFDictionary fDict;

        /// <summary>
        /// Source stream for lazily read data. Its position is saved and restored around every
        /// read.
        /// </summary>
        protected internal System.IO.Stream svf;

        /// <summary>
        /// Cache of the Flate-decoded data. It is cleared whenever the data is replaced, and an
        /// empty array means not yet decoded.
        /// </summary>
        protected internal byte[] FDecompressed;

        protected internal int[] FObjNumbers;

        protected internal int[] FObjOffsets;

        protected internal TElPDFObject[] FObjs;

        /// <summary>
        /// Suffix appended after the raw data when the object is assembled or written from svf.
        /// </summary>
        protected internal byte[] FEndData;

        protected internal long FStreamOffset;

        protected internal long FStreamSize;

        /// <summary>
        /// True when FData holds the complete "stream ... endstream" block. False when FData holds
        /// only the prefix and the data still lives in svf.
        /// </summary>
        protected internal bool FStreamLoaded;

        /// <summary>
        /// Handoff buffer for the decryption callback: wStream stores the decrypted bytes here
        /// while FDecryptingStream is set, and callers clear it once they have taken them.
        /// </summary>
        protected internal byte[] FOrigStream;

        /// <summary>
        /// Set only for the duration of a FOnDecryptStream call. It redirects wStream into
        /// FOrigStream and stops rStream from re-entering the callback.
        /// </summary>
        protected internal bool FDecryptingStream;

        /// <summary>
        /// Returns the data bytes without the keywords. ftypeerr is set at the start and cleared
        /// only when the bytes are obtained; every early exit returns an empty array.
        /// </summary>
        protected internal byte[] rStream()
        {
            int i;
            int j;
            int len;
            long pos;
            long read;
            byte[] Result = default(byte[]);
            SBUtils.__Global.SetLength(ref(Result), 0);
            ftypeerr = true;
            if (!FStreamLoaded) {
                if (svf == null) {
                    return Result;
                }
                // With a decryption handler, the handler is expected to hand back the decrypted
                // bytes, which land in FOrigStream through wStream. The guard flag makes a nested
                // Stream read fall through to reading svf.
                if ((FFile.FOnDecryptStream != null ? !FDecryptingStream : false)) {
                    try {
                        FDecryptingStream = true;
                        FFile.FOnDecryptStream(this);
                        Result = FOrigStream;
                    }
                    finally {
                        FDecryptingStream = false;
                        SBUtils.__Global.SetLength(ref(FOrigStream), 0);
                    }
                    return Result;
                }
                // Reads the raw bytes directly from svf. A short read leaves ftypeerr set but
                // still returns the buffer.
                SBUtils.__Global.SetLength(ref(Result), (int)FStreamSize);
                pos = svf.Position;
                svf.Position = FStreamOffset;
                read = __Global.ReadArr(svf, Result);
                svf.Position = pos;
                if (read == FStreamSize) {
                    ftypeerr = false;
                }
                return Result;
            }
            // 15 is the combined length of "stream" and "endstream". Anything shorter cannot be a
            // valid block.
            int dataLen = FData != null ? FData.Length : 0;
            if (dataLen < 15) {
                return Result;
            }
            if (!__Global.ArrCmp(SBUtils.__Global.Copy(FData, 0, 6), SBUtils.__Global.BytesOfString("stream"))) {
                return Result;
            }
            i = 6;
            // Skips spaces after the keyword, then one end-of-line of CRLF, LF or a lone CR.
            while ((i < dataLen) && (FData[i] == 32))
            {
                i++;
            }
            if (dataLen - i < 9) {
                return Result;
            }
            if ((FData[i] == 13) && (FData[i + 1] == 10)) {
                i = i + 2;
            }
            else if (FData[i] == 10) {
                i++;
            }
            else if (FData[i] == 13) {
                i++;
            }
            if (dataLen - i < 9) {
                return Result;
            }
            // Checks for "endstream" at the very end, then drops a CRLF or a single CR/LF just
            // before it. The end-of-line is treated as a separator, not as data.
            if (!__Global.ArrCmp(SBUtils.__Global.Copy(FData, dataLen - 9, 9), SBUtils.__Global.BytesOfString("endstream"))) {
                return Result;
            }
            j = dataLen - 9;
            if ((FData[j - 2] == 13) && (FData[j - 1] == 10)) {
                j = j - 2;
            }
            else if ((FData[j - 1] == 13) || (FData[j - 1] == 10)) {
                j--;
            }
            j = j - i;
            // A /Length larger than the stripped size is trusted if it still fits before
            // "endstream". For "stream\r\nABC\r\nendstream" (22 bytes) the data starts at 8 and
            // the stripped size is 3. A /Length of 5 passes the check (5 <= 22 - 9 - 8) and yields
            // "ABC\r\n".
            if (Dict != null) {
                len = __Global.GetIntObjectFromDictionary(Dict, "Length", 0, false);
                if ((len > j) && (len <= dataLen - 9 - i)) {
                    j = len;
                }
            }
            if (j > 0) {
                SBUtils.__Global.SetLength(ref(Result), j);
                __Global.ArrCpy(FData, i, Result, 0, j);
            }
            else {
                SBUtils.__Global.SetLength(ref(Result), 0);
            }
            ftypeerr = false;
            return Result;
        }

        /// <summary>
        /// Replaces the data. Inside a decryption callback it only captures the bytes in
        /// FOrigStream and leaves everything else untouched.
        /// </summary>
        protected internal void wStream(byte[] v)
        {
            if (FDecryptingStream) {
                FOrigStream = v;
                return;
            }
            FStreamLoaded = true;
            SBUtils.__Global.SetLength(ref(FDecompressed), 0);
            int spLen = sp_before != null ? sp_before.Length : 0;
            int vLen = v != null ? v.Length : 0;
            int crLen = fCR2 != null ? fCR2.Length : 0;
            // The extra 15 bytes make room for the two keywords around sp_before, the data and
            // fCR2.
            SBUtils.__Global.SetLength(ref(FData), spLen + vLen + crLen + 15);
            int i = 0;
            __Global.AddB(ref(FData), ref(i), SBUtils.__Global.BytesOfString("stream"));
            __Global.AddB(ref(FData), ref(i), sp_before);
            __Global.AddB(ref(FData), ref(i), v);
            __Global.AddB(ref(FData), ref(i), fCR2);
            __Global.AddB(ref(FData), ref(i), SBUtils.__Global.BytesOfString("endstream"));
            TElPDFObject tmp;
            int slen = vLen;
            // Keeps /Length in step with the new data size. A missing entry is created. A resolved
            // reference is followed, and its indirect object gets XrefAdd, so the update lands on
            // the shared number. Any non-numeric value raises an error.
            tmp = Dict.GetItemByName("Length");
            if (tmp == null) {
                tmp = new TElPDFReal(FFile);
                Dict.SetItemByName("Length", tmp);
            }
            else if ((tmp is TElPDFRef ? (tmp as TElPDFRef).Obj != null : false)) {
                (tmp as TElPDFRef).Obj.XrefAdd();
                tmp = (tmp as TElPDFRef).Obj.Obj;
            }
            if (!(tmp is TElPDFReal)) {
                throw new EElPDFError(720899, "Invalid stream dictionary");
            }
            (tmp as TElPDFReal).IntValue = slen;
            Dict.Render = true;
        }

        /// <summary>
        /// Takes a full "stream ... endstream" block. The rStream call discards its result; it
        /// re-runs the parse so that ftypeerr reflects whether the new block is well formed.
        /// </summary>
        protected internal override void  SetData(byte[] d)
        {
            base.SetData(d);
            FStreamLoaded = true;
            SBUtils.__Global.SetLength(ref(FDecompressed), 0);
            rStream();
        }

        /// <summary>
        /// Returns the full serialized block. For a lazy stream it assembles FData, the raw or
        /// decrypted data and FEndData. It throws when svf is missing or the read comes up short.
        /// </summary>
        protected internal override byte[] GetData()
        {
            long pos;
            long read;
            byte[] Result = default(byte[]);
            if (FStreamLoaded) {
                Result = FData;
            }
            else {
                if (svf == null) {
                    throw new EElPDFParseError(720898, "Invalid stream data");
                }
                
                int dataLen = FData != null ? FData.Length : 0;
                int endLen = FEndData != null ? FEndData.Length : 0;
                SBUtils.__Global.SetLength(ref(Result), (int)(dataLen + FStreamSize + endLen));
                __Global.ArrCpy(FData, 0, Result, 0, dataLen);
                // The handler may change FData and FEndData, so their lengths are read again
                // afterwards. The result is also resized because the decrypted length can differ
                // from FStreamSize.
                if (FFile.FOnDecryptStream != null) {
                    try {
                        FDecryptingStream = true;
                        FFile.FOnDecryptStream(this);
                        dataLen = FData != null ? FData.Length : 0;
                        endLen = FEndData != null ? FEndData.Length : 0;
                        int origLen = FOrigStream != null ? FOrigStream.Length : 0;
                        __Global.ArrCpy(FOrigStream, 0, Result, dataLen, origLen);
                        SBUtils.__Global.SetLength(ref(Result), dataLen + origLen + endLen);
                        __Global.ArrCpy(FEndData, 0, Result, dataLen + origLen, endLen);
                    }
                    finally
                    {
                        FDecryptingStream = false;
                        SBUtils.__Global.SetLength(ref(FOrigStream), 0);
                    }
                }
                else {
                    pos = svf.Position;
                    svf.Position = FStreamOffset;
                    read = svf.Read(Result, dataLen, (int)FStreamSize);
                    svf.Position = pos;
                    if (read != FStreamSize) {
                        throw new EElPDFParseError(720898, "Invalid stream data");
                    }
                    __Global.ArrCpy(FEndData, 0, Result, (int)(dataLen + FStreamSize), endLen);
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns the decoded data, reusing FDecompressed when it is non-empty. An empty decode
        /// result is therefore never cached and is redone on the next call.
        /// </summary>
        protected internal byte[] GetDecompressedStream()
        {
            SBZlib.TZlibContext zc, tmpZC;
            tmpZC = default(SBZlib.TZlibContext);
            zc = tmpZC;
            int decompressedLen = FDecompressed != null ? FDecompressed.Length : 0;
            TElPDFObject Filter;
            TElPDFDictionary DecodeParms;
            string Algo;
            int pred, cols;
            byte[] Result;
            if (decompressedLen > 0) {
                Result = FDecompressed;
                return Result;
            }
            // When /Filter is not a plain name, a resolved reference is followed and, for an
            // array, only its first entry is used. Later filters in a chain are not applied.
            Algo = __Global.GetNameObjectFromDictionary(Dict, "Filter", "", false);
            if (string.IsNullOrEmpty(Algo)) {
                Filter = Dict.GetItemByName("Filter");
                if ((Filter is TElPDFRef ? (Filter as TElPDFRef).Obj != null : false)) {
                    Filter = (Filter as TElPDFRef).Obj.Obj;
                }
                if ((Filter is TElPDFArray ? (Filter as TElPDFArray).Count > 0L : false)) {
                    Filter = (Filter as TElPDFArray)[0L];
                }
                if (Filter is TElPDFName) {
                    Algo = (Filter as TElPDFName).Name;
                }
            }
            // Any filter other than FlateDecode, or no filter, returns the undecoded Stream bytes
            // unchanged.
            Result = Stream;
            if (SBUtils.__Global.CompareStr(Algo, "FlateDecode") == 0) {
                // HandleZlibOutput appends each output chunk to FDecompressed, which is empty on
                // entry because of the cache check above.
                SBZlib.__Global.InitializeDecompressionEx(ref(zc), true);
                try {
                    try {
                        int srcLen = Result != null ? Result.Length : 0;
                        SBZlib.__Global.DecompressEx(ref(zc), Result, (uint)srcLen, new SBZlib.TSBZLibOutputFunc(HandleZlibOutput), (System.Object)null);
                    }
                    finally 
                    {
                        SBZlib.__Global.FinalizeDecompressionEx(ref(zc));
                    }
                }
                catch (Exception E) {
                    SBUtils.__Global.SetLength(ref(FDecompressed), 0);
                    if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                        throw;
                    }
                    throw new EElPDFError(720924, "Decompression error: {0}", E.Message);
                }
                // The predictor defaults to 1, meaning none. /Columns defaults to 1 and is read
                // only when a predictor above 1 is set. PNG predictors are undone in place, and
                // any other predictor value clears the cache and throws.
                DecodeParms = __Global.GetDictionaryObjectFromDictionary(Dict, "DecodeParms", false);
                cols = 0;
                if (DecodeParms != null) {
                    pred = __Global.GetIntObjectFromDictionary(DecodeParms, "Predictor", 1, false);
                    if (pred > 1) {
                        cols = __Global.GetIntObjectFromDictionary(DecodeParms, "Columns", 1, false);
                    }
                }
                else {
                    pred = 1;
                }
                if (pred != 1) {
                    if (SBPDFUtils.__Global.IsPNGPredictor(pred)) {
                        int pngLen = FDecompressed != null ? FDecompressed.Length : 0;
                        FDecompressed = SBPDFUtils.__Global.DecodePNG(FDecompressed, 0, pngLen, cols);
                    }
                    else {
                        SBUtils.__Global.SetLength(ref(FDecompressed), 0);
                        throw new EElPDFError(720927, "Unsupported predictor algorithm: {0}", pred);
                    }
                }
                Result = FDecompressed;
            }
            SBUtils.__Global.ReleaseString(ref(Algo));
            return Result;
        }

        /// <summary>
        /// Also makes this stream the dictionary's parent. A null dictionary is stored without that
        /// step.
        /// </summary>
        protected internal void SetDict(TElPDFDictionary Obj)
        {
            fDict = Obj;
            if (Obj != null) {
                Obj.FParent = this;
            }
        }

        /// <summary>
        /// For a lazy stream with a decryption handler, this returns the still-encrypted bytes read
        /// from svf, presumably for the handler to decrypt. Otherwise it returns whatever
        /// FOrigStream currently holds.
        /// </summary>
        protected internal byte[] GetOrigStream()
        {
            long pos, read;
            byte[] Result = default(byte[]);
            if (FFile.FOnDecryptStream != null ? !FStreamLoaded : false) {
                SBUtils.__Global.SetLength(ref(Result), (int)FStreamSize);
                pos = svf.Position;
                svf.Position = FStreamOffset;
                read = __Global.ReadArr(svf, Result);
                svf.Position = pos;
                if (read == FStreamSize) {
                    ftypeerr = false;
                }
            }
            else {
                Result = FOrigStream;
            }
            return Result;
        }

        /// <summary>
        /// Ignored while a decryption callback is running, so FOrigStream is then filled only
        /// through the Stream setter.
        /// </summary>
        protected internal void SetOrigStream(byte[] v)
        {
            if (!FDecryptingStream) {
                FOrigStream = v;
            }
        }

        /// <summary>
        /// Stores its own copy, so later changes to the caller's array do not affect the stored
        /// separator.
        /// </summary>
        protected internal void SetCR2(byte[] Value)
        {
            fCR2 = SBUtils.__Global.CloneArray(Value);
        }

        /// <summary>
        /// zlib output callback: grows FDecompressed by Size and copies the chunk to its end. It
        /// always returns true.
        /// </summary>
        protected internal bool HandleZlibOutput(byte[] Buffer, int Size, System.Object  Param)
        {
            int len = FDecompressed != null ? FDecompressed.Length : 0;
            SBUtils.__Global.SetLength(ref(FDecompressed), len+ Size);
            SBUtils.__Global.SBMove(Buffer, 0, FDecompressed, len, Size);
            return true;
        }

        /// <summary>
        /// A new stream starts as loaded, with its data in FData rather than in svf, and with empty
        /// buffers and no dictionary.
        /// </summary>
        public TElPDFStream(TElPDFFile Owner) : base(Owner)
        {
            FFile = Owner;
            fDict = null;
            svf = null;
            SBUtils.__Global.SetLength(ref(fCR2), 0);
            SBUtils.__Global.SetLength(ref(FDecompressed), 0);
            SBUtils.__Global.SetLength(ref(FObjNumbers), 0);
            SBUtils.__Global.SetLength(ref(FObjOffsets), 0);
            FObjs = null;
            SBUtils.__Global.SetLength(ref(FEndData), 0);
            SBUtils.__Global.SetLength(ref(FOrigStream), 0);
            FStreamLoaded = true;
            FDecryptingStream = false;
        }

        public override void  Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref(fCR2));
            fDict = null;
            svf = null;
            SBUtils.__Global.ReleaseArray(ref(FDecompressed));
            SBUtils.__Global.ReleaseArray(ref(FObjNumbers));
            SBUtils.__Global.ReleaseArray(ref(FObjOffsets));
            FObjs = null;
            SBUtils.__Global.ReleaseArray(ref(FEndData));
            SBUtils.__Global.ReleaseArray(ref(FOrigStream));
            base.Destroy();
        }

        /// <summary>
        /// Streams refuse cloning, which also makes TElPDFDictionary.CreateCopy fail for any
        /// dictionary that holds a stream.
        /// </summary>
        public override TElPDFObject CreateCopy()
        {
            throw new EElPDFError(720897, "Failed to clone object");
        }

        /// <summary>
        /// Writes the dictionary and then the data. A loaded stream defers to the base writer. A
        /// lazy stream writes the prefix FData, the data bytes and FEndData, and records FOffset
        /// and FSize for the written block.
        /// </summary>
        public override void  Write(System.IO.Stream s, bool Assemble = true)
        {
            TElPDFObject l;
            byte[] bs = null;
            try {
                // With a decryption handler, the decrypted bytes are fetched first so that /Length
                // can be set to their size before the dictionary is written. Its value is then
                // correct in the output.
                if ((FStreamLoaded ? false : FFile.FOnDecryptStream != null)) {
                    try {
                        FDecryptingStream = true;
                        FFile.FOnDecryptStream(this);
                        bs = FOrigStream;
                    }
                    finally 
                    {
                        FDecryptingStream = false;
                        SBUtils.__Global.SetLength(ref(FOrigStream), 0);
                    }
                    l = Dict.GetItemByName("Length");
                    if (l == null) {
                        l = new TElPDFReal(FFile);
                        Dict.SetItemByName("Length", l);
                    }
                    else if ((l is TElPDFRef ? (l as TElPDFRef).Obj != null : false)) {
                        (l as TElPDFRef).Obj.XrefAdd();
                        l = (l as TElPDFRef).Obj.Obj;
                    }
                    if (!(l is TElPDFReal)) {
                        throw new EElPDFError(720899, "Invalid stream dictionary");
                    }
                    (l as TElPDFReal).IntValue = bs != null ? bs.Length : 0;
                    Dict.Render = true;
                }
                Dict.Write(s, Assemble);
                if (FStreamLoaded) {
                    base.Write(s, Assemble);
                }
                else {
                    // Refresh is the inherited one, so Assemble controls whether FData is rebuilt
                    // before it is written.
                    if (Assemble) {
                        Refresh();
                    }
                    FOffset = s.Position;
                    __Global.WriteArr(s, FData);
                    if (svf == null) {
                        throw new EElPDFParseError(720898, "Invalid stream data");
                    }
                    // Without a handler, the raw bytes are copied straight from svf, and a short
                    // read is an error.
                    if (FFile.FOnDecryptStream == null) {
                        SBUtils.__Global.SetLength(ref(bs), (int)FStreamSize);
                        long pos = svf.Position;
                        svf.Position = FStreamOffset;
                        long read = __Global.ReadArr(svf, bs);
                        svf.Position = pos;
                        if (read != FStreamSize) {
                            throw new EElPDFParseError(720898, "Invalid stream data");
                        }
                    }
                    int dataLen = FData != null ? FData.Length : 0;
                    int bsLen = bs != null ? bs.Length : 0;
                    int endLen = FEndData != null ? FEndData.Length : 0;
                    FSize = dataLen + bsLen + endLen;
                    __Global.WriteArr(s, bs);
                    __Global.WriteArr(s, FEndData);
                    if ((sp_after != null ? sp_after.Length : 0) > 0) {
                        __Global.WriteArr(s, sp_after);
                    }
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref(bs));
            }
        }

        public override byte[] Data
        {

            get {
                byte[] Result;
                Result = GetData();
                return Result;
            }
            set {
                SetData(value);
            }
            
        }

        public byte[] CR2
        {

            set {
                SetCR2(value);
            }
            
        }

        /// <summary>
        /// Data bytes without the keywords. Setting them rebuilds FData and updates /Length.
        /// </summary>
        public byte[] Stream
        {

            get {
                byte[] Result;
                Result = rStream();
                return Result;
            }
            set {
                wStream(value);
            }
            
        }

        /// <summary>
        /// Read-only: the Flate-decoded data, or the raw data for other filters.
        /// </summary>
        public byte[] DecompressedStream
        {

            get {
                byte[] Result;
                Result = GetDecompressedStream();
                return Result;
            }
            
        }

        public TElPDFDictionary Dict
        {

            get {
                TElPDFDictionary Result;
                Result = fDict;
                return Result;
            }
            set {
                SetDict(value);
            }
            
        }

        public byte[] OrigStream
        {

            get {
                byte[] Result;
                Result = GetOrigStream();
                return Result;
            }
            set {
                SetOrigStream(value);
            }
            
        }
    }
    
}
