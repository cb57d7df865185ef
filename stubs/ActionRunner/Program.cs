// Stand-in for the build-automation host program: does the host's part for plug-in actions and no more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RentaRel.CustomActionApi.Host;
using RentaRel.CustomActionApi.Interop;

namespace ActionRunner
{
	/// <summary>
	/// ActionRunner.exe plugin.dll [-option Category/Page/Property=Value] [-var Name=Value] [-fileset Name=Folder|Mask]
	///   Action.Type [Property=Value]... [+ Action.Type [Property=Value]...]
	/// Creates each named action, sets its properties (true/false and whole numbers are typed, "\n" starts a new
	/// line), validates and runs it in one project, and prints the log and the project's variables. Exit code 0 when
	/// every action succeeded, 1 when one was not valid or failed (the actions after it don't run), 2 for a wrong
	/// command line.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			try
			{
				return Run(args);
			}
			catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is TypeLoadException)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: ActionRunner plugin.dll [-option Category/Page/Property=Value] [-var Name=Value] [-fileset Name=Folder|Mask] Action.Type [Property=Value]... [+ Action.Type ...]");
				return 2;
			}
		}

		private static int Run(string[] args)
		{
			var plugin = Assembly.LoadFrom(args[0]);
			var host = new ActionHost { Output = Console.Out };
			var i = 1;
			for (; i + 1 < args.Length && args[i].StartsWith("-"); i += 2)
			{
				var setting = Split(args[i + 1]);
				if (args[i] == "-var")
					host.Variables[setting.Key] = setting.Value;
				else if (args[i] == "-fileset")
					host.FileSets[setting.Key] = new FileSet(setting.Value.Split('|')[0], setting.Value.Split('|').ElementAtOrDefault(1) ?? "*");
				else
				{
					var page = setting.Key.Split('/');
					host.GetOptions(page[0], page[1]).SetText(page[2], setting.Value);
				}
			}

			var result = 0;
			foreach (var step in Steps(args.Skip(i)))
			{
				var type = plugin.GetType(step[0], true);
				var action = (ICustomAction)Activator.CreateInstance(type, true);
				var properties = new PropertyStore();
				foreach (var property in step.Skip(1).Select(Split))
					properties.SetText(property.Key, property.Value);

				if (!host.Run(action, properties, type.Name))
				{
					result = 1;
					break;
				}
			}

			foreach (var variable in host.Variables)
				Console.WriteLine("Variable " + variable.Key + " = " + variable.Value);
			return result;
		}

		private static KeyValuePair<string, string> Split(string setting)
		{
			var equals = setting.IndexOf('=');
			if (equals < 1)
				throw new ArgumentException("Expected Name=Value, not " + setting);
			return new KeyValuePair<string, string>(setting.Substring(0, equals), setting.Substring(equals + 1).Replace("\\n", "\n"));
		}

		private static IEnumerable<List<string>> Steps(IEnumerable<string> args)
		{
			var step = new List<string>();
			foreach (var arg in args)
			{
				if (arg == "+")
				{
					yield return step;
					step = new List<string>();
				}
				else
					step.Add(arg);
			}
			yield return step;
		}
	}
}
