using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The restart program; with no service manager here its own catch ends the run.
	/// </summary>
	[Collection("DeviceService")]
	public class RestartServiceTests
	{
		[Fact]
		public void RestartReportsTheFailureWithoutAServiceManager()
		{
			var exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "RestartService.exe");
			using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true }))
			{
				var error = process.StandardError.ReadToEnd();
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
				Assert.NotEmpty(error.Trim());
			}
		}
	}
}
