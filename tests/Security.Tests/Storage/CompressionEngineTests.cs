using System.IO;
using System.Linq;
using System.Text;
using SBLzma;
using SBZlib;
using Xunit;

namespace Security.Tests.Storage
{
	public class CompressionEngineTests
	{
		static readonly byte[] Data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 2000).Select(i => "row " + (i % 37) + ";")));

		[Fact]
		public void Lzma_entry_data_carries_the_zip_header_and_decodes_back()
		{
			MemoryStream Input = new MemoryStream(Data);
			MemoryStream Packed = new MemoryStream();
			TLzmaContext Ctx = new TLzmaContext();
			SBLzma.__Global.InitializeCompression(ref Ctx, 5, (B, I, S) => Input.Read(B, I, S), (B, I, S) => Packed.Write(B, I, S), null);
			SBLzma.__Global.Compress(ref Ctx);
			SBLzma.__Global.FinalizeCompression(ref Ctx);
			byte[] P = Packed.ToArray();
			Assert.Equal(new byte[] { 9, 20, 5, 0 }, P.Take(4).ToArray());
			Assert.True(P.Length < Data.Length / 4);

			MemoryStream Out = new MemoryStream();
			SBLzma.__Global.InitializeDecompression(ref Ctx, (ulong)Data.Length);
			SBLzma.__Global.Decompress(ref Ctx, P, (uint)P.Length, (B, I, S) => Out.Write(B, I, S));
			SBLzma.__Global.FinalizeDecompression(ref Ctx);
			Assert.Equal(Data, Out.ToArray());
		}

		[Fact]
		public void Raw_deflate_is_read_back_by_the_system_inflater_and_stops_at_its_end()
		{
			TZlibContext Ctx = new TZlibContext();
			byte[] Out = null;
			uint OutSize = 0;
			MemoryStream Packed = new MemoryStream();
			SBZlib.__Global.InitializeCompressionEx(ref Ctx, 6, 15);
			SBZlib.__Global.CompressEx(ref Ctx, Data, (uint)Data.Length, ref Out, ref OutSize, false);
			Packed.Write(Out, 0, (int)OutSize);
			SBZlib.__Global.FinalizeCompressionEx(ref Ctx, ref Out, ref OutSize);
			Packed.Write(Out, 0, (int)OutSize);
			using (var D = new System.IO.Compression.DeflateStream(new MemoryStream(Packed.ToArray()), System.IO.Compression.CompressionMode.Decompress))
			{
				MemoryStream Plain = new MemoryStream();
				D.CopyTo(Plain);
				Assert.Equal(Data, Plain.ToArray());
			}

			byte[] WithTrailer = Packed.ToArray().Concat(new byte[] { 1, 2, 3 }).ToArray();
			MemoryStream Back = new MemoryStream();
			SBZlib.__Global.InitializeDecompressionEx(ref Ctx, false);
			SBZlib.__Global.DecompressEx(ref Ctx, WithTrailer, (uint)WithTrailer.Length, (B, S, Prm) => { Back.Write(B, 0, S); return true; }, null);
			SBZlib.__Global.FinalizeDecompressionEx(ref Ctx);
			Assert.Equal(Data, Back.ToArray());
		}
	}
}
