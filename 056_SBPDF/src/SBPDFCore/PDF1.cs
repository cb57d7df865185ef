using System;
using System.IO;
using SBDeclarations;
using SBUtils;
using SBPDFStrUtils;
using SBConstants;
using SBStrUtils;
using SBSHA2;
using SBASN1Tree;
using SBPDFDefinitions;
using SBEncoding;
using SBPDFConsts;
using SBStringList;
using SBByteSet;
using SBUtilStreams;
using SBPDFExtDefinitions;
using SBTypedef;

namespace SBPDFCore
{
	public class TElPDFObject : TSBDisposableBase
	{
		protected internal TElPDFFile FFile = null;
		protected internal TElPDFObject FParent = null;
		protected internal byte[] FData;
		protected internal Byte[] sp_after;
		protected internal Byte[] sp_between;
		protected internal bool ftypeerr;
		protected internal long FOffset;
		protected internal long FSize;
		protected internal long FOrigOffset;
		protected internal Object FTag;

		protected internal static int ArrLength(byte[] a)
		{
			return a != null ? a.Length : 0;
		}

		protected internal virtual void SetData(byte[] d) /*virtual*/
		{
			FData = SBUtils.__Global.CloneArray(d);
		}
		protected internal virtual byte[] GetData()
		{
			return FData;
		}
		protected internal virtual void Refresh() /*virtual*/
		{
		}

		/// <summary>
		/// Copies the whitespace around the object and its tag to Dest.
		/// </summary>
		protected internal void CopyBaseProps(TElPDFObject Dest)
		{
			Dest.sp_after = SBUtils.__Global.CloneArray(sp_after);
			Dest.sp_between = SBUtils.__Global.CloneArray(sp_between);
			Dest.FTag = FTag;
		}

		/// <summary>
		/// A deep copy owned by the same file; each object kind overrides it.
		/// </summary>
		public virtual TElPDFObject CreateCopy()
		{
			throw new EElPDFError(720897, "Failed to clone object");
		}

		public TElPDFObject(TElPDFFile Owner) : base ()
		{
			FFile = Owner;
			// Every object registers with its owning file, so Owner must not be null.
			FFile.FOwnedObjects.Add(this);
			FParent = null;
			sp_after = SBUtils.__Global.BytesOfString(Owner.NewLine);
			sp_between = SBUtils.__Global.BytesOfString(Owner.NewLine);
			FOffset = 0;
			FSize = 0;
			FOrigOffset = 0;
		}

		public virtual void Write(Stream s, bool Assemble = true)
		{
			if (Assemble)
				Refresh();
			// Offset and Size record where this object's own bytes landed in s. Trailing
			// whitespace is excluded from Size.
			FOffset = s.Position;
			FSize = ArrLength(FData);
			__Global.WriteArr(s, FData);
			if (ArrLength(sp_after) > 0)
				__Global.WriteArr(s, sp_after);
		}

		public virtual byte[] Data /* property */
		{
			get { return GetData(); }
			set { SetData(value); }
		}

		public byte[] After /* property */
		{
			get { return sp_after; }
			set { sp_after = value; }
		}

		public byte[] Between /* property */
		{
			get { return sp_between; }
			set { sp_between = value; }
		}

		public bool TypeErr /* property */
		{
			get { return ftypeerr; }
		}

		public TElPDFObject Parent /* property */
		{
			get { return FParent; }
		}

		public long Offset /* property */
		{
			get { return FOffset; }
		}

		public long Size /* property */
		{
			get { return FSize; }
		}

		public long OrigOffset /* property */
		{
			get { return FOrigOffset; }
		}

		public Object Tag /* property */
		{
			get { return FTag; }
			set { FTag = value; }
		}
	}

#if KEPT_OUT_REPEAT // repeat of TElPDFBoolean, the copy built
	public class TPDFBoolean : TPDFObject
	{
		protected internal bool rBool()
		{
			// Only the exact bytes "true" read as true; anything else, including "True", reads as
			// false.
			return __Global.ArrCmp(FData, __Global.Str2Arr("true"));
		}

		protected internal void wBool(bool v)
		{
			if (v)
				FData = __Global.Str2Arr("true");
			else
				FData = __Global.Str2Arr("false");
			if (FParent != null)
				FParent.Refresh();
		}

		public TPDFBoolean(TPDFFile Owner) : base(Owner)
		{
		}

		public bool Bool /* property */
		{
			get { return rBool(); }
			set { wBool(value); }
		}
	}
#endif

#if KEPT_OUT_REPEAT // repeat of TElPDFReal, the copy built
	public class TPDFReal : TPDFObject
	{
		protected internal double rReal()
		{
			System.Globalization.NumberFormatInfo FS = new System.Globalization.NumberFormatInfo();
			FS.NumberDecimalSeparator = ".";
			double tmp = new double();
			// Unparsable text reads as 0 here. setData records the same failure in TypeErr.
			if (!Double.TryParse(__Global.Arr2Str(FData), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent, FS, out tmp))
				tmp = 0;
			return tmp;
		}

		protected internal void wReal(double v)
		{
			System.Globalization.NumberFormatInfo FS = new System.Globalization.NumberFormatInfo();
			FS.NumberDecimalSeparator = ".";
			FData = SBUtils.__Global.BytesOfString(String.Format(FS, "{0}", v));
			if (FParent != null)
				FParent.Refresh();
		}

		protected internal int e2i()
		{
			// The value is rounded before truncating to int, so a stored 2.6 gives 3. Values
			// outside the int range are not guarded.
			return (int)(__Global.CorrectRound(RealValue));
		}

		protected internal void i2e(int v)
		{
			RealValue = v;
		}

		protected internal override void setData(byte[] d) /*override*/
		{
			base.setData(d);
			System.Globalization.NumberFormatInfo FS = new System.Globalization.NumberFormatInfo();
			FS.NumberDecimalSeparator = ".";
			double tmp = new double();
			ftypeerr = !(Double.TryParse(__Global.Arr2Str(d), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent, FS, out tmp));
		}

		protected internal bool fIsInt()
		{
			try
			{
				// Convert.ToInt32 uses the current culture and accepts only integer text. "3.0"
				// counts as not an integer, and a null FData gives 0, which counts as an integer.
				Convert.ToInt32(__Global.Arr2Str(FData));
				return true;
			}
			catch (Exception E)
			{
				return false;
			}
		}

		public TPDFReal(TPDFFile Owner) : base(Owner)
		{
		}

		public double RealValue /* property */
		{
			get { return rReal(); }
			set { wReal(value); }
		}

		public int IntValue /* property */
		{
			get { return e2i(); }
			set { i2e(value); }
		}

		public bool IsInt /* property */
		{
			get { return fIsInt(); }
		}
	}
#endif

#if KEPT_OUT_REPEAT // repeat of TElPDFCpxObj, the copy built
	public class TPDFCpxObj : TPDFObject
	{
		protected internal Byte[] sp_before;

		public TPDFCpxObj(TPDFFile Owner) : base(Owner)
		{
			sp_before = SBUtils.__Global.BytesOfString(Owner.NewLine);
		}

		public byte[] Before /* property */
		{
			get { return sp_before; }
			set { sp_before = value; }
		}
	}
#endif

#if KEPT_OUT_REPEAT // repeat of TElPDFArray, the copy built
	public class TPDFArray : TPDFCpxObj
	{
		protected internal TElStringList flist;
		protected internal bool fRender;
		protected internal virtual TPDFObject getItems(long Index) /*virtual*/
		{
			try
			{
				return flist.get_Objects((int)(Index)) as TPDFObject;
			}
			catch (Exception E)
			{
				return null;
			}
		}

		protected internal virtual void setItems(long Index, TPDFObject v) /*virtual*/
		{
			try
			{
				flist.set_Objects((int)(Index), v);
				v.FParent = this;
				Refresh();
			}
			catch (Exception E)
			{
			}
		}

		protected internal virtual void setRender(bool v) /*virtual*/
		{
			fRender = v;
			if (v)
				Refresh();
		}

		protected internal void WriteChildren(Stream s, bool Assemble = true)
		{
			int I;
			int stop;
			stop = flist.Count - 1;
			I = 0;
			if (I <= stop)
			{
				stop++;
				do
				{
					(flist.get_Objects(I) as TPDFObject).Write(s, Assemble);
					// sp_between also follows the last element. With the default single space, [1
					// 2] renders as "[1 2 ]".
					if (ArrLength(sp_between) > 0)
						s.Write(sp_between, 0, ArrLength(sp_between));
					I++;
				}
				while (!(I == stop));
			}
		}

		protected internal override void Refresh() /*override*/
		{
			// With Render off, edits update flist but FData stays stale until Render is set to
			// true, which triggers a rebuild.
			if (!(fRender))
				return;
			Stream TmpStream = new MemoryStream();
			byte[] TmpData = null;
			int k;
			int J;
			int stop;
			try
			{
				WriteChildren(TmpStream, true);
				SBUtils.__Global.SetLength(ref TmpData, (int)(TmpStream.Length));
				TmpStream.Position = 0;
				__Global.ReadArr(TmpStream, TmpData);
			}
			finally
			{
				TmpStream.Close();
			}
			// 128 bytes is a starting capacity only; AddB advances k, and the final SetLength
			// trims FData to the bytes actually written.
			SBUtils.__Global.SetLength(ref FData, 128);
			k = 0;
			__Global.AddB(ref FData, ref k, 0x5B /* '[' */ );
			__Global.AddB(ref FData, ref k, sp_before);
			stop = flist.Count - 1;
			J = 0;
			// Child offsets recorded by WriteChildren are relative to the temporary stream. Adding
			// k, the length of the opening bracket plus sp_before, makes them relative to this
			// array's FData.
			if (J <= stop)
			{
				stop++;
				do
				{
					(flist.get_Objects(J) as TPDFObject).FOffset = (flist.get_Objects(J) as TPDFObject).FOffset + k;
					J++;
				}
				while (!(J == stop));
			}
			__Global.AddB(ref FData, ref k, TmpData);
			__Global.AddB(ref FData, ref k, 0x5D /* ']' */ );
			SBUtils.__Global.SetLength(ref FData, k);
		}

		protected internal long GetCount()
		{
			return flist.Count;
		}

		public TPDFArray(TPDFFile Owner) : base(Owner)
		{
			// Arrays write no trailing whitespace of their own; elements are separated by
			// sp_between, a single space.
			SBUtils.__Global.SetLength(ref sp_after, 0);
			sp_between = SBUtils.__Global.BytesOfString(" ");
			flist = new TElStringList();
		}

		public virtual void Add(TPDFObject v) /*virtual*/
		{
			flist.AddObject(" ", v);
			v.FParent = this;
			Refresh();
		}

		public virtual void Insert(TPDFObject v, int Position) /*virtual*/
		{
			flist.InsertObject(Position, " ", v);
			v.FParent = this;
			Refresh();
		}

		public virtual void Remove(TPDFObject v) /*virtual*/
		{
			flist.RemoveAt(flist.IndexOfObject(v));
			v.FParent = null;
			Refresh();
		}

		public virtual void Clear() /*virtual*/
		{
			int I;
			int stop;
			stop = flist.Count - 1;
			I = 0;
			if (I <= stop)
			{
				stop++;
				do
				{
					(flist.get_Objects(I) as TPDFObject).FParent = null;
					I++;
				}
				while (!(I == stop));
			}
			flist.Clear();
			Refresh();
		}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TPDFObject this[long Index]
		{
			get
			{
				return getItems(Index);
			}
			set
			{
				setItems(Index, value);
			}
		}

		public long Count
		{
			get
			{
				return GetCount();
			}
		}

		public bool Render /* property */
		{
			get { return fRender; }
			set { setRender(value); }
		}
	}
#endif

#if KEPT_OUT_REPEAT // repeat of TElPDFDictionary, the copy built
	public class TPDFDictionary : TPDFArray
	{
		private string getNames(long Index)
		{
			return flist.get_Strings((int)(Index));
		}

		protected internal void WriteChildren(Stream s, bool Assemble = true)
		{
			int I;
			int stop;
			Byte[] SOLIDUS;
			SOLIDUS = SBUtils.__Global.BytesOfString("/");
			stop = flist.Count - 1;
			I = 0;
			if (I <= stop)
			{
				stop++;
				do
				{
					s.Write(SOLIDUS, 0, ArrLength(SOLIDUS));
					__Global.WriteArr(s, __Global.Str2Arr(__Global.FormatName(flist.get_Strings(I))));
					__Global.WriteArr(s, SBUtils.__Global.BytesOfString(" "));
					(flist.get_Objects(I) as TPDFObject).Write(s, Assemble);
					I++;
				}
				while (!(I == stop));
			}
		}

		protected internal override void Refresh() /*override*/
		{
			if (!(fRender))
				return;
			Stream TmpStream = new MemoryStream();
			byte[] TmpData = null;
			int k;
			int J;
			int stop;
			try
			{
				WriteChildren(TmpStream, true);
				SBUtils.__Global.SetLength(ref TmpData, (int)(TmpStream.Length));
				TmpStream.Position = 0;
				__Global.ReadArr(TmpStream, TmpData);
			}
			finally
			{
				TmpStream.Close();
			}
			SBUtils.__Global.SetLength(ref FData, 128);
			k = 0;
			__Global.AddB(ref FData, ref k, __Global.Str2Arr("<<"));
			__Global.AddB(ref FData, ref k, sp_before);
			stop = flist.Count - 1;
			J = 0;
			if (J <= stop)
			{
				stop++;
				do
				{
					(flist.get_Objects(J) as TPDFObject).FOffset = (flist.get_Objects(J) as TPDFObject).FOffset + k;
					J++;
				}
				while (!(J == stop));
			}
			__Global.AddB(ref FData, ref k, TmpData);
			__Global.AddB(ref FData, ref k, __Global.Str2Arr(">>"));
			SBUtils.__Global.SetLength(ref FData, k);
		}

		public virtual void Add(Byte[] Name, TPDFObject v) /*virtual*/
		{
			flist.AddObject(__Global.Arr2Str(Name), v);
			v.FParent = this;
			Refresh();
		}

		public TPDFObject GetItemByName(byte[] Name)
		{
			return GetItemByName(__Global.Arr2Str(Name));
		}
		
		public void SetItemByName(byte[] Name, TPDFObject Item)
		{
			SetItemByName(__Global.Arr2Str(Name), Item);
		}

		public TPDFObject GetItemByName(string S)
		{
			int k;
			k = flist.IndexOf(S);
			if (k >= 0)
				return flist.get_Objects(k) as TPDFObject;
			else
				return null;
		}
		
		/// <summary>
		/// Unlike Add, this sets neither Item.FParent nor calls Refresh, so FData does not reflect
		/// the change until something else refreshes the dictionary.
		/// </summary>
		public void SetItemByName(string S, TPDFObject Item)
		{
			int k;
			k = flist.IndexOf(S);
			if (k >= 0)
				flist.set_Objects(k, Item);
			else
			{
				k = flist.Add(S);
				flist.set_Objects(k, Item);
			};
		}

		public TPDFDictionary(TPDFFile Owner) : base(Owner)
		{
		}

		[System.Runtime.CompilerServices.IndexerName("Names")]
		public string this[long Index]
		{
			get
			{
				return getNames(Index);
			}
		}
	}
#endif

	public class TPDFXref : TElPDFCpxObj
	{
		protected internal TElPDFDictionary fTrailer;
		protected internal bool FStreamUsed;
		protected internal TElPDFStream FStream;
		protected internal void SetTrailer(TElPDFDictionary Value)
		{
			fTrailer = Value;
			if (Value != null)
				Value.FParent = this;
		}

		public TPDFXref(TElPDFFile Owner) : base(Owner)
		{
			FStreamUsed = false;
		}

		public TElPDFDictionary Trailer /* property */
		{
			get { return fTrailer; }
			set { SetTrailer(value); }
		}
	}
}

namespace SBPDF
{
#if KEPT_OUT_REPEAT // repeat of TElPDFObjectHash, the copy built
	internal class TPDFObjectHash
	{
		internal byte[] FHash;
		internal void SetHash(byte[] Value)
		{
			FHash = SBUtils.__Global.CloneBuffer(Value);
		}

		public TPDFObjectHash() : base()
		{
		}
	}
#endif
}

namespace SBPDFCore
{
	public class TPDFXRefs : IDisposable
	{
		private System.Collections.ArrayList FEntries;
		private TElPDFFile FOwner;
		private TElPDFXrefEntry GetXRef(int Index)
		{
			return FEntries[Index] as TElPDFXrefEntry;
		}

		private int GetCount()
		{
			return FEntries.Count;
		}

		private int Compare(TElPDFXrefEntry Obj1, TElPDFXrefEntry Obj2)
		{
			return Compare(Obj1, Obj2.ObjN, Obj2.GenN);
		}

		private int Compare(TElPDFXrefEntry Obj, int ObjN, int GenN)
		{
			int tmp;
			long V1, V2;
			// Keys pack GenN into the high 32 bits and ObjN into the low 32, so entries order by
			// generation first, then object number. ObjN is widened with sign extension, so a
			// negative number would set the high bits and break that order.
			V1 = ((long)Obj.GenN << 32) | Obj.ObjN;
			V2 = ((long)GenN << 32) | ObjN;
			// The ordering is descending: a larger key compared to a smaller probe yields -1. Both
			// binary searches rely on this inverted sign when they choose which half to keep.
			if (V1 > V2)
				tmp = -1;
			else if (V1 < V2)
				tmp = 1;
			else
				tmp = 0;
			return tmp;
		}

		public TPDFXRefs(TElPDFFile Owner)
			: base()
		{
			FOwner = Owner;
			Owner.FOwnedObjects.Add(this);
			FEntries = new System.Collections.ArrayList();
		}

		public virtual void Dispose()
		{
			Clear();
			object tmp = FEntries;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FEntries = tmp as System.Collections.ArrayList;
		}

		public int AddXRef(int ObjNumber, int GenNumber, long Offset, bool RaiseExceptionIfExists = true, bool OverwriteIfExists = false)
		{
			int result;
			int L, H, n, oldL, cmp;
			int k = -1;
			// An empty table has no probe position, so the first entry is inserted directly at
			// index 0.
			if (Count == 0)
			{
				k = InsertEntry(ObjNumber, GenNumber, Offset, 0);
				return k;
			}
			L = 0;
			H = Count - 1;
			cmp = 0;
			oldL = -1;
			do
			{
				// The probe point rounds up. For L=2, H=3 it gives n=3, so a two-element range
				// checks its upper element first.
				n = L + ((H - L + 1) >> 1);
				// If the probe lands on the same index twice, the range can no longer shrink. The
				// new entry goes just after n when the last comparison said the probe is larger,
				// otherwise at n, which keeps FEntries sorted.
				if (oldL == n)
				{
					if (cmp > 0)
						k = InsertEntry(ObjNumber, GenNumber, Offset, n + 1);
					else
						k = InsertEntry(ObjNumber, GenNumber, Offset, n);
					break;
				}
				cmp = Compare(this[n], ObjNumber, GenNumber);
				// On a duplicate the method throws when RaiseExceptionIfExists is set. Otherwise
				// it overwrites the offset in place only if OverwriteIfExists is set and returns
				// that index, or returns -1 and leaves the entry untouched.
				if (cmp == 0)
				{
					// already exists
					if (RaiseExceptionIfExists)
						throw new EElPDFError(String.Format("Object [{0}, {1}] already exists", ObjNumber, GenNumber));
					if (OverwriteIfExists)
					{
						this[n].Ofs = Offset;
						k = n;
						break;
					}
					else
						k = -1;
					break;
				}
				else if (cmp > 0)
					L = (int)(SBUtils.__Global.Min(n + 1, H));
				else
					H = (int)(SBUtils.__Global.Max(n - 1, L));

				oldL = n;
			}
			while (true);
			result = k;
			return result;
		}

		public int AddXRef(int ObjNumber, int GenNumber, int StreamObjNumber, int StreamObjIndex, bool RaiseExceptionIfExists = true, bool OverwriteIfExists = false)
		{
			int result;
			int k;
			// The entry is created with offset 0 and then retyped as an object-stream entry. When
			// the duplicate was neither raised nor overwritten, k is -1 and nothing is changed.
			k = AddXRef(ObjNumber, GenNumber, 0L, RaiseExceptionIfExists, OverwriteIfExists);
			if (k >= 0)
			{
				(FEntries[k] as TElPDFXrefEntry).FEntryType = TPDFXrefEntryType.etObjStream;
				(FEntries[k] as TElPDFXrefEntry).FStreamObj = StreamObjNumber;
				(FEntries[k] as TElPDFXrefEntry).FStreamIndex = StreamObjIndex;
			}
			result = k;
			return result;
		}

		public void RemoveXRef(int Index)
		{
			FEntries.RemoveAt(Index);
		}

		public void Clear()
		{
			FEntries.Clear();
		}

		public int Find(int ObjNumber, int GenNumber)
		{
			int L, H, n, oldL;
			int k = -1;
			L = 0;
			H = Count - 1;
			oldL = -1;
			// On an empty table the loop is skipped and -1 is returned.
			if (L <= H)
			{
				do
				{
					n = L + ((H - L + 1) >> 1);
					// Reaching the same probe twice means the key is absent, so -1 is returned.
					// oldL briefly holds the comparison result before it is reset to n.
					if (oldL == n)
					{
						k = -1;
						break;
					}
					oldL = Compare(this[n], ObjNumber, GenNumber);
					if (oldL == 0)
					{
						k = n;
						break;
					}
					else if (oldL > 0)
						L = (int)(SBUtils.__Global.Min(n + 1, H));
					else
						H = (int)(SBUtils.__Global.Max(n - 1, L));
					oldL = n;
				}
				while (true);
			}
			return k;
		}

		[System.Runtime.CompilerServices.IndexerName("XRefs")]
		public TElPDFXrefEntry this[int Index]
		{
			get
			{
				return GetXRef(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		private int InsertEntry(int EntryObjN, int EntryGenN, long EntryOffset, int Index)
		{
			TElPDFXrefEntry t = new TElPDFXrefEntry(FOwner);
			t.ObjN = EntryObjN;
			t.GenN = EntryGenN;
			t.Ofs = EntryOffset;
			FEntries.Insert(Index, t);
			return Index;
		}
	}

#if KEPT_OUT_REPEAT // repeat of TElPDFName, the copy built
	public class TPDFName : TPDFObject
	{
		protected internal string rName()
		{
			string tmp;
			byte[] tmpdata = null;
			int tmpsize = 0;
			int I;
			int Code;
			tmp = "";
			ftypeerr = true;
			// The name must start with '/' and be at least 2 bytes. TypeErr is set up front and
			// cleared only when every byte has been accepted.
			if (ArrLength(FData) < 2)
				return tmp;
			if (FData[0] != 0x2F /* '/' */ )
				return tmp;
			tmpsize = 0;
			I = 1;
			while (I < ArrLength(FData))
			{
				if (ByteSet.op_In((int)(FData[I]), __Global.spaces))
					return tmp;
				if (ByteSet.op_In((int)(FData[I]), __Global.delims))
					return tmp;
				if (FData[I] == 0x23 /* '#' */ )
				{
					// This needs both hex digits present: I+2 must not pass the length, so "/A#2"
					// is rejected.
					if (I + 2 > ArrLength(FData))
						return tmp;
					// "#xx" is parsed as two hex digits through the "$" prefix. For example, "#20"
					// gives 32. Invalid hex makes Code -1, which rejects the whole name.
					Code = SBStrUtils.__Global.StrToIntDef("$" + __Global.Arr2Str(SBUtils.__Global.Copy(FData, I + 1, 2)), -1);
					if (Code < 0)
						return tmp;
					__Global.AddB(ref tmpdata, ref tmpsize, (byte)(Code));
					I = I + 2;
				}
				else
					__Global.AddB(ref tmpdata, ref tmpsize, FData[I]);
				I++;
			}
			tmp = __Global.Arr2Str(__Global.NormB(ref tmpdata, tmpsize));
			ftypeerr = false;
			return tmp;
		}

		protected internal void wName(string v)
		{
			FData = __Global.Str2Arr('/' + __Global.FormatName(v));
			if (FParent != null)
				FParent.Refresh();
		}

		protected internal override void setData(byte[] d) /*override*/
		{
			base.setData(d);
			rName();
		}

		public TPDFName(TPDFFile Owner) : base(Owner)
		{
		}

		public string Name /* property */
		{
			get { return rName(); }
			set { wName(value); }
		}
	}
#endif

#if KEPT_OUT_REPEAT // repeat of TElPDFNull, the copy built
	public class TPDFNull : TPDFObject
	{
		public TPDFNull(TPDFFile Owner) : base(Owner)
		{
		}
	}
#endif

	public class TElPDFXrefEntry
	{
		internal TElPDFFile FOwner;
		internal int ObjN;
		internal int GenN;
		internal long Ofs;
		internal TPDFXrefEntryType FEntryType;
		internal int FStreamObj;
		internal int FStreamIndex;

		/// <summary>
		/// The entry's type: 0 (etGeneric) or 1 (etObjStream, kept in an object stream).
		/// </summary>
		public int EntryType
		{
			get { return (int)FEntryType; }
		}

		public TElPDFXrefEntry(TElPDFFile Owner) : base()
		{
			FOwner = Owner;
			FEntryType = TPDFXrefEntryType.etGeneric;
			FOwner.FOwnedObjects.Add(this);
		}
	}

	public class TElPDFIndirect : TElPDFCpxObj
	{
		protected internal int fObjN;
		protected internal int fGenN;
		protected internal TElPDFObject fObj;
		protected internal bool FCompressed;
		protected internal int FStreamObjNumber;
		protected internal int FStreamObjIndex;
		protected internal override void Refresh() /*override*/
		{
			int k;
			Stream TmpStream = new MemoryStream();
			byte[] TmpData = null;
			try
			{
				fObj.Write(TmpStream, true);
				// FData is sized to the serialized child plus 128 bytes of room for the header and
				// "endobj", then trimmed to k.
				SBUtils.__Global.SetLength(ref FData, 128 + (int)(TmpStream.Length));
				SBUtils.__Global.SetLength(ref TmpData, (int)(TmpStream.Length));
				TmpStream.Position = 0;
				__Global.ReadArr(TmpStream, TmpData);
			}
			finally
			{
				TmpStream.Close();
			}
			k = 0;
			__Global.AddB(ref FData, ref k, __Global.Str2Arr(SBStrUtils.__Global.IntToStr(fObjN) + " " + SBStrUtils.__Global.IntToStr(fGenN) + " obj"));
			__Global.AddB(ref FData, ref k, sp_before);
			// The inner object's offset is set relative to this indirect object's FData, right
			// after the "N G obj" header and sp_before.
			fObj.FOffset = k;
			__Global.AddB(ref FData, ref k, TmpData);
			__Global.AddB(ref FData, ref k, __Global.Str2Arr("endobj"));
			SBUtils.__Global.SetLength(ref FData, k);
		}

		protected internal void wObj(TElPDFObject aObj)
		{
			fObj = aObj;
			fObj.FParent = this;
			Refresh();
			// Every assignment of Obj records a touched xref entry, even when the same object is
			// assigned again.
			XrefAdd();
		}

		protected internal void wObjN(int v)
		{
			fObjN = v;
			Refresh();
		}

		protected internal void wGenN(int v)
		{
			fGenN = v;
			Refresh();
		}

		public TElPDFIndirect(TElPDFFile Owner) : base(Owner)
		{
			FCompressed = false;
		}

		public void XrefAdd()
		{
			TElPDFXrefEntry TmpXRef;
			if (FFile == null)
				return;
			// Object 0 generation 0 is treated as unnumbered and is not recorded in the touched
			// list.
			if ((fObjN == 0) && (fGenN == 0))
				return;
			TmpXRef = new TElPDFXrefEntry(FFile);
			TmpXRef.ObjN = fObjN;
			TmpXRef.GenN = fGenN;
			// A touched entry's Ofs is only a flag: 1 marks the object as in use, while 0 in
			// XrefFree marks it as freed.
			TmpXRef.Ofs = 1;
			FFile.fTouched.Add(TmpXRef);
		}

		/// <summary>
		/// True once the object was marked as changed (XrefAdd), so an incremental save writes it.
		/// </summary>
		public bool XrefAdded()
		{
			if (FFile == null)
				return false;
			foreach (TElPDFXrefEntry x in FFile.fTouched)
				if (x.ObjN == fObjN && x.GenN == fGenN && x.Ofs != 0)
					return true;
			return false;
		}

		public override TElPDFObject CreateCopy()
		{
			TElPDFIndirect Result = new TElPDFIndirect(FFile);
			CopyBaseProps(Result);
			Result.sp_before = SBUtils.__Global.CloneArray(sp_before);
			Result.fObjN = fObjN;
			Result.fGenN = fGenN;
			Result.fObj = fObj.CreateCopy();
			Result.fObj.FParent = Result;
			Result.Refresh();
			return Result;
		}

		public void XrefFree()
		{
			TElPDFXrefEntry TmpXRef;
			if (FFile == null)
				return;
			if ((fObjN == 0) && (fGenN == 0))
				return;
			TmpXRef = new TElPDFXrefEntry(FFile);
			TmpXRef.ObjN = fObjN;
			TmpXRef.GenN = fGenN;
			TmpXRef.Ofs = 0;
			FFile.fTouched.Add(TmpXRef);
		}

		public int ObjNumber /* property */
		{
			get { return fObjN; }
			set { wObjN(value); }
		}

		public int GenNumber /* property */
		{
			get { return fGenN; }
			set { wGenN(value); }
		}

		public TElPDFObject Obj /* property */
		{
			get { return fObj; }
			set { wObj(value); }
		}
	}

	public class TElPDFRef : TElPDFObject
	{
		protected internal int fObjN;
		protected internal int fGenN;
		protected internal TElPDFIndirect fObj;
		protected internal bool fArtifical;
		protected internal bool fLoaded;
		protected internal override void Refresh() /*override*/
		{
			FData = __Global.Str2Arr(String.Format("{0} {1} R", fObjN, fGenN));
		}

		protected internal TElPDFIndirect loadObj()
		{
			TElPDFRef TmpRef;
			TElPDFIndirect tmp;
			int TmpD;
			if (fLoaded)
				tmp = fObj;
			else
			{
				// The shared TElPDFRef in fRoot with the same numbers is consulted first, so several
				// references to one object reuse a single loaded TElPDFIndirect.
				TmpRef = FindObj(fObjN, fGenN);
				if ((TmpRef != null) && TmpRef.Loaded)
					fObj = TmpRef.Obj;
				if (fObj == null)
				{
					fObj = FFile.LoadObjByRef(FFile.fStream, fObjN, fGenN);
					if (fObj != null)
					{
						fObj.fObj.FParent = fObj;
						// A freshly loaded object must have a matching root reference to become
						// its parent and cache. Without one, the result throws instead of leaving
						// an unowned object.
						if (TmpRef != null)
						{
							fObj.FParent = TmpRef;
							TmpRef.fObj = fObj;
							TmpRef.fLoaded = true;
						}
						else
							throw new EElPDFTypeError("Internal error");
					}
					else
					{
						// When loading from the stream fails, the root reference's object is used
						// only if the pair appears in fTouched, meaning it was added in memory
						// rather than read from the file.
						if ((TmpRef != null) && (TmpRef.fObj != null))
						{
							for ( TmpD = 0; TmpD < FFile.fTouched.Count; TmpD++ )
							 if ((FFile.fTouched[TmpD] as TElPDFXrefEntry).ObjN == fObjN && (FFile.fTouched[TmpD] as TElPDFXrefEntry).GenN == fGenN)
							{
								TmpRef.fLoaded = true;
								fObj = TmpRef.fObj;
								break;
							}
						}
					}
				}
				tmp = fObj;
				// A failed lookup leaves fLoaded false, so the next access tries again.
				if (fObj != null)
					fLoaded = true;
			}
			return tmp;
		}

		protected internal void wObjN(int v)
		{
			fObjN = v;
			Refresh();
		}

		protected internal void wGenN(int v)
		{
			fGenN = v;
			Refresh();
		}

		protected internal TElPDFRef FindObj(int aObjN, int aGenN)
		{
			int I;
			TElPDFRef tmpobj;
			TElPDFRef tmp = null;
			for ( I = 0; I < (int)(FFile.fRoot.Count); I++ )
			{
				// Every fRoot item must be a TElPDFRef; any other type throws instead of being
				// skipped.
				if (!(FFile.fRoot[I] is TElPDFRef))
					throw new EElPDFTypeError(String.Format("invalid type {0} in ObjList", FFile.fRoot[I].GetType().Name));
				tmpobj = FFile.fRoot[I] as TElPDFRef;
				if (tmpobj.ObjNumber == aObjN && tmpobj.GenNumber == aGenN)
				{
					tmp = tmpobj;
					break;
				}
			}
			return tmp;
		}

		/// <summary>
		/// Another reference to the same object.
		/// </summary>
		public override TElPDFObject CreateCopy()
		{
			TElPDFRef Result = new TElPDFRef(FFile);
			CopyBaseProps(Result);
			Result.SetNumbers(fObjN, fGenN);
			return Result;
		}

		public void SetNumbers(int ObjNum, int GenNum)
		{
			fObjN = ObjNum;
			fGenN = GenNum;
			Refresh();
		}

		public TElPDFRef(TElPDFFile Owner) : base(Owner)
		{
		}

		public int ObjNumber /* property */
		{
			get { return fObjN; }
			set { wObjN(value); }
		}

		public int GenNumber /* property */
		{
			get { return fGenN; }
			set { wGenN(value); }
		}

		public TElPDFIndirect Obj /* property */
		{
			get { return loadObj(); }
		}

		public bool Loaded /* property */
		{
			get { return fLoaded; }
		}
	}

#if KEPT_OUT_REPEAT // repeat of TElPDFComment, the copy built
	public class TPDFComment : TPDFObject
	{
		protected internal byte[] rCmt()
		{
			byte[] tmp = null;
			SBUtils.__Global.SetLength(ref tmp, 0);
			ftypeerr = true;
			// An empty buffer or one without a leading '%' yields an empty array with TypeErr set.
			if (ArrLength(FData) < 1)
				return tmp;
			if (FData[0] != 0x25 /* '%' */ )
				return tmp;
			tmp = SBUtils.__Global.Copy(FData, 1, ArrLength(FData) - 1);
			ftypeerr = false;
			return tmp;
		}

		protected internal void wCmt(byte[] v)
		{
			// The layout is '%' followed by the text and then the file's end-of-line bytes. rCmt
			// returns everything after '%', so the EOL is included when it is read back.
			SBUtils.__Global.SetLength(ref FData, 1 + ArrLength(v) + ArrLength(FFile.pdf_eol()));
			FData[0] = 0x25;
			__Global.ArrCpy(v, 0, FData, 1, ArrLength(v));
			__Global.ArrCpy(FFile.pdf_eol(), 0, FData, 1 + ArrLength(v), ArrLength(FFile.pdf_eol()));
		}

		protected internal override void setData(byte[] d) /*override*/
		{
			base.setData(d);
			rCmt();
		}

		public TPDFComment(TPDFFile Owner) : base(Owner)
		{
			// Comments carry their own EOL in FData, so the default trailing newline is dropped.
			SBUtils.__Global.SetLength(ref sp_after, 0);
		}

		public byte[] Comment /* property */
		{
			get { return rCmt(); }
			set { wCmt(value); }
		}
	}
#endif

}
