using System.IO;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>Part 026: the compare and documentation tools run on their stand-ins (stubs/DatabaseTools).</summary>
	public class DatabaseToolTests : HostActionTest
	{
		private const string Compare = "RentaRel.RedGate.SQLServer.SQLCompare.";
		private const string DataCompare = "RentaRel.RedGate.SQLServer.SQLDataCompare.";
		private static readonly string Tools = Path.Combine(Root, "stubs", "DatabaseTools", "bin", "Debug", "net48");
		private static readonly string[] Levels = { "LogLevel=none", "AbortOnWarnings=none" };

		public DatabaseToolTests()
		{
			var options = Host.GetOptions("Red Gate Tools", "Red Gate Tools");
			options.SetText("SQLCompareExecutablePath", Path.Combine(Tools, "SchemaCompare.exe"));
			options.SetText("SQLDataCompareExecutablePath", Path.Combine(Tools, "DataCompare.exe"));
			options.SetText("SQLDocExecutablePath", Path.Combine(Tools, "DatabaseDoc.exe"));
			options.SetText("OracleDataCompareExecutablePath", Path.Combine(Tools, "SchemaCompare.exe"));
			Directory.CreateDirectory(InFolder("server/app db/Tables"));
			File.WriteAllText(InFolder("server/app db/Tables/Users.sql"), "CREATE TABLE Users (Id int);\n");
			File.WriteAllText(InFolder("server/app db/Users.csv"), "Id,Name,City\n1,Ann,Oslo\n2,Bob,Rome\n");
		}

		[Fact]
		public void ComparesAndDeploysScriptsToADatabase()
		{
			Assert.True(Run(Compare + "MakeScriptsAction", Join(Levels, "Server1=" + InFolder("server"), "Database1=app db", "MakeScripts=" + Directory.CreateDirectory(InFolder("my scripts")).FullName)));
			File.WriteAllText(InFolder("my scripts/Tables/Users.sql"), "CREATE TABLE Users (Id int, Name nvarchar(20));\n");
			File.WriteAllText(InFolder("my scripts/Tables/Orders.sql"), "CREATE TABLE Orders (Id int);\n");
			File.WriteAllLines(InFolder("deploy.project"), new[] { "/Scripts1:" + InFolder("my scripts"), "/Server2:" + InFolder("server"), "/Database2:app db" });

			Assert.True(Run(Compare + "ProjectAction", Join(Levels, "Project=" + InFolder("deploy.project"), "Synchronise=true", "Report=" + InFolder("report.html"), "ReportType=Html")));
			Assert.Equal(0, LastProperties.PropertyAsInteger["ReturnCode"]);
			Assert.Equal("CREATE TABLE Orders (Id int);\n", File.ReadAllText(InFolder("server/app db/Tables/Orders.sql")));
			Assert.Contains("Tables/Users: different", File.ReadAllText(InFolder("report.html")));

			Assert.True(Run(Compare + "ProjectAction", Join(Levels, "Project=" + InFolder("deploy.project"))));
			Assert.Equal(63, LastProperties.PropertyAsInteger["ReturnCode"]);
			Assert.False(Run(Compare + "ProjectAction", Join(Levels, "Project=" + InFolder("deploy.project"), "FailWhenIdentical=true")));
			Assert.True(LoggedStart("Error: SQL Compare reported that the databases are identical."));
		}

		[Fact]
		public void SnapshotsCompareOnTheOtherEngine()
		{
			Assert.True(Run(Compare + "MakeSnapShotAction", Join(Levels, "Server1=" + InFolder("server"), "Database1=app db", "MakeSnapShot=" + InFolder("app.snp"))));
			Directory.CreateDirectory(InFolder("scripts"));
			File.WriteAllLines(InFolder("oracle.project"), new[] { "/Snapshot1:" + InFolder("app.snp"), "/Scripts2:" + InFolder("scripts") });

			Assert.True(Run("RentaRel.RedGate.Oracle.SchemaCompare.ProjectAction", "Project=" + InFolder("oracle.project"), "Deploy=true", "Report=" + InFolder("oracle.txt")));
			Assert.True(LoggedStart("Information: Running " + Path.Combine(Tools, "SchemaCompare.exe") + " /Report:"));
			Assert.Equal(File.ReadAllText(InFolder("server/app db/Tables/Users.sql")), File.ReadAllText(InFolder("scripts/Tables/Users.sql")));
			Assert.Contains("Tables/Users: only in", File.ReadAllText(InFolder("oracle.txt")));
		}

		[Fact]
		public void DataCompareWritesASyncScriptAndSynchronizes()
		{
			Directory.CreateDirectory(InFolder("copy"));
			File.WriteAllText(InFolder("copy/Users.csv"), "Id,Name,City\n1,Ann,Bergen\n3,Cy,Rome\n");
			File.WriteAllLines(InFolder("data.project"), new[] { "/Server1:" + InFolder("server"), "/Database1:app db", "/Scripts2:" + InFolder("copy"), "/ExcludeColumns:City" });

			Assert.True(Run(DataCompare + "ScriptAction", "Scripts1=" + InFolder("server/app db"), "Scripts2=" + InFolder("copy"), "ScriptFile=" + InFolder("sync.sql")));
			Assert.Equal("UPDATE Users SET Id = '1', Name = 'Ann', City = 'Oslo' WHERE Id = '1';\nINSERT INTO Users VALUES ('2', 'Bob', 'Rome');\nDELETE FROM Users WHERE Id = '3';\n",
				File.ReadAllText(InFolder("sync.sql")));

			Assert.True(Run(DataCompare + "ProjectAction", "Project=" + InFolder("data.project"), "Synchronise=true"));
			Assert.True(Logged("Information: 2 differences between " + InFolder("server/app db") + " and " + InFolder("copy") + "."));
			Assert.Equal(File.ReadAllText(InFolder("server/app db/Users.csv")), File.ReadAllText(InFolder("copy/Users.csv")));

			File.WriteAllLines(InFolder("args.txt"), new[] { "/Scripts1:" + InFolder("server/app db"), "/Scripts2:" + InFolder("copy") });
			Assert.True(Run(DataCompare + "ArgFileAction", "ArgFile=" + InFolder("args.txt")));
			Assert.Equal(63, LastProperties.PropertyAsInteger["ReturnCode"]);
		}

		[Fact]
		public void DocumentsADatabaseAndMapsTheToolsExitCodes()
		{
			File.WriteAllLines(InFolder("doc.project"), new[] { "/Server:" + InFolder("server"), "/Database:app db" });
			Assert.True(Run("RentaRel.RedGate.SQLServer.SQLDocumentation.GenerateDocumentationAction", "Project=" + InFolder("doc.project"), "FileType=md", "Page=App database"));
			Assert.Equal("# App database\n\n## Tables/Users\n\nCREATE TABLE Users (Id int);\n", File.ReadAllText(InFolder("app db.md")));

			Assert.False(Run(Compare + "MakeScriptsAction", Join(Levels, "Server1=" + InFolder("server"), "Database1=none", "MakeScripts=" + Folder)));
			Assert.Equal(126, LastProperties.PropertyAsInteger["ReturnCode"]);
			Assert.True(LoggedStart("Error: SQL Compare reported an SQL server error."));

			Assert.False(Run(Compare + "ScriptAction", Join(Levels, "Scripts1=" + InFolder("server/app db"), "Scripts2=" + InFolder("missing"))));
			Assert.True(LoggedStart("Error: SQL Compare reported a command line usage error."));
			Assert.False(Run(Compare + "ScriptAction", Join(Levels, "Scripts1=" + InFolder("server/app db"), "Scripts2=" + InFolder("server/app db"), "AssertIdentical=true", "Report=" + InFolder("doc.project"))));
			Assert.True(LoggedStart("Error: SQL Compare reported an I/O error."));
			Assert.False(Run(Compare + "ScriptAction", Join(Levels, "Scripts1=" + Folder, "Scripts2=" + InFolder("server/app db"), "AssertIdentical=true")));
			Assert.True(LoggedStart("Error: SQL Compare reported that the databases are not identical."));
			Assert.Equal(79, LastProperties.PropertyAsInteger["ReturnCode"]);
		}

		[Fact]
		public void ValidationChecksToolPathsAndSettings()
		{
			Assert.False(Validate(Compare + "ProjectAction", "LogLevel=loud", "AbortOnWarnings=none"));
			Assert.True(Logged("Invalid Log Level: The parameter contains an invalid option [loud]. Valid options are [none,error,warnings,verbose]."));
			Assert.True(Logged("Invalid Project: The project file needs to be specified."));

			Assert.False(Validate(DataCompare + "ScriptAction", "Scripts1=a"));
			Assert.True(Logged("Invalid Scripts2: The right script needs to be specified."));

			Host.GetOptions("Red Gate Tools", "Red Gate Tools").SetText("SQLDocExecutablePath", InFolder("nothing.exe"));
			Assert.False(Validate("RentaRel.RedGate.SQLServer.SQLDocumentation.GenerateDocumentationAction"));
			Assert.True(Logged("Invalid Options: Executable Path : The path specified for SQL Doc: [" + InFolder("nothing.exe") + "] does not exist."));
		}
	}
}
