/*
 * Keeps a process-wide registry of transform metaclasses and supplies the helpers transforms use
 * to move between bytes, documents, nodes and node sets. Initialize fills the registry once with
 * the built-in transforms. RegisterTransformClass, UnregisterTransformClass and FindTransformClass
 * share KnownTransformClasses and take the write or read side of KnownTransformClassesSynchronizer
 * around each access. SelectNodes runs an XPath query into a node set, and ConvertNodesToList
 * turns such a set into a wrapped node list with a matching reference array. TransformNodeToData
 * and TransformNodesToData canonicalize a node or a list into UTF-8 bytes.
 */
using System;
using SBXMLCore;
using SBXMLDefs;
using SBUtils;
using SBStrUtils;
using SBEncoding;
using SBXMLUtils;
using SBSharedResource;
using SBXMLPath;

namespace SBXMLTransform {

public partial class __Global {

    /// <summary>
    /// Constants indicating type of node set supported by any specific transform.
    /// </summary>
    /// <summary>
    /// Supports binary inputs.
    /// </summary>

    public const short tdtBinary = 1;

    /// <summary>
    /// Supports single-node inputs (including a node and its subtree).
    /// </summary>

    public const short tdtNode = 2;

    /// <summary>
    /// Supports multi-node sequences.
    /// </summary>

    public const short tdtNodes = 4;

    // Constants for XPath Filter 2.0

    /// <summary>
    /// "Intersect" filter type.
    /// </summary>

    public const short xfIntersect = 1;

    /// <summary>
    /// "Subtract" filter type.
    /// </summary>

    public const short xfSubtract = 2;

    /// <summary>
    /// "Union" filter type.
    /// </summary>

    public const short xfUnion = 4;

    // Constants for janky (May 2001) Canonical XML 2.0

    /// <summary>
    /// See the spec.
    /// </summary>

    public const short tpConcatenate = 1;

    /// <summary>
    /// See the spec.
    /// </summary>

    public const short tpC14NCommutative = 2;

    public const string SFXMLCantApplyTransformToBinary = "Cann\'t apply {0} transform to binary data. ({1})";
    internal const string SXMLFailedBase64Transform = "Transform from Base64 failed.";

    internal const string SXMLUnsupportedTransform = "Unsupported transform.";

    internal const string SXMLBadTransformAlgorithm = "Bad transform algorithm.";

    internal const string SXMLBadCanonicalizationMethod = "Bad canonicalization method.";

    /// <summary>
    /// Raised by RegisterTransformClass when an already registered class accepts the new class's
    /// default algorithm URI.
    /// </summary>
    internal const string SXMLTransformAlreadyRegistered = "Transform already registered.";

    // Separator used in InclusiveNamespaces
    internal const char SXMLPrefixListSeparator = ' ';

    // Wrapping node name
    internal const char DefaultNodeListRootName = ' ';

    // Canonicalization method values
    internal const short cmNone = 0;
    /// <summary>
    /// Helpers below pass the InclusiveNamespaces prefix list only for cmExclusive and
    /// cmExclusiveWithComments; every other value gets a reference node instead.
    /// </summary>
    internal const short cmCanonical = 1;
    internal const short cmExclusive = 3;
    internal const short cmExclusiveWithComments = 4;

    static internal bool DefaultEnvelopedSignatureTransformStrictMode = false;

    /// <summary>
    /// Holds TElXMLTransform.MetaClass instances in registration order; FindTransformClass returns
    /// the first match, so order decides which class wins when two accept one URI.
    /// </summary>
    static internal System.Collections.ArrayList KnownTransformClasses = new System.Collections.ArrayList();

    /// <summary>
    /// Lookups take the read side and registration or removal takes the write side, each paired
    /// with Done in a finally block.
    /// </summary>
    static internal SBSharedResource.TElSharedResource KnownTransformClassesSynchronizer = new SBSharedResource.TElSharedResource();

    /// <summary>
    /// Set by Initialize before it registers anything, so the RegisterTransformClass calls it makes
    /// do not call Initialize again.
    /// </summary>
    static internal bool Initialized = false;

    /// <summary>
    /// Returns a shallow clone of Node holding clones of only those children that are in Nodes,
    /// applied recursively. A child missing from the set is dropped with its whole subtree: if A
    /// has children B (selected) and C (not selected) and C has a selected child D, the result is A
    /// holding B only.
    /// </summary>
    private static SBXMLCore.TElXMLDOMNode CopySelectedSubtree(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLNodeSet Nodes)
    {
        SBXMLCore.TElXMLDOMNode result;
        SBXMLCore.TElXMLDOMNode C = null;
        SBXMLCore.TElXMLDOMNode P = null;
        P = Node.CloneNode(false);
        C = Node.FirstChild;
        while (true)
        {
            if (C == null) break;
            if (Nodes.HasNode(C))
            {
                result = CopySelectedSubtree(C, Nodes);
                P.AppendChild(result, true);
            }
            C = C.NextSibling;
        }
        return P;
    }

   public static void Initialize()
   {
	   if (!Initialized)
	   {
		   // Setting the flag first matters, because each RegisterTransformClass below checks
		   // Initialized and would otherwise call Initialize again and recurse.
		   Initialized = true;
		   __Global.RegisterTransformClass(TElXMLNullTransform.MetaClass.Instance);
		   __Global.RegisterTransformClass(TElXMLBase64Transform.MetaClass.Instance);
		   __Global.RegisterTransformClass(TElXMLC14NTransform.MetaClass.Instance);
		   __Global.RegisterTransformClass(TElXMLEnvelopedSignatureTransform.MetaClass.Instance);
		   __Global.RegisterTransformClass(TElXMLXPathTransform.MetaClass.Instance);
		   __Global.RegisterTransformClass(TElXMLXPathFilter2Transform.MetaClass.Instance);
		   __Global.RegisterTransformClass(SBXMLEnc.TElXMLDecryptionTransform.MetaClass.Instance);
		   __Global.RegisterTransformClass(SBXMLEnc.TElXMLBinaryDecryptionTransform.MetaClass.Instance);
	   }
   }

   // Transform support functions

   public static SBXMLCore.TElXMLDOMDocument LoadDocumentFromData(byte[] Data)
   {
	   // Null or empty data yields a new, unparsed document instead of an error. Otherwise the
	   // bytes are copied into a stream rewound to 0 and parsed. The stream is freed in every
	   // case, and a failed parse frees the document before the exception is rethrown.
	   SBXMLCore.TElXMLDOMDocument result = new SBXMLCore.TElXMLDOMDocument();
	   System.IO.MemoryStream stream = null;
	   object Tmp;
	   try{
		   if (((Data != null) ? Data.Length : 0) == 0) return result;

		   stream = new System.IO.MemoryStream();
		   try{
			   stream.Write(Data, 0, Data.Length);
		   stream.Position = 0;

		   result.LoadFromStream(stream);
		}
		finally{
			Tmp = stream;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			stream = (System.IO.MemoryStream)Tmp;
		}
	} 
catch (System.Exception){
	Tmp = result;
	SBUtils.__Global.FreeAndNil(ref Tmp);
	result = (SBXMLCore.TElXMLDOMDocument)Tmp;
	throw;
}
 
return result;
   }
   
   // Transform nodes:
   
   public static SBXMLCore.TElXMLDOMNodeList NodeToNodeList(SBXMLCore.TElXMLDOMNode Node)
   {
	   // Builds the list over a fresh wrapper element from Node's owner document before attaching
	   // Node to it, so Node must belong to a document.
	   SBXMLCore.TElXMLDOMNode E  = Node.OwnerDocument.CreateElement(__Global.DefaultNodeListRootName.ToString());
	   SBXMLCore.TElXMLDOMNodeList result = new SBXMLCore.TElXMLDOMNodeList(E, true);
	   E.AppendChild(Node);
	   return result;
   }
   
   
   /// <summary>
   /// Registers a new transform. 
   /// </summary>
   
   public static void RegisterTransformClass(TElXMLTransform.MetaClass TransformClass)
   {
	   // Registers the built-ins before the duplicate check, so a custom class whose default URI a
	   // built-in already accepts is rejected with 725509.
	   if (!Initialized) __Global.Initialize();
	   if (__Global.FindTransformClass(TransformClass.GetDefaultTransformAlgorithmURI()) != null) throw new EElXMLTransformError(725509, SXMLTransformAlreadyRegistered);

	   __Global.KnownTransformClassesSynchronizer.WaitToWrite();
	   try{
		   __Global.KnownTransformClasses.Add(TransformClass);
	   }
	   finally{
		   KnownTransformClassesSynchronizer.Done();
	   }
   }
   
   
   /// <summary>
   /// Unregisters an existing transform.
   /// </summary>
   
   public static void UnregisterTransformClass(TElXMLTransform.MetaClass TransformClass)
   {
	   // Matches by default algorithm URI rather than by object and removes only the first match;
	   // when nothing matches the list is left as it was and no error is raised.
	   if ((__Global.KnownTransformClasses == null) || (__Global.KnownTransformClassesSynchronizer == null)) return;

	   __Global.KnownTransformClassesSynchronizer.WaitToWrite();
	   string Algorithm = "";

	   try{
		   Algorithm = TransformClass.GetDefaultTransformAlgorithmURI();
	   int i = 0, stop = __Global.KnownTransformClasses.Count - 1;
	   if (i <= stop)
       do{
           if ((__Global.KnownTransformClasses[i] as TElXMLTransform.MetaClass).GetDefaultTransformAlgorithmURI() == Algorithm)
           {
			   __Global.KnownTransformClasses.RemoveAt(i);
			   break;
           }
          i++;
       }while (i != stop + 1);
		}
		finally{
			__Global.KnownTransformClassesSynchronizer.Done();
			SBUtils.__Global.ReleaseString(ref Algorithm);
		}
   }
   
   
   /// <summary>
   /// Returns a metaclass of the specified transform.
   /// </summary>
   
   public static TElXMLTransform.MetaClass FindTransformClass(string Algorithm)
   {
	   // Scans in registration order and returns the first class whose
	   // IsTransformAlgorithmSupported accepts Algorithm, or null when none does, including on an
	   // empty registry.
	   int i;
	   TElXMLTransform.MetaClass result = null;
	   __Global.KnownTransformClassesSynchronizer.WaitToRead();
	   try{
		   int stop = __Global.KnownTransformClasses.Count - 1;
	   i = 0;
	   if (i <= stop)
	   do{
               if ((__Global.KnownTransformClasses[i] as TElXMLTransform.MetaClass).IsTransformAlgorithmSupported(Algorithm))
               {
				   result = (__Global.KnownTransformClasses[i] as TElXMLTransform.MetaClass);
				   break;
               }
            i++;
	   }while (i != stop + 1);
		}
		finally{
			__Global.KnownTransformClassesSynchronizer.Done();
		}
	   return result;
   }
   
   
   /// <summary>
   /// For non-exclusive methods the reference node is passed only when Node is an element;
   /// exclusive methods get an empty prefix list here. A null Node gives an empty array, not null.
   /// </summary>
   internal static byte[] TransformNodeToData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode ReferenceNode, short CanonicalizationMethod)
   {
	   string S = null;
	   byte[] result;
	   if (Node != null)
	   {
		   try{				
			   if ((CanonicalizationMethod != __Global.cmExclusive) && (CanonicalizationMethod != __Global.cmExclusiveWithComments))
			   {
				   if (Node is SBXMLCore.TElXMLDOMElement) S = (Node as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(CanonicalizationMethod, ReferenceNode);
				   else S = Node.GetOuterXMLCanonical(CanonicalizationMethod);
			   }
			   else S = Node.GetOuterXMLCanonical(CanonicalizationMethod, "");
			   result = SBStrUtils.__Global.StrToUTF8(S);
			}
			finally{
				SBUtils.__Global.ReleaseString(ref S);
			}
	   }
	   else{
		   result = null;
		   SBUtils.__Global.SetLength(ref result, 0);
	   }
	   return result;
   }
   
   
   /// <summary>
   /// CustomFunction is attached to the query's custom function event, and the TElXPath object is
   /// freed even when the query throws.
   /// </summary>
   internal static SBXMLCore.TElXMLNodeSet SelectNodes(SBXMLCore.TElXMLDOMNode Node, string XPath, SBXMLCore.TElXMLNamespaceMap NSMap, SBXMLPath.TSBXPathCustomFunctionEvent CustomFunction)
   {
	   SBXMLPath.TElXPath P = new SBXMLPath.TElXPath();
	   SBXMLCore.TElXMLNodeSet result;
	   try{
		   result = new SBXMLCore.TElXMLNodeSet(false);
		   string DefNS = NSMap.FindNamespace("");
		   // A non-empty default namespace causes an empty-prefix entry with an empty URI to be
		   // added; this changes the caller's NSMap itself.
		   if (((DefNS != null) ? DefNS.Length : 0) > 0) NSMap.AddNamespace("", "");
		   P.OnCustomFunction += CustomFunction;
		   P.ProcessQuery(XPath, result, Node, NSMap, (SBXMLPath.TElXMLVarMap)null);
		}
		finally{
			object Tmp = P;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			P = (SBXMLPath.TElXPath)Tmp;
		}
		return result;
   }
   
   
   /// <summary>
   /// Appends the top-level members of Nodes to NodeList and ReferenceNodeList, creating them when
   /// absent. A member is top-level when it is not an attribute and its parent is not in the set.
   /// Example: for the set {A, B (a child of A), D} with empty lists, the array is sized 3, copies
   /// of A (holding B) and D are appended, and the array is trimmed to 2.
   /// </summary>
   internal static void ConvertNodesToList(SBXMLCore.TElXMLNodeSet Nodes, SBXMLCore.TElXMLDOMNode[] ReferenceNodes, ref SBXMLCore.TElXMLDOMNodeList NodeList, ref SBXMLCore.TElXMLDOMNode[] ReferenceNodeList)
   {
	   SBXMLCore.TElXMLDOMNode Root = null;
	   object Tmp;
	   
	   if ((Nodes != null) && (Nodes.Count > 0))
	   {
		   int I = (ReferenceNodeList != null) ? ReferenceNodeList.Length : 0;
		   if (I == 0) ReferenceNodeList = new SBXMLCore.TElXMLDOMNode[Nodes.Count];
		   else{
			   Tmp = ReferenceNodeList;
			   SBUtils.__Global.SetLength(ref Tmp, I + Nodes.Count);
			   ReferenceNodeList = (SBXMLCore.TElXMLDOMNode[])Tmp;
		   }
			   
		   // An existing NodeList must be non-empty, because its wrapper is found as the parent of
		   // item 0.
		   if (NodeList != null) Root = NodeList.get_Item(0).ParentNode;
		   else{
			   Root = Nodes.get_Node(0).OwnerDocument.CreateElement(__Global.DefaultNodeListRootName.ToString());
			   NodeList = new SBXMLCore.TElXMLDOMNodeList(Root, true);
		   }
		   
		   int i = 0, stop = Nodes.Count - 1;
		   if (i <= stop)
		   do{
			   SBXMLCore.TElXMLDOMNode Node = Nodes.get_Node(i);
			   if (!(Node is SBXMLCore.TElXMLDOMAttr) && !Nodes.HasNode(Node.ParentNode))
			   {
				   // ReferenceNodes is read at the set position i while the output slot is I;
				   // without explicit references the node's own parent is recorded.
				   if (ReferenceNodes != null) ReferenceNodeList[I] = ReferenceNodes[i];
				   else ReferenceNodeList[I] = Node.ParentNode;
				   I++;
				   Root.AppendChild(CopySelectedSubtree(Node, Nodes));
			   }
			   i++;
		   }while (i != stop + 1);

		   Tmp = ReferenceNodeList;
		   SBUtils.__Global.SetLength(ref Tmp, I);
		   ReferenceNodeList = (SBXMLCore.TElXMLDOMNode[])Tmp;
       }
   }
   
   
   /// <summary>
   /// Joins the canonical form of every entry into one UTF-8 result, and a null list gives empty
   /// bytes. A non-null ReferenceNodes must have at least Nodes.Length entries, since it is read at
   /// the same index.
   /// </summary>
   internal static byte[] TransformNodesToData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] ReferenceNodes, short aMethod, string InclNSPrefixList)
   {
	   byte[] result;

	   SBXMLCore.TElXMLDOMNode Node = null;
	   string DocText = null;
	   string NodeText = "";
	   try{
		   if (Nodes != null)
		   {
			   bool First = false;
			   int i = 0, stop = Nodes.Length - 1;
			   if (i <= stop)
		       do{
					Node = Nodes.get_Item(i);
					if (Node is SBXMLCore.TElXMLDOMElement)
					{
						if ((aMethod != __Global.cmExclusive) && (aMethod != __Global.cmExclusiveWithComments))
						{
							if (ReferenceNodes != null)
							{
								// When the entry's reference is the document itself and the list
								// has more than one entry, a null reference is passed instead of
								// the document.
								if ((ReferenceNodes[i] is SBXMLCore.TElXMLDOMDocument) && (Nodes.Length > 1)) NodeText += (Node as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(aMethod, (SBXMLCore.TElXMLDOMNode)null);
								else NodeText += (Node as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(aMethod, ReferenceNodes[i]);
							}
							else NodeText += Node.GetOuterXMLCanonical(aMethod);
						}
						else if (ReferenceNodes != null)
						{
							if ((ReferenceNodes[i] is SBXMLCore.TElXMLDOMDocument) && (Nodes.Length > 1)) NodeText += (Node as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(aMethod, InclNSPrefixList, (SBXMLCore.TElXMLDOMNode)null);
							else NodeText += (Node as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(aMethod, InclNSPrefixList, ReferenceNodes[i]);
						}
						else NodeText += Node.GetOuterXMLCanonical(aMethod, InclNSPrefixList);
						// First turns true after the first element and stays true; it decides
						// which side of the text the newline goes on below.
						First = true;
					}
					else
					{
						// Type 3 nodes whose reference is the document are skipped unless the
						// method is cmNone or no references were given; every other non-element
						// node is serialized.
						if ((aMethod == __Global.cmNone) || (ReferenceNodes == null) || !(ReferenceNodes[i] is SBXMLCore.TElXMLDOMDocument) || (Node.NodeType != 3))
						{
							DocText = Node.GetOuterXMLCanonical(aMethod);
							// Types 7 and 8 at document level get a newline before them once an
							// element has been written, and after them otherwise: a document-level
							// comment, element and comment come out as comment, newline, element,
							// newline, comment.
							if ((((DocText != null) ? DocText.Length : 0) > 0) && (aMethod != __Global.cmNone) && (ReferenceNodes != null) && (ReferenceNodes[i] is SBXMLCore.TElXMLDOMDocument) && ((Node.NodeType == 8) || (Node.NodeType == 7)))
							{
								if (First) DocText = "\n" + DocText;
								else DocText += "\n";
							}
							NodeText += DocText;
                        }
                    }
                    i++;
			   }while (i != stop + 1);
		   }
		   result = SBStrUtils.__Global.StrToUTF8(NodeText);
	}
	finally{
		SBUtils.__Global.ReleaseString(ref NodeText);
		SBUtils.__Global.ReleaseString(ref DocText);
	}
	return result;
   }
}

public class Unit : __Global {
    public Unit()
    {
    }
}
}
