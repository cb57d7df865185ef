using System.IO;
using SBMIMEEnc;
using SBMIMEStream;
using Xunit;

namespace Security.Tests.Core
{
	// In-memory MIME streams and the null sink
	public class MIMEStreamTests
	{
		[Fact]
		public void MemoryStreamsKeepDataAndNullStreamOnlyCounts()
		{
			TAnsiStringMIMEStream A = new TAnsiStringMIMEStream(SBUtils.__Global.BytesOfString("Subject"));
			A.Position = A.Length;
			A.WriteString(SBUtils.__Global.BytesOfString(": hi"));
			A.WriteChar((byte)'!');
			Assert.Equal(12, A.Length);
			Assert.Equal((byte)'S', A.GetChars(1));

			TElMemoryMIMEStream M = new TElMemoryMIMEStream();
			A.Position = 0;
			Assert.Equal(12, M.LoadFromStream(A));
			MemoryStream Out = new MemoryStream();
			Assert.Equal(12, M.SaveToStream(Out));
			Assert.Equal("Subject: hi!", SBUtils.__Global.StringOfBytes(Out.ToArray()));
			Assert.Equal(10, M.Seek(-2, SeekOrigin.End));

			TWideStringMIMEStream W = new TWideStringMIMEStream();
			W.WriteWString("é");
			W.Position = 0;
			Assert.Equal(0xE9, W.CurrentWord);
			Assert.Equal('é', W.GetWChars(1));

			TNullMIMEStream N = new TNullMIMEStream();
			N.Write(new byte[100], 0, 100);
			Assert.Equal(100, N.Length);
			Assert.Equal(10, N.Read(new byte[10], 0, 10)); // reads count too, past the end
			Assert.Equal(110, N.Length);
			N.Position = 0;
			Assert.Equal(110, N.Seek(0, TSeekOrigin.soEnd));

			MemoryStream Raw = new MemoryStream();
			TElBinaryStream B = new TElBinaryStream(Raw, -1, 4);
			Assert.Equal("binary", TElBinaryStream.GetEncodingName());
			B.Write(SBUtils.__Global.BytesOfString("abcdef"), 0, 6);
			Assert.Equal("abcd\r\nef", SBUtils.__Global.StringOfBytes(Raw.ToArray()));
		}

		[Fact]
		public void TruncatingLeavesThePositionAtTheNewEndSoWritesAppend()
		{
			TElMemoryMIMEStream M = new TElMemoryMIMEStream();
			M.Write(SBUtils.__Global.BytesOfString("abcdef"), 0, 6);
			M.SetLength(3);
			Assert.Equal(3, M.Position);
			M.Write(SBUtils.__Global.BytesOfString("XY"), 0, 2);
			MemoryStream Out = new MemoryStream();
			M.Position = 0;
			M.SaveToStream(Out);
			Assert.Equal("abcXY", SBUtils.__Global.StringOfBytes(Out.ToArray()));
		}
	}
}
