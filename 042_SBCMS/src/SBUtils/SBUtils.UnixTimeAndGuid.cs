using System;

namespace SBUtils
{
	public static partial class __Global
	{
		/// <summary>The status code of an operation that succeeded.</summary>
		public const int ERROR_SUCCESS = 0;

		static readonly DateTime G_UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

		public static DateTime UnixTimeToDateTime(long UnixTime)
		{
			return G_UnixEpoch.AddSeconds(UnixTime);
		}

		public static long DateTimeToUnixTime(DateTime Value)
		{
			return (long)Math.Floor((Value - G_UnixEpoch).TotalSeconds);
		}

		public static DateTime DateTimeNow()
		{
			return DateTime.Now;
		}

		public static DateTime DateTimeUtcNow()
		{
			return DateTime.UtcNow;
		}

		/// <summary>A new GUID in its braced text form, "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}".</summary>
		public static string GenerateGUID()
		{
			return Guid.NewGuid().ToString("B").ToUpperInvariant();
		}

		public static void ReleaseString(ref byte[] S)
		{
			S = null;
		}

		/// <summary>An ANSI string held as bytes is its bytes.</summary>
		public static byte[] BytesOfAnsiString(byte[] S)
		{
			return S;
		}

		/// <summary>The bytes as an ANSI string, which is held as bytes: the bytes themselves.</summary>
		public static byte[] AnsiStringOfBytes(byte[] A)
		{
			return A;
		}
	}
}
