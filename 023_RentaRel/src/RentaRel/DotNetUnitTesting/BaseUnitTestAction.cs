/*
 * Runs a console test runner as an external program, then reads the NUnit-format XML it writes,
 * turns it into an FBUnitTestRun and publishes it as metrics. GetCommandLine builds the arguments
 * and stores the results path, whether that path is a temp file to delete, and the start time in
 * instance fields. InterpretResult later reads those fields through GetResultsFileName and
 * GetDeleteResultsFile, so GetCommandLine must run first on the same instance. The base class
 * serializes the parsed run to XML, sends it with summary counts, and then judges the exit code.
 */
using System;
using RentaRel.CustomActionApi;
using System.IO;
using System.Xml.Serialization;
using SolviRia.SelneLioServer.ServerAPI;

namespace RentaRel.DotNetUnitTesting
{
	/// <summary>
	/// Subclasses say where the results are and whether to delete them, and parse them by
	/// overriding InterpretUnitTestResults; the default parse returns null, so nothing is
	/// published.
	/// </summary>
	public abstract class BaseUnitTestAction : ExecuteProgramAction
	{
		const string Property_IgnoreFailure = "IgnoreFailure";

		public bool IgnoreFailure
		{
			get { return (bool)GetProperty(Property_IgnoreFailure); }
			set { SetProperty(Property_IgnoreFailure, value); }
		}

		protected abstract bool GetDeleteResultsFile();

		protected abstract string GetResultsFileName();

		/// <summary>
		/// Results are published before the exit code is checked, so metrics go out even when the
		/// step fails. Returns false only for a nonzero code with IgnoreFailure off; exit code 1
		/// with IgnoreFailure true still yields true.
		/// </summary>
		public override bool InterpretResult(int resultCode)
		{
			PublishResults(InterpretUnitTestResults(GetResultsFileName(), GetDeleteResultsFile()));
			if(resultCode != 0 && (!IgnoreFailure))
				return false;

			return true;
		}

		protected virtual FBUnitTestRun InterpretUnitTestResults(string resultsFile, bool deleteFile)
		{
			return null;
		}

		/// <summary>
		/// A null run means no results file or unloadable XML; in that case no metric at all is
		/// sent.
		/// </summary>
		void PublishResults(FBUnitTestRun testRun)
		{
			if(testRun == null)
				return;

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(FBUnitTestRun));

			using(MemoryStream stream = new MemoryStream())
			{

				xmlSerializer.Serialize(stream, testRun);

				stream.Seek(0, System.IO.SeekOrigin.Begin);

				using(StreamReader rdr = new StreamReader(stream))
				{
					string xmlOut = rdr.ReadToEnd();
					//remove the xml header

					//yes - there is a clever way to do this however it doesn't seem to work with Xml Serializers declaration insertion.
					int startAt = xmlOut.IndexOf(Environment.NewLine) + Environment.NewLine.Length;
					// Keeps only the text after the first newline, which drops the XML declaration
					// line that XmlSerializer writes first. If no newline is found, IndexOf gives
					// -1 and startAt becomes NewLine.Length - 1.
					xmlOut = xmlOut.Substring(startAt);
					Context.SendStringMetric("Unit_Tests", "Test_Results", xmlOut);
				}
			}

			Context.SendStringMetric("Unit_Tests", "Test_Run_Name", testRun.Name);
			Context.SendIntegerMetric("Unit_Tests", "Tests_Successful", testRun.TotalPassed);
			Context.SendIntegerMetric("Unit_Tests", "Tests_Failed", testRun.TotalFailed);
			Context.SendIntegerMetric("Unit_Tests", "Tests_Not_Run", testRun.TotalNotRun);
			// TotalDuration is the sum of per-test times in milliseconds, cast to int for the
			// integer metric.
			Context.SendIntegerMetric("Unit_Tests", "Tests_Run_Time", (int)testRun.TotalDuration);
		}
	}

	public class xUnitAction : BaseUnitTestAction
	{
		const string Option_Category = "Testing Tools";
		const string Option_Name = ".Net Testing Tools";
		const string OptionProperty_xUnitConsolePath = "xUnitConsolePath"; 

		const string Property_AssemblyFile = "AssemblyFile";
		const string Property_NoShadow = "NoShadowCopying";
		const string Property_ConfigFile = "ConfigFilePath";
		const string Property_XmlReportFile = "XmlReportPath";
		const string Property_HtmlReportFile = "HtmlReportPath";
		const string Property_JUnitReportFile = "JUnitResultPath";
		const string Property_NUnitReportFile = "NUnitResultPath";
		const string Property_Quiet = "Quiet";
		const string Property_Serialize = "SerializeTests";
		const string Property_Diagnostics = "Diagnostics";
		const string Property_FailSkips = "FailSkips";
		const string Property_ConsoleRunnerPath = "ConsoleRunnerPath";

		/// <summary>
		/// A ConsoleRunnerPath set on this action wins. Only when it is null or empty is the global
		/// option under "Testing Tools" / ".Net Testing Tools" used.
		/// </summary>
		public string xUnitConsolePath
		{
			get
			{

				var scriptPath = GetString(Property_ConsoleRunnerPath);
				if(string.IsNullOrEmpty(scriptPath))
					return GetOptionString(Option_Category, Option_Name, OptionProperty_xUnitConsolePath);
				return scriptPath;
			}
		}

		public string AssemblyFile
		{
			get { return GetString(Property_AssemblyFile); }
			set { SetProperty(Property_AssemblyFile, value); }
		}

		public bool NoShadowCopying
		{
			get { return (bool)GetProperty(Property_NoShadow); }
			set { SetProperty(Property_NoShadow, value); }
		}
		public string ConfigFilePath
		{
			get { return GetString(Property_ConfigFile); }
			set { SetProperty(Property_ConfigFile, value); }
		}

		public string XmlReportFile
		{
			get { return GetString(Property_XmlReportFile); }
			set { SetProperty(Property_XmlReportFile, value); }
		}

		public string HtmlReportFile
		{
			get { return GetString(Property_HtmlReportFile); }
			set { SetProperty(Property_HtmlReportFile, value); }
		}

		public string JUnitResultsFile
		{
			get { return GetString(Property_JUnitReportFile); }
			set { SetProperty(Property_JUnitReportFile, value); }
		}

		public string NUnitResultsFile
		{
			get { return GetString(Property_NUnitReportFile); }
			set { SetProperty(Property_NUnitReportFile, value); }
		}

		public bool Quiet
		{
			get { return (bool)GetProperty(Property_Quiet); }
			set { SetProperty(Property_Quiet, value); }
		}

		public bool Serialize
		{
			get { return (bool)GetProperty(Property_Serialize); }
			set { SetProperty(Property_Serialize, value); }
		}

		public bool Diagnostics
		{
			get { return (bool)GetProperty(Property_Diagnostics); }
			set { SetProperty(Property_Diagnostics, value); }
		}

		public bool FailSkips
		{
			get { return (bool)GetProperty(Property_FailSkips); }
			set { SetProperty(Property_FailSkips, value); }
		}

		/// <summary>
		/// Set at the end of GetCommandLine, then advanced test by test during parsing, so after
		/// parsing it holds the last test's end time.
		/// </summary>
		DateTime _executionStarted;

		/// <summary>
		/// Chosen in GetCommandLine. _deleteNUnitResults is set true only on the branch that
		/// creates a temp file.
		/// </summary>
		string _NUnitResultsFile;
		bool _deleteNUnitResults = false;

		protected override bool GetDeleteResultsFile()
		{
			return _deleteNUnitResults;
		}

		protected override string GetResultsFileName()
		{
			return _NUnitResultsFile;
		}

		/// <summary>
		/// Adds the assembly, the optional config, the flags and then the report switches. NUnit
		/// output is always requested because it is the file parsed afterwards, whether or not the
		/// user asked for it.
		/// </summary>
		public override bool GetCommandLine(CommandLineBuilder commandLine)
		{
			commandLine.AddArgument(ExpandProperty(Property_AssemblyFile), Quoting.DoubleQuote);
			if(!String.IsNullOrEmpty(ExpandProperty(Property_ConfigFile)))
				commandLine.AddArgument(ExpandProperty(Property_ConfigFile), Quoting.DoubleQuote);
			commandLine.AddArgument("-nologo");
			if(NoShadowCopying)
				commandLine.AddArgument("-noshadow");
			if(Quiet)
				commandLine.AddArgument("-quiet");
			if(Serialize)
				commandLine.AddArgument("-serialize");
			if(Diagnostics)
				commandLine.AddArgument("-diagnostics");
			if(FailSkips)
				commandLine.AddArgument("-failskips");

			_NUnitResultsFile = ExpandProperty(Property_NUnitReportFile);
			if(String.IsNullOrEmpty(_NUnitResultsFile))
			{
				// GetTempFileName creates an empty file. If the runner never writes it, Load
				// throws XmlException, and parsing warns and returns null.
				_NUnitResultsFile = Path.GetTempFileName();
				_deleteNUnitResults = true;
			}
			commandLine.AddArgument("-nunit", _NUnitResultsFile, Quoting.DoubleQuote);
			if(!String.IsNullOrEmpty(ExpandProperty(Property_XmlReportFile)))
				commandLine.AddArgument("-xml", ExpandProperty(Property_XmlReportFile), Quoting.DoubleQuote);
			if(!String.IsNullOrEmpty(ExpandProperty(Property_JUnitReportFile)))
				commandLine.AddArgument("-junit", ExpandProperty(Property_JUnitReportFile), Quoting.DoubleQuote);
			if(!String.IsNullOrEmpty(ExpandProperty(Property_HtmlReportFile)))
				commandLine.AddArgument("-html", ExpandProperty(Property_HtmlReportFile), Quoting.DoubleQuote);

			// Taken after the arguments are built; it becomes the first test's StartTime.
			_executionStarted = DateTime.Now;
			return true;
		}

		public override string GetExecutablePath()
		{
			// The configured path may contain expressions, so it is expanded before use.
			return ExpandExpression(xUnitConsolePath);
		}

		/// <summary>
		/// Checks the raw, unexpanded values. A missing runner path is reported against the global
		/// options, and a missing assembly against the AssemblyFile property.
		/// </summary>
		public override void Validate()
		{
			if(String.IsNullOrEmpty(xUnitConsolePath))
				SendOptionsValidationError("The xUnit Console path has not been specified in the global options.");

			if(String.IsNullOrEmpty(AssemblyFile))
				SendValidationError(Property_AssemblyFile, "The path to the assembly which to test has not been specified.");
		}

		/// <summary>
		/// Returns null if the file is missing or is not loadable XML. The finally block deletes a
		/// temp file even when parsing returns early or throws, and swallows any delete error.
		/// </summary>
		protected override FBUnitTestRun InterpretUnitTestResults(string resultsFile, bool deleteFile)
		{

			if(File.Exists(resultsFile))
			{
				try
				{
					FBUnitTestRun result = new FBUnitTestRun();

					int totalPassed = 0;
					int totalFailed = 0;
					int totalTests = 0;
					int totalNotRun = 0;
					long durationTotal = 0;

					System.Xml.XmlDocument resultsDoc = new System.Xml.XmlDocument();
					try
					{
						resultsDoc.Load(resultsFile);
					}
					catch(System.Xml.XmlException)
					{
						SendMessage("No unit test results available.", MessageType.Warning);
						return null;
					}

					// "//test-case" matches test-case elements at any depth, so nested suites are
					// flattened into one array in document order.
					System.Xml.XmlNodeList resultNodes = resultsDoc.SelectNodes("//test-case");

					result.Results = new FBUnitTestResult[resultNodes.Count];

					for(int i = 0; i < resultNodes.Count; i++)
					{
						result.Results[i] = new FBUnitTestResult();
						System.Xml.XmlNode node = resultNodes[i];
						FBUnitTestResult resultElement = result.Results[i];

						// A missing name or executed attribute makes .Value throw
						// NullReferenceException. That is not caught here and leaves the method
						// after the finally block runs.
						resultElement.Name = node.Attributes["name"].Value;
						resultElement.Executed = Boolean.Parse(node.Attributes["executed"].Value);

						// Result is read only for executed tests, so tests that were not run keep
						// Result false.
						if(resultElement.Executed)
							resultElement.Result = Boolean.Parse(node.Attributes["success"].Value);

						if(resultElement.Executed)
						{
							if(resultElement.Result)
								totalPassed++;
							else
								totalFailed++;
							// totalTests counts only executed tests, so TotalRun always equals
							// TotalPassed + TotalFailed.
							totalTests++;
						}
						else
							totalNotRun++;

						try
						{
							// Seconds are parsed with the invariant culture and converted to
							// milliseconds. For example, "0.0125" becomes 12.5, which Math.Round
							// rounds to even as 12. A missing or malformed time becomes 0.
							resultElement.Time = (long)Math.Round(Decimal.Parse(node.Attributes["time"].Value, System.Globalization.CultureInfo.InvariantCulture) * 1000);
						}
						catch
						{
							resultElement.Time = 0;
						}
						
						durationTotal += resultElement.Time;

						resultElement.StartTime = _executionStarted;

						// Times are laid end to end from _executionStarted. If that is
						// 10:00:00.000 and the times are 12 and 30 ms, the tests span
						// 10:00:00.000–.012 and .012–.042.
						_executionStarted = _executionStarted.AddMilliseconds(resultElement.Time);
						resultElement.EndTime = _executionStarted;

						// Tests that were not run also have Result false, so their failure message
						// and stack trace are looked up too, if present.
						if(!resultElement.Result)
						{

							System.Xml.XmlNode failureNode = node.SelectSingleNode("failure/message");
							System.Xml.XmlNode stackTraceNode = node.SelectSingleNode("failure/stack-trace");

							if(failureNode != null)
								resultElement.Message = failureNode.InnerText;
							if(stackTraceNode != null)
								resultElement.StackTrace = stackTraceNode.InnerText;
						}
					}

					result.TotalDuration = durationTotal;

					result.TotalFailed = totalFailed;
					result.TotalNotRun = totalNotRun;
					result.TotalPassed = totalPassed;
					result.TotalRun = totalTests;
					result.Name = Context.Action.Description;

					return result;
				}
				finally
				{
					try
					{
						if(deleteFile)
						{
							File.Delete(resultsFile);
						}
					}
					catch
					{
					}


				}
			}
			else
				return null;
		}
	}
}
