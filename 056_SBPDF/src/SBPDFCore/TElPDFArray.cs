/*
 * Represents an array node in a PDF object tree. Children are kept in order in a string list with
 * empty keys, and each change to the list sets or clears the child's parent link and then calls
 * Refresh. Refresh serialises the children through WriteChildren into a memory stream. It then
 * stores '[', the leading spacing, the children's bytes and ']' in FData, and shifts each child's
 * offset by the length of that prefix. Rendering is off for a new array, so Refresh does nothing
 * until Render is set true or the array comes from CreateCopy. Children that change their own
 * value call back into this Refresh.
 */
using System;
using System.Text;
using System.IO;

using SBUtils;
using SBConstants;
using SBStringList;
using static SBUtils.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
    public class TElPDFArray : TElPDFCpxObj
    {
        /// <summary>
        /// Holds the children as the objects of a case-sensitive string list; every add in the
        /// shown code uses an empty string as the key.
        /// </summary>
        protected internal TElStringList flist;
        /// <summary>
        /// While this is false, Refresh returns at once and FData stays as it was, so a batch of
        /// edits can be made without rebuilding FData after each one.
        /// </summary>
        protected internal bool fRender;

        protected internal virtual TElPDFObject getItems(Int64 Index)
        {
            try
            {
                // The 64-bit index is narrowed to int. An out-of-range index raises inside the
                // list and yields null unless DefaultExceptionHandler asks for a rethrow.
                return flist.get_Objects((int)Index) as TElPDFObject;
            }
            catch (Exception E)
            {
                if (DefaultExceptionHandler(E))
                    throw;
                return null;
            }
        }

        protected internal virtual void setItems(Int64 Index, TElPDFObject v)
        {
            try
            {
                // After the object is stored, the new child is linked to this array and the bytes
                // are rebuilt. An exception at any step goes to DefaultExceptionHandler, which
                // decides whether to rethrow.
                flist.set_Objects((int)Index, v);
                v.FParent = this;
                Refresh();
            }
            catch (Exception E)
            {
                if (DefaultExceptionHandler(E))
                    throw;
            }
        }

        protected internal virtual void setRender(bool v)
        {
            fRender = v;
            // Turning rendering on rebuilds FData at once so it reflects edits made while
            // rendering was off; turning it off leaves FData untouched.
            if (v)
                Refresh();
        }

        protected internal void WriteChildren(System.IO.Stream s, bool Assemble = true)
        {
            byte[] tmp;
            int i;
            for (i = 0; i <= flist.Count - 1; i++)
            {
                // A single space is written only when nothing else separates the two items. That
                // means no between-spacing is set, the previous item has no trailing spacing, the
                // current item is not a name, neither item is a hex string and neither is an
                // array. Example: integers 1 and 2 become "1 2", while a number followed by /Type
                // becomes "1/Type".
                if ((i > 0) && ((sp_between != null ? sp_between.Length : 0) == 0) && ((flist.get_Objects(i - 1) as TElPDFObject).sp_after != null ? (flist.get_Objects(i - 1) as TElPDFObject).sp_after.Length : 0) == 0 && !(flist.get_Objects(i) is TElPDFName) && (!(flist.get_Objects(i - 1) is TElPDFString) || ((flist.get_Objects(i - 1) as TElPDFString).Encoding != TPDFStringEncoding.seHex)) && (!(flist.get_Objects(i) is TElPDFString) || ((flist.get_Objects(i) as TElPDFString).Encoding != TPDFStringEncoding.seHex)) && !(flist.get_Objects(i - 1) is TElPDFArray) && !(flist.get_Objects(i) is TElPDFArray))
                {
                    tmp = BytesOfString(" ");
                    s.Write(tmp, 0, (tmp != null ? tmp.Length : 0));
                    ReleaseArray(ref tmp);
                }
                (flist.get_Objects(i) as TElPDFObject).Write(s, Assemble);
                // Between-spacing goes after every child except the last, so it never comes right
                // before the closing bracket.
                if ((sp_between != null ? sp_between.Length : 0) > 0 && i < flist.Count - 1)
                    s.Write(sp_between, 0, (sp_between != null ? sp_between.Length : 0));
            }
        }

        protected internal override void Refresh()
        {
            MemoryStream S;
            byte[] c = null;
            if (!fRender)
                return;
            try
            {
                S = new MemoryStream();
                try
                {
                    WriteChildren(S);
                    // Copies the stream's contents into c so the stream can be freed before FData
                    // is assembled.
                    SetLength(ref c, (int)S.Length);
                    S.Position = 0;
                    ReadArr(S, c);
                }
                finally
                {
                    object f = S;
                    FreeAndNil(ref f);
                }

                // Starts FData at 128 bytes with i as the write position. AddB appends at i and
                // advances it, and the final SetLength trims FData to the i bytes actually
                // written.
                SetLength(ref FData, 128);
                int i, j;
                i = 0;
                AddB(ref FData, ref i, (byte)'[');
                AddB(ref FData, ref i, sp_before);
                // At this point i equals 1 plus the length of sp_before, which is where the
                // children's bytes begin in FData, and each child's offset is shifted by that
                // amount. For example, with a two-byte sp_before, a child at offset 0 in c moves
                // to offset 3.
                for (j = 0; j <= flist.Count - 1; j++)
                {
                    (flist.get_Objects(j) as TElPDFObject).FOffset += i;
                }
                AddB(ref FData, ref i, c);
                AddB(ref FData, ref i, (byte)']');
                SetLength(ref FData, i);
            }
            finally
            {
                ReleaseArray(ref c);
            }
        }

        protected internal Int64 GetCount()
        {
            return flist.Count;
        }

        public TElPDFArray(TElPDFFile Owner)
            : base(Owner)
        {
            // By default an array has no trailing spacing and no between-spacing, so WriteChildren
            // falls back to single spaces.
            SetLength(ref sp_after, 0);
            sp_between = EmptyArray();
            flist = new TElStringList();
            flist.CaseSensitive = true;
            fRender = false;
        }

        public override void Destroy()
        {
            // Frees only the list; the child objects are not destroyed here.
            object f = flist;
            FreeAndNil(ref f);
            flist = (TElStringList)f;
            base.Destroy();
        }

        public override TElPDFObject CreateCopy()
        {
            Int64 i;
            TElPDFObject p, o;
            // Makes a deep copy: each child is copied through its own CreateCopy and linked to the
            // new array. Rendering is enabled only after all children are in, so the copy's bytes
            // are built once.
            TElPDFObject result = new TElPDFArray(FFile);
            CopyBaseProps(result);
            for (i = 0; i <= Count - 1; i++)
            {
                p = this[i];
                o = p.CreateCopy();
                ((TElPDFArray)result).flist.AddObject("", o);
                o.FParent = result;
            }
            ((TElPDFArray)result).fRender = true;
            ((TElPDFArray)result).Refresh();
            return result;
        }

        public virtual void Add(TElPDFObject v)
        {
            flist.AddObject("", v);
            v.FParent = this;
            Refresh();
        }

        public virtual void Insert(TElPDFObject v, int Position)
        {
            flist.InsertObject(Position, "", v);
            v.FParent = this;
            Refresh();
        }

        public virtual void Remove(TElPDFObject v)
        {
            // Removes the entry found by IndexOfObject and detaches the object from this array
            // before the rebuild.
            flist.RemoveAt(flist.IndexOfObject(v));
            v.FParent = null;
            Refresh();
        }

        public virtual void Clear()
        {
            Int64 i;
            // Parents are cleared before the list is emptied, because once it is cleared the
            // children can no longer be reached from here.
            for (i = 0; i <= flist.Count - 1; i++)
                (flist.get_Objects((int)i) as TElPDFObject).FParent = null;
            flist.Clear();
            Refresh();
        }

        /// <summary>
        /// IndexerName makes the indexer appear to other .NET languages as a property named Items.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public TElPDFObject this[Int64 Index]
        {
            get { return getItems(Index); }
            set { setItems(Index, value); }
        }

        public Int64 Count
        {
            get { return GetCount(); }
        }

        public bool Render
        {
            get { return this.fRender; }
            set { setRender(value); }
        }
    }
}
