/*
 * Represents the XAdES TimeStampValidationData element: optional Id and URI attributes plus an
 * optional CertificateValues child and an optional RevocationValues child. The CertificateValues
 * and RevocationValues getters create the two children lazily. Clear frees them and resets them to
 * null, so a fresh or cleared object holds neither. LoadFromXML validates the element and fills
 * whichever children are present. SaveToXML writes only the attributes that are set and the
 * children that exist and are non-empty.
 */
using System;
using SBXMLDefs;
using SBXMLCore;
using SBXMLSec;

namespace SBXMLAdES
{
/// <summary>
/// This class represents an XAdES timestamp validation data element.
/// </summary>
public class TElXMLTimeStampValidationData : TElXMLAdESElement
{
    
	protected string FID;
	
	protected string FURI;

	protected TElXMLCertificateValues FCertificateValues;

    protected TElXMLRevocationValues FRevocationValues;

    /// <summary>
    /// Creates the child on first access with this object's version, so reading the property is
    /// enough to make it exist.
    /// </summary>
    protected TElXMLCertificateValues GetCertificateValues()
    {
        if (FCertificateValues == null)
            FCertificateValues = new TElXMLCertificateValues(FVersion);
        
        return FCertificateValues;
    }

    protected TElXMLRevocationValues GetRevocationValues()
    {
        if (FRevocationValues == null)
            FRevocationValues = new TElXMLRevocationValues(FVersion);
        
        return FRevocationValues;
    }
	
    public TElXMLTimeStampValidationData( short AVersion ) : this( AVersion, "TimeStampValidationData" )
    {
		;
    }

    /// <summary>
    /// Here the default for SupportedV141 is true, unlike the other elements in this namespace.
    /// </summary>
    public TElXMLTimeStampValidationData( short AVersion, string AName ) : this( AVersion, AName, true )
    {
    }

    public TElXMLTimeStampValidationData( short AVersion, string AName, bool SupportedV141 ) : base( AVersion, AName, SupportedV141 )
    {
        FID = SBXMLDefs.__Global.EmptyXMLString;
		FURI = SBXMLDefs.__Global.EmptyXMLString;
        FCertificateValues = null;
        FRevocationValues = null;
    }

    public override void Destroy()
    {
        object obj = FCertificateValues;
        SBUtils.__Global.FreeAndNil(ref obj);
        FCertificateValues = (TElXMLCertificateValues)obj;
        obj = FRevocationValues;
        SBUtils.__Global.FreeAndNil(ref obj);
        FRevocationValues = (TElXMLRevocationValues)obj;
        SBUtils.__Global.ReleaseString(ref FID);
        SBUtils.__Global.ReleaseString(ref FURI);
		base.Destroy();
    }

    /// <summary>
    /// Frees both children rather than emptying them, so references obtained earlier from the
    /// properties are freed objects and should not be used afterwards.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        FID = SBXMLDefs.__Global.EmptyXMLString;
        FURI = SBXMLDefs.__Global.EmptyXMLString;
        object obj = FCertificateValues;
        SBUtils.__Global.FreeAndNil(ref obj);
        FCertificateValues = (TElXMLCertificateValues)obj;
        obj = FRevocationValues;
        SBUtils.__Global.FreeAndNil(ref obj);
        FRevocationValues = (TElXMLRevocationValues)obj;
    }

    /// <summary>
    /// A child that was never created counts as empty. For example, an object whose only content is
    /// an empty RevocationValues created by a getter still reports empty.
    /// </summary>
    public override bool IsEmpty()
    {
        return ((FID != null) ? FID.Length : 0) == 0 &&
            ((FURI != null) ? FURI.Length : 0) == 0 &&
            ((FCertificateValues != null) ? FCertificateValues.IsEmpty() : true) && 
            ((FRevocationValues != null) ? FRevocationValues.IsEmpty() : true);
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
        Clear();

        if (Element == null)
            throw new EElXMLAdESError(725003, "No XML element available.");

        if (Element == null ||
            SBStrUtils.__Global.StringToLowerInvariant(((TElXMLDOMNode)Element).LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) ||
            ((TElXMLDOMNode)Element).NamespaceURI != FNamespaceURI
            )
            throw new EElXMLAdESError(725009, "Invalid XML element.");


        FXMLElement = Element;
        FID = Element.get_AttribStrings("Id");
        FURI = Element.get_AttribStrings("URI");
        // Children are looked up in the fixed XAdES 1.3.2 namespace rather than FNamespaceURI.
        // Loading goes through the properties, which create each child before it parses the
        // matched element.
        TElXMLDOMElement values = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertificateValues", "http://uri.etsi.org/01903/v1.3.2#");
        if (values != null)
            CertificateValues.LoadFromXML(values);

        values = SBXMLSec.__Global.FindChildElementXAdES(Element, "RevocationValues", "http://uri.etsi.org/01903/v1.3.2#");
        if (values != null)
            RevocationValues.LoadFromXML(values);
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
        if (Document == null)
            throw new EElXMLAdESError(725002, "No XML document available.");

        TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
        if (((FID != null) ? FID.Length : 0) > 0)
            result.set_AttribStrings("Id", FID);

        if (((FURI != null) ? FURI.Length : 0) > 0)
            result.set_AttribStrings("URI", FURI);

        // A child is written only if it exists and is not empty, so a child created just by
        // reading a property produces no output.
        if (FCertificateValues != null && !FCertificateValues.IsEmpty())
        {
            if (Formatter != null)
                Formatter.AppendElement(result, FCertificateValues, Document);
            else
            {
                TElXMLDOMElement values = FCertificateValues.SaveToXML(Document);
                ((TElXMLDOMNode)result).AppendChild((TElXMLDOMNode)values);
            }
        }

        if (FRevocationValues != null && !FRevocationValues.IsEmpty())
        {
            if (Formatter != null)
                Formatter.AppendElement(result, FRevocationValues, Document);
            else
            {
                TElXMLDOMElement values = FRevocationValues.SaveToXML(Document);
                ((TElXMLDOMNode)result).AppendChild((TElXMLDOMNode)values);
            }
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
	
    public string URI
    {
        get
        {
            return FURI;
        }
        
        set
        {
            FURI = value;
        }
    }

    /// <summary>
    /// The setter stores the given object as is, and from then on Clear and Destroy free it.
    /// Assigning null makes the getter create a new child on the next read.
    /// </summary>
    public TElXMLCertificateValues CertificateValues
    {
        get
        {
            return GetCertificateValues();
        }
        set
        {
            FCertificateValues = value;
        }        
    }

    public TElXMLRevocationValues RevocationValues
    {
        get
        {
            return GetRevocationValues();
        }
        
        set
        {
            FRevocationValues = value;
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
                return typeof(TElXMLTimeStampValidationData);
            }
        }
        
        
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public object @new(short AVersion)
        {
            return new TElXMLTimeStampValidationData(AVersion);
        }

        public object @new(short AVersion, string AName)
        {
            return new TElXMLTimeStampValidationData(AVersion, AName);
		}
        
        public override object @new(short AVersion, string AName, bool SupportedV141)
        {
            return new TElXMLTimeStampValidationData(AVersion, AName, SupportedV141);
        }
    }
	
	
}
}
