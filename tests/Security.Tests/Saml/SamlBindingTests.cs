using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using SBXMLCore;
using SBXMLSAMLBind;
using SBXMLSAMLProtocol;
using Security.Tests.Xml;
using Xunit;

namespace Security.Tests.Saml
{
	public class SamlBindingTests
	{
		// An authentication request saved to XML goes out through the Redirect
		// binding (raw deflate, base64, URL-encoded); an outside inflate reads it, and the binding
		// and the request element read it back
		[Fact]
		public void AuthnRequestTravelsThroughTheRedirectBinding()
		{
			var request = new TElSAMLAuthnRequestElement();
			request.ID = "_req42";
			request.Version = "2.0";
			request.IssueInstant = new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc);
			request.AssertionConsumerServiceURL = "https://sp.example/acs";
			request.Issuer = new SBXMLSAMLCore.TElSAMLIssuerElement();
			request.Issuer.Value = "https://sp.example";
			var doc = new TElXMLDOMDocument();
			doc.AppendChild(request.SaveToXML(doc, null));

			var binding = new TElSAMLRedirectBinding();
			binding.URL = "https://idp.example/sso";
			binding.RelayState = "page 7";
			string url = binding.SaveRequest(doc);
			Assert.StartsWith("https://idp.example/sso?SAMLRequest=", url);
			Assert.Contains("RelayState=page", url);

			string param = url.Substring(url.IndexOf('=') + 1);
			param = Uri.UnescapeDataString(param.Substring(0, param.IndexOf('&')));
			using (var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(param)), CompressionMode.Decompress))
			using (var reader = new StreamReader(inflate, Encoding.UTF8))
				Assert.Contains("AssertionConsumerServiceURL=\"https://sp.example/acs\"", reader.ReadToEnd());

			var incoming = new TElSAMLRedirectBinding();
			string xml = incoming.LoadRequest(url);
			Assert.Equal("page 7", incoming.RelayState);
			var read = new TElSAMLAuthnRequestElement();
			read.LoadFromXML(XmlDomTests.Load(xml).DocumentElement);
			Assert.Equal("_req42", read.ID);
			Assert.Equal("https://sp.example/acs", read.AssertionConsumerServiceURL);
			Assert.Equal("https://sp.example", read.Issuer.Value);
		}

		// A loaded response keeps its element name when it is written back
		[Fact]
		public void LoadedLogoutResponseIsWrittenBackUnderItsName()
		{
			var read = new TElSAMLLogoutResponseElement();
			read.LoadFromXML(XmlDomTests.Load("<samlp:LogoutResponse xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_r1\" Version=\"2.0\" IssueInstant=\"2026-12-14T09:00:00Z\"><samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status></samlp:LogoutResponse>").DocumentElement);
			var doc = new TElXMLDOMDocument();
			doc.AppendChild(read.SaveToXML(doc, null));
			Assert.EndsWith("</samlp:LogoutResponse>", XmlDomTests.Save(doc).TrimEnd());
			Assert.DoesNotContain("InResponseTo", XmlDomTests.Save(doc));
		}

		// In server mode the POST binding reads an HTML form: the message is returned as
		// it stands in the form, RelayState (before it, as in the default template) decoded once
		[Fact]
		public void PostFormIsReadInServerMode()
		{
			var binding = new TElSAMLPOSTBinding { Mode = TSBSAMLPOSTBindingMode.spmServer };
			string form = "<form method=\"post\" action=\"https://sp.example/acs\"><input type=\"hidden\" name=\"RelayState\" value=\"a%2520b\"/><input type=\"hidden\" name=\"SAMLResponse\" value=\"PFJlc3BvbnNlLz4=\"/></form>";
			Assert.Equal("PFJlc3BvbnNlLz4=", binding.LoadResponse(form));
			Assert.Equal("https://sp.example/acs", binding.URL);
			Assert.Equal("a%20b", binding.RelayState);
		}

		// A loaded Attribute keeps its value's xsi:type and is written back under a Name
		// changed after the load
		[Fact]
		public void LoadedAttributeKeepsValueTypeAndTakesNewName()
		{
			var attr = new SBXMLSAMLCore.TElSAMLAttributeElement();
			attr.LoadFromXML(XmlDomTests.Load("<saml:Attribute xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" Name=\"mail\"><saml:AttributeValue xsi:type=\"xs:string\">alice@example.test</saml:AttributeValue></saml:Attribute>").DocumentElement);
			Assert.Equal("xs:string", attr[0].ContentType);
			attr.Name = "email";
			string xml = SamlSecurityTests.Save(attr);
			Assert.Contains("Name=\"email\"", xml);
			Assert.DoesNotContain("\"mail\"", xml);
			Assert.Contains("xsi:type=\"xs:string\"", xml);
		}

		// A UTF-8 character split across two reads of the stream is read whole
		[Fact]
		public void Utf8StreamKeepsACharacterSplitAcrossReads()
		{
			string text = new string('a', SBXMLSAMLCore.__Global.BUF_SZ - 1) + "\u00e9";
			Assert.Equal(text, SBXMLSAMLCore.__Global.StreamToStrUTF8(new MemoryStream(Encoding.UTF8.GetBytes(text))));
		}

		// Elements are written in the SAML 2.0 schemas' order: Action before Evidence in an
		// authorization decision statement; key descriptors before contacts, and the IdP's name
		// ID mapping before its assertion ID request services in metadata
		[Fact]
		public void ElementsAreSavedInSchemaOrder()
		{
			var st = new SBXMLSAMLCore.TElSAMLAuthzDecisionStatementElement { Resource = "https://sp.example/doc" };
			st[st.AddAction()]._Namespace = "urn:oasis:names:tc:SAML:1.0:action:rwedc";
			st.Evidence = new SBXMLSAMLCore.TElSAMLEvidenceElement();
			string xml = SamlSecurityTests.Save(st);
			Assert.True(xml.IndexOf(":Action") < xml.IndexOf(":Evidence"), xml);

			const string ep = " Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:SOAP\" Location=\"https://idp.example/x\"/>";
			var idp = new SBXMLSAMLMetadata.TElSAMLIDPSSODescriptorElement();
			idp.LoadFromXML(XmlDomTests.Load("<md:IDPSSODescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\"><md:KeyDescriptor/><md:ContactPerson contactType=\"technical\"/><md:SingleSignOnService" + ep + "<md:NameIDMappingService" + ep + "<md:AssertionIDRequestService" + ep + "</md:IDPSSODescriptor>").DocumentElement);
			xml = SamlSecurityTests.Save(idp);
			Assert.True(xml.IndexOf(":KeyDescriptor") < xml.IndexOf(":ContactPerson") && xml.IndexOf(":NameIDMappingService") < xml.IndexOf(":AssertionIDRequestService"), xml);

			var list = new TElSAMLIDPListElement { GetComplete = "https://idp.example/list" };
			list[list.AddIDPEntry()].ProviderID = "https://idp.example";
			xml = SamlSecurityTests.Save(list);
			Assert.True(xml.IndexOf(":IDPEntry") < xml.IndexOf(":GetComplete"), xml);
		}

		// A loaded additional metadata location is written back with its URI
		[Fact]
		public void AdditionalMetadataLocationKeepsItsUri()
		{
			var loc = new SBXMLSAMLMetadata.TElSAMLAdditionalMetadataLocationElement();
			loc.LoadFromXML(XmlDomTests.Load("<md:AdditionalMetadataLocation xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" namespace=\"urn:x\">https://sp.example/meta</md:AdditionalMetadataLocation>").DocumentElement);
			Assert.Contains(">https://sp.example/meta</", SamlSecurityTests.Save(loc));
		}

		// A requested authentication context keeps its (unqualified) Comparison attribute
		[Fact]
		public void RequestedAuthnContextKeepsComparison()
		{
			var ctx = new TElSAMLRequestedAuthnContextElement();
			ctx.LoadFromXML(XmlDomTests.Load("<samlp:RequestedAuthnContext xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" Comparison=\"minimum\"><saml:AuthnContextClassRef>urn:oasis:names:tc:SAML:2.0:ac:classes:Password</saml:AuthnContextClassRef></samlp:RequestedAuthnContext>").DocumentElement);
			Assert.Equal(2, ctx.Comparison);
		}

		// Optional values left unset are not written as empty ones: GetComplete, an IdP
		// entry's Name and Loc, a query's SessionIndex, a loaded name ID policy's Format
		[Fact]
		public void UnsetOptionalValuesAreLeftOut()
		{
			var list = new TElSAMLIDPListElement();
			list[list.AddIDPEntry()].ProviderID = "https://idp.example";
			string xml = SamlSecurityTests.Save(list);
			Assert.DoesNotContain("GetComplete", xml);
			Assert.DoesNotContain("=\"\"", xml);
			var q = new TElSAMLAuthnQueryElement();
			q.LoadFromXML(XmlDomTests.Load("<samlp:AuthnQuery xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_q1\" Version=\"2.0\" IssueInstant=\"2026-12-14T09:00:00Z\"><saml:Subject><saml:NameID>alice</saml:NameID></saml:Subject></samlp:AuthnQuery>").DocumentElement);
			Assert.DoesNotContain("SessionIndex", SamlSecurityTests.Save(q));
			var policy = new TElSAMLNameIDPolicyElement();
			policy.LoadFromXML(XmlDomTests.Load("<samlp:NameIDPolicy xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" AllowCreate=\"true\"/>").DocumentElement);
			Assert.DoesNotContain("Format", SamlSecurityTests.Save(policy));
		}

		// An authorization decision query without the optional Evidence loads
		[Fact]
		public void AuthzDecisionQueryLoadsWithoutEvidence()
		{
			var q = new TElSAMLAuthzDecisionQueryElement();
			q.LoadFromXML(XmlDomTests.Load("<samlp:AuthzDecisionQuery xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_q1\" Version=\"2.0\" IssueInstant=\"2026-12-14T09:00:00Z\" Resource=\"https://sp.example/doc\"><saml:Subject><saml:NameID>alice</saml:NameID></saml:Subject><saml:Action Namespace=\"urn:oasis:names:tc:SAML:1.0:action:rwedc\">Read</saml:Action></samlp:AuthzDecisionQuery>").DocumentElement);
			Assert.Equal(1, q.ActionCount);
			Assert.Null(q.Evidence);
		}
	}
}
