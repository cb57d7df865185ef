using System;
using System.IO;

using SBMIMEStream;

namespace SBMIMEEnc
{
	/// <summary>
	/// The "base64" transfer encoding (RFC 2045): reading decodes the base64 text of the underlying
	/// stream (at most StreamLen characters of it, all for -1), skipping line breaks and other
	/// characters outside the alphabet, up to the end or the padding.
	/// </summary>
	public class TElBase64Stream : TEl8BitStream
	{
		int FBits, FBitCount;
		bool FEnded;

		public TElBase64Stream(Stream Stream, int StreamLen = -1, int SplitOnLen = 0) : base(Stream, StreamLen, SplitOnLen)
		{
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			int N = 0;
			byte[] One = new byte[1];
			while (N < Count && !FEnded && base.Read(One, 0, 1) == 1)
			{
				char C = (char)One[0];
				int V = C >= 'A' && C <= 'Z' ? C - 'A' : C >= 'a' && C <= 'z' ? C - 'a' + 26 : C >= '0' && C <= '9' ? C - '0' + 52 : C == '+' ? 62 : C == '/' ? 63 : -1;
				FEnded = C == '=';
				if (V < 0)
					continue;
				FBits = (FBits << 6) | V;
				FBitCount += 6;
				if (FBitCount >= 8)
				{
					FBitCount -= 8;
					Buffer[Offset + N++] = (byte)(FBits >> FBitCount);
					FBits &= (1 << FBitCount) - 1;
				}
			}
			return N;
		}
	}
}
