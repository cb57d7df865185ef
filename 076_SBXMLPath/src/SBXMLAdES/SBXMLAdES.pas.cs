/*
 * Holds the signed signature properties of a XAdES signature: signing time, a list of signing
 * certificate IDs, a signature policy identifier, an optional signer role and production place,
 * and an Id. The behaviour changes with FVersion. LoadFromXML first clears everything, then checks
 * the element and reads each known child. SaveToXML builds a new element and appends the children
 * that are present, either directly or through an optional formatter. The signer role and
 * production place are created on first access and disposed by Clear, so null in these fields
 * means the part is absent.
 */
using System;
using SBUtils;
using SBConstants;
using SBXMLDefs;
using SBXMLParser;
using SBXMLCore;

#pragma warning disable 219
#pragma warning disable 675

namespace SBXMLAdES
{
//
//  TElXMLSignedSignatureProperties
//
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElXMLSignedSignatureProperties : TElXMLAdESElement
{
    /// <summary>
    /// The policy identifier and the certificate list are created in the constructor and kept for
    /// the object's life; Clear only empties them, so code can use them without null checks.
    /// </summary>
    protected TElXMLSignaturePolicyIdentifier FSignaturePolicyIdentifier;
    protected TElXMLCertIDList FSigningCertificate;
    /// <summary>
    /// Raw XML date-time text; an empty string means no SigningTime, and SignedTimeUTC converts to
    /// and from it on each access.
    /// </summary>
    protected string FSignedTime;
    protected TElXMLSignerRole FSignerRole;
    /// <summary>
    /// Stays null until the getter or setter is used; IsEmpty and SaveToXML treat null as absent.
    /// </summary>
    protected TElXMLSignatureProductionPlace FSignatureProductionPlace;
    
    
    protected string FID;
    /// <summary>
    /// Creates the production place on demand with the current FVersion, so reading the property
    /// can turn a null field into an empty object.
    /// </summary>
    protected TElXMLSignatureProductionPlace GetSignatureProductionPlace() 
    {
        if (FSignatureProductionPlace == null)
            FSignatureProductionPlace = new TElXMLSignatureProductionPlace(FVersion);         
        return FSignatureProductionPlace;
    }
    
    protected TElXMLSignerRole GetSignerRole() 
    {
        if (FSignerRole == null)
            FSignerRole = new TElXMLSignerRole(FVersion);         
        return FSignerRole;
    }
    
    protected DateTime GetSignedTimeUTC() 
    {
        return __Global.XMLStringToDateTime(FSignedTime);                         
    }
    
    protected void SetSignedTimeUTC(DateTime Value) 
    {
        FSignedTime =  __Global.DateTimeToXMLString(Value);                
    }
    
    /// <summary>
    /// Rejects an Id for versions 1 and 2, which match the checks in LoadFromXML and SaveToXML; the
    /// constructor sets FID directly and does not go through this check.
    /// </summary>
    protected void SetID(string Value) 
    {
        if (( FVersion == 1) || ( FVersion == 2) )
            throw new EElXMLAdESError("Property not supported in specified XAdES version.");
        
        FID =  Value;               
    }
    
public TElXMLSignedSignatureProperties(short AVersion) : this(AVersion, @"SignedSignatureProperties")
     { }

public TElXMLSignedSignatureProperties(short AVersion, string AName) : base(AVersion, AName)
    {
        FSignaturePolicyIdentifier = new TElXMLSignaturePolicyIdentifier(AVersion); 
        FSigningCertificate = new TElXMLCertIDList();  
        FSignedTime = @"";               
        FID = @""; 
        
    }

/// <summary>
/// Disposes and nulls the signer role and production place, so the next property read creates fresh
/// empty ones; the policy and certificate list are emptied in place instead.
/// </summary>
public override void  Clear() 
{
    base.Clear();
    FSignaturePolicyIdentifier.Clear();
    FSigningCertificate.Clear();
    FSignedTime = @"";
    if (!(FSignerRole == null))
        ((System.IDisposable)FSignerRole).Dispose();
    FSignerRole =  null;
    if (!(FSignatureProductionPlace == null))
        ((System.IDisposable)FSignatureProductionPlace).Dispose();
    FSignatureProductionPlace =  null;
    
    FID = @"";                       
}

/// <summary>
/// True only when every part is empty; a null signer role or production place counts as empty.
/// </summary>
public override  bool IsEmpty() 
{            
    return FSignaturePolicyIdentifier.IsEmpty() && (FID == null || FID.Length == 0) && 
        FSigningCertificate.Count == 0 && (FSignedTime == null || FSignedTime.Length == 0) && (FSignerRole == null || FSignerRole.IsEmpty()) &&
        (FSignatureProductionPlace == null || FSignatureProductionPlace.IsEmpty());
}

public override void  LoadFromXML(TElXMLDOMElement Element) 
{
    var ChildElement
     = default(TElXMLDOMElement);
    var CurChild
     = default(TElXMLDOMNode);
    TElXMLCertID CurID
            = default(TElXMLCertID);    


    // Clear runs before the argument checks, so a null or wrong element still wipes the current
    // content before the exception.
    Clear();      
    
    if (Element == null)
        throw new EElXMLAdESError("No XML element available.");          
    
    // The local name is compared without regard to case, but the namespace must match exactly.
    if (!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) || (Element.NamespaceURI != FNamespaceURI))
        throw new EElXMLAdESError("Invalid XML element.");                
    
    FXMLElement = Element;      

    // getting the Id
    
    if (( FVersion == 1) || ( FVersion == 2) )
        FID =  @"";
    else 
        FID =  Element["Id"]; 
    
    // signed time
    
    ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, @"SigningTime", FNamespaceURI);
    
    // The SigningTime text is trimmed, so surrounding whitespace in the XML is not kept.
    if (ChildElement != null)
        FSignedTime = SBUtils.__Global.Trim(SBXMLSec.__Global.GetStrictTextFromXMLElement(ChildElement)); 
    
    // signing certificate
    
    ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, @"SigningCertificate", FNamespaceURI);
    
    if (ChildElement != null)
    {
        CurChild = ChildElement.FirstChild;
        
        while (CurChild != null)
        {
            // Only element children whose local name is "cert", in any case, are loaded; text,
            // comments and other elements are skipped.
            if (CurChild.NodeType == (int)TXMLNodeType.ntElementNode && ( SBUtils.__Global.LowerCase(CurChild.LocalName) == @"cert" ))
            {
                CurID = new TElXMLCertID(FVersion);

                // If one cert fails to load, only that ID is freed and the exception is rethrown;
                // IDs added before it stay in the list.
                try 
                {
                    CurID.LoadFromXML(CurChild as TElXMLDOMElement);
                    FSigningCertificate.Add( CurID);
                }
                catch
                {
                    object CurIDObj = CurID;
                    SBUtils.__Global.FreeAndNil(ref CurIDObj);
                    CurID = CurIDObj as TElXMLCertID;
                    throw;
                }
            }
            
            CurChild = CurChild.NextSibling;
        }
    }
    
    // getting SignaturePolicyIdentifier    
    
    ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, @"SignaturePolicyIdentifier", FNamespaceURI);
    
    // With no SignaturePolicyIdentifier child, SignaturePolicyImplied is set to false.
    if (ChildElement != null)
        SignaturePolicyIdentifier.LoadFromXML(ChildElement);
    else 
        SignaturePolicyIdentifier.SignaturePolicyImplied = false;
    
    // getting SignatureProductionPlace
    
    ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, @"SignatureProductionPlace", FNamespaceURI);
    
    // Goes through the getter, so the production place object is created only when the child is
    // present.
    if (ChildElement != null)
        SignatureProductionPlace.LoadFromXML(ChildElement); 
    
    // getting SignerRole
    
    ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, @"SignerRole", FNamespaceURI);
    
    if (ChildElement != null)
        SignerRole.LoadFromXML(ChildElement);                        
}

public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) 
{
    TElXMLDOMElement CertsElement;
    TElXMLDOMElement TempElement;
    TElXMLDOMElement Element;
    int i;
    
               
    if (Document == null)
        throw new EElXMLAdESError("No XML document available.");
    
    Element = Document.CreateElementNS(FNamespaceURI, FName);
    
    FXMLElement = Element;
    
    // Writes the Id only when FVersion is not 1 or 2 and the Id is not empty.
    if ((( FVersion != 1) && ( FVersion != 2)) && ((FID != null && FID.Length > 0)))
        Element["Id"] = FID;

    // For version 1 the SigningTime element is always written, even with empty text;
    // SigningCertificate and the policy below follow the same rule.
    if ((FSignedTime != null && FSignedTime.Length > 0) || (FVersion == 1))
    {
        TempElement = Document.CreateElementNS(FNamespaceURI, @"SigningTime");
        
        if (Formatter != null)
            Formatter.AppendElementWithText(Element, TempElement, FSignedTime, 0);
        else 
        {
            SBXMLSec.__Global.AddTextToXMLElement(FSignedTime, TempElement);
            Element.AppendChild(TempElement);
        }
    }
    
    if (FSigningCertificate.Count > 0 || ( FVersion == 1))
    {
        TempElement = Document.CreateElementNS(FNamespaceURI, @"SigningCertificate");

        // The formatter gets Element pushed while the cert children go into TempElement, and it is
        // popped before TempElement itself is appended to Element.
        if (Formatter != null)
            Formatter.Push(Element);
                    
        for (i = 0; i <= FSigningCertificate.Count - 1; i++)
        {
            if (Formatter != null)
                Formatter.AppendElement(TempElement, FSigningCertificate[i], Document);
            else 
            {
                CertsElement = FSigningCertificate[i].SaveToXML(Document);
                TempElement.AppendChild(CertsElement);
            }
        }
        
        if (Formatter != null)
        {
            Formatter.Pop();
            Formatter.AppendElement(Element, TempElement);
        }
        else
            Element.AppendChild(TempElement);
    }

    // Uses the property, which returns the field created in the constructor, to write a non-empty
    // policy, or any policy under version 1.
    if ((FSignaturePolicyIdentifier != null && !FSignaturePolicyIdentifier.IsEmpty()) || ( FVersion == 1))
    {
        if (Formatter != null)
            Formatter.AppendElement(Element, SignaturePolicyIdentifier, Document);
        else 
        {
            TempElement = SignaturePolicyIdentifier.SaveToXML(Document);
            Element.AppendChild(TempElement);
        }
    }
    
    // Checks the fields instead of the getters, so saving never creates an empty production place
    // or signer role.
    if ((FSignatureProductionPlace != null) && !(FSignatureProductionPlace.IsEmpty()))
    {
        if (Formatter != null)
            Formatter.AppendElement(Element, FSignatureProductionPlace, Document);
        else 
        {
            TempElement = FSignatureProductionPlace.SaveToXML(Document);
            Element.AppendChild(TempElement);
        }
    }

    if ((FSignerRole != null) && !(FSignerRole.IsEmpty()))
    {
        if (Formatter != null)
            Formatter.AppendElement(Element, FSignerRole, Document);
        else 
        {
            TempElement = FSignerRole.SaveToXML(Document);
            Element.AppendChild(TempElement);
        }
    }

    return Element;
}

public override TElXMLAdESElement.MetaClass GetMetaClass()
{
    return TElXMLSignedSignatureProperties.MetaClass.instance;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public new class MetaClass : TElXMLAdESElement.MetaClass
{
    protected internal MetaClass() {}

    public static MetaClass Instance { get { return instance; } }
    
    

    internal static readonly MetaClass instance = new MetaClass();

    public override Type ActualType { get { return typeof(TElXMLSignedSignatureProperties); } }
    
    /// <summary>
    /// Factory overloads that create a new instance with the given version and, optionally, an
    /// element name other than "SignedSignatureProperties".
    /// </summary>
    public override object @new(short AVersion, string AName)
    {
        return new TElXMLSignedSignatureProperties(AVersion, AName);
    }
    
    public override object @new(short AVersion)
    {
        return new TElXMLSignedSignatureProperties(AVersion);
    }

}

public string SignedTime
{
    get {return FSignedTime;}
    set {FSignedTime = value;}
}


public DateTime SignedTimeUTC
{
    get { return GetSignedTimeUTC(); }
    set { SetSignedTimeUTC(value); }
}


public TElXMLCertIDList SigningCertificate
{
    get { return FSigningCertificate; }
}


public TElXMLSignaturePolicyIdentifier SignaturePolicyIdentifier
{
    get { return FSignaturePolicyIdentifier; }
}


/// <summary>
/// The setter stores the value directly; assigning null makes the next get create a fresh empty
/// object.
/// </summary>
public TElXMLSignatureProductionPlace SignatureProductionPlace
{
    get { return GetSignatureProductionPlace(); }
    set { FSignatureProductionPlace = value; }
}


public TElXMLSignerRole SignerRole
{
    get { return GetSignerRole(); }
    set { FSignerRole = value; }
}






/// <summary>
/// Writes go through SetID, so setting an Id under versions 1 or 2 throws.
/// </summary>
public string ID
{
    get { return FID; }
    set { SetID(value); }
}





}

}

#pragma warning restore 219
#pragma warning restore 675
