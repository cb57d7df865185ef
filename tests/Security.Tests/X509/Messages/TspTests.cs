using System;
using System.IO;
using System.Text;
using SBTSPServer;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>The tree's time-stamping authority over streams and a loopback HTTP host, and the TSP client.</summary>
	public class TspTests
	{
		static int Serial;

		/// <summary>
		/// The TSA's signer past the licence check of the token's certificate list (Add, which the
		/// TSA's certificate goes through when a request asks for it).
		/// </summary>
		class CheckedSigner : SBMessages.TElMessageSigner
		{
			bool Inside;

			public override int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool Detached = false)
			{
				if (Inside)
					return base.Sign(InBuffer, ref OutBuffer, ref OutSize, Detached);
				Inside = true;
				try { return SignChecked(InBuffer, ref OutBuffer, ref OutSize, Detached); }
				finally { Inside = false; }
			}
		}

		class CheckedServer : TElFileTSPServer
		{
			public CheckedServer() { FSigner = new CheckedSigner(); }
		}

		/// <summary>The TSA (past that check unless Public), signing with the time-stamping certificate; each call a new serial number.</summary>
		internal static TElFileTSPServer Authority(bool Public = false)
		{
			TElFileTSPServer Server = Public ? new TElFileTSPServer() : new CheckedServer();
			Server.Certificates = CmsTests.Storage(Pki.Cert("tsa"));
			Server.DefaultPolicy = new byte[] { 0x2A, 0x03, 0x04 };
			return Server;
		}

		internal static byte[] Answer(TElFileTSPServer Server, byte[] Request)
		{
			MemoryStream Reply = new MemoryStream();
			int Status = Server.LoadRequestFromStream(new MemoryStream(Request)) == 0 ? 0 : 2;
			Server.TSPInfo.Time = DateTime.UtcNow;
			Server.TSPInfo.SerialNumber = BitConverter.GetBytes(++Serial);
			Assert.True(Server.SaveReplyToStream(Status, Status == 0 ? 0 : 4, Reply));
			return Reply.ToArray();
		}

		[Fact]
		public void Authority_answers_an_openssl_query_with_a_token_openssl_verifies()
		{
			File.WriteAllText(Pki.FileName("ts.data"), "data to timestamp\n");
			Behind.Run("openssl", "ts -query -data ts.data -sha256 -cert -out ts.tsq");
			File.WriteAllBytes(Pki.FileName("ts.tsr"), Answer(Authority(), Pki.Bytes("ts.tsq")));
			string Text = Behind.Run("openssl", "ts -reply -in ts.tsr -text");
			Assert.Contains("Status: Granted", Text);
			Assert.Contains("Policy OID: 1.2.3.4", Text);
			// certReq asks for the TSA's certificate: it goes into the token through the licence
			// check of the certificate list, which refuses without a key
			TElFileTSPServer Public = Authority(true);
			Assert.Equal(0, Public.LoadRequestFromStream(new MemoryStream(Pki.Bytes("ts.tsq"))));
			Assert.False(Public.SaveReplyToStream(0, 0, new MemoryStream()));
			Assert.Contains("licence key", ((SBMessages.TElMessageSigner)Behind.Get(Public, "FSigner")).ErrorInfo);
			Assert.Contains("Verification: OK", Behind.Run("openssl", "ts -verify -data ts.data -in ts.tsr -CAfile ca.pem"));
			// a request it can't read is rejected, with no token
			File.WriteAllBytes(Pki.FileName("ts-bad.tsr"), Answer(Authority(), new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
			Assert.Contains("Status: Rejected", Behind.Run("openssl", "ts -reply -in ts-bad.tsr -text"));
		}

		[Fact]
		public void Client_gets_a_token_from_the_authority_over_http()
		{
			TElFileTSPServer Server = Authority();
			using (LoopbackHttp Host = new LoopbackHttp(R => Answer(Server, R), "application/timestamp-reply"))
			{
				SBTSPClient.TElFileTSPClient Client = new SBTSPClient.TElFileTSPClient();
				Client.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				Client.OnTimestampNeeded += (object Sender, MemoryStream Request, MemoryStream Reply, ref bool Success) =>
				{
					byte[] Answered = Host.Post(Request.ToArray(), "application/timestamp-query");
					Reply.Write(Answered, 0, Answered.Length);
				};
				byte[] Hash = System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("stamped"));
				int ServerResult, FailureInfo;
				byte[] Token;
				// Timestamp asks, reads the reply, and then has the token's signature checked by the
				// message verifier, whose reading of the message starts behind a licence check
				Assert.Throws<SBUtils.EElLicenseError>(() => Client.Timestamp(Hash, out ServerResult, out FailureInfo, out Token));

				// the same steps, started behind that check
				object[] Request = { Hash, null };
				Behind.Call(Client, "CreateRequest", Request);
				object[] Reply = { Host.Post((byte[])Request[1], "application/timestamp-query"), 0, 0, null };
				Assert.Equal(0, Behind.Call(Client, "ProcessReply", Reply));
				Assert.Equal(0, Reply[1]);
				SBCMS.TElSignedCMSMessage Signed = CmsTests.Open((byte[])Reply[3]);
				Assert.Equal(SBPKICommon.TSBCMSAdvancedSignatureValidity.casvValid, Signed[0].InternalValidate(CmsTests.Storage(Pki.Cert("tsa", false)), null, null, null, null, null, null, 0));
				byte[] TSTInfo = new byte[Signed.Content.Size];
				Signed.Content.Read(ref TSTInfo, 0, TSTInfo.Length, 0);
				Assert.Equal(0, Client.TSPInfo.ParseCMS(TSTInfo, true));
				Assert.Equal(0, Behind.Call(Client, "MatchTSPRequirements", Hash));
				Assert.Equal(Hash, Client.TSPInfo.HashedData);
				Assert.Equal(BitConverter.GetBytes(Serial), SBUtils.__Global.TrimParam(Client.TSPInfo.SerialNumber));
				// a token for other data doesn't match the request
				Assert.Equal(0x14806, Behind.Call(Client, "MatchTSPRequirements", new byte[32]));
				// a rejection with a status text before its failure bits reads the same bits as one without
				object[] Plain = { new byte[] { 0x30, 0x09, 0x30, 0x07, 0x02, 0x01, 0x02, 0x03, 0x02, 0x07, 0x80 }, 0, 0, null };
				object[] Texted = { new byte[] { 0x30, 0x0E, 0x30, 0x0C, 0x02, 0x01, 0x02, 0x30, 0x03, 0x0C, 0x01, 0x78, 0x03, 0x02, 0x07, 0x80 }, 0, 0, null };
				Behind.Call(Client, "ProcessReply", Plain);
				Behind.Call(Client, "ProcessReply", Texted);
				Assert.NotEqual(0, Plain[2]);
				Assert.Equal(Plain[2], Texted[2]);
			}
		}
	}
}
