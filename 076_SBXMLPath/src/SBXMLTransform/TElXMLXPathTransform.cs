using System;
using System.Collections;
using SecureBlackbox.Base;

namespace SBXMLTransform
{

#if !SB_NO_TRANSFORMS
public class TElXMLXPathTransform : TElXMLTransform
{
    protected internal SBXMLCore.TElXMLNamespaceMap FNamespaceMap;
    protected internal string FXPath;

    protected internal override TElXMLTransform Clone()
    {
        TElXMLTransform Result = new TElXMLXPathTransform();
        Result.FTransformAlgorithmURI = FTransformAlgorithmURI;
        ((TElXMLXPathTransform)Result).XPath = XPath;
        for (int i = 0; i <= NamespaceMap.Count - 1; i++)
        {
            ((TElXMLXPathTransform)Result).NamespaceMap.AddNamespace(NamespaceMap[i], NamespaceMap.get_URI(i));
        }
        return Result;
    }


    public TElXMLXPathTransform() : base()
    {
        FTransformProperties = new TSBTransformProperties(new ulong[] { 2 });
        FNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
    }

    public override void Clear()
    {
        base.Clear();
        FXPath = "";
    }

    public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
        base.LoadFromXML(Element);
        SBXMLCore.TElXMLDOMElement Node = SBXMLSec.__Global.FindChildElementSig(Element, "XPath");
        if (Node != null)
        {
            XPath = SBXMLSec.__Global.GetStrictTextFromXMLElement(Node);
            string Prefix;
            string NamespaceURI;
            for (int i = 0; i <= Node.Attributes.Count - 1; i++)
            {
                if (Node.Attributes[i].Prefix == "xmlns")
                {
                    Prefix = Node.Attributes[i].LocalName;
                    NamespaceURI = Node.Attributes[i].NodeValue;
                    if (Prefix == null || Prefix.Length == 0)
                    {
                        Prefix = Node.Prefix;
                        NamespaceURI = Node.NamespaceURI;
                    }
                    if (Prefix != null && Prefix.Length > 0)
                        NamespaceMap.AddNamespace(Prefix, NamespaceURI);
                }
            }
        }
    }

    public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
    {
        SBXMLCore.TElXMLDOMElement Node;
        string Prefix;
        SBXMLCore.TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
        Node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "XPath");
        for (int i = 0; i <= NamespaceMap.Count - 1; i++)
        {
            Prefix = NamespaceMap[i];
            if (Prefix != null && Prefix.Length > 0 && Prefix != "xml")
                Node.SetAttributeNS("", "xmlns:" + Prefix, NamespaceMap.get_URI(i));
        }
        if (Formatter != null)
        {
            Formatter.AppendElementWithText(Result, Node, XPath, 0);
        }
        else
        {
            SBXMLSec.__Global.AddTextToXMLElement(XPath, Node);
            Result.AppendChild(Node);
        }
        return Result;
    }

    public override short TransformData(byte[] Data)
    {
        ClearData();
        try
        {
            FLoadedDocument = __Global.LoadDocumentFromData(Data);
            return TransformData(FLoadedDocument.DocumentElement, null);
        }
        catch (Exception E)
        {
            throw new SBXMLDefs.EElXMLTransformError(String.Format("Cann't apply {0} transform to binary data. ({1})",
                "XPath", E.Message));
        }
    }

    public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
    {
        ClearData();
        SBXMLCore.TElXMLNodeSet NS;
        SBXMLCore.TElXMLDOMNode[] Refs;
        int i;
        short Result = 4;
        if (Node == null)
            return Result;
        if ((XPath != null) && (XPath.Length > 0))
            NS = Node.SelectNodes("(//. | //@* | //namespace::*)[" + XPath + "]", NamespaceMap);
        else
            NS = Node.SelectNodes("(//. | //@* | //namespace::*)", NamespaceMap);
        i = NS.Count - 1;
        while (i >= 0)
        {
            if (NS[i] is SBXMLCore.TElXMLDOMDocument)
                NS.Delete(i);
            i--;
        }
        Refs = new SBXMLCore.TElXMLDOMNode[NS.Count];
        for (i = 0; i <= NS.Count - 1; i++)
        {
            if (NS[i] == Node && Reference != null)
                Refs[i] = Reference;
            else
                Refs[i] = NS[i].ParentNode;
        }
        __Global.ConvertNodesToList(NS, Refs, ref  FTransformedNodes, ref  FReferenceNodes);
        object Temp = NS;
        SBUtils.__Global.FreeAndNil(ref Temp);
        NS = Temp as SBXMLCore.TElXMLNodeSet;
        return Result;
    }

    public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
    {
        ClearData();
        SBXMLCore.TElXMLNodeSet NS;
        SBXMLCore.TElXMLDOMNode[] Refs;
        SBXMLCore.TElXMLDOMNode curNode;
        string Path;
        int i, j, k, m;
        bool Found;
        short Result = 4;
        if (Nodes == null)
            return Result;
        if ((XPath != null) && (XPath.Length > 0))
            Path = "(//. | //@* | //namespace::*)[" + XPath + "]";
        else
            Path = "(//. | //@* | //namespace::*)";
        for (i = 0; i <= Nodes.Length - 1; i++)
        {
            NS = Nodes[i].SelectNodes(Path, NamespaceMap);
            if (NS == null)
                continue;
            j = NS.Count - 1;
            while (j >= 0)
            {
                if (NS[j] is SBXMLCore.TElXMLDOMDocument)
                    NS.Delete(j);
                j--;
            }
            Refs = new SBXMLCore.TElXMLDOMNode[NS.Count];
            for (j = 0; j <= NS.Count - 1; j++)
            {
                Found = false;
                curNode = NS[j];
                m = -1;
                for (k = 0; k <= Nodes.Length - 1; k++)
                {
                    if (curNode == Nodes[k])
                    {
                        m = k;
                        Found = true;
                        break;
                    }
                }
                if (Found == true && Reference != null)
                    Refs[j] = Reference[m];
                else
                    Refs[j] = curNode.ParentNode;
            }
            __Global.ConvertNodesToList(NS, Refs, ref  FTransformedNodes, ref  FReferenceNodes);
            object Temp = NS;
            SBUtils.__Global.FreeAndNil(ref Temp);
            NS = Temp as SBXMLCore.TElXMLNodeSet;
        }
        return Result;
    }

    public override TElXMLTransform.MetaClass GetMetaClass()
    {
        return TElXMLXPathTransform.MetaClass.Instance;
    }

    public new class MetaClass : TElXMLTransform.MetaClass
    {

        protected internal MetaClass() : base()
        {
        }

        public static TElXMLXPathTransform.MetaClass Instance
        {
            get
            {
                return instance;
            }
        }
        internal static readonly TElXMLXPathTransform.MetaClass instance = new TElXMLXPathTransform.MetaClass();
        public override System.Type ActualType
        {
            get
            {
                return typeof(TElXMLXPathTransform);
            }
        }

        public override bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return SBXMLDefs.__Global.xmlXPath.IsEqual(Algorithm);
        }

        public override string GetDefaultTransformAlgorithmURI()
        {
            return SBXMLDefs.__Global.xmlXPath.DefaultVersion;
        }

        public override object @new()
        {
            return new TElXMLXPathTransform();
        }
    }

    public static bool IsTransformAlgorithmSupported(string Algorithm)
    {
        return TElXMLXPathTransform.MetaClass.Instance.IsTransformAlgorithmSupported(Algorithm);
    }

    public static string GetDefaultTransformAlgorithmURI()
    {
        return TElXMLXPathTransform.MetaClass.Instance.GetDefaultTransformAlgorithmURI();
    }

    public SBXMLCore.TElXMLNamespaceMap NamespaceMap { get { return FNamespaceMap; } }
    public string XPath { get { return FXPath; } set { FXPath = value; } }
}
#endif

}

namespace SBXMLTransform
{

#if !SB_NO_TRANSFORMS
public class TElXMLXPathFilterItem
{

    protected internal SBXMLCore.TElXMLNamespaceMap FNamespaceMap;
    protected internal string FXPath;
    protected internal short FFilter;

    protected internal TElXMLXPathFilterItem Clone()
    {
        TElXMLXPathFilterItem Result = new TElXMLXPathFilterItem();
        Result.FXPath = FXPath;
        Result.FFilter = FFilter;
        for (int i = 0; i <= NamespaceMap.Count - 1; i++)
        {
            Result.NamespaceMap.AddNamespace(NamespaceMap[i], NamespaceMap.get_URI(i));
        }
        return Result;
    }


    public TElXMLXPathFilterItem()
    {
        FNamespaceMap = new SBXMLCore.TElXMLNamespaceMap();
    }

    public short Filter { get { return FFilter; } set { FFilter = value; } }
    public SBXMLCore.TElXMLNamespaceMap NamespaceMap { get { return FNamespaceMap; } }
    public string XPath { get { return FXPath; } set { FXPath = value; } }
}

public class TElXMLXPathFilter2Transform : TElXMLTransform
{
    protected internal ArrayList FItems;

    protected internal int GetCount()
    {
        return FItems.Count;
    }

    protected internal TElXMLXPathFilterItem GetFilter(int Index)
    {
        if (Index >= 0 && Index < Count)
            return FItems[Index] as TElXMLXPathFilterItem;
        else
            throw new SBXMLDefs.EElXMLTransformError((String.Format("Index out of bounds ({0}).", Index)));
    }

    protected internal override TElXMLTransform Clone()
    {
        TElXMLTransform Result = new TElXMLXPathFilter2Transform();
        Result.XMLElement = FXMLElement;
        Result.FTransformAlgorithmURI = FTransformAlgorithmURI;
        for (int i = 0; i <= FItems.Count - 1; i++)
        {
            ((TElXMLXPathFilter2Transform)Result).FItems.Add((object)((TElXMLXPathFilterItem)FItems[i]).Clone());
        }
        return Result;
    }

    protected internal void HandleCustomFunction(object Sender, String FunctionName, ref ArrayList List)
    {
        if (FunctionName == "here")
        {
            List = new ArrayList();
            List.Add(FXMLElement);
        }
    }


    public TElXMLXPathFilter2Transform() : base()
    {
        FTransformProperties = new TSBTransformProperties(new ulong[] { 2 });
        FItems = new ArrayList();
    }

    public int Add(TElXMLXPathFilterItem AFilter)
    {
        if (AFilter != null)
            return FItems.Add(AFilter);
        else
            return -1;
    }

    public void Delete(int Index)
    {
        if (Index >= 0 && Index < Count)
            FItems.RemoveAt(Index);
        else
            throw new SBXMLDefs.EElXMLTransformError(String.Format("Index out of bounds ({0}).", Index));
    }

    public override void Clear()
    {
        base.Clear();
        FItems.Clear();
    }

    public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
        base.LoadFromXML(Element);
        TElXMLXPathFilterItem Filter;
        SBXMLCore.TElXMLDOMElement E;
        SBXMLCore.TElXMLDOMNode Node = Element.FirstChild;
        while (true)
        {
            if (Node == null)
            {
                break;
            }
            if (Node.NodeType == SBXMLCore.TXMLNodeType.xntElement)
            {
                if (Node.LocalName == "XPath" &&
                    (
                        Node.NamespaceURI == "http://www.w3.org/2002/06/xmldsig-filter2" ||
                        Node.NamespaceURI == "http://www.w3.org/2002/04/xmldsig-filter2" ||
                        Node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"
                    )
                )
                {
                    E = Node as SBXMLCore.TElXMLDOMElement;
                    Filter = new TElXMLXPathFilterItem();
                    Filter.XPath = SBXMLSec.__Global.GetStrictTextFromXMLElement(E);
                    String s = E["Filter"];
                    s = s.Trim().ToLower();
                    if (s == "intersect")
                        Filter.Filter = 1;
                    else if (s == "subtract")
                        Filter.Filter = 2;
                    else
                        Filter.Filter = 4;
                    string Prefix;
                    string NamespaceURI;
                    for (int i = 0; i <= E.Attributes.Count - 1; i++)
                    {
                        if (E.Attributes[i].Prefix == "xmlns")
                        {
                            Prefix = E.Attributes[i].LocalName;
                            NamespaceURI = E.Attributes[i].NodeValue;
                            if (Prefix == null || Prefix.Length == 0)
                            {
                                Prefix = E.Prefix;
                                NamespaceURI = E.NamespaceURI;
                            }
                            if (Prefix != null && Prefix.Length > 0)
                                Filter.NamespaceMap.AddNamespace(Prefix, NamespaceURI);
                        }
                    }
                    FItems.Add(Filter);
                }
            }
            Node = Node.NextSibling;
        }
    }

    public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
    {
        TElXMLXPathFilterItem F;
        SBXMLCore.TElXMLDOMElement Node;
        string Filter;
        string Prefix;
        SBXMLCore.TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
        for (int i = 0; i <= FItems.Count - 1; i++)
        {
            F = FItems[i] as TElXMLXPathFilterItem;
            Node = Document.CreateElementNS("http://www.w3.org/2002/06/xmldsig-filter2", "XPath");
            if (F.Filter == 1)
                Filter = "intersect";
            else if (F.Filter == 2)
                Filter = "subtract";
            else
                Filter = "union";
            Node["Filter"] = Filter;
            for (int j = 0; j <= F.NamespaceMap.Count - 1; j++)
            {
                Prefix = F.NamespaceMap[j];
                if (Prefix != null && Prefix.Length > 0 && Prefix != "xml")
                    Node.SetAttributeNS("", "xmlns:" + Prefix, F.NamespaceMap.get_URI(j));
            }
            if (Formatter != null)
            {
                Formatter.AppendElementWithText(Result, Node, F.XPath, 0);
            }
            else
            {
                SBXMLSec.__Global.AddTextToXMLElement(F.XPath, Node);
                Result.AppendChild(Node);
            }
        }
        return Result;
    }

    public override short TransformData(byte[] Data)
    {
        ClearData();
        try
        {
            FLoadedDocument = __Global.LoadDocumentFromData(Data);
            return TransformData(FLoadedDocument.DocumentElement, null);
        }
        catch (Exception E)
        {
            throw new SBXMLDefs.EElXMLTransformError(String.Format("Cann't apply {0} transform to binary data. ({1})",
                "XPath", E.Message));
        }
    }

    public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
    {
        ClearData();
        TElXMLXPathFilterItem F;
        SBXMLCore.TElXMLNodeSet NS;
        SBXMLCore.TElXMLDOMNode[] Refs;
        string Path;
        int j, i;
        short Result = 4;
        if (Node == null)
            return Result;
        for (j = 0; j <= FItems.Count - 1; j++)
        {
            F = FItems[j] as TElXMLXPathFilterItem;
            if (SBUtils.__Global.Pos("//namespace::*", F.XPath) > 0)
                Path = F.XPath;
            else if ((F.XPath != null) && (F.XPath.Length > 0))
                Path = "(//. | //@* | //namespace::*)[" + F.XPath + "]";
            else
                Path = "(//. | //@* | //namespace::*)";
            NS = __Global.SelectNodes(Node, Path, F.NamespaceMap, HandleCustomFunction);
            i = NS.Count - 1;
            while (i >= 0)
            {
                if (NS[i] is SBXMLCore.TElXMLDOMDocument)
                    NS.Delete(i);
                i--;
            }
            Refs = new SBXMLCore.TElXMLDOMNode[NS.Count];
            for (i = 0; i <= NS.Count - 1; i++)
            {
                if (NS[i] == Node && Reference != null)
                    Refs[i] = Reference;
                else
                    Refs[i] = NS[i].ParentNode;
            }
            __Global.ConvertNodesToList(NS, Refs, ref  FTransformedNodes, ref  FReferenceNodes);
            object Temp = NS;
            SBUtils.__Global.FreeAndNil(ref Temp);
            NS = Temp as SBXMLCore.TElXMLNodeSet;
        }
        return Result;
    }

    public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
    {
        ClearData();
        TElXMLXPathFilterItem F;
        SBXMLCore.TElXMLNodeSet NS;
        SBXMLCore.TElXMLDOMNode[] Refs;
        SBXMLCore.TElXMLDOMNode curNode;
        string Path;
        int k, i, j, m, l;
        bool Found;
        short Result = 4;
        if (Nodes == null)
            return Result;
        for (k = 0; k <= FItems.Count - 1; k++)
        {
            F = FItems[k] as TElXMLXPathFilterItem;
            if ((F.XPath != null) && (F.XPath.Length > 0))
                Path = "(//. | //@* | //namespace::*)[" + F.XPath + "]";
            else
                Path = "(//. | //@* | //namespace::*)";
            for (i = 0; i <= Nodes.Length - 1; i++)
            {
                NS = Nodes[i].SelectNodes(Path, F.NamespaceMap);
                if (NS == null)
                    continue;
                j = NS.Count - 1;
                while (j >= 0)
                {
                    if (NS[j] is SBXMLCore.TElXMLDOMDocument)
                        NS.Delete(j);
                    j--;
                }
                Refs = new SBXMLCore.TElXMLDOMNode[NS.Count];
                for (j = 0; j <= NS.Count - 1; j++)
                {
                    Found = false;
                    curNode = NS[j];
                    m = -1;
                    for (l = 0; l <= Nodes.Length - 1; l++)
                    {
                        if (curNode == Nodes[l])
                        {
                            m = l;
                            Found = true;
                            break;
                        }
                    }
                    if (Found == true && Reference != null)
                        Refs[j] = Reference[m];
                    else
                        Refs[j] = curNode.ParentNode;
                }
                __Global.ConvertNodesToList(NS, Refs, ref  FTransformedNodes, ref  FReferenceNodes);
                object Temp = NS;
                SBUtils.__Global.FreeAndNil(ref Temp);
                NS = Temp as SBXMLCore.TElXMLNodeSet;
            }
        }
        return Result;
    }

    public override TElXMLTransform.MetaClass GetMetaClass()
    {
        return TElXMLXPathFilter2Transform.MetaClass.Instance;
    }

    public new class MetaClass : TElXMLTransform.MetaClass
    {

        protected internal MetaClass() : base()
        {
        }

        public static TElXMLXPathFilter2Transform.MetaClass Instance
        {
            get
            {
                return instance;
            }
        }
        internal static readonly TElXMLXPathFilter2Transform.MetaClass instance = new TElXMLXPathFilter2Transform.MetaClass();
        public override System.Type ActualType
        {
            get
            {
                return typeof(TElXMLXPathFilter2Transform);
            }
        }

        public override bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return SBXMLDefs.__Global.xmlXPathFilter2.IsEqual(Algorithm);
        }

        public override string GetDefaultTransformAlgorithmURI()
        {
            return SBXMLDefs.__Global.xmlXPathFilter2.DefaultVersion;
        }

        public override object @new()
        {
            return new TElXMLXPathFilter2Transform();
        }
    }

    public static bool IsTransformAlgorithmSupported(string Algorithm)
    {
        return TElXMLXPathFilter2Transform.MetaClass.Instance.IsTransformAlgorithmSupported(Algorithm);
    }

    public static string GetDefaultTransformAlgorithmURI()
    {
        return TElXMLXPathFilter2Transform.MetaClass.Instance.GetDefaultTransformAlgorithmURI();
    }
    public int Count { get { return GetCount(); } }
    
	[System.Runtime.CompilerServices.IndexerName("Filter")]
	public TElXMLXPathFilterItem this[int Index] { get { return GetFilter(Index); } }
}
#endif

}
