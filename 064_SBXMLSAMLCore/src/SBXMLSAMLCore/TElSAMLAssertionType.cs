/*
 * Models SAML 2.0 assertion references, assertions and encrypted assertions as objects that load
 * from and save to a DOM element. The reference and assertion loaders check the element's local
 * name, clear earlier state through Clear, keep the source element in FXMLElement, then read
 * attributes and children into sub-objects the instance owns. SaveToXML builds a fresh element in
 * the SAML 2.0 assertion namespace from those fields. Owned children and statements are released
 * in Cleanup, which Clear and Destroy both run before the base class does its own work. The
 * encrypted form hands wrapping and unwrapping to a TElSAMLEncryptedElement and reuses the plain
 * assertion's loader on the decrypted content.
 */
using System;
using System.Collections;

using SBXMLCore;
using SBXMLSig;

namespace SBXMLSAMLCore
{
  public class TElSAMLAssertionType : TElSAMLElement
  {
    public TElSAMLAssertionType() : base()
    {
    }
  }
  
  
  
  // ====================================================================
  //  TElSAMLAssertionIDRef
  // ====================================================================
  
  public class TElSAMLAssertionIDRefElement : TElSAMLAssertionType
  {
    
    /// <summary>
    /// Text of the reference; null until it is loaded or set, and written back unchanged as the
    /// element's text.
    /// </summary>
    protected String FValue;


    private void Cleanup()
    {
      SBUtils.__Global.ReleaseString(ref FValue);
    }

    public override void Destroy()
    {
      Cleanup();
            
      base.Destroy();
    }

    public override void Clear()
    {
      Cleanup();
      
      base.Clear();
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      if (Element == null)
        throw new EElSAMLError(725003, "No XML element available.");

      // Only the local name is compared, so an AssertionIDRef from any namespace is accepted.
      if (Element.LocalName != "AssertionIDRef")
        throw new EElSAMLError(725009, "Invalid XML element.");

      // Clear runs before the new element is stored, so a value from an earlier load cannot
      // survive into this one.
      Clear();
      
      FXMLElement = Element;
      FValue = Element.TextContent;
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AssertionIDRef");
      Result.TextContent = FValue;
      return Result;
    }

    public String Value
    {
      get
      {
        return FValue;
      }
      set
      {
        FValue = value;
      }
    }
  }
  
  
  // ====================================================================
  //  TElSAMLAssertionURIRef
  // ====================================================================
  
  public class TElSAMLAssertionURIRefElement : TElSAMLAssertionType
  {
    
    protected String FValue;


    private void Cleanup()
    {
      SBUtils.__Global.ReleaseString(ref FValue);
    }

    public override void Destroy()
    {
      Cleanup();
            
      base.Destroy();
    }

    public override void Clear()
    {
      Cleanup();
      
      base.Clear();
    }


    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      if (Element == null)
        throw new EElSAMLError(725003, "No XML element available.");

      // Same check as for the ID reference: the local name must match, and the namespace is not
      // compared.
      if (Element.LocalName != "AssertionURIRef")
        throw new EElSAMLError(725009, "Invalid XML element.");

      Clear();
      
      FXMLElement = Element;
      FValue = Element.TextContent;
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AssertionURIRef");
      Result.TextContent = FValue;
      return Result;
    }

    public String Value
    {
      get
      {
        return FValue;
      }
      set
      {
        FValue = value;
      }
    }
  }
  
 
  // ====================================================================
  //  TElSAMLAssertion
  // ====================================================================
  

  public class TElSAMLAssertionElement : TElSAMLAssertionType
  {
    
    /// <summary>
    /// True when a Signature child was found on load or when it is set through Signed; SaveToXML
    /// asks the signature handler to protect the output only while this is true.
    /// </summary>
    protected bool FSigned;

    /// <summary>
    /// The constructor sets this to "2.0"; on load it is replaced by the required Version
    /// attribute.
    /// </summary>
    protected String FVersion;

    protected String FID;

    /// <summary>
    /// Parsed from the IssueInstant attribute with XMLStringToDateTime and written back with
    /// DateTimeToString.
    /// </summary>
    protected DateTime FIssueInstant;

    protected TElSAMLIssuerElement FIssuer;

    /// <summary>
    /// Parsed Signature child; it is exposed read-only and filled only by LoadFromXML.
    /// </summary>
    protected TElXMLSignature FSignature;

    protected TElSAMLSubjectElement FSubject;

    protected TElSAMLConditionsElement FConditions;

    protected TElSAMLAdviceElement FAdvice;

    /// <summary>
    /// Statements in document order; the list owns its items, and Cleanup frees them one by one.
    /// </summary>
    protected ArrayList FStatements;
    
    private void Cleanup()
    {
      TElSAMLStatementAbstractType St;

      // Each field goes through an Object local because a ref argument must have exactly the
      // parameter's type; the result is then cast back into the typed field.
      Object o = FIssuer;
      SBUtils.__Global.FreeAndNil(ref o);
      FIssuer = (TElSAMLIssuerElement) o;
      o = FSignature;
      SBUtils.__Global.FreeAndNil(ref o);
      FSignature = (TElXMLSignature) o;
      o = FSubject;
      SBUtils.__Global.FreeAndNil(ref o);
      FSubject = (TElSAMLSubjectElement) o;
      o = FConditions;
      SBUtils.__Global.FreeAndNil(ref o);
      FConditions = (TElSAMLConditionsElement) o;
      o = FAdvice;
      SBUtils.__Global.FreeAndNil(ref o);
      FAdvice = (TElSAMLAdviceElement) o;
      // Resetting this means a cleared assertion is not passed to the signature handler on its
      // next save.
      FSigned = false;
      SBUtils.__Global.ReleaseString(ref FVersion);
      SBUtils.__Global.ReleaseString(ref FID);

      // Each statement is released before the list is emptied, because the list holds the only
      // reference this object keeps to them.
      for (int i = 0; i <= FStatements.Count - 1; i++)
      {
        St = FStatements[i] as TElSAMLStatementAbstractType;
        o = St;
        SBUtils.__Global.FreeAndNil(ref o);
        St = (TElSAMLStatementAbstractType) o;
      }
      // Only the entries are removed here; the list object itself lives until Destroy.
      FStatements.Clear();
    }
    
	  protected TElSAMLStatementAbstractType GetStatement(int Index)
	  {
	    // An out-of-range index gives null instead of an exception, and the Statements indexer
	    // passes that on to callers.
	    if ((Index >= 0) && (Index < FStatements.Count))
	      return FStatements[Index] as TElSAMLStatementAbstractType;
	    else
	      return null;
	  }

	  protected int GetStatementCount()
	  {
	    return FStatements.Count;
	  }

	  /// <summary>
	  /// The statement list is created here and released only in Destroy, so Clear can run any
	  /// number of times in between.
	  /// </summary>
	  public TElSAMLAssertionElement() : base()
	  {
	    FStatements = new ArrayList();
	    FVersion = "2.0";
	    FSigned = false;
	  }
	  
	  public override void Destroy()
	  {
      Cleanup();
      // Cleanup frees the items while the list still exists; only after that is the list itself
      // released.
      Object o = FStatements;
      SBUtils.__Global.FreeAndNil(ref o);
      FStatements = (ArrayList) o;
      
	    SBUtils.__Global.ReleaseString(ref FVersion);

	    base.Destroy();
	  }
	  
	  public override void Clear()
	  {
	    Cleanup();
      
	    base.Clear();
	  }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      // The one-argument load always clears first; the encrypted subclass calls the two-argument
      // form with false so that its own encrypted wrapper is kept.
      LoadFromXML(Element, true);
    }
    public void LoadFromXML(TElXMLDOMElement Element, bool ClearBefore)
    {
      TElXMLDOMNode AttrNode;
      TElXMLDOMElement ChildElement;
      TElSAMLStatementAbstractType St;

      if (Element == null)
        throw new EElSAMLError(725003, "No XML element available.");

      if (Element.LocalName != "Assertion")
        throw new EElSAMLError(725009, "Invalid XML element.");

      if (ClearBefore)
        Clear();
      
      FXMLElement = Element;

      // Version, ID and IssueInstant are all required, and a missing one aborts the load with an
      // exception; fields read before that point keep their new values.
      AttrNode = Element.Attributes.GetNamedItem("Version");
      if (AttrNode != null)
        FVersion = (AttrNode as TElXMLDOMAttr).Value;
      else
        throw new EElSAMLError("Missing required attribute");

      AttrNode = Element.Attributes.GetNamedItem("ID");
      if (AttrNode != null)
        FID = (AttrNode as TElXMLDOMAttr).Value;
      else
        throw new EElSAMLError("Missing required attribute");

      AttrNode = Element.Attributes.GetNamedItem("IssueInstant");
      if (AttrNode != null)
        FIssueInstant = SBXMLUtils.__Global.XMLStringToDateTime((AttrNode as TElXMLDOMAttr).Value);
      else
        throw new EElSAMLError("Missing required attribute");

      // Issuer is the only required child element, and a missing Issuer throws before any optional
      // child is read.
      ChildElement = __Global.FindChildElement(Element, "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion");
      if (ChildElement == null)
        throw new EElSAMLError("Missing required element");
      FIssuer = new TElSAMLIssuerElement();
      FIssuer.LoadFromXML(ChildElement);

      // An optional ds:Signature child marks the assertion as signed. It is checked only when the
      // handler is a TElSAMLSignatureHandler, and a failed check throws before Subject,
      // Conditions, Advice or any statement is read.
      ChildElement = __Global.FindChildElement(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
      if (ChildElement != null)
      {
        FSigned = true;
        FSignature = new TElXMLSignature();
        FSignature.LoadFromXML(ChildElement);

        if (FHandler != null && FHandler is TElSAMLSignatureHandler)
        {
          TElXMLDOMElement UnprotectedElement;
          if (!FHandler.Unprotect(Element.OwnerDocument, Element, out UnprotectedElement))
            throw new EElSAMLError("Element signature is invalid");
        }
      }

      ChildElement = __Global.FindChildElement(Element, "Subject", "urn:oasis:names:tc:SAML:2.0:assertion");
      if (ChildElement != null)
      {
        FSubject = new TElSAMLSubjectElement();
        FSubject.LoadFromXML(ChildElement);
      }

      ChildElement = __Global.FindChildElement(Element, "Conditions", "urn:oasis:names:tc:SAML:2.0:assertion");
      if (ChildElement != null)
      {
        FConditions = new TElSAMLConditionsElement();
        FConditions.LoadFromXML(ChildElement);
      }

      ChildElement = __Global.FindChildElement(Element, "Advice", "urn:oasis:names:tc:SAML:2.0:assertion");
      if (ChildElement != null)
      {
        FAdvice = new TElSAMLAdviceElement();
        FAdvice.LoadFromXML(ChildElement);
      }

      // Statements come from a scan of the direct children, so their document order is kept;
      // unrecognised children, including the Issuer and Subject handled above, are skipped. For
      // example, children Issuer, AttributeStatement, AuthnStatement give two statements at
      // indexes 0 and 1.
      for (TElXMLDOMNode Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
      {
        if (Child is TElXMLDOMElement)
        {
          if (Child.LocalName == "AuthnStatement" && Child.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
          {
            St = new TElSAMLAuthnStatementElement();
            St.LoadFromXML(Child as TElXMLDOMElement);
            FStatements.Add(St);
          }
          else if (Child.LocalName == "AuthzDecisionStatement" && Child.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
          {
            St = new TElSAMLAuthzDecisionStatementElement();
            St.LoadFromXML(Child as TElXMLDOMElement);
            FStatements.Add(St);
          }
          else if (Child.LocalName == "AttributeStatement" && Child.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
          {
            St = new TElSAMLAttributeStatementElement();
            St.LoadFromXML(Child as TElXMLDOMElement);
            FStatements.Add(St);
          }
        }
      }
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMElement ChildElement;

      // Children are appended in the order Issuer, Subject, Conditions, Advice, then the
      // statements in list order. Issuer is used without a null check, so it must be set before
      // saving.
      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Assertion");
      Result.SetAttribute("Version", FVersion);
      Result.SetAttribute("ID", FID);
      Result.SetAttribute("IssueInstant", __Global.DateTimeToString(FIssueInstant));

      ChildElement = FIssuer.SaveToXML(Document);
      Result.AppendChild(ChildElement);
      
      if (FSubject != null)
      {
        ChildElement = FSubject.SaveToXML(Document);
        Result.AppendChild(ChildElement);
      }

      if (FConditions != null)
      {
        ChildElement = FConditions.SaveToXML(Document);
        Result.AppendChild(ChildElement);
      }
      
      if (FAdvice != null)
      {
        ChildElement = FAdvice.SaveToXML(Document);
        Result.AppendChild(ChildElement);
      }

	    for (int i = 0; i <= FStatements.Count - 1; i++)
	    {
        ChildElement = (FStatements[i] as TElSAMLStatementAbstractType).SaveToXML(Document);
        Result.AppendChild(ChildElement);
      }

      // Protection runs last, over the complete element, and only for a signed assertion whose
      // handler is a signature handler.
      if (FSigned && FHandler != null && FHandler is TElSAMLSignatureHandler)
        FHandler.Protect(Document, Result);

      return Result;    
    }

	  /// <summary>
	  /// Returns the index from ArrayList.Add; the statement becomes owned by this assertion and is
	  /// freed by Cleanup.
	  /// </summary>
	  public int AddStatement(TElSAMLStatementAbstractType St)
	  {
	    return FStatements.Add(St);
	  }

	  /// <summary>
	  /// Out-of-range indexes are ignored without an error.
	  /// </summary>
	  public void RemoveStatement(int Index)
	  {
	    if ((Index >= 0) && (Index < FStatements.Count))
	      FStatements.RemoveAt(Index);
	  }
	  
    public bool Signed
    {
      get
      {
        return FSigned;
      }
      set
      {
        FSigned = value;
      }
    }
    
    
    public String Version
    {
      get
      {
        return FVersion;
      }
      set
      {
        FVersion = value;
      }
    }

    public String ID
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

    public DateTime IssueInstant
    {
      get
      {
        return FIssueInstant;
      }
      set
      {
        FIssueInstant = value;
      }
    }
    
    public TElSAMLIssuerElement Issuer
    {
      get
      {
        return FIssuer;
      }
      set
      {
        FIssuer = value;
      }
    }

    public TElXMLSignature Signature
    {
      get
      {
        return FSignature;
      }
    }
    
    public TElSAMLSubjectElement Subject
    {
      get
      {
        return FSubject;
      }
      set
      {
        FSubject = value;
      }
    }
    
    public TElSAMLConditionsElement Conditions
    {
      get
      {
        return FConditions;
      }
      set
      {
        FConditions = value;
      }
    }

    public TElSAMLAdviceElement Advice
    {
      get
      {
        return FAdvice;
      }
      set
      {
        FAdvice = value;
      }
    }

    /// <summary>
    /// IndexerName publishes this indexer under the name Statements to other .NET languages; an
    /// out-of-range index returns null.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Statements")]
    public TElSAMLStatementAbstractType this[int Index] 
    {
      get
      {
        return GetStatement(Index);
      }
    }

    public int StatementCount 
    {
      get
      {
        return GetStatementCount();
      }
    }
  }

  
  // ====================================================================
  //  TElSAMLEncryptedAssertion
  // ====================================================================

  public class TElSAMLEncryptedAssertionElement : TElSAMLAssertionElement
  {
    
    /// <summary>
    /// Encrypted wrapper for the assertion; null until a load or the first save creates it.
    /// </summary>
    protected TElSAMLEncryptedElement FEncryptedElement;
    
    private void Cleanup()
    {
      if (FEncryptedElement != null)
      {
        Object o = FEncryptedElement;
        SBUtils.__Global.FreeAndNil(ref o);
        FEncryptedElement = (TElSAMLEncryptedElement) o;
      }
    }

    protected bool GetDecrypted()
    {
      // Reports false while no wrapper exists yet.
      return (FEncryptedElement != null) && FEncryptedElement.Decrypted;
    }

    public TElSAMLEncryptedAssertionElement() : base()
    {
    }
    
    public override void Destroy()
    {
      Cleanup();
            
      base.Destroy();
    }
    
    public override void Clear()
    {
      Cleanup();
      
      base.Clear();
    }

    /// <summary>
    /// There is no local-name check here; the wrapper's own LoadFromXML compares the element
    /// against ElementName, which is set to EncryptedAssertion first.
    /// </summary>
    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      if (Element == null)
        throw new EElSAMLError(725003, "No XML element available.");

      // Clear goes through this class's override, so any earlier wrapper is freed along with the
      // assertion fields.
      Clear();
      
      FXMLElement = Element;
      
      FEncryptedElement = new TElSAMLEncryptedElement();
      try
      {
        FEncryptedElement.ElementName = "EncryptedAssertion";
        FEncryptedElement.LoadFromXML(Element);
      }
      catch (Exception)
      {
        // If the wrapper fails to load, it is released through FreeAndNil and written back, and
        // the exception is rethrown to the caller.
        Object o = FEncryptedElement;
        SBUtils.__Global.FreeAndNil(ref o);
        FEncryptedElement = (TElSAMLEncryptedElement) o;
        throw;
      }

      // When the wrapper decrypted on load, the plain assertion is parsed from its XMLElement.
      // ClearBefore is false because the overridden Clear would free the wrapper that was just
      // created.
      if (FEncryptedElement != null && FEncryptedElement.Decrypted)
        LoadFromXML(FEncryptedElement.XMLElement, false);
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      // The plain assertion is built first, including any signature protection, and is then handed
      // to the wrapper as its content.
      TElXMLDOMElement Assertion = base.SaveToXML(Document, Formatter);

      // On the first save a new wrapper is made. Its Decrypted flag starts true, so with an
      // encryption handler set its save encrypts the assertion; without one it embeds the
      // assertion as it is.
      if (FEncryptedElement == null)
      {
        FEncryptedElement = new TElSAMLEncryptedElement();
        FEncryptedElement.ElementName = "EncryptedAssertion";
        FEncryptedElement.Handler = FHandler;
      }
      
      FEncryptedElement.XMLElement = Assertion;
      
      return FEncryptedElement.SaveToXML(Document, Formatter);
    }

    /// <summary>
    /// Throws when no wrapper has been loaded. The handler is copied to the wrapper first because
    /// the wrapper decrypts only with an encryption handler; without one it stays encrypted and no
    /// error is raised.
    /// </summary>
    public void Decrypt()
    {
      if (FEncryptedElement == null)
        throw new EElSAMLError(725009, "Invalid XML element.");
      
      FEncryptedElement.Handler = FHandler;
      FEncryptedElement.Decrypt();
      
      
      if (FEncryptedElement.Decrypted)
        LoadFromXML(FEncryptedElement.XMLElement, false);
    }

    public bool Decrypted
    {
      get
      {
        return GetDecrypted();
      }
    }
    
    public TElSAMLEncryptedElement EncryptedElement
    {
      get
      {
        return FEncryptedElement;
      }
    }
    
  }
}
