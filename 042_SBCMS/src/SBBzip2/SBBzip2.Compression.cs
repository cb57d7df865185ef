using System;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

namespace SBBzip2
{
	/// <summary>
	/// bzip2 compression and decompression over a context record, fed block by block, with
	/// SharpZipLib's bzip2 streams underneath. Compressed output leaves as each block is complete;
	/// decompression reads the input once it has all arrived, at FinalizeDecompression.
	/// </summary>
	public static partial class __Global
	{
		internal class TBzip2Engine
		{
			public MemoryStream Buffer = new MemoryStream();
			public BZip2OutputStream Compressor;
			public int Sent;
		}

		static TBzip2Engine Engine(ref TBzip2Context Ctx)
		{
			TBzip2Engine E = Ctx.strm.Engine as TBzip2Engine;
			if (E == null)
				throw new InvalidOperationException("Compression context is not initialized");
			return E;
		}

		/// <summary>BlockSize100k 1..9 sets the block size; Verbosity and WorkFactor are accepted as the format allows.</summary>
		public static void InitializeCompression(ref TBzip2Context Ctx, int BlockSize100k, int Verbosity, int WorkFactor)
		{
			TBzip2Engine E = new TBzip2Engine();
			E.Compressor = new BZip2OutputStream(E.Buffer, Math.Max(1, Math.Min(9, BlockSize100k)));
			E.Compressor.IsStreamOwner = false;
			Ctx.strm.Engine = E;
			Ctx.strm.total_in_lo32 = 0;
			Ctx.strm.total_out_lo32 = 0;
		}

		static void Emit(ref TBzip2Context Ctx, TBzip2Engine E, TSBBzip2OutputFunc OutputFunc, object Param)
		{
			int Avail = (int)E.Buffer.Length - E.Sent;
			if (Avail <= 0)
				return;
			byte[] Data = E.Buffer.GetBuffer();
			int Start = E.Sent;
			E.Sent += Avail;
			Ctx.strm.total_out_lo32 += (uint)Avail;
			if (OutputFunc != null)
				OutputFunc(Data, Start, Avail, Param);
		}

		public static void Compress(ref TBzip2Context Ctx, byte[] Buffer, int StartIndex, uint Size, TSBBzip2OutputFunc OutputFunc, object Param)
		{
			TBzip2Engine E = Engine(ref Ctx);
			E.Compressor.Write(Buffer, StartIndex, (int)Size);
			Ctx.strm.total_in_lo32 += Size;
			Emit(ref Ctx, E, OutputFunc, Param);
		}

		public static void FinalizeCompression(ref TBzip2Context Ctx, TSBBzip2OutputFunc OutputFunc, object Param)
		{
			TBzip2Engine E = Engine(ref Ctx);
			E.Compressor.Close();
			Emit(ref Ctx, E, OutputFunc, Param);
			Ctx.strm.Engine = null;
		}

		public static void InitializeDecompression(ref TBzip2Context Ctx, int Verbosity, bool Small)
		{
			Ctx.strm.Engine = new TBzip2Engine();
			Ctx.strm.total_in_lo32 = 0;
			Ctx.strm.total_out_lo32 = 0;
		}

		public static void Decompress(ref TBzip2Context Ctx, byte[] Buffer, int StartIndex, uint Size, TSBBzip2OutputFunc OutputFunc, object Param)
		{
			TBzip2Engine E = Engine(ref Ctx);
			E.Buffer.Write(Buffer, StartIndex, (int)Size);
			Ctx.strm.total_in_lo32 += Size;
		}

		/// <summary>Decodes the collected input and passes the output to OutputFunc in blocks.</summary>
		public static void FinalizeDecompression(ref TBzip2Context Ctx, TSBBzip2OutputFunc OutputFunc, object Param)
		{
			TBzip2Engine E = Engine(ref Ctx);
			Ctx.strm.Engine = null;
			E.Buffer.Position = 0;
			byte[] Out = new byte[65536];
			try
			{
				using (BZip2InputStream In = new BZip2InputStream(E.Buffer))
				{
					int N;
					while ((N = In.Read(Out, 0, Out.Length)) > 0)
					{
						Ctx.strm.total_out_lo32 += (uint)N;
						if (OutputFunc != null && !OutputFunc(Out, 0, N, Param))
							break;
					}
				}
			}
			catch (ICSharpCode.SharpZipLib.SharpZipBaseException Ex)
			{
				throw new InvalidDataException("Corrupted bzip2 data: " + Ex.Message, Ex);
			}
		}
	}
}
