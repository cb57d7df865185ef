using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBDynStruct;
using SBPKCS11Common;

namespace SBPKCS11Base
{
	/// <summary>
	/// A template of object attributes, laid out as the module's CK_ATTRIBUTE array; the values
	/// are copied to native memory that lives as long as the list.
	/// </summary>
	public class TElPKCS11AttributeList : TElDynStruct
	{
		protected ArrayList FTypes = new ArrayList();
		protected ArrayList FValues = new ArrayList();
		protected ArrayList FNative = new ArrayList();

		public TElPKCS11AttributeList(int Alignment, int PointerSize, int LongIntSize) : base(1, PointerSize, LongIntSize)
		{
			// The records carry their own padding, so the array itself packs them tightly.
			FMaxFieldLength = 1;
			FRecordAlignment = Alignment;
		}

		protected int FRecordAlignment;

		byte[] ULongBytes(uint Value)
		{
			byte[] b = new byte[FLongIntSize];
			for (int i = 0; i < Math.Min(4, b.Length); i++)
				b[i] = (byte)(Value >> (8 * i));
			return b;
		}

		public int Add(uint AttrType, byte[] Value)
		{
			FTypes.Add(AttrType);
			return FValues.Add(SBUtils.__Global.CloneArray(Value ?? new byte[0]));
		}

		public int Add(uint AttrType, uint Value) { return Add(AttrType, ULongBytes(Value)); }

		public int Add(uint AttrType, bool Value) { return Add(AttrType, new byte[] { (byte)(Value ? 1 : 0) }); }

		public void Insert(int Index, uint AttrType, byte[] Value)
		{
			FTypes.Insert(Index, AttrType);
			FValues.Insert(Index, SBUtils.__Global.CloneArray(Value ?? new byte[0]));
		}

		public void Insert(int Index, uint AttrType, uint Value) { Insert(Index, AttrType, ULongBytes(Value)); }

		public void Insert(int Index, uint AttrType, bool Value) { Insert(Index, AttrType, new byte[] { (byte)(Value ? 1 : 0) }); }

		public void Assign(TElPKCS11AttributeList Source)
		{
			FTypes.Clear();
			FValues.Clear();
			for (int i = 0; i < Source.Count; i++)
				Add((uint)Source.FTypes[i], (byte[])Source.FValues[i]);
		}

		public int Count { get { return FTypes.Count; } }

		protected override void DoSerialize()
		{
			FreeNative();
			for (int i = 0; i < FTypes.Count; i++)
			{
				byte[] v = (byte[])FValues[i];
				IntPtr p = Marshal.AllocHGlobal(v.Length + 1);
				Marshal.Copy(v, 0, p, v.Length);
				FNative.Add(p);
				TPKCS11Attribute a = new TPKCS11Attribute(FRecordAlignment, FPointerSize, FLongIntSize);
				a._type = (uint)FTypes[i];
				a.pValue = p;
				a.ulValueLen = (uint)v.Length;
				WriteStruct(a);
				a.Free();
			}
		}

		protected override void DoDeserialize()
		{
			throw new EElPKCS11Error("Not implemented");
		}

		void FreeNative()
		{
			foreach (IntPtr p in FNative)
				Marshal.FreeHGlobal(p);
			FNative.Clear();
		}

		public override void Destroy()
		{
			FreeNative();
			base.Destroy();
		}
	}
}
