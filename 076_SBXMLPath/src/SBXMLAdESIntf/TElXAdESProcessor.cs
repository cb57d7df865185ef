/*
 * Adds unsigned qualifying properties (timestamps and countersignatures) to an existing signature,
 * which is held both as DOM elements and as parsed property objects. Subclasses implement the four
 * public timestamp methods. The shared helper AddUnsignedPropertiesTimestamp gathers the elements
 * to cover through GetUnsignedObjectsForTimestamping, builds a timestamp object in the shape
 * chosen by FXAdESVersion, inserts it under the UnsignedSignatureProperties element and reparses
 * that element. AddCounterSignature follows the same create-if-missing, insert and reparse path
 * for a nested signature. Every edit goes through an optional formatter or, when it is null,
 * straight into the DOM.
 */
namespace SBXMLAdESIntf
{
	using System;
	using System.Runtime.InteropServices;
	using SBUtils;
	using SBXMLCore;
	using SBCustomCertStorage;
	using SBXMLAdES;
	using SBCryptoProv;
	using System.Collections;
	using SBXMLSec;
	using SBXMLSig;
	using SBTSPClient;
	using System.ComponentModel;
	using SBXMLDefs;

    /// <summary>
    /// Derived classes must fill the signature elements, references and qualifying properties
    /// before any Add method runs. Every Add method dereferences FQualifyingProperties and its
    /// XMLElement without a null check.
    /// </summary>
    [ToolboxItem(false)]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public abstract class TElXAdESProcessor : TSBComponentBase
    {
        protected int FIncluded;
        protected TElXMLSignaturePolicyId FPolicyId;
        protected TElXMLSignatureProductionPlace FProductionPlace;
        protected TElXMLSignerRole FSignerRole;
        protected System.DateTime FSigningTime;
        protected TElCustomCertStorage FSigningCertificates;
        /// <summary>
        /// Its XMLElement must already belong to a document, because that OwnerDocument creates
        /// every node added here.
        /// </summary>
        protected TElXMLQualifyingProperties FQualifyingProperties;
        protected TElXMLQualifyingPropertiesReferenceList FQualifyingPropertiesReferences;
        protected Int16 FXAdESForm;
        /// <summary>
        /// Chooses the timestamp shape in AddUnsignedPropertiesTimestamp (1, 2 or 3; any other
        /// value adds no timestamp). It also decides which optional property groups
        /// GetUnsignedObjectsForTimestamping covers.
        /// </summary>
        protected Int16 FXAdESVersion;

        /// <summary>
        /// SignedInfo and SignatureValue always lead an archive timestamp's input. KeyInfo follows
        /// them only when it is set and the version is not 1. The parent of SignatureValue is the
        /// search scope for countersignature references.
        /// </summary>
        protected TElXMLDOMElement FSignedInfoElement;
        protected TElXMLDOMElement FSignatureValueElement;
        protected TElXMLDOMElement FKeyInfoElement;
        /// <summary>
        /// Signature references; only archive timestamps (ID 7) cover them, in the form each
        /// version requires.
        /// </summary>
        protected TElXMLReferenceList FReferences;

        protected TElCustomCryptoProviderManager FCryptoProviderManager;

        /// <summary>
        /// Handed to every timestamp object created here; the setter goes through
        /// SetCryptoProviderManager.
        /// </summary>
        public TElCustomCryptoProviderManager CryptoProviderManager
        {
            get
            {
                return FCryptoProviderManager;
            }
            set
            {
                SetCryptoProviderManager(value);
            }
        }

		/// <summary>
		/// The formatter-less overloads further down forward null for Formatter to these methods.
		/// </summary>
		public abstract int AddSignatureTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);

        public abstract int AddRefsOnlyTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);

        public abstract int AddSigAndRefsTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);

        public abstract int AddArchiveTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);

        /// <summary>
        /// Collects the unsigned-property elements a timestamp must cover and returns them in
        /// document order, prefixed by elements of the signature itself. TimestampID acts as a bit
        /// mask. Bit 1 adds SignatureValue, plus earlier signature timestamps when other bits are
        /// also set. Bit 2 adds certificate and revocation references. Bit 4 adds values,
        /// countersignatures and earlier timestamps. ID 7 instead prepends SignedInfo and related
        /// elements. Only elements whose RelativeIndex is below that of Timestamp are taken, so a
        /// timestamp never covers itself or anything after it.
        /// </summary>
        protected TElXMLNodeSet GetUnsignedObjectsForTimestamping(TElXMLUnsignedSignatureProperties UnsignedSigProp, TElXMLGenericTimestamp Timestamp, int TimestampID)
        {
            int i;
            TElXMLDOMElement xmle;
            int Index;
            
            // With no timestamp, Int32.MaxValue lets every element pass the strict less-than tests
            // below.
            if ((Timestamp != null) && (Timestamp.XMLElement != null))
                Index = Timestamp.XMLElement.RelativeIndex;
            else
                Index = Int32.MaxValue;

            ArrayList Objs = new ArrayList();
            try
            {
				int stop;
                // The > 1 test keeps a plain signature timestamp (ID 1) from covering other
                // signature timestamps, while IDs 3 and 7 include them.
                if (((TimestampID & 0x01) > 0) && (TimestampID > 1))
                {
                    for (i = 0, stop = UnsignedSigProp.SignatureTimestamps.Count - 1; i <= stop; i++)
                    {
                        xmle = UnsignedSigProp.SignatureTimestamps[i].XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }
                }

                // Certificate and revocation references are covered by IDs 2, 3 and 7.
                if ((TimestampID & 0x02) > 0)
                {
                    xmle = UnsignedSigProp.CompleteCertificateRefs.XMLElement;
                    if ((xmle != null) && (xmle.RelativeIndex < Index))
                        Objs.Add(xmle);

                    xmle = UnsignedSigProp.CompleteRevocationRefs.XMLElement;
                    if ((xmle != null) && (xmle.RelativeIndex < Index))
                        Objs.Add(xmle);

                    // Attribute certificate and attribute revocation references are skipped only
                    // when FXAdESVersion is 1.
                    if (FXAdESVersion != 1)
                    {
                        xmle = UnsignedSigProp.AttributeCertificateRefs.XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);

                        xmle = UnsignedSigProp.AttributeRevocationRefs.XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }
                }

                // Of the IDs mapped in AddUnsignedPropertiesTimestamp, only 7 has this bit. It
                // covers countersignatures, earlier SigAndRefs, RefsOnly and archive timestamps,
                // and the certificate and revocation values.
                if ((TimestampID & 0x04) > 0)
                {
					int stop1;
					int stop2;
					int stop3;
					int stop4;

                    for (i = 0, stop1 = UnsignedSigProp.CounterSignatures.Count - 1; i <= stop1; i++)
                    {
                        xmle = UnsignedSigProp.CounterSignatures[i].XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }

                    for (i = 0, stop2 = UnsignedSigProp.SigAndRefsTimestamps.Count - 1; i <= stop2; i++)
                    {
                        xmle = UnsignedSigProp.SigAndRefsTimestamps[i].XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }
                    
                    for (i = 0, stop3 = UnsignedSigProp.RefsOnlyTimestamps.Count - 1; i <= stop3; i++)
                    {
                        xmle = UnsignedSigProp.RefsOnlyTimestamps[i].XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }

                    xmle = UnsignedSigProp.CertificateValues.XMLElement;
                    if ((xmle != null) && (xmle.RelativeIndex < Index))
                        Objs.Add(xmle);

                    xmle = UnsignedSigProp.RevocationValues.XMLElement;
                    if ((xmle != null) && (xmle.RelativeIndex < Index))
                        Objs.Add(xmle);

                    // These two value elements are covered only when FXAdESVersion is 3.
                    if (FXAdESVersion == 3)
                    {
                        xmle = UnsignedSigProp.AttrAuthoritiesCertValues.XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);

                        xmle = UnsignedSigProp.AttributeRevocationValues.XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }

                    for (i = 0, stop4 = UnsignedSigProp.ArchiveTimestamps.Count - 1; i <= stop4; i++)
                    {
                        xmle = UnsignedSigProp.ArchiveTimestamps[i].XMLElement;
                        if ((xmle != null) && (xmle.RelativeIndex < Index))
                            Objs.Add(xmle);
                    }
                }

                // Groups were gathered by kind, so sorting by RelativeIndex restores document
                // order. For ID 3, certificate refs at index 4 come before a signature timestamp
                // at index 5.
                Objs.Sort(new TXMLElementSortByRelativeIndex());
            
                TElXMLNodeSet result = new TElXMLNodeSet(false);
				int stop5;
                for (i = 0, stop5 = Objs.Count - 1; i <= stop5; i++)
                {
                    result.Add(Objs[i] as TElXMLDOMElement);
                }
            
                // Archive prefix: for version 1, each Insert at position 1 shifts earlier inserts
                // right. This gives SignedInfo, SignedSignatureProperties,
                // SignedDataObjectProperties, SignatureValue, then the sorted elements. Other
                // versions give SignedInfo, SignatureValue, then KeyInfo if present.
                if (TimestampID == 7)
                {
                    result.Insert(0, FSignedInfoElement);
                    if (FXAdESVersion == 1)
                    {
                        result.Insert(1, FSignatureValueElement);

                        if (FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement != null)
                            result.Insert(1, FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement);
                        if (FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement != null)
                            result.Insert(1, FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement);
                    }
                    else
                    {
                        result.Insert(1, FSignatureValueElement);
                        if (FKeyInfoElement != null)
                            result.Insert(2, FKeyInfoElement);
                    }
                }
                else if ((TimestampID & 1) > 0)
                    result.Insert(0, FSignatureValueElement);

                // Example: ID 1 yields just SignatureValue, and ID 2 yields only the reference
                // elements, with nothing prepended.
                return result;
			}
            finally
            {
                // The temporary list is released on both return and exception; the returned node
                // set still holds the elements.
                Object stub = Objs; SBUtils.__Global.FreeAndNil(ref stub); Objs = stub as ArrayList;
            }
        }

        /// <summary>
        /// Requests one timestamp of the kind named by TimestampID (1, 2, 3 or 7) over the elements
        /// chosen by GetUnsignedObjectsForTimestamping, and places it in
        /// UnsignedSignatureProperties. Returns the error code of the timestamp call. It returns 0
        /// on success, and also when FXAdESVersion matches no case.
        /// </summary>
        protected int AddUnsignedPropertiesTimestamp(TElCustomTSPClient ATSPClient, int TimestampID, TElXMLCustomFormatter Formatter)
        {
            TElXMLTimestamp t1 = null;
            TElXMLTimestamp_v1_2_2 t2 = null;
            TElXMLGenericTimestamp t3 = null;
            TElXMLHashDataInfo Ref;
            TElXMLInclude Inc;
            
            // Objects are gathered before any container is created, with a null timestamp so every
            // existing element qualifies.
            TElXMLNodeSet Objs = GetUnsignedObjectsForTimestamping(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, null, TimestampID);

            string TST = "";
            // Element name given to the new timestamp; any other ID leaves it empty.
            switch (TimestampID)
            {
                case 1: TST = "SignatureTimeStamp"; break;
                case 2: TST = "RefsOnlyTimeStamp"; break;
                case 3: TST = "SigAndRefsTimeStamp"; break;
                case 7: TST = "ArchiveTimeStamp"; break;
            }

            // All new nodes are created by the document that owns the qualifying properties.
            TElXMLDOMDocument Owner = FQualifyingProperties.XMLElement.OwnerDocument;
            // Creates the UnsignedProperties element and then the UnsignedSignatureProperties
            // element when missing, parent first, because the timestamp goes under the inner one.
            // With a formatter, Push is called on the parent after each append.
            if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement == null)
            {

                if (FQualifyingProperties.UnsignedProperties.XMLElement == null)
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(FQualifyingProperties.XMLElement, FQualifyingProperties.UnsignedProperties, Owner);
                        Formatter.Push(FQualifyingProperties.XMLElement);
                    }
                    else
                        FQualifyingProperties.XMLElement.AppendChild(FQualifyingProperties.UnsignedProperties.SaveToXML(Owner));
                        
                if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement == null)
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.XMLElement, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, Owner);
                        Formatter.Push(FQualifyingProperties.UnsignedProperties.XMLElement);
                    }
                    else
                        FQualifyingProperties.UnsignedProperties.XMLElement.AppendChild(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SaveToXML(Owner));
            }

            int Error = 0;
            object Stub;

            // The three versions build different timestamp objects but end alike. On a nonzero
            // error they free the object and the node set and return before touching the DOM.
            // Otherwise they insert the result, free the object and fall through.
            switch (FXAdESVersion)
            {
                case 1:
                    {
                        t1 = new TElXMLTimestamp(FXAdESVersion, TST);
                        // In this form an archive timestamp carries one HashDataInfo per signature
                        // reference. Each copies the reference's URI, data and node, and clones
                        // its transform chain under this version's XAdES namespace.
                        if (TimestampID == 7)
                        {
                            for (int i = 0, stop1 = FReferences.Count - 1; i <= stop1; i++)
                            {
                                Ref = new TElXMLHashDataInfo(FXAdESVersion);
                                Ref.TransformChain = FReferences.get_ReferenceDefault(i).TransformChain.CloneTransforms(
                                    SBXMLAdES.__Global.GetXAdESNamespaceURI(FXAdESVersion));
                                Ref.URI = FReferences.get_ReferenceDefault(i).URI;
                                Ref.URIData = FReferences.get_ReferenceDefault(i).URIData;
                                Ref.URINode = FReferences.get_ReferenceDefault(i).URINode;
                                t1.HashDataInfos.Add(Ref);
                            }
                        }

                        // Each covered element is referenced as "#" plus its Id. An element
                        // without one gets the decimal string of a random number, written into the
                        // DOM before the request and kept even if the request fails.
                        for (int i = 0, stop1 = Objs.Count - 1; i <= stop1; i++)
                        {
                            Ref = new TElXMLHashDataInfo(FXAdESVersion);
                            TElXMLDOMElement El = Objs[i] as TElXMLDOMElement;
                            if (String.IsNullOrEmpty(El["Id"]))
                                El["Id"] = SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate((uint)Int32.MaxValue));
                            Ref.URI = "#" + El["Id"];
                            Ref.URINode = El;
                            t1.HashDataInfos.Add(Ref);
                        }

                        Error = t1.Timestamp(ATSPClient, FCryptoProviderManager, null);
                        if (Error != 0)
                        {
                            Stub = t1; SBUtils.__Global.FreeAndNil(ref Stub); t1 = Stub as TElXMLTimestamp;
                            Stub = Objs; SBUtils.__Global.FreeAndNil(ref Stub); Objs = Stub as TElXMLNodeSet;
                            return Error;
                        }

                        if (Formatter != null)
                        {
                            // When the last child is a DOM text node, the timestamp goes before it
                            // so trailing whitespace stays at the end; otherwise it is appended.
                            TElXMLDOMNode n = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.LastChild;
                            if (n.NodeType == 3)
                                Formatter.InsertBefore(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, n, t1, Owner);
                            else
                                Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, t1, Owner);
                        }
                        else
                            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.AppendChild(t1.SaveToXML(Owner));
                        // Frees only the property object; the element saved from it stays in the
                        // DOM.
                        Stub = t1; SBUtils.__Global.FreeAndNil(ref Stub); t1 = Stub as TElXMLTimestamp;
                    }
                    break;
                case 2:
                    {
                        t2 = new TElXMLTimestamp_v1_2_2(FXAdESVersion, TST);

                        // This form covers signature references through Include entries flagged as
                        // referenced data, each pointing at "#" plus the reference's ID.
                        if (TimestampID == 7)
                        {
                            for (int i = 0, stop1 = FReferences.Count - 1; i <= stop1; i++)
                            {
                                Inc = new TElXMLInclude(FXAdESVersion);
                                Inc.ReferencedData = true;
                                Inc.URI = "#" + FReferences.get_ReferenceDefault(i).ID;
                                Inc.URIReference = FReferences.get_ReferenceDefault(i);
                                t2.Includes.Add(Inc);
                            }
                        }

                        // Covered elements get Ids exactly as in the version 1 branch.
                        for (int i = 0, stop1 = Objs.Count - 1; i <= stop1; i++)
                        {
                            Inc = new TElXMLInclude(FXAdESVersion);
                            TElXMLDOMElement El = Objs[i] as TElXMLDOMElement;
                            if (String.IsNullOrEmpty(El["Id"]))
                                El["Id"] = SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate((uint)Int32.MaxValue));
                            Inc.URI = "#" + El["Id"];
                            Inc.URINode = El;
                            t2.Includes.Add(Inc);
                        }

                        Error = t2.Timestamp(ATSPClient, FCryptoProviderManager, null);

                        if (Error != 0)
                        {
                            Stub = t2; SBUtils.__Global.FreeAndNil(ref Stub); t2 = Stub as TElXMLTimestamp_v1_2_2;
                            Stub = Objs; SBUtils.__Global.FreeAndNil(ref Stub); Objs = Stub as TElXMLNodeSet;
                            return Error;
                        }

                        if (Formatter != null)
                        {
                            TElXMLDOMNode n = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.LastChild;
                            if (n.NodeType == 3)
                                Formatter.InsertBefore(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, n, t2, Owner);
                            else
                                Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, t2, Owner);
                        }
                        else
                            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.AppendChild(t2.SaveToXML(Owner));
                        Stub = t2; SBUtils.__Global.FreeAndNil(ref Stub); t2 = Stub as TElXMLTimestamp_v1_2_2;
                    }
                    break;
                case 3:
                    {
                        // This form hashes the data itself. The TSP client and crypto manager are
                        // attached to the object, so Timestamp takes no arguments.
                        t3 = new TElXMLGenericTimestamp(FXAdESVersion, TST);
                        t3.CryptoProviderManager = FCryptoProviderManager;
                        t3.TSPClients.Add(ATSPClient);
                        
                        byte[] d;
                        // For an archive timestamp, each reference's transform chain is applied to
                        // its URIData when non-empty, else to its URINode. A reference with
                        // neither throws EElXMLAdESError.
                        if (TimestampID == 7)
                        {
                            for (int i = 0, stop1 = FReferences.Count - 1; i <= stop1; i++)
                            {
                                if ((FReferences.get_ReferenceDefault(i).URIData != null) && (FReferences.get_ReferenceDefault(i).URIData.Length > 0))
                                    d = FReferences.get_ReferenceDefault(i).TransformChain.TransformData(FReferences.get_ReferenceDefault(i).URIData);
                                else if (FReferences.get_ReferenceDefault(i).URINode != null)
                                    d = FReferences.get_ReferenceDefault(i).TransformChain.TransformData(FReferences.get_ReferenceDefault(i).URINode);
                                else
                                    throw new EElXMLAdESError("Reference require context.");

                                t3.AddTimestampData(d);
                            }
                        }

                        // Covered elements are passed as nodes, in the node set's order.
                        for (int i = 0, stop1 = Objs.Count - 1; i <= stop1; i++)
                        {
                            t3.AddTimestampData(Objs[i]);
                        }

                        Error = t3.Timestamp();

                        if (Error != 0)
                        {
                            Stub = t3; SBUtils.__Global.FreeAndNil(ref Stub); t3 = Stub as TElXMLGenericTimestamp;
                            Stub = Objs; SBUtils.__Global.FreeAndNil(ref Stub); Objs = Stub as TElXMLNodeSet;
                            return Error;
                        }

                        if (Formatter != null)
                        {
                            TElXMLDOMNode n = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.LastChild;
                            if (n.NodeType == 3)
                                Formatter.InsertBefore(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, n, t3, Owner);
                            else
                                Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, t3, Owner);
                        }
                        else
                            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.AppendChild(t3.SaveToXML(Owner));
                        Stub = t3; SBUtils.__Global.FreeAndNil(ref Stub); t3 = Stub as TElXMLGenericTimestamp;
                    }
                    break;
            }

            // Success path release of the node set; the error paths above free it themselves.
            Stub = Objs; SBUtils.__Global.FreeAndNil(ref Stub); Objs = Stub as TElXMLNodeSet;

            // Reparses the container from its element so the parsed property collections match the
            // DOM after the insert.
            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.LoadFromXML(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement);

            return Error;
        }

		/// <summary>
		/// Overload with no formatter, so nodes are appended straight into the DOM.
		/// </summary>
		public void AddCounterSignature(TElXMLProcessor Signer)
        {
            AddCounterSignature(Signer, null);
        }

		/// <summary>
		/// Signs with Signer as a countersignature and saves the result into a new CounterSignature
		/// element under UnsignedSignatureProperties. Signer must be a TElXMLSigner: the cast uses
		/// "as", so any other type leaves Sgn null and the reference loop throws.
		/// </summary>
		public virtual void AddCounterSignature(TElXMLProcessor Signer, TElXMLCustomFormatter Formatter)
        {
            TElXMLSigner Sgn = (Signer as TElXMLSigner);
            TElXMLDOMDocument Owner = FQualifyingProperties.XMLElement.OwnerDocument;

            // Same create-if-missing step as in AddUnsignedPropertiesTimestamp, parent container
            // first.
            if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement == null)
            {

                if (FQualifyingProperties.UnsignedProperties.XMLElement == null)
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(FQualifyingProperties.XMLElement, FQualifyingProperties.UnsignedProperties, Owner);
                        Formatter.Push(FQualifyingProperties.XMLElement);
                    }
                    else
                        FQualifyingProperties.XMLElement.AppendChild(FQualifyingProperties.UnsignedProperties.SaveToXML(Owner));

                if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement == null)
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.XMLElement, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, Owner);
                        Formatter.Push(FQualifyingProperties.UnsignedProperties.XMLElement);
                    }
                    else
                        FQualifyingProperties.UnsignedProperties.XMLElement.AppendChild(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SaveToXML(Owner));
            }

            TElXMLCounterSignature CS;
            // Resolves signer references that have no node, no data and no digest yet. The Id
            // taken from a local URI is looked up under the parent of SignatureValue, and when
            // found the node is attached and its digest computed. An empty Id skips the lookup,
            // and any exception is swallowed, leaving that reference unchanged.
            for (int i = 0, stop1 = Sgn.References.Count - 1; i <= stop1; i++)
            {
                TElXMLReference Ref = Sgn.References.get_ReferenceDefault(i);
                if (Ref.URINode == null && (Ref.URIData == null || Ref.URIData.Length == 0) && (Ref.DigestValue == null || Ref.DigestValue.Length == 0))
                {
                    try
                    {
                        string s = SBXMLSec.__Global.ExtractIdFromLocalURI(Ref.URI);
                        TElXMLDOMNode Node;
                        if (s != "")
                            Node = SBXMLSec.__Global.FindElementById(FSignatureValueElement.ParentNode as TElXMLDOMElement, s);
                        else
                            Node = null;

                        if (Node != null)
                        {
                            Ref.URINode = Node;
                            Ref.UpdateDigestValue();
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // The countersignature element is placed before signing so the signer can save into
            // it. Placement follows the same text-node rule as timestamps.
            CS = new TElXMLCounterSignature(FXAdESVersion);

            TElXMLDOMNode n;
            if (Formatter != null)
            {
                n = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.LastChild;
                if (n.NodeType == 3)
                    Formatter.InsertBefore(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, n, CS, Owner);
                else
                    Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement, CS, Owner);
            }
            else
                FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.AppendChild(CS.SaveToXML(Owner));

            TElXMLDOMNode El = CS.XMLElement;
            try
            {
                // Sign runs only while SignedInfo has no canonicalization method. A signer that
                // already has one is saved as it stands.
                Sgn.SignatureType = 4;
                if (String.IsNullOrEmpty(Sgn.Signature.SignedInfo.CanonicalizationMethod))
                    Sgn.Sign();
                Sgn.Save(ref El);
            }
            catch
            {
                // On any failure the countersignature element is removed again before the
                // exception is rethrown.
                FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.RemoveChild(El);
                throw;
            }
            finally
            {
                // Only the property object is freed; its element stays in the document.
                Object stub = CS;
                SBUtils.__Global.FreeAndNil(ref stub);
                CS = stub as TElXMLCounterSignature;
            }

            // Reparses the container so the parsed countersignature list matches the DOM.
            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.LoadFromXML(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement);
        }

		/// <summary>
		/// These overloads forward a null formatter to the abstract methods above.
		/// </summary>
		public int AddSignatureTimestamp(TElCustomTSPClient ATSPClient)
        {
            return AddSignatureTimestamp(ATSPClient, null);
        }

        public int AddRefsOnlyTimestamp(TElCustomTSPClient ATSPClient)
        {
            return AddRefsOnlyTimestamp(ATSPClient, null);
        }

        public int AddSigAndRefsTimestamp(TElCustomTSPClient ATSPClient)
        {
            return AddSigAndRefsTimestamp(ATSPClient, null);
        }

        public int AddArchiveTimestamp(TElCustomTSPClient ATSPClient)
        {
            return AddArchiveTimestamp(ATSPClient, null);
        }

        /// <summary>
        /// Stores the manager that each timestamp object built in AddUnsignedPropertiesTimestamp
        /// receives.
        /// </summary>
        protected void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
        {
            FCryptoProviderManager = Value;
        }
    }
}
