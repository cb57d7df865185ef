using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	public static partial class __Global
	{
		/// <summary>
		/// Pascal's Move between arrays of other element types: Count bytes, as they lie in
		/// memory (a DES schedule copied into words).
		/// </summary>
		public static void Move(byte[,] Src, int SrcIndex, uint[] Dest, int DestIndex, int Count)
		{
			if (Count > 0)
				Buffer.BlockCopy(Src, SrcIndex, Dest, DestIndex, Count);
		}

		/// <summary>
		/// The bytes of a sequential structure as they lie in memory (digests, packed records).
		/// </summary>
		public static byte[] StructureToByteArray(object Structure)
		{
			int Size = Marshal.SizeOf(Structure);
			byte[] Result = new byte[Size];
			IntPtr P = Marshal.AllocHGlobal(Size);
			try
			{
				Marshal.StructureToPtr(Structure, P, false);
				Marshal.Copy(P, Result, 0, Size);
			}
			finally
			{
				Marshal.FreeHGlobal(P);
			}
			return Result;
		}

		/// <summary>
		/// Fills a sequential structure from the first bytes of Buffer (missing bytes stay zero).
		/// </summary>
		public static T ByteArrayToStructure<T>(byte[] Buffer) where T : struct
		{
			int Size = Marshal.SizeOf(typeof(T));
			byte[] Bytes = new byte[Size];
			if (Buffer != null)
				Array.Copy(Buffer, 0, Bytes, 0, Math.Min(Size, Buffer.Length));
			IntPtr P = Marshal.AllocHGlobal(Size);
			try
			{
				Marshal.Copy(Bytes, 0, P, Size);
				return (T)Marshal.PtrToStructure(P, typeof(T));
			}
			finally
			{
				Marshal.FreeHGlobal(P);
			}
		}

		public static byte[] DigestToBinary128(TMessageDigest128 Digest)
		{
			return StructureToByteArray(Digest);
		}

		public static byte[] DigestToBinary160(TMessageDigest160 Digest)
		{
			return StructureToByteArray(Digest);
		}

		public static byte[] DigestToByteArray128(TMessageDigest128 Digest)
		{
			return StructureToByteArray(Digest);
		}

		public static byte[] DigestToByteArray160(TMessageDigest160 Digest)
		{
			return StructureToByteArray(Digest);
		}

		public static TMessageDigest128 ByteArrayToDigest128(byte[] Buffer)
		{
			return ByteArrayToStructure<TMessageDigest128>(Buffer);
		}

		public static void BinaryToDigest(byte[] Buffer, ref TMessageDigest160 Digest)
		{
			Digest = ByteArrayToStructure<TMessageDigest160>(Buffer);
		}

		public static bool CompareMD128(TMessageDigest128 M1, TMessageDigest128 M2)
		{
			return M1.Equals(M2);
		}

		public static bool CompareMD160(TMessageDigest160 M1, TMessageDigest160 M2)
		{
			return M1.Equals(M2);
		}

		/// <summary>
		/// The digest as hexadecimal text, in lower case when LowerCase is set.
		/// </summary>
		public static string DigestToStr128(TMessageDigest128 Digest, bool LowerCase)
		{
			string Result = BitConverter.ToString(DigestToBinary128(Digest)).Replace("-", "");
			return LowerCase ? Result.ToLowerInvariant() : Result;
		}

		/// <summary>
		/// The text form of an IP address given as its octets (4 for IPv4, 16 for IPv6); an
		/// address followed by its mask (8 or 32 octets, as name constraints hold it) is written
		/// "address/mask".
		/// </summary>
		public static string OctetsToIPAddress(byte[] Octets)
		{
			int L = Octets != null ? Octets.Length : 0;
			if ((L == 8) || (L == 32))
				return new System.Net.IPAddress(CloneArray(Octets, 0, L / 2)).ToString() + "/" + new System.Net.IPAddress(CloneArray(Octets, L / 2, L / 2)).ToString();
			if ((L == 4) || (L == 16))
				return new System.Net.IPAddress(Octets).ToString();
			return "";
		}

		/// <summary>
		/// The octets of an IP address in text form ("address" or "address/mask"); empty when
		/// the text is no address.
		/// </summary>
		public static byte[] IPAddressToOctets(string Address)
		{
			System.Net.IPAddress A, M;
			string[] Parts = (Address ?? "").Split('/');
			if (!System.Net.IPAddress.TryParse(Parts[0], out A))
				return EmptyBuffer;
			if ((Parts.Length == 2) && System.Net.IPAddress.TryParse(Parts[1], out M))
				return SBConcatArrays(A.GetAddressBytes(), M.GetAddressBytes());
			return A.GetAddressBytes();
		}
	}
}
