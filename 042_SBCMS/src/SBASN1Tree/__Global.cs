using System;

namespace SBASN1Tree
{
	/// <summary>
	/// Reading and writing of simple values through tree nodes; the tag identifiers are those
	/// of SBASN1.
	/// </summary>
	public class __Global : SBASN1.__Global
	{
		// the identifiers its callers import from this unit
		public new const byte SB_ASN1_BITSTRING = SBASN1.__Global.SB_ASN1_BITSTRING;
		public new const byte SB_ASN1_OCTETSTRING = SBASN1.__Global.SB_ASN1_OCTETSTRING;
		public new const byte SB_ASN1_OBJECT = SBASN1.__Global.SB_ASN1_OBJECT;
		public new const byte SB_ASN1_SEQUENCE = SBASN1.__Global.SB_ASN1_SEQUENCE;
		public new const byte SB_ASN1_SET = SBASN1.__Global.SB_ASN1_SET;

		/// <summary>
		/// The content as a big-endian two's complement number.
		/// </summary>
		public static long ASN1ReadInteger64(TElASN1SimpleTag Tag)
		{
			byte[] Content = Tag.Content;
			if ((Content == null) || (Content.Length == 0))
				return 0;
			long Result = ((Content[0] & 0x80) != 0) ? -1 : 0;
			foreach (byte B in Content)
				Result = (Result << 8) | B;
			return Result;
		}

		public static int ASN1ReadInteger(TElASN1SimpleTag Tag)
		{
			return (int)ASN1ReadInteger64(Tag);
		}

		/// <summary>
		/// Makes Tag an INTEGER of Value.
		/// </summary>
		public static void ASN1WriteInteger64(TElASN1SimpleTag Tag, long Value)
		{
			Tag.TagId = SB_ASN1_INTEGER;
			Tag.Content = IntegerContent(Value);
		}

		public static void ASN1WriteInteger(TElASN1SimpleTag Tag, int Value)
		{
			ASN1WriteInteger64(Tag, Value);
		}

		public static bool ASN1ReadBoolean(TElASN1SimpleTag Tag)
		{
			byte[] Content = Tag.Content;
			return (Content != null) && (Content.Length > 0) && (Content[0] != 0);
		}

		public static void ASN1WriteBoolean(TElASN1SimpleTag Tag, bool Value)
		{
			Tag.TagId = SB_ASN1_BOOLEAN;
			Tag.Content = new byte[] { (byte)(Value ? 0xFF : 0) };
		}

		/// <summary>
		/// Makes Tag an INTEGER of the unsigned big-endian Value (a key component).
		/// </summary>
		public static void asymWriteInteger(TElASN1SimpleTag Tag, byte[] Value)
		{
			byte[] Encoded = WriteInteger(Value, SB_ASN1_INTEGER);
			Tag.LoadFromBuffer(Encoded);
		}

		/// <summary>
		/// The content of the element at the start of Data (empty when there is none); TagId gets
		/// its tag.
		/// </summary>
		public static byte[] ASN1ReadSimpleValue(byte[] Data, ref int TagId)
		{
			int Len = (Data != null) ? Data.Length : 0;
			TElASN1CustomTag Tag;
			try
			{
				Tag = TElASN1CustomTag.ReadTag(new TElASN1CustomTag.TElASN1BufferStream(Data, 0, Len), Len, 0, 0);
			}
			catch (Exception)
			{
				return new byte[0];
			}
			TagId = Tag.TagId;
			byte[] Result = new byte[Tag.TagSize - Tag.FHeaderSize - (Tag.UndefSize ? 2 : 0)];
			Array.Copy(Data, Tag.FHeaderSize, Result, 0, Result.Length);
			return Result;
		}

		/// <summary>
		/// Value encoded as an element with tag TagId.
		/// </summary>
		public static byte[] FormatAttributeValue(int TagId, byte[] Value)
		{
			return WritePrimitive(TagId, Value);
		}

		/// <summary>
		/// The content of an element made by FormatAttributeValue; TagId gets its tag.
		/// </summary>
		public static byte[] UnformatAttributeValue(byte[] Value, out int TagId)
		{
			TagId = 0;
			return ASN1ReadSimpleValue(Value, ref TagId);
		}
	}
}
