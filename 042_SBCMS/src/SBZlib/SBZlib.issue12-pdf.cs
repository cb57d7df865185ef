using System;
using System.IO;
using System.IO.Compression;
using SBZCommonUnit;

namespace SBZlib
{
	public static partial class __Global
	{
		/// <summary>
		/// Starts an inflate run; ZlibFormat tells that the data has the zlib header and check
		/// value around the deflate data (RFC 1950), else it is raw deflate data (RFC 1951).
		/// </summary>
		public static void InitializeDecompressionEx(ref TZlibContext Context, bool ZlibFormat)
		{
			Context.strm = new TZStreamRec();
			Context.strm.Input = new MemoryStream();
			Context.strm.ZlibFormat = ZlibFormat;
		}

		/// <summary>
		/// Adds Size bytes of compressed input and hands the output they complete to OutputFunc.
		/// </summary>
		public static void DecompressEx(ref TZlibContext Context, byte[] Buffer, uint Size, TSBZLibOutputFunc OutputFunc, object Param)
		{
			TZStreamRec s = Context.strm;
			s.Input.Write(Buffer, 0, (int)Size);
			int Skip = s.ZlibFormat ? 2 : 0;
			if (s.Input.Length <= Skip)
				return;
			byte[] Data = s.Input.GetBuffer();
			if (s.ZlibFormat && ((Data[0] & 0x0F) != 8 || ((Data[0] << 8) | Data[1]) % 31 != 0))
				throw new InvalidDataException("Invalid zlib header");
			// inflating again from the start yields the output the input now completes
			MemoryStream Output = new MemoryStream();
			using (DeflateStream ds = new DeflateStream(new MemoryStream(Data, Skip, (int)s.Input.Length - Skip), CompressionMode.Decompress))
			{
				byte[] Chunk = new byte[65536];
				int n;
				try
				{
					while ((n = ds.Read(Chunk, 0, Chunk.Length)) > 0)
						Output.Write(Chunk, 0, n);
				}
				catch (Exception)
				{
					// a truncated input fails at its end; what came before stands
					if (Output.Length <= s.Emitted)
						throw;
				}
			}
			if (Output.Length > s.Emitted)
			{
				int Count = (int)(Output.Length - s.Emitted);
				byte[] Part = new byte[Count];
				Array.Copy(Output.GetBuffer(), s.Emitted, Part, 0, Count);
				s.Emitted = Output.Length;
				OutputFunc(Part, Count, Param);
			}
		}

		public static void FinalizeDecompressionEx(ref TZlibContext Context)
		{
			Context.strm = null;
		}
	}
}
