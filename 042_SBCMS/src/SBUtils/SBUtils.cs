using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// The SBUtils unit's routines: byte arrays, strings, conversions, ticks and the object helpers
	/// of the Pascal runtime. Byte strings map one char to one byte (Latin-1).
	/// </summary>
	public static partial class __Global
	{
		#region Objects

		/// <summary>
		/// Disposes Obj when it can be disposed and sets the reference to null.
		/// </summary>
		public static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object O = Obj;
			Obj = null;
			IDisposable D = O as IDisposable;
			if (D != null)
				D.Dispose();
		}

		/// <summary>
		/// True when E must go on up (callers re-raise it) rather than be taken as a failed step:
		/// a refused licence and the runtime's fatal errors.
		/// </summary>
		public static bool DefaultExceptionHandler(Exception E)
		{
			return E is EElLicenseError || E is OutOfMemoryException || E is System.Threading.ThreadAbortException || E is StackOverflowException;
		}

		#endregion

		#region Byte arrays

		public static byte[] EmptyArray()
		{
			return new byte[0];
		}

		/// <summary>
		/// A new empty array (read as a value).
		/// </summary>
		public static byte[] EmptyBuffer
		{
			get { return new byte[0]; }
		}

		public static void SetLength<T>(ref T[] A, int Size)
		{
			if (Size < 0)
				Size = 0;
			if (A == null)
				A = new T[Size];
			else if (A.Length != Size)
				Array.Resize(ref A, Size);
		}

		public static void SetLength(ref string S, int Size)
		{
			if (S == null)
				S = "";
			S = S.Length >= Size ? S.Substring(0, Size) : S.PadRight(Size, '\0');
		}

		/// <summary>
		/// Resizes the array held in A, keeping its element type.
		/// </summary>
		public static void SetLength(ref object A, int Size)
		{
			Array Old = A as Array;
			Type T = Old == null ? typeof(object) : Old.GetType().GetElementType();
			Array New = Array.CreateInstance(T, Math.Max(Size, 0));
			if (Old != null)
				Array.Copy(Old, New, Math.Min(Old.Length, New.Length));
			A = New;
		}

		public static void SetLength<T>(ref T[] A, long Size)
		{
			SetLength(ref A, (int)Size);
		}

		/// <summary>
		/// How arrays are let go of: cut to length 0 (when both flags are set) and set to null.
		/// </summary>
		public static bool DisposeArraysOnRelease = true;
		public static bool UseArrayResize = true;
		public static bool NullizeArraysOnRelease = true;

		public static void ReleaseArray<T>(ref T[] A)
		{
			A = null;
		}

		/// <summary>
		/// Lets go of A; with Zeroize the contents are zeroed first (others holding A see zeros).
		/// </summary>
		public static void ReleaseArray<T>(ref T[] A, bool Zeroize)
		{
			if (Zeroize && A != null)
				Array.Clear(A, 0, A.Length);
			ReleaseArray(ref A);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2)
		{
			ReleaseArray(ref A1);
			ReleaseArray(ref A2);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3)
		{
			ReleaseArrays(ref A1, ref A2);
			ReleaseArray(ref A3);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4)
		{
			ReleaseArrays(ref A1, ref A2, ref A3);
			ReleaseArray(ref A4);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5)
		{
			ReleaseArrays(ref A1, ref A2, ref A3, ref A4);
			ReleaseArray(ref A5);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6)
		{
			ReleaseArrays(ref A1, ref A2, ref A3, ref A4, ref A5);
			ReleaseArray(ref A6);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6, ref byte[] A7)
		{
			ReleaseArrays(ref A1, ref A2, ref A3, ref A4, ref A5, ref A6);
			ReleaseArray(ref A7);
		}

		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, ref byte[] A4, ref byte[] A5, ref byte[] A6, ref byte[] A7, ref byte[] A8)
		{
			ReleaseArrays(ref A1, ref A2, ref A3, ref A4, ref A5, ref A6, ref A7);
			ReleaseArray(ref A8);
		}

		public static void ReleaseString(ref string S)
		{
			S = null;
		}

		public static void ReleaseString(ref string S, bool Zeroize)
		{
			S = null;
		}



		public static byte[] CloneArray(byte[] A)
		{
			return A == null ? null : (byte[])A.Clone();
		}

		public static byte[] CloneArray(byte[] A, int StartIndex, int Count)
		{
			if (A == null || Count <= 0)
				return new byte[0];
			if (StartIndex + Count > A.Length)
				Count = A.Length - StartIndex;
			byte[] Result = new byte[Math.Max(Count, 0)];
			if (Count > 0)
				Buffer.BlockCopy(A, StartIndex, Result, 0, Count);
			return Result;
		}

		public static T[] CloneArray<T>(T[] A)
		{
			return A == null ? null : (T[])A.Clone();
		}

		public static byte[] CloneBuffer(byte[] A)
		{
			return CloneArray(A);
		}

		public static byte[] CloneBuffer(byte[] A, int StartIndex, int Count)
		{
			return CloneArray(A, StartIndex, Count);
		}

		public static byte[] Copy(byte[] A, int StartIndex, int Count)
		{
			return CloneArray(A, StartIndex, Count);
		}

		/// <summary>
		/// Pascal's Copy of a string: Count chars from the 1-based Index.
		/// </summary>
		public static string Copy(string S, int Index, int Count)
		{
			int L = S == null ? 0 : S.Length;
			if (Index < 1)
				Index = 1;
			if (Index > L || Count <= 0)
				return "";
			return S.Substring(Index - 1, Math.Min(Count, L - Index + 1));
		}

		public static byte[] SubArray(byte[] A, int StartIndex, int Count)
		{
			return CloneArray(A, StartIndex, Count);
		}

		/// <summary>
		/// Copies Count elements like Pascal's Move; overlapping ranges are safe.
		/// </summary>
		public static void Move(Array Src, int SrcIndex, Array Dest, int DestIndex, int Count)
		{
			if (Count > 0)
				Array.Copy(Src, SrcIndex, Dest, DestIndex, Count);
		}

		public static void SBMove(Array Src, int SrcIndex, Array Dest, int DestIndex, int Count)
		{
			Move(Src, SrcIndex, Dest, DestIndex, Count);
		}

		public static void FillChar(byte[] A, int Count, byte Value, int StartIndex)
		{
			if (A == null)
				return;
			for (int i = StartIndex; i < StartIndex + Count && i < A.Length; i++)
				A[i] = Value;
		}

		/// <summary>
		/// A new array of Size zero bytes.
		/// </summary>
		public static byte[] ZeroArray(int Size)
		{
			return new byte[Math.Max(Size, 0)];
		}

		public static byte[] SBConcatArrays(byte[] A1, byte[] A2)
		{
			return SBConcatMultipleArrays(new byte[][] { A1, A2 });
		}

		public static byte[] SBConcatArrays(byte[] A1, byte[] A2, byte[] A3)
		{
			return SBConcatMultipleArrays(new byte[][] { A1, A2, A3 });
		}

		public static byte[] SBConcatArrays(byte B1, byte[] A2)
		{
			return SBConcatMultipleArrays(new byte[][] { new byte[] { B1 }, A2 });
		}

		public static byte[] SBConcatArrays(byte[] A1, byte B2)
		{
			return SBConcatMultipleArrays(new byte[][] { A1, new byte[] { B2 } });
		}

		public static byte[] SBConcatArrays(byte B1, byte[] A2, byte[] A3)
		{
			return SBConcatMultipleArrays(new byte[][] { new byte[] { B1 }, A2, A3 });
		}

		public static byte[] SBConcatArrays(byte B1, byte B2, byte[] A3)
		{
			return SBConcatMultipleArrays(new byte[][] { new byte[] { B1, B2 }, A3 });
		}

		public static byte[] SBConcatMultipleArrays(byte[][] Arrays)
		{
			int Len = 0;
			foreach (byte[] A in Arrays)
				Len += A == null ? 0 : A.Length;
			byte[] Result = new byte[Len];
			int Pos = 0;
			foreach (byte[] A in Arrays)
			{
				if (A == null)
					continue;
				Buffer.BlockCopy(A, 0, Result, Pos, A.Length);
				Pos += A.Length;
			}
			return Result;
		}

		/// <summary>
		/// True when both arrays hold the same bytes (null and empty are equal).
		/// </summary>
		public static bool CompareContent(byte[] A, byte[] B)
		{
			int LA = A == null ? 0 : A.Length;
			int LB = B == null ? 0 : B.Length;
			if (LA != LB)
				return false;
			for (int i = 0; i < LA; i++)
				if (A[i] != B[i])
					return false;
			return true;
		}

		/// <summary>
		/// True when both strings hold the same characters (null and empty are equal).
		/// </summary>
		public static bool CompareContent(string A, string B)
		{
			return string.Equals(A ?? "", B ?? "", StringComparison.Ordinal);
		}

		public static bool CompareMem(byte[] A, byte[] B)
		{
			return CompareContent(A, B);
		}

		/// <summary>
		/// True when A from AIndex and B from BIndex hold the same bytes to their ends.
		/// </summary>
		public static bool CompareMem(byte[] A, int AIndex, byte[] B, int BIndex)
		{
			int LA = Length(A) - AIndex, LB = Length(B) - BIndex;
			return LA == LB && CompareMem(A, AIndex, B, BIndex, LA);
		}

		public static bool CompareMem(byte[] A, int AIndex, byte[] B, int BIndex, int Count)
		{
			if (Count <= 0)
				return true;
			if (A == null || B == null || AIndex < 0 || BIndex < 0 || AIndex + Count > A.Length || BIndex + Count > B.Length)
				return false;
			for (int i = 0; i < Count; i++)
				if (A[AIndex + i] != B[BIndex + i])
					return false;
			return true;
		}

		/// <summary>
		/// Orders two arrays byte by byte, a shorter prefix first: below 0, 0 or above 0.
		/// </summary>
		public static int CompareArrays(byte[] A, byte[] B)
		{
			int LA = A == null ? 0 : A.Length;
			int LB = B == null ? 0 : B.Length;
			for (int i = 0; i < Math.Min(LA, LB); i++)
				if (A[i] != B[i])
					return A[i] < B[i] ? -1 : 1;
			return LA.CompareTo(LB);
		}

		public static bool ArrayStartsWith(byte[] A, byte[] Prefix)
		{
			return CompareMem(A, 0, Prefix, 0, Prefix == null ? 0 : Prefix.Length);
		}

		public static int Length(byte[] A)
		{
			return A == null ? 0 : A.Length;
		}

		public static int Length(string S)
		{
			return S == null ? 0 : S.Length;
		}

		public static int GetLength(byte[] A)
		{
			return A == null ? 0 : A.Length;
		}

		public static int GetArrayLength(Array A)
		{
			return A == null ? 0 : A.Length;
		}

		public static int ConstLength(byte[] A)
		{
			return A == null ? 0 : A.Length;
		}

		public static int ConstLength(IntPtr[] A)
		{
			return A == null ? 0 : A.Length;
		}

		public static byte[] GetByteArrayFromByte(byte Value)
		{
			return new byte[] { Value };
		}

		#endregion

		#region Strings and bytes

		/// <summary>
		/// The bytes of S, one per char (the low byte).
		/// </summary>
		public static byte[] BytesOfString(string S)
		{
			if (S == null)
				return new byte[0];
			byte[] Result = new byte[S.Length];
			for (int i = 0; i < S.Length; i++)
				Result[i] = (byte)S[i];
			return Result;
		}

		/// <summary>
		/// The string of A's bytes, one char per byte.
		/// </summary>
		public static string StringOfBytes(byte[] A)
		{
			return A == null ? "" : StringOfBytes(A, 0, A.Length);
		}

		public static string StringOfBytes(byte[] A, int StartIndex, int Count)
		{
			if (A == null || Count <= 0)
				return "";
			StringBuilder SB = new StringBuilder(Count);
			for (int i = StartIndex; i < StartIndex + Count && i < A.Length; i++)
				SB.Append((char)A[i]);
			return SB.ToString();
		}

		public static int CompareStr(string S1, string S2)
		{
			return string.CompareOrdinal(S1 ?? "", S2 ?? "");
		}

		public static string LowerCase(string S)
		{
			return S == null ? "" : S.ToLowerInvariant();
		}

		public static string Trim(string S)
		{
			return S == null ? "" : S.Trim();
		}

		public static string IntToHex(long Value, int Digits)
		{
			return Value.ToString("X" + Digits.ToString());
		}

		/// <summary>
		/// Upper-case hex of the bytes, without separators.
		/// </summary>
		public static string BinaryToString(byte[] A)
		{
			return A == null ? "" : BinaryToString(A, 0, A.Length);
		}

		public static string BinaryToString(byte[] A, int StartIndex, int Count)
		{
			StringBuilder SB = new StringBuilder(Count * 2);
			for (int i = StartIndex; i < StartIndex + Count && A != null && i < A.Length; i++)
				SB.Append(A[i].ToString("X2"));
			return SB.ToString();
		}

		/// <summary>
		/// Hex text in pairs with Separator between them: "0A1B2C" gives "0A 1B 2C".
		/// </summary>
		public static string BeautifyBinaryString(string Str, char Separator)
		{
			StringBuilder SB = new StringBuilder(Str.Length * 3 / 2);
			for (int i = 0; i < Str.Length; i += 2)
			{
				if (i > 0)
					SB.Append(Separator);
				SB.Append(Str, i, Math.Min(2, Str.Length - i));
			}
			return SB.ToString();
		}

		/// <summary>
		/// Hex text into Buffer; when Buffer is too small, Size is set to the size needed and false
		/// comes back (false too when S isn't hex).
		/// </summary>
		public static bool StringToBinary(string S, ref byte[] Buffer, ref int Size)
		{
			byte[] R = StringToBinary(S);
			if (R.Length == 0 && (S ?? "").Trim().Length > 0)
				return false;
			if (Buffer == null || Buffer.Length < R.Length || Size < R.Length)
			{
				Size = R.Length;
				return false;
			}
			System.Buffer.BlockCopy(R, 0, Buffer, 0, R.Length);
			Size = R.Length;
			return true;
		}

		/// <summary>
		/// Parses hex digits (spaces allowed between bytes) into bytes; returns an empty array when S
		/// isn't hex.
		/// </summary>
		public static byte[] StringToBinary(string S)
		{
			string H = (S ?? "").Replace(" ", "");
			if (H.Length % 2 != 0)
				return new byte[0];
			byte[] Result = new byte[H.Length / 2];
			for (int i = 0; i < Result.Length; i++)
				if (!byte.TryParse(H.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out Result[i]))
					return new byte[0];
			return Result;
		}

		#endregion

		#region Byte order and digests

		/// <summary>
		/// The four bytes of Value, most significant first.
		/// </summary>
		public static byte[] GetBytes32(uint Value)
		{
			return new byte[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
		}

		/// <summary>
		/// Writes Value most significant byte first into Buffer at Offset.
		/// </summary>
		public static void GetBytes64(long Value, ref byte[] Buffer, int Offset)
		{
			if (Buffer == null || Buffer.Length < Offset + 8)
				Array.Resize(ref Buffer, Offset + 8);
			for (int i = 7; i >= 0; i--)
			{
				Buffer[Offset + i] = (byte)Value;
				Value >>= 8;
			}
		}

		public static uint SwapUInt32(uint Value)
		{
			return (Value >> 24) | ((Value >> 8) & 0xFF00) | ((Value << 8) & 0xFF0000) | (Value << 24);
		}

		public static int SwapInt32(int Value)
		{
			return (int)SwapUInt32((uint)Value);
		}

		/// <summary>
		/// Reads a big-endian 32-bit value from Buffer at Offset.
		/// </summary>
		public static uint SwapUInt32(byte[] Buffer, int Offset)
		{
			return GetDWordBEFromByteArray(Buffer, Offset);
		}

		/// <summary>
		/// Writes Value big-endian into Buffer at Offset and moves Offset past it.
		/// </summary>
		public static void SwapUInt32(uint Value, ref byte[] Buffer, ref int Offset)
		{
			if (Buffer == null || Buffer.Length < Offset + 4)
				Array.Resize(ref Buffer, Offset + 4);
			GetByteArrayFromDWordBE(Value, Buffer, Offset);
			Offset += 4;
		}

		public static void SwapUInt32(uint Value, ref byte[] Buffer)
		{
			int Offset = 0;
			SwapUInt32(Value, ref Buffer, ref Offset);
		}

		public static ushort GetWordBEFromByteArray(byte[] Buffer, int Offset)
		{
			return (ushort)((Buffer[Offset] << 8) | Buffer[Offset + 1]);
		}

		public static uint GetDWordBEFromByteArray(byte[] Buffer, int Offset)
		{
			return ((uint)Buffer[Offset] << 24) | ((uint)Buffer[Offset + 1] << 16) | ((uint)Buffer[Offset + 2] << 8) | Buffer[Offset + 3];
		}

		public static byte[] GetByteArrayFromWordBE(ushort Value)
		{
			return new byte[] { (byte)(Value >> 8), (byte)Value };
		}

		public static void GetByteArrayFromWordBE(ushort Value, byte[] Buffer, int Offset)
		{
			Buffer[Offset] = (byte)(Value >> 8);
			Buffer[Offset + 1] = (byte)Value;
		}

		public static byte[] GetByteArrayFromDWordBE(uint Value)
		{
			return GetBytes32(Value);
		}

		public static void GetByteArrayFromDWordBE(uint Value, byte[] Buffer, int Offset)
		{
			Buffer[Offset] = (byte)(Value >> 24);
			Buffer[Offset + 1] = (byte)(Value >> 16);
			Buffer[Offset + 2] = (byte)(Value >> 8);
			Buffer[Offset + 3] = (byte)Value;
		}

		/// <summary>
		/// The bytes of Value, least significant first.
		/// </summary>
		public static byte[] GetByteArrayFromWord(ushort Value)
		{
			return new byte[] { (byte)Value, (byte)(Value >> 8) };
		}

		public static byte[] GetByteArrayFromDWord(uint Value)
		{
			return new byte[] { (byte)Value, (byte)(Value >> 8), (byte)(Value >> 16), (byte)(Value >> 24) };
		}

		/// <summary>
		/// The bytes in reverse order (a little-endian integer as big-endian, or back).
		/// </summary>
		public static byte[] RotateInteger(byte[] Value)
		{
			byte[] Result = CloneArray(Value) ?? new byte[0];
			Array.Reverse(Result);
			return Result;
		}

		/// <summary>
		/// The shortest big-endian bytes of a non-negative integer (one zero byte for 0).
		/// </summary>
		public static byte[] SwapSomeInt(int Value)
		{
			byte[] B = GetBytes32((uint)Value);
			int i = 0;
			while (i < 3 && B[i] == 0)
				i++;
			return CloneArray(B, i, 4 - i);
		}

		public static byte[] TrimLeadingZeros(byte[] Value)
		{
			int i = 0;
			while (Value != null && i < Value.Length && Value[i] == 0)
				i++;
			return CloneArray(Value, i, Length(Value) - i);
		}

		public static byte[] TrimTrailingZeros(byte[] Value)
		{
			int L = Length(Value);
			while (L > 0 && Value[L - 1] == 0)
				L--;
			return CloneArray(Value, 0, L);
		}

		/// <summary>
		/// An integer parameter without its leading zero bytes.
		/// </summary>
		public static byte[] TrimParam(byte[] Value)
		{
			return TrimLeadingZeros(Value);
		}

		/// <summary>
		/// Value with Count bytes of Fill put in front.
		/// </summary>
		public static byte[] PrefixByteArray(byte[] Value, int Count, byte Fill)
		{
			byte[] Prefix = new byte[Math.Max(Count, 0)];
			for (int i = 0; i < Prefix.Length; i++)
				Prefix[i] = Fill;
			return SBConcatArrays(Prefix, Value);
		}

		/// <summary>
		/// The number of significant bits of the big-endian integer in Count bytes from Start.
		/// </summary>
		public static int BufferBitCount(byte[] Buffer, int Start, int Count)
		{
			int i = Start;
			while (i < Start + Count && Buffer[i] == 0)
				i++;
			if (i == Start + Count)
				return 0;
			int Bits = (Start + Count - i - 1) * 8;
			for (int B = Buffer[i]; B != 0; B >>= 1)
				Bits++;
			return Bits;
		}

		public static byte[] SBConcatBuffers(byte[] A1, byte[] A2)
		{
			return SBConcatArrays(A1, A2);
		}

		public static int CompareBuffers(byte[] A, byte[] B)
		{
			return CompareArrays(A, B);
		}

		public static int CompareArr(byte[] A, byte[] B)
		{
			return CompareArrays(A, B);
		}

		public static void ZeroMemory(Array Buffer, int Offset, int Count)
		{
			if (Buffer != null && Count > 0)
				Array.Clear(Buffer, Offset, Count);
		}

		/// <summary>
		/// Swaps the byte order of each 32-bit word of Buffer in place.
		/// </summary>
		public static void SwapBigEndianDWords(ref byte[] Buffer)
		{
			for (int i = 0; Buffer != null && i + 4 <= Buffer.Length; i += 4)
				Array.Reverse(Buffer, i, 4);
		}

		public static void SwapBigEndianWords(ref byte[] Buffer)
		{
			for (int i = 0; Buffer != null && i + 2 <= Buffer.Length; i += 2)
				Array.Reverse(Buffer, i, 2);
		}


		public static void ByteArrayToDigest128(byte[] Buffer, int Offset, ref TMessageDigest128 Digest)
		{
			Digest = ByteArrayToDigest128(CloneArray(Buffer, Offset, 16));
		}

		#endregion

		#region DSA signatures

		/// <summary>
		/// DER SEQUENCE { INTEGER R, INTEGER S } of the big-endian values. When Blob is shorter than
		/// the encoding, BlobSize is set to the size needed and false comes back.
		/// </summary>
		public static bool EncodeDSASignature(byte[] R, byte[] S, ref byte[] Blob, ref int BlobSize)
		{
			byte[] Body = SBConcatArrays(DERInteger(R), DERInteger(S));
			byte[] Result = SBConcatArrays(DERHeader(0x30, Body.Length), Body);
			if (Blob == null || Blob.Length < Result.Length || BlobSize < Result.Length)
			{
				BlobSize = Result.Length;
				return false;
			}
			Buffer.BlockCopy(Result, 0, Blob, 0, Result.Length);
			BlobSize = Result.Length;
			return true;
		}

		/// <summary>
		/// Reads R and S (big-endian, without sign bytes) from a DER DSA signature; false when Blob
		/// isn't one.
		/// </summary>
		public static bool DecodeDSASignature(byte[] Blob, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			int P = 0;
			int L;
			if (!DERRead(Blob, ref P, 0x30, out L) || P + L != Blob.Length)
				return false;
			int LR, LS;
			if (!DERRead(Blob, ref P, 0x02, out LR))
				return false;
			R = TrimLeadingZeros(CloneArray(Blob, P, LR));
			P += LR;
			if (!DERRead(Blob, ref P, 0x02, out LS))
				return false;
			S = TrimLeadingZeros(CloneArray(Blob, P, LS));
			RSize = R.Length;
			SSize = S.Length;
			return P + LS == Blob.Length;
		}

		static byte[] DERHeader(byte Tag, int Length)
		{
			if (Length < 0x80)
				return new byte[] { Tag, (byte)Length };
			byte[] L = SwapSomeInt(Length);
			return SBConcatArrays(new byte[] { Tag, (byte)(0x80 | L.Length) }, L);
		}

		static byte[] DERInteger(byte[] Value)
		{
			byte[] V = TrimLeadingZeros(Value);
			if (V.Length == 0 || (V[0] & 0x80) != 0)
				V = SBConcatArrays(new byte[] { 0 }, V);
			return SBConcatArrays(DERHeader(0x02, V.Length), V);
		}

		static bool DERRead(byte[] Blob, ref int P, byte Tag, out int Length)
		{
			Length = 0;
			if (Blob == null || P + 2 > Blob.Length || Blob[P] != Tag)
				return false;
			int L = Blob[P + 1];
			P += 2;
			if ((L & 0x80) != 0)
			{
				int N = L & 0x7F;
				if (N == 0 || N > 4 || P + N > Blob.Length)
					return false;
				L = 0;
				for (int i = 0; i < N; i++)
					L = (L << 8) | Blob[P++];
			}
			if (L < 0 || P + L > Blob.Length)
				return false;
			Length = L;
			return true;
		}

		#endregion

		#region Text encodings

		/// <summary>
		/// An AnsiString is held as its bytes, in the system's ANSI code page.
		/// </summary>
		public static byte[] AnsiStringOfString(string S)
		{
			return System.Text.Encoding.Default.GetBytes(S ?? "");
		}

		public static string StringOfAnsiString(byte[] S)
		{
			return S == null ? "" : System.Text.Encoding.Default.GetString(S);
		}

		public static byte[] BytesOf(string S)
		{
			return BytesOfString(S);
		}

		/// <summary>
		/// The bytes of an AnsiString (a copy).
		/// </summary>
		public static byte[] BytesOf(byte[] S)
		{
			return CloneArray(S) ?? new byte[0];
		}

		/// <summary>
		/// UTF-16LE bytes of S, and back.
		/// </summary>
		public static byte[] WideBytesOf(string S)
		{
			return System.Text.Encoding.Unicode.GetBytes(S ?? "");
		}

		public static string WideStringOf(byte[] A)
		{
			return A == null ? "" : System.Text.Encoding.Unicode.GetString(A);
		}

		/// <summary>
		/// Turns a Pascal format ("%s", "%d", "%x", "%%") into a .NET one ("{0}", ...).
		/// </summary>
		public static string UnifyFormatString(string Format)
		{
			StringBuilder SB = new StringBuilder();
			int N = 0;
			string F = Format ?? "";
			for (int i = 0; i < F.Length; i++)
			{
				char C = F[i];
				if (C == '{' || C == '}')
					SB.Append(C).Append(C);
				else if (C == '%' && i + 1 < F.Length)
				{
					char K = F[++i];
					if (K == '%')
						SB.Append('%');
					else if (K == 'x' || K == 'X')
						SB.Append('{').Append(N++).Append(':').Append(K).Append('}');
					else
						SB.Append('{').Append(N++).Append('}');
				}
				else
					SB.Append(C);
			}
			return SB.ToString();
		}

		/// <summary>
		/// Pascal's Pos: the 1-based place of SubS in S, 0 when absent.
		/// </summary>
		public static int Pos(string SubS, string S)
		{
			return (S ?? "").IndexOf(SubS ?? "", StringComparison.Ordinal) + 1;
		}

		public static int GetStrLen(string S)
		{
			return Length(S);
		}

		public static int GetLengthInt(byte[] A)
		{
			return Length(A);
		}

		public static int GetLengthInt(string S)
		{
			return Length(S);
		}

		#endregion

		#region Lists and streams

		/// <summary>
		/// Grows the list with nulls or cuts it to Count items.
		/// </summary>
		public static void SetArrayListSize(System.Collections.ArrayList List, int Count)
		{
			if (List.Count > Count)
				List.RemoveRange(Count, List.Count - Count);
			while (List.Count < Count)
				List.Add(null);
		}

		public static byte[] GetMemoryStreamBuffer(MemoryStream Stream)
		{
			return Stream.GetBuffer();
		}

		static readonly System.Collections.Generic.List<object> G_GlobalObjects = new System.Collections.Generic.List<object>();

		/// <summary>
		/// Keeps a unit-level object (a factory, a default provider) for the life of the process
		/// and disposes it when the process ends.
		/// </summary>
		public static void RegisterGlobalObject(object Obj)
		{
			lock (G_GlobalObjects)
			{
				if (G_GlobalObjects.Count == 0)
					AppDomain.CurrentDomain.ProcessExit += (Sender, Args) => ReleaseGlobalObjects();
				G_GlobalObjects.Add(Obj);
			}
		}

		static void ReleaseGlobalObjects()
		{
			lock (G_GlobalObjects)
			{
				for (int i = G_GlobalObjects.Count - 1; i >= 0; i--)
				{
					IDisposable D = G_GlobalObjects[i] as IDisposable;
					if (D != null)
						D.Dispose();
				}
				G_GlobalObjects.Clear();
			}
		}

		#endregion

		#region Numbers and ticks

		public static int Min(int A, int B)
		{
			return A < B ? A : B;
		}

		public static long Min(long A, long B)
		{
			return A < B ? A : B;
		}

		public static int Max(int A, int B)
		{
			return A > B ? A : B;
		}

		public static long Max(long A, long B)
		{
			return A > B ? A : B;
		}

		/// <summary>
		/// Milliseconds since the system started, wrapping as a 32-bit count.
		/// </summary>
		public static uint GetTickCount()
		{
			return (uint)Environment.TickCount;
		}

		/// <summary>
		/// Milliseconds from Previous to Current, across a wrap of the tick count.
		/// </summary>
		public static uint TickDiff(uint Previous, uint Current)
		{
			return unchecked(Current - Previous);
		}

		#endregion
	}
}
