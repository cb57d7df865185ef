using System;
using System.Collections.Generic;
using SBXMLCore;
using SBOfficeCommon;

namespace SBOfficeXMLCore
{
	/// <summary>
	/// The core-properties part (cp:coreProperties): its property elements are kept as they were
	/// read (namespace, name, text) and written back in the same order.
	/// </summary>
	public class TElOfficeOpenXMLCoreProperties : TElOfficeOpenXMLElement
	{
		public const string CorePropertiesNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";

		private readonly List<string[]> FProperties = new List<string[]>();

		public override void Clear()
		{
			base.Clear();
			FProperties.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null || Element.LocalName != "coreProperties" || Element.NamespaceURI != CorePropertiesNamespace)
				throw new EElOfficeXMLParseError(734004, "Invalid XML element");
			FXMLElement = Element;
			for (TElXMLDOMNode Node = Element.FirstChild; Node != null; Node = Node.NextSibling)
			{
				TElXMLDOMElement E = Node as TElXMLDOMElement;
				if (E != null)
					FProperties.Add(new string[] { E.NamespaceURI, E.NodeName, E.TextContent });
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = Document.CreateElementNS(CorePropertiesNamespace, "cp:coreProperties");
			FXMLElement = Result;
			foreach (string[] P in FProperties)
			{
				TElXMLDOMElement E = Document.CreateElementNS(P[0], P[1]);
				E.AppendChild(Document.CreateTextNode(P[2]));
				Result.AppendChild(E);
			}
			return Result;
		}
	}
}
