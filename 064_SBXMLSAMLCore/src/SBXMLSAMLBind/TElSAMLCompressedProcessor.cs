using System;
using System.IO;

using SBUtils;
using SBZlib;

namespace SBXMLSAMLBind
{
	/// <summary>
	/// Deflate compression and decompression fed block by block, as the Redirect binding needs
	/// (raw deflate, RFC 1951). The engine underneath is the library's SBZlib.
	/// </summary>
	public class TElSAMLCompressedProcessor : TSBDisposableBase
	{
		protected bool FDeflated = true;
		protected int FCompressionLevel = 9;
		protected bool FCompress;
		protected bool FActive;
		protected TZlibContext FContext;
		protected MemoryStream FOutput = new MemoryStream();

		public override void Destroy()
		{
			if (FActive && !FCompress)
				SBZlib.__Global.FinalizeDecompressionEx(ref FContext);
			FActive = false;
			base.Destroy();
		}

		/// <summary>
		/// Compress true starts a compressor, false a decompressor; a decompressor reads raw
		/// deflate data when Deflated is set and zlib-wrapped data otherwise.
		/// </summary>
		public void Initialize(bool Compress)
		{
			FCompress = Compress;
			FContext = new TZlibContext();
			if (Compress)
				SBZlib.__Global.InitializeCompressionEx(ref FContext, FCompressionLevel);
			else
				SBZlib.__Global.InitializeDecompressionEx(ref FContext, !FDeflated);
			FActive = true;
		}

		/// <summary>
		/// Compresses Count bytes from Start and returns what the compressor has produced; a call
		/// with Count 0 ends the stream and returns its last bytes.
		/// </summary>
		public byte[] EncodeData(byte[] Buffer, int Start, int Count)
		{
			byte[] Output = null;
			uint OutSize = 0;
			if (!FActive)
				return SBUtils.__Global.EmptyArray();
			if (Count == 0)
			{
				SBZlib.__Global.FinalizeCompressionEx(ref FContext, ref Output, ref OutSize);
				FActive = false;
			}
			else
				SBZlib.__Global.CompressEx(ref FContext, SBUtils.__Global.CloneArray(Buffer, Start, Count), (uint)Count, ref Output, ref OutSize, false);
			return Output;
		}

		/// <summary>
		/// Decompresses Count bytes from Start and returns the data they gave; ECount is set to
		/// the bytes taken and Completed once the end of the deflate stream has been read.
		/// </summary>
		public byte[] DecodeData(byte[] Buffer, int Start, int Count, ref int ECount, ref bool Completed)
		{
			FOutput.SetLength(0);
			ECount = Count;
			if (FActive && Count > 0)
				SBZlib.__Global.DecompressEx(ref FContext, SBUtils.__Global.CloneArray(Buffer, Start, Count), (uint)Count, OutputFunc, null);
			Completed = FActive && ((SBZlib.__Global.TZlibEngine)FContext.strm.Engine).Inflater.IsFinished;
			return FOutput.ToArray();
		}

		bool OutputFunc(byte[] Buffer, int Size, object Param)
		{
			FOutput.Write(Buffer, 0, Size);
			return true;
		}

		public bool Deflated
		{
			get { return FDeflated; }
			set { FDeflated = value; }
		}

		public int CompressionLevel
		{
			get { return FCompressionLevel; }
			set { FCompressionLevel = value; }
		}
	}
}
