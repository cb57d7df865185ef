using System;
using System.IO;

namespace SBASN1
{
	/// <summary>
	/// Tag identifiers (X.690) and writers of ready-encoded DER elements.
	/// </summary>
	public class __Global
	{
		public const byte SB_ASN1_BOOLEAN = 0x01;
		public const byte SB_ASN1_INTEGER = 0x02;
		public const byte SB_ASN1_BITSTRING = 0x03;
		public const byte SB_ASN1_OCTETSTRING = 0x04;
		public const byte SB_ASN1_OCTET_STRING = 0x04;
		public const byte SB_ASN1_NULL = 0x05;
		public const byte SB_ASN1_OBJECT = 0x06;
		public const byte SB_ASN1_OBJECT_ID = 0x06;
		public const byte SB_ASN1_OBJECT_IDENTIFIER = 0x06;
		public const byte SB_ASN1_ENUMERATED = 0x0A;
		public const byte SB_ASN1_UTF8STRING = 0x0C;
		public const byte SB_ASN1_PRINTABLESTRING = 0x13;
		public const byte SB_ASN1_IA5STRING = 0x16;
		public const byte SB_ASN1_UTCTIME = 0x17;
		public const byte SB_ASN1_GENERALIZEDTIME = 0x18;
		public const byte SB_ASN1_VISIBLESTRING = 0x1A;
		public const byte SB_ASN1_CONSTRUCTOR = 0x20;
		public const byte SB_ASN1_SEQUENCE = 0x30;
		public const byte SB_ASN1_SET = 0x31;
		public const byte SB_ASN1_A0 = 0xA0;
		public const byte SB_ASN1_A1 = 0xA1;

		/// <summary>
		/// The DER length octets for Len: one byte below 128, else 0x80 + count and the
		/// big-endian count bytes.
		/// </summary>
		public static byte[] WriteSize(uint Len)
		{
			if (Len < 0x80)
				return new byte[] { (byte)Len };
			int Count = 1;
			while ((Count < 4) && ((Len >> (Count * 8)) != 0))
				Count++;
			byte[] Result = new byte[Count + 1];
			Result[0] = (byte)(0x80 | Count);
			for (int i = 0; i < Count; i++)
				Result[Count - i] = (byte)(Len >> (i * 8));
			return Result;
		}

		/// <summary>
		/// Tag, length and Data.
		/// </summary>
		public static byte[] WritePrimitive(int Tag, byte[] Data)
		{
			int Len = (Data != null) ? Data.Length : 0;
			byte[] Size = WriteSize((uint)Len);
			byte[] Result = new byte[1 + Size.Length + Len];
			Result[0] = (byte)Tag;
			Array.Copy(Size, 0, Result, 1, Size.Length);
			if (Len > 0)
				Array.Copy(Data, 0, Result, 1 + Size.Length, Len);
			return Result;
		}

		static byte[] Concat(byte[][] Parts)
		{
			MemoryStream Result = new MemoryStream();
			if (Parts != null)
				foreach (byte[] Part in Parts)
					if (Part != null)
						Result.Write(Part, 0, Part.Length);
			return Result.ToArray();
		}

		public static byte[] WriteSequence(byte[][] Strings)
		{
			return WritePrimitive(SB_ASN1_SEQUENCE, Concat(Strings));
		}

		/// <summary>
		/// A SEQUENCE of the encoded elements the list holds as byte arrays.
		/// </summary>
		public static byte[] WriteSequence(System.Collections.ArrayList Strings)
		{
			byte[][] Parts = new byte[(Strings != null) ? Strings.Count : 0][];
			for (int i = 0; i < Parts.Length; i++)
				Parts[i] = Strings[i] as byte[];
			return WriteSequence(Parts);
		}

		public static byte[] WriteArraySequence(byte[][] Strings)
		{
			return WriteSequence(Strings);
		}

		public static byte[] WriteSet(byte[][] Strings)
		{
			return WritePrimitive(SB_ASN1_SET, Concat(Strings));
		}

		/// <summary>
		/// The elements wrapped in a context-specific constructed [0].
		/// </summary>
		public static byte[] WriteA0(byte[][] Strings)
		{
			return WritePrimitive(SB_ASN1_A0, Concat(Strings));
		}

		/// <summary>
		/// An encoded element wrapped in an explicit [0].
		/// </summary>
		public static byte[] WriteExplicit(byte[] Data)
		{
			return WritePrimitive(SB_ASN1_A0, Data);
		}

		/// <summary>
		/// An unsigned big-endian number as INTEGER (or under TagId): leading zeroes dropped, and a
		/// zero byte put in front when the top bit is set.
		/// </summary>
		public static byte[] WriteInteger(byte[] Data, int TagId)
		{
			int Start = 0;
			int Len = (Data != null) ? Data.Length : 0;
			while ((Start < Len - 1) && (Data[Start] == 0))
				Start++;
			if (Len == 0)
				return WritePrimitive(TagId, new byte[] { 0 });
			bool Pad = (Data[Start] & 0x80) != 0;
			byte[] Content = new byte[Len - Start + (Pad ? 1 : 0)];
			Array.Copy(Data, Start, Content, Pad ? 1 : 0, Len - Start);
			return WritePrimitive(TagId, Content);
		}

		/// <summary>
		/// Value in the fewest two's complement bytes, as INTEGER (or under TagId).
		/// </summary>
		public static byte[] WriteInteger(int Value, int TagId)
		{
			return WritePrimitive(TagId, IntegerContent(Value));
		}

		internal static byte[] IntegerContent(long Value)
		{
			byte[] Buf = new byte[8];
			for (int i = 0; i < 8; i++)
				Buf[7 - i] = (byte)(Value >> (i * 8));
			int Start = 0;
			while ((Start < 7) && (((Buf[Start] == 0) && ((Buf[Start + 1] & 0x80) == 0)) || ((Buf[Start] == 0xFF) && ((Buf[Start + 1] & 0x80) != 0))))
				Start++;
			byte[] Result = new byte[8 - Start];
			Array.Copy(Buf, Start, Result, 0, Result.Length);
			return Result;
		}

		/// <summary>
		/// The unsigned number in the content of an INTEGER: leading zero bytes dropped.
		/// </summary>
		public static byte[] ReadAsnInteger(byte[] Content)
		{
			int Start = 0;
			int Len = (Content != null) ? Content.Length : 0;
			while ((Start < Len - 1) && (Content[Start] == 0))
				Start++;
			byte[] Result = new byte[Len - Start];
			if (Result.Length > 0)
				Array.Copy(Content, Start, Result, 0, Result.Length);
			return Result;
		}

		public static byte[] WriteOID(byte[] Data)
		{
			return WritePrimitive(SB_ASN1_OBJECT, Data);
		}

		public static byte[] WriteOctetString(byte[] Data)
		{
			return WritePrimitive(SB_ASN1_OCTETSTRING, Data);
		}

		/// <summary>
		/// An OCTET STRING of a string whose characters are bytes.
		/// </summary>
		public static byte[] WriteOctetString(string Data)
		{
			return WriteOctetString(SBUtils.__Global.BytesOfString(Data));
		}

		/// <summary>
		/// A BIT STRING of whole bytes (no unused bits).
		/// </summary>
		public static byte[] WriteBitString(byte[] Data)
		{
			int Len = (Data != null) ? Data.Length : 0;
			byte[] Content = new byte[Len + 1];
			if (Len > 0)
				Array.Copy(Data, 0, Content, 1, Len);
			return WritePrimitive(SB_ASN1_BITSTRING, Content);
		}

		public static byte[] WriteBoolean(bool Data)
		{
			return WritePrimitive(SB_ASN1_BOOLEAN, new byte[] { (byte)(Data ? 0xFF : 0) });
		}

		public static byte[] WriteNULL()
		{
			return WritePrimitive(SB_ASN1_NULL, null);
		}

		/// <summary>
		/// A string primitive under Tag, one byte per character.
		/// </summary>
		public static byte[] WriteStringPrimitive(byte Tag, string Data)
		{
			return WritePrimitive(Tag, SBUtils.__Global.BytesOfString(Data));
		}

		public static byte[] WritePrintableString(string Data)
		{
			return WriteStringPrimitive(SB_ASN1_PRINTABLESTRING, Data);
		}

		public static byte[] WritePrintableString(byte[] Data)
		{
			return WritePrimitive(SB_ASN1_PRINTABLESTRING, Data);
		}

		public static byte[] WriteUTF8String(string Data)
		{
			return WritePrimitive(SB_ASN1_UTF8STRING, SBStrUtils.__Global.StrToUTF8(Data));
		}

		public static byte[] WriteUTF8String(byte[] Data)
		{
			return WritePrimitive(SB_ASN1_UTF8STRING, Data);
		}

		public static byte[] WriteIA5String(string Data)
		{
			return WriteStringPrimitive(SB_ASN1_IA5STRING, Data);
		}

		public static byte[] WriteIA5String(byte[] Data)
		{
			return WritePrimitive(SB_ASN1_IA5STRING, Data);
		}

		public static byte[] WriteVisibleString(string Data)
		{
			return WriteStringPrimitive(SB_ASN1_VISIBLESTRING, Data);
		}

		/// <summary>
		/// A UTCTime of already formatted text (YYMMDDHHMMSSZ).
		/// </summary>
		public static byte[] WriteUTCTime(string Data)
		{
			return WriteStringPrimitive(SB_ASN1_UTCTIME, Data);
		}

		/// <summary>
		/// A GeneralizedTime (YYYYMMDDHHMMSSZ) of T.
		/// </summary>
		public static byte[] WriteGeneralizedTime(DateTime T)
		{
			return WriteStringPrimitive(SB_ASN1_GENERALIZEDTIME, T.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "Z");
		}
	}
}
