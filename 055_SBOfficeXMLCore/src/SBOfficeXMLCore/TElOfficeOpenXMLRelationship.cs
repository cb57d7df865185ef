using System;
using SBXMLCore;
using SBOfficeCommon;

namespace SBOfficeXMLCore
{
	/// <summary>One Relationship element of a relationships part.</summary>
	public class TElOfficeOpenXMLRelationship : TElOfficeOpenXMLElement
	{
		public const string RelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";

		private string FID = "";
		private string FRelationshipType = "";
		private string FTarget = "";
		private TargetModeEnum FTargetMode = TargetModeEnum.tmInternal;

		public override void Clear()
		{
			base.Clear();
			FID = "";
			FRelationshipType = "";
			FTarget = "";
			FTargetMode = TargetModeEnum.tmInternal;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null || Element.LocalName != "Relationship" || Element.NamespaceURI != RelationshipsNamespace)
				throw new EElOfficeXMLParseError(734001, "Invalid XML element");
			FXMLElement = Element;
			FID = Element.GetAttribute("Id");
			FRelationshipType = Element.GetAttribute("Type");
			FTarget = Element.GetAttribute("Target");
			FTargetMode = Element.GetAttribute("TargetMode") == "External" ? TargetModeEnum.tmExternal : TargetModeEnum.tmInternal;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = Document.CreateElementNS(RelationshipsNamespace, "Relationship");
			FXMLElement = Result;
			Result.SetAttribute("Id", FID);
			Result.SetAttribute("Type", FRelationshipType);
			Result.SetAttribute("Target", FTarget);
			if (FTargetMode == TargetModeEnum.tmExternal)
				Result.SetAttribute("TargetMode", "External");
			return Result;
		}

		public string ID
		{
			get { return FID; }
			set { FID = value; FModified = true; }
		}

		public string RelationshipType
		{
			get { return FRelationshipType; }
			set { FRelationshipType = value; FModified = true; }
		}

		public string Target
		{
			get { return FTarget; }
			set { FTarget = value; FModified = true; }
		}

		public TargetModeEnum TargetMode
		{
			get { return FTargetMode; }
			set { FTargetMode = value; FModified = true; }
		}
	}
}
