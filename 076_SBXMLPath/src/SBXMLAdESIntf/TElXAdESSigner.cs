/*
 * Builds the XAdES qualifying properties for an XML signature and adds counter-signatures and
 * timestamps to its unsigned properties. Generate replaces any previous qualifying properties with
 * a fresh set built from the configured policy, production place, signer role, signing time and
 * certificates. Counter-signature and timestamp requests that arrive before the qualifying
 * properties have an XML element are queued in lists. TimestampUnsignedObjects later records the
 * signature's elements and passes each queued item back through its Add method. TimestampSignature
 * dereferences the qualifying properties, so Generate must have run first, and Clear or Dispose
 * must not have freed them since.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBCustomCertStorage;
using SBCryptoProv;
using SBUtils;
using SBTSPClient;
using SBXMLDefs;
using SBXMLCore;
using SBXMLAdES;
using SBXMLSig;
using SBXMLSec;


#pragma warning disable 649

namespace SBXMLAdESIntf
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [System.ComponentModel.ToolboxItem(true)]
    public partial class TElXAdESSigner : TElXAdESProcessor
    {
        private bool FDisposed;
        /// <summary>
        /// Queued counter-signature processors, used when AddCounterSignature is called before the
        /// qualifying properties have an XML element.
        /// </summary>
        protected   ArrayList /*of TElXMLSigProcessor*/ FCounterSignatures;
        /// <summary>
        /// Client used only by TimestampSignature; assigning it through SetTSPClient can also
        /// change FXAdESForm.
        /// </summary>
        protected   TElCustomTSPClient FTSPClient;
        /// <summary>
        /// Queues of TSP clients, one per timestamp kind, filled by the matching Add methods and
        /// emptied of meaning only through replay in TimestampUnsignedObjects.
        /// </summary>
        protected   ArrayList /*of TElCustomTSPClient*/ FSignatureTSPClients;
        protected   ArrayList /*of TElCustomTSPClient*/ FRefsOnlyTSPClients;
        protected   ArrayList /*of TElCustomTSPClient*/ FSigAndRefsTSPClients;
        protected   ArrayList /*of TElCustomTSPClient*/ FArchiveTSPClients;
        /// <summary>
        /// When true, a failed timestamp is dropped and reported as success (0) instead of stopping
        /// the operation.
        /// </summary>
        protected   bool FIgnoreTimestampFailure;
        /// <summary>
        /// Passed to AddCertificate for every signing certificate in Generate.
        /// </summary>
        protected   short FSigningCertificatesDigestMethod = 1;
        protected void SetSigningCertificates(TElCustomCertStorage Value)
        {
            // Replacing the storage does not free the old one, even when OwnSigningCertificates is
            // set.
            if (FSigningCertificates != Value)
                FSigningCertificates = Value;
        }

        protected void SetTSPClient(TElCustomTSPClient Value)
        {
            if (FTSPClient != Value)
            {
                FTSPClient = Value;
                // Only a non-null client raises the form, and only from 1, 2 or 3 to 4; clearing
                // the client never lowers it.
                if ((FTSPClient != null &&
				     (FXAdESForm == 1 || FXAdESForm == 2 || FXAdESForm == 3)))
                    FXAdESForm = 4;
            }
        }

        protected void SetXAdESForm(short Value)
        {
            // Form 1 is allowed only with version 1, and forms 2 and 3 only with other versions;
            // for example version 2 with Value 1 throws.
            if (((Value == 1) && (FXAdESVersion != 1)) ||
                (((Value == 2) || (Value == 3)) && (FXAdESVersion == 1)))
                throw new SBXMLDefs.EElXMLAdESError ("XAdES form not supported by this XAdES version.");
            FXAdESForm = Value;
        }

        protected void SetXAdESVersion(short Value)
        {
            // Unlike SetXAdESForm this never throws: it moves the form to one valid for the new
            // version.
            FXAdESVersion = Value;
            // Version 2 with form 1 becomes form 3; version 1 with form 2 or 3 becomes form 1. The
            // first branch only fires when the version is not 1, so the second cannot undo it.
            if ((FXAdESForm == 1) && (FXAdESVersion != 1))
                FXAdESForm = 3;
            if (((FXAdESForm == 2) || (FXAdESForm == 3)) && (FXAdESVersion == 1))
                FXAdESForm = 1;
        }

        protected override void Dispose(bool Disposing)
        {
            // FDisposed makes a second Dispose call skip both the frees and the base call.
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        object CS_0;
                        // Certificate storage is freed only when OwnSigningCertificates is set;
                        // otherwise the caller keeps ownership.
                        if (OwnSigningCertificates && (FSigningCertificates != null))
                            FSigningCertificates.Dispose();
                        // Each object goes through FreeAndNil via an object variable because the
                        // ref parameter is typed object, then the nulled result is written back to
                        // the typed field.
                        CS_0 = FCounterSignatures;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FCounterSignatures = (CS_0 as ArrayList);
                        CS_0 = FSignatureTSPClients;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FSignatureTSPClients = (CS_0 as ArrayList);
                        CS_0 = FRefsOnlyTSPClients;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FRefsOnlyTSPClients = (CS_0 as ArrayList);
                        CS_0 = FSigAndRefsTSPClients;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FSigAndRefsTSPClients = (CS_0 as ArrayList);
                        CS_0 = FArchiveTSPClients;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FArchiveTSPClients = (CS_0 as ArrayList);
                        // Policy, place, role and qualifying properties are freed whether they
                        // were created here or assigned through the public setters.
                        CS_0 = FPolicyId;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FPolicyId = (CS_0 as SBXMLAdES.TElXMLSignaturePolicyId);
                        CS_0 = FProductionPlace;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FProductionPlace = (CS_0 as SBXMLAdES.TElXMLSignatureProductionPlace);
                        CS_0 = FSignerRole;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FSignerRole = (CS_0 as SBXMLAdES.TElXMLSignerRole);
                        CS_0 = FQualifyingProperties;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FQualifyingProperties = (CS_0 as SBXMLAdES.TElXMLQualifyingProperties);
                        CS_0 = FQualifyingPropertiesReferences;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        FQualifyingPropertiesReferences = (CS_0 as SBXMLAdES.TElXMLQualifyingPropertiesReferenceList);
                    }
                    FDisposed = true;
                }
                finally
                {
                    // In finally so the base processor is disposed even if freeing one of the
                    // objects above throws.
                    base.Dispose(Disposing);
                }
            }
        }
	
        /// <summary>
        /// Returns 0 without work when no TSP client is set. The switch has no default, so any
        /// version other than 1, 2 or 3 also returns 0 and adds nothing.
        /// </summary>
        protected internal int TimestampSignature(SBXMLCore.TElXMLDOMElement SignatureValue)
        {
            SBXMLAdES.TElXMLTimestamp TS_0;
            SBXMLAdES.TElXMLTimestamp_v1_2_2 TS_1;
            SBXMLAdES.TElXMLGenericTimestamp TGT_0;
            SBXMLAdES.TElXMLHashDataInfo HDI_0;
            SBXMLAdES.TElXMLInclude LI_0;
            string ID_0;
            short U2_0;
            int result = 0;
 
            if (FTSPClient == null)
                return result;
     
            // The timestamp points at the SignatureValue element through its Id attribute, e.g. Id
            // "sv1" gives the URI "#sv1"; the node itself is also attached.
            ID_0 = SignatureValue["Id"];
			object CS_0;
            switch (FXAdESVersion) {
                case 1:
                    // Version 1 wraps the reference in a HashDataInfo inside a TElXMLTimestamp.
                    HDI_0 = new SBXMLAdES.TElXMLHashDataInfo (FXAdESVersion);
                    HDI_0.URI = "#" + ID_0;
                    HDI_0.URINode = SignatureValue;
                    TS_0 = new SBXMLAdES.TElXMLTimestamp (FXAdESVersion);
                    TS_0.HashDataInfos.Add(HDI_0);
                    result = TS_0.Timestamp(FTSPClient, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
                    // With IgnoreTimestampFailure the unused timestamp is freed and 0 returned, so
                    // signing continues with no signature timestamp; without it the error code is
                    // returned and nothing is added.
                    if (FIgnoreTimestampFailure && (result != 0))
                    {
                        CS_0 = TS_0;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        TS_0 = (CS_0 as SBXMLAdES.TElXMLTimestamp);
                        result = 0;
                        return result;
                    }
                    if (result != 0)
                        return result;
                    // A successful timestamp moves a version 1 signature from form 1 to form 4.
                    if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm == 1)
                        FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm = 4;
                    FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps.Add(TS_0);
                    break;
                case 2:
                    // Version 2 uses an Include element inside the TElXMLTimestamp_v1_2_2 type
                    // instead of a HashDataInfo.
                    LI_0 = new SBXMLAdES.TElXMLInclude (FXAdESVersion);
                    LI_0.URI = "#" + ID_0;
                    LI_0.URINode = SignatureValue;
                    TS_1 = new SBXMLAdES.TElXMLTimestamp_v1_2_2 (FXAdESVersion);
                    TS_1.Includes.Add(LI_0);
                    result = TS_1.Timestamp(FTSPClient, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
                    if (FIgnoreTimestampFailure && (result != 0))
                    {
                        CS_0 = TS_1;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        TS_1 = (CS_0 as SBXMLAdES.TElXMLTimestamp_v1_2_2);
                        result = 0;
                        return result;
                    }
                    if (result != 0)
                        return result;
                    U2_0 = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm;
                    // For this version forms 2 and 3 are raised to 4 after a successful timestamp.
                    if ((U2_0 == 2) || (U2_0 == 3))
                        FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm = 4;
                    FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps.Add(TS_1);
                    break;
                case 3:
                    // Version 3 uses the generic timestamp, which takes its own client list and
                    // the DOM node to cover, and carries the crypto provider manager as a
                    // property.
                    TGT_0 = new SBXMLAdES.TElXMLGenericTimestamp (FXAdESVersion);
                    TGT_0.CryptoProviderManager = FCryptoProviderManager;
                    TGT_0.TSPClients.Add(FTSPClient);
                    TGT_0.AddTimestampData((SBXMLCore.TElXMLDOMNode)SignatureValue);
                    result = TGT_0.Timestamp();
                    if (FIgnoreTimestampFailure && (result != 0))
                    {
                        CS_0 = TGT_0;
                        SBUtils.__Global.FreeAndNil(ref CS_0);
                        TGT_0 = (CS_0 as SBXMLAdES.TElXMLGenericTimestamp);
                        result = 0;
                        return result;
                    }
                    if (result != 0)
                        return result;
                    U2_0 = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm;
                    if ((U2_0 == 2) || (U2_0 == 3))
                        FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm = 4;
                    FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps.Add(TGT_0);
                    break;
            }
            return result;
        }
        
        /// <summary>
        /// Stores the signature's elements in processor fields before the replay, then processes
        /// the queues in a fixed order: counter-signatures, signature, refs-only, sig-and-refs and
        /// archive timestamps.
        /// </summary>
        protected internal int TimestampUnsignedObjects
        (SBXMLCore.TElXMLDOMElement SignedInfo, SBXMLCore.TElXMLDOMElement SignatureValue, 
         SBXMLCore.TElXMLDOMElement KeyInfo, SBXMLSec.TElXMLReferenceList AReferences, 
         SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            FSignedInfoElement = SignedInfo;
            FSignatureValueElement = SignatureValue;
            FKeyInfoElement = KeyInfo;
            FReferences = AReferences;
            int i, res;
            int result = 0;
     
            // Counter-signature results are not checked; only timestamp failures can end the
            // method early.
            for (i = 0; i <= FCounterSignatures.Count - 1; i++)
                AddCounterSignature((FCounterSignatures[i] as SBXMLSig.TElXMLSigProcessor), Formatter);
            for (i = 0; i <= FSignatureTSPClients.Count - 1; i++)
            {
                res = AddSignatureTimestamp((FSignatureTSPClients[i] as SBTSPClient.TElCustomTSPClient), Formatter);
                // The first failing timestamp returns its code at once, leaving later clients and
                // later queues unprocessed; with IgnoreTimestampFailure the failure is skipped and
                // the result stays 0.
                if ((res != 0) && !FIgnoreTimestampFailure)
                {                        
                    result = res;
                    return result;
                }
            }
            for (i = 0; i <= FRefsOnlyTSPClients.Count - 1; i++)
            {
                res = AddRefsOnlyTimestamp((FRefsOnlyTSPClients[i] as SBTSPClient.TElCustomTSPClient), Formatter);
                if ((res != 0) && !FIgnoreTimestampFailure)
                {                        
                    result = res;
                    return result;
                }
            }
            for (i = 0; i <= FSigAndRefsTSPClients.Count - 1; i++)
            {
                res = AddSigAndRefsTimestamp((FSigAndRefsTSPClients[i] as SBTSPClient.TElCustomTSPClient), Formatter);
                if ((res != 0) && !FIgnoreTimestampFailure)
                {                        
                    result = res;
                    return result;
                }
            }
            for (i = 0; i <= FArchiveTSPClients.Count - 1; i++)
            {
                res = AddArchiveTimestamp((FArchiveTSPClients[i] as SBTSPClient.TElCustomTSPClient), Formatter);
                if ((res != 0) && !FIgnoreTimestampFailure)
                {                        
                    result = res;
                    return result;
                }
            }
            return result;
        }

        

        /// <summary>
        /// AOwner is not used. Policy, place and role start as version 1 objects, version and form
        /// start at 1, all queues start empty, and FQualifyingProperties stays null until Generate.
        /// </summary>
        public TElXAdESSigner(System.ComponentModel.Component AOwner) : base()
        {
            FPolicyId = new TElXMLSignaturePolicyId ((short)1);
            FProductionPlace = new TElXMLSignatureProductionPlace ((short)1);
            FSignerRole = new TElXMLSignerRole ((short)1);
            FQualifyingPropertiesReferences = new TElXMLQualifyingPropertiesReferenceList ();
            FXAdESVersion = 1;
            FXAdESForm = 1;
            FCounterSignatures = new ArrayList ();
            FSignatureTSPClients = new ArrayList ();
            FRefsOnlyTSPClients = new ArrayList ();
            FSigAndRefsTSPClients = new ArrayList ();
            FArchiveTSPClients = new ArrayList ();
}
        public TElXAdESSigner() : this((System.ComponentModel.Component)null) {}

        /// <summary>
        /// Resets the signed-property inputs and frees the built qualifying properties; queued
        /// counter-signatures and TSP clients are left in place.
        /// </summary>
        public void Clear()
        {
            FIncluded = 0;
            // MinValue marks the signing time as unset, which Generate treats as use the current
            // time for version 1.
            FSigningTime = DateTime.MinValue;
            // Policy, place and role are cleared in place rather than replaced, so objects handed
            // out by the properties stay valid.
            FPolicyId.Clear();
            FProductionPlace.Clear();
            FSignerRole.Clear();
            object CS_0;
            CS_0 = FQualifyingProperties;
            SBUtils.__Global.FreeAndNil(ref CS_0);
            FQualifyingProperties = (CS_0 as SBXMLAdES.TElXMLQualifyingProperties);
            FQualifyingPropertiesReferences.Clear();
        }
        /// <summary>
        /// Always discards earlier qualifying properties and their references, so calling it twice
        /// rebuilds from the current settings.
        /// </summary>
        public void Generate()
        {
            SBXMLAdES.TElXMLSignedSignatureProperties SSP_0;
            int i;
            object CS_0;
            CS_0 = FQualifyingProperties;
            SBUtils.__Global.FreeAndNil(ref CS_0);
            FQualifyingProperties = (CS_0 as SBXMLAdES.TElXMLQualifyingProperties);
            FQualifyingPropertiesReferences.Clear();
            FQualifyingProperties = new SBXMLAdES.TElXMLQualifyingProperties (FXAdESVersion);
            // The form configured on the signer is copied at this point; later changes to
            // XAdESForm do not reach the built properties.
            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm = FXAdESForm;
            SSP_0 = FQualifyingProperties.SignedProperties.SignedSignatureProperties;
            // An explicit SigningTime wins; when it is unset only version 1 gets the current UTC
            // time, and other versions leave SignedTimeUTC at its default.
            if (FSigningTime != DateTime.MinValue)
                SSP_0.SignedTimeUTC = FSigningTime;
            else 
            if (FXAdESVersion == 1)
                SSP_0.SignedTimeUTC = DateTime.Now.ToUniversalTime();
            // Included is a bit mask: bit 2 copies the production place and bit 1 the signer role.
            // For example, Included 3 copies both, Included 1 only the role.
            if ((2 & FIncluded) > 0)
                SSP_0.SignatureProductionPlace.Assign(FProductionPlace);
            else 
                SSP_0.SignatureProductionPlace.Clear();
            if ((1 & FIncluded) > 0)
                SSP_0.SignerRole.Assign(FSignerRole);
            else 
                SSP_0.SignerRole.Clear();
            // An empty policy marks the policy as implied only for version 1 or form 3; in other
            // cases the identifier is left as the new properties created it.
            if (FPolicyId.IsEmpty ())
            {
                if ((FXAdESVersion == 1) || (FXAdESForm == 3))
                    SSP_0.SignaturePolicyIdentifier.SignaturePolicyImplied = true;
            }
            else 
            {
                SSP_0.SignaturePolicyIdentifier.SignaturePolicyImplied = false;
                SSP_0.SignaturePolicyIdentifier.SignaturePolicyId.Assign(FPolicyId);
            }
            SSP_0.SigningCertificate.Clear();
            // Every certificate in the storage gets an entry using the configured digest method
            // and version; with no storage the SigningCertificate element stays empty.
            if (FSigningCertificates != null)
            {
                for (i = 0; i <= FSigningCertificates.Count - 1; i++)
                    SSP_0.SigningCertificate.AddCertificate(FSigningCertificates.get_Certificates(i), FSigningCertificatesDigestMethod, FXAdESVersion);
            }
        }

        public override void AddCounterSignature(SBXMLSec.TElXMLProcessor Signer, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            // The type check runs before the queue decision, so a non-signer processor is rejected
            // even when it would only be queued.
            if ((!(Signer is SBXMLSig.TElXMLSigner)))
                throw new SBXMLDefs.EElXMLAdESError ("Signer processor expected.");
        
            // An existing XML element means the signature has already been written, so the
            // counter-signature is added now; otherwise it waits for TimestampUnsignedObjects.
            if (FQualifyingProperties != null && FQualifyingProperties.XMLElement != null)
                base.AddCounterSignature(Signer, Formatter);
            else 
                FCounterSignatures.Add(Signer);
        }
        
        public override int AddSignatureTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            int result = 0;
     
            // Same immediate-or-queue rule as AddCounterSignature; a queued request returns 0
            // because no timestamp has been taken yet. This method passes code 1.
            if (FQualifyingProperties != null && FQualifyingProperties.XMLElement != null)
                result = AddUnsignedPropertiesTimestamp(ATSPClient, 1, Formatter);
            else 
                FSignatureTSPClients.Add(ATSPClient);
            return result;
        }
        
        public override int AddRefsOnlyTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            int result = 0;
     
            // Passes code 2 when adding immediately; otherwise the client is queued and 0
            // returned.
            if (FQualifyingProperties != null && FQualifyingProperties.XMLElement != null)
                result = AddUnsignedPropertiesTimestamp(ATSPClient, 2, Formatter);
            else 
                FRefsOnlyTSPClients.Add(ATSPClient);
            return result;
        }
        
        public override int AddSigAndRefsTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            int result = 0;
     
            // Passes code 3 when adding immediately; otherwise the client is queued and 0
            // returned.
            if (FQualifyingProperties != null && FQualifyingProperties.XMLElement != null)
                result = AddUnsignedPropertiesTimestamp(ATSPClient, 3, Formatter);
            else 
                FSigAndRefsTSPClients.Add(ATSPClient);
            return result;
        }

        public override int AddArchiveTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            int result = 0;
     
            // Passes code 7 when adding immediately; otherwise the client is queued and 0
            // returned.
            if (FQualifyingProperties != null && FQualifyingProperties.XMLElement != null)
                result = AddUnsignedPropertiesTimestamp(ATSPClient, 7, Formatter);
            else 
                FArchiveTSPClients.Add(ATSPClient);
            return result;
        }

/// <summary>
/// Setting this replaces the object without freeing the old one, and Dispose frees whatever is
/// assigned. It must stay non-null, since Clear and Generate call methods on it.
/// </summary>
public SBXMLAdES.TElXMLSignaturePolicyId PolicyId { get { return FPolicyId; } set { FPolicyId = value; } }

/// <summary>
/// Same ownership as PolicyId; must stay non-null for Clear and Generate.
/// </summary>
public SBXMLAdES.TElXMLSignatureProductionPlace ProductionPlace { get { return FProductionPlace; } set { FProductionPlace = value; } }

/// <summary>
/// Same ownership as PolicyId; must stay non-null for Clear and Generate.
/// </summary>
public SBXMLAdES.TElXMLSignerRole SignerRole { get { return FSignerRole; } set { FSignerRole = value; } }

/// <summary>
/// Null until Generate; an assigned object is freed by the next Generate, Clear or Dispose.
/// </summary>
public SBXMLAdES.TElXMLQualifyingProperties QualifyingProperties { get { return FQualifyingProperties; } set { FQualifyingProperties = value; } }

/// <summary>
/// Emptied by Clear and Generate.
/// </summary>
public SBXMLAdES.TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences { get { return FQualifyingPropertiesReferences; } }

/// <summary>
/// Read by Generate; the storage is freed on Dispose only when OwnSigningCertificates is set.
/// </summary>
public SBCustomCertStorage.TElCustomCertStorage SigningCertificates { get { return FSigningCertificates; } set { SetSigningCertificates(value); } }
/// <summary>When set, the signer frees SigningCertificates when it is disposed.</summary>
public bool OwnSigningCertificates { get; set; }

/// <summary>
/// Leave at DateTime.MinValue to let Generate choose the time.
/// </summary>
public DateTime SigningTime { get { return FSigningTime; } set { FSigningTime = value; } }

/// <summary>
/// Bit mask read by Generate; see the bit tests there.
/// </summary>
public int Included { get { return FIncluded; } set { FIncluded = value; } }

/// <summary>
/// Goes through SetTSPClient, so assigning a client can raise XAdESForm to 4.
/// </summary>
public SBTSPClient.TElCustomTSPClient TSPClient { get { return FTSPClient; } set { SetTSPClient(value); } }

/// <summary>
/// Affects both TimestampSignature and the queued timestamps replayed by TimestampUnsignedObjects.
/// </summary>
public bool IgnoreTimestampFailure { get { return FIgnoreTimestampFailure; } set { FIgnoreTimestampFailure = value; } }

/// <summary>The digest method of the signing certificates' digests (1: SHA-1, 3: SHA-256).</summary>
public short SigningCertificatesDigestMethod { get { return FSigningCertificatesDigestMethod; } set { FSigningCertificatesDigestMethod = value; } }

/// <summary>
/// Throws when the form does not match the current XAdESVersion.
/// </summary>
public short XAdESForm { get { return FXAdESForm; } set { SetXAdESForm(value); } }

/// <summary>
/// Set the version before the form: setting the version silently adjusts the form, while setting a
/// mismatched form throws.
/// </summary>
public short XAdESVersion { get { return FXAdESVersion; } set { SetXAdESVersion(value); } }
    }
}
