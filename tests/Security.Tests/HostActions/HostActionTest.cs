using System;
using System.IO;
using System.Linq;
using RentaRel.CustomActionApi.Host;
using RentaRel.CustomActionApi.Interop;

namespace Security.Tests.HostActions
{
	/// <summary>Runs the plug-in's actions the way the host does (stubs/RentaRel.CustomActionApi), in a scratch folder.</summary>
	public abstract class HostActionTest : IDisposable
	{
		protected readonly ActionHost Host = new ActionHost();
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "host-actions-" + Guid.NewGuid().ToString("N"));

		protected HostActionTest()
		{
			Directory.CreateDirectory(Folder);
		}

		public virtual void Dispose() => Directory.Delete(Folder, true);

		/// <summary>The repository's root, above the tests' output folder.</summary>
		protected static string Root
		{
			get
			{
				var dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "Security.sln")))
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				return dir;
			}
		}

		protected static string[] Join(string[] first, params string[] more) => first.Concat(more).ToArray();

		protected string InFolder(string name) => Path.Combine(Folder, name);

		/// <summary>Creates the named action of the plug-in, sets its properties ("Name=Value") and runs it.</summary>
		protected bool Run(string action, params string[] properties) => Host.Run(Create(action), LastProperties = Properties(properties));

		/// <summary>The properties of the action that ran last, as it left them.</summary>
		protected PropertyStore LastProperties { get; private set; }

		protected bool Validate(string action, params string[] properties) => Host.Validate(Create(action), Properties(properties));

		protected bool Logged(string line) => Host.Log.Contains(line);

		protected bool LoggedStart(string start) => Host.Log.Any(l => l.StartsWith(start));

		private static ICustomAction Create(string action) =>
			(ICustomAction)Activator.CreateInstance(typeof(RentaRel.MicrosoftDeployment.ProjectAction).Assembly.GetType(action, true), true);

		private static PropertyStore Properties(string[] properties)
		{
			var store = new PropertyStore();
			foreach (var p in properties)
				store.SetText(p.Substring(0, p.IndexOf('=')), p.Substring(p.IndexOf('=') + 1));
			return store;
		}
	}
}
