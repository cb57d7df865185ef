using SBUtils;
using System;

namespace SBXMLEnc
{

    public class TElXMLEncryptedData : TElXMLEncryptedType
    {
        protected internal TElXMLEncryptedKey FEncryptedKey;

        protected internal string FEncryptionPrefix;
        protected internal string FSignaturePrefix;

        protected internal TElXMLEncryptedKey GetEncryptedKey()
        {
            // The key is created lazily so that IsEmpty and SaveToXML can treat a null field as
            // "no key".
            if (FEncryptedKey == null)
            {
                FEncryptedKey = new TElXMLEncryptedKey();
                FEncryptedKey.CryptoProviderManager = FCryptoProviderManager;
            }
            return FEncryptedKey;
        }
       
        #region public

        public TElXMLEncryptedData() : base()
        {
            FName = "EncryptedData";
            // Holds several prefixes separated by spaces; "#default" binds the namespace with no
            // prefix.
            FEncryptionPrefix = "#default xenc";
            FSignaturePrefix = "ds";
            FEncryptedKey = null;
        }

        public override void Destroy()
        {
            SBUtils.__Global.FreeAndNil(ref FEncryptedKey);
            SBUtils.__Global.ReleaseString(ref FEncryptionPrefix);
            SBUtils.__Global.ReleaseString(ref FSignaturePrefix);
            base.Destroy();
        }

        public override void Clear()
        {
            // The base state is reset and the key dropped; the prefixes are kept.
            base.Clear();
            SBUtils.__Global.FreeAndNil(ref FEncryptedKey);
        }

        public override bool IsEmpty()
        {
            // A key that was created but has nothing loaded still counts as empty.
            return base.IsEmpty() && (FEncryptedKey == null || FEncryptedKey.IsEmpty());
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement element)
        {
            base.LoadFromXML(element);
            // KeyInfo entries are filled by the base load; only those wrapping a raw DOM node are
            // searched for a key.
            if (FKeyInfo != null)
            {
                for (int i = FKeyInfo.Count - 1; i >= 0; i--)
                {
                    if (FKeyInfo[i] as SBXMLSec.TElXMLKeyInfoNode != null)
                    {
                        SBXMLCore.TElXMLDOMNode node = (FKeyInfo[i] as SBXMLSec.TElXMLKeyInfoNode).Value;
                        // An EncryptedKey element of the encryption namespace, under any prefix
                        // (SaveToXML writes it in the default namespace), is taken from KeyInfo.
                        if (node.NodeType == SBXMLDefs.__Global.xetElement && node.LocalName == "EncryptedKey" &&
                            node.NamespaceURI == SBXMLDefs.__Global.XML_ENC_NAMESPACE)
                        {
                            // Going through the property creates the key object with the current
                            // crypto provider manager before loading.
                            EncryptedKey.LoadFromXML(node as SBXMLCore.TElXMLDOMElement);
                            // Removing the entry keeps the key from being written twice, because
                            // SaveToXML appends the EncryptedKey into KeyInfo again.
                            FKeyInfo.Delete(i);
                            // Only the last matching entry is taken; the loop runs backwards so
                            // deleting at i leaves the unvisited indexes unchanged.
                            break;
                        }
                    }
                }
            }
            // The property getter creates the key on first access, so a null field here means no
            // key was found inside KeyInfo.
            if (FEncryptedKey == null)
            {
                SBXMLCore.TElXMLDOMElement enkElement = SBXMLSec.__Global.FindChildElementEnc(element, "EncryptedKey");
                if (enkElement != null)
                    EncryptedKey.LoadFromXML(enkElement);
            }
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument document, SBXMLCore.TElXMLCustomFormatter formatter)
        {
            SBXMLCore.TElXMLDOMElement result = base.SaveToXML(document, formatter);
            SBXMLUtils.__Global.AddPrefixes(result, FEncryptionPrefix, SBXMLDefs.__Global.XML_ENC_NAMESPACE);
            SBXMLUtils.__Global.AddPrefixes(result, FSignaturePrefix, SBXMLDefs.__Global.XML_DSIG_NAMESPACE);
            if (FEncryptedKey != null)
            {
                try
                {
                    // The base save may already have written KeyInfo; the key is nested inside
                    // that element rather than in a second one.
                    SBXMLCore.TElXMLDOMElement keyInfoElement = SBXMLSec.__Global.FindChildElementSig(result, "KeyInfo");
                    if (keyInfoElement == null)
                    {
                        // When KeyInfo is missing it is placed before CipherData, or appended when
                        // there is no CipherData.
                        SBXMLCore.TElXMLDOMElement cipherElement = SBXMLSec.__Global.FindChildElementEnc(result, "CipherData");
                        if (cipherElement != null)
                        {
                            if (formatter != null)
                            {
                                formatter.InsertBefore(result, cipherElement, KeyInfo, document);
                                // The formatter inserts without returning the element, so it is
                                // looked up again.
                                keyInfoElement = SBXMLSec.__Global.FindChildElementSig(result, "KeyInfo");
                            }
                            else
                            {
                                keyInfoElement = KeyInfo.SaveToXML(document);
                                result.InsertBefore(keyInfoElement, cipherElement);
                            }
                        }
                        else
                        {
                            if (formatter != null)
                            {
                                formatter.AppendElement(result, KeyInfo, document);
                                keyInfoElement = SBXMLSec.__Global.FindChildElementSig(result, "KeyInfo");
                            }
                            else
                            {
                                keyInfoElement = KeyInfo.SaveToXML(document);
                                result.AppendChild(keyInfoElement);
                            }
                        }
                    }
                    if (formatter != null)
                    {
                        // Pushing the parent keeps the formatter's nesting state in step while
                        // appending inside KeyInfo.
                        formatter.Push(result);
                        formatter.AppendElement(keyInfoElement, FEncryptedKey, document);
                        formatter.Pop();
                    }
                    else
                        keyInfoElement.AppendChild(FEncryptedKey.SaveToXML(document));
                }
                catch (Exception)
                {
                    // On any failure the partly built element is released and not returned, and
                    // the exception is rethrown.
                    SBUtils.__Global.FreeAndNil(ref result);
                    throw;
                }
            }
            return result;
        }
        #endregion

        #region Properties

        /// <summary>
        /// [Defaulted property] Specifies the prefix or prefixes currently attached to the encryption namespace URI.  
        /// </summary>
        /// <value>Specifies the prefix or prefixes currently attached to the encryption namespace URI.  </value>
        /// <remarks>
        /// The prefixes are to be placed before the URI. 
        /// If no prefix is to be used, the string is "#default". 
        /// </remarks>
        public string EncryptionPrefix
        {
            get
            {
                return FEncryptionPrefix;
            }
            set
            {
                FEncryptionPrefix = value;
            }
        }

      
        /// <summary>
        /// [Defaulted property] Specifies the prefix or prefixes currently attached to the signature namespace URI.  
        /// </summary>
        /// <value>Specifies the prefix or prefixes currently attached to the signature namespace URI.  </value>
        /// <remarks>
        /// The prefixes are to be placed before the URI. 
        /// If no prefix is to be used, the string is "#default". 
        /// </remarks>
        public string SignaturePrefix
        {
            get
            {
                return FSignaturePrefix;
            }
            set
            {
                FSignaturePrefix = value;
            }
        }

        /// <summary>
        /// [Defaulted property] Indicates an encrypted key. 
        /// </summary>
        /// <value>Indicates an encrypted key. </value>
        /// <remarks>
        /// On saving, the tag created is saved inside KeyInfo.
        /// </remarks>
        public TElXMLEncryptedKey EncryptedKey
        {
            get
            {
                return GetEncryptedKey();
            }

            set
            {
                // Assigning null removes the key from the output, but the next read of
                // EncryptedKey creates an empty one again.
                FEncryptedKey = value;
            }
        }


        #endregion

    };
}
