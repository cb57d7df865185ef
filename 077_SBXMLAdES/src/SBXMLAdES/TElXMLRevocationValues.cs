/*
 * Represents the XAdES RevocationValues element: an optional Id plus three lists, for CRL values,
 * OCSP values and other values. LoadFromXML clears the object and checks the element's name and
 * namespace. It then fills each list from the matching CRLValues, OCSPValues or OtherValues child,
 * wrapping each recognised grandchild in an element object that the list takes over. SaveToXML
 * reverses this and writes a container child only for a non-empty list, either directly through
 * the DOM or through a formatter. The three lists are created in the constructor and live until
 * Destroy.
 */
using System;
using SBXMLDefs;
using SBUtils;
using SBXMLCore;

namespace SBXMLAdES
{
/// <summary>
/// This class represents an XAdES revocation values element.
/// </summary>
public class TElXMLRevocationValues : TElXMLAdESElement
{
    /// <summary>
    /// Value of the Id attribute; an empty string means no attribute is written.
    /// </summary>
    protected string FID;
    
	protected TElXMLCRLValues FCRLValues;

    protected TElXMLOCSPValues FOCSPValues;
	
	protected TElXMLAnyTypeList FOtherValues;
	
	
    public TElXMLRevocationValues( short AVersion ) : this( AVersion, "RevocationValues" )
    {
		;
    }

    public TElXMLRevocationValues( short AVersion, string AName ) : this( AVersion, AName, false )
    {
    }

    /// <summary>
    /// The lists are created here and never replaced, so Clear, IsEmpty and SaveToXML use them
    /// without null checks. The ID starts empty.
    /// </summary>
    public TElXMLRevocationValues( short AVersion, string AName, bool SupportedV141 ) : base( AVersion, AName, SupportedV141 )
    {
        FCRLValues = new TElXMLCRLValues();
        FOCSPValues = new TElXMLOCSPValues();
        FOtherValues = new TElXMLAnyTypeList();
        FID = SBXMLDefs.__Global.EmptyXMLString;
    }

    /// <summary>
    /// Frees the three lists and releases the ID before the base class tears down.
    /// </summary>
    public override void Destroy()
    {
		object obj = FCRLValues;
		SBUtils.__Global.FreeAndNil(ref obj);
		FCRLValues = (TElXMLCRLValues)obj;
		obj = FOCSPValues;
		SBUtils.__Global.FreeAndNil(ref obj);
		FOCSPValues = (TElXMLOCSPValues)obj;
		obj = FOtherValues;
		SBUtils.__Global.FreeAndNil(ref obj);
		FOtherValues = (TElXMLAnyTypeList)obj;
        SBUtils.__Global.ReleaseString(ref FID);
		base.Destroy();
    }

    /// <summary>
    /// Empties the lists rather than freeing them, so the object stays usable after Clear.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

		FCRLValues.Clear();
        FOCSPValues.Clear();
		FOtherValues.Clear();
        FID = SBXMLDefs.__Global.EmptyXMLString;
    }

    /// <summary>
    /// Empty only when there is no ID and all three lists have zero entries; a lone Id attribute
    /// makes the element non-empty.
    /// </summary>
    public override bool IsEmpty()
    {
        return ((FID != null) ? FID.Length : 0) == 0 && 
            (FCRLValues.Count == 0) && (FOCSPValues.Count == 0) && (FOtherValues.Count == 0);
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
        // Clears first, so old entries never mix with newly loaded ones; if a later step throws,
        // only the entries loaded before it remain.
        Clear();

        if (Element == null)
            throw new EElXMLAdESError(725003, "No XML element available.");

        // The local name is compared case-insensitively with FName, but the namespace must match
        // FNamespaceURI exactly. For example, a lowercase revocationvalues element in the right
        // namespace is accepted.
        if (Element == null ||
            SBStrUtils.__Global.StringToLowerInvariant(((TElXMLDOMNode)Element).LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) ||
            ((TElXMLDOMNode)Element).NamespaceURI != FNamespaceURI
            )
            throw new EElXMLAdESError(725009, "Invalid XML element.");


        FXMLElement = Element;
        FID = Element.get_AttribStrings("Id");
        // Child containers are looked up in this object's own namespace; a missing container just
        // leaves its list empty.
        TElXMLDOMElement values = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLValues", FNamespaceURI);
        if (values != null)
        {
			TElXMLDOMNode node = ((TElXMLDOMNode)values).FirstChild;
			while (node != null)
			{
				// Only element nodes (NodeType 1) with a known name are read, and other nodes are
				// skipped. Both CRLValue and EncapsulatedCRLValue are accepted; the first is
				// loaded as a plain encapsulated PKI element that keeps the CRLValue name.
				if (node.NodeType == 1 &&
					SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "crlvalue")
				{
					TElXMLEncapsulatedPKIData pki = new TElXMLEncapsulatedPKIData(FVersion, "CRLValue");
					try
					{
						pki.LoadFromXML((TElXMLDOMElement)node);
						FCRLValues.Add(pki);
					}
					catch (Exception)
					{
						// Loading failed before the element reached the list, so it is freed here
						// before the exception is passed on.
						object obj = pki;
						SBUtils.__Global.FreeAndNil(ref obj);
						pki = (TElXMLEncapsulatedPKIData)obj;
						throw;
					}
				}
				else
					if (node.NodeType == 1 &&
					SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "encapsulatedcrlvalue")
				{
					TElXMLEncapsulatedPKIData pki = new TElXMLEncapsulatedCRLValue(FVersion);
					try
					{
						pki.LoadFromXML((TElXMLDOMElement)node);
						FCRLValues.Add(pki);
					}
					catch (Exception)
					{
						object obj = pki;
						SBUtils.__Global.FreeAndNil(ref obj);
						pki = (TElXMLEncapsulatedPKIData)obj;
						throw;
					}					
				}
				
				node = node.NextSibling;
			}
		}

        // OCSP values follow the same pattern as CRL values, accepting OCSPValue and
        // EncapsulatedOCSPValue children.
        values = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPValues", FNamespaceURI);
        if (values != null)
        {
			TElXMLDOMNode node = ((TElXMLDOMNode)values).FirstChild;
			while (node != null)
			{
				if (node.NodeType == 1 &&
					SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "ocspvalue")
				{
					TElXMLEncapsulatedPKIData pki = new TElXMLEncapsulatedPKIData(FVersion, "OCSPValue");
					try
					{
						pki.LoadFromXML((TElXMLDOMElement)node);
						FOCSPValues.Add(pki);
					}
					catch (Exception)
					{
						object obj = pki;
						SBUtils.__Global.FreeAndNil(ref obj);
						pki = (TElXMLEncapsulatedPKIData)obj;
						throw;
					}
				}
				else
					if (node.NodeType == 1 &&
					SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "encapsulatedocspvalue")
				{
					TElXMLEncapsulatedPKIData pki = new TElXMLEncapsulatedOCSPValue(FVersion);
					try
					{
						pki.LoadFromXML((TElXMLDOMElement)node);
						FOCSPValues.Add(pki);
					}
					catch (Exception)
					{
						object obj = pki;
						SBUtils.__Global.FreeAndNil(ref obj);
						pki = (TElXMLEncapsulatedPKIData)obj;
						throw;
					}					
				}

				node = node.NextSibling;
			}
        }
		
        values = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherValues", FNamespaceURI);
        if (values != null)
        {
			TElXMLDOMNode node = ((TElXMLDOMNode)values).FirstChild;
			while (node != null)
			{
				if (node.NodeType == 1 &&
					SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "othervalue")
				{
					// Only OtherValue children are read, each as an any-type element in this
					// object's version.
					TElXMLAnyType data = new TElXMLAnyType(FVersion, "OtherValue");
					try
					{
						data.LoadFromXML((TElXMLDOMElement)node);
						FOtherValues.Add(data);
					}
					catch (Exception)
					{
						object obj = data;
						SBUtils.__Global.FreeAndNil(ref obj);
						data = (TElXMLAnyType)obj;
						throw;
					}
				}
				
				node = node.NextSibling;
			}
        }
    }

    /// <summary>
    /// Builds a new element on each call and records it in FXMLElement; a null Formatter means
    /// children are appended directly through the DOM.
    /// </summary>
    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
        if (Document == null)
            throw new EElXMLAdESError(725002, "No XML document available.");

        TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
        FXMLElement = result;

        if (((FID != null) ? FID.Length : 0) > 0)
            result.set_AttribStrings("Id", FID);

        if (FCRLValues.Count > 0)
        {
            TElXMLDOMElement values = Document.CreateElementNS(FNamespaceURI, "CRLValues");

            // The formatter is pushed with the parent element while the container's children are
            // added. It is popped before the container itself is appended to the parent.
            if (Formatter != null)
                Formatter.Push(result);

            for (int i = 0, _stop = FCRLValues.Count - 1; i <= _stop; i++)
            {
                ((TElXMLEncapsulatedPKIDataList)FCRLValues)[i].FName = "EncapsulatedCRLValue";
                if (Formatter != null)
                    Formatter.AppendElement(values, ((TElXMLEncapsulatedPKIDataList)FCRLValues)[i], Document);
                else
                {
                    TElXMLDOMElement cert = ((TElXMLEncapsulatedPKIDataList)FCRLValues)[i].SaveToXML(Document);
                    ((TElXMLDOMNode)values).AppendChild((TElXMLDOMNode)cert);
                }
            }

            if (Formatter != null)
            {
                Formatter.Pop();
                Formatter.AppendElement(result, values);
            }
            else
                ((TElXMLDOMNode)result).AppendChild((TElXMLDOMNode)values);
        }

        if (FOCSPValues.Count > 0)
        {
            TElXMLDOMElement values = Document.CreateElementNS(FNamespaceURI, "OCSPValues");

            if (Formatter != null)
                Formatter.Push(result);

            for (int i = 0, _stop = FOCSPValues.Count - 1; i <= _stop; i++)
            {
                ((TElXMLEncapsulatedPKIDataList)FOCSPValues)[i].FName = "EncapsulatedOCSPValue";
                if (Formatter != null)
                    Formatter.AppendElement(values, ((TElXMLEncapsulatedPKIDataList)FOCSPValues)[i], Document);
                else
                {
                    TElXMLDOMElement cert = ((TElXMLEncapsulatedPKIDataList)FOCSPValues)[i].SaveToXML(Document);
                    ((TElXMLDOMNode)values).AppendChild((TElXMLDOMNode)cert);
                }
            }

            if (Formatter != null)
            {
                Formatter.Pop();
                Formatter.AppendElement(result, values);
            }
            else
                ((TElXMLDOMNode)result).AppendChild((TElXMLDOMNode)values);
        }
		
        if (FOtherValues.Count > 0)
        {
            TElXMLDOMElement values = Document.CreateElementNS(FNamespaceURI, "OtherValues");

            if (Formatter != null)
                Formatter.Push(result);

            for (int i = 0, _stop = FOtherValues.Count - 1; i <= _stop; i++)
            {
                // Each other-value entry is written under the name OtherValue.
                FOtherValues[i].FName = "OtherValue";
                if (Formatter != null)
                    Formatter.AppendElement(values, FOtherValues[i], Document);
                else
                {
                    TElXMLDOMElement cert = FOtherValues[i].SaveToXML(Document);
                    ((TElXMLDOMNode)values).AppendChild((TElXMLDOMNode)cert);
                }
            }

            if (Formatter != null)
            {
                Formatter.Pop();
                Formatter.AppendElement(result, values);
            }
            else
                ((TElXMLDOMNode)result).AppendChild((TElXMLDOMNode)values);
        }

        return result;
    }

    public string ID
    {
        get
        {
            return FID;
        }
        
        set
        {
            FID = value;
        }
    }

    /// <summary>
    /// The lists are returned directly, so callers add and remove entries in place.
    /// </summary>
    public TElXMLCRLValues CRLValues
    {
        get
        {
            return FCRLValues;
        }
    }

    public TElXMLOCSPValues OCSPValues
    {
        get
        {
            return FOCSPValues;
        }
    }

    public TElXMLAnyTypeList OtherValues
    {
        get
        {
            return FOtherValues;
        }
    }
    
    public override TElXMLAdESElement.MetaClass GetMetaClass()
    {
        return MetaClass.fInstance;
    }
    
    
	public class MetaClass : TElXMLAdESElement.MetaClass
    {
        internal static readonly MetaClass fInstance;

        public MetaClass()
        {
            ;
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
                return typeof(TElXMLRevocationValues);
            }
        }
        
        
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public object @new(short AVersion)
        {
            return new TElXMLRevocationValues(AVersion);
        }

        public object @new(short AVersion, string AName)
        {
            return new TElXMLRevocationValues(AVersion, AName);
		}
        
        public override object @new(short AVersion, string AName, bool SupportedV141)
        {
            return new TElXMLRevocationValues(AVersion, AName, SupportedV141);
        }
    }
}
}
