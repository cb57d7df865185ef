/*
 * Provides SAML 2.0 condition elements: an audience holding a text value, an audience restriction
 * holding an owned list of audiences, and a one-time-use marker with no content. Loading checks
 * the local name, clears earlier state, keeps the source element in FXMLElement and reads the
 * content. Saving builds a new element in the SAML 2.0 assertion namespace. The restriction loads
 * and saves each audience in turn, and it frees them in Cleanup, which Clear and Destroy share.
 */
using System;
using System.Collections;

using SBXMLCore;

namespace SBXMLSAMLCore
{
  public class TElSAMLConditionAbstractType : TElSAMLElement
  {
    public TElSAMLConditionAbstractType() : base()
    {
    }
  }

  // ====================================================================
  //  TElSAMLAudience
  // ====================================================================
  
  public class TElSAMLAudienceElement : TElSAMLElement
  {
    /// <summary>
    /// Audience text, taken from the element's text content and written back unchanged.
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

   	  // Only the local name is checked here; the namespace is not compared.
   	  if (Element.LocalName != "Audience")
        throw new EElSAMLError(725009, "Invalid XML element.");

      Clear();
      
	    FXMLElement = Element;
      FValue = Element.TextContent;
	  }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Audience");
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
  //  TElSAMLAudienceRestriction
  // ====================================================================
  
  public class TElSAMLAudienceRestrictionElement : TElSAMLConditionAbstractType
  {
    
    /// <summary>
    /// Owned audiences in document order. Cleanup frees the items, and Destroy releases the list
    /// itself.
    /// </summary>
    protected ArrayList FAudienceList;


    private void Cleanup()
    {
      TElSAMLAudienceElement A;

      // Each audience is released before the list is emptied, so Clear does not leave any loaded
      // audience behind.
      for (int i = 0; i <= FAudienceList.Count - 1; i++)
      {
        A = FAudienceList[i] as TElSAMLAudienceElement;
        Object o = A;
        SBUtils.__Global.FreeAndNil(ref o);
        A = (TElSAMLAudienceElement) o;
      }
      FAudienceList.Clear();

    }

    protected TElSAMLAudienceElement GetAudience(int Index)
    {
	    // An out-of-range index returns null instead of throwing.
	    if ((Index >= 0) && (Index < FAudienceList.Count))
	      return FAudienceList[Index] as TElSAMLAudienceElement;
	    else
	      return null;
    }

    protected int GetAudienceCount()
    {
      return FAudienceList.Count;
    }
    
    public TElSAMLAudienceRestrictionElement() : base()
    {
      FAudienceList = new ArrayList();
    }
    
    public override void Destroy()
    {
      Cleanup();
      Object o = FAudienceList;
	    SBUtils.__Global.FreeAndNil(ref o);
      FAudienceList = (ArrayList) o;
            
      base.Destroy();
    }
    
    public override void Clear()
    {
      Cleanup();
      
      base.Clear();
    }


    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      TElSAMLAudienceElement A;

      if (Element == null)
        throw new EElSAMLError(725003, "No XML element available.");

      if (Element.LocalName != "AudienceRestriction")
        throw new EElSAMLError(725009, "Invalid XML element.");

      Clear();
      
      FXMLElement = Element;

      // Every child element must be an Audience in the assertion namespace, and any other element
      // child aborts the load with an exception. Text and other non-element nodes are skipped.
      // Audiences loaded before a bad child stay in the list.
      for (TElXMLDOMNode Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
      {
        if (Child is TElXMLDOMElement)
        {
          if (Child.LocalName == "Audience" && Child.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
            A = new TElSAMLAudienceElement();
          else
            throw new EElSAMLError(725009, "Invalid XML element.");
          A.LoadFromXML(Child as TElXMLDOMElement);
          FAudienceList.Add(A);
        }
      }
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMElement ChildElement;

      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AudienceRestriction");

	    // Audiences are saved in list order, so the order in which they were loaded or added is
	    // kept.
	    for (int i = 0; i <= FAudienceList.Count - 1; i++)
	    {
        ChildElement = (FAudienceList[i] as TElSAMLAudienceElement).SaveToXML(Document, Formatter);
        Result.AppendChild(ChildElement);
      }

      return Result;    
    }

	  /// <summary>
	  /// Appends an empty audience and returns its index; its Value is then filled through the
	  /// indexer at that index.
	  /// </summary>
	  public int AddAudience()
	  {
	    return FAudienceList.Add(new TElSAMLAudienceElement());
	  }

	  /// <summary>
	  /// Out-of-range indexes are ignored without an error.
	  /// </summary>
	  public void RemoveAudience(int Index)
	  {
	    if ((Index >= 0) && (Index < FAudienceList.Count))
	      FAudienceList.RemoveAt(Index);
	  }
	  
    [System.Runtime.CompilerServices.IndexerName("AudienceList")]
    public TElSAMLAudienceElement this[int Index] 
    {
      get
      {
        return GetAudience(Index);
      }
    }

    public int AudienceCount 
    {
      get
      {
        return GetAudienceCount();
      }
    }
  }

  
  // ====================================================================
  //  TElSAMLOneTimeUse
  // ====================================================================
  
  public class TElSAMLOneTimeUseElement : TElSAMLConditionAbstractType
  {
    /// <summary>
    /// The element carries no content, so loading only checks the name and records the element.
    /// </summary>
    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      if (Element == null)
        throw new EElSAMLError(725003, "No XML element available.");

      if (Element.LocalName != "OneTimeUse")
        throw new EElSAMLError(725009, "Invalid XML element.");

      Clear();
      
      FXMLElement = Element;
    }

    /// <summary>
    /// Always produces an empty OneTimeUse element.
    /// </summary>
    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "OneTimeUse");

      return Result;    
    }

	  public TElSAMLOneTimeUseElement() : base()
	  {
	  }
  }
}
