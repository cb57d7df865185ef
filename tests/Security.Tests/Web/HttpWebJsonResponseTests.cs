using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PELSANIA.RALSAVEL.RD.Web;
using Xunit;

namespace Security.Tests.Web
{
	public class Payload { public string Name { get; set; } public int Count { get; set; } }

	public class HttpWebJsonResponseTests
	{
		[Fact]
		public void ReadsResponseOnceAndDeserialisesJson()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			var serve = Task.Run(() =>
			{
				var ctx = listener.GetContext();
				var body = Encoding.UTF8.GetBytes("{\"Name\":\"abc\",\"Count\":3}");
				ctx.Response.ContentType = "application/json";
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			});
			var response = (HttpWebResponse)WebRequest.Create($"http://127.0.0.1:{port}/").GetResponse();
			var json = new HttpWebJsonResponse<Payload>(response);
			Assert.Equal("abc", json.Response.Name);
			Assert.Equal(3, json.Response.Count);
			Assert.Same(json.Response, json.Response);
			Assert.Contains("\"Count\":3", json.RawData);
			serve.Wait();
			listener.Stop();
		}
	}
}
