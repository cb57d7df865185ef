using System;
using System.Globalization;
using System.IO;
using System.Text;
using SBUtils;

namespace SBJSON
{
	/// <summary>
	/// A JSON value (RFC 8259): an object, an array or a plain value. Read parses UTF-8 or text;
	/// Write produces compact JSON whose non-ASCII chars are \u-escaped, so the output is ASCII.
	/// </summary>
	public abstract partial class TElJsonEntity : TSBDisposableBase
	{
		public static TElJsonEntity Read(byte[] Data)
		{
			return Read(SBStrUtils.__Global.UTF8ToStr(Data));
		}

		/// <summary>
		/// Parses one JSON value; raises EElJsonError on malformed text.
		/// </summary>
		public static TElJsonEntity Read(string Text)
		{
			TElJsonReader R = new TElJsonReader(Text ?? "");
			TElJsonEntity Result = R.ReadValue();
			R.SkipSpace();
			if (!R.AtEnd)
				throw R.Error("Unexpected text after the JSON value");
			return Result;
		}

		internal abstract void WriteTo(StringBuilder SB);

		public string GetText()
		{
			StringBuilder SB = new StringBuilder();
			WriteTo(SB);
			return SB.ToString();
		}

		public void Write(Stream Stream)
		{
			byte[] B = Encoding.ASCII.GetBytes(GetText());
			Stream.Write(B, 0, B.Length);
		}

		/// <summary>
		/// Writes the JSON into Buffer at Offset, growing Buffer to end with it; returns the length
		/// written.
		/// </summary>
		public int Write(ref byte[] Buffer, int Offset)
		{
			byte[] B = Encoding.ASCII.GetBytes(GetText());
			if (Buffer == null || Buffer.Length != Offset + B.Length)
				Array.Resize(ref Buffer, Offset + B.Length);
			System.Buffer.BlockCopy(B, 0, Buffer, Offset, B.Length);
			return B.Length;
		}

		internal static void WriteString(StringBuilder SB, string S)
		{
			SB.Append('"');
			foreach (char C in S ?? "")
			{
				switch (C)
				{
					case '"': SB.Append("\\\""); break;
					case '\\': SB.Append("\\\\"); break;
					case '\b': SB.Append("\\b"); break;
					case '\f': SB.Append("\\f"); break;
					case '\n': SB.Append("\\n"); break;
					case '\r': SB.Append("\\r"); break;
					case '\t': SB.Append("\\t"); break;
					default:
						if (C < 0x20 || C > 0x7E)
							SB.Append("\\u").Append(((int)C).ToString("x4"));
						else
							SB.Append(C);
						break;
				}
			}
			SB.Append('"');
		}
	}
}
