using System.IO;
using SBChSConv;
using SBChSConvBase;
using Xunit;

namespace Security.Tests.Core
{
	// The charset unit's in-memory string streams and stream helper
	public class StringStreamTests
	{
		[Fact]
		public void StringStreamsHoldWhatIsWrittenAndHelperRefusesShortReads()
		{
			TPlAnsiStringStream A = new TPlAnsiStringStream();
			TElNativeStreamHelper.WriteBuffer(A, new byte[] { 1, 2, 3, 4 }, 1, 3);
			Assert.Equal(new byte[] { 2, 3, 4 }, A.Data);
			A.Position = 1;
			byte[] Two = new byte[2];
			TElNativeStreamHelper.ReadBuffer(A, Two, 2);
			Assert.Equal(new byte[] { 3, 4 }, Two);
			Assert.Throws<System.Exception>(() => TElNativeStreamHelper.ReadBuffer(A, Two, 1));

			TPlWideStringStream W = new TPlWideStringStream();
			W.Data = "Zoë";
			Assert.Equal(6, W.Length);
			W.SetLength(5); // whole UTF-16 units only
			Assert.Equal(6, W.Length);
			W.Position = 6;
			W.Write(new byte[] { 0x21, 0 }, 0, 2);
			Assert.Equal("Zoë!", W.Data);
		}

		/// <summary>A stream that hands out one byte a call, as a network stream may.</summary>
		class OneByteReads : MemoryStream
		{
			public OneByteReads(byte[] Data) : base(Data) { }
			public override int Read(byte[] Buffer, int Offset, int Count) { return base.Read(Buffer, Offset, System.Math.Min(Count, 1)); }
		}

		[Fact]
		public void HelperReadsAStreamThatHandsOutFewerBytesACall()
		{
			byte[] Three = new byte[3];
			TElNativeStreamHelper.ReadBuffer(new OneByteReads(new byte[] { 5, 6, 7 }), Three, 3);
			Assert.Equal(new byte[] { 5, 6, 7 }, Three);
		}
	}
}
