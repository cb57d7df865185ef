/*
 * Works out which parts and relationship parts of an XPS package a document signature must cover,
 * and uses that set both to add references and to check an existing signature. The walk starts at
 * the package root relationships, goes to the fixed document sequence, then each fixed document,
 * then each page. Along the way it fills a string list of part URIs and a list of signed
 * relationship parts, each with the relationship types it must cover. AddDocument moves these into
 * the handler's signed parts, while IsDocumentSigned rebuilds them and compares them with what is
 * already signed. Methods that change the signature throw when no package is attached or the
 * signature is already calculated.
 */
namespace SBOfficeSecurity
{
	/// <summary>
	/// Signature handler for the OpenXPS format; the constructor makes certificates go into a
	/// separate certificate part by default.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class TElOfficeOpenXPSSignatureHandler : TElOfficeOpenXMLBaseSignatureHandler
	{
		/// <summary>
		/// Adds a page part, its thumbnail and the targets of its required-resource and
		/// story-fragment relationships to Parts, skipping URIs already listed; a page URI that is
		/// not in the package leaves both lists unchanged.
		/// </summary>
		private void CollectFixedDocumentPagesParts(string URI, SBStringList.TElStringList Parts, System.Collections.ArrayList RelParts)
		{
			SBOfficePackage.TElOfficePackagePart part;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart relPart;
			string relPartURI = null;
			part = FPackage.GetPart(URI);
			if (part == null)
			{
				return;
			}
			if (Parts.IndexOf(URI) < 0)
			{
				Parts.Add(URI);
			}
			
			// Reuses a matching entry of RelParts so that a page reached twice adds no second
			// relationship part; otherwise a new one is created below.
			relPart = null;
			for (int i = 0; i <= RelParts.Count - 1; i++)
			{
				if (SBOfficeXMLCore.__Global.ComparePartURI((RelParts[i] as TElOfficeOpenXMLSignedRelationshipPart).URI, URI) == 0)
				{
					relPart = RelParts[i] as TElOfficeOpenXMLSignedRelationshipPart;
					break;
				}
			}
			if (relPart == null)
			{
				// The new relationship part takes the handler's digest method, so its reference is
				// hashed like the others.
				relPart = new TElOfficeOpenXMLSignedRelationshipPart(null, SBOfficeXMLCore.__Global.GetRelationshipURI(part.URI), "application/vnd.openxmlformats-package.relationships+xml", part.URI);
				relPart.FDigestMethod = FDigestMethod;
				RelParts.Add(relPart);
			}
			// These source types are recorded even when the page has no such relationship;
			// IsDocumentSigned later requires the signed relationship part to list each of them.
			relPart.AddSourceType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			relPart.AddSourceType("http://schemas.microsoft.com/xps/2005/06/storyfragments");
			relPart.AddSourceType("http://schemas.microsoft.com/xps/2005/06/required-resource");
			SBOfficePackage.TElOfficePackagePart tmpPart;
			tmpPart = FPackage.GetRelatedPartByType(part, "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			if ((tmpPart != null) && (Parts.IndexOf(tmpPart.URI) < 0))
			{
				Parts.Add(tmpPart.URI);
			}
			// Only required-resource and story-fragment targets are followed. Targets are relative
			// IRIs, so each is converted to a URI and resolved against the page's folder; for
			// example, ../Resources/a.ttf from /Documents/1/Pages/1.fpage would give
			// /Documents/1/Resources/a.ttf.
			for (int i = 0; i <= part.Relationships.Count - 1; i++)
			{
				if ((part.Relationships[i].RelationshipType == "http://schemas.microsoft.com/xps/2005/06/required-resource") || (part.Relationships[i].RelationshipType == "http://schemas.microsoft.com/xps/2005/06/storyfragments"))
				{
					relPartURI = SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(part.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(part.Relationships[i].Target));
					// Targets with no part in the package are skipped, so external or missing
					// resources never enter the list.
					if ((FPackage.GetPart(relPartURI) != null) && (Parts.IndexOf(relPartURI) < 0))
					{
						Parts.Add(relPartURI);
					}
				}
			}
			SBUtils.__Global.ReleaseString(ref relPartURI);
		}

		/// <summary>
		/// Same walk for a fixed document: it adds its thumbnail, signature-definitions and
		/// document-structure parts, then parses its XML for page references and collects each page
		/// through CollectFixedDocumentPagesParts. Restricted-font is only recorded as a source
		/// type; its targets are not added to Parts here.
		/// </summary>
		private void CollectFixedDocumentParts(string URI, SBStringList.TElStringList Parts, System.Collections.ArrayList RelParts)
		{
			SBOfficePackage.TElOfficePackagePart part;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart relPart;
			SBOfficeXMLCore.TElOfficeXMLFixedDocument fixedDoc;
			SBXMLCore.TElXMLDOMDocument xmlDoc;
			string relPartURI = null;
			System.IO.Stream stream;
			part = FPackage.GetPart(URI);
			if (part == null)
			{
				return;
			}
			if (Parts.IndexOf(URI) < 0)
			{
				Parts.Add(URI);
			}
			
			relPart = null;
			for (int i = 0; i <= RelParts.Count - 1; i++)
			{
				if (SBOfficeXMLCore.__Global.ComparePartURI((RelParts[i] as TElOfficeOpenXMLSignedRelationshipPart).URI, URI) == 0)
				{
					relPart = RelParts[i] as TElOfficeOpenXMLSignedRelationshipPart;
					break;
				}
			}
			if (relPart == null)
			{
				relPart = new TElOfficeOpenXMLSignedRelationshipPart(null, SBOfficeXMLCore.__Global.GetRelationshipURI(part.URI), "application/vnd.openxmlformats-package.relationships+xml", part.URI);
				relPart.FDigestMethod = FDigestMethod;
				RelParts.Add(relPart);
			}
			relPart.AddSourceType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			relPart.AddSourceType("http://schemas.microsoft.com/xps/2005/06/signature-definitions");
			relPart.AddSourceType("http://schemas.microsoft.com/xps/2005/06/restricted-font");
			relPart.AddSourceType("http://schemas.microsoft.com/xps/2005/06/documentstructure");
			SBOfficePackage.TElOfficePackagePart tmpPart;
			tmpPart = FPackage.GetRelatedPartByType(part, "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			if ((tmpPart != null) && (Parts.IndexOf(tmpPart.URI) < 0))
			{
				Parts.Add(tmpPart.URI);
			}
			tmpPart = FPackage.GetRelatedPartByType(part, "http://schemas.microsoft.com/xps/2005/06/signature-definitions");
			if ((tmpPart != null) && (Parts.IndexOf(tmpPart.URI) < 0))
			{
				Parts.Add(tmpPart.URI);
			}
			tmpPart = FPackage.GetRelatedPartByType(part, "http://schemas.microsoft.com/xps/2005/06/documentstructure");
			if ((tmpPart != null) && (Parts.IndexOf(tmpPart.URI) < 0))
			{
				Parts.Add(tmpPart.URI);
			}
			// The stream is closed in the outer finally, so the part is released even when loading
			// the XML throws.
			stream = part.GetStream();
			try
			{
				// Rewinds the stream, which may already have been read.
				stream.Position = 0;
				xmlDoc = new SBXMLCore.TElXMLDOMDocument();
				fixedDoc = new SBOfficeXMLCore.TElOfficeXMLFixedDocument();
				try
				{
					xmlDoc.LoadFromStream(stream);
					fixedDoc.LoadFromXML(xmlDoc.DocumentElement);
					for (int i = 0; i <= fixedDoc.Count - 1; i++)
					{
						// Each page Source is relative to the fixed document's folder, not the
						// package root.
						relPartURI = SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(part.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(fixedDoc[i].Source));
						CollectFixedDocumentPagesParts(relPartURI, Parts, RelParts);
					}
				}
				finally
				{
					// FreeAndNil takes an object by reference, so each typed variable goes through
					// a temporary and is read back as null.
					object TempObj = fixedDoc;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					fixedDoc = (SBOfficeXMLCore.TElOfficeXMLFixedDocument)TempObj;
					TempObj = xmlDoc;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					xmlDoc = (SBXMLCore.TElXMLDOMDocument)TempObj;
				}
			}
			finally
			{
				part.CloseStream();
				SBUtils.__Global.ReleaseString(ref relPartURI);
			}
		}

		/// <summary>
		/// Entry point of the walk. It first records the package thumbnail and the root
		/// relationship part (source "/") with the thumbnail and fixed-representation types. If the
		/// package has no fixed-representation target it returns with only these. The callers pass
		/// new, empty lists, so the first adds need no duplicate check.
		/// </summary>
		private void CollectXPSDocumentParts(SBStringList.TElStringList Parts, System.Collections.ArrayList RelParts)
		{
			SBOfficePackage.TElOfficePackagePart part, tmpPart;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart relPart;
			SBOfficeXMLCore.TElOfficeXMLFixedDocumentSequence fixedDocSeq;
			SBXMLCore.TElXMLDOMDocument xmlDoc;
			string docURI = null;
			System.IO.Stream stream;
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			tmpPart = FPackage.GetPackageRelatedPartByType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			if (tmpPart != null)
			{
				Parts.Add(tmpPart.URI);
			}
			// Using "/" as the source URI is what lets IsCorePropertiesSigned find this part
			// through GetSignedRelationshipPartByPartURI("/").
			relPart = new TElOfficeOpenXMLSignedRelationshipPart(null, "/_rels/.rels", "application/vnd.openxmlformats-package.relationships+xml", "/");
			relPart.FDigestMethod = FDigestMethod;
			relPart.AddSourceType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			relPart.AddSourceType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
			RelParts.Add(relPart);
			part = FPackage.GetPackageRelatedPartByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
			if (part == null)
			{
				return;
			}
			Parts.Add(part.URI);
			tmpPart = FPackage.GetRelatedPartByType(part, "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			if ((tmpPart != null) && (Parts.IndexOf(tmpPart.URI) < 0))
			{
				Parts.Add(tmpPart.URI);
			}
			// The sequence's own relationship part covers only thumbnails; the fixed documents it
			// lists are reached through its XML content rather than through relationships.
			relPart = new TElOfficeOpenXMLSignedRelationshipPart(null, SBOfficeXMLCore.__Global.GetRelationshipURI(part.URI), "application/vnd.openxmlformats-package.relationships+xml", part.URI);
			relPart.FDigestMethod = FDigestMethod;
			relPart.AddSourceType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
			RelParts.Add(relPart);
			stream = part.GetStream();
			try
			{
				stream.Position = 0;
				xmlDoc = new SBXMLCore.TElXMLDOMDocument();
				fixedDocSeq = new SBOfficeXMLCore.TElOfficeXMLFixedDocumentSequence();
				try
				{
					xmlDoc.LoadFromStream(stream);
					fixedDocSeq.LoadFromXML(xmlDoc.DocumentElement);
					for (int i = 0; i <= fixedDocSeq.Count - 1; i++)
					{
						// Each sequence entry is a document reference resolved against the
						// sequence part's folder.
						docURI = SBOfficeXMLCore.__Global.ResolveRelativePartURI(SBOfficeXMLCore.__Global.GetPartURIPath(part.URI), SBOfficeXMLCore.__Global.ConvertPartIRIToURI(fixedDocSeq[i]));
						CollectFixedDocumentParts(docURI, Parts, RelParts);
					}
				}
				finally
				{
					object TempObj = fixedDocSeq;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					fixedDocSeq = (SBOfficeXMLCore.TElOfficeXMLFixedDocumentSequence)TempObj;
					TempObj = xmlDoc;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					xmlDoc = (SBXMLCore.TElXMLDOMDocument)TempObj;
				}
			}
			finally
			{
				part.CloseStream();
				SBUtils.__Global.ReleaseString(ref docURI);
			}
		}
		/// <summary>
		/// Returns the attached view only when it is an XPS signature definition, otherwise null;
		/// this backs the SignatureDefinition property.
		/// </summary>
		private SBOffice.TElOfficeOpenXPSSignatureDefinition GetSignatureDefinition()
		{
			SBOffice.TElOfficeOpenXPSSignatureDefinition result;
			if (FSignatureView is SBOffice.TElOfficeOpenXPSSignatureDefinition)
			{
				result = (FSignatureView as SBOffice.TElOfficeOpenXPSSignatureDefinition);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// XPS signatures add no custom objects or references, so any reference list is accepted
		/// and the three creation and loading hooks below do nothing.
		/// </summary>
		protected override bool CheckCustomReferences(SBXMLSec.TElXMLReferenceList Refs)
		{
			return true;
		}

		protected override void CreateCustomObjects(SBXMLSig.TElXMLObjectList Objects, string Target, SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
		}

		protected override void CreateCustomReferences(SBXMLSec.TElXMLReferenceList Refs)
		{
		}

		protected override void LoadCustomObjects(SBXMLSig.TElXMLObjectList Objects)
		{
		}

		/// <summary>
		/// For an XPS signature definition, the signature id is the spot ID encoded as an XML name,
		/// and the signature part name is the spot GUID's 16 ToByteArray bytes as lower-case text
		/// plus ".sig". ToByteArray stores the first three GUID fields little-endian, so the byte
		/// order differs from the GUID's usual text form. Any other view goes to the base handler.
		/// </summary>
		protected internal override void AttachToSignatureView(SBOffice.TElOfficeOpenXMLSignatureView ASignatureView)
		{
			if (ASignatureView is SBOffice.TElOfficeOpenXPSSignatureDefinition)
			{
				FSignatureId = SBOfficeXMLCore.__Global.EncodeXMLNameSimple((ASignatureView as SBOffice.TElOfficeOpenXPSSignatureDefinition).SpotID);
				try
				{
					System.Guid tmpGUID = (ASignatureView as SBOffice.TElOfficeOpenXPSSignatureDefinition).SpotIDGUID;
					FSignatureName = SBStrUtils.__Global.StringToLowerInvariant(SBUtils.__Global.BinaryToString(tmpGUID.ToByteArray())) + ".sig";
				}
				catch (System.Exception E)
				{
					// When DefaultExceptionHandler returns false the error is swallowed, and the
					// signature name is left empty.
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
					FSignatureName = "";
				}
				FSignatureView = ASignatureView;
			}
			else
			{
				base.AttachToSignatureView(ASignatureView);
			}
		}

		/// <summary>
		/// Detaching a signature definition resets the signature id to "idSignature1" and drops the
		/// view; other views are handled by the base class.
		/// </summary>
		protected internal override void DetachFromSignatureView(SBOffice.TElOfficeOpenXMLSignatureView ASignatureView)
		{
			if (ASignatureView is SBOffice.TElOfficeOpenXPSSignatureDefinition)
			{
				FSignatureId = "idSignature1";
				FSignatureView = null;
			}
			else
			{
				base.DetachFromSignatureView(ASignatureView);
			}
		}

		/// <summary>
		/// Decodes the stored id, reversing the encoding from AttachToSignatureView, before
		/// comparing it with the spot ID. Views of any other type are never reported as attached,
		/// and the base class is not asked.
		/// </summary>
		protected internal override bool IsAttachedToSignatureView(SBOffice.TElOfficeOpenXMLSignatureView ASignatureView)
		{
			bool result;
			if (ASignatureView is SBOffice.TElOfficeOpenXPSSignatureDefinition)
			{
				result = (SBOfficeXMLCore.__Global.DecodeXMLName(FSignatureId) == (ASignatureView as SBOffice.TElOfficeOpenXPSSignatureDefinition).SpotID);
			}
			else
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Supported only for OpenXPS documents whose signature relationship type is the package
		/// digital-signature type.
		/// </summary>
		protected internal override bool IsSignatureTypeSupported(string RelType, SBOfficeCommon.TSBOfficeDocumentFormat DocumentFormat)
		{
			bool result;
			result = (DocumentFormat == SBOfficeCommon.TSBOfficeDocumentFormat.OpenXPS) && (RelType == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
			return result;
		}

		/// <summary>
		/// The new handler is created without an owner.
		/// </summary>
		protected internal override SBOffice.TElOfficeCustomSecurityHandler NewInstance()
		{
			return new TElOfficeOpenXPSSignatureHandler();
		}

		public TElOfficeOpenXPSSignatureHandler(SBUtils.TSBComponentBase Owner) : base(Owner)
		{
			FEmbedCertificateDefault = SBOfficeCommon.TSBOfficeOpenXMLEmbedCertificate.InCertificatePart;
		}

		public TElOfficeOpenXPSSignatureHandler() : this(null)
		{
		}
		
		public override string GetName()
		{
			return "Open XPS Digital Signature";
		}
		/// <summary>
		/// Adds the core properties part when the package has one. It registers the core-properties
		/// type on the root relationship part in every case, so that relationship is signed even
		/// when the part is missing.
		/// </summary>
		public override void AddCoreProperties()
		{
			SBOfficePackage.TElOfficePackagePart part;
			if (IsCalculated)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733490, "Cannot modify signed parts (signature already calculated)");
			}
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			part = FPackage.GetPackageRelatedPartByType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
			if (part != null)
			{
				AddPart(part);
			}
			AddPartRelationshipSourceType("/", "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
		}

		/// <summary>
		/// Collects into temporary lists, adds each part through AddPart, and then hands each
		/// relationship part to FSignedParts after pointing its FHandler here. Clearing relParts
		/// after the transfer keeps the finally block from freeing parts that FSignedParts now
		/// holds. If AddPart throws first, all relationship parts are still in relParts and are
		/// freed there.
		/// </summary>
		public override void AddDocument()
		{
			SBStringList.TElStringList parts;
			System.Collections.ArrayList relParts;
			if (IsCalculated)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733490, "Cannot modify signed parts (signature already calculated)");
			}
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			parts = new SBStringList.TElStringList();
			relParts = new System.Collections.ArrayList();
			try
			{
				CollectXPSDocumentParts(parts, relParts);
				for (int i = 0; i <= parts.Count - 1; i++)
				{
					AddPart(parts[i]);
				}
				for (int i = 0; i <= relParts.Count - 1; i++)
				{
					(relParts[i] as TElOfficeOpenXMLSignedRelationshipPart).FHandler = this;
					FSignedParts.Add(relParts[i]);
				}
				relParts.Clear();
			}
			finally
			{
				for (int i = 0; i <= relParts.Count - 1; i++)
				{
					(relParts[i] as TElOfficeOpenXMLSignedRelationshipPart).Free();
					relParts[i] = null;
				}
				object TempObj = relParts;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				relParts = (System.Collections.ArrayList)TempObj;
				TempObj = parts;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				parts = (SBStringList.TElStringList)TempObj;
			}
		}
		
		/// <summary>
		/// Needs an origin part. It registers the signature relationship type on the origin part's
		/// relationships so that the link to this signature is signed.
		/// </summary>
		public void AddSignatureOrigin()
		{
			if (IsCalculated)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733490, "Cannot modify signed parts (signature already calculated)");
			}
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			if (FOriginPart == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733231, "Digital Signature Origin part not found");
			}
			AddPartRelationshipSourceType(FOriginPart.URI, "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
		}
		
		/// <summary>
		/// False when the root relationship part is not signed or lacks the core-properties type.
		/// If that type is present but the package has no core properties part, the result stays
		/// true; otherwise the part itself must be signed.
		/// </summary>
		public override bool IsCorePropertiesSigned()
		{
			bool result;
			SBOfficePackage.TElOfficePackagePart part;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart originPart;
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			originPart = GetSignedRelationshipPartByPartURI("/");
			if (originPart != null)
			{
				result = originPart.HasSourceType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
				if (!result)
				{
					return result;
				}
				part = FPackage.GetPackageRelatedPartByType("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
				if (part != null)
				{
					result = IsPartSigned(part);
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the expected lists and runs three checks. Each expected part must be signed or
		/// have a content type that may stay unsigned. Each signed non-relationship part outside
		/// the expected set must also be of such a type. Each expected relationship part must be
		/// signed as a relationship part and must list every expected source type; extra types in
		/// the signed part are allowed. The early returns still pass through the finally block,
		/// which frees the temporary lists.
		/// </summary>
		public override bool IsDocumentSigned()
		{
			bool result = true;
			SBStringList.TElStringList parts;
			System.Collections.ArrayList relParts;
			SBOfficePackage.TElOfficePackagePart part;
			SBOfficeSecurity.TElOfficeOpenXMLSignedPart signedPart;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart relSignedPart;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart relPart;
			int i;
			int j;
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			parts = new SBStringList.TElStringList();
			relParts = new System.Collections.ArrayList();
			try
			{
				CollectXPSDocumentParts(parts, relParts);
				for (i = 0; i <= parts.Count - 1; i++)
				{
					if (GetSignedPartByURI(parts[i]) == null)
					{
						part = FPackage.GetPart(parts[i]);
						// An expected URI with no part in the package also fails this check, since
						// its content type cannot be tested.
						if ((part == null) || (!MayStayUnsigned(part.ContentType)))
						{
							result = false;
							return result;
						}
					}
				}
				for (i = 0; i <= FSignedParts.Count - 1; i++)
				{
					signedPart = (FSignedParts[i] as TElOfficeOpenXMLSignedPart);
					if (!signedPart.IsRelationshipPart && (parts.IndexOf(signedPart.URI) < 0))
					{
						part = FPackage.GetPart(signedPart.URI);
						if ((part == null) || (!MayStayUnsigned(part.ContentType)))
						{
							result = false;
							return result;
						}
					}
				}
				for (i = 0; i <= relParts.Count - 1; i++)
				{
					signedPart = GetSignedPartByURI((relParts[i] as TElOfficeOpenXMLSignedRelationshipPart).URI);
					if ((signedPart == null) || !signedPart.IsRelationshipPart)
					{
						result = false;
						return result;
					}
					relSignedPart = (relParts[i] as TElOfficeOpenXMLSignedRelationshipPart);
					relPart = (signedPart as TElOfficeOpenXMLSignedRelationshipPart);
					for (j = 0; j <= relSignedPart.SourceTypeCount - 1; j++)
					{
						// Subset test: every source type the walk expects must appear in the
						// signed relationship part.
						if (relPart.FSourceTypes.IndexOf(relSignedPart[j]) < 0)
						{
							result = false;
							return result;
						}
					}
				}
			}
			finally
			{
				for (i = 0; i <= relParts.Count - 1; i++)
				{
					(relParts[i] as TElOfficeOpenXMLSignedRelationshipPart).Free();
					relParts[i] = null;
				}
				object TempObj = relParts;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				relParts = (System.Collections.ArrayList)TempObj;
				TempObj = parts;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				parts = (SBStringList.TElStringList)TempObj;
			}
			return result;
		}
		/// <summary>
		/// Throws without a package or origin part; true only when the origin part's relationship
		/// part is signed and covers the signature relationship type.
		/// </summary>
		public bool IsSignatureOriginSigned()
		{
			bool result;
			SBOfficeSecurity.TElOfficeOpenXMLSignedRelationshipPart originPart;
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			}
			
			if (FOriginPart == null)
			{
				throw new SBOfficeCommon.EElOfficeSecurityError(733231, "Digital Signature Origin part not found");
			}
			originPart = GetSignedRelationshipPartByPartURI(FOriginPart.URI);
			if (originPart != null)
			{
				result = originPart.HasSourceType("http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
			}
			else
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Returns the shared MetaClass instance created by its static constructor.
		/// </summary>
		public override TElOfficeOpenXMLBaseSignatureHandler.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		public SBOffice.TElOfficeOpenXPSSignatureDefinition SignatureDefinition
		{
			get
			{
				return GetSignatureDefinition();
			}
		}

		private bool MayStayUnsigned(string ContentType)
		{
			// Returns true for content types that may stay outside the document signature: print
			// tickets, discard control, core properties, signature origin and certificate parts.
			return ((ContentType == "application/vnd.ms-printing.printticket+xml") || (ContentType == "application/vnd.ms-package.xps-discard-control+xml") || (ContentType == "application/vnd.openxmlformats-package.core-properties+xml") || (ContentType == "application/vnd.openxmlformats-package.digital-signature-origin") || (ContentType == "application/vnd.openxmlformats-package.digital-signature-certificate"));
		}
		
		/// <summary>
		/// Factory for this handler type: a single shared instance created once, which reports the
		/// handler's type and builds handlers with or without an owner.
		/// </summary>
		public new class MetaClass : TElOfficeOpenXMLBaseSignatureHandler.MetaClass
		{
			internal static readonly TElOfficeOpenXPSSignatureHandler.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			public static new MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElOfficeOpenXPSSignatureHandler);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public override object @new(SBUtils.TSBComponentBase Owner)
			{
				return new TElOfficeOpenXPSSignatureHandler(Owner);
			}

			public override object @new()
			{
				return new TElOfficeOpenXPSSignatureHandler();
			}		
		}
	}
}
