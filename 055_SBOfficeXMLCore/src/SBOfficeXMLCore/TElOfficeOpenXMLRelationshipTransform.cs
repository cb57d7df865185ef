/*
 * Implements the OOXML relationship transform for XML signatures, holding a list of relationship
 * Ids and a list of relationship types, each without duplicates, read from and written as
 * RelationshipReference and RelationshipsGroupReference children of the transform element.
 * TransformNode parses a Relationships element, keeps only relationships whose type is in the type
 * list or whose Id is in the Id list, sorts the survivors by Id and serializes them into the
 * input's owner document. The TransformData overloads clear earlier output, send each input
 * through TransformNode and store the results and their reference nodes in inherited fields. The
 * nested MetaClass binds the class to its algorithm URI and creates instances.
 */
using System;
using SBOfficeCommon;
using System.Runtime.CompilerServices;
using SBStringList;
using SBUtils;
using SBTypes;
using SBXMLCore;
using SBXMLEnc;
using SBXMLDefs;
using SBXMLTransform;
using SBEncoding;
using SBXMLUtils;
using SBSHA2;
using SBOfficeXMLCore;

namespace SBOfficeXMLCore
{
	public class TElOfficeOpenXMLRelationshipTransform : TElXMLTransform
	{
		/// <summary>
		/// Singleton metaclass built once in its static constructor; the static
		/// GetDefaultTransformAlgorithmURI and IsTransformAlgorithmSupported of the outer class
		/// forward to this instance.
		/// </summary>
		public new class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
		{
			public MetaClass() { }

			internal static readonly MetaClass fInstance;

			public static new MetaClass Instance { get { return fInstance; } }

			public override Type ActualType { get { return typeof(TElOfficeOpenXMLRelationshipTransform); } }

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override object @new()
			{
				return new TElOfficeOpenXMLRelationshipTransform();
			}
			public override string GetDefaultTransformAlgorithmURI()
			{
				return __Global.ooxmlTransformRelationship.DefaultVersion;
			}
			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return __Global.ooxmlTransformRelationship.IsEqual(Algorithm);
			}
		}

		public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		TElStringList FSourceIds;
		private int GetSourceIdCount() { return FSourceIds.Count; }

		TElStringList FSourceTypes;
		private int GetSourceTypeCount() { return FSourceTypes.Count; }

		private string GetSourceId(int Index) { return FSourceIds.get_Strings(Index); }
		private string GetSourceType(int Index) { return FSourceTypes.get_Strings(Index); }

		/// <summary>
		/// Copies only the algorithm URI and both source lists; the new instance's constructor
		/// supplies the transform property set.
		/// </summary>
		protected internal override TElXMLTransform Clone()        
    {
            int i;
			TElXMLTransform result;
			result = (new TElOfficeOpenXMLRelationshipTransform());
			result.TransformAlgorithmURI = FTransformAlgorithmURI;
			for (i = 0; i <= FSourceIds.Count-1; i++) 
               ((TElOfficeOpenXMLRelationshipTransform)result).FSourceIds.Add(FSourceIds.get_Strings(i));
			for (i = 0; i <= FSourceTypes.Count-1; i++) 
               ((TElOfficeOpenXMLRelationshipTransform)result).FSourceTypes.Add(FSourceTypes.get_Strings(i));
			return result;
		}

		public TElOfficeOpenXMLRelationshipTransform() : base()
		{
			FSourceIds = new TElStringList();
			FSourceTypes = new TElStringList();
            // The property set holds only xmtNoComments.
            FTransformProperties = new SBUtils.TElSet(new object[] { SBXMLTransform.__Global.xmtNoComments });
		}

		/// <summary>
		/// Frees both lists and nils the fields before the base destructor runs.
		/// </summary>
		public override void Destroy() 
		{
			object list = FSourceTypes;
			SBUtils.__Global.FreeAndNil(ref list);
			FSourceTypes = (TElStringList)list;
			list = FSourceIds;
			SBUtils.__Global.FreeAndNil(ref list);
			FSourceIds = (TElStringList)list;
			base.Destroy();
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return MetaClass.Instance.GetDefaultTransformAlgorithmURI();
		}

		/// <summary>
		/// Determines if the specified transform algorithm is supported by this class.
		/// </summary>
		/// <returns>
		/// <b>True</b> if the specified algorithm is supported; <b>False</b> otherwise.
		/// </returns>
		/// <param name="Algorithm">
		/// The URI of an XML transform algorithm.
		/// </param>
		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return MetaClass.Instance.IsTransformAlgorithmSupported(Algorithm);
		}

		public override void Clear()
		{
			base.Clear();
			FSourceIds.Clear();
			FSourceTypes.Clear();
		}

		/// <summary>
		/// Returns -1 for null or empty input and does not add it; a repeated Id returns its
		/// existing index, so adding "rId1" twice yields 0 both times and the list keeps one entry.
		/// </summary>
		public int AddSourceId( string SourceId )
		{
			string source;
			int index;
			source = SourceId;
			if ((source == null) || (source.Length <= 0)) 
			{
				return -1;
			}
			index = FSourceIds.IndexOf(source);
			if (index < 0) 
			{
				index = FSourceIds.Add(source);
			}
			SBUtils.__Global.ReleaseString(ref source);
			return index;
		}

		/// <summary>
		/// Same rules as AddSourceId, applied to the relationship type list.
		/// </summary>
		public int AddSourceType( string SourceType )
		{
			string source;
			int index;
			source = SourceType;
			if ((source == null) || (source.Length <= 0)) 
			{
				return -1;
			}
			index = FSourceTypes.IndexOf(source);
			if (index < 0) 
			{
				index = FSourceTypes.Add(source);
			}
			SBUtils.__Global.ReleaseString(ref source);
			return index;
		}

		/// <summary>
		/// Removing an entry shifts later indexes down by one.
		/// </summary>
		public void DeleteSourceId(int Index)    
    {
			FSourceIds.RemoveAt(Index);
		}

		public void DeleteSourceType(int Index)    
    {
			FSourceTypes.RemoveAt(Index);
		}

        /// <summary>
        /// Base data is loaded first; each child element adds to one of the two lists. Comments and
        /// character data are ignored, any other node raises EElOfficeXMLParseError 734210, and an
        /// attribute value that comes back null or empty is skipped by the Add methods.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            base.LoadFromXML(Element);
            for (var i = Element.FirstChild; i != null; i = i.NextSibling)
            {
                if ((i.NodeType == (short)ElXmlNodeType.xnElement) && (i.LocalName == "RelationshipReference") &&
                    (i.NamespaceURI == "http://schemas.openxmlformats.org/package/2006/digital-signature"))
                {
                    // parse RelationshipReference element
                    AddSourceId((i as TElXMLDOMElement).get_AttribStrings("SourceId"));
                }
                else if ((i.NodeType == (short)ElXmlNodeType.xnElement) && (i.LocalName == "RelationshipsGroupReference") &&
                    (i.NamespaceURI == "http://schemas.openxmlformats.org/package/2006/digital-signature"))
                {
                    // parse RelationshipsGroupReference element
                    AddSourceType((i as TElXMLDOMElement).get_AttribStrings("SourceType"));
                }
                else if (!((i.NodeType == (short)ElXmlNodeType.xnComment) || (i.NodeType == (short)ElXmlNodeType.xnCharData)))
                {
                    throw new EElOfficeXMLParseError(734210, "Invalid XML element");
                }
            }
        }

		/// <summary>
		/// Writes all Id references before all type references, so each list keeps its order on
		/// reload; a Formatter, when given, appends the children instead of plain AppendChild.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			int i;
			TElXMLDOMElement el;
			TElXMLDOMElement result;
			result = base.SaveToXML(Document, Formatter);
			for (i = 0; i <= FSourceIds.Count-1; i++) 
			{
				el = Document.CreateElementNS("http://schemas.openxmlformats.org/package/2006/digital-signature", "RelationshipReference");
				el.set_AttribStrings("SourceId", this[i]);
               if (Formatter != null)
					Formatter.AppendElement(result, el);
				else
					result.AppendChild(el);
			}
			for (i = 0; i <= FSourceTypes.Count-1; i++) 
			{
				el = Document.CreateElementNS("http://schemas.openxmlformats.org/package/2006/digital-signature", "RelationshipsGroupReference");
				el.set_AttribStrings("SourceType", get_SourceTypes(i));
               if (Formatter != null)
					Formatter.AppendElement(result, el);
				else
					result.AppendChild(el);
			}
			return result;
		}
		/// <summary>
		/// Applies the XML transform to the specified data.
		/// </summary>
		public override short TransformData(byte [] Data)
		{
			TElXMLDOMDocument doc;
			// Drops output from any earlier call before parsing the bytes into a temporary
			// document.
			ClearData();
			try 
			{
				doc = SBXMLTransform.__Global.LoadDocumentFromData(Data);
				try
				{
					short Result = TransformData(doc.DocumentElement, null);
					// The parsed document is freed below, so the new element stands alone.
					FReferenceNode = null;
					return Result;
				}
				finally
				{
					object docObj = doc;
					SBUtils.__Global.FreeAndNil(ref docObj);
				}
			}
			catch (Exception E)
			{
                // Rethrows when the default handler asks for it; otherwise wraps the failure in
                // EElXMLTransformError 725514 with the inner message.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
				throw new EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "OOXML Relationship", E.Message);
			}
		}

		/// <summary>
		/// Applies the XML transform to the specified node.
		/// </summary>
		public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			short result = default(short);
			ClearData();
			// Returns 2 even when Node is null, in which case nothing is set after ClearData.
			result = 2;
			if (Node == null) 
			{
				return result;
			}
			FTransformedNode = TransformNode(Node);
			if (Reference != null) 
			{
				FReferenceNode = Reference;
			}
			else 
			{
				// Without an explicit reference, the input node's parent serves as the reference
				// node.
				FReferenceNode = Node.ParentNode;
			}
			return result;
		}

		/// <summary>
		/// Applies the XML transform to the specified set of nodes.
		/// </summary>
		public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			short result = default(short);
			TElXMLDOMNode ch;
			TElXMLDOMNode node;
			int i;
			ClearData();
			// Returns 4 even for a null or empty list, leaving the output fields cleared.
			result = 4;
			if ((Nodes == null) || (Nodes.Length <= 0)) 
			{
				return result;
			}
			// A holder element named " " is created in the first node's owner document; every
			// transformed node is appended to it and the result list is built over it.
			ch = Nodes[0].OwnerDocument.CreateElement(" ");
			FTransformedNodes = (new TElXMLDOMNodeList(ch, true));
			// Sized to the input count, so indexes follow the input; a node whose transform
			// returns null leaves a null entry here and adds nothing to the holder.
			FReferenceNodes = new TElXMLDOMNode[Nodes.Length];
			for (i = 0; i <= Nodes.Length-1; i++) 
			{
				node = TransformNode(Nodes[i]);
				if (node != null) 
				{
                 ch.AppendChild(node);
					// A non-empty Reference array is read by the same position i, so it needs at
					// least as many entries as Nodes.
					if ((Reference != null) && (Reference.Length > 0)) 
					{
						FReferenceNodes[i] = Reference[i];
                    }
					else 
					{
						FReferenceNodes[i] = Nodes[i].ParentNode;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null for non-element nodes, and for failures that the default handler does not
		/// rethrow.
		/// </summary>
		public TElXMLDOMNode TransformNode(TElXMLDOMNode Node)
		{
			TElXMLDOMNode result;
			TElOfficeOpenXMLRelationships relations;
			int j;
			int k;
			bool[] found = null;
			string source = null;
			System.Array.Resize(ref found, 0);
			result = null;
			if (!(Node is TElXMLDOMElement)) 
			{
				return null;
			}
			relations = (new TElOfficeOpenXMLRelationships());
			try 
			{
				relations.LoadFromXML((TElXMLDOMElement)Node);
				// found runs parallel to the parsed relationships; a relationship is kept if its
				// type matches any stored type or its Id matches any stored Id. Example: rId1 type
				// A, rId2 type B, rId3 type C with types {A} and Ids {rId3} keeps rId1 and rId3.
				System.Array.Resize(ref found, relations.Count);
				for (j = 0; j <= SourceTypeCount-1; j++) 
				{
					source = get_SourceTypes(j);
					for (k = 0; k <= relations.Count-1; k++) 
					{
						if (!found[k] && relations[k].RelationshipType == source) 
						{
							found[k] = true;
						}
					}
				}
				for (j = 0; j <= SourceIdCount-1; j++) 
				{
					source = this[j];
					for (k = 0; k <= relations.Count-1; k++) 
					{
						if (!found[k] && relations[k].ID == source) 
						{
							found[k] = true;
						}
					}
				}
				// Deletes from the end so the indexes still to be checked do not shift.
				for (j = relations.Count-1; j >= 0; j--) 
				{
					if (!found[j]) 
					{
						relations.Delete(j);
					}
				}
				// The survivors are sorted by Id before being serialized into the input node's
				// document.
				relations.SortRelationshipsById();
				result = relations.SaveToXML(Node.OwnerDocument);
			}
			catch (System.Exception LocalException)
			{
                if (SBUtils.__Global.DefaultExceptionHandler(LocalException))
                    throw;
				result = null;
			}
			finally
			{
				// The parsed relationship set is freed whether or not the filtering succeeded.
				object relationsObj = relations;
				SBUtils.__Global.FreeAndNil(ref relationsObj);
			}
			SBUtils.__Global.ReleaseArray(ref found);
			SBUtils.__Global.ReleaseString(ref source);
			return result;
		}

		public int SourceIdCount { get { return GetSourceIdCount(); } }

		public int SourceTypeCount { get { return GetSourceTypeCount(); } }

		/// <summary>
		/// Indexer over the Id list, exposed under the name SourceIds.
		/// </summary>
		[IndexerName("SourceIds")]
		public string this[int Index] { get { return GetSourceId(Index); } }

		/// <summary>
		/// Indexed accessor for the type list, which SaveToXML and TransformNode use alongside the
		/// indexer.
		/// </summary>
		[SpecialName]
		public string get_SourceTypes(int Index) { return GetSourceType(Index); }
	}
}
