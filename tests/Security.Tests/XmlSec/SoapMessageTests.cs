using SBXMLCore;
using SBXMLSOAP;
using SBXMLSOAPCore;
using Security.Tests.Xml;
using Xunit;

namespace Security.Tests.XmlSec
{
	public class SoapMessageTests
	{
		// An envelope built with header and body, written, read back as a message
		[Fact]
		public void EnvelopeIsBuiltWrittenAndReadBack()
		{
			var doc = new TElXMLDOMDocument();
			var msg = new TElXMLSOAPMessage(null);
			msg.CreateEnvelope(doc, SBXMLSOAPCore.__Global.SOAP_v1_2, "env");
			msg.Envelope.CreateHeader();
			msg.Envelope.CreateBody();
			var op = doc.CreateElementNS("urn:calc", "c:Add");
			op.SetAttributeNS("", "xmlns:c", "urn:calc");
			msg.Envelope.Body.XMLElement.AppendChild(op);
			var text = XmlDomTests.Save(doc);

			var back = new TElXMLSOAPMessage(null);
			back.LoadFromXML(XmlDomTests.Load(text));
			Assert.Equal(SBXMLSOAPCore.__Global.SOAP_v1_2, back.SOAPVersion);
			Assert.NotNull(back.Envelope.Header);
			Assert.Equal(1, back.Envelope.Body.EntryCount);
			Assert.Equal("Add", back.Envelope.Body[0].XMLElement.LocalName);
			Assert.Equal("urn:calc", back.Envelope.Body[0].XMLElement.NamespaceURI);
		}

		// A WS-Security header: tokens made empty and added with AddToken, then their
		// children created and set; read back from the header block
		[Fact]
		public void SecurityHeaderCarriesItsTokens()
		{
			var doc = new TElXMLDOMDocument();
			var msg = new TElXMLSOAPMessage(null);
			msg.CreateEnvelope(doc, SBXMLSOAPCore.__Global.SOAP_v1_1, "soap");
			msg.Envelope.CreateHeader();
			msg.Envelope.CreateBody();
			var sec = new SBXMLWSSCore.TElXMLWSSESecurity(msg.Envelope.Header.XMLElement);
			var user = new SBXMLWSSCore.TElXMLWSSEUsernameToken();
			sec.AddToken(user);
			user.CreateUsername();
			user.Username.Data = "alice";
			user.CreatePassword();
			user.Password.Data = "s3cret";
			var ts = new SBXMLWSSCore.TElXMLWSUTimestamp();
			sec.AddToken(ts);
			ts.CreateExpires();
			ts.ExpiresUTC = new System.DateTime(2026, 1, 2, 3, 4, 5);

			var back = new TElXMLSOAPMessage(null);
			back.LoadFromXML(XmlDomTests.Load(XmlDomTests.Save(doc)));
			var read = new SBXMLWSSCore.TElXMLWSSESecurity();
			read.LoadFromHeaderBlock(back.Envelope.Header[0]);
			Assert.Equal(2, read.TokenCount);
			Assert.Equal("alice", ((SBXMLWSSCore.TElXMLWSSEUsernameToken)read[0]).Username.Data);
			Assert.Equal("s3cret", ((SBXMLWSSCore.TElXMLWSSEUsernameToken)read[0]).Password.Data);
			Assert.Equal(new System.DateTime(2026, 1, 2, 3, 4, 5), ((SBXMLWSSCore.TElXMLWSUTimestamp)read[1]).ExpiresUTC);
		}

		[Fact]
		public void ForeignRootIsRefused()
		{
			var msg = new TElXMLSOAPMessage(null);
			Assert.Throws<EElXMLSOAPError>(() => msg.LoadFromXML(XmlDomTests.Load("<Envelope xmlns=\"urn:other\"/>")));
			var doc = XmlDomTests.Load("<r/>");
			// an envelope can't be built in a document that already has a root
			Assert.Throws<EElXMLSOAPError>(() => msg.CreateEnvelope(doc, SBXMLSOAPCore.__Global.SOAP_v1_1));
		}
	}
}
