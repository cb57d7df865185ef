using System;
using System.Text;
using SBUtils;

namespace SBUsers
{
	/// <summary>
	/// A user of a user storage: a name and a password, plus whatever a subclass keeps. GetData and
	/// SetData turn the user into a flat buffer and back; the helpers below write its fields as
	/// length-prefixed (4-byte little-endian) values.
	/// </summary>
	public class TElCustomUser : TSBDisposableBase
	{
		protected internal string FName;
		protected internal string FPassword;

		public TElCustomUser(string UserName)
		{
			FName = UserName ?? "";
			FPassword = "";
		}

		public void SetPassword(string Value)
		{
			FPassword = Value ?? "";
		}

		/// <summary>
		/// Size always gets the length needed; the buffer is written only when it is large enough.
		/// </summary>
		public virtual void GetData(ref byte[] Buffer, ref int Size)
		{
			Size = EstimateStringSize(FName) + EstimateStringSize(FPassword);
			if (Size <= ((Buffer != null) ? Buffer.Length : 0))
			{
				int F = 0;
				WriteStr(ref Buffer, ref F, FName);
				WriteStr(ref Buffer, ref F, FPassword);
			}
		}

		public virtual void SetData(byte[] Value, int Size)
		{
			int I = 0;
			FName = ReadStr(Value, ref I);
			FPassword = ReadStr(Value, ref I);
		}

		protected static int EstimateBufferSize(byte[] Value) { return 4 + ((Value != null) ? Value.Length : 0); }

		protected static int EstimateStringSize(string Value) { return 4 + Encoding.UTF8.GetByteCount(Value ?? ""); }

		protected static void WriteInt(ref byte[] Buffer, ref int Index, int Value)
		{
			for (int i = 0; i < 4; i++)
				Buffer[Index + i] = (byte)(Value >> (8 * i));
			Index += 4;
		}

		protected static void WriteBuf(ref byte[] Buffer, ref int Index, byte[] Value)
		{
			int n = (Value != null) ? Value.Length : 0;
			WriteInt(ref Buffer, ref Index, n);
			if (n > 0)
				Array.Copy(Value, 0, Buffer, Index, n);
			Index += n;
		}

		protected static void WriteStr(ref byte[] Buffer, ref int Index, string Value)
		{
			WriteBuf(ref Buffer, ref Index, Encoding.UTF8.GetBytes(Value ?? ""));
		}

		protected static int ReadInt(byte[] Buffer, ref int Index)
		{
			int v = Buffer[Index] | (Buffer[Index + 1] << 8) | (Buffer[Index + 2] << 16) | (Buffer[Index + 3] << 24);
			Index += 4;
			return v;
		}

		protected static byte[] ReadBuf(byte[] Buffer, ref int Index)
		{
			int n = ReadInt(Buffer, ref Index);
			if ((n < 0) || (n > Buffer.Length - Index))
				throw new EElUserStorageError(141325, "Invalid user data");
			byte[] Result = new byte[n];
			Array.Copy(Buffer, Index, Result, 0, n);
			Index += n;
			return Result;
		}

		protected static string ReadStr(byte[] Buffer, ref int Index)
		{
			return Encoding.UTF8.GetString(ReadBuf(Buffer, ref Index));
		}

		public string UserName { get { return FName; } }

		public string Password { get { return FPassword; } }

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public virtual Type ActualType { get { return typeof(TElCustomUser); } }

			public virtual object @new(string UserName)
			{
				return new TElCustomUser(UserName);
			}
		}
	}
}
