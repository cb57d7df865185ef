/*
 * Models XML signature elements: a manifest of references, signature properties, a container
 * object with mixed content, a list of such objects, and a signature value. Each LoadFromXML
 * clears the instance first, then checks the element's local name and that either its namespace is
 * the signature namespace or its prefix is "ds". It keeps the element and reads its attributes and
 * children into fields or typed child objects. Each SaveToXML builds a new element in the
 * signature namespace, writes only non-empty attributes, and appends children either directly or
 * through an optional formatter.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLSig
{
/// <summary>
/// A reference list that loads from and saves to a Manifest element, with an optional Id attribute.
/// </summary>
public class TElXMLManifest : TElXMLReferenceList
{
    protected internal TElXMLDOMElement FXMLElement;

    protected internal string FID;

    public override void  Clear()
    {
        base.Clear();
        FID = string.Empty;
        FXMLElement = null;
    }

    public bool /* Boolean */ IsEmpty()
    {
        // True only when there is no Id and no reference; a stored XML element does not count.
        return (string.IsNullOrEmpty(FID) == true) && (!(Count > 0));
    }

    public void /* procedure */ LoadFromXML(TElXMLDOMElement Element)
    {
        // Clear runs before the null and name checks, so a rejected element still leaves the
        // manifest empty rather than holding earlier references.
        Clear();
        if (Element == null)
            throw new EElXMLSecurityError("No XML element available.");
        // The namespace and prefix tests are joined by AND inside the rejection, so either one
        // alone is enough to pass; for example, a Manifest with prefix "ds" in another namespace
        // is accepted.
        if ((Element.LocalName != "Manifest") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") 
            && (Element.Prefix != "ds")))
            throw new EElXMLSecurityError("Invalid XML element.");

        FXMLElement = Element;

        TElXMLDOMNode XMLNode;

        XMLNode = Element.FirstChild;
        while (XMLNode != null)
        {
            // Only element children named Reference are loaded; text, comments and other elements
            // are dropped and are not written back by SaveToXML.
            if ((XMLNode.NodeType == TSBXMLNodeType.ntElement) && (XMLNode.LocalName == "Reference")
                && ((XMLNode.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") 
                || (XMLNode.Prefix == "ds")))
            {
                TElXMLReference TempReference = new TElXMLReference();
                // The reference is added before it is loaded, so if its LoadFromXML throws, it
                // remains in the list.
                Add(TempReference);
                TempReference.LoadFromXML(XMLNode as TElXMLDOMElement);
            }
            XMLNode = XMLNode.NextSibling;
        }
    }

    public TElXMLDOMElement /* TElXMLDOMElement */ SaveToXML(TElXMLDOMDocument Document, 
        TElXMLCustomFormatter Formatter = null)
    {
        if (Document == null)
            throw new EElXMLSecurityError("No XML document available.");

        TElXMLDOMElement XMLElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Manifest");

        // Saving replaces the stored element with the newly created one, so after a save
        // XMLElement no longer points to the loaded element.
        this.XMLElement = XMLElement;
        if (!String.IsNullOrEmpty(FID))
            XMLElement["Id"] = FID;

        int I;

        for (I = 0; I <= Count - 1; I++)
        {
            // With a formatter, AppendElement receives the reference object and the document
            // rather than an element already saved.
            if (Formatter != null)
                Formatter.AppendElement(XMLElement, this[I], Document);
            else
                XMLElement.AppendChild(this[I].SaveToXML(Document));
        }

        return XMLElement;
    }

    public TElXMLManifest() : base()
    {
    }

    public TElXMLDOMElement XMLElement { get { return FXMLElement; } set { FXMLElement = value; } }

    public string ID { get { return FID; } set { FID = value; } }

}

/// <summary>
/// Properties preset for the signature namespace: name prefix "Signature", the signature namespace
/// URI and prefix "ds".
/// </summary>
public class TElXMLSignatureProperties : TElXMLProperties
{
   
    public TElXMLSignatureProperties() : base()
    {
        FNamePrefix = "Signature";
        FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
        FPrefix = "ds";
    }

    public override TElXMLProperties.MetaClass GetMetaClass() { return MetaClass.instance; }

    public new class MetaClass : TElXMLProperties.MetaClass
    {
        internal static readonly MetaClass instance = new MetaClass();

        protected internal MetaClass() : base()
        {
        }

        public static MetaClass Instance { get { return instance; } }


        public override Type ActualType {get { return typeof(TElXMLSignatureProperties); }}

        public override Object @new()  {return new TElXMLSignatureProperties();}
    }
}

/// <summary>
/// An Object element with Id, MimeType and Encoding attributes and a list of mixed content in
/// document order.
/// </summary>
public class TElXMLObject : TElXMLCustomElement
{
    protected internal string FID;

    protected internal string FMimeType;

    protected internal string FEncoding;

    /// <summary>
    /// Holds TElXMLSignatureProperties, TElXMLManifest, TElXMLSignature and deep-cloned
    /// TElXMLDOMNode items in the order they appear.
    /// </summary>
    protected internal ArrayList FDataList;
    
    public TElXMLObject()
    {
        FDataList = new ArrayList();
    }

    public override void  Clear()
    {
        base.Clear();
        FDataList.Clear();
        FID = "";
        FMimeType = "";
        FEncoding = "";
    }

    public bool /* Boolean */ IsEmpty()
    {
        // True only when all three attributes are null or empty and the data list has no items.
        return (string.IsNullOrEmpty(FID) &&
            string.IsNullOrEmpty(FMimeType) &&
            string.IsNullOrEmpty(FEncoding) &&
            (FDataList.Count == 0));
    }

    public override void  LoadFromXML(TElXMLDOMElement Element)
    {
        Clear();
        if (Element == null)
            throw new EElXMLSecurityError("No XML element available.");
        if ((Element.LocalName != "Object") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") 
            && (Element.Prefix != "ds")))
            throw new EElXMLSecurityError("Invalid XML element.");

        FXMLElement = Element;

        FID = Element["Id"];
        FMimeType = Element["MimeType"];
        FEncoding = Element["Encoding"];

        TElXMLDOMNode XMLNode;

        XMLNode = Element.FirstChild;
        while (XMLNode != null)
        {
            // Signature-namespace elements with a known local name become typed objects; any other
            // such element is kept as a deep clone.
            if ((XMLNode.NodeType == TSBXMLNodeType.ntElement) && ((XMLNode.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") 
                || (XMLNode.Prefix == "ds")))
            {
                if (XMLNode.LocalName == "SignatureProperties")
                {
                    TElXMLSignatureProperties TempSignatureProperties = new TElXMLSignatureProperties();
                    FDataList.Add(TempSignatureProperties);
                    TempSignatureProperties.LoadFromXML(XMLNode as TElXMLDOMElement);
                }
                else if (XMLNode.LocalName == "Manifest")
                {
                    TElXMLManifest TempManifest = new TElXMLManifest();
                    FDataList.Add(TempManifest);
                    TempManifest.LoadFromXML(XMLNode as TElXMLDOMElement);
                }
                else if (XMLNode.LocalName == "Signature")
                {
                    TElXMLSignature TempSignature = new TElXMLSignature();
                    FDataList.Add(TempSignature);
                    TempSignature.LoadFromXML(XMLNode as TElXMLDOMElement);
                }
                else
                    FDataList.Add(XMLNode.CloneNode(true));
            }
            else
            {
                // Whitespace-only text is dropped, but every other node is deep-cloned, including
                // comments, non-blank text and foreign elements; for example, "\n  " is skipped
                // and "abc" is kept.
                if ((XMLNode.NodeType != TSBXMLNodeType.ntText) || 
                    (SBUtils.__Global.Trim(XMLNode.NodeValue).Length > 0))
                    FDataList.Add(XMLNode.CloneNode(true));
            }
            XMLNode = XMLNode.NextSibling;
        }
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
        if (Document == null)
            throw new EElXMLSecurityError("No XML document available.");

        int I;
        TElXMLDOMElement Manifest;

        TElXMLDOMElement XMLElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Object");
        FXMLElement = XMLElement;

        if (!String.IsNullOrEmpty(FID))
            XMLElement["Id"] = FID;

        if (!String.IsNullOrEmpty(FMimeType))
            XMLElement["MimeType"] = FMimeType;

        if (!String.IsNullOrEmpty(FEncoding))
            XMLElement["Encoding"] = FEncoding;

        for (I = 0; I <= FDataList.Count - 1; I++)
        {
            // The type tests run in this order, and an item matching none of the four types is
            // skipped without error.
            if (FDataList[I] is TElXMLSignatureProperties)
                if (Formatter != null)
                    Formatter.AppendElement(XMLElement, (FDataList[I] as TElXMLSignatureProperties), Document);
                else
                    XMLElement.AppendChild((FDataList[I] as TElXMLSignatureProperties).SaveToXML(Document));
            else if (FDataList[I] is TElXMLManifest)
                if (Formatter != null)
                {
                    // The manifest is saved with the same formatter between Push and Pop of the
                    // Object element. The finished element is then passed to AppendElement,
                    // whereas the other typed items are passed as objects.
                    Formatter.Push(XMLElement);
                    Manifest = (FDataList[I] as TElXMLManifest).SaveToXML(Document, Formatter);
                    Formatter.Pop();

                    Formatter.AppendElement(XMLElement, Manifest);
                }
                else
                    XMLElement.AppendChild((FDataList[I] as TElXMLManifest).SaveToXML(Document));
            else if (FDataList[I] is TElXMLSignature)
                if (Formatter != null)
                    Formatter.AppendElement(XMLElement, (FDataList[I] as TElXMLSignature), Document);
                else
                    XMLElement.AppendChild((FDataList[I] as TElXMLSignature).SaveToXML(Document));
            else if (FDataList[I] is TElXMLDOMNode)
                XMLElement.AppendChild((FDataList[I] as TElXMLDOMNode).CloneNode(true, Document));
        }

        return XMLElement;
    }

    public string ID { get { return FID; } set { FID = value; } }

    public string MimeType { get { return FMimeType; } set { FMimeType = value; } }

    public string Encoding { get { return FEncoding; } set { FEncoding = value; } }

    public ArrayList DataList { get { return FDataList; } }

}

/// <summary>
/// A list of TElXMLObject items backed by an ArrayList, with bounds-checked access.
/// </summary>
public class TElXMLObjectList
{
    protected internal ArrayList FObjects;

    protected internal int GetCount() { return FObjects.Count; }

    protected internal TElXMLObject GetObjects(int Index)
    {
        // Valid indexes run from 0 to Count-1; any other index throws EElXMLSecurityError with the
        // index in the message.
        if ((Index >= 0) && (Index < Count))
            return FObjects[Index] as TElXMLObject;
        else
            throw new EElXMLSecurityError(string.Format("Index out of bounds ({0}).", Index));
    }

    // Public

    public TElXMLObjectList()
    {
        FObjects = new ArrayList();
    }

    public int /* Integer */ Add(TElXMLObject AObject)
    {
        // Null is ignored and yields -1; otherwise the result is the new item's index from
        // ArrayList.Add.
        if (AObject != null)
            return FObjects.Add(AObject);
        else
            return -1;
    }

    public void /* procedure */ Clear()
    {
        FObjects.Clear();
    }

    public void /* procedure */ Delete(int Index)
    {
        if ((Index >= 0) && (Index < Count))
            FObjects.RemoveAt(Index);
        else
            throw new EElXMLSecurityError(string.Format("Index out of bounds ({0}).", Index));
    }

    /// <summary>
    /// Null is ignored; Index is not checked here, so ArrayList.Insert throws for values outside 0
    /// to Count.
    /// </summary>
    public void /* procedure */ Insert(int Index, TElXMLObject AObject)
    {
        if (AObject != null)
            FObjects.Insert(Index, AObject);
    }

    public int Count { get { return GetCount(); } }

    /// <summary>
    /// The indexer is exposed under the name Objects; get_ObjectsDefault gives the same lookup as a
    /// method.
    /// </summary>
    [IndexerName("Objects")]
    public TElXMLObject this[int Index] { get { return GetObjects(Index); } }

    [SpecialName]
    public TElXMLObject get_ObjectsDefault(int Index)
    {
        return GetObjects(Index);
    }
}

/// <summary>
/// A SignatureValue element: an optional Id and the raw signature bytes, which are stored as base64
/// text.
/// </summary>
public class TElXMLSignatureValue : TElXMLCustomElement
{
    protected internal string FID;

    protected internal byte[] FValue;


    public override void Clear()
    {
        base.Clear();

        FID = string.Empty;
        SBUtils.__Global.SetLength(ref FValue, 0);
    }

    public bool /* Boolean */ IsEmpty()
    {
        // A null value and a zero-length value both count as empty.
        return (string.IsNullOrEmpty(FID)) && ((FValue == null) || (FValue.Length == 0));
    }

    public override void  LoadFromXML(TElXMLDOMElement Element)
    {
        Clear();
        if (Element == null)
            throw new EElXMLSecurityError("No XML element available.");
        if ((Element.LocalName != "SignatureValue") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") 
            && (Element.Prefix != "ds")))
            throw new EElXMLSecurityError("Invalid XML element.");

        FXMLElement = Element;

        FID = Element["Id"];
        // The element's text is read and decoded from base64 into bytes.
        FValue = SBXMLSec.__Global.ConvertFromBase64String(SBXMLSec.__Global.GetStrictTextFromXMLElement(Element));
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
        if (Document == null)
            throw new EElXMLSecurityError("No XML document available.");

        TElXMLDOMElement XMLElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignatureValue");
        FXMLElement = XMLElement;

        if (!String.IsNullOrEmpty(FID))
            XMLElement["Id"] = FID;
        // A null or empty value produces an element with no text content.
        if ((FValue != null) && (FValue.Length > 0))
        {
            String EncodedValue = SBXMLSec.__Global.ConvertToBase64String(FValue);
            // With a formatter, the base64 text is appended as etText; otherwise it is added
            // straight to the element.
            if (Formatter != null)
                Formatter.AppendText(XMLElement, EncodedValue, XMLFormatterElementType.etText);
            else
                SBXMLSec.__Global.AddTextToXMLElement(EncodedValue, XMLElement);
        }
        return XMLElement;
    }

    public TElXMLSignatureValue() : base()
    {
    }

    public string ID { get { return FID; } set { FID = value; } }

    public byte[] Value { get { return FValue; } set { FValue = value; } }

}
}
