using System;
using System.IO;
using System.Text;
using SBUtils;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>
	/// Base of the binary-document records: each loads and saves itself on a stream; the helpers
	/// read and write little-endian integers and zero-terminated UTF-16 strings.
	/// </summary>
	public abstract class TElOfficeBinaryObject : TSBDisposableBase
	{
		public virtual void LoadFromStream(Stream Stream)
		{
			throw new EElOfficeReadError(733958, "Reading is not supported");
		}

		public abstract void SaveToStream(Stream Stream);

		private static byte[] ReadExact(Stream Stream, int Count)
		{
			byte[] Buf = new byte[Count];
			int Done = 0, N;
			while (Done < Count && (N = Stream.Read(Buf, Done, Count - Done)) > 0)
				Done += N;
			if (Done != Count)
				throw new EElOfficeReadError(733954, "Failed to read value");
			return Buf;
		}

		protected internal byte ReadUInt8(Stream Stream) { return ReadExact(Stream, 1)[0]; }
		protected internal ushort ReadUInt16(Stream Stream) { return BitConverter.ToUInt16(ReadExact(Stream, 2), 0); }
		protected internal uint ReadUInt32(Stream Stream) { return BitConverter.ToUInt32(ReadExact(Stream, 4), 0); }
		protected internal int ReadInt32(Stream Stream) { return BitConverter.ToInt32(ReadExact(Stream, 4), 0); }
		protected internal long ReadInt64(Stream Stream) { return BitConverter.ToInt64(ReadExact(Stream, 8), 0); }

		protected internal void GetBytes8(Stream Stream, byte Value) { Stream.WriteByte(Value); }
		protected internal void GetBytes16(Stream Stream, ushort Value) { Stream.Write(BitConverter.GetBytes(Value), 0, 2); }
		protected internal void GetBytes32(Stream Stream, uint Value) { Stream.Write(BitConverter.GetBytes(Value), 0, 4); }
		protected internal void WriteInt32(Stream Stream, int Value) { Stream.Write(BitConverter.GetBytes(Value), 0, 4); }
		protected internal void WriteInt64(Stream Stream, long Value) { Stream.Write(BitConverter.GetBytes(Value), 0, 8); }

		/// <summary>Reads UTF-16LE characters up to and including a zero character.</summary>
		protected internal string ReadUnicodeStringPtr(Stream Stream)
		{
			StringBuilder Sb = new StringBuilder();
			for (ushort C = ReadUInt16(Stream); C != 0; C = ReadUInt16(Stream))
				Sb.Append((char)C);
			return Sb.ToString();
		}

		/// <summary>A UNICODE-LP-P4 string: byte length, UTF-16LE characters, zero padding to 4 bytes.</summary>
		protected internal void WriteUnicodeLPP4(Stream Stream, string Value)
		{
			byte[] B = Encoding.Unicode.GetBytes(Value ?? "");
			GetBytes32(Stream, (uint)B.Length);
			Stream.Write(B, 0, B.Length);
			Stream.Write(new byte[3], 0, (4 - B.Length % 4) % 4);
		}

		protected internal void WriteVersion(Stream Stream, TSBOfficeVersion Version)
		{
			GetBytes16(Stream, Version.Major);
			GetBytes16(Stream, Version.Minor);
		}

		protected internal void WriteUnicodeStringPtr(Stream Stream, string Value)
		{
			byte[] B = Encoding.Unicode.GetBytes((Value ?? "") + "\0");
			Stream.Write(B, 0, B.Length);
		}
	}
}
