using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>Part 016: fields of a setup project updated in place, its encoding kept.</summary>
	public class MicrosoftDeploymentTests : HostActionTest
	{
		private const string Action = "RentaRel.MicrosoftDeployment.ProjectAction";

		private const string Project = "\"DeployProject\"\n{\n\"Deployable\"\n    {\n    \"Product\"\n        {\n" +
			"        \"ProductName\" = \"8:Demo\"\n        \"ProductVersion\" = \"8:1.0.0\"\n        \"Manufacturer\" = \"8:Old\"\n" +
			"        \"RestartWWWService\" = \"11:FALSE\"\n        \"RemovePreviousVersions\" = \"11:FALSE\"\n        \"InstallAllUsers\" = \"11:FALSE\"\n" +
			"        }\n    }\n}\n";

		/// <summary>UTF-8 with and without its mark, UTF-16LE and UTF-16BE come back as they were, with one mark at most.</summary>
		[Theory]
		[InlineData("utf-8", false)]
		[InlineData("utf-8", true)]
		[InlineData("utf-16", true)]
		[InlineData("utf-16BE", true)]
		public void UpdatesFieldsAndKeepsTheEncoding(string name, bool mark)
		{
			var encoding = name == "utf-8" ? new UTF8Encoding(mark) : Encoding.GetEncoding(name);
			var path = InFolder("Setup.vdproj");
			File.WriteAllText(path, Project, encoding);
			Host.Variables["BUILD"] = "7";

			Assert.True(Run(Action, "FilePath=" + path, "ProductVersion=2.5.%BUILD%", "EnsureVersionFormat=true", "ProductName=Demo Pro", "InstallAllUsers=true"));

			var bytes = File.ReadAllBytes(path);
			var preamble = encoding.GetPreamble();
			Assert.Equal(preamble, bytes.Take(preamble.Length));
			var text = encoding.GetString(bytes, preamble.Length, bytes.Length - preamble.Length);
			Assert.StartsWith("\"DeployProject\"", text, System.StringComparison.Ordinal);
			Assert.Contains("\"ProductVersion\" = \"8:02.05.0007\"", text);
			Assert.Contains("\"ProductName\" = \"8:Demo Pro\"", text);
			Assert.Contains("\"Manufacturer\" = \"8:Old\"", text);
			Assert.Contains("\"InstallAllUsers\" = \"11:TRUE\"", text);
			Assert.Contains("\"RemovePreviousVersions\" = \"11:FALSE\"", text);
		}

		[Fact]
		public void VersionFormatPadsAndCuts()
		{
			var path = InFolder("Setup.vdproj");
			File.WriteAllText(path, Project);
			Assert.True(Run(Action, "FilePath=" + path, "ProductVersion=5", "EnsureVersionFormat=true"));
			Assert.Contains("\"ProductVersion\" = \"8:05.00.0000\"", File.ReadAllText(path));
			Assert.True(Run(Action, "FilePath=" + path, "ProductVersion=1.2.3.4", "EnsureVersionFormat=true"));
			Assert.Contains("\"ProductVersion\" = \"8:01.02.0003\"", File.ReadAllText(path));
			Assert.True(Run(Action, "FilePath=" + path, "ProductVersion=1.2.3.4", "EnsureVersionFormat=false"));
			Assert.Contains("\"ProductVersion\" = \"8:1.2.3.4\"", File.ReadAllText(path));
		}

		[Fact]
		public void MissingFileOrFieldLeavesTheProjectAlone()
		{
			Assert.False(Validate(Action));
			Assert.True(Logged("Invalid File Path: The path of the project file must be specified"));

			Assert.False(Run(Action, "FilePath=" + InFolder("none.vdproj")));
			Assert.True(Logged("Error: File: " + InFolder("none.vdproj") + " does not exist"));

			var path = InFolder("Setup.vdproj");
			File.WriteAllText(path, Project);
			Assert.False(Run(Action, "FilePath=" + path, "ProductName=New", "Keywords=tools"));
			Assert.True(Logged("Error: Could not update field 'Keywords' as it could not be found."));
			Assert.Equal(Project, File.ReadAllText(path));
		}
	}
}
