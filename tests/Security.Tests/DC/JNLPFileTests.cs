using System.IO;
using System.Text;
using SBJNLP;
using Xunit;

namespace Security.Tests.DC
{
	/// <summary>
	/// The launch descriptor of the signing applet: read, edited and written back.
	/// </summary>
	public class JNLPFileTests
	{
		const string Descriptor = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<jnlp spec=\"1.0+\" codebase=\"http://old\">" +
			"<information><title>Signer</title></information><applet-desc main-class=\"Signer\" name=\"s\" width=\"1\" height=\"1\">" +
			"<param name=\"url\" value=\"old\"/></applet-desc></jnlp>";

		static string Edit(string Xml, System.Action<TElJNLPFile> Change)
		{
			var f = new TElJNLPFile();
			f.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));
			Change(f);
			var ms = new MemoryStream();
			f.SaveToStream(ms);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		[Fact]
		public void DescriptorIsEditedAndWrittenBack()
		{
			string xml = Edit(Descriptor, f =>
			{
				f.JnlpCodebase = "http://127.0.0.1:8080/dc";
				f.SetSecurity(TSBJNLPSecurityValue.jsvAllPermissions);
				f.SetAppletDescParameter("URL", "http://127.0.0.1:8080/dc/sign");
				f.SetAppletDescParameter("state", "abc");
			});
			var doc = new System.Xml.XmlDocument();
			doc.LoadXml(xml.TrimStart('\uFEFF'));
			Assert.Equal("http://127.0.0.1:8080/dc", doc.DocumentElement.GetAttribute("codebase"));
			Assert.NotNull(doc.SelectSingleNode("/jnlp/security/all-permissions"));
			Assert.Equal("http://127.0.0.1:8080/dc/sign", ((System.Xml.XmlElement)doc.SelectSingleNode("/jnlp/applet-desc/param[@name='url']")).GetAttribute("value"));
			Assert.Equal("abc", ((System.Xml.XmlElement)doc.SelectSingleNode("/jnlp/applet-desc/param[@name='state']")).GetAttribute("value"));
			Assert.Null(doc.SelectSingleNode("/jnlp/security[2]"));

			xml = Edit(xml.TrimStart('\uFEFF'), f => f.SetSecurity(TSBJNLPSecurityValue.sevNone));
			Assert.DoesNotContain("security", xml);
			Assert.Throws<EElJNLPError>(() => Edit("<other/>", f => f.JnlpCodebase = "x"));
		}
	}
}
