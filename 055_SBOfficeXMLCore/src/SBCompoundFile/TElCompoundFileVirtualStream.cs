using System;
using System.IO;
using OpenMcdf;

namespace SBCompoundFile
{
	/// <summary>The data of a stream entry, read and written in place in the compound file.</summary>
	public class TElCompoundFileVirtualStream : Stream
	{
		private readonly CfbStream FStream;

		protected internal TElCompoundFileVirtualStream(CfbStream Stream)
		{
			FStream = Stream;
		}

		public override bool CanRead { get { return FStream.CanRead; } }
		public override bool CanSeek { get { return FStream.CanSeek; } }
		public override bool CanWrite { get { return FStream.CanWrite; } }
		public override long Length { get { return FStream.Length; } }
		public override long Position { get { return FStream.Position; } set { FStream.Position = value; } }
		public override void Flush() { FStream.Flush(); }
		public override int Read(byte[] Buffer, int Offset, int Count) { return FStream.Read(Buffer, Offset, Count); }
		public override long Seek(long Offset, SeekOrigin Origin) { return FStream.Seek(Offset, Origin); }
		public override void SetLength(long Value) { FStream.SetLength(Value); }
		public override void Write(byte[] Buffer, int Offset, int Count) { FStream.Write(Buffer, Offset, Count); }

		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
				FStream.Dispose();
			base.Dispose(Disposing);
		}
	}
}
