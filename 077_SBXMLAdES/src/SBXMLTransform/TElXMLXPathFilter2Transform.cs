/*
 * Implements an XPath Filter 2.0 transform: an ordered list of filter items, each with an XPath
 * expression, a filter kind (intersect, subtract or union) and its own namespace prefixes, read
 * from and written to XML and then applied to a node or node list. Applying starts a selected set
 * with the input nodes, and InternalTransformData runs each item's XPath over the whole owner
 * document, growing or shrinking that set. A selected node stands for its whole subtree unless it
 * is also in the expanded set; then only its individually listed attributes and children count.
 * The surviving top-level nodes are cloned under a placeholder element into FTransformedNodes,
 * with matching reference nodes in FReferenceNodes. FCurrentItem is set only while an item's XPath
 * is evaluated, so that here() can resolve it.
 */
using System;
using SBXMLCore;
using SBUtils;
using SBStrUtils;
using SBXMLUtils;
using SBXMLTransform;
using SBXMLDefs;
using SBXMLPath;
using System.Collections.Generic;

namespace SBXMLTransform
{
	public class TElXMLXPathFilter2Transform : TElXMLTransform
	{

		private const int FilterIntersect = 1;
		private const int FilterSubtract = 2;
		private const int FilterUnion = 4;
		private const int NodeTypeElement = 1;
		private const short TransformPropertySameDocumentOnly = 1;
		private const short TransformPropertyOmittedTransform = 2;
		private const short TransformResultDefault = 4;
		private const short TextStyleInline = 0;
		private const string XPathFilter2Namespace = "http://www.w3.org/2002/06/xmldsig-filter2";
		private const string XPathFilter2DraftNamespace = "http://www.w3.org/2002/04/xmldsig-filter2";
		private const string XMLDSigNamespace = "http://www.w3.org/2000/09/xmldsig#";

		/// <summary>
		/// Filter items in evaluation order; the transform frees them in Delete, Clear and Destroy.
		/// </summary>
		protected internal ArrayList FItems;

		/// <summary>
		/// Item whose XPath is being evaluated; non-null only around the SelectNodes call in
		/// InternalTransformData.
		/// </summary>
		protected internal TElXMLXPathFilterItem FCurrentItem;

		/// <summary>
		/// Prefix declarations gathered from the transform element and its ancestors by
		/// LoadFromXML, merged into every item's XPath namespace map.
		/// </summary>
		protected internal TElXMLNamespaceMap FParentNamespaceMap;

		/// <summary>
		/// XPath custom-function callback: only "here" is handled, returning a one-node list
		/// holding the element the current item was loaded from or saved to; any other name leaves
		/// List untouched.
		/// </summary>
		protected internal void HandleCustomFunction(object Sender, string FunctionName, ref ArrayList List)
		{
			if (FunctionName == "here")
			{
				// An item built in code but never loaded or saved has no element, so here() cannot
				// be resolved.
				if ((FCurrentItem == null) || (FCurrentItem.XMLElement == null))
				{
					throw new SBXMLDefs.EElXMLTransformError(725513, "Context required for here() function (XPath Filter 2.0 transform is not saved).");
				}

				List = new ArrayList();
				List.Add(FCurrentItem.XMLElement);
			}
		}

		/// <summary>
		/// Applies every item in order to SelectedNodes and ExpandedNodes in place, with RootNode
		/// as the XPath context. Each item sees the set the previous item left, so item order
		/// changes the result.
		/// </summary>
		protected internal void InternalTransformData(TElXMLDOMNode RootNode, TElXMLNodeSet SelectedNodes, TElXMLNodeSet ExpandedNodes)
		{
			TElXMLXPathFilterItem Item;
			TElXMLNodeSet NodeSet;
			TElXMLNamespaceMap XPathNSMap;
			object Obj;
			int i;
			int j;
			int Pos;
			for (i = 0; i <= FItems.Count - 1; i++)
			{
				Item = FItems[i] as TElXMLXPathFilterItem;
				FCurrentItem = Item;
				XPathNSMap = new TElXMLNamespaceMap();
				try
				{
					// The item's own prefixes are merged before those inherited from ancestors of
					// the transform element.
					XPathNSMap.Add(Item.NamespaceMap, true);
					XPathNSMap.Add(FParentNamespaceMap, false);
					NodeSet = __Global.SelectNodes(RootNode, Item.XPath, XPathNSMap, HandleCustomFunction);
				}
				finally
				{
					Obj = XPathNSMap;
					SBUtils.__Global.FreeAndNil(ref Obj);
					XPathNSMap = (TElXMLNamespaceMap)Obj;
				}

				FCurrentItem = null;
				// An empty XPath result removes everything for intersect and changes nothing for
				// union or subtract.
				if (NodeSet == null)
				{
					if (Item.Filter == FilterIntersect)
					{
						SelectedNodes.Clear();
						ExpandedNodes.Clear();
					}
				}
				else
				{
					try
					{
						if (Item.Filter == FilterIntersect)
						{
							// j only advances when a node is kept, because a deletion shifts the
							// next node into slot j. A dropped node that was not expanded first
							// has its attributes and children inserted right after it, so they are
							// tested one by one later. Example: set [Doc], result {B}, tree
							// Doc>A>(B,C): Doc is replaced by A, A by B and C, B stays, C goes,
							// leaving [B] standing for B's subtree.
							j = 0;
							while (j <= SelectedNodes.Count - 1)
							{
								if ((!NodeSet.HasNode(SelectedNodes.get_NodeDefault(j))) && (!HasNodeOrAncestor(NodeSet, SelectedNodes.get_NodeDefault(j).ParentNode)))
								{
									// A node already expanded has its children listed separately,
									// so only its expanded mark needs to go.
									Pos = ExpandedNodes.IndexOf(SelectedNodes.get_NodeDefault(j));
									if (Pos >= 0)
									{
										ExpandedNodes.Delete(Pos);
									}
									else
									{
										ExpandNode(SelectedNodes.get_NodeDefault(j), false, SelectedNodes, ExpandedNodes);
									}
									SelectedNodes.Delete(j);
								}
								else
								{
									j++;
								}
							}
						}
						else if (Item.Filter == FilterUnion)
						{
							// A result node is skipped when it is already selected or lies under a
							// selected ancestor that is not expanded, since that ancestor already
							// covers it.
							for (j = 0; j <= NodeSet.Count - 1; j++)
							{
								if ((!SelectedNodes.HasNode(NodeSet.get_NodeDefault(j))) && (!IsCoveredBySelectedAncestor(NodeSet.get_NodeDefault(j).ParentNode, SelectedNodes, ExpandedNodes)))
								{
									// Inserted just after the closest selected preceding node, or
									// at the front when none is found.
									SelectedNodes.Insert(FindPrecedingSelectedIndex(NodeSet.get_NodeDefault(j), SelectedNodes) + 1, NodeSet.get_NodeDefault(j));
								}
							}
						}
						else if (Item.Filter == FilterSubtract)
						{
							for (j = 0; j <= NodeSet.Count - 1; j++)
							{
								// If the node is not listed on its own, the covering selected
								// ancestor chain is expanded down to the node's parent so the node
								// becomes listed and can be removed. Example: set [Doc], subtract
								// X in Doc>A>X: Doc and then A are expanded, X is listed and is
								// then deleted.
								Pos = SelectedNodes.IndexOf(NodeSet.get_NodeDefault(j));
								if ((Pos <= 0) && ExpandSelectedAncestors(NodeSet.get_NodeDefault(j).ParentNode, SelectedNodes, ExpandedNodes))
								{
									Pos = SelectedNodes.IndexOf(NodeSet.get_NodeDefault(j));
								}
								if (Pos >= 0)
								{
									SelectedNodes.Delete(Pos);
									Pos = ExpandedNodes.IndexOf(NodeSet.get_NodeDefault(j));
									// An expanded node's descendants are listed on their own, so
									// they are removed too.
									if (Pos >= 0)
									{
										ExpandedNodes.Delete(Pos);
										RemoveExpandedChildren(NodeSet.get_NodeDefault(j), SelectedNodes, ExpandedNodes);
									}
								}
							}
						}
					}
					finally
					{
						Obj = NodeSet;
						SBUtils.__Global.FreeAndNil(ref Obj);
						NodeSet = (TElXMLNodeSet)Obj;
					}
				}

			}
		}

		/// <summary>
		/// Appends clones of the top-level nodes of Nodes (non-attributes whose parent is not in
		/// the set) as children of one container, and appends a reference node for each to
		/// ReferenceNodeList. ReferenceNodes, when given, must be indexed like Nodes; otherwise
		/// each node's parent is used.
		/// </summary>
		protected internal void ConvertNodesToListInternal(TElXMLNodeSet Nodes, TElXMLNodeSet ExpandedNodes, TElXMLDOMNode[] ReferenceNodes, ref TElXMLDOMNodeList NodeList, ref TElXMLDOMNode[] ReferenceNodeList)
		{
			TElXMLDOMNode ParentNode;
			TElXMLDOMNode Node;
			int i;
			int k;
			if ((Nodes != null) && (Nodes.Count > 0))
			{
				TElXMLDOMNode[] tempVar = ReferenceNodeList;
				if (tempVar != null)
					k = tempVar.Length;
				else
					k = 0;
				// The array is first grown by the largest number of nodes that could be added,
				// then cut to the count really written.
				if (k == 0)
				{
					ReferenceNodeList = new TElXMLDOMNode[Nodes.Count];
				}
				else
				{
					object tempRefParam = ReferenceNodeList;
					SBUtils.__Global.SetLength(ref tempRefParam, k + Nodes.Count);
					ReferenceNodeList = (TElXMLDOMNode[])tempRefParam;
				}

				// An existing list keeps its container, taken as the parent of its first item;
				// otherwise a new element named with a single space is made in the nodes'
				// document.
				if (NodeList != null)
				{
					ParentNode = NodeList.get_Item(0).ParentNode;
				}
				else
				{
					ParentNode = Nodes.get_Node(0).OwnerDocument.CreateElement(" ");
					NodeList = new TElXMLDOMNodeList(ParentNode, true);
				}

				for (i = 0; i <= Nodes.Count - 1; i++)
				{
					Node = Nodes.get_Node(i);
					// Attributes and nodes whose parent is also selected are reached through their
					// top-level ancestor's clone instead.
					if (!(Node is TElXMLDOMAttr) && (!Nodes.HasNode(Node.ParentNode)))
					{
						if (ReferenceNodes != null)
						{
							ReferenceNodeList[k] = ReferenceNodes[i];
						}
						else
						{
							ReferenceNodeList[k] = Node.ParentNode;
						}

						k++;
						ParentNode.AppendChild(CloneSelectedNode(Node, ExpandedNodes, Nodes));
					}
				}
				object tempRefParam2 = ReferenceNodeList;
				SBUtils.__Global.SetLength(ref tempRefParam2, k);
				ReferenceNodeList = (TElXMLDOMNode[])tempRefParam2;
			}
		}

		/// <summary>
		/// Plain substring search for "here()" across every item's XPath text.
		/// </summary>
		protected internal bool ExpressionHasHereFunction()
		{
			TElXMLXPathFilterItem Item;
			int i;
			int j;
			for (i = 0; i <= FItems.Count - 1; i++)
			{
				Item = FItems[i] as TElXMLXPathFilterItem;
				j = SBStrUtils.__Global.StringIndexOf(Item.XPath, "here()");
				if (j >= 0)
				{
					return true;
				}
			}
			return false;
		}

		protected internal int GetCount()
		{
			return FItems.Count;
		}

		/// <summary>
		/// Valid indexes run from 0 to Count - 1; anything else raises a transform error.
		/// </summary>
		protected internal TElXMLXPathFilterItem GetFilter(int Index)
		{
			TElXMLXPathFilterItem Result;
			if ((Index >= 0) && (Index < Count))
			{
				Result = FItems[Index] as TElXMLXPathFilterItem;
			}
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(724995, "Index out of bounds ({0}).", Index);
			}

			return Result;
		}

		/// <summary>
		/// The copy shares this transform's XML element, clones every filter item and copies each
		/// inherited prefix mapping.
		/// </summary>
		protected internal override TElXMLTransform Clone()
		{
			int i;
			TElXMLTransform Result = new TElXMLXPathFilter2Transform();
			Result.XMLElement = FXMLElement;
			Result.FTransformAlgorithmURI = FTransformAlgorithmURI;
			for (i = 0; i <= FItems.Count - 1; i++)
			{
				((TElXMLXPathFilter2Transform)Result).FItems.Add((FItems[i] as TElXMLXPathFilterItem).Clone());
			}

			for (i = 0; i <= FParentNamespaceMap.Count - 1; i++)
			{
				((TElXMLXPathFilter2Transform)Result).FParentNamespaceMap.AddNamespace(FParentNamespaceMap.get_Prefix(i), FParentNamespaceMap.get_URI(i));
			}

			return Result;
		}

		/// <summary>
		/// Merges an enveloped-signature transform into this one as an extra subtract filter, but
		/// only when some expression already contains here(). ReverseOrder puts the new filter
		/// first, otherwise last. Returns true only when merged.
		/// </summary>
		protected internal override bool ConcatTransforms(TElXMLTransform Transform, bool ReverseOrder)
		{
			bool Result;
			if (Transform is TElXMLEnvelopedSignatureTransform)
			{
				if (!ExpressionHasHereFunction())
				{
					Result = false;
					return Result;
				}

				if (ReverseOrder)
				{
					AddEnvelopedSignatureFilter(0, Transform.XMLElement);
				}
				else
				{
					AddEnvelopedSignatureFilter(FItems.Count, Transform.XMLElement);
				}

				Result = true;
			}
			else
			{
				Result = false;
			}

			return Result;
		}

		/// <summary>
		/// The property set marks the transform with the same-document-only and omitted-transform
		/// flags.
		/// </summary>
		public TElXMLXPathFilter2Transform() : base()
		{
			FTransformProperties = new SBUtils.TElSet(new object[] {TransformPropertySameDocumentOnly, TransformPropertyOmittedTransform});
			FItems = new ArrayList();
			FParentNamespaceMap = new TElXMLNamespaceMap();
		}

		/// <summary>
		/// Singleton metaclass that creates instances and answers algorithm-URI questions through
		/// the filter-2 algorithm definitions.
		/// </summary>
		public class MetaClass : TElXMLTransform.MetaClass 
		{ 

			public MetaClass() { }
			new internal static readonly TElXMLXPathFilter2Transform.MetaClass fInstance;
			public static new MetaClass Instance
			{ 
				get
				{
					return fInstance;
				}
			}

			public override System.Type ActualType
			{ 
				get
				{
					return typeof(TElXMLXPathFilter2Transform);
				}
			}

			static MetaClass()
			{
				fInstance = new TElXMLXPathFilter2Transform.MetaClass();
			}

			public override object @new()
			{
				return new TElXMLXPathFilter2Transform();
			}

			public override string GetDefaultTransformAlgorithmURI()
			{
				return SBXMLDefs.__Global.xmlXPathFilter2.DefaultVersion;
			}

			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return SBXMLDefs.__Global.xmlXPathFilter2.IsEqual(Algorithm);
			}
		}

		/// <summary>
		/// Clear frees the items and replaces the namespace map; both containers are then freed
		/// before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			object Obj;
			this.Clear();
			Obj = FItems;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FItems = (ArrayList)Obj;
			Obj = FParentNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FParentNamespaceMap = (TElXMLNamespaceMap)Obj;
			base.Destroy();
		}

		/// <summary>
		/// Returns the default URI of the transform algorithm used.
		/// </summary>
		/// <returns>the default URI of the transform algorithm used</returns>
		public static string GetDefaultTransformAlgorithmURI()
		{
				return TElXMLXPathFilter2Transform.MetaClass.Instance.GetDefaultTransformAlgorithmURI();
		}

		/// <summary>
		/// Returns True if the specified algorithm is supported by the transform, False otherwise.
		/// </summary>
		/// <param name="Algorithm">the version URI</param>
		/// <returns>True if the algorithm is supported</returns>
		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
				return TElXMLXPathFilter2Transform.MetaClass.Instance.IsTransformAlgorithmSupported(Algorithm);
		}


		/// <summary>
		/// Adds a new filter to this transform.
		/// </summary>
		/// <param name="AFilter">the filter to add</param>
		/// <returns>the item index</returns>
		public int Add(TElXMLXPathFilterItem AFilter)
		{
			int Result;
			if (AFilter != null)
			{
				Result = FItems.Add(AFilter);
			}
			else
			{
				Result = -1;
			}

			return Result;
		}

		/// <summary>
		/// Deletes the filter at the specified position.
		/// </summary>
		/// <param name="Index">the position (zero-based)</param>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
			{
				(FItems[Index] as TElXMLXPathFilterItem).Free();
				FItems.RemoveAt(Index);
			}
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(724995, "Index out of bounds ({0}).", Index);
			}
		}

		/// <summary>
		/// Leaves an empty item list and a fresh empty inherited-namespace map, so the transform
		/// can be reloaded.
		/// </summary>
		public override void Clear()
		{
			int j;
			object Obj;
			base.Clear();
			for (j = 0; j <= FItems.Count - 1; j++)
			{
				(FItems[j] as TElXMLXPathFilterItem).Free();
				FItems[j] = null;
			}

			FItems.Clear();
			Obj = FParentNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FParentNamespaceMap = (TElXMLNamespaceMap)Obj;
			FParentNamespaceMap = new TElXMLNamespaceMap();
		}

		/// <summary>
		/// Reads each child element named XPath in the filter-2, older filter-2 or XML-DSig
		/// namespace as one filter item, in document order. Then collects prefix declarations from
		/// the transform element up through its ancestors into FParentNamespaceMap.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode Node;
			TElXMLDOMElement El;
			TElXMLXPathFilterItem Item;
			string s = null;
			string Prefix = null;
			string URI = null;
			int i;
			base.LoadFromXML(Element);
			try
			{
				Node = Element.FirstChild;
				while (Node != null)
				{
					if (((Node.NodeType == NodeTypeElement) && (Node.LocalName == "XPath")) && ((Node.NamespaceURI == XPathFilter2Namespace) || (Node.NamespaceURI == XPathFilter2DraftNamespace) || (Node.NamespaceURI == XMLDSigNamespace)))
					{
						El = Node as TElXMLDOMElement;
						Item = new TElXMLXPathFilterItem();
						Item.XMLElement = El;
						Item.XPath = SBXMLUtils.__Global.GetStrictTextFromXMLElement(El);
						s = El.get_AttribStrings("Filter");
						// The Filter value is trimmed and lower-cased; anything other than
						// intersect or subtract, including a missing attribute, becomes union.
						s = SBStrUtils.__Global.StringToLowerInvariant(SBStrUtils.__Global.StringTrim(s));
						if (s == "intersect")
						{
							Item.Filter = FilterIntersect;
						}
						else if (s == "subtract")
						{
							Item.Filter = FilterSubtract;
						}
						else
						{
							Item.Filter = FilterUnion;
						}

						for (i = 0; i <= El.Attributes.Count - 1; i++)
						{
							if (El.Attributes.get_Item(i).Prefix == "xmlns")
							{
								Prefix = El.Attributes.get_Item(i).LocalName;
								URI = El.Attributes.get_Item(i).NodeValue;
								// An attribute with the xmlns prefix but no local name is mapped
								// to the XPath element's own prefix and namespace.
								if ((Prefix == null ? 0 : Prefix.Length) == 0)
								{
									Prefix = El.Prefix;
									URI = El.NamespaceURI;
								}

								if ((Prefix == null ? 0 : Prefix.Length) > 0)
								{
									Item.NamespaceMap.AddNamespace(Prefix, URI);
								}
							}
						}

						FItems.Add(Item);
					}

					Node = Node.NextSibling;
				}

				Node = Element;
				while (Node != null)
				{
					if (Node.NodeType == NodeTypeElement)
					{
						El = Node as TElXMLDOMElement;
						for (i = 0; i <= El.Attributes.Count - 1; i++)
						{
							if (El.Attributes.get_Item(i).Prefix == "xmlns")
							{
								Prefix = El.Attributes.get_Item(i).LocalName;
								URI = El.Attributes.get_Item(i).NodeValue;
								// The walk goes from the innermost element outward and only adds
								// unseen prefixes, so the nearest declaration of a prefix wins.
								if (((Prefix == null ? 0 : Prefix.Length) > 0) && ((FParentNamespaceMap.FindNamespace(Prefix) == null ? 0 : FParentNamespaceMap.FindNamespace(Prefix).Length) == 0))
								{
									FParentNamespaceMap.AddNamespace(Prefix, URI);
								}
							}
						}
					}

					Node = Node.ParentNode;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
				SBUtils.__Global.ReleaseString(ref Prefix);
				SBUtils.__Global.ReleaseString(ref URI);
			}
		}

		/// <summary>
		/// Writes one XPath element per item, always in the filter-2 namespace, with its Filter
		/// attribute and xmlns declarations. Each item's element is repointed to the new element so
		/// that here() resolves against the saved form.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLXPathFilterItem Item;
			TElXMLDOMElement El;
			string s = null;
			string Prefix = null;
			int i;
			int j;
			TElXMLDOMElement Result;
			Result = base.SaveToXML(Document, Formatter);
			try
			{
				for (i = 0; i <= FItems.Count - 1; i++)
				{
					Item = FItems[i] as TElXMLXPathFilterItem;
					El = Document.CreateElementNS(XPathFilter2Namespace, "XPath");

					Item.XMLElement = El;
					if (Item.Filter == FilterIntersect)
					{
						s = "intersect";
					}
					else if (Item.Filter == FilterSubtract)
					{
						s = "subtract";
					}
					else
					{
						s = "union";
					}
					El.set_AttribStrings("Filter", s);
					for (j = 0; j <= Item.NamespaceMap.Count - 1; j++)
					{
						Prefix = Item.NamespaceMap.get_Prefix(j);
						// Empty prefixes and the predefined xml prefix are not declared.
						if (((Prefix == null ? 0 : Prefix.Length) > 0) && (Prefix != "xml"))
						{
							El.SetAttributeNS("", "xmlns:" + Prefix, Item.NamespaceMap.get_URI(j));
						}

					}

					if (Formatter != null)
					{
						Formatter.AppendElementWithText(Result, El, Item.XPath, TextStyleInline);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(Item.XPath, El);
						Result.AppendChild(El);
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
				SBUtils.__Global.ReleaseString(ref Prefix);
			}

			return Result;
		}

		/// <summary>
		/// Replaces any previously loaded document with one parsed from Data and transforms its
		/// root element. An error the default handler does not claim is rewrapped as a transform
		/// error carrying the original message.
		/// </summary>
		public override short TransformData(byte[] Data)
		{
			ClearData();
			try
			{
				object Obj = FLoadedDocument;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FLoadedDocument = (TElXMLDOMDocument)Obj;
				FLoadedDocument = __Global.LoadDocumentFromData(Data);
				return TransformData(FLoadedDocument.DocumentElement, null);
			}
			catch(System.Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				throw new SBXMLDefs.EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "XPath Filter2", E.Message);
			}
		}

		/// <summary>
		/// Filters starting from Node alone, with XPaths evaluated over Node's whole owner
		/// document. A null Node returns the default result with no output.
		/// </summary>
		public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			ClearData();
			TElXMLNodeSet InputNodeSet;
			TElXMLNodeSet ExpandedNodeSet;
			TElXMLDOMNode[] ReferenceNodes = null;
			object Obj;
			int i;
			short Result = TransformResultDefault;
			if (Node == null)
			{
				return Result;
			}

			InputNodeSet = new TElXMLNodeSet(false);
			ExpandedNodeSet = new TElXMLNodeSet(false);
			try
			{
				InputNodeSet.Add(Node);
				InternalTransformData(Node.OwnerDocument, InputNodeSet, ExpandedNodeSet);
				// Walks backwards so deletions do not shift unvisited entries; document and
				// doctype nodes and elements named with a single space, as used for the output
				// container, are dropped.
				for (i = InputNodeSet.Count - 1; i >= 0; i--)
				{
					if ((!(InputNodeSet.get_Node(i) is TElXMLDOMDocument)) && (!(InputNodeSet.get_Node(i) is TElXMLDOMDocumentType)))
					{
						if ((InputNodeSet.get_Node(i) is TElXMLDOMElement) && (InputNodeSet.get_Node(i).NodeName == " "))
						{
							InputNodeSet.Delete(i);
						}

					}
					else
					{
						InputNodeSet.Delete(i);
					}

				}
				ReferenceNodes = new TElXMLDOMNode[InputNodeSet.Count];
				for (i = 0; i <= InputNodeSet.Count - 1; i++)
				{
					// Only the original input node takes the caller's Reference; every other node
					// refers to its parent.
					if ((InputNodeSet.get_Node(i) == Node) && (Reference != null))
					{
						ReferenceNodes[i] = Reference;
					}
					else
					{
						ReferenceNodes[i] = InputNodeSet.get_Node(i).ParentNode;
					}
				}

				ConvertNodesToListInternal(InputNodeSet, ExpandedNodeSet, ReferenceNodes, ref FTransformedNodes, ref FReferenceNodes);
			}
			finally
			{
				Obj = InputNodeSet;
				SBUtils.__Global.FreeAndNil(ref Obj);
				InputNodeSet = (TElXMLNodeSet)Obj;
				Obj = ExpandedNodeSet;
				SBUtils.__Global.FreeAndNil(ref Obj);
				ExpandedNodeSet = (TElXMLNodeSet)Obj;
				if (ReferenceNodes != null)
				{
					Obj = ReferenceNodes;
					SBUtils.__Global.SetLength(ref Obj, 0);
					ReferenceNodes = (TElXMLDOMNode[])Obj;
				}
				ReferenceNodes = null;
			}

			return Result;
		}

		/// <summary>
		/// Same as the single-node overload, but the initial set is the whole list and XPaths run
		/// over the first node's owner document. Reference, when given, is indexed like Nodes.
		/// </summary>
		public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			ClearData();
			TElXMLNodeSet InputNodeSet;
			TElXMLNodeSet ExpandedNodeSet;
			TElXMLDOMNode[] ReferenceNodes = null;
			TElXMLDOMNode Node;
			object Obj;
			int i;
			int j;
			int Idx;
			short Result = TransformResultDefault;
			if ((Nodes == null) || (Nodes.Length == 0))
			{
				return Result;
			}

			InputNodeSet = new TElXMLNodeSet(false);
			ExpandedNodeSet = new TElXMLNodeSet(false);
			try
			{
				for (i = 0; i <= Nodes.Length - 1; i++)
				{
					InputNodeSet.Add(Nodes.get_ItemDefault(i));
				}

				InternalTransformData(Nodes.get_ItemDefault(0).OwnerDocument, InputNodeSet, ExpandedNodeSet);
				for (i = InputNodeSet.Count - 1; i >= 0; i--)
				{
					if ((!(InputNodeSet.get_Node(i) is TElXMLDOMDocument)) && (!(InputNodeSet.get_Node(i) is TElXMLDOMDocumentType)))
					{
						if ((InputNodeSet.get_Node(i) is TElXMLDOMElement) && (InputNodeSet.get_Node(i).NodeName == " "))
						{
							InputNodeSet.Delete(i);
						}

					}
					else
					{
						InputNodeSet.Delete(i);
					}

				}
				ReferenceNodes = new TElXMLDOMNode[InputNodeSet.Count];
				// Each surviving node is searched for in the input list; nodes added by the
				// filters are not found there and take their parent as reference.
				for (i = 0; i <= InputNodeSet.Count - 1; i++)
				{
					Node = InputNodeSet.get_NodeDefault(i);
					Idx = -1;
					for (j = 0; j <= Nodes.Length - 1; j++)
					{
						if (Node == Nodes.get_Item(j))
						{
							Idx = j;
							break;
						}

					}
					if ((Idx >= 0) && (Reference != null))
					{
						ReferenceNodes[i] = Reference[Idx];
					}
					else
					{
						ReferenceNodes[i] = Node.ParentNode;
					}

				}
				ConvertNodesToListInternal(InputNodeSet, ExpandedNodeSet, ReferenceNodes, ref FTransformedNodes, ref FReferenceNodes);
			}
			finally
			{
				Obj = InputNodeSet;
				SBUtils.__Global.FreeAndNil(ref Obj);
				InputNodeSet = (TElXMLNodeSet)Obj;
				Obj = ExpandedNodeSet;
				SBUtils.__Global.FreeAndNil(ref Obj);
				ExpandedNodeSet = (TElXMLNodeSet)Obj;
				Obj = ReferenceNodes;
				SBUtils.__Global.SetLength(ref Obj, 0);
				ReferenceNodes = (TElXMLDOMNode[])Obj;
				ReferenceNodes = null;
			}

			return Result;
		}

		/// <summary>
		/// The number of filters currently stored by the transform.
		/// </summary>
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// Provides access to the filter at the specified position.
		/// </summary>
		/// <value>XPath filter item (zero-based)</value>
		[System.Runtime.CompilerServices.IndexerName("Filter")]
		public TElXMLXPathFilterItem this[int Index]
		{
			get
			{
				return GetFilter(Index);
			}
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLXPathFilter2Transform.MetaClass.Instance;
		}

		/// <summary>
		/// Builds a subtract filter that removes the nearest dsig:Signature ancestor of here(),
		/// with here() bound to the given element. An Index at or past the end appends.
		/// </summary>
		private void AddEnvelopedSignatureFilter(int Index, TElXMLDOMElement XMLElement)
		{
			TElXMLXPathFilterItem Item;
			Item = new TElXMLXPathFilterItem();
			Item.XPath = "here()/ancestor::dsig:Signature[1]";
			Item.Filter = FilterSubtract;
			Item.NamespaceMap.AddNamespace("dsig", XMLDSigNamespace);
			Item.XMLElement = XMLElement;
			if (Index < FItems.Count)
			{
				FItems.Insert(Index, Item);
			}
			else
			{
				FItems.Add(Item);
			}
		}

		/// <summary>
		/// Lists T's attributes and then its children individually in SelectedNodes right after T,
		/// in document order. With MarkExpanded, T is also added to ExpandedNodes. A node with
		/// neither attributes nor children is left unchanged and never marked.
		/// </summary>
		private void ExpandNode(TElXMLDOMNode T, bool MarkExpanded, TElXMLNodeSet SelectedNodes, TElXMLNodeSet ExpandedNodes)
		{
			int i;
			int Pos = -1;
			if (T.NodeType == NodeTypeElement)
			{
				if ((T.Attributes != null) && (T.Attributes.Count > 0))
				{
					Pos = SelectedNodes.IndexOf(T);
					if (MarkExpanded)
					{
						ExpandedNodes.Add(T);
						MarkExpanded = false;
					}

					for (i = 0; i <= T.Attributes.Count - 1; i++)
					{
						Pos = Pos + 1;
						SelectedNodes.Insert(Pos, T.Attributes.get_ItemDefault(i));
					}
				}
			}

			if ((T.FirstChild != null) && (Pos < 0))
			{
				Pos = SelectedNodes.IndexOf(T);
				if (MarkExpanded)
				{
					ExpandedNodes.Add(T);
				}
			}

			T = T.FirstChild;
			while (T != null)
			{
				Pos = Pos + 1;
				SelectedNodes.Insert(Pos, T);
				T = T.NextSibling;
			}
		}

		/// <summary>
		/// Removes from SelectedNodes the attributes and children that expansion of T listed. Into
		/// those also found in ExpandedNodes it recurses, so a whole expanded subtree is removed.
		/// </summary>
		private void RemoveExpandedChildren(TElXMLDOMNode T, TElXMLNodeSet SelectedNodes, TElXMLNodeSet ExpandedNodes)
		{
			int i;
			int Pos;
			if (T.NodeType == NodeTypeElement)
			{
				if ((T.Attributes != null) && (T.Attributes.Count > 0))
				{
					for (i= 0; i <= T.Attributes.Count - 1; i++)
					{
						Pos = SelectedNodes.IndexOf(T.Attributes.get_ItemDefault(i));
						if (Pos >= 0)
						{
							SelectedNodes.Delete(Pos);
						}

						Pos = ExpandedNodes.IndexOf(T.Attributes.get_ItemDefault(i));
						if (Pos >= 0)
						{
							ExpandedNodes.Delete(Pos);
							RemoveExpandedChildren(T.Attributes.get_ItemDefault(i), SelectedNodes, ExpandedNodes);
						}
					}
				}
			}

			T = T.FirstChild;
			while (T != null)
			{
				Pos = SelectedNodes.IndexOf(T);
				if (Pos >= 0)
				{
					SelectedNodes.Delete(Pos);
				}

				Pos = ExpandedNodes.IndexOf(T);
				if (Pos >= 0)
				{
					ExpandedNodes.Delete(Pos);
					RemoveExpandedChildren(T, SelectedNodes, ExpandedNodes);
				}

				T = T.NextSibling;
			}
		}

		/// <summary>
		/// Finds the nearest selected node among T and its ancestors; T is covered only if that
		/// node is not expanded, since it then stands for its whole subtree. Null or no selected
		/// ancestor gives false.
		/// </summary>
		private bool IsCoveredBySelectedAncestor(TElXMLDOMNode T, TElXMLNodeSet SelectedNodes, TElXMLNodeSet ExpandedNodes)
		{
			bool Result = false;
			if (T == null)
			{
				return Result;
			}

			if (SelectedNodes.HasNode(T))
			{
				Result = !ExpandedNodes.HasNode(T);
			}
			else
			{
				Result = IsCoveredBySelectedAncestor(T.ParentNode, SelectedNodes, ExpandedNodes);
			}

			return Result;
		}

		/// <summary>
		/// True when T or any of its ancestors is in NodeSet; null gives false.
		/// </summary>
		private bool HasNodeOrAncestor(TElXMLNodeSet NodeSet, TElXMLDOMNode T)
		{
			bool Result = false;
			if (T == null)
			{
				return Result;
			}

			if (NodeSet.HasNode(T))
			{
				Result = true;
			}
			else
			{
				Result = HasNodeOrAncestor(NodeSet, T.ParentNode);
			}

			return Result;
		}

		/// <summary>
		/// Expands the nearest selected node at or above T and then each node on the path back down
		/// to T. It returns false when no selected node is found above T or when T is already
		/// expanded. Each level that expands a node returns true.
		/// </summary>
		private bool ExpandSelectedAncestors(TElXMLDOMNode T, TElXMLNodeSet SelectedNodes, TElXMLNodeSet ExpandedNodes)
		{
			bool Result = false;
			if (T == null)
			{
				return Result;
			}

			if (!SelectedNodes.HasNode(T))
			{
				Result = ExpandSelectedAncestors(T.ParentNode, SelectedNodes, ExpandedNodes);
				if (!Result)
				{
					return Result;
				}

			}

			if (ExpandedNodes.HasNode(T))
			{
				Result = false;
			}
			else
			{
				ExpandNode(T, true, SelectedNodes, ExpandedNodes);
				Result = true;
			}

			return Result;
		}

		/// <summary>
		/// Looks at T's preceding siblings from nearest to farthest for one in SelectedNodes; if
		/// none, repeats the search from T's parent. Returns -1 when the root is passed.
		/// </summary>
		private int FindPrecedingSelectedIndex(TElXMLDOMNode T, TElXMLNodeSet SelectedNodes)
		{
			int Result = -1;
			if (T == null)
			{
				return Result;
			}

			while (T.PreviousSibling != null)
			{
				Result = SelectedNodes.IndexOf(T.PreviousSibling);
				if (Result >= 0)
				{
					return Result;
				}

				T = T.PreviousSibling;
			}
			return FindPrecedingSelectedIndex(T.ParentNode, SelectedNodes);
		}

		/// <summary>
		/// A node not marked expanded is cloned with its whole subtree. An expanded node is cloned
		/// shallowly, and only its children still in Nodes are added, each cloned the same way.
		/// </summary>
		private TElXMLDOMNode CloneSelectedNode(TElXMLDOMNode Node, TElXMLNodeSet ExpandedNodes, TElXMLNodeSet Nodes)
		{
			TElXMLDOMNode I;
			TElXMLDOMNode Result;
			if (!ExpandedNodes.HasNode(Node))
			{
				Result = Node.CloneNode(true);
			}
			else
			{
				Result = Node.CloneNode(false);
				I = Node.FirstChild;
				while (I != null)
				{
					if (Nodes.HasNode(I))
					{
						Node = CloneSelectedNode(I, ExpandedNodes, Nodes);
						Result.AppendChild(Node, true);
					}

					I = I.NextSibling;
				}
			}

			return Result;
		}

	} // TElXMLXPathFilter2Transform

} // namespace SBXMLTransform
