// Stand-in for the work-item service's REST API (_apis/wit, api-version 3.0): a loopback HTTP server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkItemService
{
	/// <summary>
	/// Serves the work items of a server file (see stubs/TeamFoundationClient) on http://127.0.0.1:port/:
	/// POST [project/]_apis/wit/wiql, GET _apis/wit/workitems/{id}[?asOf=], GET _apis/wit/workitems?ids=,
	/// PATCH _apis/wit/workitems/{id} and PATCH project/_apis/wit/workitems/${type} with a JSON patch of
	/// "/fields/..." operations. Requests sign in with Basic authentication, the server's token as password.
	/// </summary>
	public class Service : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _serverFile;
		private Thread _thread;

		public Service(string serverFile, int port = 0)
		{
			_serverFile = serverFile;
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Url = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Url);
		}

		public string Url { get; }

		public void Start()
		{
			_listener.Start();
			_thread = new Thread(() =>
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = _listener.GetContext();
					}
					catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
					{
						return;
					}
					Answer(context);
				}
			}) { IsBackground = true };
			_thread.Start();
		}

		public void Dispose()
		{
			_listener.Close();
			_thread?.Join(1000);
		}

		private void Answer(HttpListenerContext context)
		{
			int status;
			object reply;
			try
			{
				var auth = context.Request.Headers["Authorization"] ?? "";
				var token = auth.StartsWith("Basic ") ? Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2).Last() : null;
				var server = new TeamFoundationServer(_serverFile, new NetworkCredential("", token));
				server.Authenticate();
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				reply = Handle(new WorkItemStore(server), context.Request.HttpMethod, context.Request.Url, body);
				status = 200;
			}
			catch (UnauthorizedAccessException e)
			{
				status = 401;
				reply = new { message = e.Message };
			}
			catch (KeyNotFoundException e)
			{
				status = 404;
				reply = new { message = e.Message };
			}
			catch (Exception e)
			{
				status = 400;
				reply = new { message = e.Message };
			}
			var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private object Handle(WorkItemStore store, string method, Uri url, string body)
		{
			var segments = url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToList();
			var api = segments.IndexOf("_apis");
			if (api < 0 || api + 2 >= segments.Count || segments[api + 1] != "wit")
				throw new KeyNotFoundException("No resource at " + url.AbsolutePath);
			var project = string.Join("/", segments.Take(api));
			var resource = segments[api + 2].ToLowerInvariant();
			var argument = api + 3 < segments.Count ? segments[api + 3] : null;
			var query = System.Web.HttpUtility.ParseQueryString(url.Query);

			if (method == "POST" && resource == "wiql")
			{
				var items = store.Query((string)JObject.Parse(body)["query"], new Dictionary<string, string> { ["project"] = project });
				return new { queryType = "flat", workItems = items.Cast<WorkItem>().Select(i => new { id = i.Id, url = ItemUrl(i.Id) }) };
			}
			if (resource != "workitems")
				throw new KeyNotFoundException("No resource " + resource);
			if (method == "GET" && argument == null)
			{
				var ids = (query["ids"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
				var items = ids.Select(store.GetWorkItem).Select(ToJson).ToList();
				return new { count = items.Count, value = items };
			}
			if (method == "GET")
			{
				var asOf = query["asOf"];
				var item = asOf == null ? store.GetWorkItem(int.Parse(argument)) : store.GetWorkItem(int.Parse(argument), DateTime.Parse(asOf, CultureInfo.InvariantCulture));
				return ToJson(item ?? throw new KeyNotFoundException("Work item " + argument + " did not exist at " + asOf));
			}
			if (method == "PATCH" && argument != null)
			{
				WorkItem item;
				if (argument.StartsWith("$"))
				{
					var type = store.Projects[project]?.WorkItemTypes[argument.Substring(1)] ?? throw new KeyNotFoundException("No work item type " + argument.Substring(1) + " in project " + project);
					item = new WorkItem(type);
				}
				else
				{
					item = store.GetWorkItem(int.Parse(argument));
					item.Open();
				}
				foreach (var operation in JArray.Parse(body))
					Apply(item, operation);
				item.Save();
				return ToJson(item);
			}
			throw new KeyNotFoundException("No " + method + " on " + url.AbsolutePath);
		}

		/// <summary>Sets "/fields/Name" for an add or replace; a read-only field only keeps its own value.</summary>
		private static void Apply(WorkItem item, JToken operation)
		{
			var op = (string)operation["op"];
			var path = (string)operation["path"] ?? "";
			if ((op != "add" && op != "replace") || !path.StartsWith("/fields/"))
				throw new ArgumentException("Unsupported patch operation " + op + " " + path);
			var field = item.Fields[path.Substring(8)];
			var value = operation["value"]?.ToObject<object>();
			if (!field.FieldDefinition.IsReadOnly)
				field.Value = value;
			else if (!string.Equals(Convert.ToString(field.Value, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("The field " + field.ReferenceName + " is read-only.");
		}

		private object ToJson(WorkItem item)
		{
			var fields = new JObject();
			foreach (Field field in item.Fields)
				if (field.Value != null && field.ReferenceName != "System.Id")
					fields[field.ReferenceName] = JToken.FromObject(field.Value);
			return new { id = item.Id, rev = item.Revision, fields, url = ItemUrl(item.Id) };
		}

		private string ItemUrl(int id) => Url + "_apis/wit/workItems/" + id;
	}

	internal static class Program
	{
		/// <summary>WorkItemService.exe server.xml [port]: serves until stopped (Ctrl-C).</summary>
		private static void Main(string[] args)
		{
			var service = new Service(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
			service.Start();
			Console.WriteLine("Work-item service for " + args[0] + " at " + service.Url);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
