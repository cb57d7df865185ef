/*
 * Models the signed signature properties of an XAdES signature: signing time, signing-certificate
 * references, the signature policy identifier, the production place and the signer role, plus V2
 * variants that are only read or written when the version is neither 1 nor 2. LoadFromXML first
 * clears all state and then fills each part from the matching child of a DOM element. SaveToXML
 * builds a fresh element and writes only the parts that are not empty, except that version 1
 * always writes SigningTime, SigningCertificate and SignaturePolicyIdentifier. The policy
 * identifier and both certificate lists are created in the constructor. Role and place objects are
 * created lazily by their property getters and dropped again by Clear, so a null field means the
 * part is absent.
 */
using System;
using SBUtils;

namespace SBXMLAdES
{
using SBConstants;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
using SBXMLSec;

        public class TElXMLSignedSignatureProperties : TElXMLAdESElement
        {
	        protected TElXMLSignaturePolicyIdentifier FSignaturePolicyIdentifier;
	        protected TElXMLCertIDList FSigningCertificate;
	        protected TElXMLCertIDListV2 FSigningCertificateV2;
	        /// <summary>
	        /// Kept as XML date text. SignedTime exposes it raw and SignedTimeUTC converts it on
	        /// every access, so the two views never drift apart.
	        /// </summary>
	        protected string FSignedTime;
	        /// <summary>
	        /// These four stay null until a getter, a setter or LoadFromXML supplies an object;
	        /// IsEmpty and SaveToXML treat null the same as an empty object.
	        /// </summary>
	        protected TElXMLSignerRole FSignerRole;
	        protected TElXMLSignerRoleV2 FSignerRoleV2;
	        protected TElXMLSignatureProductionPlace FSignatureProductionPlace;
	        protected TElXMLSignatureProductionPlaceV2 FSignatureProductionPlaceV2;
	        protected string FID;
            /// <summary>
            /// Lazy creation means the public getter never returns null. Reading it only leaves
            /// behind an empty object, which SaveToXML still skips because IsEmpty is checked.
            /// </summary>
            protected TElXMLSignatureProductionPlace GetSignatureProductionPlace()
            {
		        if (FSignatureProductionPlace == null)
			        FSignatureProductionPlace = new TElXMLSignatureProductionPlace(FVersion);
		
		        return FSignatureProductionPlace;
	        }
	
	        protected TElXMLSignatureProductionPlaceV2 GetSignatureProductionPlaceV2()
            {
		        if (FSignatureProductionPlaceV2 == null)
			        FSignatureProductionPlaceV2 = new TElXMLSignatureProductionPlaceV2(FVersion);
		
		        return FSignatureProductionPlaceV2;
	        }
	
	        protected TElXMLSignerRole GetSignerRole()
            {
		        if (FSignerRole == null)
			        FSignerRole = new TElXMLSignerRole(FVersion);
		
		        return FSignerRole;
	        }
	
	        protected TElXMLSignerRoleV2 GetSignerRoleV2()
            {
		        if (FSignerRoleV2 == null)
			        FSignerRoleV2 = new TElXMLSignerRoleV2(FVersion);
		
		        return FSignerRoleV2;
	        }
	
	        /// <summary>
	        /// Parses the stored text on each call rather than caching a DateTime, so text assigned
	        /// through SignedTime is reflected here.
	        /// </summary>
	        protected System.DateTime GetSignedTimeUTC()
            {
		        return SBXMLUtils.__Global.XMLStringToDateTime(FSignedTime);
	        }
	
	        /// <summary>
	        /// Overwrites whatever raw text was stored, so the XML form is always the one produced
	        /// by DateTimeToXMLString.
	        /// </summary>
	        protected void SetSignedTimeUTC(System.DateTime Value)
            {
		        FSignedTime = SBXMLUtils.__Global.DateTimeToXMLString(Value);
	        }
	
	        protected void SetID(string Value)
            {
		        FID = Value;
	        }

	        /// <summary>
	        /// Uses the default element name "SignedSignatureProperties" with SupportedV141 set to
	        /// false.
	        /// </summary>
	        public TElXMLSignedSignatureProperties(short AVersion)
             : this(AVersion, "SignedSignatureProperties", false)
            {
            }

	        public TElXMLSignedSignatureProperties(short AVersion, string AName)
             : this(AVersion, AName, false)
            {
            }

            /// <summary>
            /// Only the policy identifier and the two certificate lists are created here. Clear,
            /// IsEmpty and LoadFromXML call into them without null checks, so they must exist for
            /// the whole life of the object until Destroy.
            /// </summary>
            public TElXMLSignedSignatureProperties(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141)
            {
		        FSignaturePolicyIdentifier = new TElXMLSignaturePolicyIdentifier(
		          AVersion);
		        FSigningCertificate = new TElXMLCertIDList();
		        FSigningCertificateV2 = new TElXMLCertIDListV2(AVersion,
		          "SigningCertificateV2");
		        FSignedTime = SBXMLDefs.__Global.EmptyXMLString;
		        FID = SBXMLDefs.__Global.EmptyXMLString;
		
		        FSignerRole = null;
		        FSignerRoleV2 = null;
		        FSignatureProductionPlace = null;
		        FSignatureProductionPlaceV2 = null;
	        }

            /// <summary>
            /// Each field is passed through an object variable because FreeAndNil takes an object
            /// by reference; the cast back stores the result in the typed field. The strings are
            /// released before the base class runs its own teardown.
            /// </summary>
            public override void Destroy()
            {
		        object TempObject = FSignaturePolicyIdentifier;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignaturePolicyIdentifier = (TElXMLSignaturePolicyIdentifier)TempObject;
		        TempObject = FSigningCertificate;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSigningCertificate = (TElXMLCertIDList)TempObject;
		        TempObject = FSigningCertificateV2;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSigningCertificateV2 = (TElXMLCertIDListV2)TempObject;
		
		        TempObject = FSignerRole;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignerRole = (TElXMLSignerRole)TempObject;
		
		        TempObject = FSignerRoleV2;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignerRoleV2 = (TElXMLSignerRoleV2)TempObject;
		
		        TempObject = FSignatureProductionPlace;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignatureProductionPlace = (TElXMLSignatureProductionPlace)TempObject;
		
		        TempObject = FSignatureProductionPlaceV2;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignatureProductionPlaceV2 = (TElXMLSignatureProductionPlaceV2)TempObject;
		
                SBUtils.__Global.ReleaseString(ref FSignedTime);
                SBUtils.__Global.ReleaseString(ref FID);
		        base.Destroy();
	        }

            /// <summary>
            /// The three eager parts are cleared in place rather than freed, so later calls can
            /// still use them. The lazy parts are freed back to null, which returns them to the
            /// absent state.
            /// </summary>
            public override void Clear()
            {
		        base.Clear();
		
		        FSignaturePolicyIdentifier.Clear();
		        FSigningCertificate.Clear();
		        FSigningCertificateV2.Clear();
		        FSignedTime = SBXMLDefs.__Global.EmptyXMLString;
		        FID = SBXMLDefs.__Global.EmptyXMLString;
		
		        object TempObject = FSignerRole;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignerRole = (TElXMLSignerRole)TempObject;
		        TempObject = FSignerRoleV2;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignerRoleV2 = (TElXMLSignerRoleV2)TempObject;
		        TempObject = FSignatureProductionPlace;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignatureProductionPlace = (TElXMLSignatureProductionPlace)TempObject;
		        TempObject = FSignatureProductionPlaceV2;
                SBUtils.__Global.FreeAndNil(ref TempObject);
		        FSignatureProductionPlaceV2 = (TElXMLSignatureProductionPlaceV2)TempObject;
	        }
	
	        /// <summary>
	        /// True only when every part is empty. Null lazy parts count as empty, and the version
	        /// 1 certificate list is judged by its Count alone.
	        /// </summary>
	        public override bool IsEmpty()
            {
		        return FSignaturePolicyIdentifier.IsEmpty() && (FID == null || FID.Length == 0) &&
		          FSigningCertificate.Count == 0 && FSigningCertificateV2.IsEmpty() &&
		          (FSignedTime == null || FSignedTime.Length == 0) && (FSignerRole == null || FSignerRole.IsEmpty()) &&
		          (FSignerRoleV2 == null || FSignerRoleV2.IsEmpty()) &&
		          (FSignatureProductionPlace == null || FSignatureProductionPlace.IsEmpty()) &&
		          (FSignatureProductionPlaceV2 == null || FSignatureProductionPlaceV2.IsEmpty());
	        }
	
	        /// <summary>
	        /// Clear runs before the null check, so even a call that throws leaves the object reset
	        /// rather than holding stale values.
	        /// </summary>
	        public override void LoadFromXML(TElXMLDOMElement Element)
            {
		        TElXMLCertID Cert = null;
		
		        Clear();
		
		        if (Element == null)
			        throw new EElXMLAdESError(725003, "No XML element available.");
		        checked {
			        // The local name is compared case-insensitively, but the namespace must match
			        // FNamespaceURI exactly.
			        if (((Element is TElXMLDOMElement) && (SBStrUtils.__Global.StringToLowerInvariant(((TElXMLDOMElement)Element).LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName))) ||
			          (Element.NamespaceURI != FNamespaceURI))
				        throw new EElXMLAdESError(725009, "Invalid XML element.");
			
			        FXMLElement = Element;
			
			        // Version 1 ignores any Id attribute, so ID ends up empty after loading such
			        // an element.
			        if(FVersion == 1)
			        {
			            FID = "";
			        }
			        else
			        {
			            FID = Element.get_AttribStrings("Id");
			        }
			
			        TElXMLDOMElement TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigningTime", FNamespaceURI);
			        if (TmpElement != null)
				        FSignedTime = SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(TmpElement));
			
			        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigningCertificate", FNamespaceURI);
			        if (TmpElement != null) {
				        TElXMLDOMNode Child = TmpElement.FirstChild;
				        while (Child != null) {
					        // Only element nodes (NodeType 1) whose lower-cased local name is
					        // "cert" are read; text, comments and other elements are skipped, and
					        // the child's namespace is not checked.
					        if ((Child.NodeType == 1) && ( SBStrUtils.__Global.StringToLowerInvariant(Child.LocalName) == "cert" )) {
						        try {
							        Cert = new TElXMLCertID(FVersion);
							        Cert.LoadFromXML(Child as TElXMLDOMElement);
							        FSigningCertificate.Add(Cert);
						        } catch(System.Exception) {
							
							        // A certificate that fails to load is freed before the
							        // exception is rethrown. Certificates already added stay in
							        // the list.
							        object TempObject = Cert;
                                    SBUtils.__Global.FreeAndNil(ref TempObject);
							        Cert = (TElXMLCertID)TempObject;
							        throw;
						        }
					        }
					
					        Child = Child.NextSibling;
				        }
			        }
			
			        // When the element is missing, SignaturePolicyImplied is reset to false so no
			        // implied policy carries over from earlier state.
			        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignaturePolicyIdentifier", FNamespaceURI);
			        if (TmpElement != null)
				        SignaturePolicyIdentifier.LoadFromXML(TmpElement);
			        else
				        SignaturePolicyIdentifier.SignaturePolicyImplied = false;
			
			        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignatureProductionPlace", FNamespaceURI);
			        // The property getter creates the object only here, when the element is
			        // present, so an absent element leaves the field null.
			        if (TmpElement != null)
				        SignatureProductionPlace.LoadFromXML(TmpElement);
			
			        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignerRole", FNamespaceURI);
			        if (TmpElement != null)
				        SignerRole.LoadFromXML(TmpElement);
			
			        // The V2 elements are only looked for when the version is neither 1 nor 2; for
			        // those two versions they are ignored even if present.
			        if ((FVersion != 1) && (FVersion != 2)) {
				        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigningCertificateV2", FNamespaceURI);
				        if (TmpElement != null)
					        FSigningCertificateV2.LoadFromXML(TmpElement);
				
				        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignatureProductionPlaceV2", FNamespaceURI);
				        if (TmpElement != null)
					        SignatureProductionPlaceV2.LoadFromXML(TmpElement);
				
				        TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignerRoleV2", FNamespaceURI);
				        if (TmpElement != null)
					        SignerRoleV2.LoadFromXML(TmpElement);
			        }
		        }
	        }

            /// <summary>
            /// Child order in the output is fixed: SigningTime, SigningCertificate,
            /// SignaturePolicyIdentifier, SignatureProductionPlace, SignerRole, then the V2 parts.
            /// With a Formatter, each child goes through it; without one, children are appended
            /// directly.
            /// </summary>
            public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
            {
                checked
                {
			        TElXMLDOMElement TmpElement = default(TElXMLDOMElement);
			        TElXMLDOMElement TmpChildElement = default(TElXMLDOMElement);
			        TElXMLDOMElement Result = default(TElXMLDOMElement);
			
			        if (Document == null)
				        throw new EElXMLAdESError(725002, "No XML document available.");
			
			        Result = Document.CreateElementNS(FNamespaceURI, FName);
			        // The new element replaces any element remembered from an earlier load or
			        // save.
			        FXMLElement = Result;
			
			        if ((FID != null) && (FID.Length > 0))
				        Result.set_AttribStrings("Id", FID);
			
			        // Version 1 always writes SigningTime, even with empty text, because of the
			        // FVersion == 1 clause.
			        if (((FSignedTime != null) && (FSignedTime.Length > 0)) || (FVersion == 1)) {
				        TmpElement = Document.CreateElementNS(FNamespaceURI, "SigningTime");
				        if (Formatter != null)
					        Formatter.AppendElementWithText(Result, TmpElement, FSignedTime, 0);
				        else {
					        SBXMLUtils.__Global.AddTextToXMLElement(FSignedTime, TmpElement);
					        Result.AppendChild(TmpElement);
				        }
			        }
			
			        if ((FSigningCertificate.Count > 0) || (FVersion == 1)) {
				        TmpElement = Document.CreateElementNS(FNamespaceURI, "SigningCertificate");
				        // Result is pushed as the formatter's context while the cert children go
				        // into TmpElement. It is popped before TmpElement itself is appended, so
				        // every Push here must stay matched by the Pop below.
				        if (Formatter != null)
					        Formatter.Push(Result);
				        // For version 1 with no certificates the loop does not run, and an empty
				        // SigningCertificate element is still written.
				        for (int i = 0, loopTo = FSigningCertificate.Count - 1; i <= loopTo; i++) {
					        if (Formatter != null)
						        Formatter.AppendElement(TmpElement, FSigningCertificate[i], Document);
					        else {
						        TmpChildElement = FSigningCertificate[i].SaveToXML(Document);
						        TmpElement.AppendChild(TmpChildElement);
					        }
				        }
				        if (Formatter != null) {
					        Formatter.Pop();
					        Formatter.AppendElement(Result, TmpElement);
				        } else
					        Result.AppendChild(TmpElement);
			        }
			
			        // The null check matters only after Destroy. For version 1 the policy
			        // identifier is written even when it is empty.
			        if (((FSignaturePolicyIdentifier != null) && (!FSignaturePolicyIdentifier.IsEmpty())) || (FVersion == 1)) {
				        if (Formatter != null)
					        Formatter.AppendElement(Result, SignaturePolicyIdentifier, Document);
				        else {
					        TmpElement = SignaturePolicyIdentifier.SaveToXML(Document);
					        Result.AppendChild(TmpElement);
				        }
			        }
			
			        // The fields are read directly instead of through the properties, so saving
			        // never creates lazy objects as a side effect.
			        if (FSignatureProductionPlace != null && !FSignatureProductionPlace.IsEmpty())
			        {
				        if (Formatter != null) {
					        Formatter.AppendElement(Result, FSignatureProductionPlace, Document);
				        } else {
					        TmpElement = FSignatureProductionPlace.SaveToXML(Document);
					        Result.AppendChild(TmpElement);
				        }
			        }
			
			        if (FSignerRole != null && !FSignerRole.IsEmpty())
			        {
				        if (Formatter != null) {
					        Formatter.AppendElement(Result, FSignerRole, Document);
				        } else {
					        TmpElement = FSignerRole.SaveToXML(Document);
					        Result.AppendChild(TmpElement);
				        }
			        }
			
			        // The V2 parts are written under the same version rule that LoadFromXML uses
			        // to read them.
			        if ((FVersion != 1) && (FVersion != 2)) {
				        if (FSigningCertificateV2 != null && !FSigningCertificateV2.IsEmpty())
				        {
					        if (Formatter != null) {
						        Formatter.AppendElement(Result, FSigningCertificateV2, Document);
					        } else {
						        TmpElement = FSigningCertificateV2.SaveToXML(Document);
                                Result.AppendChild(TmpElement);
					        }
				        }
				
				        if (FSignatureProductionPlaceV2 != null && !FSignatureProductionPlaceV2.IsEmpty())
				        {
					        if (Formatter != null) {
						        Formatter.AppendElement(Result, FSignatureProductionPlaceV2, Document);
					        } else {
						        TmpElement = FSignatureProductionPlaceV2.SaveToXML(Document);
                                Result.AppendChild(TmpElement);
					        }
				        }
				        if (FSignerRoleV2 != null && !FSignerRoleV2.IsEmpty())
				        {
					        if (Formatter != null) {
						        Formatter.AppendElement(Result, FSignerRoleV2, Document);
					        } else {
						        TmpElement = FSignerRoleV2.SaveToXML(Document);
						        Result.AppendChild(TmpElement);
					        }
				        }
			        }
			
			        return Result;
		        }
	        }

	        /// <summary>
	        /// The text is stored as given, with no format check; SaveToXML writes it only when it
	        /// is non-empty, or always for version 1.
	        /// </summary>
	        public string SignedTime
            {
                get {
			        return FSignedTime;
		        }
                set {
			        FSignedTime = value;
		        }
	        }

	        public System.DateTime SignedTimeUTC
            {
                get {
			        TElXMLSignedSignatureProperties own = this;
			        return own.GetSignedTimeUTC();
		        }
                set {
			        TElXMLSignedSignatureProperties own = this;
			        own.SetSignedTimeUTC(value);
		        }
	        }

	        public TElXMLCertIDList SigningCertificate
            {
		        get {
			        return FSigningCertificate;
		        }
	        }

	        public TElXMLSignaturePolicyIdentifier SignaturePolicyIdentifier
            {
		        get {
			        return FSignaturePolicyIdentifier;
		        }
	        }

	        /// <summary>
	        /// The setter stores the given object, which Clear and Destroy later free. Assigning
	        /// null marks the part as absent until the getter next creates an empty one.
	        /// </summary>
	        public TElXMLSignatureProductionPlace SignatureProductionPlace
            {
                get {
			        TElXMLSignedSignatureProperties own = this;
			        return own.GetSignatureProductionPlace();
		        }
                set {
			        FSignatureProductionPlace = value;
		        }
	        }

	        public TElXMLSignerRole SignerRole
            {
                get {
			        TElXMLSignedSignatureProperties own = this;
			        return own.GetSignerRole();
		        }
                set {
			        FSignerRole = value;
		        }
	        }

	        /// <summary>
	        /// The Id attribute is written on save whenever this is non-empty, for every version,
	        /// even though loading ignores it for version 1.
	        /// </summary>
	        public string ID
            {
                get {
			        return FID;
		        }
                set {
			        TElXMLSignedSignatureProperties own = this;
			        own.SetID(value);
		        }
	        }

	        public TElXMLCertIDListV2 SigningCertificateV2
            {
		        get {
			        return FSigningCertificateV2;
		        }
	        }

	        public TElXMLSignatureProductionPlaceV2 SignatureProductionPlaceV2
            {
                get {
			        TElXMLSignedSignatureProperties own = this;
			        return own.GetSignatureProductionPlaceV2();
		        }
                set {
			        FSignatureProductionPlaceV2 = value;
		        }
	        }

	        public TElXMLSignerRoleV2 SignerRoleV2
            {
                get {
			        TElXMLSignedSignatureProperties own = this;
			        return own.GetSignerRoleV2();
		        }
                set {
			        FSignerRoleV2 = value;
		        }
	        }

            /// <summary>
            /// Returns the shared MetaClass singleton, so callers can create more instances of this
            /// type without naming it.
            /// </summary>
            public override TElXMLAdESElement.MetaClass GetMetaClass()
            {
                return TElXMLSignedSignatureProperties.MetaClass.fInstance;
            }
	    public	new class MetaClass : TElXMLAdESElement.MetaClass
	    {
            internal static readonly TElXMLSignedSignatureProperties.MetaClass fInstance = new TElXMLSignedSignatureProperties.MetaClass();

		    public MetaClass() {
		    }

            public static TElXMLSignedSignatureProperties.MetaClass Instance
            {
                get {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get {
                    return typeof(TElXMLSignedSignatureProperties);
                }
            }

		    public object @new(short AVersion) {
			    return new TElXMLSignedSignatureProperties(AVersion);
		    }


		    public object @new(short AVersion, string AName) {
			    return new TElXMLSignedSignatureProperties(AVersion, AName);
		    }


		    /// <summary>
		    /// Overrides the base factory, so code holding a TElXMLAdESElement.MetaClass gets a
		    /// TElXMLSignedSignatureProperties with the given version, name and V1.4.1 flag.
		    /// </summary>
		    public override object @new(short AVersion, string AName, bool SupportedV141) {
			    return new TElXMLSignedSignatureProperties(AVersion, AName, SupportedV141);
		    }

	    }

    }

}
