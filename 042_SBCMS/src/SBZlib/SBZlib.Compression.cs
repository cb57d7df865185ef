using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace SBZlib
{
	/// <summary>
	/// Deflate compression and decompression over a context record, fed block by block. The
	/// engine underneath is SharpZipLib's deflater and inflater; Deflate64 (window bits 16) is
	/// decoded by SharpCompress once all input is in. The *Ex forms work on raw deflate data
	/// unless UseZLibHeader asks for the zlib wrapper.
	/// </summary>
	public static partial class __Global
	{
		/// <summary>The working state kept in TZlibContext.strm.Engine.</summary>
		internal class TZlibEngine
		{
			public Deflater Deflater;
			public Inflater Inflater;
			public MemoryStream Deflate64Input;
			public TSBZLibOutputFunc Output;
			public object Param;
			public byte[] Buffer = new byte[65536];
		}

		static TZlibEngine Engine(ref TZlibContext Ctx)
		{
			TZlibEngine E = Ctx.strm.Engine as TZlibEngine;
			if (E == null)
				throw new InvalidOperationException("Compression context is not initialized");
			return E;
		}

		/// <summary>Level 0..9; WindowBits 15 is deflate, 16 Deflate64 (which can only be read).</summary>
		public static void InitializeCompressionEx(ref TZlibContext Ctx, int Level, int WindowBits = 15)
		{
			if (WindowBits > 15)
				throw new NotSupportedException("Deflate64 compression is not supported");
			TZlibEngine E = new TZlibEngine();
			E.Deflater = new Deflater(Math.Max(0, Math.Min(9, Level)), true);
			Ctx.strm.Engine = E;
			Ctx.strm.total_in = 0;
			Ctx.strm.total_out = 0;
		}

		static void Drain(TZlibEngine E, ref byte[] OutBuffer, ref uint OutSize)
		{
			MemoryStream MS = new MemoryStream();
			while (true)
			{
				int N = E.Deflater.Deflate(E.Buffer, 0, E.Buffer.Length);
				if (N <= 0)
					break;
				MS.Write(E.Buffer, 0, N);
			}
			OutBuffer = MS.ToArray();
			OutSize = (uint)OutBuffer.Length;
		}

		/// <summary>
		/// Compresses Size bytes of InBuffer; OutBuffer receives what the deflater produced so far
		/// (Flush forces out everything taken).
		/// </summary>
		public static void CompressEx(ref TZlibContext Ctx, byte[] InBuffer, uint Size, ref byte[] OutBuffer, ref uint OutSize, bool Flush)
		{
			TZlibEngine E = Engine(ref Ctx);
			if (Size > 0)
				E.Deflater.SetInput(InBuffer, 0, (int)Size);
			if (Flush)
				E.Deflater.Flush();
			Drain(E, ref OutBuffer, ref OutSize);
			Ctx.strm.total_in += (int)Size;
			Ctx.strm.total_out += (int)OutSize;
		}

		/// <summary>Ends the stream and hands back its last bytes.</summary>
		public static void FinalizeCompressionEx(ref TZlibContext Ctx, ref byte[] OutBuffer, ref uint OutSize)
		{
			TZlibEngine E = Engine(ref Ctx);
			E.Deflater.Finish();
			MemoryStream MS = new MemoryStream();
			while (!E.Deflater.IsFinished)
			{
				int N = E.Deflater.Deflate(E.Buffer, 0, E.Buffer.Length);
				MS.Write(E.Buffer, 0, N);
			}
			OutBuffer = MS.ToArray();
			OutSize = (uint)OutBuffer.Length;
			Ctx.strm.total_out += (int)OutSize;
			Ctx.strm.Engine = null;
		}

		public static void InitializeDecompressionEx(ref TZlibContext Ctx, bool UseZLibHeader)
		{
			TZlibEngine E = new TZlibEngine();
			E.Inflater = new Inflater(!UseZLibHeader);
			Ctx.strm.Engine = E;
			Ctx.strm.total_in = 0;
			Ctx.strm.total_out = 0;
		}

		public static void InitializeDecompressionEx(ref TZlibContext Ctx)
		{
			InitializeDecompressionEx(ref Ctx, false);
		}

		/// <summary>Deflate64 (ZIP method 9): the data is decoded when the context is finalized.</summary>
		public static void InitializeDecompressionEx64(ref TZlibContext Ctx, bool UseZLibHeader)
		{
			TZlibEngine E = new TZlibEngine();
			E.Deflate64Input = new MemoryStream();
			Ctx.strm.Engine = E;
			Ctx.strm.total_in = 0;
			Ctx.strm.total_out = 0;
		}

		/// <summary>
		/// Decompresses Size bytes of InBuffer and passes the output to OutputFunc in blocks; data
		/// past the end of the deflate stream is ignored. A false from OutputFunc stops the output.
		/// </summary>
		public static void DecompressEx(ref TZlibContext Ctx, byte[] InBuffer, uint Size, TSBZLibOutputFunc OutputFunc, object Param)
		{
			TZlibEngine E = Engine(ref Ctx);
			E.Output = OutputFunc;
			E.Param = Param;
			Ctx.strm.total_in += (int)Size;
			if (E.Deflate64Input != null)
			{
				E.Deflate64Input.Write(InBuffer, 0, (int)Size);
				return;
			}
			if (E.Inflater.IsFinished || Size == 0)
				return;
			E.Inflater.SetInput(InBuffer, 0, (int)Size);
			try
			{
				while (!E.Inflater.IsFinished)
				{
					int N = E.Inflater.Inflate(E.Buffer, 0, E.Buffer.Length);
					if (N == 0)
					{
						if (E.Inflater.IsNeedingInput || E.Inflater.IsNeedingDictionary)
							break;
						continue;
					}
					Ctx.strm.total_out += N;
					if (OutputFunc != null && !OutputFunc(E.Buffer, N, Param))
						break;
				}
			}
			catch (ICSharpCode.SharpZipLib.SharpZipBaseException Ex)
			{
				throw new InvalidDataException("Corrupted deflate data: " + Ex.Message, Ex);
			}
		}

		public static void FinalizeDecompressionEx(ref TZlibContext Ctx)
		{
			TZlibEngine E = Ctx.strm.Engine as TZlibEngine;
			Ctx.strm.Engine = null;
			if (E == null || E.Deflate64Input == null)
				return;
			E.Deflate64Input.Position = 0;
			using (Stream D = new SharpCompress.Compressors.Deflate64.Deflate64Stream(E.Deflate64Input, SharpCompress.Compressors.CompressionMode.Decompress))
			{
				int N;
				while ((N = D.Read(E.Buffer, 0, E.Buffer.Length)) > 0)
				{
					Ctx.strm.total_out += N;
					if (E.Output != null && !E.Output(E.Buffer, N, E.Param))
						break;
				}
			}
		}
	}
}
