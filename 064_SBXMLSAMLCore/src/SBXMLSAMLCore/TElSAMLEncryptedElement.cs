/*
 * Wraps an element that may be encrypted, under a wrapper whose local name comes from ElementName.
 * It switches that element between encrypted and plaintext forms through the inherited handler
 * when that handler is a TElSAMLEncryptionHandler. FXMLElement holds either the plaintext element
 * (Decrypted true) or the encrypted content (Decrypted false). Loading decrypts at once when such
 * a handler is present; SaveToXML, Encrypt and Decrypt convert only with that handler. ElementName
 * must be set before LoadFromXML or SaveToXML.
 */
using System;

using SBXMLCore;

namespace SBXMLSAMLCore
{
  public class TElSAMLEncryptedElement : TElSAMLElement
  {
    
    protected bool FDecrypted;
    
    protected String FElementName;

    
    private void Cleanup()
    {
      // Clear returns the flag to its constructor default of true, meaning plaintext.
      FDecrypted = true;
    }

    public TElSAMLEncryptedElement() : base()
    {
      FDecrypted = true;
    }

    public override void Destroy()
    {
      Cleanup();
      SBUtils.__Global.ReleaseString(ref FElementName);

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

      // ElementName must be set before loading; only the local name is compared.
      if (Element.LocalName != FElementName)
        throw new EElSAMLError(725009, "Invalid XML element.");

      Clear();
      
      // With an encryption handler the element is decrypted now, and a failure throws with the
      // handler's DecryptionResult. Without one the encrypted element is kept and Decrypted
      // becomes false.
      if (FHandler != null && FHandler is TElSAMLEncryptionHandler)
      {
        TElSAMLEncryptionHandler FEncryptionHandler = FHandler as TElSAMLEncryptionHandler;
        
        TElXMLDOMElement DecryptedXML;
        if (!FEncryptionHandler.Unprotect(Element.OwnerDocument, Element, out DecryptedXML))
          throw new EElSAMLError(String.Format("Decryption error {0}", FEncryptionHandler.DecryptionResult));

        FXMLElement = DecryptedXML;
        FDecrypted = true;
      }
      else
      {
        FXMLElement = Element;
        FDecrypted = false;
      }
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      if (FXMLElement == null)
        throw new EElSAMLError(725009, "Invalid XML element.");

      // An element that is still encrypted and is itself the wrapper is deep-cloned into the
      // target document instead of being wrapped again.
      if (!FDecrypted && FXMLElement.LocalName == FElementName)
        return FXMLElement.CloneNode(true, Document) as TElXMLDOMElement;

      TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", FElementName);
      // Otherwise a new wrapper receives either freshly encrypted content from the handler or the
      // stored element appended as it is.
      if (FDecrypted && (FHandler != null) && FHandler is TElSAMLEncryptionHandler)
      {
        TElSAMLEncryptionHandler EncryptionHandler = FHandler as TElSAMLEncryptionHandler;
        Result.AppendChild(EncryptionHandler.Protect(Document, FXMLElement));
      }
      else
        Result.AppendChild(FXMLElement);
      
      return Result;
    }

    /// <summary>
    /// When the content is already encrypted, or no encryption handler is set, this does nothing.
    /// </summary>
    public void Encrypt()
    {
      if (FDecrypted && (FHandler != null) && FHandler is TElSAMLEncryptionHandler)
      {
        TElSAMLEncryptionHandler EncryptionHandler = FHandler as TElSAMLEncryptionHandler;
        TElXMLDOMElement EncryptedElement = EncryptionHandler.Protect(FXMLElement.OwnerDocument, FXMLElement);
        if (EncryptedElement == null)
          throw new EElSAMLError("Encryption error");
          
        FXMLElement = EncryptedElement;
        FDecrypted = false;
      }
    }

    public void Decrypt()
    {
      // When the content is already plaintext, or no encryption handler is set, this does nothing;
      // a failed decryption throws with the handler's DecryptionResult.
      if (!FDecrypted && (FHandler != null) && FHandler is TElSAMLEncryptionHandler)
      {
        TElSAMLEncryptionHandler EncryptionHandler = FHandler as TElSAMLEncryptionHandler;
        TElXMLDOMElement DecryptedElement;
        if (!EncryptionHandler.Unprotect(FXMLElement.OwnerDocument, FXMLElement, out DecryptedElement))
          throw new EElSAMLError(String.Format("Decryption error {0}", EncryptionHandler.DecryptionResult));

        FXMLElement = DecryptedElement;
        FDecrypted = true;
      }
    }
    
    public String ElementName
    {
      get
      {
        return FElementName;
      }
      set
      {
        FElementName = value;
      }
    }
    
    public bool Decrypted
    {
      get
      {
        return FDecrypted;
      }
      set
      {
        FDecrypted = value;
      }
    }
  }

}
