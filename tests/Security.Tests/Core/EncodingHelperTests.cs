using System;
using SBUtils;
using Xunit;

namespace Security.Tests.Core
{
	public class EncodingHelperTests
	{
		[Fact]
		public void HexRoundTripAndRejection()
		{
			byte[] B = { 0x00, 0x7F, 0xA5, 0xFF };
			Assert.Equal("007FA5FF", SBUtils.__Global.BinaryToString(B));
			Assert.Equal(B, SBUtils.__Global.StringToBinary("00 7f A5 ff"));
			Assert.Empty(SBUtils.__Global.StringToBinary("0G"));
			byte[] Buf = null;
			int Size = 0;
			Assert.False(SBUtils.__Global.StringToBinary("0102", ref Buf, ref Size)); // tells the size
			Assert.Equal(2, Size);
			Buf = new byte[Size];
			Assert.True(SBUtils.__Global.StringToBinary("0102", ref Buf, ref Size));
			Assert.Equal(new byte[] { 1, 2 }, Buf);
			Assert.Equal(new byte[] { 0xAB, 0xCD }, SBEncoding.__Global.Base16DecodeString("abCD"));
		}

		[Fact]
		public void Base64WrapsUrlFormAndTwoPassBuffers()
		{
			byte[] Data = new byte[60];
			for (int i = 0; i < Data.Length; i++)
				Data[i] = (byte)(i * 7);
			string Wrapped = SBEncoding.__Global.Base64EncodeArray(Data, true);
			Assert.Equal(64, Wrapped.IndexOf("\r\n"));
			Assert.Equal(Data, SBEncoding.__Global.Base64DecodeArray(Wrapped));
			Assert.Equal("-_8", SBEncoding.__Global.Base64ToBase64Url("+/8="));
			Assert.Equal("+/8=", SBEncoding.__Global.Base64UrlToBase64("-_8"));

			byte[] Out = null;
			int Len = 0;
			Assert.Equal(1, SBEncoding.__Global.Base64Decode(SBUtils.__Global.BytesOfString("aGk="), ref Out, ref Len));
			Out = new byte[Len];
			Assert.Equal(0, SBEncoding.__Global.Base64Decode(SBUtils.__Global.BytesOfString("aGk="), ref Out, ref Len));
			Assert.Equal("hi", SBUtils.__Global.StringOfBytes(Out));
			Assert.Equal(2, SBEncoding.__Global.Base64Decode(SBUtils.__Global.BytesOfString("a*k="), ref Out, ref Len));
		}

		[Fact]
		public void Utf8AndByteStringsAreDistinct()
		{
			string S = "Zoë €";
			byte[] U = SBStrUtils.__Global.StrToUTF8(S);
			Assert.Equal(8, U.Length);
			Assert.Equal(S, SBStrUtils.__Global.UTF8ToStr(U));
			byte[] Raw = SBUtils.__Global.BytesOfString("\u00FF\u0001");
			Assert.Equal(new byte[] { 0xFF, 0x01 }, Raw);
			Assert.Equal("\u00FF\u0001", SBUtils.__Global.StringOfBytes(Raw));
			Assert.Equal("a%20b%2Fc%C3%A9", SBEncoding.__Global.URLEncode("a b/cé"));
			Assert.Equal("a b/cé+", SBEncoding.__Global.URLDecode("a%20b%2fc%C3%A9+"));
			Assert.Equal("a b", SBEncoding.__Global.URLDecode("a+b", true));
		}

		[Fact]
		public void OidsConvertBothWays()
		{
			byte[] Rsa = SBConstants.__Global.SB_OID_RSAENCRYPTION;
			Assert.Equal("1.2.840.113549.1.1.1", SBStrUtils.__Global.OIDToStr(Rsa));
			Assert.Equal(Rsa, SBStrUtils.__Global.StrToOID("1.2.840.113549.1.1.1"));
			Assert.Equal(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, SBConstants.__Global.GetHashAlgorithmByOID(SBConstants.__Global.SB_OID_SHA256));
			Assert.Equal(256, SBConstants.__Global.GetDigestSizeBits(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256));
			Assert.Equal((byte[])SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION,
				SBConstants.__Global.GetOIDBySigAlgorithm(SBConstants.__Global.GetSigAlgorithmByHashAlgorithm(0, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256)));
		}

		[Fact]
		public void ErrorMessagesTakeBothFormatStylesAndOnlyFatalErrorsGoOnUp()
		{
			ESecureBlackboxError E = new ESecureBlackboxError(115714, "Connection error %d (%s)", 10060, "timeout");
			Assert.Equal("Connection error 10060 (timeout)", E.Message);
			Assert.Equal(115714, E.ErrorCode);
			Assert.Equal("Index out of bounds (3).", new ESecureBlackboxError(724995, "Index out of bounds ({0}).", 3).Message);
			Assert.Equal("Bad (error code 7)", new ESecureBlackboxError("Bad", 7, true).Message);
			Assert.True(SBUtils.__Global.DefaultExceptionHandler(new EElLicenseError("no key")));
			Assert.False(SBUtils.__Global.DefaultExceptionHandler(E));
			Assert.False(SBUtils.__Global.DefaultExceptionHandler(new System.FormatException()));
		}

		[Fact]
		public void AsnTimesAndDsaSignatures()
		{
			DateTime D = new DateTime(2049, 12, 31, 23, 59, 58);
			Assert.Equal("491231235958Z", SBUtils.__Global.DateTimeToUTCTime(D));
			Assert.Equal(D, SBUtils.__Global.UTCTimeToDateTime("491231235958Z"));
			Assert.Equal(new DateTime(1950, 1, 1), SBUtils.__Global.UTCTimeToDateTime("500101000000Z"));
			Assert.Equal(D.AddHours(-2), SBUtils.__Global.GeneralizedTimeToDateTime("20491231235958+0200"));

			byte[] R = { 0x80, 0x01 }, S = { 0x00, 0x05 };
			byte[] Blob = null;
			int Size = 0;
			Assert.False(SBUtils.__Global.EncodeDSASignature(R, S, ref Blob, ref Size));
			Blob = new byte[Size];
			Assert.True(SBUtils.__Global.EncodeDSASignature(R, S, ref Blob, ref Size));
			Assert.Equal(new byte[] { 0x30, 0x08, 0x02, 0x03, 0x00, 0x80, 0x01, 0x02, 0x01, 0x05 }, Blob);
			byte[] R2 = null, S2 = null;
			int RS = 0, SS = 0;
			Assert.True(SBUtils.__Global.DecodeDSASignature(Blob, ref R2, ref RS, ref S2, ref SS));
			Assert.Equal(R, R2);
			Assert.Equal(new byte[] { 5 }, S2);
			Assert.False(SBUtils.__Global.DecodeDSASignature(new byte[] { 0x30, 0x05, 0x02 }, ref R2, ref RS, ref S2, ref SS));
		}
	}
}
