using System;
using System.IO;
using System.Text;
using SBTSPServer;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>J042.5 and J061.7: the tree's time-stamping authority over streams and a loopback HTTP host, and the TSP client.</summary>
	public class TspTests
	{
		static int Serial;

		/// <summary>The TSA, signing with the time-stamping certificate; each call a new serial number.</summary>
		internal static TElFileTSPServer Authority()
		{
			TElFileTSPServer Server = new TElFileTSPServer();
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
			Behind.Run("openssl", "ts -query -data ts.data -sha256 -out ts.tsq");
			File.WriteAllBytes(Pki.FileName("ts.tsr"), Answer(Authority(), Pki.Bytes("ts.tsq")));
			string Text = Behind.Run("openssl", "ts -reply -in ts.tsr -text");
			Assert.Contains("Status: Granted", Text);
			Assert.Contains("Policy OID: 1.2.3.4", Text);
			Assert.Contains("Verification: OK", Behind.Run("openssl", "ts -verify -data ts.data -in ts.tsr -CAfile ca.pem -untrusted tsa.pem"));
		}
	}
}
