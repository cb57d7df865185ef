/*
 * Represents an identifier carried inside an EncryptedID element. A TElSAMLEncryptedElement tracks
 * whether the content is encrypted, and FID holds the decrypted identifier. When the wrapper
 * yields plaintext, on load or after Decrypt, TElSAMLID.CreateByName picks the identifier's class
 * from the decrypted element's local name, and that identifier is loaded from the element. Saving
 * writes FID into the wrapper before the wrapper writes itself.
 */
using System;

using SBXMLCore;

namespace SBXMLSAMLCore
{
  public class TElSAMLEncryptedIDElement : TElSAMLID
  {
    
    protected TElSAMLID FID;

    
    protected TElSAMLEncryptedElement FEncryptedElement;

    
    private void Cleanup()
    {
      Object o = FEncryptedElement;
      SBUtils.__Global.FreeAndNil(ref o);
      FEncryptedElement = (TElSAMLEncryptedElement) o;
      o = FID;
      SBUtils.__Global.FreeAndNil(ref o);
      FID = (TElSAMLID) o;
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
    /// Two encrypted IDs match only when both are decrypted and their inner identifiers compare
    /// equal. An unknown inner name leaves FID null, so such an ID never matches.
    /// </summary>
    public override bool CompareTo(TElSAMLID Other)
    {
      if (Other == null)
        return false;
      if (!(Other is TElSAMLEncryptedIDElement))
        return false;

      TElSAMLEncryptedIDElement EncryptedIDOther = Other as TElSAMLEncryptedIDElement;

      return EncryptedElement.Decrypted && EncryptedIDOther.EncryptedElement.Decrypted && (FID != null) && FID.CompareTo(EncryptedIDOther.FID);
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      // Clear frees any earlier wrapper and identifier before new ones are created.
      Clear();

      FXMLElement = Element;

      FEncryptedElement = new TElSAMLEncryptedElement();
      FEncryptedElement.ElementName = "EncryptedID";
      FEncryptedElement.LoadFromXML(Element);

      if (FEncryptedElement.Decrypted)
      {
        // If CreateByName does not know the name, FID stays null and nothing is loaded.
        FID = TElSAMLID.CreateByName(FEncryptedElement.XMLElement.LocalName);
        if (FID != null)
        {
          FID.LoadFromXML(FEncryptedElement.XMLElement);
        }
      }
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      // Decrypted is forced true so that the wrapper's save encrypts the new content when it has
      // an encryption handler.
      if (FID != null)
      {
        FEncryptedElement.XMLElement = FID.SaveToXML(Document, Formatter);
        FEncryptedElement.Decrypted = true;
      }
      TElXMLDOMElement Result = FEncryptedElement.SaveToXML(Document, Formatter);
      if (FID != null)
      {
        Object o = FEncryptedElement.XMLElement;
        SBUtils.__Global.FreeAndNil(ref o);
      }

      return Result;
    }

    public void Encrypt()
    {
    }

    public void Decrypt()
    {
      if (FEncryptedElement == null)
        throw new EElSAMLError(725009, "Invalid XML element.");

      // The handler is copied first because the wrapper converts its content only when it has an
      // encryption handler.
      FEncryptedElement.Handler = FHandler;
      FEncryptedElement.Decrypt();
      
      if (FEncryptedElement.Decrypted)
      {
        FID = TElSAMLID.CreateByName(FEncryptedElement.XMLElement.LocalName);
        if (FID != null)
        {
          FID.LoadFromXML(FEncryptedElement.XMLElement);
        }
      }
    }

    public TElSAMLEncryptedElement EncryptedElement
    {
      get
      {
        return FEncryptedElement;
      }
      set
      {
        FEncryptedElement = value;
      }
    }

    public TElSAMLID ID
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
  }

}
