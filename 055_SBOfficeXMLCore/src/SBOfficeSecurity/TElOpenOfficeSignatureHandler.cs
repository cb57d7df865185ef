using System;
using System.Collections;
using System.ComponentModel;
using SBUtils;
using SBX509;
using SBOffice;
using SBOfficeCommon;
using SBOfficePackage;
using SBXMLCore;
using SBXMLSec;
using SBXMLSig;

namespace SBOfficeSecurity
{
	/// <summary>
	/// The ODF document signature (ODF 1.2, part 3, 5): one XML-DSig Signature in
	/// META-INF/documentsignatures.xml whose references digest the package's entries, each entry a
	/// TElOpenOfficeSignedEntry.
	/// </summary>
	[ToolboxItem(true)]
	public class TElOpenOfficeSignatureHandler : TElOpenOfficeCustomSignatureHandler
	{
		private const string DocumentSignaturesPath = "META-INF/documentsignatures.xml";
		private const string DocumentSignaturesNamespace = "urn:oasis:names:tc:opendocument:xmlns:digitalsignature:1.0";

		private ArrayList FSignedEntries = new ArrayList();
		private short FDigestMethod = SBXMLSec.__Global.xdmSHA256;
		private TElXMLVerifier FVerifier;

		private void ClearSignedEntries()
		{
			foreach (TElOpenOfficeSignedEntry Entry in FSignedEntries)
				Entry.Free();
			FSignedEntries.Clear();
		}

		/// <summary>Adds every file of the package's manifest, and the manifest itself, to the signed entries.</summary>
		public void AddDocument()
		{
			if (FPackage == null)
				throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			if (IsCalculated)
				throw new EElOfficeSecurityError(733464, "Cannot modify signature properties (signature already calculated)");
			FPackage.FlushManifest();
			for (int I = 0; I < FPackage.Manifest.Count; I++)
			{
				string Path = FPackage.Manifest[I].FullPath.TrimStart('/');
				if (Path.Length > 0 && !Path.EndsWith("/") && Path != DocumentSignaturesPath && FPackage.StreamExists(Path))
					FSignedEntries.Add(new TElOpenOfficeSignedEntry(this, Path));
			}
			if (FPackage.StreamExists("META-INF/manifest.xml"))
				FSignedEntries.Add(new TElOpenOfficeSignedEntry(this, "META-INF/manifest.xml"));
			foreach (TElOpenOfficeSignedEntry Entry in FSignedEntries)
				Entry.DigestMethod = FDigestMethod;
		}

		protected internal override void LoadFromXML(TElXMLDOMElement AElement, TElOpenOfficePackage APackage, string ASignaturePath)
		{
			base.LoadFromXML(AElement, APackage, ASignaturePath);
			FVerifier = new TElXMLVerifier(null);
			FVerifier.CryptoProviderManager = CryptoProviderManager;
			FVerifier.Load(AElement);
			for (int I = 0; I < FVerifier.References.Count; I++)
			{
				TElXMLReference Ref = FVerifier.References[I];
				if (Ref.URI.Length > 0 && Ref.URI[0] != '#')
				{
					TElOpenOfficeSignedEntry Entry = new TElOpenOfficeSignedEntry(this);
					Entry.LoadFromReference(Ref, Ref.URI);
					FSignedEntries.Add(Entry);
				}
			}
		}

		public void Sign(TElX509Certificate Certificate)
		{
			Sign(Certificate, TSBOfficeOpenXMLEmbedCertificate.InSignature);
		}

		/// <summary>EmbedCertificate: InSignature puts the certificate into KeyInfo; otherwise KeyInfo names only its issuer and serial.</summary>
		public void Sign(TElX509Certificate Certificate, TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			SBUtils.__Global.CheckLicenseKey(15);
			if (!SBUtils.__Global.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			SignLicensed(Certificate, EmbedCertificate);
		}

		/// <summary>
		/// What Sign does once the licence is checked: the entries' digests, the signature over
		/// them, appended to META-INF/documentsignatures.xml.
		/// </summary>
		internal void SignLicensed(TElX509Certificate Certificate, TSBOfficeOpenXMLEmbedCertificate EmbedCertificate)
		{
			if (IsCalculated)
				throw new EElOfficeSecurityError(733473, "Cannot sign (signature already calculated)");
			if (FPackage == null)
				throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			if (FSignedEntries.Count == 0)
				throw new EElOfficeSecurityError(733476, "Nothing to sign");
			if (Certificate == null)
				throw new EElOfficeSecurityError(733471, "No certificate");
			TElXMLDOMDocument Document = new TElXMLDOMDocument();
			System.IO.Stream Stream = FPackage.GetStream(DocumentSignaturesPath, false);
			if (Stream != null)
				Document.LoadFromStream(Stream);
			else
			{
				Stream = FPackage.CreateStream(DocumentSignaturesPath, 65536);
				Document.AppendChild(Document.CreateElementNS(DocumentSignaturesNamespace, "document-signatures"));
			}
			TElXMLSigner Signer = new TElXMLSigner(null);
			TElXMLKeyInfoX509Data KeyData = new TElXMLKeyInfoX509Data(false, FCryptoProviderManager, null);
			try
			{
				Signer.CryptoProviderManager = CryptoProviderManager;
				Signer.SignatureType = 4;
				Signer.CanonicalizationMethod = 1;
				Signer.SignatureMethod = SBXMLSec.__Global.ChooseSignatureMethodByCertificateAlgorithm(Certificate.PublicKeyAlgorithm, FDigestMethod, false);
				foreach (TElOpenOfficeSignedEntry Entry in FSignedEntries)
				{
					TElXMLReference Ref = Entry.CreateReference();
					Entry.CalculateDigest(Ref);
					Signer.References.Add(Ref);
				}
				KeyData.Certificate = Certificate;
				KeyData.IncludeKeyValue = false;
				KeyData.IncludeDataParams = (short)(SBXMLSec.__Global.xkidX509IssuerSerial |
					(EmbedCertificate == TSBOfficeOpenXMLEmbedCertificate.InSignature ? SBXMLSec.__Global.xkidX509Certificate : 0));
				Signer.KeyData = KeyData;
				Signer.IncludeKey = true;
				Signer.SignLicensed();
				TElXMLDOMNode Node = Document.DocumentElement;
				Signer.Save(ref Node);
				Stream.Position = 0;
				Document.SaveToStream(Stream);
				Stream.SetLength(Stream.Position);
			}
			finally
			{
				FPackage.CloseStream(Stream);
				Signer.Free();
				KeyData.Free();
			}
			FSignaturePath = DocumentSignaturesPath;
			FXMLDocument = Document;
			FOwnXMLDocument = true;
			FCalculated = true;
		}

		public TSBOfficeOpenXMLSignatureValidationStatus Validate(TElX509Certificate Certificate)
		{
			SBUtils.__Global.CheckLicenseKey(15);
			if (!SBUtils.__Global.SwSPackageIncluded(21))
				throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			return ValidateLicensed(Certificate);
		}

		/// <summary>
		/// What Validate does once the licence is checked: the signature value, then each entry's
		/// digest (its ValidationStatus); a signature whose entries changed is ValidButNotParts.
		/// </summary>
		internal TSBOfficeOpenXMLSignatureValidationStatus ValidateLicensed(TElX509Certificate Certificate)
		{
			if (FPackage == null)
				throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			if (Certificate == null)
				throw new EElOfficeSecurityError(733471, "No certificate");
			if (FVerifier == null)
				throw new EElOfficeSecurityError(733475, "Cannot validate (signature is not calculated)");
			TElXMLKeyInfoX509Data KeyData = new TElXMLKeyInfoX509Data(false, CryptoProviderManager, null);
			try
			{
				KeyData.Certificate = Certificate;
				FVerifier.KeyData = KeyData;
				if (!FVerifier.ValidateSignatureLicensed())
					return FVerifier.KeyDataNeeded ? TSBOfficeOpenXMLSignatureValidationStatus.NoCertificate : TSBOfficeOpenXMLSignatureValidationStatus.InvalidSignature;
			}
			finally
			{
				KeyData.Free();
			}
			TSBOfficeOpenXMLSignatureValidationStatus Result = TSBOfficeOpenXMLSignatureValidationStatus.Valid;
			foreach (TElOpenOfficeSignedEntry Entry in FSignedEntries)
				if (Entry.Validate() != TSBOpenOfficeEntryValidationStatus.Valid)
					Result = TSBOfficeOpenXMLSignatureValidationStatus.ValidButNotParts;
			return Result;
		}

		/// <summary>The signed entry with the given package path, or null.</summary>
		public TElOpenOfficeSignedEntry GetSignedEntryByPath(string Path)
		{
			foreach (TElOpenOfficeSignedEntry Entry in FSignedEntries)
				if (Entry.Path == Path)
					return Entry;
			return null;
		}

		public int SignedEntryCount
		{
			get { return FSignedEntries.Count; }
		}

		public override void Reset()
		{
			base.Reset();
			ClearSignedEntries();
			FVerifier = null;
		}

		public override void Destroy()
		{
			Reset();
			base.Destroy();
		}

		public override string GetName()
		{
			return "Open Office Signature Handler";
		}

		protected internal override bool IsSignatureTypeSupported(string SigType, TSBOfficeDocumentFormat DocumentFormat)
		{
			return DocumentFormat == TSBOfficeDocumentFormat.OpenDocument;
		}

		protected internal override TElOfficeCustomSecurityHandler NewInstance()
		{
			return new TElOpenOfficeSignatureHandler();
		}

		public TElOpenOfficeSignatureHandler(TSBComponentBase Owner) : base(Owner)
		{
		}

		public TElOpenOfficeSignatureHandler() : base()
		{
		}

		public new class MetaClass : TElOpenOfficeCustomSignatureHandler.MetaClass
		{
			internal static new readonly MetaClass fInstance = new MetaClass();

			public static new MetaClass Instance { get { return fInstance; } }

			public override Type ActualType { get { return typeof(TElOpenOfficeSignatureHandler); } }

			public override object @new(TSBComponentBase Owner)
			{
				return new TElOpenOfficeSignatureHandler(Owner);
			}

			public override object @new()
			{
				return new TElOpenOfficeSignatureHandler();
			}
		}

		public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
	}
}
