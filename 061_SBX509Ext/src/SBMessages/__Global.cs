using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;

namespace SBMessages
{
	/// <summary>
	/// Result codes of the message processors and helpers for attribute values.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const int SB_MESSAGE_ERROR_NO_ENCRYPTED_DATA = 8193;
		public const int SB_MESSAGE_ERROR_NO_CERTIFICATE = 8194;
		public const int SB_MESSAGE_ERROR_KEY_DECRYPTION_FAILED = 8195;
		public const int SB_MESSAGE_ERROR_BUFFER_TOO_SMALL = 8196;
		public const int SB_MESSAGE_ERROR_INVALID_FORMAT = 8197;
		public const int SB_MESSAGE_ERROR_INVALID_SIGNATURE = 8198;
		public const int SB_MESSAGE_ERROR_INVALID_CERTIFICATE = 8199;
		public const int SB_MESSAGE_ERROR_UNSUPPORTED_ALGORITHM = 8200;
		public const int SB_MESSAGE_ERROR_NO_SIGNED_DATA = 8203;
		public const int SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST = 0x2050;

		public static bool CompareRDN(TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
		{
			return SBRDN.__Global.CompareRDN(Name1, Name2);
		}

		/// <summary>
		/// The DER of a primitive value: Tag, the length, then Value.
		/// </summary>
		public static byte[] FormatAttributeValue(byte Tag, byte[] Value)
		{
			int Len = (Value != null) ? Value.Length : 0;
			byte[] Size = SBASN1.__Global.WriteSize((uint)Len);
			byte[] Result = new byte[1 + Size.Length + Len];
			Result[0] = Tag;
			Array.Copy(Size, 0, Result, 1, Size.Length);
			if (Len > 0)
				Array.Copy(Value, 0, Result, 1 + Size.Length, Len);
			return Result;
		}

		/// <summary>
		/// The content of a DER value, with its tag in Tag; an unreadable value gives an empty
		/// buffer and tag 0.
		/// </summary>
		public static byte[] UnformatAttributeValue(byte[] Value, out byte Tag)
		{
			Tag = 0;
			if ((Value == null) || (Value.Length < 2))
				return SBUtils.__Global.EmptyArray();
			int Pos = 1;
			int Len = Value[Pos++];
			if (Len > 0x80)
			{
				int N = Len & 0x7F;
				Len = 0;
				for (int i = 0; (i < N) && (Pos < Value.Length); i++)
					Len = (Len << 8) | Value[Pos++];
			}
			if ((Len < 0) || (Pos + Len > Value.Length))
				return SBUtils.__Global.EmptyArray();
			Tag = Value[0];
			return SBUtils.__Global.CloneArray(Value, Pos, Len);
		}
	}
}
