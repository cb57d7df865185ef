using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>Part 023: the real xunit console runner run on a small test assembly, its results published as metrics.</summary>
	public class UnitTestingTests : HostActionTest
	{
		private const string Action = "RentaRel.DotNetUnitTesting.xUnitAction";

		private static readonly string Runner = Path.Combine(Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages"),
			"xunit.runner.console", "2.9.3", "tools", "net48", "xunit.console.exe");

		private static readonly string Sample = Path.Combine(Root, "tests", "SampleUnitTests", "bin", "Debug", "net48", "SampleUnitTests.dll");

		private static readonly string[] Switches = { "NoShadowCopying=true", "Quiet=false", "SerializeTests=false", "Diagnostics=false", "FailSkips=false" };

		[Fact]
		public void RunsTheRunnerAndPublishesItsResults()
		{
			Host.GetOptions("Testing Tools", ".Net Testing Tools").SetText("xUnitConsolePath", Runner);

			Assert.False(Run(Action, Join(Switches, "AssemblyFile=" + Sample, "IgnoreFailure=false", "XmlReportPath=" + InFolder("results.xml"), "NUnitResultPath=" + InFolder("nunit.xml"))));

			Assert.True(Logged("Metric Unit_Tests/Tests_Successful = 1"));
			Assert.True(Logged("Metric Unit_Tests/Tests_Failed = 1"));
			Assert.True(Logged("Metric Unit_Tests/Tests_Not_Run = 1"));
			Assert.True(Logged("Metric Unit_Tests/Test_Run_Name = xUnitAction"));
			Assert.True(LoggedStart("Metric Unit_Tests/Test_Results = <FBUnitTestRun "));
			Assert.True(File.Exists(InFolder("results.xml")), "the -xml report switch reaches the runner");
			Assert.True(File.Exists(InFolder("nunit.xml")), "a results file that was named is kept");
		}

		[Fact]
		public void ReadsTheRunnersTimesUnderACommaCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.True(Run(Action, Join(Switches, "ConsoleRunnerPath=" + Runner, "AssemblyFile=" + Sample, "IgnoreFailure=true")));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			string time = Host.Log.Single(l => l.StartsWith("Metric Unit_Tests/Tests_Run_Time = "));
			Assert.InRange(int.Parse(time.Substring(time.IndexOf('=') + 2)), 0, 60000);
		}

		[Fact]
		public void IgnoresFailuresWhenAskedAndReadsNoResultsFromOtherPrograms()
		{
			Assert.True(Run(Action, Join(Switches, "ConsoleRunnerPath=" + Runner, "AssemblyFile=" + Sample, "IgnoreFailure=true")));
			Assert.True(Logged("Metric Unit_Tests/Tests_Failed = 1"));

			Assert.True(Run(Action, Join(Switches, "ConsoleRunnerPath=/bin/true", "AssemblyFile=" + Sample, "IgnoreFailure=false")));
			Assert.True(Logged("Warning: No unit test results available."));

			Assert.False(Validate(Action));
			Assert.True(Logged("Invalid Options: The xUnit Console path has not been specified in the global options."));
			Assert.True(Logged("Invalid AssemblyFile: The path to the assembly which to test has not been specified."));
		}
	}
}
