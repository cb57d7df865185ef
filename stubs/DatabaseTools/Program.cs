// Stand-in for the database compare and documentation tools that part 026 runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace DatabaseTool
{
	/// <summary>
	/// Run as SchemaCompare, DataCompare or DatabaseDoc with the tools' switches (/Name:value; /Argfile and /Project
	/// name files of such switches, one a line). A database server is a folder and a database a folder in it
	/// (/Server1:/srv /Database1:app is /srv/app) holding a file per object: *.sql scripts for the schema, *.csv
	/// tables (a header line, then rows) for the data. A scripts folder has the same shape; a snapshot is one file of
	/// sections headed "--- name". Exit codes: 0 done, 3 switch given twice, 8 switch without the one it needs,
	/// 34 invalid value, 63 identical, 64 usage, 74 output exists without /Force, 79 different with
	/// /AssertIdentical, 126 database not found, 400 mutually exclusive switches.
	/// </summary>
	internal static class Program
	{
		private static readonly string[] Known =
		{
			"Server1", "Database1", "UserName1", "Password1", "Scripts1", "Snapshot1", "Server2", "Database2", "UserName2", "Password2",
			"Scripts2", "Snapshot2", "MakeScripts", "MakeSnapShot", "Report", "ReportType", "ScriptFile", "SyncScriptEncoding", "Synchronize",
			"Force", "Include", "AssertIdentical", "AbortOnWarnings", "LogLevel", "OutputWidth", "Options", "ShowWarnings",
			"ReportAllObjectsWithDifferences", "Filter", "IgnoreParserErrors", "IgnoreSourceCaseSensitivity", "deploy", "deployallobjects",
			"ComparisonKeys", "IncludeColumns", "ExcludeColumns", "Export", "OutputProject", "Server", "Database", "UserName", "Password",
			"AllDbs", "FileType", "Page",
		};

		private class ToolException : Exception
		{
			public ToolException(int code, string message) : base(message)
			{
				Code = code;
			}

			public int Code { get; }
		}

		private static int Main(string[] args)
		{
			try
			{
				var switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				Parse(args, switches);
				switch (Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location))
				{
					case "DataCompare":
						return Compare(switches, ".csv");
					case "DatabaseDoc":
						return Document(switches);
					default:
						return Compare(switches, ".sql");
				}
			}
			catch (ToolException e)
			{
				Console.Error.WriteLine(e.Message);
				return e.Code;
			}
		}

		private static void Parse(IEnumerable<string> args, Dictionary<string, string> switches)
		{
			foreach (var arg in args)
			{
				var match = Regex.Match(arg, "^/([A-Za-z0-9]+)(?::(.*))?$");
				var name = match.Groups[1].Value;
				if (!match.Success || !Known.Contains(name, StringComparer.OrdinalIgnoreCase) && !name.Equals("Argfile", StringComparison.OrdinalIgnoreCase) && !name.Equals("Project", StringComparison.OrdinalIgnoreCase))
					throw new ToolException(64, "Unknown switch " + arg);
				if (switches.ContainsKey(name))
					throw new ToolException(3, "The switch /" + name + " was given twice.");
				switches[name] = match.Groups[2].Value;
				if (name.Equals("Argfile", StringComparison.OrdinalIgnoreCase) || name.Equals("Project", StringComparison.OrdinalIgnoreCase))
				{
					if (!File.Exists(switches[name]))
						throw new ToolException(64, "The file " + switches[name] + " of /" + name + " does not exist.");
					Parse(File.ReadAllLines(switches[name]).Where(l => l.Trim().Length > 0).Select(l => l.Trim()), switches);
				}
			}
		}

		private static string Get(Dictionary<string, string> switches, string name) => switches.TryGetValue(name, out var value) ? value : null;

		private static void Needs(Dictionary<string, string> switches, string name, string needed)
		{
			if (switches.ContainsKey(name) && !switches.ContainsKey(needed))
				throw new ToolException(8, "/" + name + " needs /" + needed + ".");
		}

		private static void OneOf(Dictionary<string, string> switches, string name, params string[] values)
		{
			var value = Get(switches, name);
			if (value != null && !values.Contains(value, StringComparer.OrdinalIgnoreCase))
				throw new ToolException(34, "/" + name + ":" + value + " is not one of " + string.Join(", ", values) + ".");
		}

		/// <summary>An output file may only be replaced with /Force.</summary>
		private static string Output(Dictionary<string, string> switches, string name)
		{
			var path = Get(switches, name);
			if (path != null && File.Exists(path) && !switches.ContainsKey("Force"))
				throw new ToolException(74, "The file " + path + " exists; use /Force to replace it.");
			return path;
		}

		/// <summary>The objects of source 1 or 2: a database, a scripts folder or a snapshot; null when none is named.</summary>
		private static Dictionary<string, string> Read(Dictionary<string, string> switches, string n, string extension, out string location)
		{
			Needs(switches, "Database" + n, "Server" + n);
			location = Get(switches, "Scripts" + n) ?? Get(switches, "Snapshot" + n);
			if (switches.ContainsKey("Server" + n))
			{
				location = Path.Combine(Get(switches, "Server" + n), Get(switches, "Database" + n) ?? "");
				if (!Directory.Exists(location) || !switches.ContainsKey("Database" + n))
					throw new ToolException(126, "Cannot open database " + Get(switches, "Database" + n) + " on server " + Get(switches, "Server" + n) + ".");
			}
			if (location == null)
				return null;
			var filter = new Regex("^" + Regex.Escape(Get(switches, "Filter") ?? "*").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
			if (File.Exists(location))
				return Regex.Split(File.ReadAllText(location), "^--- ", RegexOptions.Multiline).Skip(1)
					.Select(s => s.Split(new[] { '\n' }, 2)).Where(s => filter.IsMatch(s[0].Trim())).ToDictionary(s => s[0].Trim(), s => s.Length > 1 ? s[1] : "");
			if (!Directory.Exists(location))
				throw new ToolException(64, "The scripts folder or snapshot " + location + " does not exist.");
			var folder = location;
			return Directory.GetFiles(folder, "*" + extension, SearchOption.AllDirectories)
				.Select(f => new { Name = f.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/'), File = f })
				.Select(o => new { Name = o.Name.Substring(0, o.Name.Length - extension.Length), o.File })
				.Where(o => filter.IsMatch(o.Name)).ToDictionary(o => o.Name, o => File.ReadAllText(o.File));
		}

		private static void Write(string location, Dictionary<string, string> objects, string extension)
		{
			if (!Directory.Exists(location))
			{
				File.WriteAllText(location, string.Concat(objects.OrderBy(o => o.Key).Select(o => "--- " + o.Key + "\n" + o.Value)));
				return;
			}
			foreach (var file in Directory.GetFiles(location, "*" + extension, SearchOption.AllDirectories))
				File.Delete(file);
			foreach (var o in objects)
			{
				var file = Path.Combine(location, o.Key + extension);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, o.Value);
			}
		}

		private static int Compare(Dictionary<string, string> switches, string extension)
		{
			Needs(switches, "ReportType", "Report");
			Needs(switches, "SyncScriptEncoding", "ScriptFile");
			OneOf(switches, "LogLevel", "none", "error", "warnings", "verbose");
			OneOf(switches, "AbortOnWarnings", "none", "medium", "high");
			OneOf(switches, "ReportType", "simple", "html", "xml");
			OneOf(switches, "Include", "identical");
			OneOf(switches, "SyncScriptEncoding", "ascii", "utf8", "unicode");

			var one = Read(switches, "1", extension, out var from) ?? throw new ToolException(64, "No source: /Server1 and /Database1, /Scripts1 or /Snapshot1.");
			if (switches.ContainsKey("MakeScripts") || switches.ContainsKey("MakeSnapShot"))
			{
				var target = Get(switches, "MakeScripts") ?? Output(switches, "MakeSnapShot");
				Write(target, one, extension);
				Console.WriteLine("Wrote " + one.Count + " objects of " + from + " to " + target + ".");
				return 0;
			}

			var two = Read(switches, "2", extension, out var to) ?? throw new ToolException(64, "No target: /Server2 and /Database2, /Scripts2 or /Snapshot2.");
			var report = Output(switches, "Report");
			var script = Output(switches, "ScriptFile");
			var differences = new List<string>();
			var statements = new List<string>();
			foreach (var name in one.Keys.Union(two.Keys).OrderBy(n => n))
			{
				if (!two.ContainsKey(name))
				{
					differences.Add(name + ": only in " + from);
					statements.Add(extension == ".sql" ? one[name] : "-- create table " + name + "\n" + one[name]);
				}
				else if (!one.ContainsKey(name))
				{
					differences.Add(name + ": only in " + to);
					statements.Add("DROP " + (extension == ".sql" ? "OBJECT " : "TABLE ") + name + ";");
				}
				else if (extension == ".sql" && one[name].Trim() != two[name].Trim())
				{
					differences.Add(name + ": different");
					statements.Add(one[name]);
				}
				else if (extension == ".csv")
					CompareRows(switches, name, one[name], two[name], differences, statements);
			}

			foreach (var difference in differences)
				Console.WriteLine(difference);
			Console.WriteLine(differences.Count + " differences between " + from + " and " + to + ".");
			if (report != null)
				File.WriteAllText(report, Get(switches, "ReportType")?.ToLowerInvariant() == "html"
					? "<html><body><h1>" + WebUtility.HtmlEncode(from + " : " + to) + "</h1><ul>" + string.Concat(differences.Select(d => "<li>" + WebUtility.HtmlEncode(d) + "</li>")) + "</ul></body></html>"
					: from + " : " + to + "\n" + string.Join("\n", differences) + "\n");
			if (script != null)
				File.WriteAllText(script, string.Join("\n", statements) + "\n", Get(switches, "SyncScriptEncoding")?.ToLowerInvariant() == "unicode" ? Encoding.Unicode : Get(switches, "SyncScriptEncoding")?.ToLowerInvariant() == "ascii" ? Encoding.ASCII : new UTF8Encoding(false));
			if (switches.ContainsKey("Export"))
				File.WriteAllText(Path.Combine(Get(switches, "Export"), "differences.csv"), "difference\n" + string.Join("\n", differences) + "\n");
			if (switches.ContainsKey("OutputProject"))
				File.WriteAllLines(Get(switches, "OutputProject"), switches.Where(s => s.Key != "OutputProject" && s.Key != "Project").Select(s => "/" + s.Key + (s.Value.Length > 0 ? ":" + s.Value : "")));
			if ((switches.ContainsKey("Synchronize") || switches.ContainsKey("deploy") || switches.ContainsKey("deployallobjects")) && differences.Count > 0)
			{
				Write(to, one, extension);
				Console.WriteLine("Synchronized " + to + " with " + from + ".");
			}

			if (differences.Count == 0)
				return switches.ContainsKey("Include") ? 0 : 63;
			return switches.ContainsKey("AssertIdentical") ? 79 : 0;
		}

		/// <summary>Rows keyed by /ComparisonKeys (else the first column), compared on /IncludeColumns or all but /ExcludeColumns.</summary>
		private static void CompareRows(Dictionary<string, string> switches, string table, string one, string two, List<string> differences, List<string> statements)
		{
			var header = one.Split('\n')[0].Trim().Split(',');
			Func<string, string[]> list = name => (Get(switches, name) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
			var keys = list("ComparisonKeys").DefaultIfEmpty(header[0]).Select(c => Array.IndexOf(header, c)).ToArray();
			var compared = (list("IncludeColumns").Any() ? list("IncludeColumns") : header.Except(list("ExcludeColumns"))).Select(c => Array.IndexOf(header, c)).ToArray();
			if (keys.Concat(compared).Any(i => i < 0))
				throw new ToolException(34, "A column of /ComparisonKeys, /IncludeColumns or /ExcludeColumns is not in table " + table + ".");
			Func<string, Dictionary<string, string[]>> rows = text => text.Split('\n').Skip(1).Where(l => l.Trim().Length > 0)
				.Select(l => l.Trim().Split(',')).ToDictionary(r => string.Join(",", keys.Select(k => r[k])));
			var left = rows(one);
			var right = rows(two);
			Func<string[], IEnumerable<int>, string> where = (row, columns) => string.Join(" AND ", columns.Select(c => header[c] + " = '" + row[c] + "'"));
			foreach (var key in left.Keys.Union(right.Keys))
			{
				if (!right.ContainsKey(key))
				{
					differences.Add(table + " [" + key + "]: only in source");
					statements.Add("INSERT INTO " + table + " VALUES ('" + string.Join("', '", left[key]) + "');");
				}
				else if (!left.ContainsKey(key))
				{
					differences.Add(table + " [" + key + "]: only in target");
					statements.Add("DELETE FROM " + table + " WHERE " + where(right[key], keys) + ";");
				}
				else if (compared.Any(c => left[key][c] != right[key][c]))
				{
					differences.Add(table + " [" + key + "]: different");
					statements.Add("UPDATE " + table + " SET " + where(left[key], compared).Replace(" AND ", ", ") + " WHERE " + where(left[key], keys) + ";");
				}
			}
		}

		/// <summary>Writes database.html (or .md, .txt), each object with its script, beside the /Project file or else in the current folder.</summary>
		private static int Document(Dictionary<string, string> switches)
		{
			if (switches.ContainsKey("Database") && switches.ContainsKey("AllDbs"))
				throw new ToolException(400, "/Database and /AllDbs can't be given together.");
			Needs(switches, "Database", "Server");
			Needs(switches, "AllDbs", "Server");
			OneOf(switches, "FileType", "html", "md", "txt");
			if (!switches.ContainsKey("Database") && !switches.ContainsKey("AllDbs"))
				throw new ToolException(64, "No database: /Server with /Database or /AllDbs, or a /Project that names them.");

			var server = Get(switches, "Server");
			var databases = switches.ContainsKey("AllDbs") && Directory.Exists(server) ? Directory.GetDirectories(server).Select(Path.GetFileName).ToArray() : new[] { Get(switches, "Database") };
			var type = (Get(switches, "FileType") ?? "html").ToLowerInvariant();
			foreach (var database in databases)
			{
				var objects = Read(new Dictionary<string, string> { ["Server1"] = server, ["Database1"] = database }, "1", ".sql", out var location);
				var title = Get(switches, "Page") ?? database;
				var text = type == "html"
					? "<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>" + WebUtility.HtmlEncode(title) + "</h1>" + string.Concat(objects.OrderBy(o => o.Key).Select(o => "<h2>" + WebUtility.HtmlEncode(o.Key) + "</h2><pre>" + WebUtility.HtmlEncode(o.Value) + "</pre>")) + "</body></html>"
					: "# " + title + "\n" + string.Concat(objects.OrderBy(o => o.Key).Select(o => "\n## " + o.Key + "\n\n" + o.Value));
				File.WriteAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Get(switches, "Project") ?? database)), database + "." + type), text);
				Console.WriteLine("Documented " + objects.Count + " objects of " + location + " in " + database + "." + type + ".");
			}
			return 0;
		}
	}
}
