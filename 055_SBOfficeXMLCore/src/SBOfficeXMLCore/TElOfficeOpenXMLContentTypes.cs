using System;
using System.Collections.Generic;
using SBXMLCore;
using SBOfficeCommon;

namespace SBOfficeXMLCore
{
	/// <summary>The [Content_Types].xml stream of a package: Default and Override entries.</summary>
	public class TElOfficeOpenXMLContentTypes : TElOfficeOpenXMLElement
	{
		public const string ContentTypesNamespace = "http://schemas.openxmlformats.org/package/2006/content-types";

		private readonly List<TElOfficeOpenXMLDefault> FDefaults = new List<TElOfficeOpenXMLDefault>();
		private readonly List<TElOfficeOpenXMLOverride> FOverrides = new List<TElOfficeOpenXMLOverride>();
		public override void Clear()
		{
			base.Clear();
			FDefaults.Clear();
			FOverrides.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null || Element.LocalName != "Types" || Element.NamespaceURI != ContentTypesNamespace)
				throw new EElOfficeXMLParseError(734003, "Invalid XML element");
			FXMLElement = Element;
			for (TElXMLDOMNode Node = Element.FirstChild; Node != null; Node = Node.NextSibling)
			{
				TElXMLDOMElement E = Node as TElXMLDOMElement;
				if (E == null)
					continue;
				if (E.LocalName == "Default")
				{
					TElOfficeOpenXMLDefault D = new TElOfficeOpenXMLDefault();
					D.Extension = E.GetAttribute("Extension");
					D.ContentType = E.GetAttribute("ContentType");
					FDefaults.Add(D);
				}
				else if (E.LocalName == "Override")
				{
					TElOfficeOpenXMLOverride O = new TElOfficeOpenXMLOverride();
					O.PartName = E.GetAttribute("PartName");
					O.ContentType = E.GetAttribute("ContentType");
					FOverrides.Add(O);
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = Document.CreateElementNS(ContentTypesNamespace, "Types");
			FXMLElement = Result;
			foreach (TElOfficeOpenXMLDefault D in FDefaults)
			{
				TElXMLDOMElement E = Document.CreateElementNS(ContentTypesNamespace, "Default");
				E.SetAttribute("Extension", D.Extension);
				E.SetAttribute("ContentType", D.ContentType);
				Result.AppendChild(E);
			}
			foreach (TElOfficeOpenXMLOverride O in FOverrides)
			{
				TElXMLDOMElement E = Document.CreateElementNS(ContentTypesNamespace, "Override");
				E.SetAttribute("PartName", O.PartName);
				E.SetAttribute("ContentType", O.ContentType);
				Result.AppendChild(E);
			}
			return Result;
		}

		// The entries are edited in place through these lists, so handing them out counts as a change.
		public List<TElOfficeOpenXMLDefault> Defaults
		{
			get { FModified = true; return FDefaults; }
		}

		public List<TElOfficeOpenXMLOverride> Overrides
		{
			get { FModified = true; return FOverrides; }
		}
	}
}
