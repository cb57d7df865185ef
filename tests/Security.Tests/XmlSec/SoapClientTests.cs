using System.IO;
using System.Text;
using SBHTTPSClient;
using SBXMLSOAPClient;
using Security.Tests.Http;
using Xunit;

namespace Security.Tests.XmlSec
{
	public class SoapClientTests
	{
		/// A calculator service on loopback: Add's two integers come back as their sum, anything else as a SOAP 1.1 fault.
		static System.Net.HttpListener Calculator(int Port, StringBuilder Seen)
		{
			return Loopback.Serve(Port, ctx =>
			{
				string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
				lock (Seen) Seen.Append(ctx.Request.Headers["SOAPAction"] + " " + body);
				var doc = new System.Xml.XmlDocument();
				doc.LoadXml(body);
				var ns = new System.Xml.XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("c", "urn:calc");
				var add = doc.SelectSingleNode("//c:Add", ns);
				string reply;
				if (add != null)
				{
					ctx.Response.StatusCode = 200;
					int sum = int.Parse(add.SelectSingleNode("*[local-name()='a']").InnerText) + int.Parse(add.SelectSingleNode("*[local-name()='b']").InnerText);
					reply = "<c:AddResponse xmlns:c=\"urn:calc\"><sum>" + sum + "</sum></c:AddResponse>";
				}
				else
				{
					ctx.Response.StatusCode = 500;
					reply = "<s:Fault><faultcode>s:Client</faultcode><faultstring>unknown operation</faultstring></s:Fault>";
				}
				byte[] b = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + reply + "</s:Body></s:Envelope>");
				ctx.Response.ContentType = "text/xml; charset=utf-8";
				ctx.Response.OutputStream.Write(b, 0, b.Length);
				ctx.Response.Close();
			});
		}

		static TElXMLSOAPClient Client(int Port, string Operation)
		{
			var client = new TElXMLSOAPClient();
			client.HTTPClient = new TElHTTPSClient();
			client.URL = "http://127.0.0.1:" + Port + "/calc";
			client.OperationName = Operation;
			client.OperationNamespaceURI = "urn:calc";
			client.SOAPAction = "urn:calc#" + Operation;
			return client;
		}

		// Typed parameters go out in a SOAP 1.1 envelope with the SOAPAction header;
		// the operation's response parameters are read back
		[Fact]
		public void OperationIsCalledAndItsResponseRead()
		{
			int port = Loopback.FreePort();
			var seen = new StringBuilder();
			using (Calculator(port, seen))
			{
				var client = Client(port, "Add");
				client.AddIntegerParameter("a", 2);
				client.AddIntegerParameter("b", 3);
				client.SendMessage();
				Assert.Contains("urn:calc#Add", seen.ToString());
				Assert.Equal(200, client.HTTPStatusCode);
				Assert.Equal(1, client.ResponseParameterCount);
				Assert.Equal("sum", client.get_ResponseParameterNames(0));
				Assert.Equal("5", client.get_ResponseParameterValues(0));
			}
		}

		// A 500 reply is read as a SOAP fault
		[Fact]
		public void FaultReplyIsReadAsFault()
		{
			int port = Loopback.FreePort();
			using (Calculator(port, new StringBuilder()))
			{
				var client = Client(port, "Divide");
				client.AddIntegerParameter("a", 1);
				client.SendMessage();
				Assert.Equal(500, client.HTTPStatusCode);
				Assert.Equal(1, client.FaultCount);
				Assert.Equal("unknown operation", client.FaultString);
				Assert.Contains("Client", client.FaultCode);
			}
		}

		// Replies fed in without an HTTP client, one after the other: a SOAP 1.2 fault whose
		// detail is an application element, then a response that replaces it
		[Fact]
		public void RepliesFedInAreReadInTurn()
		{
			var client = new TElXMLSOAPClient { OperationName = "Add", OperationNamespaceURI = "urn:calc" };
			client.ProcessReply(500, new MemoryStream(Encoding.UTF8.GetBytes("<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\"><e:Body><e:Fault><e:Code><e:Value>e:Sender</e:Value></e:Code>"
				+ "<e:Reason><e:Text xml:lang=\"en\">bad input</e:Text></e:Reason><e:Detail><c:why xmlns:c=\"urn:calc\">b is missing</c:why></e:Detail></e:Fault></e:Body></e:Envelope>")));
			Assert.Equal("bad input", client.FaultString);
			Assert.Equal("b is missing", client.get_Faults(0).Detail);
			client.ProcessReply(200, new MemoryStream(Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><c:AddResponse xmlns:c=\"urn:calc\"><sum>5</sum></c:AddResponse></s:Body></s:Envelope>")));
			Assert.Equal(0, client.FaultCount);
			Assert.Equal(1, client.ResponseParameterCount);
			Assert.Equal("5", client.get_ResponseParameterValues(0));
		}

		// The envelope and an attachment go out as multipart/related (RFC 2387), the envelope
		// first and named as start; the peer finds the attachment by its Content-ID
		[Fact]
		public void AttachmentTravelsWithTheEnvelope()
		{
			int port = Loopback.FreePort();
			string contentType = null;
			using (Loopback.Serve(port, ctx =>
			{
				contentType = ctx.Request.ContentType;
				string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
				string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Split(';')[0].Trim('"');
				string[] parts = body.Split(new[] { boundary }, System.StringSplitOptions.None);
				string attachment = System.Array.Find(parts, x => x.Contains("<att1>"));
				string envelope = parts[1];
				attachment = attachment.Substring(attachment.IndexOf("\r\n\r\n") + 4).TrimEnd('\r', '\n');
				string reply = envelope.Contains("Store") ? "<c:StoreResponse xmlns:c=\"urn:calc\"><got>" + attachment + "</got></c:StoreResponse>" : "";
				byte[] b = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + reply + "</s:Body></s:Envelope>");
				ctx.Response.ContentType = "text/xml; charset=utf-8";
				ctx.Response.OutputStream.Write(b, 0, b.Length);
				ctx.Response.Close();
			}))
			{
				var client = Client(port, "Store");
				client.AddStringParameter("name", "note.txt");
				client.SendMessageWithAttachment("env0", "att1", "text/plain", new MemoryStream(Encoding.ASCII.GetBytes("attached text")), true);
				Assert.StartsWith("multipart/related", contentType);
				Assert.Contains("start=\"<env0>\"", contentType);
				Assert.Equal("attached text", client.get_ResponseParameterValues(0));
			}
		}
	}
}
