/*
 * Builds Open XML package digital signatures by choosing which package parts and relationships a
 * signature covers and by keeping signature-line setup data. AddDocument and IsDocumentSigned both
 * walk the package the same way. They start from the package-level relationships and follow
 * internal relationships from part to part through CollectDocumentParts. Relationship types listed
 * in IsOptionalRelationshipType are skipped in both walks, so core properties are covered only
 * through AddCoreProperties. FSignatureInfoV1 holds the signature-line data: AttachToSignatureView
 * fills it, and the custom object and reference overrides delegate to it. The methods that add
 * coverage need an attached package and throw once the signature has been calculated.
 */
using System;

using SBOfficePackage;
using SBOfficeXMLCore;

using SBOffice;

using SBOfficeCommon;

using SBUtils;

using SBXMLCore;
using SBXMLSec;
using SBXMLSig;

using System.ComponentModel;
using SBStringList;

namespace SBOfficeSecurity
{
    /// <summary>
    /// Handler for the OpenXML document format that adds per-part coverage and signature-line data
    /// to what the base signature handler does.
    /// </summary>
    [ToolboxItem(true)]
    public class TElOfficeOpenXMLSignatureHandler : TElOfficeOpenXMLBaseSignatureHandler
    {
        /// <summary>
        /// Created in the constructor and freed in Destroy, so it is non-null for the whole life of
        /// the handler until Destroy runs.
        /// </summary>
        private TElOfficeXMLSignatureInfoV1 FSignatureInfoV1;

        /// <summary>
        /// Fills Parts with the URI of every existing part reachable through internal, non-optional
        /// relationships. It works breadth-first from the package root and never adds a URI twice.
        /// Example: a root relationship adds A, and visiting A adds B, so Count becomes 2 and the
        /// second loop goes on to visit B.
        /// </summary>
        private void CollectDocumentParts(TElStringList Parts)
        {
            TElOfficeOpenXMLSignatureHandler __self = this;

            TElOfficePackagePart Part;
            TElOfficeOpenXMLRelationship Rel;

            string PartURI = null;
            int i, j;

            // The first pass covers only package-level relationships, whose targets are resolved
            // against the root path "/".
            for (i = 0; i <= FPackage.Relationships.Count - 1; i++)
            {
                Rel = FPackage.Relationships[i];
                if (!__self.IsOptionalRelationshipType(Rel.RelationshipType))
                {
                    if (Rel.TargetMode == TargetModeEnum.tmInternal)
                    {
                        // External targets are skipped, and each internal target is turned from an
                        // IRI into a URI before it is resolved.
                        PartURI = SBOfficeXMLCore.__Global.ResolveRelativePartURI("/", SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Rel.Target));
                        // Skipping targets that have no part in the package keeps dangling
                        // relationships out of the list. It also ensures that GetPart in the
                        // second loop and in the callers never returns null for a listed URI.
                        if ((Parts.IndexOf(PartURI) < 0) && (FPackage.GetPart(PartURI) != null))
                        {
                            Parts.Add(PartURI);
                        }
                    }
                }
            }

            // Count is read again on each pass, so parts appended inside this loop are visited
            // too; this is what makes the walk transitive.
            for (i = 0; i < Parts.Count; i++)
            {
                Part = FPackage.GetPart(Parts.get_Strings(i));
                for (j = 0; j <= Part.Relationships.Count - 1; j++)
                {
                    Rel = Part.Relationships[j];
                    if (!__self.IsOptionalRelationshipType(Rel.RelationshipType))
                    {
                        if (Rel.TargetMode == TargetModeEnum.tmInternal)
                        {
                            // A part's relationship targets are resolved against the path taken
                            // from that part's own URI, not against the root.
                            PartURI = SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Rel.Target));
                            if ((Parts.IndexOf(PartURI) < 0) && (FPackage.GetPart(PartURI) != null))
                            {
                                Parts.Add(PartURI);
                            }
                        }
                    }
                }
            }
            // Releases PartURI, which was last set on any pass that resolved a target.
            SBUtils.__Global.ReleaseString(ref PartURI);
        }

        /// <summary>
        /// Returns true for seven fixed relationship type URIs: the signature, origin, certificate,
        /// extended-properties, core-properties, custom XML and custom XML properties types. Both
        /// document walks leave these relationships and their targets out, so they are never
        /// covered by AddDocument.
        /// </summary>
        private bool IsOptionalRelationshipType(string RelType)
        {
            return (RelType == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature") || (RelType == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin") ||
    		       (RelType == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate") || (RelType == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties") ||
    		       (RelType == "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties") || (RelType == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml") ||
    		       (RelType == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXmlProps");
        }     

        /// <summary>
        /// Returns the attached view only when it is a signature line; any other view kind, or no
        /// view at all, gives null.
        /// </summary>
        private TElOfficeOpenXMLSignatureLine GetSignatureLine()
        {
            TElOfficeOpenXMLSignatureLine Result;
            if (FSignatureView is TElOfficeOpenXMLSignatureLine)
                Result = (TElOfficeOpenXMLSignatureLine)FSignatureView;
            else
                Result = null;
            return Result;
        }

        /// <summary>
        /// Checking and creating the custom references, and creating and loading the custom
        /// objects, are all handed to the signature info object. Its state therefore has to be
        /// filled in before signing and is filled from the objects when a signature is loaded.
        /// </summary>
        protected override bool CheckCustomReferences(TElXMLReferenceList Refs)
        {
            return FSignatureInfoV1.CheckReferences(Refs);
        }

        protected override void CreateCustomObjects(TElXMLObjectList Objects, string Target, TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            FSignatureInfoV1.CreateObjects(Objects, Target, Document, Formatter);
        }

        protected override void CreateCustomReferences(TElXMLReferenceList Refs)
        {
            TElOfficeOpenXMLSignatureHandler __self = this;
            // The handler's current digest method is passed on, so the info references are hashed
            // the same way as the signed parts.
            FSignatureInfoV1.CreateReferences(Refs, __self.DigestMethod);
        }

        protected override void LoadCustomObjects(TElXMLObjectList Objects)
        {
            FSignatureInfoV1.LoadFromObjectList(Objects);
        }

        /// <summary>
        /// For a signature line, marks the info as included, copies the line ID into SetupID and
        /// takes over the provider and suggested-signer fields. Other view kinds are handed to the
        /// base class.
        /// </summary>
        protected internal override void AttachToSignatureView(TElOfficeOpenXMLSignatureView ASignatureView)
        {			
            TElOfficeOpenXMLSignatureHandler __self = this;

            if (ASignatureView is TElOfficeOpenXMLSignatureLine)
            {
                TElOfficeOpenXMLSignatureLine signatureLine = ASignatureView as TElOfficeOpenXMLSignatureLine;

                __self.SignatureInfoV1.Included = true;
                __self.SignatureInfoV1.SetupID = signatureLine.ID;

                // A null or empty provider ID is replaced by a constant GUID string, so
                // SignatureProviderId is never left empty for a line.
                if ((signatureLine.SignatureProviderId != null) && (signatureLine.SignatureProviderId.Length > 0))
                    __self.SignatureInfoV1.SignatureProviderId = signatureLine.SignatureProviderId;
                else
                    __self.SignatureInfoV1.SignatureProviderId = "{00000000-0000-0000-0000-000000000000}";

                __self.SignatureInfoV1.SignatureProviderUrl = signatureLine.SignatureProviderUrl;

                __self.SignatureInfoV1.DelegateSuggestedSigner = signatureLine.SuggestedSigner;
                __self.SignatureInfoV1.DelegateSuggestedSigner2 = signatureLine.SuggestedSigner2;
                __self.SignatureInfoV1.DelegateSuggestedSignerEmail = signatureLine.SuggestedSignerEmail;

                // Storing the view is what makes the SignatureLine property return this line
                // afterwards.
                FSignatureView = ASignatureView;
            }
            else
                base.AttachToSignatureView(ASignatureView);
		}

		/// <summary>
		/// Clears only SetupID and the stored view, and leaves Included and the other copied fields
		/// as they were. For a line with a nonempty ID, IsAttachedToSignatureView then returns
		/// false.
		/// </summary>
		protected internal override void DetachFromSignatureView(TElOfficeOpenXMLSignatureView ASignatureView)
        {
            TElOfficeOpenXMLSignatureHandler __self = this;
            
            if (ASignatureView is TElOfficeOpenXMLSignatureLine)
            {
                __self.SignatureInfoV1.SetupID = "";

                FSignatureView = null;
            }
            else
                base.DetachFromSignatureView(ASignatureView);
        }

        /// <summary>
        /// For a line, attachment means the info is included and SetupID equals the line's ID. Any
        /// other view kind gives false here without asking the base class.
        /// </summary>
        protected internal override bool IsAttachedToSignatureView(TElOfficeOpenXMLSignatureView ASignatureView)
        {
            TElOfficeOpenXMLSignatureHandler __self = this;

            bool Result;

            if (ASignatureView is TElOfficeOpenXMLSignatureLine)
            {
                Result = __self.SignatureInfoV1.Included && (__self.SignatureInfoV1.SetupID == ((TElOfficeOpenXMLSignatureLine)(ASignatureView)).ID);
            }
            else
                Result = false;

            return Result;
        }

        /// <summary>
        /// Accepts only the OpenXML document format combined with the digital-signature
        /// relationship type; every other pairing returns false.
        /// </summary>
        protected internal override bool IsSignatureTypeSupported(string RelType, TSBOfficeDocumentFormat DocumentFormat)
        {
            return (DocumentFormat == TSBOfficeDocumentFormat.OpenXML) && 
                (RelType == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
        }

        /// <summary>
        /// Gives a fresh handler with no owner and an empty signature info object.
        /// </summary>
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOfficeOpenXMLSignatureHandler();
        }

        public TElOfficeOpenXMLSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
            // The info object must exist before any attach, reset or reference call, since those
            // use it without a null check.
            FSignatureInfoV1 = new TElOfficeXMLSignatureInfoV1();
        }

        /// <summary>
        /// Creates a handler with a null owner.
        /// </summary>
        public TElOfficeOpenXMLSignatureHandler() : this(null)
        {
        }

        /// <summary>
        /// Reset runs first so the info is cleared while it still exists; the object is then freed
        /// and the field set to null before the base destroy.
        /// </summary>
        public override void Destroy()
        {
            Reset();

            object ___fSignatureInfoV1 = FSignatureInfoV1;
            SBUtils.__Global.FreeAndNil(ref ___fSignatureInfoV1);
            FSignatureInfoV1 = (TElOfficeXMLSignatureInfoV1)___fSignatureInfoV1;

            base.Destroy();
        }

        /// <summary>
        /// Returns a fixed display name that does not depend on any state.
        /// </summary>
        public override string GetName()
        {
            string result = "Open XML Digital Signature";
            return result;
        }

        public override void Reset()
        {
            base.Reset();
            // The null check lets Reset be called safely after Destroy has already freed the info
            // object.
            if (FSignatureInfoV1 != null)
                FSignatureInfoV1.Clear();
        }

        /// <summary>
        /// Signs the core properties, which AddDocument skips because their relationship type
        /// counts as optional. It adds the target part, if present, and records the relationship ID
        /// in the signed relationship part for the package root. It returns quietly when there is
        /// no internal core-properties relationship with a target.
        /// </summary>
        public override void AddCoreProperties()
        {           
            TElOfficeOpenXMLSignatureHandler __self = this;

            TElOfficeOpenXMLSignedRelationshipPart signedPart;
            TElOfficePackagePart part;

            TElOfficeOpenXMLRelationship rel;

            if (__self.IsCalculated)
                throw new EElOfficeSecurityError(733490, "Cannot modify signed parts (signature already calculated)");

            if (FPackage == null)
                throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");

            rel = FPackage.Relationships.GetRelationshipByType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
            if ((rel == null) || (rel.TargetMode != TargetModeEnum.tmInternal) || (rel.Target == null) || (rel.Target.Length == 0))
                return;

            part = FPackage.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI("/", SBOfficeXMLCore.__Global.ConvertPartIRIToURI(rel.Target)));
            // If the target part is missing, only the relationship ID is recorded, with no signed
            // part for its content.
            if (part != null)
                __self.AddPart(part);

            // An existing root relationship entry, such as one made by AddDocument, is reused so
            // the ID is added to it rather than to a second entry.
            signedPart = __self.GetSignedRelationshipPartByPartURI("/");
            if (signedPart == null)
            {
                signedPart = new TElOfficeOpenXMLSignedRelationshipPart(this, SBOfficeXMLCore.__Global.GetRelationshipURI("/"),
                                                  "application/vnd.openxmlformats-package.relationships+xml",
                                                  "/");

                signedPart.FDigestMethod = FDigestMethod;
                FSignedParts.Add(signedPart);
            }
            signedPart.AddSourceId(rel.ID);
        }

        /// <summary>
        /// Adds coverage for the main document. It creates one relationship entry for the package
        /// root listing its non-optional relationship IDs. Then, for each part found by
        /// CollectDocumentParts, it adds a relationship entry when the part has non-optional
        /// relationships and a content entry for the part itself.
        /// </summary>
        public override void AddDocument()
        {
            TElOfficeOpenXMLSignatureHandler __self = this;

            TElOfficeOpenXMLSignedRelationshipPart signedPart;
            TElOfficeOpenXMLSignedPart signedPart2;

            TElOfficePackagePart part;

            TElStringList parts;

            string type = null;
            int i, j;

            if (__self.IsCalculated)
                throw new EElOfficeSecurityError(733490, "Cannot modify signed parts (signature already calculated)");

            if (FPackage == null)
                throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");

            signedPart = new TElOfficeOpenXMLSignedRelationshipPart(this, "/_rels/.rels",
                                              "application/vnd.openxmlformats-package.relationships+xml",
                                              "/");
            signedPart.FDigestMethod = FDigestMethod;
            // Optional relationships are left out of the root entry, so signature and
            // core-properties relationships are not covered by this method.
            for (i = 0; i <= FPackage.Relationships.Count - 1; i++)
                if (!__self.IsOptionalRelationshipType(FPackage.Relationships[i].RelationshipType))
                    signedPart.AddSourceId(FPackage.Relationships[i].ID);
            FSignedParts.Add(signedPart);

            parts = new TElStringList();
            try
            {
                __self.CollectDocumentParts(parts);

                for (i = 0; i <= parts.Count - 1; i++)
                {
                    // Never null, because CollectDocumentParts lists only URIs for which GetPart
                    // found a part.
                    part = FPackage.GetPart(parts.get_Strings(i));
                    // A part with no relationships gets only its content entry.
                    if (part.Relationships.Count > 0)
                    {
                        signedPart = new TElOfficeOpenXMLSignedRelationshipPart(this, SBOfficeXMLCore.__Global.GetRelationshipURI(part.URI),
                            "application/vnd.openxmlformats-package.relationships+xml",
                            part.URI);
                        signedPart.FDigestMethod = FDigestMethod;
                        for (j = 0; j <= part.Relationships.Count - 1; j++)
                        {
                            type = part.Relationships[j].RelationshipType;
                            if (!__self.IsOptionalRelationshipType(type))
                                signedPart.AddSourceId(part.Relationships[j].ID);
                        }
                        // Example: a part whose only relationship is customXml ends with
                        // SourceIdCount 0, so its entry is freed instead of being added empty.
                        if (signedPart.SourceIdCount > 0)
                            FSignedParts.Add(signedPart);
                        else
                        {
                            object ___signedPart = signedPart;
                            SBUtils.__Global.FreeAndNil(ref ___signedPart);
                            signedPart = (TElOfficeOpenXMLSignedRelationshipPart)___signedPart;
                        }
                    }

                    // Every collected part is covered as content, whether or not it has
                    // relationships.
                    signedPart2 = new TElOfficeOpenXMLSignedPart(this, part.URI, part.ContentType);
                    signedPart2.FDigestMethod = FDigestMethod;
                    FSignedParts.Add(signedPart2);
                }
            }
            finally
            {
                // The finally block frees the parts list and releases the type string, even when
                // adding a part throws.
                object ___parts = parts;
                SBUtils.__Global.FreeAndNil(ref ___parts);
                parts = (TElStringList)___parts;
                SBUtils.__Global.ReleaseString(ref type);
            }
        }

        /// <summary>
        /// Returns true only when a root relationship entry exists, the core-properties target part
        /// is signed and that entry lists the relationship's ID. A missing relationship or part
        /// gives false.
        /// </summary>
        public override bool IsCorePropertiesSigned()
        {
            TElOfficeOpenXMLSignatureHandler __self = this;

            bool Result = false;

            TElOfficeOpenXMLSignedRelationshipPart signedPart;
            TElOfficePackagePart part;

            TElOfficeOpenXMLRelationship rel;

            if (FPackage == null)
                throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");

            // walking through the core properties part & relationship
            signedPart = __self.GetSignedRelationshipPartByPartURI("/");
            if (signedPart != null)
            {
                rel = FPackage.Relationships.GetRelationshipByType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
                if ((rel == null) || (rel.TargetMode != TargetModeEnum.tmInternal) || (rel.Target == null) || (rel.Target.Length == 0))
                    return Result;
                part = FPackage.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI("/", SBOfficeXMLCore.__Global.ConvertPartIRIToURI(rel.Target)));
                if(part != null)
                    Result = __self.IsPartSigned(part);
                // If the part lookup failed, Result is still false here, so only the ID check can
                // no longer make it true.
                Result = Result && signedPart.HasSourceId(rel.ID);
            }

            return Result;
        }

        /// <summary>
        /// Checks that the current signature covers everything AddDocument would add. It walks the
        /// same relationships and the same parts and returns false at the first relationship or
        /// part that is not covered.
        /// </summary>
        public override bool IsDocumentSigned()
        {

            TElOfficeOpenXMLSignatureHandler __self = this;

            bool Result = false;

            int i, j;

            TElOfficeOpenXMLSignedRelationshipPart signedPart;
            TElOfficePackagePart part;

            TElStringList documentParts;

            string type;

            if (FPackage == null)
                throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");

            signedPart = __self.GetSignedRelationshipPartByPartURI("/");
            if (signedPart != null)
            {
                // checking package
                for (i = 0; i <= FPackage.Relationships.Count - 1; i++)
                {
                    type = FPackage.Relationships[i].RelationshipType;
                    if (!__self.IsOptionalRelationshipType(type))
                        if ((signedPart.SourceTypeCount > 0 || signedPart.SourceIdCount > 0) && !signedPart.HasSourceType(type) && !signedPart.HasSourceId(FPackage.Relationships[i].ID))
                            return Result;
                }
            }
            else
                return Result;

            // checking parts
            documentParts = new TElStringList();
            try
            {
                __self.CollectDocumentParts(documentParts);
                for (i = 0; i <= documentParts.Count - 1; i++)
                {
                    part = FPackage.GetPart(documentParts.get_Strings(i));

                    // the simplist format check first
                    if (!__self.IsPartSigned(part))
                        return Result;

                    // now checking parts relationships
                    // checking part's relationship properties
                    if (part.Relationships.Count > 0)
                    {
                        signedPart = __self.GetSignedRelationshipPartByPartURI(part.URI);
                        for (j = 0; j <= part.Relationships.Count - 1; j++)
                        {
                            type = part.Relationships[j].RelationshipType;
                            if (!__self.IsOptionalRelationshipType(type))
                                if ((signedPart == null) || ((signedPart.SourceTypeCount > 0 || signedPart.SourceIdCount > 0) && !signedPart.HasSourceType(type) &&
                                    !signedPart.HasSourceId(part.Relationships[j].ID)))
                                    return Result;
                        }
                    }

                }
                
                // Reached only when the root and every collected part have passed, so any early
                // return leaves the result false.
                Result = true;
            }
            finally
            {
                object ___documentParts = documentParts;
                SBUtils.__Global.FreeAndNil(ref ___documentParts);
                documentParts = (TElStringList)___documentParts;
            }

            return Result;
        }

        /// <summary>
        /// Gives the info object owned by the handler; it is the same instance from construction
        /// until Destroy.
        /// </summary>
        public TElOfficeXMLSignatureInfoV1 SignatureInfoV1
        {
            get
            {
                return FSignatureInfoV1;
            }
        }

        /// <summary>
        /// Null unless the attached view is a signature line.
        /// </summary>
        public TElOfficeOpenXMLSignatureLine SignatureLine
        {
            get
            {
                TElOfficeOpenXMLSignatureHandler __self = this;
                return __self.GetSignatureLine();
            }
        }

        public override TElOfficeOpenXMLBaseSignatureHandler.MetaClass GetMetaClass()
        {
            // Returns the shared metaclass singleton rather than a new object.
            return MetaClass.fInstance;
        }
        
         /// <summary>
         /// Type descriptor that reports this handler type as ActualType and creates handler
         /// instances, with or without an owner.
         /// </summary>
         public new class MetaClass : TElOfficeOpenXMLBaseSignatureHandler.MetaClass
        {
            #region Constructors
             public MetaClass() : base()
            {
            }
            #endregion 

            #region Type-dependent
            internal static readonly MetaClass fInstance = null;
            public static new MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElOfficeOpenXMLSignatureHandler);
                }
            }

            static MetaClass()
            {
                // The static constructor builds the single instance that Instance and GetMetaClass
                // return.
                fInstance = new MetaClass();
            }

            public override object @new(TSBComponentBase Owner)
            {
                return new TElOfficeOpenXMLSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOfficeOpenXMLSignatureHandler();
            }
            #endregion
        };
    }
}
