using System;
using System.Collections;
using System.IO;
using SBASN1Tree;
using Xunit;

namespace Security.Tests.Core
{
	public class ASN1TreeTests
	{
		// a self-signed P-256 certificate made with: openssl req -x509 -newkey ec
		//   -pkeyopt ec_paramgen_curve:P-256 -nodes -subj "/CN=Security ASN.1 test/O=Security"
		static readonly byte[] Certificate = Convert.FromBase64String(
			"MIIBtzCCAV2gAwIBAgIUdbzMXpSD3fc41j2zz3MXQ73ATbgwCgYIKoZIzj0EAwIwMTEcMBoGA1UEAwwTU2VjdXJpdHkgQVNOLjEgdGVzdDERMA8GA1UECgwIU2VjdXJpdHkw" +
			"HhcNMjYxMjE0MDM1MjA3WhcNMzYxMjExMDM1MjA3WjAxMRwwGgYDVQQDDBNTZWN1cml0eSBBU04uMSB0ZXN0MREwDwYDVQQKDAhTZWN1cml0eTBZMBMGByqGSM49AgEG" +
			"CCqGSM49AwEHA0IABCJeT5bu8XfRUM5NMevmKiqDxzuLj3SiXdF/CfsJimq42IlizKlyxvagZHI3fhxP4LIoWnBV0ZrtH49AI+GZWEyjUzBRMB0GA1UdDgQWBBTvQ+mDNAzs" +
			"DqJ9BxVSDFCCFE9f8zAfBgNVHSMEGDAWgBTvQ+mDNAzsDqJ9BxVSDFCCFE9f8zAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIQDqhKmrE7yjbQX5ZhgcYC1P" +
			"HAPXyWCHsf8JjFvg2HeEmAIgBFTNMJZUFNBAmQF0w2Vz0JC44biLJ2Rg0E0sZs//Lrk=");

		// SEQUENCE (indefinite) { INTEGER 5, OCTET STRING (constructed, indefinite) { AA BB, CC } }
		static readonly byte[] Ber = { 0x30, 0x80, 0x02, 0x01, 0x05, 0x24, 0x80, 0x04, 0x02, 0xAA, 0xBB, 0x04, 0x01, 0xCC, 0x00, 0x00, 0x00, 0x00 };

		static byte[] Save(TElASN1CustomTag Tag)
		{
			byte[] Buf = null;
			int Size = 0;
			Assert.False(Tag.SaveToBuffer(ref Buf, ref Size)); // the first call only tells the size
			Buf = new byte[Size];
			Assert.True(Tag.SaveToBuffer(ref Buf, ref Size));
			Assert.Equal(Buf.Length, Size);
			return Buf;
		}

		[Fact]
		public void CertificateIsReadAndWrittenBackByteForByte()
		{
			TElASN1ConstrainedTag Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(Certificate));
			Assert.Equal(1, Root.Count);
			TElASN1ConstrainedTag Cert = (TElASN1ConstrainedTag)Root.GetField(0);
			Assert.True(Cert.CheckType(0x30, true));
			Assert.Equal(3, Cert.Count);
			TElASN1ConstrainedTag Tbs = (TElASN1ConstrainedTag)Cert.GetField(0);
			Assert.Equal(4, Tbs.TagOffset);
			Assert.Equal(353, Tbs.TagSize);
			// [0] EXPLICIT version 2 (v3), then the serial number
			Assert.True(Tbs.GetField(0).CheckType(0xA0, true));
			Assert.Equal(2, SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tbs.GetField(0)).GetField(0)));
			Assert.Equal(20, ((TElASN1SimpleTag)Tbs.GetField(1)).Content.Length);
			Assert.Equal(Certificate, Save(Cert));

			TElASN1ConstrainedTag Single = new TElASN1ConstrainedTag();
			byte[] Padded = new byte[Certificate.Length + 16];
			Certificate.CopyTo(Padded, 0);
			Assert.Equal(Certificate.Length, Single.LoadFromBufferSingle(Padded));
			Assert.Equal(1, Single.Count);
			Assert.Equal(Certificate, Save((TElASN1ConstrainedTag)Single.GetField(0)));
		}

		[Fact]
		public void IndefiniteLengthBerIsKeptAndJoined()
		{
			TElASN1ConstrainedTag Root = new TElASN1ConstrainedTag();
			Assert.Equal(Ber.Length, Root.LoadFromBufferSingle(Ber));
			TElASN1ConstrainedTag Tag = (TElASN1ConstrainedTag)Root.GetField(0);
			Assert.True(Tag.UndefSize);
			Assert.Equal(2, Tag.Count);
			TElASN1ConstrainedTag Octets = (TElASN1ConstrainedTag)Tag.GetField(1);
			Assert.Equal(4, Octets.TagNum);
			byte[] Data = null;
			int Size = 0;
			Octets.SaveContentToBuffer(ref Data, ref Size);
			Data = new byte[Size];
			Assert.True(Octets.SaveContentToBuffer(ref Data, ref Size));
			Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, Data);
			Assert.Equal(Ber, Save(Tag));
			Tag.UndefSize = false;
			Octets.UndefSize = false;
			Assert.Equal(new byte[] { 0x30, 0x0C, 0x02, 0x01, 0x05, 0x24, 0x07, 0x04, 0x02, 0xAA, 0xBB, 0x04, 0x01, 0xCC }, Save(Tag));
		}

		[Fact]
		public void MalformedDataIsRefused()
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			byte[] Truncated = new byte[100];
			Array.Copy(Certificate, Truncated, Truncated.Length);
			Assert.False(Tag.LoadFromBuffer(Truncated));
			Assert.Equal(-1, Tag.LoadFromBufferSingle(Truncated));
			Assert.Equal(-1, Tag.LoadFromBufferSingle(new byte[] { 0x30, 0x80, 0x02, 0x01, 0x05 })); // no end of contents
			Assert.False(new TElASN1SimpleTag().LoadFromBuffer(new byte[] { 0x04, 0x80, 0x00, 0x00 })); // primitive with no length
		}

		[Fact]
		public void BuiltTreeAndWriteHelpersGiveDer()
		{
			TElASN1ConstrainedTag Seq = TElASN1ConstrainedTag.CreateInstance();
			Seq.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Seq.GetField(Seq.AddField(false)), 128);
			SBASN1Tree.__Global.asymWriteInteger((TElASN1SimpleTag)Seq.GetField(Seq.AddField(false)), new byte[] { 0, 0, 0xFF });
			TElASN1SimpleTag Raw = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));
			Raw.WriteHeader = false;
			Raw.Content = SBASN1.__Global.WriteOctetString(new byte[200]);
			byte[] Expected = SBASN1.__Global.WriteSequence(new byte[][] {
				SBASN1.__Global.WriteInteger(128, 2), SBASN1.__Global.WriteInteger(new byte[] { 0xFF }, 2), SBASN1.__Global.WriteOctetString(new byte[200]) });
			Assert.Equal(new byte[] { 0x30, 0x81, 0xD3, 0x02, 0x02, 0x00, 0x80, 0x02, 0x02, 0x00, 0xFF, 0x04, 0x81, 0xC8 }, new ArraySegment<byte>(Expected, 0, 14));
			Assert.Equal(Expected, Save(Seq));
			Assert.Equal(-2, SBASN1Tree.__Global.ASN1ReadInteger64(LoadSimple(SBASN1.__Global.WriteInteger(-2, 2))));
		}

		static TElASN1SimpleTag LoadSimple(byte[] Data)
		{
			TElASN1SimpleTag Tag = new TElASN1SimpleTag();
			Assert.True(Tag.LoadFromBuffer(Data));
			return Tag;
		}

		[Fact]
		public void LongContentsFromStreamStayInTheStream()
		{
			byte[] Big = SBASN1.__Global.WriteSequence(new byte[][] { SBASN1.__Global.WriteOID(new byte[] { 0x2A, 0x03 }), SBASN1.__Global.WriteOctetString(new byte[70000]) });
			Big[Big.Length - 1] = 0x5A;
			MemoryStream Stream = new MemoryStream(Big);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			Tag.MaxSimpleTagLength = 8192;
			Assert.True(Tag.LoadFromStreamSingle(Stream, 0));
			TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
			TElASN1SimpleTag Octets = (TElASN1SimpleTag)Seq.GetField(1);
			Assert.Equal(70000, Octets.DataSource.Size);
			byte[] Part = new byte[4];
			Assert.Equal(1, Octets.DataSource.Read(Part, 0, 4, 69999));
			Assert.Equal(0x5A, Part[0]);
			MemoryStream Copy = new MemoryStream();
			Seq.SaveToStream(Copy);
			Assert.Equal(Big, Copy.ToArray());
		}

		[Fact]
		public void SmartProcessorCallsHandlersOfKnownPaths()
		{
			// SEQUENCE { INTEGER 1, OCTET STRING 'ab', [0] { INTEGER 7 } }
			byte[] Data = { 0x30, 0x0C, 0x02, 0x01, 0x01, 0x04, 0x02, 0x61, 0x62, 0xA0, 0x03, 0x02, 0x01, 0x07 };
			ArrayList Seen = new ArrayList();
			TElASN1SmartStreamProcessor Processor = new TElASN1SmartStreamProcessor();
			Processor.UserData = Seen;
			TSBASN1TagPathHandler Push = (object Sender, TElASN1TagPath Path, TElASN1TagInfo Info, ref TSBASN1TagPathAction Action) =>
				((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList).Add(Info.TagID + "@" + Info.Offset + ":" + Info.SaveToString());
			Processor.AddKnownPath("SEQUENCE,true,0,0", Push);
			Processor.AddKnownPath("SEQUENCE,true,0,0:INTEGER,false,0,0", Push);
			Processor.AddKnownPath("SEQUENCE,true,0,0:OCTET STRING,false,1,1", Push);
			Processor.AddKnownPath("SEQUENCE,true,0,0:160,true,2,2", Push);
			Assert.Equal(-1, Processor.ProcessBuffer(Data, 0, Data.Length, true)); // the INTEGER in [0] is on no known path
			Processor.OnUnknownPath += (object Sender, TElASN1TagPath Path, TElASN1TagInfo Info, ref TSBASN1TagPathAction Action) => Seen.Add("?" + Info.ContentOffset + "+" + Info.ContentSize);
			Processor.TolerateUnknownPaths = true;
			Seen.Clear();
			Assert.Equal(Data.Length, Processor.ProcessBuffer(Data, 0, Data.Length, true));
			Assert.Equal(new object[] { "48@0:" + "\u0002\u0001\u0001\u0004\u0002ab\u00a0\u0003\u0002\u0001\u0007", "2@2:\u0001", "4@5:ab", "160@9:\u0002\u0001\u0007", "?13+1" }, Seen.ToArray());
		}
	}
}
