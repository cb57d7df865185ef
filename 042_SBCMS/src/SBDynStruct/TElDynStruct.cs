using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBDynStruct
{
	/// <summary>
	/// A native record whose layout is worked out at run time from the platform's alignment,
	/// pointer size and C long size, so one class serves 32- and 64-bit libraries alike.
	/// Subclasses write and read their fields in native order in DoSerialize / DoDeserialize.
	/// Each field is aligned to the smaller of its width and FAlignment; the record is padded to
	/// the smaller of FMaxFieldLength and FAlignment.
	/// </summary>
	public abstract class TElDynStruct : TSBDisposableBase
	{
		protected int FAlignment;
		protected int FPointerSize;
		protected int FLongIntSize;
		protected int FMaxFieldLength;
		private MemoryStream FOut;
		private byte[] FIn;
		private int FInPos;
		private IntPtr FPointer;
		private int FPointerLen;

		protected abstract void DoSerialize();

		protected abstract void DoDeserialize();

		public TElDynStruct(int Alignment, int PointerSize, int LongIntSize) : base()
		{
			FAlignment = Alignment;
			FPointerSize = PointerSize;
			FLongIntSize = LongIntSize;
			FMaxFieldLength = 1;
		}

		public override void Destroy()
		{
			FreePointer();
			base.Destroy();
		}

		private int AlignOf(int FieldLength)
		{
			int a = Math.Min(FieldLength, FAlignment);
			return a < 1 ? 1 : a;
		}

		private void PadOut(int FieldLength)
		{
			int a = AlignOf(FieldLength);
			while (FOut.Length % a != 0)
				FOut.WriteByte(0);
		}

		private void SkipIn(int FieldLength)
		{
			int a = AlignOf(FieldLength);
			while (FInPos % a != 0)
				FInPos++;
		}

		private void WriteInt(long Value, int Size)
		{
			PadOut(Size);
			for (int i = 0; i < Size; i++)
				FOut.WriteByte((byte)(Value >> (8 * i)));
		}

		private long ReadInt(int Size)
		{
			SkipIn(Size);
			long v = 0;
			for (int i = 0; i < Size; i++)
				v |= (long)FIn[FInPos + i] << (8 * i);
			FInPos += Size;
			return v;
		}

		protected void WriteByte(byte Value) { FOut.WriteByte(Value); }

		protected void WriteLongInt(long Value) { WriteInt(Value, FLongIntSize); }

		protected void WritePtr(nint Value) { WriteInt((long)Value, FPointerSize); }

		protected void WriteArray(byte[] Value)
		{
			if (Value != null)
				FOut.Write(Value, 0, Value.Length);
		}

		protected void WriteStruct(TElDynStruct Value)
		{
			byte[] b = Value.GetBytes();
			PadOut(Value.FMaxFieldLength);
			FOut.Write(b, 0, b.Length);
		}

		protected byte ReadByte() { return FIn[FInPos++]; }

		protected long ReadLongInt() { return ReadInt(FLongIntSize); }

		protected nint ReadPtr() { return (nint)ReadInt(FPointerSize); }

		/// <summary>
		/// Reads a pointer field; Current is the value the field had before the read.
		/// </summary>
		protected nint ReadPtr(nint Current) { return ReadPtr(); }

		protected byte[] ReadArray(int Length)
		{
			byte[] Result = new byte[Length];
			Array.Copy(FIn, FInPos, Result, 0, Length);
			FInPos += Length;
			return Result;
		}

		protected void ReadStruct(TElDynStruct Value)
		{
			SkipIn(Value.FMaxFieldLength);
			FInPos += Value.LoadBytes(FIn, FInPos);
		}

		/// <summary>
		/// The record in its native form.
		/// </summary>
		public byte[] GetBytes()
		{
			FOut = new MemoryStream();
			try
			{
				DoSerialize();
				PadOut(FMaxFieldLength);
				return FOut.ToArray();
			}
			finally
			{
				FOut = null;
			}
		}

		private int LoadBytes(byte[] Buffer, int Offset)
		{
			byte[] saved = FIn;
			int savedPos = FInPos;
			FIn = Buffer;
			FInPos = Offset;
			try
			{
				DoDeserialize();
				SkipIn(FMaxFieldLength);
				return FInPos - Offset;
			}
			finally
			{
				FIn = saved;
				FInPos = savedPos;
			}
		}

		public int Size { get { return GetBytes().Length; } }

		/// <summary>
		/// Writes the record to Buffer. With a null Buffer only Size is set; Size always returns
		/// the record's length.
		/// </summary>
		public void Serialize(IntPtr Buffer, ref int Size)
		{
			byte[] b = GetBytes();
			if (Buffer != IntPtr.Zero)
				Marshal.Copy(b, 0, Buffer, Math.Min(b.Length, Size > 0 ? Size : b.Length));
			Size = b.Length;
		}

		/// <summary>
		/// Fills the fields from a native record in Buffer.
		/// </summary>
		public void Deserialize(byte[] Buffer)
		{
			LoadBytes(Buffer, 0);
		}

		/// <summary>
		/// Fills the fields from the native memory that GetPointer handed out.
		/// </summary>
		public void Deserialize()
		{
			byte[] b = new byte[FPointerLen];
			Marshal.Copy(FPointer, b, 0, FPointerLen);
			LoadBytes(b, 0);
		}

		/// <summary>
		/// Native memory holding the record, kept until the record is freed, for a native call
		/// to fill; Deserialize reads it back.
		/// </summary>
		public IntPtr GetPointer()
		{
			byte[] b = GetBytes();
			FreePointer();
			FPointer = Marshal.AllocHGlobal(b.Length);
			FPointerLen = b.Length;
			Marshal.Copy(b, 0, FPointer, b.Length);
			return FPointer;
		}

		private void FreePointer()
		{
			if (FPointer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(FPointer);
				FPointer = IntPtr.Zero;
			}
		}
	}
}
