using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;

namespace SBCryptoProvUtils
{
	/// <summary>
	/// Conversions between property buffers and plain values, as crypto providers, keys and
	/// contexts pass them: integers and pointers as big-endian bytes, booleans as one byte, key
	/// and object handles as decimal strings.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		public static byte[] GetBufferFromInteger(int Value)
		{
			return new byte[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
		}

		public static byte[] GetBufferFromInt64(long Value)
		{
			byte[] Result = new byte[8];
			for (int i = 7; i >= 0; i--)
			{
				Result[i] = (byte)Value;
				Value >>= 8;
			}
			return Result;
		}

		public static byte[] GetBufferFromBool(bool Value)
		{
			return new byte[] { (byte)(Value ? 1 : 0) };
		}

		public static byte[] GetBufferFromPointer(IntPtr Value)
		{
			return GetBufferFromInt64(Value.ToInt64());
		}

		/// <summary>
		/// Reads a big-endian number of up to eight bytes; an empty or longer buffer gives Default.
		/// </summary>
		public static long GetInt64PropFromBuffer(byte[] Value, long Default)
		{
			if ((Value == null) || (Value.Length == 0) || (Value.Length > 8))
				return Default;
			long Result = 0;
			for (int i = 0; i < Value.Length; i++)
				Result = (Result << 8) | Value[i];
			return Result;
		}

		public static int GetIntegerPropFromBuffer(byte[] Value, int Default)
		{
			if ((Value == null) || (Value.Length == 0) || (Value.Length > 4))
				return Default;
			return (int)GetInt64PropFromBuffer(Value, Default);
		}

		public static bool GetBoolFromBuffer(byte[] Value, bool Default)
		{
			if ((Value == null) || (Value.Length == 0))
				return Default;
			return Value[0] != 0;
		}

		public static IntPtr GetPointerFromBuffer(byte[] Value)
		{
			return new IntPtr(GetInt64PropFromBuffer(Value, 0));
		}

		public static string GetStringFromInt64(long Value)
		{
			return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public static long GetInt64PropFromString(string Value, long Default)
		{
			long Result;
			if (long.TryParse(Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out Result))
				return Result;
			return Default;
		}

		/// <summary>
		/// Returns the value stored under OID in the parameter list, or Default when the list is
		/// absent or holds no such value.
		/// </summary>
		public static byte[] GetBufferTypeParameter(TElRelativeDistinguishedName Pars, byte[] OID, byte[] Default)
		{
			if (Pars == null)
				return Default;
			for (int i = 0; i < Pars.Count; i++)
			{
				if (SBUtils.__Global.CompareContent(Pars.get_OIDs(i), OID))
					return Pars.get_Values(i);
			}
			return Default;
		}

		/// <summary>
		/// Reads the IV of a symmetric cipher from its AlgorithmIdentifier parameters: an OCTET
		/// STRING (DES, 3DES, AES, Camellia, ... in CBC mode), or a SEQUENCE whose OCTET STRING is
		/// the IV (RC2-CBC, PKCS#5 parameters). Mode is set to CBC when an IV is found.
		/// </summary>
		public static bool ExtractSymmetricCipherParams(byte[] AlgOID, byte[] AlgParams, ref int Mode, ref byte[] IV)
		{
			if ((AlgParams == null) || (AlgParams.Length < 2))
				return false;
			int Index = 0;
			byte[] Content = ReadDERElement(AlgParams, ref Index, 0x04);
			if (Content == null)
			{
				Index = 0;
				byte[] Seq = ReadDERElement(AlgParams, ref Index, 0x30);
				if (Seq == null)
					return false;
				int Inner = 0;
				while ((Inner < Seq.Length) && (Content == null))
				{
					byte Tag = Seq[Inner];
					byte[] Element = ReadDERElement(Seq, ref Inner, Tag);
					if (Element == null)
						return false;
					if (Tag == 0x04)
						Content = Element;
				}
				if (Content == null)
					return false;
			}
			IV = Content;
			Mode = SBCryptoProv.__Global.SB_SYMENC_MODE_CBC;
			return true;
		}

		/// <summary>
		/// Reads one DER element with the given tag at Index and moves Index past it; null when the
		/// tag differs or the length runs past the buffer.
		/// </summary>
		private static byte[] ReadDERElement(byte[] Buffer, ref int Index, byte Tag)
		{
			if ((Index + 2 > Buffer.Length) || (Buffer[Index] != Tag))
				return null;
			int Pos = Index + 1;
			int Len = Buffer[Pos++];
			if (Len > 0x80)
			{
				int Count = Len & 0x7F;
				if ((Count > 3) || (Pos + Count > Buffer.Length))
					return null;
				Len = 0;
				for (int i = 0; i < Count; i++)
					Len = (Len << 8) | Buffer[Pos++];
			}
			else if (Len == 0x80)
				return null;
			if (Pos + Len > Buffer.Length)
				return null;
			byte[] Result = new byte[Len];
			Array.Copy(Buffer, Pos, Result, 0, Len);
			Index = Pos + Len;
			return Result;
		}
	}
}
