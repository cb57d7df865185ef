using System.IO;
using System.Xml;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>Part 009: an XML-document transform applied to a config file.</summary>
	public class ConfigTransformTests : HostActionTest
	{
		private const string Action = "RentaRel.Actions.ConfigTransforms.TranformAction";

		private const string Transform = "<configuration xmlns:xdt='http://schemas.microsoft.com/XML-Document-Transform'>" +
			"<appSettings><add key='Mode' value='Release' xdt:Transform='SetAttributes' xdt:Locator='Match(key)'/></appSettings></configuration>";

		public ConfigTransformTests()
		{
			File.WriteAllText(InFolder("web.config"), "<configuration><appSettings><add key='Mode' value='Debug'/></appSettings></configuration>");
		}

		[Fact]
		public void TransformsTheSourceIntoTheDestination()
		{
			File.WriteAllText(InFolder("web.Release.config"), Transform);
			Host.Variables["OUT"] = Folder;

			Assert.True(Run(Action, "Source=" + InFolder("web.config"), "Destination=%OUT%/web.out.config", "TransformFile=" + InFolder("web.Release.config"), "Verbose=false"));

			var result = new XmlDocument();
			result.Load(InFolder("web.out.config"));
			Assert.Equal("Release", result.SelectSingleNode("//add[@key='Mode']/@value").Value);
		}

		[Fact]
		public void InlineTransformAndVerboseLogging()
		{
			Assert.True(Run(Action, "Source=" + InFolder("web.config"), "Destination=" + InFolder("quiet.config"), "Transform=" + Transform, "Verbose=false"));
			var quiet = Host.Log.Count;
			Assert.True(Run(Action, "Source=" + InFolder("web.config"), "Destination=" + InFolder("verbose.config"), "Transform=" + Transform, "Verbose=true"));

			Assert.True(Host.Log.Count - quiet > quiet, "verbose transform lines reach the log only when asked for");
			Assert.Equal(File.ReadAllText(InFolder("quiet.config")), File.ReadAllText(InFolder("verbose.config")));
		}

		[Fact]
		public void RefusesMissingFilesAndSettings()
		{
			Assert.False(Run(Action, "Source=" + InFolder("none.config"), "Destination=" + InFolder("out.config"), "Transform=" + Transform, "Verbose=false"));
			Assert.True(Logged("Error: Source file does not exist : " + InFolder("none.config")));

			Assert.False(Run(Action, "Source=" + InFolder("web.config"), "Destination=" + InFolder("out.config"), "TransformFile=" + InFolder("none.xdt"), "Verbose=false"));
			Assert.True(Logged("Error: Transform file does not exist : " + InFolder("none.xdt")));

			Assert.False(Validate(Action, "Source=" + InFolder("web.config")));
			Assert.True(Logged("Invalid Destination: Destination File must be specified"));
			Assert.True(Logged("Invalid Transform: Either the TransformFile or the Transform text must be supplied"));
			Assert.False(File.Exists(InFolder("out.config")));
		}
	}
}
