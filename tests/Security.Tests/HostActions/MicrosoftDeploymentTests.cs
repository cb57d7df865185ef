using System.IO;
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

		[Fact]
		public void UpdatesFieldsAndKeepsTheByteOrderMark()
		{
			var path = InFolder("Setup.vdproj");
			File.WriteAllText(path, Project, new UTF8Encoding(true));
			Host.Variables["BUILD"] = "7";

			Assert.True(Run(Action, "FilePath=" + path, "ProductVersion=2.5.%BUILD%", "EnsureVersionFormat=true", "ProductName=Demo Pro", "InstallAllUsers=true"));

			var bytes = File.ReadAllBytes(path);
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
			var text = File.ReadAllText(path);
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
