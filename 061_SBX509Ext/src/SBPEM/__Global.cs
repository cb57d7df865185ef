using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using SBUtils;

namespace SBPEM
{
	/// <summary>
	/// PEM (RFC 7468, with the RFC 1421 Proc-Type/DEK-Info headers of encrypted keys) and
	/// streamed Base64. Encode and Decode follow the two-call convention: a call with a buffer too
	/// small puts the size needed into the size argument.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const int PEM_DECODE_RESULT_OK = 0;
		public const int PEM_DECODE_RESULT_INVALID_FORMAT = 7425;
		public const int PEM_DECODE_RESULT_INVALID_PASSPHRASE = 7426;
		public const int PEM_DECODE_RESULT_NOT_ENOUGH_SPACE = 7427;
		public const int PEM_DECODE_RESULT_UNKNOWN_CIPHER = 7428;

		private const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

		// PEM

		/// <summary>
		/// Wraps InBuffer as a PEM block labelled Header; with Encrypt, the data is enciphered
		/// with DES-EDE3-CBC under a key derived from PassPhrase (OpenSSL's key derivation with
		/// MD5 over the passphrase and the first 8 bytes of the IV). An OutSize of -1 asks for a
		/// new OutBuffer of the encoded size.
		/// </summary>
		public static bool Encode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, string Header, bool Encrypt, string PassPhrase)
		{
			StringBuilder S = new StringBuilder();
			byte[] Data = InBuffer ?? new byte[0];
			S.Append("-----BEGIN ").Append(Header).Append("-----\r\n");
			if (Encrypt)
			{
				byte[] IV = new byte[8];
				SBRandom.__Global.SBRndGenerate(IV, 0, IV.Length);
				Data = Crypt("DES-EDE3-CBC", PassPhrase, IV, Data, true);
				S.Append("Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC,").Append(BitConverter.ToString(IV).Replace("-", "")).Append("\r\n\r\n");
			}
			string B64 = Convert.ToBase64String(Data);
			for (int i = 0; i < B64.Length; i += 64)
				S.Append(B64, i, Math.Min(64, B64.Length - i)).Append("\r\n");
			S.Append("-----END ").Append(Header).Append("-----\r\n");
			byte[] Result = Encoding.ASCII.GetBytes(S.ToString());
			if (OutSize == -1)
				SBUtils.__Global.SetLength(ref OutBuffer, OutSize = Result.Length);
			if ((OutBuffer == null) || (OutBuffer.Length < Result.Length) || (OutSize < Result.Length))
			{
				OutSize = Result.Length;
				return false;
			}
			Array.Copy(Result, 0, OutBuffer, 0, Result.Length);
			OutSize = Result.Length;
			return true;
		}

		/// <summary>
		/// Reads the first PEM block of InBuffer into OutBuffer (a new buffer when OutBuffer is
		/// null) and its label into Header; an encrypted block is deciphered with PassPhrase.
		/// Returns a PEM_DECODE_RESULT_ value.
		/// </summary>
		public static int Decode(byte[] InBuffer, ref byte[] OutBuffer, string PassPhrase, ref int OutSize, ref string Header)
		{
			byte[] Data;
			string Label;
			int Result = DecodeBlock(InBuffer, PassPhrase, out Data, out Label);
			if (Result != PEM_DECODE_RESULT_OK)
				return Result;
			Header = Label;
			if (OutBuffer == null)
			{
				OutBuffer = Data;
				OutSize = Data.Length;
				return PEM_DECODE_RESULT_OK;
			}
			if ((OutBuffer.Length < Data.Length) || (OutSize < Data.Length))
			{
				OutSize = Data.Length;
				return PEM_DECODE_RESULT_NOT_ENOUGH_SPACE;
			}
			Array.Copy(Data, 0, OutBuffer, 0, Data.Length);
			OutSize = Data.Length;
			return PEM_DECODE_RESULT_OK;
		}

		private static int DecodeBlock(byte[] InBuffer, string PassPhrase, out byte[] Data, out string Label)
		{
			Data = null;
			Label = "";
			if (InBuffer == null)
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			string Text = Encoding.ASCII.GetString(InBuffer);
			int Begin = Text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
			if (Begin < 0)
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			int LabelEnd = Text.IndexOf("-----", Begin + 11, StringComparison.Ordinal);
			if (LabelEnd < 0)
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			Label = Text.Substring(Begin + 11, LabelEnd - Begin - 11);
			int End = Text.IndexOf("-----END " + Label + "-----", LabelEnd, StringComparison.Ordinal);
			if (End < 0)
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			string Body = Text.Substring(LabelEnd + 5, End - LabelEnd - 5);
			string Cipher = null;
			byte[] IV = null;
			StringBuilder B64 = new StringBuilder();
			foreach (string RawLine in Body.Split('\n'))
			{
				string Line = RawLine.Trim();
				if (Line.Length == 0)
					continue;
				int Colon = Line.IndexOf(':');
				if (Colon > 0)
				{
					if (Line.StartsWith("DEK-Info:", StringComparison.OrdinalIgnoreCase))
					{
						string[] Parts = Line.Substring(Colon + 1).Trim().Split(',');
						if (Parts.Length != 2)
							return PEM_DECODE_RESULT_INVALID_FORMAT;
						Cipher = Parts[0].Trim().ToUpperInvariant();
						IV = HexToBytes(Parts[1].Trim());
						if (IV == null)
							return PEM_DECODE_RESULT_INVALID_FORMAT;
					}
					continue;
				}
				B64.Append(Line);
			}
			try
			{
				Data = Convert.FromBase64String(B64.ToString());
			}
			catch (FormatException)
			{
				return PEM_DECODE_RESULT_INVALID_FORMAT;
			}
			if (Cipher != null)
			{
				if (KeySizeOf(Cipher) == 0)
					return PEM_DECODE_RESULT_UNKNOWN_CIPHER;
				try
				{
					Data = Crypt(Cipher, PassPhrase, IV, Data, false);
				}
				catch (CryptographicException)
				{
					return PEM_DECODE_RESULT_INVALID_PASSPHRASE;
				}
			}
			return PEM_DECODE_RESULT_OK;
		}

		private static int KeySizeOf(string Cipher)
		{
			switch (Cipher)
			{
				case "DES-CBC": return 8;
				case "DES-EDE3-CBC": return 24;
				case "AES-128-CBC": return 16;
				case "AES-192-CBC": return 24;
				case "AES-256-CBC": return 32;
				default: return 0;
			}
		}

		/// <summary>
		/// Enciphers or deciphers with PKCS#7 padding; a wrong passphrase shows as bad padding.
		/// </summary>
		private static byte[] Crypt(string Cipher, string PassPhrase, byte[] IV, byte[] Data, bool Encrypt)
		{
			SymmetricAlgorithm Alg;
			if (Cipher.StartsWith("AES"))
				Alg = new AesManaged();
			else if (Cipher == "DES-CBC")
				Alg = new DESCryptoServiceProvider();
			else
				Alg = new TripleDESCryptoServiceProvider();
			using (Alg)
			{
				Alg.Mode = CipherMode.CBC;
				Alg.Padding = PaddingMode.PKCS7;
				byte[] Key = DeriveKey(PassPhrase ?? "", IV, KeySizeOf(Cipher));
				ICryptoTransform T = Encrypt ? Alg.CreateEncryptor(Key, IV) : Alg.CreateDecryptor(Key, IV);
				return T.TransformFinalBlock(Data, 0, Data.Length);
			}
		}

		/// <summary>
		/// D_i = MD5(D_(i-1) || passphrase || salt) until enough key bytes; salt is IV[0..7].
		/// </summary>
		private static byte[] DeriveKey(string PassPhrase, byte[] IV, int Size)
		{
			byte[] Pass = Encoding.UTF8.GetBytes(PassPhrase);
			byte[] Key = new byte[Size];
			byte[] Prev = new byte[0];
			int Done = 0;
			using (MD5 Md5 = MD5.Create())
			{
				while (Done < Size)
				{
					byte[] Input = new byte[Prev.Length + Pass.Length + 8];
					Array.Copy(Prev, 0, Input, 0, Prev.Length);
					Array.Copy(Pass, 0, Input, Prev.Length, Pass.Length);
					Array.Copy(IV, 0, Input, Prev.Length + Pass.Length, 8);
					Prev = Md5.ComputeHash(Input);
					int N = Math.Min(Prev.Length, Size - Done);
					Array.Copy(Prev, 0, Key, Done, N);
					Done += N;
				}
			}
			return Key;
		}

		private static byte[] HexToBytes(string Hex)
		{
			if ((Hex.Length % 2) != 0)
				return null;
			byte[] Result = new byte[Hex.Length / 2];
			for (int i = 0; i < Result.Length; i++)
			{
				int Hi = Uri.FromHex(Hex[2 * i]);
				int Lo = Uri.FromHex(Hex[2 * i + 1]);
				Result[i] = (byte)((Hi << 4) | Lo);
			}
			return Result;
		}

		public static void RaisePEMError(int Code)
		{
			switch (Code)
			{
				case PEM_DECODE_RESULT_OK:
					return;
				case PEM_DECODE_RESULT_INVALID_PASSPHRASE:
					throw new EElPEMError("Invalid passphrase", Code);
				case PEM_DECODE_RESULT_NOT_ENOUGH_SPACE:
					throw new EElPEMError("Buffer too small", Code);
				case PEM_DECODE_RESULT_UNKNOWN_CIPHER:
					throw new EElPEMError("Unsupported PEM encryption algorithm", Code);
				default:
					throw new EElPEMError("Invalid PEM data", Code);
			}
		}

		/// <summary>
		/// True when Buffer holds only Base64 characters and white space (bare Base64, no PEM
		/// armour).
		/// </summary>
		public static bool IsBase64Sequence(byte[] Buffer)
		{
			if ((Buffer == null) || (Buffer.Length == 0))
				return false;
			foreach (byte B in Buffer)
				if (!IsBase64Char(B) && (B != (byte)'=') && (B != 13) && (B != 10) && (B != 32) && (B != 9))
					return false;
			return true;
		}

		/// <summary>
		/// The same for UTF-16 (little-endian) text.
		/// </summary>
		public static bool IsBase64UnicodeSequence(byte[] Buffer)
		{
			if ((Buffer == null) || (Buffer.Length < 2) || ((Buffer.Length % 2) != 0))
				return false;
			byte[] Narrow = new byte[Buffer.Length / 2];
			for (int i = 0; i < Narrow.Length; i++)
			{
				if (Buffer[2 * i + 1] != 0)
					return false;
				Narrow[i] = Buffer[2 * i];
			}
			return IsBase64Sequence(Narrow);
		}

		private static bool IsBase64Char(byte B)
		{
			return ((B >= (byte)'A') && (B <= (byte)'Z')) || ((B >= (byte)'a') && (B <= (byte)'z')) || ((B >= (byte)'0') && (B <= (byte)'9')) || (B == (byte)'+') || (B == (byte)'/');
		}

		// Streamed Base64

		public static void B64InitializeEncoding(ref TSBBase64Context Context, int LineSize, TSBEOLMarker EOLMarker, bool TrailingEOL = false)
		{
			Context = new TSBBase64Context();
			Context.Tail = new byte[3];
			Context.LineSize = LineSize;
			Context.EOLMarker = EOLMarker;
			Context.TrailingEOL = TrailingEOL;
		}

		/// <summary>
		/// An upper bound of the characters InSize more bytes can produce.
		/// </summary>
		public static int B64EstimateEncodedSize(TSBBase64Context Context, int InSize)
		{
			int Chars = ((InSize + Context.TailSize + 2) / 3) * 4;
			if ((Context.LineSize > 0) && (Context.EOLMarker == TSBEOLMarker.emCRLF))
				Chars += ((Chars / Context.LineSize) + 1) * 2;
			return Chars + 2;
		}

		private static void PutChar(ref TSBBase64Context Context, System.Collections.Generic.List<byte> Out, byte C)
		{
			if ((Context.LineSize > 0) && (Context.LinePos == Context.LineSize) && (Context.EOLMarker == TSBEOLMarker.emCRLF))
			{
				Out.Add(13);
				Out.Add(10);
				Context.LinePos = 0;
			}
			Out.Add(C);
			Context.LinePos++;
		}

		private static bool Emit(System.Collections.Generic.List<byte> Out, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if ((OutBuffer == null) || (OutSize < Out.Count) || (OutBuffer.Length < OutIndex + Out.Count))
			{
				OutSize = Out.Count;
				return false;
			}
			Out.CopyTo(OutBuffer, OutIndex);
			OutSize = Out.Count;
			return true;
		}

		public static bool B64Encode(ref TSBBase64Context Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TSBBase64Context Saved = Context;
			Saved.Tail = (byte[])Context.Tail.Clone();
			System.Collections.Generic.List<byte> Out = new System.Collections.Generic.List<byte>();
			for (int i = 0; i < InSize; i++)
			{
				Context.Tail[Context.TailSize++] = InBuffer[InIndex + i];
				if (Context.TailSize == 3)
				{
					PutChar(ref Context, Out, (byte)Base64Chars[Context.Tail[0] >> 2]);
					PutChar(ref Context, Out, (byte)Base64Chars[((Context.Tail[0] & 3) << 4) | (Context.Tail[1] >> 4)]);
					PutChar(ref Context, Out, (byte)Base64Chars[((Context.Tail[1] & 15) << 2) | (Context.Tail[2] >> 6)]);
					PutChar(ref Context, Out, (byte)Base64Chars[Context.Tail[2] & 63]);
					Context.TailSize = 0;
				}
			}
			if (!Emit(Out, ref OutBuffer, OutIndex, ref OutSize))
			{
				Context = Saved;
				return false;
			}
			return true;
		}

		public static bool B64FinalizeEncoding(ref TSBBase64Context Context, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TSBBase64Context Saved = Context;
			System.Collections.Generic.List<byte> Out = new System.Collections.Generic.List<byte>();
			if (Context.TailSize > 0)
			{
				byte B1 = (Context.TailSize > 1) ? Context.Tail[1] : (byte)0;
				PutChar(ref Context, Out, (byte)Base64Chars[Context.Tail[0] >> 2]);
				PutChar(ref Context, Out, (byte)Base64Chars[((Context.Tail[0] & 3) << 4) | (B1 >> 4)]);
				PutChar(ref Context, Out, (Context.TailSize > 1) ? (byte)Base64Chars[(B1 & 15) << 2] : (byte)'=');
				PutChar(ref Context, Out, (byte)'=');
			}
			if (Context.TrailingEOL && (Context.EOLMarker == TSBEOLMarker.emCRLF))
			{
				Out.Add(13);
				Out.Add(10);
			}
			if (!Emit(Out, ref OutBuffer, OutIndex, ref OutSize))
			{
				Context = Saved;
				return false;
			}
			Context.TailSize = 0;
			return true;
		}

		public static void B64InitializeDecoding(ref TSBBase64Context Context, bool LiberalMode = false)
		{
			Context = new TSBBase64Context();
			Context.Tail = new byte[4];
			Context.LiberalMode = LiberalMode;
		}

		/// <summary>
		/// Decodes characters, skipping white space (and, in liberal mode, any other non-Base64
		/// character); false for a character outside Base64 or for data after the padding.
		/// </summary>
		public static bool B64Decode(ref TSBBase64Context Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TSBBase64Context Saved = Context;
			Saved.Tail = (byte[])Context.Tail.Clone();
			System.Collections.Generic.List<byte> Out = new System.Collections.Generic.List<byte>();
			for (int i = 0; i < InSize; i++)
			{
				byte C = InBuffer[InIndex + i];
				if ((C == 13) || (C == 10) || (C == 32) || (C == 9))
					continue;
				if (C == (byte)'=')
				{
					Context.PaddingSeen = true;
					continue;
				}
				if (!IsBase64Char(C) || Context.PaddingSeen)
				{
					if (Context.LiberalMode && !IsBase64Char(C))
						continue;
					Context = Saved;
					return false;
				}
				Context.Tail[Context.TailSize++] = (byte)Base64Chars.IndexOf((char)C);
				if (Context.TailSize == 4)
				{
					Out.Add((byte)((Context.Tail[0] << 2) | (Context.Tail[1] >> 4)));
					Out.Add((byte)((Context.Tail[1] << 4) | (Context.Tail[2] >> 2)));
					Out.Add((byte)((Context.Tail[2] << 6) | Context.Tail[3]));
					Context.TailSize = 0;
				}
			}
			if (!Emit(Out, ref OutBuffer, OutIndex, ref OutSize))
			{
				Context = Saved;
				return false;
			}
			return true;
		}

		public static bool B64FinalizeDecoding(ref TSBBase64Context Context, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			System.Collections.Generic.List<byte> Out = new System.Collections.Generic.List<byte>();
			if (Context.TailSize == 1)
				return false;
			if (Context.TailSize >= 2)
				Out.Add((byte)((Context.Tail[0] << 2) | (Context.Tail[1] >> 4)));
			if (Context.TailSize == 3)
				Out.Add((byte)((Context.Tail[1] << 4) | (Context.Tail[2] >> 2)));
			if (!Emit(Out, ref OutBuffer, OutIndex, ref OutSize))
				return false;
			Context.TailSize = 0;
			return true;
		}
	}
}
