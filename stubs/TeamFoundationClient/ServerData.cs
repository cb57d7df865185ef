// Stand-in for the work-item tracking client library: the server's data, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation
{
	/// <summary>
	/// A work-item server's projects, work-item types and work items, read from a file such as
	/// <code>
	/// &lt;workItemServer token="secret"&gt;
	///   &lt;project name="Demo"&gt;
	///     &lt;type name="Bug"&gt;&lt;field ref="Custom.Priority" name="Priority" type="Integer"/&gt;&lt;/type&gt;
	///     &lt;item type="Bug" System.Title="Crash" System.State="Active" Custom.Priority="1"/&gt;
	///   &lt;/project&gt;
	/// &lt;/workItemServer&gt;
	/// </code>
	/// A project with write="false" may not be written. Every type also has the system fields. Changes stay in
	/// memory for the life of the process.
	/// </summary>
	internal class ServerData
	{
		private static readonly Dictionary<string, ServerData> Servers = new Dictionary<string, ServerData>();

		internal readonly List<Project> Projects = new List<Project>();
		internal readonly List<WorkItemRecord> Items = new List<WorkItemRecord>();

		public string Token { get; private set; }

		/// <summary>The server that <paramref name="url"/> names, loaded on first use.</summary>
		public static ServerData Open(string url)
		{
			var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : url;
			if (!File.Exists(path))
				throw new IOException("TF31002: Unable to connect to the work item server " + url + ".");
			path = Path.GetFullPath(path);
			lock (Servers)
			{
				if (!Servers.TryGetValue(path, out var data))
					Servers[path] = data = Load(XDocument.Load(path).Root);
				return data;
			}
		}

		private static ServerData Load(XElement root)
		{
			var data = new ServerData { Token = (string)root.Attribute("token") };
			foreach (var p in root.Elements("project"))
			{
				var project = new Project(data, (string)p.Attribute("name"), (string)p.Attribute("write") != "false");
				data.Projects.Add(project);
				foreach (var t in p.Elements("type"))
					project.WorkItemTypes.Add(new WorkItemType(project, (string)t.Attribute("name"), t.Elements("field").Select(f => new FieldDefinition(
						(string)f.Attribute("ref"), (string)f.Attribute("name"), (FieldType)Enum.Parse(typeof(FieldType), (string)f.Attribute("type") ?? "String"), (string)f.Attribute("required") == "true"))));
				foreach (var i in p.Elements("item"))
				{
					var item = new WorkItem(project.WorkItemTypes[(string)i.Attribute("type")]);
					foreach (var a in i.Attributes().Where(a => a.Name != "type"))
						item.Fields[a.Name.LocalName].Value = a.Value;
					item.Save();
				}
			}
			return data;
		}
	}
}
