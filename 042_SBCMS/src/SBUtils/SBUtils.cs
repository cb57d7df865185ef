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
		public static void FreeAndNil(ref object Obj)
		{
			object O = Obj;
			Obj = null;
			IDisposable D = O as IDisposable;
			if (D != null)
				D.Dispose();
		}

		/// <summary>
		/// Returns true when the exception is one the caller may swallow; false means re-raise.
		/// Only the library's own errors are swallowed.
		/// </summary>
		public static bool DefaultExceptionHandler(Exception E)
		{
			return E is ESecureBlackboxError;
		}

		#endregion

		#region Byte arrays

		public static byte[] EmptyArray()
		{
			return new byte[0];
		}

		public static byte[] EmptyBuffer()
		{
			return new byte[0];
		}

		public const string EmptyString = "";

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

		public static void SetLength<T>(ref T[] A, long Size)
		{
			SetLength(ref A, (int)Size);
		}

		public static void ReleaseArray<T>(ref T[] A)
		{
			if (A != null && A.Length > 0)
				Array.Clear(A, 0, A.Length);
			A = null;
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

		public static void ReleaseString(ref string S)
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

		public static void ZeroArray(byte[] A)
		{
			if (A != null)
				Array.Clear(A, 0, A.Length);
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

		public static bool CompareMem(byte[] A, byte[] B)
		{
			return CompareContent(A, B);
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

		public static byte[] StrToUTF8(string S)
		{
			return S == null ? new byte[0] : Encoding.UTF8.GetBytes(S);
		}

		public static string UTF8ToStr(byte[] A)
		{
			return A == null ? "" : Encoding.UTF8.GetString(A);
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

		public static string IntToStr(long Value)
		{
			return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string IntToHex(long Value, int Digits)
		{
			return Value.ToString("X" + Digits.ToString());
		}

		public static int StrToInt(string S)
		{
			return int.Parse(S.Trim(), System.Globalization.CultureInfo.InvariantCulture);
		}

		public static int StrToIntDef(string S, int Default)
		{
			int Result;
			if (S != null && int.TryParse(S.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out Result))
				return Result;
			return Default;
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

		public static bool StringIsEmpty(string S)
		{
			return string.IsNullOrEmpty(S);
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
