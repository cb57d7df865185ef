using System;
using System.Collections;
using SBXMLCore;
using SBOfficeCommon;

namespace SBOfficeXMLCore
{
	/// <summary>A relationships part ("_rels/*.rels"): the relationships of the package or of one part.</summary>
	public class TElOfficeOpenXMLRelationships : TElOfficeOpenXMLElement
	{
		private ArrayList FItems = new ArrayList();

		protected override bool GetIsModified()
		{
			bool Result = base.GetIsModified();
			for (int i = 0; !Result && i < FItems.Count; i++)
				Result = ((TElOfficeOpenXMLRelationship)FItems[i]).IsModified;
			return Result;
		}

		protected override void SetIsModified(bool Value)
		{
			base.SetIsModified(Value);
			if (!Value)
				for (int i = 0; i < FItems.Count; i++)
					((TElOfficeOpenXMLRelationship)FItems[i]).IsModified = false;
		}

		public override void Clear()
		{
			base.Clear();
			FItems.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null || Element.LocalName != "Relationships" || Element.NamespaceURI != TElOfficeOpenXMLRelationship.RelationshipsNamespace)
				throw new EElOfficeXMLParseError(734002, "Invalid XML element");
			FXMLElement = Element;
			for (TElXMLDOMNode Node = Element.FirstChild; Node != null; Node = Node.NextSibling)
			{
				if (!(Node is TElXMLDOMElement))
					continue;
				TElOfficeOpenXMLRelationship Rel = new TElOfficeOpenXMLRelationship();
				Rel.LoadFromXML((TElXMLDOMElement)Node);
				FItems.Add(Rel);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = Document.CreateElementNS(TElOfficeOpenXMLRelationship.RelationshipsNamespace, "Relationships");
			FXMLElement = Result;
			for (int i = 0; i < FItems.Count; i++)
				Result.AppendChild(((TElOfficeOpenXMLRelationship)FItems[i]).SaveToXML(Document, Formatter));
			return Result;
		}

		public TElOfficeOpenXMLRelationship Add(string ID, string Target, string RelationshipType)
		{
			TElOfficeOpenXMLRelationship Rel = new TElOfficeOpenXMLRelationship();
			Rel.ID = ID;
			Rel.Target = Target;
			Rel.RelationshipType = RelationshipType;
			FItems.Add(Rel);
			FModified = true;
			return Rel;
		}

		public void Delete(int Index)
		{
			FItems.RemoveAt(Index);
			FModified = true;
		}

		public TElOfficeOpenXMLRelationship GetRelationshipById(string ID)
		{
			for (int i = 0; i < FItems.Count; i++)
				if (((TElOfficeOpenXMLRelationship)FItems[i]).ID == ID)
					return (TElOfficeOpenXMLRelationship)FItems[i];
			return null;
		}

		public TElOfficeOpenXMLRelationship GetRelationshipByType(string RelationshipType)
		{
			for (int i = 0; i < FItems.Count; i++)
				if (((TElOfficeOpenXMLRelationship)FItems[i]).RelationshipType == RelationshipType)
					return (TElOfficeOpenXMLRelationship)FItems[i];
			return null;
		}

		public void SortRelationshipsById()
		{
			FItems.Sort(new TRelationshipSortById());
		}

		public int Count
		{
			get { return FItems.Count; }
		}

		public TElOfficeOpenXMLRelationship this[int Index]
		{
			get { return (TElOfficeOpenXMLRelationship)FItems[Index]; }
		}
	}
}
