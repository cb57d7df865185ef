/*
 * Builds, stores and checks the XML signature part of an Office Open XML package, and leaves the
 * parts that vary by document kind to abstract hooks in descendants. For signing, the Add methods
 * first collect signed-part entries in FSignedParts. A Sign overload then creates the signature
 * part and its origin relationship, may store certificate parts, and calls InternalSign, which
 * writes a package object holding a manifest of those parts and a signing-time property.
 * LoadFromPart reads such a part back, and the Validate overloads try candidate keys through
 * InternalValidate. InitiateAsyncSign runs a Sign call in async mode, and CompleteAsyncSign
 * finishes the signature later.
 */
using System;

using SBUtils;
using SBStrUtils;
using SBX509;
using SBCryptoProv;
using SBCustomCertStorage;
using SBXMLCore;
using SBXMLUtils;
using SBXMLTransform;
using SBXMLSig;
using SBXMLSec;
using SBXMLAdESIntf;
using SBTSPClient;
using SBDC;
using SBDCSec;

using SBOffice;
using SBOfficeCommon;
using SBOfficeXMLCore;
using SBOfficePackage;

using Utils = SBUtils.__Global;
using static SBOfficeXMLCore.__Global;
using static SBXMLSec.__Global;

namespace SBOfficeSecurity
{
	[System.ComponentModel.ToolboxItem(false)]
	public abstract class TElOfficeOpenXMLBaseSignatureHandler : TElOfficeOpenXMLCustomSignatureHandler
	{
		/// <summary>
		/// Parsed signature part, set only by LoadFromPart. InternalSign builds into a local
		/// document, so this stays null after signing until the part is loaded, and UpdateSignature
		/// and CompleteAsyncSign need it.
		/// </summary>
		protected TElXMLDOMDocument FSignatureDocument;
		/// <summary>
		/// Created by LoadFromPart and freed by Reset; each Validate overload puts a candidate key
		/// into its KeyData before calling InternalValidate.
		/// </summary>
		protected TElXMLVerifier FVerifier;
		/// <summary>
		/// Owned storage filled by LoadCertificates and used by the parameterless Validate as its
		/// list of candidate signers; Reset clears it and Destroy frees it.
		/// </summary>
		protected TElCustomCertStorage FCertificates;
		/// <summary>
		/// Set by a Validate overload to the certificate that gave a result other than
		/// NoCertificate, and cleared at the start of every Validate call.
		/// </summary>
		protected TElX509Certificate FSignerCertificate;
		/// <summary>
		/// Counterpart of FSignerCertificate for key data that is not a certificate, set by the
		/// parameterless Validate and by Validate(KeyData).
		/// </summary>
		protected TElXMLKeyInfoData FSignerKeyData;
		protected TElOfficeXMLSignatureTime FSignatureTime;
		/// <summary>
		/// AddPart, AddPartRelationships, AddPartRelationshipSourceType and AddCounterSignature
		/// copy this into each entry they create, and GenerateXAdES copies it into the XAdES
		/// signer. LoadFromPart overwrites it from the loaded package-object reference.
		/// </summary>
		protected short FDigestMethod;
		protected TElXAdESProcessor FXAdESProcessor;
		/// <summary>
		/// When true, Reset and GenerateXAdES free FXAdESProcessor; when false, Reset only drops
		/// the reference.
		/// </summary>
		protected bool FOwnXAdESProcessor;
		/// <summary>
		/// FAsyncMode is true only between BeginAsyncOperation and EndAsyncOperation. During that
		/// time InternalSign passes FAsyncPars and FAsyncData to the signer and stores the returned
		/// state here.
		/// </summary>
		protected TElDCAsyncState FAsyncState;
		protected bool FAsyncMode;
		protected TElDCParameters FAsyncPars;
		protected byte[] FAsyncData;
		/// <summary>
		/// Raised by the Do methods at three points of InternalSign, with this handler and the
		/// signer in use.
		/// </summary>
		protected TSBOfficeXMLSignEvent FOnPrepareSignature;
		protected TSBOfficeXMLSignEvent FOnBeforeSign;
		protected TSBOfficeXMLSignEvent FOnAfterSign;
		/// <summary>
		/// Entries are owned by the handler: Reset and DeleteSignedPart free them. AddSignedPart,
		/// InsertSignedPart, AddPart and AddPartRelationships reject a URI already present.
		/// </summary>
		protected System.Collections.ArrayList FSignedParts;
		/// <summary>
		/// Written as the signature's ID and used in the "#" target of the signing-time property;
		/// LoadFromPart replaces it with the loaded ID, and Reset leaves it as it is.
		/// </summary>
		protected string FSignatureId;
		/// <summary>
		/// When empty or already taken, CreateSignaturePart falls back to a numbered sigN.xml name.
		/// </summary>
		protected string FSignatureName;
		protected TSBOfficeOpenXMLEmbedCertificate FEmbedCertificateDefault;

		/// <summary>
		/// InternalValidate calls this only after the signature value and every reference passed;
		/// false turns the result into InvalidApplicationObjectReferenceDigest.
		/// </summary>
		protected abstract bool CheckCustomReferences(TElXMLReferenceList Refs);

		/// <summary>
		/// Called by InternalSign after the package object is in place, with the same Target as the
		/// signing-time property and a null formatter.
		/// </summary>
		protected abstract void CreateCustomObjects(TElXMLObjectList Objects, string Target,
			TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter);

		/// <summary>
		/// Called right after the package-object reference is added, so descendant references
		/// follow it.
		/// </summary>
		protected abstract void CreateCustomReferences(TElXMLReferenceList Refs);

		/// <summary>
		/// Called by LoadFromPart after the manifest and signing time are read and before
		/// certificates are loaded.
		/// </summary>
		protected abstract void LoadCustomObjects(TElXMLObjectList Objects);

		// The following two methods are intended to be overridden in descendants.

		public abstract void AddCoreProperties();

		public abstract void AddDocument();

		// The following two methods are intended to be overridden in descendants.

		public abstract bool IsCorePropertiesSigned();

		public abstract bool IsDocumentSigned();

		/// <summary>
		/// C# cannot pass a ref T as ref object, so the value goes through an object local, and
		/// whatever Utils.FreeAndNil leaves there is cast back into the caller's variable.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			Utils.FreeAndNil(ref Temp);
			Obj = (T)Temp;
		}

		protected int GetSignedPartCount()
		{
			return FSignedParts.Count;
		} // !!

		/// <summary>
		/// A new value reaches only signed parts created afterwards, because the Add methods copy
		/// FDigestMethod at creation; existing entries keep theirs.
		/// </summary>
		protected void SetDigestMethod(short Value)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733464,
					"Cannot modify signature properties (signature already calculated)"); // !!
			} // if
			FDigestMethod = Value;
		} // !!

		/// <summary>
		/// FAsyncState is cleared so EndAsyncOperation cannot return a state from an earlier call.
		/// </summary>
		protected void BeginAsyncOperation(TElDCParameters Pars, byte[] AdditionalData)
		{
			FAsyncMode = true;
			FAsyncPars = Pars;
			FAsyncState = null;
			FAsyncData = (byte[])Utils.CloneArray(AdditionalData);
		} // !!

		/// <summary>
		/// Runs in the finally of every InitiateAsyncSign overload, so async mode ends even when
		/// Sign throws; the exception still propagates. FAsyncData is not cleared here.
		/// </summary>
		protected TElDCAsyncState EndAsyncOperation()
		{
			FAsyncMode = false;
			FAsyncPars = null;
			return FAsyncState;
		} // !!

		/// <summary>
		/// With three signed parts, index 3 or -1 throws.
		/// </summary>
		protected TElOfficeOpenXMLSignedPart GetSignedPart(int Index)
		{
			if ((Index >= 0) && (Index < FSignedParts.Count))
				return FSignedParts[Index] as TElOfficeOpenXMLSignedPart;
			else
				throw new EElOfficeSecurityError(733187, "Index out of bounds ({0})", Index);
		} // !!

		/// <summary>
		/// Returns a part holding the certificate's encoding, and PartCreated tells whether this
		/// call made it, so callers roll back only their own parts. An existing part named after
		/// the serial number in the signature directory is reused when its bytes equal the
		/// certificate. Otherwise a new certN.cer part is written.
		/// </summary>
		protected TElOfficePackagePart CreateCertificatePart(
			TElX509Certificate Certificate, ref bool PartCreated)
		{
			string URI = "";
			TElOfficePackagePart result;
			byte[] PartData = null;
			int I;

			try
			{
				URI = "";
				PartCreated = true;
				// A certificate without a serial number goes straight to a numbered name.
				if (Certificate.SerialNumber != null && Certificate.SerialNumber.Length > 0)
				{
					URI = GetPartURIPath(FOriginPart.URI) + "/" +
						Utils.BinaryToString(Certificate.SerialNumber) + ".cer";
					result = FPackage.GetPart(URI);
					if (result != null)
					{
						System.IO.Stream stream = result.GetStream();
						try
						{
							// Bytes are compared only when the sizes match and are at most 32768.
							// Otherwise PartCreated stays true and a numbered part is created
							// beside the existing one, which is left untouched.
							if ((Certificate.CertificateSize ==
								stream.Length) && (stream.Length <= 32768))
							{
								Utils.SetLength(ref PartData, (int)stream.Length);
								stream.Position = 0;
								stream.Read(PartData, 0, PartData != null ? PartData.Length : 0);
								PartCreated = !Utils.CompareMem(PartData, Certificate.CertificateBinary);
							} // if
						}
						finally
						{ result.CloseStream(); }
						// With identical bytes the existing part is returned as is; otherwise
						// clearing URI leads to the numbered-name search below.
						if (!PartCreated)
							return result;
						URI = "";
					} // if
				}
				if (URI == null || URI.Length == 0)
				{
					URI = GetPartURIPath(FOriginPart.URI);
					// With cert1.cer and cert2.cer present the loop stops at 3, so the new part is
					// cert3.cer.
					I = 1;
					while (FPackage.GetPart(URI + "/cert" +
						SBStrUtils.__Global.IntToStr(I) + ".cer") != null)
						I++;
					URI = URI + "/cert" + SBStrUtils.__Global.IntToStr(I) + ".cer";
				}
				result = Package.CreatePart(URI,
					"application/vnd.openxmlformats-package.digital-signature-certificate",
					65536);
				try
				{
					Certificate.SaveToStream(result.GetStream(false));
					result.CloseStream();
				}
				catch (System.Exception)
				{
					Package.DeletePart(URI);
					throw;
				}
			}
			finally
			{
				Utils.ReleaseArray(ref PartData);
				Utils.ReleaseString(ref URI);
			}
			return result;
		} // !!

		/// <summary>
		/// The Sign overloads undo a failed signing by deleting the origin part's last
		/// relationship. That only works if the relationship added here is the most recent one.
		/// </summary>
		protected void CreateSignaturePart()
		{
			string SignatureDir = GetPartURIPath(FOriginPart.URI);
			// FSignatureName is used only when it is set and free. Otherwise the first free
			// sigN.xml is taken, so sig1.xml and sig2.xml present give sig3.xml.
			if (FSignatureName == null || FSignatureName.Length == 0 ||
				(FPackage.GetPart(SignatureDir + "/" + FSignatureName) != null))
			{
				int I = 1;
				while (FPackage.GetPart(SignatureDir + "/sig" +
					SBStrUtils.__Global.IntToStr(I) + ".xml") != null)
					I++;
				FSignaturePart = Package.CreatePart(SignatureDir + "/sig" +
					SBStrUtils.__Global.IntToStr(I) + ".xml",
					"application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml",
					65536);
			}
			else
				FSignaturePart = Package.CreatePart(SignatureDir + "/" +
					FSignatureName,
					"application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml",
					65536);
			FOriginPart.Relationships.Add(GenerateUniqueIdForRelationship(
				FOriginPart.Relationships), GetRelativePartURI(FSignaturePart.URI,
				GetPartURIPath(FOriginPart.URI)),
				"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
			Utils.ReleaseString(ref SignatureDir);
		} // !!

		/// <summary>
		/// Needs FSignaturePart already created by a Sign overload. The signer and document are
		/// freed in every case, and FCalculated is set only if every step succeeds.
		/// </summary>
		protected void InternalSign(TElXMLKeyInfoData KeyData,
			short SignatureMethod, bool IncludeKey)
		{
			FPackage.FlushCoreProperties();
			// A signing time set earlier by the caller is kept; only an unset one becomes the
			// current UTC time.
			if (FSignatureTime.Value == null || FSignatureTime.Value.Length == 0)
				FSignatureTime.ValueUTC = Utils.UTCNow();
			TElXMLDOMDocument Document = new TElXMLDOMDocument();
			TElXMLSigner Signer = new TElXMLSigner(null);
			try
			{
				Signer.CryptoProviderManager = CryptoProviderManager;
				// Only a TElXAdESSigner is attached, so a verifier left by LoadFromPart is
				// ignored. Generate runs here only while QualifyingProperties is still null.
				if (FXAdESProcessor is TElXAdESSigner)
				{
					Signer.XAdESProcessor = FXAdESProcessor as TElXAdESSigner;
					if (Signer.XAdESProcessor.QualifyingProperties == null)
						Signer.XAdESProcessor.Generate();
				} // if
				Signer.SignatureType = 4;
				Signer.CanonicalizationMethod = 1;
				Signer.SignatureMethod = SignatureMethod;
				// LoadFromPart and InternalValidate look for exactly this URI, so changing it here
				// breaks both.
				TElXMLReference Ref = new TElXMLReference();
				Ref.URI = "#idPackageObject";
				Ref.RefType = "http://www.w3.org/2000/09/xmldsig#Object";
				Ref.DigestMethod = FDigestMethod;
				Signer.References.Add(Ref);
				CreateCustomReferences(Signer.References);
				Signer.IncludeKey = IncludeKey;
				Signer.KeyData = KeyData;
				DoPrepareSignature(Signer);
				// At this point the signature is only built. The package object, manifest and
				// properties are attached afterwards, and the actual signing happens in Save or
				// InitiateAsyncSign.
				// Every Sign overload has checked the licence before it gets here.
				if (FAsyncMode)
					Signer.SignAsyncLicensed();
				else
					Signer.SignLicensed();
				// Set before the property below reads it for its Target.
				Signer.Signature.ID = FSignatureId;
				// LoadFromPart rejects a package object with other than two data entries. Any
				// further data added to this DataList would make the signature unloadable.
				TElXMLObject PackageObject = new TElXMLObject();
				Signer.Signature.Objects.Add(PackageObject);
				PackageObject.ID = "idPackageObject";
				TElXMLManifest Manifest = new TElXMLManifest();
				PackageObject.DataList.Add(Manifest);
				// The digest is computed here only when CreateReference did not supply one.
				for (int I = 0; I < FSignedParts.Count; I++)
				{
					Ref =
						(FSignedParts[I] as TElOfficeOpenXMLSignedPart).
							CreateReference();
					if (Ref.DigestValue == null || Ref.DigestValue.Length == 0)
						(FSignedParts[I] as TElOfficeOpenXMLSignedPart).
							CalculateDigest(Ref);
					Manifest.Add(Ref);
				} // for
				// LoadFromPart finds this property by the ID idSignatureTime and the SignatureTime
				// child. It accepts the property only if Target is empty or names this signature.
				TElXMLProperty Property = new TElXMLProperty();
				Property.ID = "idSignatureTime";
				Property.Target = "#" + Signer.Signature.ID;
				Property.PropertyNode = Document.CreateElement("dummy");
				Property.OwnPropertyNode = true;
				Property.PropertyNode.AppendChild(FSignatureTime.SaveToXML(Document));
				TElXMLSignatureProperties Properties = new TElXMLSignatureProperties();
				Properties.Add(Property);
				PackageObject.DataList.Add(Properties);
				CreateCustomObjects(Signer.Signature.Objects, Property.Target, Document, null);
				DoBeforeSign(Signer);
				// In async mode the document stays unfinished, and FAsyncState receives what
				// CompleteAsyncSign later needs.
				TElXMLDOMNode Node = Document;
				if (FAsyncMode)
					FAsyncState = Signer.InitiateAsyncSign(FAsyncPars, ref Node, FAsyncData);
				else
					Signer.Save(ref Node);
				DoAfterSign(Signer);
				Document.SaveToStream(FSignaturePart.GetStream(false));
				FSignaturePart.CloseStream();
			}
			finally
			{
				FreeAndNil(ref Signer);
				FreeAndNil(ref Document);
			}
			// Reached only after the part was written, so a throw above leaves the flag unchanged.
			FCalculated = true;
		} // !!

		/// <summary>
		/// Rates the signature with whatever the caller put into FVerifier.KeyData. A bad signature
		/// value gives NoCertificate while the verifier still needs key data, which makes Validate
		/// try its next key; otherwise it gives InvalidSignature. Any result other than Valid marks
		/// all parts InvalidSignature.
		/// </summary>
		protected TSBOfficeOpenXMLSignatureValidationStatus InternalValidate()
		{
			TSBOfficeOpenXMLSignatureValidationStatus Result;
			if (FVerifier.ValidateSignatureLicensed())
			{
				Result = TSBOfficeOpenXMLSignatureValidationStatus.Valid;
				bool DigestFound = false;
				// A failing package-object reference ends the loop at once. Another failure sets
				// InvalidReferenceDigest and the loop goes on: with [#idPackageObject ok, #x bad]
				// the result is InvalidReferenceDigest.
				for (int I = 0; I < FVerifier.References.Count; I++)
				{
					if (FVerifier.References[I].URI == "#idPackageObject")
						DigestFound = true;
					if (!FVerifier.ValidateReferenceLicensed(FVerifier.References[I]))
					{
						if (FVerifier.References[I].URI == "#idPackageObject")
						{
							Result = TSBOfficeOpenXMLSignatureValidationStatus.InvalidPackageObjectReferenceDigest;
							break;
						}
						Result = TSBOfficeOpenXMLSignatureValidationStatus.InvalidReferenceDigest;
					} // if
				} // for
				if ((Result == TSBOfficeOpenXMLSignatureValidationStatus.Valid) &&
					!CheckCustomReferences(FVerifier.References))
					Result = TSBOfficeOpenXMLSignatureValidationStatus.InvalidApplicationObjectReferenceDigest;
				// A missing package-object reference overrides any earlier result, including a
				// failed CheckCustomReferences.
				if (!DigestFound)
					Result = TSBOfficeOpenXMLSignatureValidationStatus.InvalidPackageObjectReferenceDigest;
			}
			else
				if (FVerifier.KeyDataNeeded)
					Result = TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate;
				else
					Result = TSBOfficeOpenXMLSignatureValidationStatus.InvalidSignature;
			if ((Result != TSBOfficeOpenXMLSignatureValidationStatus.Valid) &&
				(Result != TSBOfficeOpenXMLSignatureValidationStatus.ValidButNotParts) &&
				(Result != TSBOfficeOpenXMLSignatureValidationStatus.ValidButInvalidTimestamp))
			{
				for (int I = 0; I < FSignedParts.Count; I++)
					(FSignedParts[I] as TElOfficeOpenXMLSignedPart).FValidationStatus =
						TSBOfficeOpenXMLPartValidationStatus.InvalidSignature;
				return Result;
			} // if
			// Each part's Validate runs even after the result has dropped, so every part is
			// checked; one failure turns Valid into ValidButNotParts.
			for (int I = 0; I < FSignedParts.Count; I++)
				if (((FSignedParts[I] as TElOfficeOpenXMLSignedPart).Validate() !=
					TSBOfficeOpenXMLPartValidationStatus.Valid) &&
					(Result == TSBOfficeOpenXMLSignatureValidationStatus.Valid))
					Result = TSBOfficeOpenXMLSignatureValidationStatus.ValidButNotParts;
			return Result;
		} // !!

		/// <summary>
		/// Certificates come from two sources: parts linked by certificate relationships with the
		/// certificate content type, and the X.509 KeyInfo entries, including whole storages.
		/// </summary>
		protected void LoadCertificates()
		{
			TElX509Certificate Cert = null;
			TElOfficePackagePart Part;
			string PartURI;
			for (int I = 0; I < FSignaturePart.Relationships.Count; I++)
				if (FSignaturePart.Relationships[I].RelationshipType ==
					"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate")
				{
					PartURI = ResolveRelativePartURI(GetPartURIPath(FSignaturePart.URI),
						FSignaturePart.Relationships[I].Target);
					Part = FPackage.GetPart(PartURI);
					if (Part != null &&
						(Part.ContentType == "application/vnd.openxmlformats-package.digital-signature-certificate"))
					{
						// A certificate that fails to load is freed and skipped when
						// DefaultExceptionHandler returns false; when it returns true, the
						// exception propagates.
						try
						{
							Cert = new TElX509Certificate(null);
							Cert.LoadFromStream(Part.GetStream(), 0);
							Part.CloseStream();
							FCertificates.Add(Cert, true);
						}
						catch (System.Exception E)
						{
							if (Utils.DefaultExceptionHandler(E))
								throw;
							FreeAndNil(ref Cert);
						} // try-catch
					} // if
				} // if && for
			for (int I = 0; I < FVerifier.Signature.KeyInfo.Count; I++)
				if (FVerifier.Signature.KeyInfo[I] is TElXMLKeyInfoX509Data)
				{
					var X509Info =
						FVerifier.Signature.KeyInfo[I] as TElXMLKeyInfoX509Data;
					if (X509Info.Certificate != null)
						FCertificates.Add(X509Info.Certificate, true);
					if (X509Info.CertStorage != null)
						X509Info.CertStorage.ExportTo(FCertificates);
				} // if && for
		} // !!

		/// <summary>
		/// Raised after the references and key data are set, before SignLicensed and before the
		/// package object exists.
		/// </summary>
		protected virtual void DoPrepareSignature(TElXMLSigner Signer)
		{
			if (FOnPrepareSignature != null)
				FOnPrepareSignature(this, Signer);
		} // !!

		/// <summary>
		/// Raised once the package object, signing time and custom objects are attached, just
		/// before Save or InitiateAsyncSign.
		/// </summary>
		protected virtual void DoBeforeSign(TElXMLSigner Signer)
		{
			if (FOnBeforeSign != null)
				FOnBeforeSign(this, Signer);
		} // !!

		/// <summary>
		/// Raised before the document is written into the signature part.
		/// </summary>
		protected virtual void DoAfterSign(TElXMLSigner Signer)
		{
			if (FOnAfterSign != null)
				FOnAfterSign(this, Signer);
		} // !!

		/// <summary>
		/// Loads the verifier with its own XAdES verifier, which Reset frees, and rebuilds
		/// FSignedParts from the manifest. It then reads the ID and signing time, lets descendants
		/// load their objects and collects certificates. Any structural problem throws.
		/// </summary>
		protected internal override void LoadFromPart(TElOfficePackagePart Part)
		{
			string PartURI = null;
			string ContentType = null;
			base.LoadFromPart(Part);
			System.IO.Stream stream = Part.GetStream();
			try
			{
				stream.Position = 0;
				FSignatureDocument = new TElXMLDOMDocument();
				FSignatureDocument.LoadFromStream(stream);
				FVerifier = new TElXMLVerifier(null);
				FOwnXAdESProcessor = true;
				FXAdESProcessor = new TElXAdESVerifier(null);
				FVerifier.XAdESProcessor = FXAdESProcessor as TElXAdESVerifier;
				FVerifier.Load(FSignatureDocument.DocumentElement);
			}
			finally
			{ Part.CloseStream(); }
			FVerifier.CryptoProviderManager = CryptoProviderManager;
			// Without a package-object reference, FDigestMethod keeps its previous value.
			for (int I = 0; I < FVerifier.References.Count; I++)
				if (FVerifier.References[I].URI == "#idPackageObject")
				{
					FDigestMethod = FVerifier.References[I].DigestMethod;
					break;
				} // if && for
			TElXMLObject PackageObject = null;
			for (int I = 0; I < FVerifier.Signature.Objects.Count; I++)
				if (FVerifier.Signature.Objects[I].ID == "idPackageObject")
				{
					PackageObject = FVerifier.Signature.Objects[I];
					break;
				} // if && for
			if (PackageObject == null)
			{
				throw new EElOfficeSecurityError(733477,
					"The package-specific Object element not found");
			} // if
			// InternalSign writes this same shape, but the loader accepts the two entries in
			// either order.
			if (PackageObject.DataList.Count != 2)
			{
				throw new EElOfficeSecurityError(733478,
					"Invalid package-specific Object element");
			} // if
			TElXMLManifest Manifest;
			TElXMLSignatureProperties SignatureProperties;
			if ((PackageObject.DataList[0] is TElXMLManifest) &&
				(PackageObject.DataList[1] is TElXMLSignatureProperties))
			{
				Manifest = PackageObject.DataList[0] as TElXMLManifest;
				SignatureProperties = PackageObject.DataList[1] as TElXMLSignatureProperties;
			}
			else if ((PackageObject.DataList[1] is TElXMLManifest) &&
				(PackageObject.DataList[0] is TElXMLSignatureProperties))
			{
				Manifest = PackageObject.DataList[1] as TElXMLManifest;
				SignatureProperties = PackageObject.DataList[0] as TElXMLSignatureProperties;
			}
			else
				throw new EElOfficeSecurityError(733478,
					"Invalid package-specific Object element");
			for (int I = 0; I < Manifest.Count; I++)
			{
				TElXMLReference Ref = Manifest[I];
				// The manifest URI is split into the ContentType query value and a query-free
				// path, resolved against the signature part's directory.
				PartURI = ConvertPartIRIToURI(Ref.URI);
				ContentType = GetValueFromQueryComponent(GetPartURIQueryComponent(PartURI),
					"ContentType");
				PartURI = ResolveRelativePartURI(GetPartURIPath(Part.URI),
					RemovePartURIQueryComponent(PartURI));
				// Allowed chains are empty, C14N alone, relationship transform alone, or
				// relationship then C14N. Both [C14N, relationship] and any three-step chain
				// throw.
				if (((Ref.TransformChain.Count == 1) &&
					!(Ref.TransformChain[0] is TElXMLC14NTransform) &&
					!(Ref.TransformChain[0] is TElOfficeOpenXMLRelationshipTransform)) ||
					((Ref.TransformChain.Count == 2) &&
					!((Ref.TransformChain[0] is TElOfficeOpenXMLRelationshipTransform) &&
					(Ref.TransformChain[1] is TElXMLC14NTransform))) ||
					(Ref.TransformChain.Count > 2))
				{
					throw new EElOfficeSecurityError(733480,
						"Invalid transform in package-specific Manifest element");
				} // if
				TElOfficeOpenXMLSignedPart SignedPart;
				if (ContentType == "application/vnd.openxmlformats-package.relationships+xml")
					SignedPart = new TElOfficeOpenXMLSignedRelationshipPart(this);
				else
					SignedPart = new TElOfficeOpenXMLSignedPart(this);
				// A failing entry is freed; entries loaded before it stay in FSignedParts.
				try
				{
					SignedPart.LoadFromReference(Ref, PartURI, ContentType);
					FSignedParts.Add(SignedPart);
				}
				catch (System.Exception)
				{
					FreeAndNil(ref SignedPart);
					throw;
				}
			} // for
			FSignatureId = FVerifier.Signature.ID;
			// Only an idSignatureTime property targeting this signature or nothing is read, and
			// only if it has a SignatureTime child in the package digital-signature namespace.
			for (int I = 0; I < SignatureProperties.Count; I++)
			{
				TElXMLProperty Property = SignatureProperties[I];
				if ((Property.ID == "idSignatureTime") &&
					((Property.Target == null) || (Property.Target.Length == 0) ||
					(Property.Target == "#" + FVerifier.Signature.ID)))
				{
					TElXMLDOMElement TimeElement = SBXMLUtils.__Global.FindChildElement(
						Property.PropertyNode, "SignatureTime",
						"http://schemas.openxmlformats.org/package/2006/digital-signature", "");
					if (TimeElement != null)
						FSignatureTime.LoadFromXML(TimeElement);
				} // if
			} // for
			LoadCustomObjects(FVerifier.Signature.Objects);
			LoadCertificates();
			Utils.ReleaseString(ref PartURI);
			Utils.ReleaseString(ref ContentType);
		} // !!

		/// <summary>The package's Relationship transform is known to the transform chains that load signatures.</summary>
		static TElOfficeOpenXMLBaseSignatureHandler()
		{
			// Registration happens only when no class is known for that algorithm URI.
			if (SBXMLTransform.__Global.FindTransformClass(TElOfficeOpenXMLRelationshipTransform.GetDefaultTransformAlgorithmURI()) == null)
				SBXMLTransform.__Global.RegisterTransformClass(TElOfficeOpenXMLRelationshipTransform.MetaClass.Instance);
		}

		/// <summary>
		/// Besides the defaults Reset restores, sets the ID idSignature1 and InSignature as the
		/// embedding default, which Reset leaves alone.
		/// </summary>
		public TElOfficeOpenXMLBaseSignatureHandler(TSBComponentBase Owner) : base(Owner)
		{
			FSignedParts = new System.Collections.ArrayList();
			FSignatureTime = new TElOfficeXMLSignatureTime();
			FCertificates = new TElMemoryCertStorage(null);
			FDigestMethod = 1;
			FSignatureId = "idSignature1";
			FEmbedCertificateDefault = TSBOfficeOpenXMLEmbedCertificate.InSignature;
			FSignatureDocument = null;
			FVerifier = null;
			FSignerCertificate = null;
			FSignerKeyData = null;
			FXAdESProcessor = null;
			FOwnXAdESProcessor = false;
			FAsyncMode = false;
			FAsyncState = null;
			FAsyncPars = null;
			FAsyncData = Utils.EmptyArray();
		}

		public TElOfficeOpenXMLBaseSignatureHandler() :
			this(null)
		{}

		/// <summary>
		/// Reset runs first so parts, verifier and an owned XAdES processor are freed before the
		/// storage, time and list.
		/// </summary>
		public override void Destroy()
		{
			Reset();
			FreeAndNil(ref FCertificates);
			FreeAndNil(ref FSignatureTime);
			FreeAndNil(ref FSignedParts);
			Utils.ReleaseString(ref FSignatureId);
			Utils.ReleaseString(ref FSignatureName);
			base.Destroy();
		}// !!

		/// <summary>
		/// Frees each signed part, the parsed document and the verifier, then clears the
		/// certificates and signing time and restores the default digest method.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			for (int I = 0; I < FSignedParts.Count; I++)
			{
				(FSignedParts[I] as TElOfficeOpenXMLSignedPart).Free();
				FSignedParts[I] = null;
			} // for
			FSignedParts.Clear();
			FreeAndNil(ref FSignatureDocument);
			FreeAndNil(ref FVerifier);
			FSignatureTime.Clear();
			FCertificates.Clear();
			FSignerCertificate = null;
			FSignerKeyData = null;
			FDigestMethod = 1;
			FAsyncMode = false;
			FAsyncState = null;
			FAsyncPars = null;
			FAsyncData = Utils.EmptyArray();
			if (FOwnXAdESProcessor)
				FreeAndNil(ref FXAdESProcessor);
			else
				FXAdESProcessor = null;
		} // !!

		public void Sign(TElX509Certificate Certificate)
		{
			this.Sign(Certificate, FEmbedCertificateDefault);
		} // !!

		public void Sign(TElX509Certificate Certificate, TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			Utils.CheckLicenseKey(15);
			if (!Utils.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			SignLicensed(Certificate, EmbedCertificate);
		}

		/// <summary>What Sign(Certificate, EmbedCertificate) does once the licence is checked.</summary>
		internal void SignLicensed(TElX509Certificate Certificate, TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			// A null certificate passes only in async mode; this is how certificate-less
			// InitiateAsyncSign overloads get here.
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733473,
					"Cannot sign (signature already calculated)"); // !!
			} // if
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document"); // !!
			} // if
			if (FSignedParts.Count == 0)
			{
				throw new EElOfficeSecurityError(733476,
					"Nothing to sign"); // !!
			} // if
			if ((Certificate == null) && !FAsyncMode)
			{
				throw new EElOfficeSecurityError(733471,
					"No certificate"); // !!
			} // if
			TElXMLKeyInfoX509Data KeyData;
			TElOfficePackagePart CertificatePart = null;
			short SignatureMethod;
			bool CertificatePartCreated = false;
			CreateSignaturePart();
			try
			{
				// InPackageReference stores a linked certificate part. InPackage also signs that
				// part and the signature part's certificate relationships; both calls still
				// succeed because FCalculated is not yet set.
				if (Certificate != null &&
					((EmbedCertificate ==
					TSBOfficeOpenXMLEmbedCertificate.InPackageReference) ||
					(EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InPackage)))
				{
					CertificatePart = CreateCertificatePart(Certificate,
						ref CertificatePartCreated);
					FSignaturePart.Relationships.Add(GenerateUniqueIdForRelationship(
						FSignaturePart.Relationships), GetRelativePartURI(
						CertificatePart.URI, GetPartURIPath(FSignaturePart.URI)),
						"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate");
					if (EmbedCertificate == 
						TSBOfficeOpenXMLEmbedCertificate.InPackage)
					{
						AddPart(CertificatePart);
						AddPartRelationshipSourceType(FSignaturePart.URI,
							"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate");
					} // if
				} // if
				// The signature method follows the certificate's key algorithm and the current
				// digest method; the key is embedded only for InSignature.
				if (Certificate != null)
				{
					KeyData = new TElXMLKeyInfoX509Data(false,
						FCryptoProviderManager, null);
					try
					{
						KeyData.Certificate = Certificate;
						KeyData.IncludeDataParams = 8;
						KeyData.IncludeKeyValue = true;
						SignatureMethod = ChooseSignatureMethodByCertificateAlgorithm(
							Certificate.PublicKeyAlgorithm, FDigestMethod, false);
						this.InternalSign(KeyData, SignatureMethod,
							(EmbedCertificate ==
							TSBOfficeOpenXMLEmbedCertificate.InSignature));
					}
					finally
					{ FreeAndNil(ref KeyData); }
				}
				else
					this.InternalSign(null, 2,
						(EmbedCertificate !=
						TSBOfficeOpenXMLEmbedCertificate.None));
			}
			catch (System.Exception Exception)
			{
				if (Utils.DefaultExceptionHandler(Exception))
					throw;
				FOriginPart.Relationships.Delete(FOriginPart.Relationships.Count - 1);
				FPackage.DeletePart(FSignaturePart.URI);
				FSignaturePart = null;
				if ((CertificatePart != null) && CertificatePartCreated)
					FPackage.DeletePart(CertificatePart.URI);
				throw;
			}
		} // !!

		public void Sign(TElCustomCertStorage CertStorage)
		{
			this.Sign(CertStorage, FEmbedCertificateDefault);
		} // !!

		/// <summary>
		/// Like the certificate overload, but it writes a part per stored certificate and puts the
		/// whole storage into the key data. The signature method comes from the first certificate.
		/// </summary>
		public void Sign(TElCustomCertStorage CertStorage,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			Utils.CheckLicenseKey(15);
			if (!Utils.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733473,
					"Cannot sign (signature already calculated)"); // !!
			} // if
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document"); // !!
			} // if
			if (FSignedParts.Count == 0)
			{
				throw new EElOfficeSecurityError(733476,
					"Nothing to sign"); // !!
			} // if
			if (CertStorage == null)
			{
				throw new EElOfficeSecurityError(733471,
					"No certificate"); // !!
			} // if
			TElXMLKeyInfoX509Data KeyData = null;
			TElOfficePackagePart CertificatePart = null;
			// Holds only parts this call created, so rollback leaves reused parts alone.
			System.Collections.ArrayList CreatedParts = new System.Collections.ArrayList();
			short SignatureMethod;
			bool CertificatePartCreated = false;
			CreateSignaturePart();
			try
			{
				if ((EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InPackageReference) ||
					(EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InPackage))
				{
					for (int I = 0; I < CertStorage.Count; I++)
					{
						// Reset per certificate so a reused part is not counted as created because
						// of an earlier one.
						CertificatePartCreated = false;
						CertificatePart = CreateCertificatePart(CertStorage.get_Certificates(I),
							ref CertificatePartCreated);
						if (CertificatePartCreated)
							CreatedParts.Add(CertificatePart);
						FSignaturePart.Relationships.Add(GenerateUniqueIdForRelationship(
							FSignaturePart.Relationships), GetRelativePartURI(
							CertificatePart.URI, GetPartURIPath(FSignaturePart.URI)),
							"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate");
						if (EmbedCertificate ==
							TSBOfficeOpenXMLEmbedCertificate.InPackage)
							AddPart(CertificatePart);
					} // for
					if (EmbedCertificate ==
						TSBOfficeOpenXMLEmbedCertificate.InPackage)
						AddPartRelationshipSourceType(FSignaturePart.URI,
							"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate");
				}
				KeyData = new TElXMLKeyInfoX509Data(false,
					FCryptoProviderManager, null);
				try
				{
					KeyData.CertStorage = CertStorage;
					KeyData.IncludeDataParams = 8;
					KeyData.IncludeKeyValue = true;
					// An empty storage fails here, inside the try, so the signature part and
					// relationship already made are rolled back.
					if (CertStorage.Count > 0)
						SignatureMethod = ChooseSignatureMethodByCertificateAlgorithm(
							CertStorage.get_Certificates(0).PublicKeyAlgorithm,
							FDigestMethod, false);
					else
						throw new EElOfficeSecurityError(733471,
							"No certificate"); // !!
					this.InternalSign(KeyData, SignatureMethod,
						EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InSignature);
				}
				finally
				{ FreeAndNil(ref KeyData); }
			}
			catch (System.Exception Exception)
			{
				if (Utils.DefaultExceptionHandler(Exception))
					throw;
				FOriginPart.Relationships.Delete(FOriginPart.Relationships.Count - 1);
				FPackage.DeletePart(FSignaturePart.URI);
				FSignaturePart = null;
				for (int I = 0; I < CreatedParts.Count; I++)
					FPackage.DeletePart(((TElOfficePackagePart)CreatedParts[I]).URI);
				FreeAndNil(ref CreatedParts);
				throw;
			}
			FreeAndNil(ref CreatedParts);
		} // !!

		/// <summary>
		/// KeyData is required even in async mode, and no certificate parts are written.
		/// </summary>
		public void Sign(TElXMLKeyInfoData KeyData, short SignatureMethod,
			bool EmbedKeyInSignature)
		{
			Utils.CheckLicenseKey(15);
			if (!Utils.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733473,
					"Cannot sign (signature already calculated)"); // !!
			} // if
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document"); // !!
			} // if
			if (FSignedParts.Count == 0)
			{
				throw new EElOfficeSecurityError(733476,
					"Nothing to sign"); // !!
			} // if
			if (KeyData == null)
			{
				throw new EElOfficeSecurityError(733472,
					"No key data"); // !!
			} // if
			this.CreateSignaturePart();
			try
			{
				this.InternalSign(KeyData, SignatureMethod, EmbedKeyInSignature);
			}
			catch (System.Exception Exception)
			{
				if (Utils.DefaultExceptionHandler(Exception))
					throw;
				FOriginPart.Relationships.Delete(FOriginPart.Relationships.Count - 1);
				FPackage.DeletePart(FSignaturePart.URI);
				throw;
			}
		} // !!

		/// <summary>
		/// Tries the certificate indexed by FCertificates.get_Chains(0), then every other
		/// certificate, then each non-X.509 KeyInfo entry. The first result other than
		/// NoCertificate is returned and its key recorded, else NoCertificate. Certificates A, B
		/// and C with the first chain at B are tried as B, A, C.
		/// </summary>
		public TSBOfficeOpenXMLSignatureValidationStatus Validate()
		{
			Utils.CheckLicenseKey(15);
			if (!Utils.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			FSignerCertificate = null;
			FSignerKeyData = null;
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document");
			} // if
			if (!this.IsCalculated)
			{
				throw new EElOfficeSecurityError(733475,
					"Cannot validate (signature is not calculated)"); // !!
			} // if
			// The part is parsed on demand; a parse failure gives InvalidSignature unless the
			// exception handler asks for a rethrow.
			if (FVerifier == null || FSignatureDocument == null)
				try
				{
					LoadFromPart(FSignaturePart);
				}
				catch (System.Exception Exception)
				{
					if (Utils.DefaultExceptionHandler(Exception))
						throw;
					return TSBOfficeOpenXMLSignatureValidationStatus.InvalidSignature;
				}
			TSBOfficeOpenXMLSignatureValidationStatus Result =
				TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate;
			// One key data object serves every certificate and is freed at the end, and
			// FVerifier.KeyData is cleared before KeyInfo entries are tried.
			TElXMLKeyInfoX509Data KeyData = new TElXMLKeyInfoX509Data(false,
				this.CryptoProviderManager, null);
			FVerifier.KeyData = KeyData;
			try
			{
				TElX509Certificate ExceptCert;
				if (FCertificates.ChainCount > 0)
				{
					ExceptCert = FCertificates.get_Certificates(FCertificates.get_Chains(0));
					KeyData.Certificate = ExceptCert;
					Result = InternalValidate();
					if (Result != TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate)
					{
						FSignerCertificate = ExceptCert;
						return Result;
					}
				}
				else
					ExceptCert = null;
				for (int I = 0; I < FCertificates.Count; I++)
				{
					if (FCertificates.get_Certificates(I) != ExceptCert)
					{
						KeyData.Certificate = FCertificates.get_Certificates(I);
						Result = InternalValidate();
						if (Result != TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate)
						{
							FSignerCertificate = FCertificates.get_Certificates(I);
							return Result;
						}
					}
				} // for
			}
			finally
			{
				FreeAndNil(ref KeyData);
				FVerifier.KeyData = null;
			}
			for (int I = 0; I < FVerifier.Signature.KeyInfo.Count; I++)
			{
				// X.509 entries are skipped because LoadCertificates already put their
				// certificates into FCertificates.
				if ((FVerifier.Signature.KeyInfo[I] is TElXMLKeyInfoData) &&
					!(FVerifier.Signature.KeyInfo[I] is TElXMLKeyInfoX509Data))
				{
					FVerifier.KeyData = FVerifier.Signature.KeyInfo[I] as TElXMLKeyInfoData;
					Result = InternalValidate();
					FVerifier.KeyData = null;
					if (Result != TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate)
					{
						FSignerKeyData = FVerifier.Signature.KeyInfo[I] as TElXMLKeyInfoData;
						return Result;
					}
				}
			} // for
			return Result;
		} // !!

		public TSBOfficeOpenXMLSignatureValidationStatus Validate(TElX509Certificate Certificate)
		{
			Utils.CheckLicenseKey(15);
			if (!Utils.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			return ValidateLicensed(Certificate);
		}

		/// <summary>What Validate(Certificate) does once the licence is checked.</summary>
		internal TSBOfficeOpenXMLSignatureValidationStatus ValidateLicensed(TElX509Certificate Certificate)
		{
			FSignerCertificate = null;
			FSignerKeyData = null;
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document");
			} // if
			if (Certificate == null)
			{
				throw new EElOfficeSecurityError(733471,
					"No certificate"); // !!
			} // if
			if (!this.IsCalculated)
			{
				throw new EElOfficeSecurityError(733475,
					"Cannot validate (signature is not calculated)"); // !!
			} // if
			if (FVerifier == null || FSignatureDocument == null)
				try
				{
					LoadFromPart(FSignaturePart);
				}
				catch (System.Exception Exception)
				{
					if (Utils.DefaultExceptionHandler(Exception))
						throw;
					return TSBOfficeOpenXMLSignatureValidationStatus.InvalidSignature;
				}
			TElXMLKeyInfoX509Data KeyData = new TElXMLKeyInfoX509Data(false,
				this.CryptoProviderManager, null);
			KeyData.Certificate = Certificate;
			FVerifier.KeyData = KeyData;
			TSBOfficeOpenXMLSignatureValidationStatus Result;
			try
			{
				Result = InternalValidate();
			}
			finally
			{ FreeAndNil(ref KeyData); }
			// Any verdict other than NoCertificate, including an invalid one, records this
			// certificate as signer.
			if (Result != TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate)
				FSignerCertificate = Certificate;
			return Result;
		} // !!

		/// <summary>
		/// The caller's key data is used as is, is not freed here, and stays assigned to
		/// FVerifier.KeyData.
		/// </summary>
		public TSBOfficeOpenXMLSignatureValidationStatus Validate(TElXMLKeyInfoData KeyData)
		{
			Utils.CheckLicenseKey(15);
			if (!Utils.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			FSignerCertificate = null;
			FSignerKeyData = null;
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document");
			} // if
			if (KeyData == null)
			{
				throw new EElOfficeSecurityError(733472,
					"No key data"); // !!
			} // if
			if (!IsCalculated)
			{
				throw new EElOfficeSecurityError(733475,
					"Cannot validate (signature is not calculated)"); // !!
			} // if
			if (FVerifier == null || FSignatureDocument == null)
				try
				{
					LoadFromPart(FSignaturePart);
				}
				catch (System.Exception Exception)
				{
					if (Utils.DefaultExceptionHandler(Exception))
						throw;
					return TSBOfficeOpenXMLSignatureValidationStatus.InvalidSignature;
				}
			FVerifier.KeyData = KeyData;
			TSBOfficeOpenXMLSignatureValidationStatus Result =
				InternalValidate();
			if (Result != TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate)
				FSignerKeyData = KeyData;
			return Result;
		} // !!

		/// <summary>
		/// Replaces the XAdES processor with an owned signer and generates its properties at once.
		/// InternalSign then calls Generate only if QualifyingProperties is still null. Digests
		/// follow FDigestMethod at this moment, and the signing time is taken now.
		/// </summary>
		public void GenerateXAdES(short XAdESForm, TElX509Certificate SigningCertificate)
		{
			if (FOwnXAdESProcessor)
				FreeAndNil(ref FXAdESProcessor);
			FOwnXAdESProcessor = true;
			TElXAdESSigner XAdESSigner = new TElXAdESSigner(null);
			FXAdESProcessor = XAdESSigner;
			XAdESSigner.XAdESVersion = 3;
			XAdESSigner.IgnoreTimestampFailure = false;
			XAdESSigner.SignedPropertiesReferenceDigestMethod =
				FDigestMethod;
			XAdESSigner.SigningCertificatesDigestMethod =
				FDigestMethod;
			if (SigningCertificate != null)
			{
				XAdESSigner.SigningCertificates = new TElMemoryCertStorage(null);
				XAdESSigner.OwnSigningCertificates = true;
				XAdESSigner.SigningCertificates.Add(SigningCertificate, false);
			} // if
			XAdESSigner.SigningTime = Utils.UTCNow();
			XAdESSigner.Generate(XAdESForm);
		} // !!

		public void GenerateXAdES(short XAdESForm, TElX509Certificate SigningCertificate,
			TElCustomTSPClient TSPClient)
		{
			this.GenerateXAdES(XAdESForm, SigningCertificate);
			(FXAdESProcessor as TElXAdESSigner).TSPClient = TSPClient;
		} // !!

		/// <summary>
		/// Every InitiateAsyncSign overload follows this pattern: switch on async mode, run the
		/// matching Sign overload so InternalSign starts rather than finishes, then return the
		/// state. This one signs without a certificate using the default embedding.
		/// </summary>
		public TElDCAsyncState InitiateAsyncSign()
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, Utils.EmptyArray());
			try
			{
				this.Sign((TElX509Certificate)null);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElX509Certificate Certificate)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, Utils.EmptyArray());
			try
			{
				this.Sign(Certificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElX509Certificate Certificate,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, Utils.EmptyArray());
			try
			{
				this.Sign(Certificate, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		/// <summary>
		/// Sign(CertStorage) still requires a non-empty storage here.
		/// </summary>
		public TElDCAsyncState InitiateAsyncSign(TElCustomCertStorage CertStorage)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, Utils.EmptyArray());
			try
			{
				this.Sign(CertStorage);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElCustomCertStorage CertStorage,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, Utils.EmptyArray());
			try
			{
				this.Sign(CertStorage, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElXMLKeyInfoData KeyData,
			short SignatureMethod, bool EmbedKeyInSignature)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, Utils.EmptyArray());
			try
			{
				this.Sign(KeyData, SignatureMethod, EmbedKeyInSignature);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		/// <summary>
		/// Pars reaches the signer's InitiateAsyncSign through FAsyncPars.
		/// </summary>
		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, Utils.EmptyArray());
			try
			{
				this.Sign((TElX509Certificate)null);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, TElX509Certificate Certificate,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, Utils.EmptyArray());
			try
			{
				this.Sign(Certificate, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars,
			TElCustomCertStorage CertStorage, TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, Utils.EmptyArray());
			try
			{
				this.Sign(CertStorage, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, TElXMLKeyInfoData KeyData,
			short SignatureMethod, bool EmbedKeyInSignature)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, Utils.EmptyArray());
			try
			{
				this.Sign(KeyData, SignatureMethod, EmbedKeyInSignature);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		/// <summary>
		/// AdditionalData reaches the signer's InitiateAsyncSign through FAsyncData.
		/// </summary>
		public TElDCAsyncState InitiateAsyncSign(byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, AdditionalData);
			try
			{
				this.Sign((TElX509Certificate)null);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElX509Certificate Certificate, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, AdditionalData);
			try
			{
				this.Sign(Certificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElX509Certificate Certificate,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, AdditionalData);
			try
			{
				this.Sign(Certificate, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElCustomCertStorage CertStorage, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, AdditionalData);
			try
			{
				this.Sign(CertStorage);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElCustomCertStorage CertStorage,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, AdditionalData);
			try
			{
				this.Sign(CertStorage, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElXMLKeyInfoData KeyData,
			short SignatureMethod, bool EmbedKeyInSignature, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(null, AdditionalData);
			try
			{
				this.Sign(KeyData, SignatureMethod, EmbedKeyInSignature);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, AdditionalData);
			try
			{
				this.Sign((TElX509Certificate)null);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, TElX509Certificate Certificate,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate, byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, AdditionalData);
			try
			{
				this.Sign(Certificate, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars,
			TElCustomCertStorage CertStorage, TSBOfficeOpenXMLEmbedCertificate EmbedCertificate,
			byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, AdditionalData);
			try
			{
				this.Sign(CertStorage, EmbedCertificate);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars,
			TElXMLKeyInfoData KeyData, short SignatureMethod, bool EmbedKeyInSignature,
			byte[] AdditionalData)
		{
			TElDCAsyncState Result;
			this.BeginAsyncOperation(Pars, AdditionalData);
			try
			{
				this.Sign(KeyData, SignatureMethod, EmbedKeyInSignature);
			}
			finally
			{ Result = this.EndAsyncOperation(); }
			return Result;
		} // !!

		/// <summary>
		/// The certificate taken from the state is freed once completion ends.
		/// </summary>
		public override void CompleteAsyncSign(TElDCAsyncState State)
		{
			TElX509Certificate Certificate =
				SBOfficeSecurity.__Global.ExtractCertificateFromAsyncState(State);
			try
			{
				this.CompleteAsyncSign(State, Certificate, FEmbedCertificateDefault);
			}
			finally { FreeAndNil(ref Certificate); }
		} // !!

		/// <summary>
		/// FSignatureDocument must hold the unfinished signature, which only LoadFromPart sets.
		/// Afterwards UpdateSignature stores the result and LoadFromPart re-reads it, so verifier,
		/// parts and certificates match the stored part.
		/// </summary>
		public void CompleteAsyncSign(TElDCAsyncState State, TElX509Certificate Certificate,
			TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			if (FSignatureDocument == null)
				throw new EElOfficeSecurityError(733510,
					"Cannot complete async sign (no signature)");
			if (Certificate == null)
				EmbedCertificate = TSBOfficeOpenXMLEmbedCertificate.None;
			// The manifest is already signed content, so a new signed certificate part is refused.
			if (EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InPackage)
				throw new EElOfficeSecurityError(733495,
					"Cannot embed certificate into a signed part after signing");
			if (EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InPackageReference)
			{
				bool PartCreated = false;
				TElOfficePackagePart CertificatePart =
					CreateCertificatePart(Certificate, ref PartCreated);
				FSignaturePart.Relationships.Add(GenerateUniqueIdForRelationship(
					FSignaturePart.Relationships), GetRelativePartURI(
					CertificatePart.URI, GetPartURIPath(FSignaturePart.URI)),
					"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate");
			} // if
			TElXMLSigner Signer = new TElXMLSigner(null);
			try
			{
				Signer.CryptoProviderManager = CryptoProviderManager;
				if (FXAdESProcessor is TElXAdESSigner)
					Signer.XAdESProcessor = FXAdESProcessor as TElXAdESSigner;
				// Only InSignature puts the certificate into the key info; other modes complete
				// without key data.
				if ((Certificate != null) &&
					(EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InSignature))
				{
					TElXMLKeyInfoX509Data KeyData = new TElXMLKeyInfoX509Data(false,
						FCryptoProviderManager, null);
					try
					{
						KeyData.Certificate = Certificate;
						KeyData.IncludeDataParams = 8;
						KeyData.IncludeKeyValue = true;
						Signer.KeyData = KeyData;
						Signer.IncludeKey = true;
						Signer.CompleteAsyncSign(FSignatureDocument, State);
					}
					finally { FreeAndNil(ref KeyData); }
				}
				else
				{
					Signer.CompleteAsyncSign(FSignatureDocument, State);
				}
				UpdateSignature();
				LoadFromPart(FSignaturePart);
			}
			finally { FreeAndNil(ref Signer); }
		} // !!

		/// <summary>
		/// The stream is rewritten from the start and cut to the new length, so a 5000-byte part
		/// replaced by 4800 bytes ends at 4800 with no stale tail.
		/// </summary>
		public void UpdateSignature()
		{
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document");
			} // if
			if (!IsCalculated)
			{
				throw new EElOfficeSecurityError(733475,
					"Cannot validate (signature is not calculated)"); // !!
			} // if
			System.IO.Stream stream = FSignaturePart.GetStream(false);
			try
			{
				stream.Position = 0;
				FSignatureDocument.SaveToStream(stream);
				stream.SetLength(stream.Position);
			}
			finally { FSignaturePart.CloseStream(); }
		} // !!

		/// <summary>
		/// The handler takes ownership of the caller-built part. Unlike AddPart, it does not
		/// overwrite the part's digest method with FDigestMethod.
		/// </summary>
		public int AddSignedPart(TElOfficeOpenXMLSignedPart Part)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			if (Part == null)
			{
				throw new EElOfficeSecurityError(733485,
					"No signed part available"); // !!
			}
			if (GetSignedPartByURI(Part.URI) != null)
			{
				throw new EElOfficeSecurityError(733493,
					"Signed part already exists"); // !!
			}
			return FSignedParts.Add(Part);
		} // !!

		public void InsertSignedPart(int Index, TElOfficeOpenXMLSignedPart Part)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			if (Part == null)
			{
				throw new EElOfficeSecurityError(733485,
					"No signed part available"); // !!
			}
			if (GetSignedPartByURI(Part.URI) != null)
			{
				throw new EElOfficeSecurityError(733493,
					"Signed part already exists"); // !!
			}
			FSignedParts.Insert(Index, Part);
		} // !!

		/// <summary>
		/// An out-of-range Index throws from the list before anything is freed.
		/// </summary>
		public void DeleteSignedPart(int Index)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			(FSignedParts[Index] as TElOfficeOpenXMLSignedPart).Free();
			FSignedParts.RemoveAt(Index);
		} // !!

		public TElOfficeOpenXMLSignedPart GetSignedPartByURI(string URI)
		{
			TElOfficeOpenXMLSignedPart Result = null;
			for (int I = 0; I < FSignedParts.Count; I++)
				if (ComparePartURI(((TElOfficeOpenXMLSignedPart)FSignedParts[I]).URI, URI) == 0)
				{
					Result = FSignedParts[I] as TElOfficeOpenXMLSignedPart;
					break;
				}
			return Result;
		} // !!

		/// <summary>
		/// Matches by the URI of the part whose relationships are signed, not the entry's own URI.
		/// </summary>
		public TElOfficeOpenXMLSignedRelationshipPart GetSignedRelationshipPartByPartURI(string PartURI)
		{
			TElOfficeOpenXMLSignedRelationshipPart Result = null;
			for (int I = 0; I < FSignedParts.Count; I++)
				if ((FSignedParts[I] as TElOfficeOpenXMLSignedPart) is
					TElOfficeOpenXMLSignedRelationshipPart &&
					ComparePartURI((FSignedParts[I] as
					TElOfficeOpenXMLSignedRelationshipPart).PartURI, PartURI) == 0)
				{
					Result = FSignedParts[I] as
						TElOfficeOpenXMLSignedRelationshipPart;
					break;
				}
			return Result;
		} // !!

		/// <summary>
		/// Signs another signature part and, if it has certificate relationships, its relationship
		/// part restricted to those IDs; an entry with no such IDs is freed.
		/// </summary>
		public void AddCounterSignature(TElOfficePackagePart ASignaturePart)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document");
			}
			if (ASignaturePart == null)
			{
				throw new EElOfficeSecurityError(733483,
					"No package part available"); // !!
			}
			if (ASignaturePart.ContentType !=
				"application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml")
			{
				throw new EElOfficeSecurityError(733479,
					"Invalid package part content type"); // !!
			}
			this.AddPart(ASignaturePart);
			if (ASignaturePart.Relationships.Count > 0)
			{
				TElOfficeOpenXMLSignedRelationshipPart SignedRelationshipPart =
					new TElOfficeOpenXMLSignedRelationshipPart(this,
					GetRelationshipURI(ASignaturePart.URI),
					"application/vnd.openxmlformats-package.relationships+xml",
					ASignaturePart.URI);
				SignedRelationshipPart.FDigestMethod = FDigestMethod;
				for (int I = 0; I < ASignaturePart.Relationships.Count; I++)
					if (ASignaturePart.Relationships[I].RelationshipType ==
						"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate")
						SignedRelationshipPart.AddSourceId(ASignaturePart.Relationships[I].ID);
				if (SignedRelationshipPart.SourceIdCount > 0)
					FSignedParts.Add(SignedRelationshipPart);
				else
					FreeAndNil(ref SignedRelationshipPart);
			} // if
		} // !!

		public int AddPart(TElOfficePackagePart Part)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			if (Part == null)
			{
				throw new EElOfficeSecurityError(733483,
					"No package part available"); // !!
			}
			if (GetSignedPartByURI(Part.URI) != null)
			{
				throw new EElOfficeSecurityError(733493,
					"Signed part already exists"); // !!
			}
			TElOfficeOpenXMLSignedPart SignedPart = new TElOfficeOpenXMLSignedPart(this,
				Part.URI, Part.ContentType);
			SignedPart.FDigestMethod = FDigestMethod;
			return FSignedParts.Add(SignedPart);
		} // !!

		public int AddPart(string URI)
		{
			if (FPackage == null)
			{
				throw new EElOfficeSecurityError(733205,
					"The signature handler is not attached to a document");
			}
			TElOfficePackagePart Part = FPackage.GetPart(URI);
			if (Part == null)
			{
				throw new EElOfficeSecurityError(733483,
					"No package part available"); // !!
			}
			return AddPart(Part);
		} // !!

		/// <summary>
		/// Repeated calls for the same part collect their types on one entry, created on first use
		/// with the current digest method.
		/// </summary>
		public void AddPartRelationshipSourceType(string PartURI, string SourceType)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			if (PartURI == null || PartURI.Length == 0)
			{
				throw new EElOfficeSecurityError(733483,
					"No package part available"); // !!
			}
			TElOfficeOpenXMLSignedRelationshipPart Part = this.GetSignedRelationshipPartByPartURI(PartURI);
			if (Part == null)
			{
				Part = new TElOfficeOpenXMLSignedRelationshipPart(this,
					GetRelationshipURI(PartURI), "application/vnd.openxmlformats-package.relationships+xml",
					PartURI);
				Part.FDigestMethod = FDigestMethod;
				FSignedParts.Add(Part);
			}
			Part.AddSourceType(SourceType);
		} // !!

		/// <summary>
		/// Only the relationship IDs present now are covered; relationships added to the part later
		/// are not.
		/// </summary>
		public int AddPartRelationships(TElOfficePackagePart Part)
		{
			if (IsCalculated)
			{
				throw new EElOfficeSecurityError(733490,
					"Cannot modify signed parts (signature already calculated)"); // !!
			}
			if (Part == null)
			{
				throw new EElOfficeSecurityError(733483,
					"No package part available"); // !!
			}
			if (Part.Relationships.Count == 0)
			{
				throw new EElOfficeSecurityError(733484,
					"No relationsips"); // !!
			}
			TElOfficeOpenXMLSignedRelationshipPart SignedRelationshipPart;
			// An entry made earlier by AddPartRelationshipSourceType for the same part has this
			// URI too, so it also blocks this call.
			string RelationshipURI = GetRelationshipURI(Part.URI);
			if (GetSignedPartByURI(RelationshipURI) != null)
			{
				throw new EElOfficeSecurityError(733492,
					"Signed relationship part already exists"); // !!
			}
			SignedRelationshipPart = new TElOfficeOpenXMLSignedRelationshipPart(this,
					RelationshipURI, "application/vnd.openxmlformats-package.relationships+xml",
					Part.URI);
			SignedRelationshipPart.FDigestMethod = FDigestMethod;
			int Result = FSignedParts.Add(SignedRelationshipPart);
			for (int I = 0; I < Part.Relationships.Count; I++)
				SignedRelationshipPart.AddSourceId(Part.Relationships[I].ID);
			Utils.ReleaseString(ref RelationshipURI);
			return Result;
		} // !!

		public bool IsPartSigned(TElOfficePackagePart Part)
		{
			return (Part != null) && (GetSignedPartByURI(Part.URI) != null);
		} // !!

		public bool IsPartSigned(string URI)
		{
			return GetSignedPartByURI(URI) != null;
		} // !!

		public short DigestMethod
		{
			get
			{ return FDigestMethod; }
			set
			{ SetDigestMethod(value); }
		}

		public int SignedPartCount
		{
			get
			{ return this.GetSignedPartCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("SignedParts")]
		public TElOfficeOpenXMLSignedPart this[int Index]
		{
			get
			{ return this.GetSignedPart(Index); }
		}

		public TElCustomCertStorage Certificates
		{
			get { return FCertificates; }
		}

		/// <summary>
		/// Null after a Validate that found no certificate or matched non-certificate key data.
		/// </summary>
		public TElX509Certificate SignerCertificate
		{
			get { return FSignerCertificate; }
		}

		public TElXMLKeyInfoData SignerKeyData
		{
			get { return FSignerKeyData; }
		}

		public TElOfficeXMLSignatureTime SignatureTime
		{
			get { return FSignatureTime; }
		}

		/// <summary>
		/// Setting does not change OwnXAdESProcessor; if that is true, Reset and GenerateXAdES free
		/// the object set here.
		/// </summary>
		public TElXAdESProcessor XAdESProcessor
		{
			get { return FXAdESProcessor; }
			set
			{ FXAdESProcessor = value; }
		}

		public bool OwnXAdESProcessor
		{
			get { return FOwnXAdESProcessor; }
			set { FOwnXAdESProcessor = value; }
		}

		public event TSBOfficeXMLSignEvent OnPrepareSignature
		{
			add { FOnPrepareSignature = (TSBOfficeXMLSignEvent)Delegate.Combine(FOnPrepareSignature, value); }
			remove { FOnPrepareSignature = (TSBOfficeXMLSignEvent)Delegate.Remove(FOnPrepareSignature, value); }
		}

		public event TSBOfficeXMLSignEvent OnBeforeSign
		{
			add { FOnBeforeSign = (TSBOfficeXMLSignEvent)Delegate.Combine(FOnBeforeSign, value); }
			remove { FOnBeforeSign = (TSBOfficeXMLSignEvent)Delegate.Remove(FOnBeforeSign, value); }
		}

		public event TSBOfficeXMLSignEvent OnAfterSign
		{
			add { FOnAfterSign = (TSBOfficeXMLSignEvent)Delegate.Combine(FOnAfterSign, value); }
			remove { FOnAfterSign = (TSBOfficeXMLSignEvent)Delegate.Remove(FOnAfterSign, value); }
		}
    public virtual MetaClass GetMetaClass()
    {
      return MetaClass.fInstance;
    }

    public new class MetaClass : TElOfficeOpenXMLCustomSignatureHandler.MetaClass
    {
      internal static readonly MetaClass fInstance;
      
      public MetaClass()
      {
                  
      }
      
      public static MetaClass Instance
      {
        get {return fInstance;}
      }

      public virtual Type ActualType
      {
        get {return typeof(TElOfficeOpenXMLBaseSignatureHandler);}
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }      
      
      public override object @new(TSBComponentBase  Owner)
      {
        throw new Exception("abstract method");
      }
      
      public override object @new()
      {
        throw new Exception("abstract method");
      }
    }
    
	} // TElOfficeOpenXMLBaseSignatureHandler
} // namespace SBOfficeSecurity
