using SBUtils;
using SBXMLUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLPath;
using System;
using System.Collections;

namespace SBXMLTransform
{
	/// <summary>
	/// This class implements the W3C XPath XML transform.
	/// </summary>
	public class TElXMLXPathTransform : TElXMLTransform
	{
		
		public class MetaClass : TElXMLTransform.MetaClass
		{
			internal static readonly MetaClass fInstance;
			
			public MetaClass()
			{
			}
			
			public override object @new()
			{
				return new TElXMLXPathTransform();
			}
			
			public override string GetDefaultTransformAlgorithmURI()
			{
				return SBXMLDefs.__Global.xmlXPath.DefaultVersion;
			}
			
			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return SBXMLDefs.__Global.xmlXPath.IsEqual(Algorithm);
			}
			
			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLXPathTransform);
				}
			}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
		}
		
		/// <summary>
		/// Specifies the namespaces for a XPath transform.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="TElXMLXPathTransform.NamespaceMap"/> property specifies the list of namespaces used in this XPath transform.</para>
		/// </remarks>
		protected internal SBXMLCore.TElXMLNamespaceMap FNamespaceMap;
		
		protected internal SBXMLCore.TElXMLNamespaceMap FFullNamespaceMap;
		
		protected internal SBXMLCore.TElXMLDOMElement FXPathXMLElement;
		
		/// <summary>
		/// Specifies the value of the XPath transform.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="TElXMLXPathTransform.XPath"/> property specifies the XPath 1.0 expression of the XPath transform that 
		/// will be applied to the XML document.</para>
		/// </remarks>
		protected internal string FXPath;
		
		protected internal void HandleCustomFunction(object Sender, string FunctionName, ref System.Collections.ArrayList List)
		{
			if (FunctionName == "here")
			{
				// here() must return the XPath element itself, which exists only after LoadFromXML
				// or SaveToXML has run.
				if (FXPathXMLElement == null)
				{
					throw new EElXMLTransformError(725512, "Context required for here() function (XPath transform is not saved).");
				}
				List = new System.Collections.ArrayList();
				List.Add(FXPathXMLElement);
			}
		}
		
		protected internal override TElXMLTransform Clone()
		{
			TElXMLXPathTransform Result = null;
			int i = 0;
			
			Result = new TElXMLXPathTransform();
			Result.FTransformAlgorithmURI = this.FTransformAlgorithmURI;
			// The DOM elements are shared with the copy, not duplicated; only the namespace maps
			// are copied entry by entry.
			Result.XMLElement = this.FXMLElement;
			Result.XPath = FXPath;
			Result.FXPathXMLElement = FXPathXMLElement;
			
			for (i = 0; i <= NamespaceMap.Count - 1; i++)
			{
				Result.NamespaceMap.AddNamespace(NamespaceMap.get_Prefix(i), NamespaceMap.get_URI(i));
			}
			
			for (i = 0; i <= FFullNamespaceMap.Count - 1; i++)
			{
				Result.FFullNamespaceMap.AddNamespace(FFullNamespaceMap.get_Prefix(i), FFullNamespaceMap.get_URI(i));
			}
			
			return Result;
		}
		
		public TElXMLXPathTransform() : base()
		{
			// The property set holds only the value 2 for this transform.
			FTransformProperties = new SBUtils.TElSet(new object[]{(short)2});
			FNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
			FFullNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
			FXPath = SBXMLDefs.__Global.EmptyXMLString;
			FXPathXMLElement = null;
		}
		
		public override void Destroy()
		{
			object Obj = FFullNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FFullNamespaceMap = (SBXMLCore.TElXMLNamespaceMap) Obj;
			Obj = FNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNamespaceMap = (SBXMLCore.TElXMLNamespaceMap) Obj;
			SBUtils.__Global.ReleaseString(ref FXPath);
			FXPathXMLElement = null;
			base.Destroy();
			
		}
		
		/// <summary>
		/// Returns the default URI for the XPath transform.
		/// </summary>
		/// <returns>The default URI for the XPath transform.</returns>
		public static new string GetDefaultTransformAlgorithmURI()
		{
			return MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
		}
		
		/// <summary>
		/// Returns whether this XPath transform supports an algorithm.
		/// </summary>
		/// <param name="Algorithm">The URI of the algorithm to check.</param>
		/// <returns><b>True</b> if the transform supports this algorithm; otherwise, <b>false</b>.</returns>
		public static new bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
		}
		#region .properties

		public SBXMLCore.TElXMLNamespaceMap NamespaceMap
		{
			get
			{
				return FNamespaceMap;
			}
		}
		
		/// <seealso cref="FXPath"/>
		public string XPath
		{
			get
			{
				return FXPath;
			}
			set
			{
				FXPath = value;
			}
		}		
		#endregion
		
		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		// reset transform to initial state
		public override void Clear()
		{
			base.Clear();
			FXPath = SBXMLDefs.__Global.EmptyXMLString;
			FXPathXMLElement = null;
			
			// The maps are freed and replaced with fresh empty ones so that the namespace
			// properties never return null after Clear.
			object Obj = FFullNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FFullNamespaceMap = (SBXMLCore.TElXMLNamespaceMap) Obj;
			Obj = FNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNamespaceMap = (SBXMLCore.TElXMLNamespaceMap) Obj;
			FNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
			FFullNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
		}
		
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			SBXMLCore.TElXMLDOMElement XMLElement;
			SBXMLCore.TElXMLDOMNode CurNode;
			string pref = null, val = null;
			
			base.LoadFromXML(Element);
			try
			{
				XMLElement = SBXMLSec.__Global.FindChildElementSig(Element, "XPath");
				FXPathXMLElement = XMLElement;
				
				if (XMLElement != null)
				{
					XPath = SBXMLUtils.__Global.GetStrictTextFromXMLElement(XMLElement);
					
					for (int i = 0; i <= XMLElement.Attributes.Count - 1; i++)
					{
						if (XMLElement.Attributes.get_Item(i).Prefix == "xmlns")
						{
							pref = XMLElement.Attributes.get_Item(i).LocalName;
							val = XMLElement.Attributes.get_Item(i).NodeValue;
							
							// An xmlns attribute with no local name is the default declaration;
							// the element's own prefix and namespace URI are used instead, and are
							// only added when that prefix is non-empty.
							if (String.IsNullOrEmpty(pref))
							{
								pref = XMLElement.Prefix;
								val = XMLElement.NamespaceURI;
							}
							
							if (!String.IsNullOrEmpty(pref))
							{
								FNamespaceMap.AddNamespace(pref, val);
								FFullNamespaceMap.AddNamespace(pref, val);
							}
						}
					}
					
					// Ancestor declarations are collected from the transform element's parent
					// upward; nearer ones win because a prefix already present is never replaced.
					CurNode = Element.ParentNode;
					while (CurNode != null)
					{
						// NodeType 1 is an element; only elements carry namespace declarations.
						if (CurNode.NodeType == 1)
						{
							XMLElement = CurNode as SBXMLCore.TElXMLDOMElement;
							
							for (int i = 0; i <= XMLElement.Attributes.Count - 1; i++)
							{
								if (XMLElement.Attributes.get_Item(i).Prefix == "xmlns")
								{
									pref = XMLElement.Attributes.get_Item(i).LocalName;
									val = XMLElement.Attributes.get_Item(i).NodeValue;
									
									if (!String.IsNullOrEmpty(pref) && String.IsNullOrEmpty(FFullNamespaceMap.FindNamespace(pref)))
									{
										FFullNamespaceMap.AddNamespace(pref, val);
									}
								}
							}
						}
						CurNode = CurNode.ParentNode;
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref pref);
				SBUtils.__Global.ReleaseString(ref val);
			}
		}
		
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			SBXMLCore.TElXMLDOMElement Result;
			SBXMLCore.TElXMLDOMElement XML_XPath;
			string BlockNamespace;
			int i = 0;
			
			Result = base.SaveToXML(Document, Formatter);
			XML_XPath = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "XPath");
			// Saving sets the here() context to the new element, so a transform built in code can
			// use here() only after SaveToXML.
			FXPathXMLElement = XML_XPath;

			for (i = 0; i <= NamespaceMap.Count - 1; i++)
			{
				BlockNamespace = NamespaceMap.get_Prefix(i);
				
				// The xml prefix is predefined and an empty prefix can't be written as
				// xmlns:prefix, so both are left out.
				if (!String.IsNullOrEmpty(BlockNamespace) && BlockNamespace != "xml")
				{
					XML_XPath.SetAttributeNS("", "xmlns:" + BlockNamespace, NamespaceMap.get_URI(i));
				}
				SBUtils.__Global.ReleaseString(ref BlockNamespace);
			}

			if (Formatter != null)
			{
				// The formatter appends the element itself, so Result.AppendChild is needed only
				// in the plain branch.
				Formatter.AppendElementWithText(Result, XML_XPath, XPath, 0);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(XPath, XML_XPath);
				Result.AppendChild(XML_XPath);
			}
			
			return Result;
		}
		
		// Transforms a byte array
		public override short TransformData(byte[] Data)
		{
			
			// Earlier results are cleared before parsing, so a parse failure leaves no stale
			// output.
			ClearData();
			
			try
			{
				object Obj = FLoadedDocument;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FLoadedDocument = (SBXMLCore.TElXMLDOMDocument) Obj;
				FLoadedDocument = __Global.LoadDocumentFromData(Data);
				
				return TransformData(FLoadedDocument.DocumentElement, null);
			}
			catch (Exception E)
			{
				// When the default handler asks for it, the original exception is rethrown;
				// otherwise it is wrapped with the transform name and message.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
				{
					throw;
				}
				
				throw new EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "XPath", E.Message);
			}
		}
		
		public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
		{
			SBXMLCore.TElXMLNodeSet ns = null;
			string s = null;
			// 4 is returned on every path, including null input, where the results are left empty.
			short Result = 4;
			SBXMLCore.TElXMLDOMNode[] RefParents;
			int i = 0;
			
			// Clear the transform results!
			ClearData();
			
			if (Node == null)
			{
				return Result;
			}
			
			// Prefixes declared on the XPath element override inherited ones, since
			// FFullNamespaceMap only gains a prefix it lacks; repeated runs add nothing new.
			for (i = 0; i <= FNamespaceMap.Count - 1; i++)
			{
				
				if (!String.IsNullOrEmpty(FNamespaceMap.get_Prefix(i)) && String.IsNullOrEmpty(FFullNamespaceMap.FindNamespace(FNamespaceMap.get_Prefix(i))))
				{
					FFullNamespaceMap.AddNamespace(FNamespaceMap.get_Prefix(i), FNamespaceMap.get_URI(i));
				}
			}
			
			if (!String.IsNullOrEmpty(XPath))
			{
				// The user expression becomes a predicate over every node, attribute and namespace
				// node, so it acts as a filter evaluated per node rather than a location path; an
				// empty XPath keeps the whole set.
				s = "(//. | //@* | //namespace::*)[" + XPath + "]";
			}
			else
			{
				s = "(//. | //@* | //namespace::*)";
			}
			
			//can't just select from . reference, as parsing "." paths causes error
			ns = __Global.SelectNodes(Node, s, FFullNamespaceMap, new TSBXPathCustomFunctionEvent(HandleCustomFunction));
			
			// We have to remove all document and doctype nodes untill we have the ability to save
			// whole documents inside of Reference nodes (with preserved document.
			for (i = ns.Count - 1; i >= 0; i--)
			{
				// Document and doctype nodes are dropped, and so are elements whose name is a
				// single space. Deleting walks backwards so removals don't shift indexes still to
				// be checked.
				if( ((ns.get_Node(i) is TElXMLDOMDocument) || (ns.get_Node(i) is TElXMLDOMDocumentType)) 
					|| ((ns.get_Node(i) is TElXMLDOMElement) && ns.get_Node(i).NodeName == " "))
				{
					ns.Delete(i);
				}
			}
			
			RefParents = new SBXMLCore.TElXMLDOMNode[ns.Count];
			
			for (i = 0; i <= ns.Count - 1; i++)
			{
				// The node the transform was applied to takes the caller's Reference as its
				// parent, so output stays tied to the reference context; every other node keeps
				// its DOM parent.
				if (ns.get_Node(i) == Node && Reference != null)
				{
					RefParents[i] = Reference;
				}
				else
				{
					RefParents[i] = ns.get_Node(i).ParentNode;
				}
			}

			__Global.ConvertNodesToList(ns, RefParents, ref FTransformedNodes, ref FReferenceNodes);
			
			object Obj = ns;
			SBUtils.__Global.FreeAndNil(ref Obj);
			ns = (SBXMLCore.TElXMLNodeSet) Obj;
			
			return Result;
		}
		
		public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
		{
			SBXMLCore.TElXMLNodeSet NodesLoc, ns;
			string s = null;
			SBXMLCore.TElXMLDOMNode[] RefParents;
			SBXMLCore.TElXMLDOMNode curnode = null;
			int i = 0, j = 0, RN = 0, RI = 0;
			bool found = false;
			object Obj;
			
			short Result = 4;
			
			// Clear the transform results!
			ClearData();
			
			if (Nodes == null)
			{
				return Result;
			}
			
			for (i = 0; i <= FNamespaceMap.Count - 1; i++)
			{
				
				if (!String.IsNullOrEmpty(FNamespaceMap.get_Prefix(i)) && String.IsNullOrEmpty(FFullNamespaceMap.FindNamespace(FNamespaceMap.get_Prefix(i))))
				{
					FFullNamespaceMap.AddNamespace(FNamespaceMap.get_Prefix(i), FNamespaceMap.get_URI(i));
				}
			}
			
			if (!String.IsNullOrEmpty(XPath))
			{
				s = "(//. | //@* | //namespace::*)[" + XPath + "]";
			}
			else
			{
				s = "(//. | //@* | //namespace::*)";
			}
			
			//can't just select from . reference, as parsing "." paths causes error
			NodesLoc = new SBXMLCore.TElXMLNodeSet(false); //enumerable & ordered
			RefParents = new SBXMLCore.TElXMLDOMNode[0];
			try
			{
				for (i = 0; i <= Nodes.Length - 1; i++)
				{
					ns = __Global.SelectNodes(Nodes.get_Item(i), s, FFullNamespaceMap, new TSBXPathCustomFunctionEvent(HandleCustomFunction));
					
					if (ns == null)
					{
						continue;
					}
					
					// We have to remove all unnecessary nodes (other then elements, attributes and namespaces
					// then delete, as trhey should not be in node set!
					for (j = ns.Count - 1; j >= 0; j--)
					{
						// Nodes already taken from an earlier input node are deleted here too, so
						// overlapping subtrees add each node once and RefParents stays aligned
						// with NodesLoc.
						if ((NodesLoc.HasNode(ns.get_Node(j)) || (ns.get_Node(j) is TElXMLDOMDocument)) 
						|| ((ns.get_Node(j) is TElXMLDOMDocumentType))
						|| ((ns.get_Node(j) is TElXMLDOMElement) && ns.get_Node(j).NodeName == " "))
						{
							ns.Delete(j);
						}
					}

					RN = RefParents.Length;
					Obj = RefParents;
					// RefParents grows by this set's count after filtering, so index RN + j
					// matches the position the node gets in NodesLoc.
					SBUtils.__Global.SetLength(ref Obj, RN + ns.Count);
					RefParents = (SBXMLCore.TElXMLDOMNode[]) Obj;
					
					for (j = 0; j <= ns.Count - 1; j++)
					{
						found = false;
						curnode = ns.get_Node(j);
						//we don't need doubles in Nodes list
						NodesLoc.Add(curnode);
						
						for (RI = 0; RI <= Nodes.Length - 1; RI++)
						{
							if (curnode == Nodes.get_Item(RI))
							{
								found = true;
								break;
							}
						}
						
						if (found && Reference != null)
						{
							RefParents[RN + j] = Reference[RI];
						}
						else
						{
							RefParents[RN + j] = curnode.ParentNode;
						}
					}
					
					Obj = ns;
					SBUtils.__Global.FreeAndNil(ref Obj);
					ns = (SBXMLCore.TElXMLNodeSet) Obj;
				}

				// NodesLoc holds nodes in document order across all inputs, and RefParents was
				// filled in the same order, so the two lists pair one to one.
				__Global.ConvertNodesToList(NodesLoc, RefParents, ref FTransformedNodes, ref FReferenceNodes);
				
				Obj = NodesLoc;
				SBUtils.__Global.FreeAndNil(ref Obj);
				NodesLoc = (SBXMLCore.TElXMLNodeSet) Obj;
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
				Obj = RefParents;
				SBUtils.__Global.SetLength(ref Obj, 0);
				RefParents = (SBXMLCore.TElXMLDOMNode[]) Obj;
				RefParents = null;
			}
			return Result;
		}
		
	}
	
	
	/// <summary>
	/// This class holds a item of the XPath Filter 2.0 transform.
	/// </summary>
	public class TElXMLXPathFilterItem : SBUtils.TSBDisposableBase
	{
		
		/// <summary>
		/// Specifies the namespaces for a XPath Filter item.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="TElXMLXPathFilterItem.NamespaceMap"/> property specifies the list of namespaces used in this XPath Filter item.</para>
		/// </remarks>
		protected internal SBXMLCore.TElXMLNamespaceMap FNamespaceMap;
		
		/// <summary>
		/// Specifies the value of the XPath Filter item.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="TElXMLXPathFilterItem.XPath"/> property specifies the XPath expression of the XPath Filter item that 
		/// will be applied to the XML document.</para>
		/// </remarks>
		protected internal string FXPath;
		
		/// <summary>
		/// Specifies the filter value of the XPath Filter item.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="TElXMLXPathFilterItem.Filter"/> property specifies the filter value of the XPath Filter item.</para>
		/// </remarks>
		protected internal short FFilter;
		
		protected internal SBXMLCore.TElXMLDOMElement FXMLElement;
		
		protected internal TElXMLXPathFilterItem Clone()
		{
			TElXMLXPathFilterItem Result = null;
			int i = 0;
			
			Result = new TElXMLXPathFilterItem();
			Result.FXPath = FXPath;
			// The copy shares the same DOM element; only the namespace map is rebuilt.
			Result.FXMLElement = FXMLElement;
			Result.FFilter = FFilter;
			
			for (i = 0; i <= NamespaceMap.Count - 1; i++)
			{
				Result.NamespaceMap.AddNamespace(NamespaceMap.get_Prefix(i), NamespaceMap.get_URI(i));
			}
			
			return Result;
		}
		
		public TElXMLXPathFilterItem() : base()
		{
			FNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
			FXPath = SBXMLDefs.__Global.EmptyXMLString;
			FXMLElement = null;
			// A new filter item starts with Filter set to 1.
			FFilter = 1;
		}
		
		public override void Destroy()
		{
			object Obj = FNamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNamespaceMap = (SBXMLCore.TElXMLNamespaceMap) Obj;
			SBUtils.__Global.ReleaseString(ref FXPath);
			FXMLElement = null;

			base.Destroy();			
		}
		
		#region .properties
		/// <seealso cref="FFilter"/>
		public short Filter
		{
			get
			{
				return FFilter;
			}
			set
			{
				FFilter = value;
			}
		}
		
		public SBXMLCore.TElXMLNamespaceMap NamespaceMap
		{
			get
			{
				return FNamespaceMap;
			}
		}
		
		/// <seealso cref="FXPath"/>
		public string XPath
		{
			get
			{
				return FXPath;
			}
			set
			{
				FXPath = value;
			}
		}
		
		public SBXMLCore.TElXMLDOMElement XMLElement
		{
			get
			{
				return FXMLElement;
			}
			set
			{
				FXMLElement = value;
			}
		}
		#endregion
	}
	
}
