/*
 * Stores a pseudorandom function algorithm URI and maps it to and from an xenc11 PRF element,
 * whose Algorithm attribute carries the URI. The URI defaults to HMAC-SHA256. It is not checked on
 * load or on save, so whatever string is read or assigned is written back unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;
using SBUtils;
using SBCustomCertStorage;
using SBPEM;
using System.Security.Cryptography.X509Certificates;
using SBHashFunction;
using SBRandom;
using SBRSA;
using SBASN1Tree;
using SBASN1;
using SBDSA;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBConstants;
using SBX509;
using SBX509Ext;
using SBMessages;
using SBCryptoProv;
using SBConstants;
using SBOCSPCommon;
using SBOCSPClient;
using SBX509Ext;
using SBSymmetricCrypto;
using SBXMLCore;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Runtime.Versioning;
using System.Runtime.ExceptionServices;

namespace SBXMLSec
{
	#pragma warning disable 1591, 1573, 1572, 3021

	public class TElXMLPRFAlgorithmIdentifierType : TElXMLCustomElement
	{

		protected String FAlgorithm;

		public TElXMLPRFAlgorithmIdentifierType() : base() {
			FAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256";
		}

		public override void Destroy()  {
			SBUtils.__Global.ReleaseString(ref FAlgorithm);
			base.Destroy();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)  {
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			// Accepted when the local name is PRF and the namespace or, failing that, the prefix
			// is xenc11.
			if (Element.LocalName != "PRF" || Element.NamespaceURI != "http://www.w3.org/2009/xmlenc11#" && Element.Prefix != "xenc11")
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			// The attribute value replaces the default without validation.
			FAlgorithm = Element.get_AttribStrings("Algorithm");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)  {
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			TElXMLDOMElement Result = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "PRF");
			// The element has no children; the algorithm URI is its only content.
			Result.SetAttribute("Algorithm", FAlgorithm);
			return Result;
		}

		public String Algorithm
		{
			get
			{
				return FAlgorithm;
			}

			set
			{
				FAlgorithm = value;
			}
		}
	}

	#pragma warning restore 1591, 1573, 1572, 3021
}
