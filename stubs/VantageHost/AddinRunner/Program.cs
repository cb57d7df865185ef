// Does the device service's part for one add-in: loads the add-in assembly through MEF, takes its
// exported IAddin, hands it one request and prints the response as JSON.
// AddinRunner.exe ADDIN.dll CONTRACT COMMAND [PAYLOAD]
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Contract;

namespace VantageHost.AddinRunner
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: AddinRunner.exe ADDIN.dll CONTRACT COMMAND [PAYLOAD]");
				return 2;
			}
			using (var container = new CompositionContainer(new AssemblyCatalog(Path.GetFullPath(args[0]))))
			{
				var addin = container.GetExportedValues<IAddin>().Single();
				var response = addin.HandleRequest(new Request
				{
					Contract = args[1],
					Command = args[2],
					Payload = args.Length > 3 ? args[3] : string.Empty
				}, progress => Console.WriteLine("progress: " + progress.ToJson()));
				Console.WriteLine(addin.Name + ": " + response.ToJson());
			}
			return 0;
		}
	}
}
