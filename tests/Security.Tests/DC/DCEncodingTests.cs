using System.IO;
using SBDCEnc;
using Xunit;

namespace Security.Tests.DC
{
	/// <summary>
	/// The DC node tree and its canonical encoding, which DC states travel in and request
	/// signatures are computed over.
	/// </summary>
	public class DCEncodingTests
	{
		[Fact]
		public void CanonicalEncodingRoundTripsATreeAndIsDeterministic()
		{
			var root = new TElDCNode { Name = "SecureBlackboxAsyncState" };
			root.WriteString("Type", "standard");
			root.WriteBuffer("UserData", new byte[] { 0, 1, 0xFE });
			var msg = root.AddNode("Messages").AddNode("Message");
			msg.WriteString("ID", "a=b");
			msg.AddNode("Text").Value = "\u00fcber";

			var enc = SBDCCanonEnc.__Global.DCCanonEncoding();
			var ms = new MemoryStream();
			root.SaveToStream(ms, enc);
			var again = new MemoryStream();
			root.SaveToStream(again, enc);
			Assert.Equal(ms.ToArray(), again.ToArray());

			ms.Position = 0;
			var back = new TElDCNode();
			back.LoadFromStream(ms, 0, null);
			Assert.Equal("SecureBlackboxAsyncState", back.Name);
			Assert.Equal("standard", back.ReadString("Type", "", true));
			Assert.Equal(new byte[] { 0, 1, 0xFE }, back.ReadBuffer("UserData"));
			var m = back.FindNode("messages").get_Nodes(0);
			Assert.Equal("a=b", m.ReadString("ID", "", true));
			Assert.Equal("\u00fcber", m.ReadString("Text", "", true));
			Assert.Equal("x", m.ReadString("Missing", "x", false));
			Assert.Throws<SBDC.EElDCProcessingError>(() => m.ReadString("Missing", "", true));
		}

		[Fact]
		public void XmlEncodingWritesElementsAndAttributesAndReadsThemBack()
		{
			var root = new TElDCNode { Name = "SecureBlackboxAsyncState" };
			root.WriteString("Type", "standard");
			var msg = root.AddNode("Messages").AddNode("Message");
			msg.WriteString("ID", "42");
			msg.AddNode("Source").Value = "A1B2";

			var enc = SBDCXMLEnc.__Global.DCXMLEncoding();
			var ms = new MemoryStream();
			root.SaveToStream(ms, enc);
			string xml = System.Text.Encoding.UTF8.GetString(ms.ToArray());
			Assert.Contains("<SecureBlackboxAsyncState", xml);
			Assert.Contains("Type=\"standard\"", xml);
			Assert.Contains("<Source>A1B2</Source>", xml);

			ms.Position = 0;
			var back = new TElDCNode();
			back.LoadFromStream(ms, 0, enc);
			Assert.Equal("SecureBlackboxAsyncState", back.Name);
			Assert.Equal("standard", back.ReadString("Type", "", true));
			var m = back.FindNode("Messages").get_Nodes(0);
			Assert.Equal("42", m.ReadString("ID", "", true));
			Assert.Equal("A1B2", m.ReadString("Source", "", true));
		}

		[Fact]
		public void TruncatedDataIsRefused()
		{
			var root = new TElDCNode { Name = "N", Value = "value" };
			var ms = new MemoryStream();
			root.SaveToStream(ms, null);
			byte[] cut = ms.ToArray();
			System.Array.Resize(ref cut, cut.Length - 3);
			Assert.Throws<SBDC.EElDCProcessingError>(() => new TElDCNode().LoadFromStream(new MemoryStream(cut), 0, null));
		}
	}
}
