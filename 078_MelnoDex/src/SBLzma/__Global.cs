using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SBLzma
{
	/// <summary>
	/// LZMA as ZIP stores it (method 14): a 4-byte header (LZMA SDK version 9.20, properties
	/// size 5), the 5 property bytes, then the raw LZMA stream ending with an end marker.
	/// SharpCompress's LZMA coder works underneath. Compression pulls its input through the
	/// input function; decompression collects its input and decodes at FinalizeDecompression.
	/// </summary>
	public static class __Global
	{
		internal class TLzmaEngine
		{
			public MemoryStream Input = new MemoryStream();
			public ulong OutputSize;
			public int Level = 5;
			public TSBLzmaInputFunc InputFunc;
			public TSBLzmaOutputFunc OutputFunc;
			public TSBLzmaOnProgressFunc ProgressFunc;
		}

		/// <summary>Dictionary size for a compression level: 64 KiB, 256 KiB, 1 MiB, 4 MiB for 0..3, 16 MiB for 4 and 5, 32 MiB for 6, 64 MiB above.</summary>
		static int DictionarySize(int Level)
		{
			int L = Math.Max(0, Math.Min(9, Level));
			if (L <= 3)
				return 1 << (L * 2 + 16);
			return L <= 5 ? 1 << 24 : (L == 6 ? 1 << 25 : 1 << 26);
		}

		public static void InitializeCompression(ref TLzmaContext Ctx, int Level, TSBLzmaInputFunc InputFunc, TSBLzmaOutputFunc OutputFunc, TSBLzmaOnProgressFunc ProgressFunc)
		{
			TLzmaEngine E = new TLzmaEngine();
			E.Level = Level;
			E.InputFunc = InputFunc;
			E.OutputFunc = OutputFunc;
			E.ProgressFunc = ProgressFunc;
			Ctx.Engine = E;
		}

		/// <summary>Reads all input through the input function and writes the compressed entry data.</summary>
		public static void Compress(ref TLzmaContext Ctx)
		{
			TLzmaEngine E = Ctx.Engine as TLzmaEngine;
			if (E == null || E.InputFunc == null)
				throw new InvalidOperationException("LZMA context is not initialized");
			MemoryStream Packed = new MemoryStream();
			LzmaEncoderProperties Props = new LzmaEncoderProperties(false, DictionarySize(E.Level), 64);
			byte[] Buffer = new byte[65536];
			ulong Done = 0;
			byte[] Properties;
			using (LzmaStream Z = new LzmaStream(Props, false, Packed))
			{
				Properties = Z.Properties;
				int N;
				while ((N = E.InputFunc(Buffer, 0, Buffer.Length)) > 0)
				{
					Z.Write(Buffer, 0, N);
					Done += (ulong)N;
					bool Cancel = false;
					if (E.ProgressFunc != null)
						E.ProgressFunc(Done, 0, ref Cancel);
					if (Cancel)
						throw new OperationCanceledException("LZMA compression was cancelled");
				}
			}
			byte[] Header = { 9, 20, (byte)Properties.Length, 0 };
			if (E.OutputFunc != null)
			{
				E.OutputFunc(Header, 0, Header.Length);
				E.OutputFunc(Properties, 0, Properties.Length);
				byte[] Data = Packed.ToArray();
				E.OutputFunc(Data, 0, Data.Length);
			}
		}

		public static void FinalizeCompression(ref TLzmaContext Ctx)
		{
			Ctx.Engine = null;
		}

		/// <summary>OutputSize is the size of the decoded data, known from the archive entry.</summary>
		public static void InitializeDecompression(ref TLzmaContext Ctx, ulong OutputSize)
		{
			TLzmaEngine E = new TLzmaEngine();
			E.OutputSize = OutputSize;
			Ctx.Engine = E;
		}

		public static void Decompress(ref TLzmaContext Ctx, byte[] Buffer, uint Size, TSBLzmaOutputFunc OutputFunc)
		{
			TLzmaEngine E = Ctx.Engine as TLzmaEngine;
			if (E == null)
				throw new InvalidOperationException("LZMA context is not initialized");
			E.Input.Write(Buffer, 0, (int)Size);
			E.OutputFunc = OutputFunc;
		}

		public static void FinalizeDecompression(ref TLzmaContext Ctx)
		{
			TLzmaEngine E = Ctx.Engine as TLzmaEngine;
			Ctx.Engine = null;
			if (E == null || E.Input.Length == 0)
				return;
			byte[] Data = E.Input.ToArray();
			if (Data.Length < 4 || Data.Length < 4 + Data[2])
				throw new InvalidDataException("Invalid LZMA header");
			int PropSize = Data[2] | (Data[3] << 8);
			byte[] Properties = new byte[PropSize];
			Array.Copy(Data, 4, Properties, 0, PropSize);
			int Start = 4 + PropSize;
			MemoryStream Packed = new MemoryStream(Data, Start, Data.Length - Start);
			byte[] Buffer = new byte[65536];
			// The decoder runs as for a stream with an end marker and stops once OutputSize bytes
			// are out, so data with or without the marker both decode.
			ulong Left = E.OutputSize;
			using (LzmaStream Z = new LzmaStream(Properties, Packed, Data.Length - Start, -1))
			{
				while (Left > 0)
				{
					int N = Z.Read(Buffer, 0, (int)Math.Min((ulong)Buffer.Length, Left));
					if (N <= 0)
						throw new InvalidDataException("LZMA data ends early");
					Left -= (ulong)N;
					if (E.OutputFunc != null)
						E.OutputFunc(Buffer, 0, N);
				}
			}
		}
	}
}
