using System;
using System.Collections;
using System.IO;
using SBSharedResource;
using SBXMLDefs;
using SBXMLCore;
using SBXMLPath;
using SBXMLEnc;
using SBXMLSec;

namespace SBXMLTransform
{
#if KEPT_OUT_REPEAT // repeat; the copy built is in 077_SBXMLAdES/src/SBXMLTransform
public class Unit : __Global
{
    public Unit() : base()
    {
    }
}
#endif

public partial class __Global
{
    // Constants

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
    public const Int16 tdtBinary = 0x01;
    public const Int16 tdtNode = 0x02;
    public const Int16 tdtNodes = 0x04;

    /// <summary>
    /// Set operations as bit flags, so each takes its own bit (1, 2, 4) and they can be combined.
    /// </summary>
    public const Int16 xfIntersect = 0x01;
    public const Int16 xfSubtract = 0x02;
    public const Int16 xfUnion = 0x04;
#endif

    internal const char sPrefixListSeparator = ' ';

    // Variables

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
    internal static Boolean DefaultEnvelopedSignatureTransformStrictMode = false;

    internal static ArrayList KnownTransformClasses = new ArrayList();

    internal static TElSharedResource KnownTransformClassesSynchronizer = new TElSharedResource();

    internal static Boolean Initialized = false;
#endif

    // Routines

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
    public static void Initialize()
    {
        // The flag is set before registering because RegisterTransformClass calls Initialize;
        // setting it later would recurse without end.
        if (!Initialized)
        {
            Initialized = true;
            RegisterTransformClass(TElXMLNullTransform.MetaClass.Instance);
            RegisterTransformClass(TElXMLBase64Transform.MetaClass.Instance);
            RegisterTransformClass(TElXMLC14NTransform.MetaClass.Instance);
            RegisterTransformClass(TElXMLEnvelopedSignatureTransform.MetaClass.Instance);
            RegisterTransformClass(TElXMLXPathTransform.MetaClass.Instance);
            RegisterTransformClass(TElXMLXPathFilter2Transform.MetaClass.Instance);
            RegisterTransformClass(TElXMLDecryptionTransform.MetaClass.Instance);
            RegisterTransformClass(TElXMLBinaryDecryptionTransform.MetaClass.Instance);
        }
    }

    public static TElXMLDOMDocument LoadDocumentFromData(byte[] Data)
    {
        TElXMLDOMDocument Result = new TElXMLDOMDocument();
        // Null or empty data yields an empty document rather than an error.
        if ((Data == null) || (Data.Length == 0))
            return Result;
        try
        {
            MemoryStream InputStream = new MemoryStream();
            try
            {
                InputStream.Write(Data, 0, Data.Length);
                InputStream.Position = 0;

                Result.LoadFromStream(InputStream);
            }
            finally
            {
                ((IDisposable)InputStream).Dispose();
            }
        }
        catch
        {
            // On a load failure the half-built document is freed before the exception is rethrown,
            // so the caller never receives it.
            object Document = Result;
            SBUtils.__Global.FreeAndNil(ref Document);
            throw;
        }

        return Result;
    }
#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
#endif

    public static TElXMLDOMNodeList NodeToNodeList(TElXMLDOMNode Node)
    {
        // The element named " " is a throwaway holder; appending Node to it moves Node out of its
        // current parent into the list container.
        TElXMLDOMNode XMLDocumentNode = Node.OwnerDocument.CreateElement(" ");

        TElXMLDOMNodeList Result = new TElXMLDOMNodeList(XMLDocumentNode, true);

        XMLDocumentNode.AppendChild(Node);

        return Result;
    }
#endif

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
    public static void RegisterTransformClass(TElXMLTransform.MetaClass TransformClass)
    {
        if (!Initialized)
            Initialize();
        // The duplicate check runs under a read lock and the add under a separate write lock, so
        // two concurrent registrations of one URI can both pass the check.
        if (FindTransformClass(TransformClass.GetDefaultTransformAlgorithmURI()) != null)
            throw new EElXMLTransformError("Transform already registered.");
        KnownTransformClassesSynchronizer.WaitToWrite();
        try
        {
            KnownTransformClasses.Add(TransformClass);
        }
        finally
        {
            KnownTransformClassesSynchronizer.Done();
        }
    }

    public static void UnregisterTransformClass(TElXMLTransform.MetaClass TransformClass)
    {
        if ((KnownTransformClasses == null) || (KnownTransformClassesSynchronizer == null))
            return;
        KnownTransformClassesSynchronizer.WaitToWrite();
        try
        {
            String AlgorithmURI = TransformClass.GetDefaultTransformAlgorithmURI();
            Int32 I;
            // Only the first class whose default URI matches is removed.
            for (I = 0; I <= KnownTransformClasses.Count - 1; I++)
            {
                if ((KnownTransformClasses[I] as TElXMLTransform.MetaClass).GetDefaultTransformAlgorithmURI() == AlgorithmURI)
                {
                    KnownTransformClasses.RemoveAt(I);
                    break;
                }
            }
        }
        finally
        {
            KnownTransformClassesSynchronizer.Done();
        }
    }
#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
#endif

    public static TElXMLTransform.MetaClass FindTransformClass(String Algorithm)
    {
        TElXMLTransform.MetaClass Result = null;
        KnownTransformClassesSynchronizer.WaitToRead();
        try
        {
            Int32 I;
            for (I = 0; I <= KnownTransformClasses.Count - 1; I++)
            {
                // The first registered class that supports the URI wins, so registration order
                // decides between classes covering the same algorithm.
                if ((KnownTransformClasses[I] as TElXMLTransform.MetaClass).IsTransformAlgorithmSupported(Algorithm))
                {
                    Result = KnownTransformClasses[I] as TElXMLTransform.MetaClass;
                    break;
                }
            }
        }
        finally
        {
            KnownTransformClassesSynchronizer.Done();
        }

        return Result;
    }
#endif


    internal static byte[] TransformNodeToData(TElXMLDOMNode Node, TElXMLDOMNode ReferenceNode)
    {
        string NodeData;

        byte[] Result;

        if (Node != null)
        {
            if (Node is TElXMLDOMElement)
                NodeData = (Node as TElXMLDOMElement).GetOuterXMLCanonical(TSBXMLCanonicalizationMethod.cmInclusive, ReferenceNode);
            else
                NodeData = Node.GetOuterXMLCanonical(TSBXMLCanonicalizationMethod.cmInclusive);

            Result = SBStrUtils.__Global.StrToUTF8(NodeData);
        }
        else
        {
            // A null node gives an empty array, not null.
            Result = null;
            SBUtils.__Global.SetLength(ref Result, 0);
        }

        return Result;
    }

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLTransform/SBXMLSec.cs
    internal static TElXMLNodeSet SelectNodes(TElXMLDOMNode Node, String XPath, TElXMLNamespaceMap NSMap, TSBXPathCustomFunctionEvent CustomFunction)
    {
        TElXPath XPathEvaluator = null;

        TElXMLNodeSet Result;

        try
        {

            Result = new TElXMLNodeSet(false);

            // When the map has a non-empty default namespace, an empty one is added for the ""
            // prefix before the query runs.
            if (!String.IsNullOrEmpty(NSMap.FindNamespace("")))
                NSMap.AddNamespace("", "");
            XPathEvaluator = new TElXPath();
            XPathEvaluator.FOnCustomFunction = CustomFunction;
            XPathEvaluator.ProcessQuery(XPath, Result, Node, NSMap, null);
        }
        finally
        {
            object Evaluator = XPathEvaluator;
            SBUtils.__Global.FreeAndNil(ref Evaluator);
        }

        return Result;
    }

    internal static void ConvertNodesToList(TElXMLNodeSet Nodes, TElXMLDOMNode[] ReferenceNodes, ref TElXMLDOMNodeList NodeList, ref TElXMLDOMNode[] ReferenceNodeList)
    {
        TElXMLDOMNode CurrentNode, ParentNode;

        Int32 I;

        Int32 J;

        object ResizedList;

        if ((Nodes != null) && (Nodes.Count > 0))
        {
            // J starts at the existing length so new reference nodes are appended after any
            // already in the list.
            J = (ReferenceNodeList != null) ? ReferenceNodeList.Length : 0;

            if (J == 0)
                ReferenceNodeList = new TElXMLDOMNode[Nodes.Count];
            else
            {
                ResizedList = ReferenceNodeList;
                SBUtils.__Global.SetLength(ref ResizedList, J + Nodes.Count);
                ReferenceNodeList = ResizedList as TElXMLDOMNode[];
            }

            // When a list is passed in, new nodes go under the parent of its first item, so that
            // list must not be empty.
            if (NodeList != null)
                ParentNode = NodeList[0].ParentNode;
            else
            {
                ParentNode = Nodes[0].OwnerDocument.CreateElement(" ");
                NodeList = new TElXMLDOMNodeList(ParentNode, true);
            }

            for (I = 0; I <= Nodes.Count - 1; I++)
            {
                CurrentNode = Nodes[I];

                // Attributes and nodes whose parent is also selected are skipped here; they are
                // reached through CloneTreePortion of their selected ancestor.
                if ((!(CurrentNode is TElXMLDOMAttr)) && (!Nodes.HasNode(CurrentNode.ParentNode)))
                {
                    if (ReferenceNodes != null)
                        ReferenceNodeList[J] = ReferenceNodes[I];
                    else
                        ReferenceNodeList[J] = CurrentNode.ParentNode;

                    J = J + 1;

                    ParentNode.AppendChild(CloneTreePortion(CurrentNode, Nodes));
                }
            }

            // The array was sized for every node; it is trimmed to J, the count actually appended.
            // Example: 2 existing, 5 selected, 3 top-level gives length 5.
            ResizedList = ReferenceNodeList;
            SBUtils.__Global.SetLength(ref ResizedList, J);
            ReferenceNodeList = ResizedList as TElXMLDOMNode[];
        }
    }
#endif

    private static TElXMLDOMNode CloneTreePortion(TElXMLDOMNode Node, TElXMLNodeSet Nodes)
    {
        TElXMLDOMNode Child;

        // A shallow clone, then only children in the set are copied, so unselected descendants are
        // cut with their whole subtree.
        TElXMLDOMNode Result = Node.CloneNode(false);

        Child = Node.FirstChild;
        while (Child != null)
        {
            if (Nodes.HasNode(Child))
                Result.AppendChild(CloneTreePortion(Child, Nodes));

            Child = Child.NextSibling;
        }

        return Result;
    }

    internal static byte[] TransformNodesToData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] ReferenceNodes)
    {
        TElXMLDOMNode Node;

        string Result = "";

        if (Nodes != null)
        {
            Int32 I;
            for (I = 0; I <= Nodes.Length - 1; I++)
            {
                Node = Nodes[I];
                // ReferenceNodes is indexed in step with Nodes, so when given it must be at least
                // as long as the list.
                if ((Node is TElXMLDOMElement) && (ReferenceNodes != null))
                    Result = Result + (Node as TElXMLDOMElement).GetOuterXMLCanonical(TSBXMLCanonicalizationMethod.cmInclusive, ReferenceNodes[I]);
                else
                    Result = Result + Node.GetOuterXMLCanonical(TSBXMLCanonicalizationMethod.cmInclusive);
            }
        }

        return SBStrUtils.__Global.StrToUTF8(Result);
    }


}

#if KEPT_OUT_REPEAT // repeat; the copy built is in 077_SBXMLAdES/src/SBXMLTransform
public class TElXMLNullTransform : TElXMLTransform
{
    protected internal override TElXMLTransform Clone()
    {
        TElXMLTransform Result = new TElXMLNullTransform();
        Result.FTransformAlgorithmURI = FTransformAlgorithmURI;

        return Result;
    }

    protected internal override bool ConcatTransforms(TElXMLTransform Transform)
    {
        if (Transform is TElXMLNullTransform)
            return true;
        else
            return false;
    }

    public TElXMLNullTransform() : base()
    {
        // The transform properties for the null transform; their meaning lies in
        // TSBTransformProperties.
        FTransformProperties = new TSBTransformProperties(new ulong[] { 3UL });
    }

    public override Int16 TransformData(byte[] Data)
    {
        ClearData();

        Int16 Result = __Global.tdtBinary;
        // A copy of the input is stored, so later changes to the caller's array do not affect the
        // result.
        FTransformedData = SBUtils.__Global.CloneBuffer(Data);


        return Result;
    }

    public override Int16 TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
    {
        ClearData();
        Int16 Result = __Global.tdtNode;
        // A null node still reports tdtNode, with no transformed node stored.
        if (Node == null)
            return Result;

        FTransformedNode = Node.CloneNode(true);

        if (Reference != null)
            FReferenceNode = Reference;
        else
            FReferenceNode = Node.ParentNode;

        return Result;
    }

    public override Int16 TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
    {
        ClearData();
        Int16 Result = __Global.tdtNodes;
        if ((object)Nodes == null || Nodes.Length <= 0)
            return Result;

        // The new list is built over the first node's parent, so its contents come from that
        // parent rather than from the given list.
        FTransformedNodes = new TElXMLDOMNodeList(Nodes[0].ParentNode, false);

        // The reference array is copied element by element; the nodes themselves are shared.
        if (Reference != null && Reference.Length > 0)
        {
            FReferenceNodes = new TElXMLDOMNode[Reference.Length];
            for (int I = 0; I <= Reference.Length - 1; I++)
                FReferenceNodes[I] = Reference[I];
        }

        return Result;
    }

    public override TElXMLTransform.MetaClass GetMetaClass() { return MetaClass.instance; }

    public new class MetaClass : TElXMLTransform.MetaClass
    {
        internal static readonly MetaClass instance = new MetaClass();

        protected internal MetaClass() : base()
        {
        }

        public static MetaClass Instance { get { return instance; } }


        public override Type ActualType {get { return typeof(TElXMLNullTransform); }}

        public override bool /* Boolean */ IsTransformAlgorithmSupported(String Algorithm)
        {
            return (Algorithm == "http://www.w3.org/2000/09/xmldsig#null");
        }

        public override string GetDefaultTransformAlgorithmURI()
        {
            return "http://www.w3.org/2000/09/xmldsig#null";
        }

        public override Object @new()  {return new TElXMLNullTransform();}
    }

    public static bool IsTransformAlgorithmSupported(string Algorithm)
    {
        return MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
    }

    public static string GetDefaultTransformAlgorithmURI()
    {
        return MetaClass.instance.GetDefaultTransformAlgorithmURI();
    }
}
#endif
}
