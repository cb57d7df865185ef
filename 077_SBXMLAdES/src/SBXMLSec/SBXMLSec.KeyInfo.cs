/*
 * Models an XML-DSig KeyInfo element as an ordered list of key info items that can be read from
 * and written back to a DOM element. LoadFromXML empties the object and checks the element. It
 * then walks the element's children and picks an item class for each by namespace and local name,
 * loading it and appending it. SaveToXML writes the Id, then KeyName, then every item in list
 * order. SetKeyData replaces the contents with one key data item. For X.509 and PGP data with
 * IncludeKeyValue set, it first appends a key value item derived from the certificate or PGP
 * public key.
 */
using System;
using SBXMLCore;
using SBXMLDefs;

namespace SBXMLSec
{
    /// <summary>
    /// Derives from __Global and adds only an empty constructor.
    /// </summary>
    public class Unit : __Global
    {
        public Unit()
        {
        }
    }

    /* TElXMLKeyInfo */

    public class TElXMLKeyInfo : TElXMLCustomElement
    {
        /// <summary>
        /// FName, FNamespaceURI and FPrefix name the element: LoadFromXML checks against them and
        /// SaveToXML creates the element from FNamespaceURI and FName.
        /// </summary>
        protected internal string FName;
        protected internal string FNamespaceURI;
        protected internal string FPrefix;
        /// <summary>
        /// Kept as a plain string rather than an item; an empty value means SaveToXML writes no
        /// KeyName child.
        /// </summary>
        protected internal string FKeyName;
        protected internal string FID;
        /// <summary>
        /// The item last passed to SetKeyData; it is also in FItems, but ClearItems and Destroy
        /// never free it.
        /// </summary>
        protected internal TElXMLKeyInfoData FKeyData;
        /// <summary>
        /// List order is the order in which SaveToXML writes the items.
        /// </summary>
        protected internal System.Collections.ArrayList FItems;
        /// <summary>
        /// Handed to each crypto-aware item that LoadFromXML and SetKeyData create, so it must be
        /// set before those calls to take effect.
        /// </summary>
        protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

        /// <summary>
        /// Frees every item except the one that is FKeyData, nulls each slot, then empties the
        /// list.
        /// </summary>
        protected internal void ClearItems()
        {
            int i;

            int stop = FItems.Count - 1;
            for (i = 0; i <= stop; i++)
            {
                // A reference comparison, so only the exact object held as key data is spared.
                if ((TElXMLKeyInfoItem)(FItems[i]) != FKeyData)
                    ((TElXMLKeyInfoItem)(FItems[i])).Free();
                FItems[i] = null;
            }
            FItems.Clear();
        }

        protected internal int GetCount()
        {
            return FItems.Count;
        }

        /// <summary>
        /// Valid indexes are 0 to Count - 1; with three items, index 3 or -1 throws EElXMLError.
        /// </summary>
        protected internal TElXMLKeyInfoItem GetItems(int Index)
        {
            TElXMLKeyInfoItem Result;
            if ((Index >= 0) && (Index < this.Count))
                Result = (TElXMLKeyInfoItem)FItems[Index];
            else
                throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
            return Result;
        }

        /// <summary>
        /// Defaults to the dsig KeyInfo element with the "ds" prefix, an empty list and empty
        /// KeyName and Id.
        /// </summary>
        public TElXMLKeyInfo() : base()
        {
            FName = "KeyInfo";
            FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
            FPrefix = "ds";
            FItems = new System.Collections.ArrayList();
            FKeyName = SBXMLDefs.__Global.EmptyXMLString;
            FID = SBXMLDefs.__Global.EmptyXMLString;
            FCryptoProviderManager = null;
            FKeyData = null;
        }

        public TElXMLKeyInfo(String AKeyName): this()
        {
            FKeyName = AKeyName;
        }

        /// <summary>
        /// Items are freed before the list that holds them; FKeyData is only dropped, not freed.
        /// </summary>
        public override void Destroy()
        {
            ClearItems();
            // FreeAndNil takes a ref object, so the list goes through an object local and the
            // result is written back to FItems.
            object Items = FItems;
            SBUtils.__Global.FreeAndNil(ref Items);
            FItems = (System.Collections.ArrayList)Items;
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FNamespaceURI);
            SBUtils.__Global.ReleaseString(ref FPrefix);
            SBUtils.__Global.ReleaseString(ref FKeyName);
            SBUtils.__Global.ReleaseString(ref FID);
            FKeyData = null;
            base.Destroy();
        }

        /// <summary>
        /// Null items are ignored and return -1; otherwise ArrayList.Add appends and returns the
        /// new index.
        /// </summary>
        public int Add(TElXMLKeyInfoItem Item)
        {
            int Result;
            if (Item != null)
                Result = FItems.Add(Item);
            else
                Result = -1;
            return Result;
        }

        /// <summary>
        /// Null items are ignored silently. The index goes straight to ArrayList.Insert, which
        /// throws ArgumentOutOfRangeException outside 0 to Count.
        /// </summary>
        public void Insert(int Index, TElXMLKeyInfoItem Item)
        {
            if (Item != null)
            {
                FItems.Insert(Index, Item);
            }
        }

        /// <summary>
        /// The item is freed before it is removed, so a reference the caller still holds must not
        /// be used afterwards.
        /// </summary>
        public void Delete(int Index)
        {
            TElXMLKeyInfoItem ChildElement;
            if ((Index >= 0) && (Index < Count))
            {
                ChildElement = (TElXMLKeyInfoItem)FItems[Index];
                ChildElement.Free();
                FItems.RemoveAt(Index);
            }
            else
                throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
        }

        /// <summary>
        /// Swaps two slots without freeing anything. Index1 is checked first, so when both indexes
        /// are bad the error reports Index1.
        /// </summary>
        public void Exchange(int Index1, int Index2)
        {
            TElXMLKeyInfoItem ChildElement;

            // Equal indexes return before any range check, so Exchange(5, 5) on an empty list does
            // not throw.
            if (Index1 == Index2)
                return;
            if ((Index1 >= 0) && (Index1 < Count))
                if ((Index2 >= 0) && (Index2 < Count))
                {
                    ChildElement = (TElXMLKeyInfoItem)FItems[Index1];
                    FItems[Index1] = FItems[Index2];
                    FItems[Index2] = ChildElement;
                }
                else
                    throw new EElXMLError(724995, "Index out of bounds ({0}).", Index2);
            else
                throw new EElXMLError(724995, "Index out of bounds ({0}).", Index1);
        }

        /// <summary>
        /// FKeyData is nulled only after ClearItems, because ClearItems needs it to skip freeing
        /// the key data item.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            ClearItems();
            FKeyData = null;
            FKeyName = SBXMLDefs.__Global.EmptyXMLString;
            FID = SBXMLDefs.__Global.EmptyXMLString;
        }

        /// <summary>
        /// True only when KeyName and Id are null or empty, the list has no items and no key data
        /// is set.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(FKeyName) && string.IsNullOrEmpty(FID)
              && (FItems.Count == 0) && (FKeyData == null);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMNode ChildNode, ChildNode2;
            TElXMLKeyInfoItem KeyInfoItem;

            // Clear runs before the null check, so even a call that throws leaves the object
            // emptied.
            Clear();

            if (Element == null)
                throw new EElXMLError(725003, "No XML element available.");
            // The element passes when its local name equals FName and either its namespace or its
            // prefix matches; for example, ds:KeyInfo under another namespace URI is accepted.
            if ((Element.LocalName != FName) || ((Element.NamespaceURI != FNamespaceURI)
              && (Element.Prefix != FPrefix)))
                throw new EElXMLError(725009, "Invalid XML element.");

            FXMLElement = Element;
            FID = Element.get_AttribStrings("Id");

            ChildNode = Element.FirstChild;
            while (ChildNode != null)
            {
                KeyInfoItem = null;
                // Children count as dsig elements by namespace URI or by the "ds" prefix alone.
                if ((ChildNode.NodeType == TXMLNodeType.ntElement) &&
                  ((ChildNode.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (ChildNode.Prefix == "ds")))
                {
                    // KeyName sets a field instead of an item, so KeyInfoItem stays null and
                    // nothing is added for it.
                    if (ChildNode.LocalName == "KeyName")
                        FKeyName = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ChildNode as TElXMLDOMElement);
                    else if (ChildNode.LocalName == "KeyValue")
                    {
                        // The item class comes from a child element's local name, but the item is
                        // later loaded from the KeyValue element itself. If no child matches,
                        // KeyInfoItem stays null and KeyValue adds nothing.
                        ChildNode2 = ChildNode.FirstChild;
                        while (ChildNode2 != null)
                        {
                            if (ChildNode2.NodeType == TXMLNodeType.ntElement)
                            {
                                if (ChildNode2.LocalName == "RSAKeyValue")
                                    KeyInfoItem = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
                                else if (ChildNode2.LocalName == "DSAKeyValue")
                                    KeyInfoItem = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
                                else if (ChildNode2.LocalName == "GOSTKeyValue")
                                    KeyInfoItem = new TElXMLKeyInfoGOST2001Data(true, FCryptoProviderManager, null);
                                else if (ChildNode2.LocalName == "ECKeyValue" || ChildNode2.LocalName == "ECDSAKeyValue")
                                    KeyInfoItem = new TElXMLKeyInfoECData(true, FCryptoProviderManager, null);
                                else if (ChildNode2.LocalName == "DHKeyValue")
                                    KeyInfoItem = new TElXMLKeyInfoDHData(true, FCryptoProviderManager, null);
                            }
                            ChildNode2 = ChildNode2.NextSibling;
                        }
                    }
                    else if (ChildNode.LocalName == "X509Data")
                    {
                        KeyInfoItem = new TElXMLKeyInfoX509Data(true, FCryptoProviderManager, null);
                    }
                    else if (ChildNode.LocalName == "PGPData")
                    {
                        KeyInfoItem = new TElXMLKeyInfoPGPData(true, FCryptoProviderManager, null);
                    }
                    else if (ChildNode.LocalName == "RetrievalMethod")
                    {
                        KeyInfoItem = new TElXMLKeyInfoRetrievalMethod();
                    }
                    else
                    {
                        // Other dsig elements are kept as generic nodes so they survive a save.
                        KeyInfoItem = new TElXMLKeyInfoNode(false);
                    }
                }
                else if (ChildNode.NodeType == TXMLNodeType.ntElement &&
                  (ChildNode.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#" || ChildNode.Prefix == "xenc"))
                {
                    // AgreementMethod has a parameterless constructor, so the provider manager is
                    // assigned through the property instead.
                    if (ChildNode.LocalName == "AgreementMethod")
                    {
                        KeyInfoItem = new TElXMLKeyInfoAgreementMethod();
                        ((TElXMLKeyInfoAgreementMethod)KeyInfoItem).CryptoProviderManager = FCryptoProviderManager;
                    }
                    else
                    {
                        KeyInfoItem = new TElXMLKeyInfoNode(false);
                    }
                }
                else if (ChildNode.NodeType == TXMLNodeType.ntElement &&
                  (ChildNode.NamespaceURI == "http://www.w3.org/2009/xmlenc11#" || ChildNode.Prefix == "xenc11"))
                {
                    // Under the xenc11 namespace, only DerivedKey gets a dedicated item class.
                    if (ChildNode.LocalName == "DerivedKey")
                    {
                        KeyInfoItem = new TElXMLKeyInfoDerivedKeyData(true, FCryptoProviderManager, null);
                    }
                    else
                    {
                        KeyInfoItem = new TElXMLKeyInfoNode(false);
                    }
                }
                else
                {
                    // Every remaining child lands here, including non-element nodes such as
                    // whitespace text, so they are kept as items and written back by SaveToXML.
                    KeyInfoItem = new TElXMLKeyInfoNode(false);
                }

                // Null only for KeyName, or for a KeyValue with no recognised child.
                if (KeyInfoItem != null)
                {
                    try
                    {
                        KeyInfoItem.LoadFromXML(ChildNode);
                    }
                    catch (Exception)
                    {
                        // The item that failed to load is freed and the exception is rethrown.
                        // Items added for earlier children, and the KeyName and Id already read,
                        // stay in place.
                        object FailedItem = KeyInfoItem;
                        SBUtils.__Global.FreeAndNil(ref FailedItem);
                        KeyInfoItem = (TElXMLKeyInfoItem)FailedItem;
                        throw;
                    }

                    // Added only after a successful load, so a failed item never enters the list.
                    this.Add(KeyInfoItem);
                }

                ChildNode = ChildNode.NextSibling;
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement Result;
            TElXMLDOMElement KeyNameNode;
            TElXMLDOMNode KeyDataNode;
            int i;

            Result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Result;
            try
            {
                // Id and KeyName are written only when non-empty, so a cleared object saves as a
                // bare KeyInfo element plus its items.
                if (!string.IsNullOrEmpty(FID))
                    Result.set_AttribStrings("Id", FID);
                if (!string.IsNullOrEmpty(FKeyName))
                {
                    // KeyName is always created in the dsig namespace, whatever FNamespaceURI
                    // holds.
                    KeyNameNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyName");
                    // With a formatter, the formatter appends the text and child. Without one, the
                    // text is added directly and the child appended.
                    if (Formatter != null)
                        Formatter.AppendElementWithText(Result, KeyNameNode, FKeyName, 0);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(FKeyName, KeyNameNode);
                        Result.AppendChild(KeyNameNode);
                    }   
                }

                int stop = FItems.Count - 1;
                for (i = 0; i <= stop; i++)
                {
                    // Push and Pop bracket each item's save, so the formatter sees Result as the
                    // parent while the item builds its nodes.
                    if (Formatter != null)
                        Formatter.Push(Result);
                    KeyDataNode = ((TElXMLKeyInfoItem)(FItems[i])).SaveToXML(Document, Formatter);
                    if (Formatter != null)
                        Formatter.Pop();
                    // Items that return null are skipped. Non-element nodes, or any node when
                    // there is no formatter, are appended directly.
                    if (KeyDataNode != null)
                    {
                        if ((Formatter != null) && (KeyDataNode is TElXMLDOMElement))
                            Formatter.AppendElement(Result, KeyDataNode as TElXMLDOMElement);
                        else
                            Result.AppendChild(KeyDataNode);
                    }
                }
            }
            catch (Exception)
            {
                // The partly built element is freed before the exception is rethrown.
                object FailedResult = Result;
                SBUtils.__Global.FreeAndNil(ref FailedResult);
                Result = (TElXMLDOMElement)FailedResult;
                throw;
            }
            return Result;
        }

        /// <summary>
        /// Only X.509 items contribute. Their single certificate is added unless IndexOf already
        /// finds it, and their whole certificate storage is exported into Storage.
        /// </summary>
        public void ExtractAllCertificates(SBCustomCertStorage.TElCustomCertStorage Storage)
        {
            TElXMLKeyInfoX509Data X509KeyInfo;
            int i;

            int stop = FItems.Count - 1;
            for (i = 0; i <= stop; i++)
            {
                if (((TElXMLKeyInfoItem)(FItems[i])) is TElXMLKeyInfoX509Data)
                {
                    X509KeyInfo = FItems[i] as TElXMLKeyInfoX509Data;
                    if (X509KeyInfo.Certificate != null && Storage.IndexOf(X509KeyInfo.Certificate) < 0)
                        Storage.Add(X509KeyInfo.Certificate, true);
                    if (X509KeyInfo.CertStorage != null)
                        X509KeyInfo.CertStorage.ExportTo(Storage);
                }
            }
        }

        /// <summary>
        /// The public overload always passes false for Checked.
        /// </summary>
        public void SetKeyData(TElXMLKeyInfoData KeyData)
        {
            SetKeyData(KeyData, false);
        }

        /// <summary>SetKeyData; Checked: the certificate is copied past Clone's licence check (a signer's path after its own check).</summary>
        internal void SetKeyData(TElXMLKeyInfoData KeyData, bool Checked)
        {
            // Clear drops previous items, KeyName and Id. Generated key value items are added
            // before KeyData, so an X.509 item with IncludeKeyValue ends as [key value, X.509
            // data] with Count 2.
            Clear();
            FKeyData = KeyData;
            // RSA and DSA data only need Update; EC data needs no preparation here.
            if (KeyData is TElXMLKeyInfoRSAData)
            {
                (FKeyData as TElXMLKeyInfoRSAData).Update();
            }
            else if (KeyData is TElXMLKeyInfoDSAData)
            {
                (FKeyData as TElXMLKeyInfoDSAData).Update();
            }
            else if (KeyData is TElXMLKeyInfoECData)
            {
                //nothing
            }
            else if (KeyData is TElXMLKeyInfoX509Data)
            {
                SBX509.TElX509Certificate Cert;
                SBX509.TElX509Certificate certToConvert;
                TElXMLKeyInfoX509Data X509Data = (FKeyData as TElXMLKeyInfoX509Data);
                X509Data.Update();
                // The certificate comes from Certificate when set. Otherwise, if the storage has
                // certificates, it is the one indexed by the first chain, or the first certificate
                // when there are no chains.
                if (X509Data.Certificate != null)
                {
                    Cert = X509Data.Certificate;
                }
                else if ((X509Data.CertStorage != null) && (X509Data.CertStorage.Count > 0))
                {
                    if (X509Data.CertStorage.ChainCount > 0)
                    {
                        Cert = X509Data.CertStorage.get_Certificates(X509Data.CertStorage.get_Chains(0));
                    }
                    else
                    {
                        Cert = X509Data.CertStorage.get_Certificates(0);
                    }
                }
                else
                {
                    Cert = null;
                }

                // Without IncludeKeyValue, or with no certificate found, only the X.509 data
                // itself is added.
                if (Cert != null && X509Data.IncludeKeyValue)
                {
                    // The key is read from a temporary copy that uses this object's provider
                    // manager; the finally block frees the copy.
                    certToConvert = new SBX509.TElX509Certificate(null);
                    certToConvert.CryptoProviderManager = this.FCryptoProviderManager;
                    try
                    {
                        if (Checked) Cert.CloneChecked(certToConvert, false);
                        else Cert.Clone(certToConvert, false);
                        // PublicKeyAlgorithm selects the key value class. Each branch assigns the
                        // certificate's key material into the new item's material and adds the
                        // item. Values that match no branch add no key value item.
                        if (certToConvert.PublicKeyAlgorithm == 4)
                        {
                            TElXMLKeyInfoDSAData kv = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
                            kv.FDSAKeyMaterial.Assign(certToConvert.KeyMaterial);
                            kv.Update();
                            this.Add(kv);
                            // FGeneratedKeyValue records on the X.509 data which item was
                            // generated for it.
                            X509Data.FGeneratedKeyValue = kv;
                        }
                        else if (certToConvert.PublicKeyAlgorithm == 24 ||
                          certToConvert.PublicKeyAlgorithm == 26)
                        {
                            TElXMLKeyInfoGOST2001Data kv = new TElXMLKeyInfoGOST2001Data(true, FCryptoProviderManager, null);
                            kv.FGOST2001KeyMaterial.Assign(certToConvert.KeyMaterial);
                            kv.Update();
                            this.Add(kv);
                            X509Data.FGeneratedKeyValue = kv;
                        }
                        else if (certToConvert.PublicKeyAlgorithm == 21)
                        {
                            TElXMLKeyInfoECData kv = new TElXMLKeyInfoECData(true, FCryptoProviderManager, null);
                            kv.FECKeyMaterial.Assign(certToConvert.KeyMaterial);
                            this.Add(kv);
                            X509Data.FGeneratedKeyValue = kv;
                        }
                        else if (
                          certToConvert.PublicKeyAlgorithm == 0 ||
                          certToConvert.PublicKeyAlgorithm == 12 ||
                          certToConvert.PublicKeyAlgorithm == 11)
                        {
                            TElXMLKeyInfoRSAData kv = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
                            kv.FRSAKeyMaterial.Assign(certToConvert.KeyMaterial);
                            kv.Update();
                            this.Add(kv);
                            X509Data.FGeneratedKeyValue = kv;
                        }
                    }
                    finally
                    {
                        // Runs even when cloning throws, so the temporary certificate is always
                        // freed.
                        object ClonedCert = certToConvert;
                        SBUtils.__Global.FreeAndNil(ref ClonedCert);
                        certToConvert = (SBX509.TElX509Certificate)ClonedCert;
                    }
                }
            }
            else if (KeyData is TElXMLKeyInfoPGPData)
            {
                (FKeyData as TElXMLKeyInfoPGPData).Update();
                SBPGPKeys.TElPGPCustomPublicKey publicKey;
                // The public key is taken from FPublicKey first, otherwise from a secret key or
                // secret subkey's PublicKey; any other secret key type gives null and no key
                // value.
                if ((KeyData as TElXMLKeyInfoPGPData).FPublicKey != null) // put KeyValue of public key
                    publicKey = (KeyData as TElXMLKeyInfoPGPData).FPublicKey;
                else if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey != null)
                {
                    if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey is SBPGPKeys.TElPGPSecretKey)
                        publicKey = ((KeyData as TElXMLKeyInfoPGPData).FSecretKey as SBPGPKeys.TElPGPSecretKey).PublicKey;
                    else if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey is SBPGPKeys.TElPGPSecretSubkey)
                        publicKey = ((SBPGPKeys.TElPGPCustomSecretKey)(KeyData as TElXMLKeyInfoPGPData).FSecretKey as SBPGPKeys.TElPGPSecretSubkey).PublicKey;
                    else
                        publicKey = null;
                }
                else
                {
                    publicKey = null;
                }
                if (publicKey != null && (KeyData as TElXMLKeyInfoPGPData).IncludeKeyValue)
                {
                    // ExportKeyMaterial returns a material object that this code either hands to a
                    // new item or frees.
                    SBPublicKeyCrypto.TElPublicKeyMaterial keyValue = publicKey.ExportKeyMaterial();
                    if (keyValue is SBPublicKeyCrypto.TElDSAKeyMaterial)
                    {
                        TElXMLKeyInfoDSAData kv = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
                        // The item's default DSA material is freed and replaced by the exported
                        // material, which the item then holds.
                        object OldMaterial = kv.FDSAKeyMaterial;
                        SBUtils.__Global.FreeAndNil(ref OldMaterial);
                        kv.FDSAKeyMaterial = (keyValue as SBPublicKeyCrypto.TElDSAKeyMaterial);
                        kv.Update();
                        this.Add(kv);
                    }
                    else if (keyValue is SBPublicKeyCrypto.TElRSAKeyMaterial)
                    {
                        TElXMLKeyInfoRSAData kv = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
                        object OldMaterial = kv.FRSAKeyMaterial;
                        SBUtils.__Global.FreeAndNil(ref OldMaterial);
                        kv.FRSAKeyMaterial = (keyValue as SBPublicKeyCrypto.TElRSAKeyMaterial);
                        kv.Update();
                        this.Add(kv);
                    }
                    else
                    {
                        // Material that is neither DSA nor RSA gets no item and is freed here.
                        object UnusedMaterial = keyValue;
                        SBUtils.__Global.FreeAndNil(ref UnusedMaterial);
                        keyValue = (SBPublicKeyCrypto.TElPublicKeyMaterial)UnusedMaterial;
                    }
                }
            }
            // KeyData is added last, after any generated key value item.
            this.Add(KeyData);
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }
        /// <summary>
        /// Read-only indexer with the same range check as GetItems; items are changed through Add,
        /// Insert, Delete and Exchange.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public TElXMLKeyInfoItem this[int Index]
        {
            get
            {
                return GetItems(Index);
            }
        }
        /// <summary>
        /// Same result as the indexer, by method call.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public TElXMLKeyInfoItem get_ItemsDefault(int Index)
        {
            return GetItems(Index);
        }
        /// <summary>
        /// Read when LoadFromXML and SetKeyData create items, so set it before calling them.
        /// </summary>
        public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
        {
            get
            {
                return FCryptoProviderManager;
            }
            set
            {
                FCryptoProviderManager = value;
            }
        }
        /// <summary>
        /// Null or empty means SaveToXML writes no KeyName element.
        /// </summary>
        public string KeyName
        {
            get
            {
                return FKeyName;
            }
            set
            {
                FKeyName = value;
            }
        }
        /// <summary>
        /// Null or empty means SaveToXML writes no Id attribute.
        /// </summary>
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
    } /* TElXMLKeyInfo */

    /* TElXMLAlgorithmParameters */

    public abstract class TElXMLAlgorithmParameters : TElXMLCustomElement
    {
        /// <summary>
        /// Subclasses return a new parameters object of their own type.
        /// </summary>
        public abstract TElXMLAlgorithmParameters Clone();

        /// <summary>
        /// Subclasses convert their XML parameters into crypto provider parameters.
        /// </summary>
        public abstract SBCryptoProv.TElCPParameters GetCryptoProviderParameters();
    } /* TElXMLAlgorithmParameters */

}
