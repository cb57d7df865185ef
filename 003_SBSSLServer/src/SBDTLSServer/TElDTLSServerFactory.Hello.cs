using System;
using SBUtils;

namespace SBDTLSServer
{
	public partial class TElDTLSServerFactory
	{
		/// <summary>
		/// A datagram that may hold a ClientHello (RFC 6347 4.2.1): without a cookie (or with one
		/// made under another salt or for other hello values) the client gets a HelloVerifyRequest
		/// with a cookie made from its address, random and session; with the right cookie a server
		/// instance is made for it and given the hello. Other datagrams are left alone.
		/// </summary>
		internal void ProcessClientHello(byte[] Buffer, int StartIndex, int Size, byte[] ClientID)
		{
			if (Buffer == null || Size < 13 + 12 + 2 + 32 + 2 || Buffer[StartIndex] != __Global.SSL3_CT_HANDSHAKE ||
				Buffer[StartIndex + 13] != __Global.SSL3_HT_CLIENT_HELLO)
				return;
			bool OpenSSLClient = Buffer[StartIndex + 1] == __Global.DTLS_VERSION_HIGH_OPENSSL && Buffer[StartIndex + 2] == __Global.DTLS_VERSION_LOW_OPENSSL;
			if (!OpenSSLClient && Buffer[StartIndex + 1] != __Global.DTLS_VERSION_HIGH_GOOD)
				return;
			int Body = StartIndex + 13 + 12;
			int End = StartIndex + Size;
			// a first ClientHello must fit in one fragment
			int FragLen = (Buffer[StartIndex + 22] << 16) | (Buffer[StartIndex + 23] << 8) | Buffer[StartIndex + 24];
			if (Body + FragLen > End)
				return;
			byte[] Random = SBUtils.__Global.CloneArray(Buffer, Body + 2, 32);
			int Pos = Body + 34;
			if (Pos >= End)
				return;
			byte[] SessionID = SBUtils.__Global.CloneArray(Buffer, Pos + 1, Math.Min(Buffer[Pos], End - Pos - 1));
			Pos += 1 + Buffer[Pos];
			if (Pos >= End)
				return;
			byte[] Cookie = SBUtils.__Global.CloneArray(Buffer, Pos + 1, Math.Min(Buffer[Pos], End - Pos - 1));
			byte[] Expected = GenerateCookie(ClientID, Random, SessionID, FSalt);
			if (Cookie.Length > 0 && (SBUtils.__Global.CompareMem(Cookie, Expected) ||
				SBUtils.__Global.Length(FPrevSalt) > 0 && SBUtils.__Global.CompareMem(Cookie, GenerateCookie(ClientID, Random, SessionID, FPrevSalt))))
				CreateServerInstance(Buffer, StartIndex, Size, ClientID, Cookie, OpenSSLClient);
			else
				SendVerificationRequest(ClientID, Expected, OpenSSLClient);
		}
	}
}
