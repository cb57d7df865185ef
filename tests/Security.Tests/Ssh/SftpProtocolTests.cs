using System;
using System.Collections.Generic;
using System.IO;
using SBSftpCommon;
using SBSftpServer;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// The wire rules the SFTP engine rests on: attributes in the forms of versions 3 and 6,
	/// version negotiation and the status answers to bad requests.
	/// </summary>
	public class SftpProtocolTests
	{
		class OpenServer : TElSFTPServer
		{
			public OpenServer() { FActive = true; }
		}

		/// <summary>Every field of every version: ACL, attribute bits and an extended pair besides A's.</summary>
		class Full : TElSftpFileAttributes
		{
			public Full(TElSftpFileAttributes A)
			{
				A.CopyTo(this); UID = 7; CTimeCardinal = 1; CATime = MTime; TextHint = TSBSftpTextHint.thKnownText;
				MimeType = "text/plain"; LinkCount = 2; UntranslatedName = "a"; FACL = new byte[] { 1 };
				FExtended.Add(new byte[] { 107 }); FExtended.Add(new byte[] { 118 }); IncludedAttributes |= 512 | 1024 | 2048;
			}
		}

		static byte[] U32(int V) => new byte[] { (byte)(V >> 24), (byte)(V >> 16), (byte)(V >> 8), (byte)V };

		static byte[] Packet(params byte[][] Parts)
		{
			var M = new MemoryStream();
			foreach (byte[] P in Parts) M.Write(P, 0, P.Length);
			return Concat(U32((int)M.Length), M.ToArray());
		}

		static byte[] Concat(byte[] A, byte[] B) { var R = new byte[A.Length + B.Length]; A.CopyTo(R, 0); B.CopyTo(R, A.Length); return R; }

		/// <summary>
		/// Feeds the requests to the engine and returns its answers, one byte array per packet.
		/// </summary>
		static List<byte[]> Exchange(TElSFTPServer S, params byte[][] Requests)
		{
			var In = new MemoryStream();
			foreach (byte[] R in Requests) In.Write(R, 0, R.Length);
			In.Position = 0;
			var Out = new List<byte[]>();
			S.OnReceive += (object o, ref byte[] B, int Max, ref int W) => W = In.Read(B, 0, Max);
			S.OnSend += (o, B, Off, N) => { var P = new byte[N - 4]; Array.Copy(B, Off + 4, P, 0, N - 4); Out.Add(P); };
			while (In.Position < In.Length)
				S.DataAvailable();
			return Out;
		}

		[Fact]
		public void AttributesRoundTripInVersion3AndVersion6Forms()
		{
			var A = new TElSftpFileAttributes();
			A.Size = 123456789012;
			A.Permissions = 0x81A4;
			A.MTimeCardinal = 1700000000;
			A.ATimeCardinal = 1700000100;
			A.Owner = SBUtils.__Global.BytesOfString("me");
			A.Group = SBUtils.__Global.BytesOfString("staff");
			A.AllocationSize = 4096;
			byte[] V3 = A.SaveToBuffer(3);
			Assert.Equal(4 + 8 + 4 + 8, V3.Length);
			var B = new TElSftpFileAttributes();
			Assert.Equal(V3.Length, B.LoadFromBuffer(V3, V3.Length, 3));
			Assert.Equal(123456789012, B.Size);
			Assert.Equal(TSBSftpFileType.ftRegular, B.FileType);
			Assert.True(B.UserRead && B.UserWrite && !B.UserExecute && B.OtherRead && !B.OtherWrite);
			Assert.Equal(1700000000u, B.MTimeCardinal);
			Assert.False(B.IsAttributeIncluded(2));
			// Read within the size given: the form cut inside its file size is refused by the readers
			Assert.Throws<SBSSHCommon.EElSSHException>(() => new TElSftpFileAttributes().LoadFromBuffer(V3, 8, 3));
			Assert.Throws<SBSSHCommon.EElSSHException>(() => new TElSftpFileAttributes().LoadFromBuffer(SBUtils.__Global.CloneArray(V3, 0, 8), 8, 3));
			for (int V = 3; V <= 6; V++)
			{
				byte[] W = new Full(A).SaveToBuffer(V);
				Assert.Equal(W.Length, new TElSftpFileAttributes().LoadFromBuffer(W, W.Length, V));
				for (int L = 0; L < W.Length; L++)
				{
					Exception E = Record.Exception(() => new TElSftpFileAttributes().LoadFromBuffer(SBUtils.__Global.CloneArray(W, 0, L), L, V));
					Assert.True(E is SBSSHCommon.EElSSHException || E is EElSFTPError, "version " + V + " cut at " + L + ": " + E);
				}
			}
			byte[] V6 = A.SaveToBuffer(6);
			var C = new TElSftpFileAttributes();
			Assert.Equal(V6.Length, C.LoadFromBuffer(V6, V6.Length, 6));
			Assert.Equal("staff", SBUtils.__Global.StringOfBytes(C.Group));
			Assert.Equal(4096, C.AllocationSize);
			Assert.True(C.IsAttributeIncluded(2 | 4 | 16384));
			Assert.Equal(TSBSftpFileType.ftRegular, C.FileType);
		}

		[Fact]
		public void VersionIsTheHighestThatBothSidesAllow()
		{
			var S = new OpenServer { Versions = 1 << 3 | 1 << 4 };
			List<byte[]> Out = Exchange(S, Packet(new byte[] { 1 }, U32(6)));
			Assert.Equal(2, Out[0][0]);
			Assert.Equal(4, (int)SBSSHUtils.__Global.ReadLength(Out[0], 1, 5));
			Assert.Equal(4, S.ServerVersion);
		}

		[Fact]
		public void BadRequestsGetStatusAnswers()
		{
			var S = new OpenServer();
			List<byte[]> Out = Exchange(S, Packet(new byte[] { 1 }, U32(3)),
				Packet(new byte[] { 4 }, U32(7), U32(4), U32(99)),
				Packet(new byte[] { 77 }, U32(8)));
			Assert.Equal(3, Out.Count);
			Assert.Equal(101, Out[1][0]);
			Assert.Equal(7, (int)SBSSHUtils.__Global.ReadLength(Out[1], 1, 5));
			Assert.Equal(9, (int)SBSSHUtils.__Global.ReadLength(Out[1], 5, 9));
			Assert.Equal(8, (int)SBSSHUtils.__Global.ReadLength(Out[2], 5, 9));
		}
	}
}
