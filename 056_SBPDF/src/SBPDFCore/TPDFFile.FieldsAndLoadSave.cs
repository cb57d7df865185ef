/*
 * Keeps a PDF document as a flat list of references to its indirect objects, loads that list and
 * the trailer from a stream, and writes it back in one of two ways. Load needs the stream at hand:
 * it reads the cross-reference data and trailer first, then rewinds and reads the root objects.
 * Save either appends the objects listed in fTouched, plus a new cross-reference section chained
 * to the old one, at the end of the stream, or writes every root object into a temporary stream
 * and then replaces the whole content of fStream with it. fRoot, fTrailer and fTouched are the
 * state shared by loading, editing and saving.
 */
using System;
using System.Collections;
using System.IO;
using SBUtils;

namespace SBPDFCore
{
    public partial class TElPDFFile
    {
        /// <summary>
        /// Sets up an empty document over the given stream: newline is a single LF byte, the root
        /// array belongs to this file and has no trailing whitespace, and no cross-reference table
        /// or cross-reference stream is marked as used.
        /// </summary>
        public TElPDFFile(Stream aStream) : base()
        {
            fStream = aStream;
            FOwnedObjects = new ArrayList();
            FNewLine = "\x0a";
            this.FXrefs = new TPDFXRefs(this);
            this.fRoot = new TElPDFArray(this);
            this.fRoot.FFile = this;
            this.fTouched = new System.Collections.ArrayList();
            SBUtils.__Global.SetLength(ref this.fRoot.sp_after, 0);
            FXRefGenerated = false;
            FXRefStreamsUsed = false;
            FXRefStreamObj = null;
        }

        /// <summary>
        /// fTouched is released first, then DestroyOwnedObjects runs, and only after that is the
        /// FOwnedObjects list itself released; each field is set back to the result of FreeAndNil.
        /// </summary>
        public virtual void Dispose() { object tmp0 = fTouched; SBUtils.__Global.FreeAndNil(ref tmp0); fTouched = tmp0 as System.Collections.ArrayList; DestroyOwnedObjects(); tmp0 = FOwnedObjects; SBUtils.__Global.FreeAndNil(ref tmp0); FOwnedObjects = tmp0 as System.Collections.ArrayList; }

        // methods
        public virtual void Add(TElPDFObject v)
        {
            TElPDFRef r;
            // Only indirect objects can sit in the root list, because each one is entered through
            // a reference that carries its object and generation numbers; any other object type
            // raises EElPDFTypeError.
            if (! (v is TElPDFIndirect))
                throw new EElPDFTypeError("Only indirect objects allowed");
            // The new reference points straight at the object through fObj, so it needs no lookup
            // later; Refresh runs once the numbers and the object are set.
            r = new TElPDFRef(this);
            r.FFile = this;
            r.fObjN = (v as TElPDFIndirect).ObjNumber;
            r.fGenN = (v as TElPDFIndirect).GenNumber;
            r.fObj = (v as TElPDFIndirect);
            r.Refresh();
            v.FFile = this;
            fRoot.Add(r);
        }

        /// <summary>
        /// Drops the objects, the trailer and the cross-reference data; the flag is kept for the
        /// callers that pass it.
        /// </summary>
        public void Clear(bool All)
        {
            Clear();
        }

        public virtual void Clear()
        {
            // The root references, the trailer, the touched entries, the cross-reference data and
            // the cross-reference stream object are all dropped, so a later Load or Add starts
            // from an empty document.
            fRoot.Clear();
            fTrailer = null;
            fTouched.Clear();
            ClearXrefs();
            FXRefStreamObj = null;
        }

        public virtual void Load()
        {
            // The flags are reset before parsing because ReadCrossRefs and the root reader set
            // them again for this stream.
            fStream.Position = 0;
            FXRefGenerated = false;
            FXRefStreamsUsed = false;
            FContainsObjectStreams = false;
            ReadCrossRefs(fStream);
            // ReadCrossRefs must leave a trailer behind; without one the document can't be read,
            // so loading stops here.
            if (fTrailer == null)
                throw new EElPDFError("Bad document trailer");
            // Rewound because ReadCrossRefs leaves the position where its parsing ended, and
            // ReadRootObjs is started from offset 0.
            fStream.Position = 0;
            ReadRootObjs();
            ExtractXRefStmObject();
        }

        public virtual void Save()
        {
            int i;
            TElPDFXrefEntry x;
            TElPDFRef r, r2;
            TElPDFReal last;
            // write stuff...
            // prepare progress, if needed
            if (!DoProgress(0))
                throw new EElPDFError("Interrupted by user");
            // Append mode writes only after the existing bytes: each touched object gets a fresh
            // offset at the end of the stream, and the old content stays as it is.
            if (fAssembleType == TPDFAssembleType.atAppendChanges)
            {
                Stream st = fStream;
                st.Position = st.Length;
                __Global.WriteArr(st, pdf_eol());
                ArrayList bg = new ArrayList();
                for (i = 0; i <= fTouched.Count - 1; i++)
                {
                    x = fTouched[i] as TElPDFXrefEntry;
                    // r2 serves only to call FindObj; the reference that is found in the document
                    // is the one used below.
                    r2 = new TElPDFRef(this);
                    r2.FFile = this;
                    r = r2.FindObj(x.ObjN, x.GenN) as TElPDFRef;
                    // Every touched entry must still match a reference in the document, otherwise
                    // the save stops partway with an error, leaving whatever was already appended.
                    if (r == null || !(r is TElPDFRef))
                        throw new EElPDFError("Invalid object or generation number");
                    r.Obj.Refresh();
                    x.ObjN = (int)(r.Obj.ObjNumber);
                    x.GenN = (int)(r.Obj.GenNumber);
                    // The entry records where the object starts in the stream, which is the offset
                    // the new cross-reference section points to.
                    x.Ofs = (long)(st.Position);
                    bg.Add(x);
                    r.Obj.FOffset = st.Position;
                    r.Obj.FSize = (r.Obj.Data != null ? r.Obj.Data.Length : 0);
                    __Global.WriteArr(st, r.Obj.Data);
                    // The object's own trailing bytes are kept when it has any; otherwise one EOL
                    // separates it from what follows.
                    if (((r.Obj.After != null ? r.Obj.After.Length : 0) > 0))
                        __Global.WriteArr(st, r.Obj.After);
                    else
                        __Global.WriteArr(st, pdf_eol());
                    // Progress runs from 0 up to below 100 over the loop, for example 0, 25, 50
                    // and 75 for four touched objects, and reaches 100 only after the
                    // cross-reference section has been written.
                    if (!DoProgress(i * 100 / fTouched.Count))
                        throw new EElPDFError("Interrupted by user");
                }
                // The trailer's Prev entry is set to the position of the last cross-reference
                // section, so the appended section chains back to the existing ones; Between puts
                // a space before the number.
                last = new TElPDFReal(this);
                last.IntValue = fLastXrefPos;
                last.Between = __Global.Str2Arr(" ");
                fTrailer.SetItemByName("Prev", last);
                fTrailer.Refresh();
                // create cross refs here
                if (!FXRefStreamsUsed)
                    WriteXrefTable(st, bg, false);
                else
                    WriteXrefStream(st, bg);
                // Only bg is emptied here; the entries themselves are still the ones listed in
                // fTouched.
                while (true)
                {
                    if (!(bg.Count > 0))
                        break;
                    bg.RemoveAt(bg.Count - 1);
                }
                DoProgress(100);
            }
            else if (fAssembleType == TPDFAssembleType.atReassemble)
            {
                // With no temporary stream available, Save returns without writing and fStream
                // keeps its content.
                Stream st = CreateTemporaryStream();
                // The free flag is read right after CreateTemporaryStream, and it decides at the
                // end whether the temporary stream is closed.
                bool tf = FFreeTempStream;
                if (st == null)
                    return;
                st.Position = 0;
                // The header version depends on whether cross-reference streams are in use, 1.5
                // with them and 1.4 without, and the BinaryMarker bytes go on their own line after
                // it.
                if (!FXRefStreamsUsed)
                    __Global.WriteArr(st, __Global.Str2Arr("%PDF-1.4" + FNewLine));
                else
                    __Global.WriteArr(st, __Global.Str2Arr("%PDF-1.5" + FNewLine));
                __Global.WriteArr(st, BinaryMarker);
                __Global.WriteArr(st, __Global.Str2Arr(FNewLine));
                ArrayList bg = new ArrayList();
                for (i = 0; i <= fRoot.Count - 1; i++)
                {
                    // A root entry that isn't a reference ends Save before fStream has been
                    // touched, so the original content is kept.
                    if (!(fRoot[i] is TElPDFRef))
                        return; // smth wrong, exit
                    r = fRoot[i] as TElPDFRef;
                    x = new TElPDFXrefEntry(fRoot.FFile);
                    r.Obj.Refresh();
                    x.ObjN = (Int32)(r.Obj.ObjNumber);
                    x.GenN = (Int32)(r.Obj.GenNumber);
                    // Objects are written in root order, and each entry takes the current position
                    // of the temporary stream as its offset.
                    x.Ofs = st.Position;
                    x.FEntryType = TPDFXrefEntryType.etGeneric;
                    r.Obj.FOffset = st.Position;
                    r.Obj.FSize = (r.Obj.Data != null ? r.Obj.Data.Length : 0);
                    __Global.WriteArr(st, r.Obj.Data);
                    if (((r.Obj.After != null ? r.Obj.After.Length : 0) > 0))
                        __Global.WriteArr(st, r.Obj.After);
                    else
                        __Global.WriteArr(st, pdf_eol());
                    bg.Add(x);
                    if (!DoProgress((Int32)(i * 100 / fRoot.Count)))
                        throw new EElPDFError("Interrupted by user");
                }
                // A full table is written here, with true passed as the last argument, whether or
                // not cross-reference streams were used.
                WriteXrefTable(st, bg, true);
                while (true)
                {
                    if (!(bg.Count > 0))
                        break;
                    bg.RemoveAt(bg.Count - 1);
                }
                // The temporary stream is cut at the current position so that no old bytes are
                // left after the new cross-reference data; fStream is then emptied and receives
                // the whole copy.
                st.SetLength(st.Position);
                st.Position = 0;
                fStream.SetLength(0);
                SBStreams.__Global.CopyStream(st, fStream, 0);
                if (tf)
                    st.Close(); //assume it's just a MemoryStream
            }
        }

        /// <summary>
        /// Adds a root reference for each cross-reference entry of the object-stream type whose
        /// object LoadObjFromObjStream can read, and raises an error for the first one it can't.
        /// Unlike Add, the reference gets only the object and generation numbers and no object, and
        /// it is refreshed from them.
        /// </summary>
        public void ReadRootObjsFromObjStreams()
        {
            int i;
            for (i = 0; i <= FXrefs.Count - 1; i++)
            {
                var x = FXrefs[i];
                if (x.FEntryType != TPDFXrefEntryType.etObjStream)
                    continue;
                var o = LoadObjFromObjStream(x.ObjN, x.FStreamObj, x.FStreamIndex);
                if (o != null)
                {
                    var r = new TElPDFRef(this);
                    r.FFile = this;
                    r.fObjN = (Int32)(x.ObjN);
                    r.fGenN = (Int32)(x.GenN);
                    r.Refresh();
                    fRoot.Add(r);
                }
                else
                    throw new EElPDFError("Object not found");
            }
        }

        protected internal Int32 fver;
        protected internal System.IO.Stream fStream;
        protected internal TElPDFArray fRoot;
        protected internal TElPDFDictionary fTrailer;
        protected internal TPDFAssembleType fAssembleType;
        protected internal TCreateTemporaryStreamEvent fOnCreateTemporaryStream;
        // protected
        protected internal Int32 fLastXrefPos;
        protected internal TPDFXRefs FXrefs;
        protected internal System.IO.Stream FTempStream;
        protected internal System.Boolean FFreeTempStream;
        protected internal System.Collections.ArrayList FOwnedObjects;
        /// <summary>
        /// Cross-reference entries of the objects to rewrite on an append save; Save looks each one
        /// up by its numbers and overwrites its offset.
        /// </summary>
        protected internal System.Collections.ArrayList fTouched;
        /// <summary>
        /// Read through both XRefGenerated and PromptReassemble.
        /// </summary>
        protected internal System.Boolean FXRefGenerated;
        protected internal System.Boolean FXRefStreamsUsed;
        protected internal TElPDFObject FXRefStreamObj;
        /// <summary>
        /// Version is a plain field that Save doesn't use when it writes the header.
        /// </summary>
        protected internal System.Byte[] FZlibOutputBuf;
        protected internal System.String FNewLine;
        protected internal System.Boolean FContainsObjectStreams;
        protected internal TSBPDFProgressEvent FOnProgress;
        protected internal TSBPDFCallbackFunc FOnDecryptStream;

        private static readonly Byte[] BinaryMarker = new Byte[] { 37, 226, 227, 207, 211 };

        public System.Boolean Encrypted { get { return IsEncrypted(); } }

        public System.Boolean XRefGenerated { get { return FXRefGenerated; } }

        public System.Boolean XRefStreamsUsed { get { return FXRefStreamsUsed; } }

        public System.Boolean ContainsObjectStreams { get { return FContainsObjectStreams; } }

        /// <summary>
        /// Set when the cross-reference table had to be rebuilt from the objects, so changes can't
        /// be appended to it.
        /// </summary>
        public System.Boolean PromptReassemble { get { return FXRefGenerated; } }

        /// <summary>
        /// The xref entry of an object, or null when the table has none.
        /// </summary>
        public TElPDFXrefEntry GetXRefEntry(int ObjNumber, int GenNumber)
        {
            int i = FXrefs.Find(ObjNumber, GenNumber);
            return i >= 0 ? FXrefs[i] : null;
        }

        /// <summary>
        /// Called for a stream whose data is read from the file, to decrypt it on the fly.
        /// </summary>
        public event TSBPDFCallbackFunc OnDecryptStream
        {
            add { FOnDecryptStream = (TSBPDFCallbackFunc)Delegate.Combine(FOnDecryptStream, value); }
            remove { FOnDecryptStream = (TSBPDFCallbackFunc)Delegate.Remove(FOnDecryptStream, value); }
        }

        public System.String NewLine
        {
            get
            {
                return FNewLine;
            }
            set
            {
                FNewLine = value;
            }
        }

        public Int32 Version
        {
            get
            {
                return fver;
            }
            set
            {
                fver = value;
            }
        }

        public System.IO.Stream Stream
        {
            get
            {
                return fStream;
            }
            set
            {
                // Swapping the stream doesn't reload anything; Load or Save works on the new
                // stream the next time it is called.
                fStream = value;
            }
        }

        /// <summary>
        /// Has no setter, but the array it returns can still be changed, for example through Add or
        /// Clear.
        /// </summary>
        public TElPDFArray Root { get { return this.fRoot; } }

        public TElPDFDictionary Trailer
        {
            get
            {
                return fTrailer;
            }
            set
            {
                fTrailer = value;
            }
        }

        public TPDFAssembleType AssembleType
        {
            get
            {
                return fAssembleType;
            }
            set
            {
                fAssembleType = value;
            }
        }

        /// <summary>
        /// Occurs when a temporary stream is required.
        /// </summary>
        public TCreateTemporaryStreamEvent OnCreateTemporaryStream { get { return fOnCreateTemporaryStream; } set { fOnCreateTemporaryStream = value; } }
    }
}
