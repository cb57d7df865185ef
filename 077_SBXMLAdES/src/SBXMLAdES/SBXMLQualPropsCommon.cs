using System;
using SBXMLCore;
using SBCustomCertStorage;
using SBUtils;
using SBStrUtils;
using SBX509;
using System.Runtime;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLSec;
using Utils = SBUtils.__Global;
using StrUtils = SBStrUtils.__Global;
using XMLSec = SBXMLSec.__Global;
using XMLUtils = SBXMLUtils.__Global;

namespace SBXMLAdES
{
	#region ETSI TS 101 903 (V1.1.1, v1.2.2)
	// Supporting classes

	/// <summary>
	/// Implements the DigestAlgAndValue type.
	/// </summary>
	public class TElXMLDigestAlgAndValue : TElXMLAdESElement
	{
		/// <summary>
		/// Protected fields
		/// </summary>
		protected String FDigestMethod;
		protected byte[] FDigestValue;
	
		#region Property functions
		protected void SetDigestValue(byte[] Value)
		{
			// The array is copied, so later changes to the caller's array do not alter the stored
			// digest.
			FDigestValue = Utils.CloneArray(Value);
		}
		#endregion
	
	
	
		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		public TElXMLDigestAlgAndValue(short AVersion) : this(AVersion, "DigestAlgAndValue", false)
		{
		}

		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		/// <param name="AName"></param>
		public TElXMLDigestAlgAndValue(short AVersion, String AName) : this(AVersion, AName, false)
		{
		}

		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		/// <param name="AName"></param>
		/// <param name="SupportedV141"></param>
		public TElXMLDigestAlgAndValue(short AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
			Utils.SetLength(ref FDigestValue, 0);
		}


		/// <summary>
		/// Destroys an instance of the 
		/// <see cref="TElXMLDigestAlgAndValue">TElXMLDigestAlgAndValue</see> 
		/// class.
		/// </summary>
		public override void Destroy()
		{
			Utils.ReleaseArray(ref FDigestValue);
			Utils.ReleaseString(ref FDigestMethod);
			base.Destroy();
		}

		/// <summary>
		/// Copies the properties from the source object.
		/// </summary>
		/// <param name="Source">The source object.</param>
		public override void Assign(TElXMLAdESElement Source)
		{
			if (!((Source) is TElXMLDigestAlgAndValue))
			{
				throw new EElXMLAdESError(726275, "Invalid type cast");
			}

			base.Assign(Source);
			FDigestMethod = ((TElXMLDigestAlgAndValue)Source).FDigestMethod;
			// The digest bytes are copied so the two objects share no array; the method string is
			// immutable and can be shared.
			FDigestValue = Utils.CloneArray(((TElXMLDigestAlgAndValue)Source).FDigestValue);
		}

		/// <summary>
		/// Clears the properties.
		/// </summary>
		public override void Clear() 
		{
			base.Clear();
			FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
			Utils.SetLength(ref FDigestValue, 0);
		}

		/// <summary>
		/// Determines whether the XML element has meaningful content.
		/// </summary>
		/// <returns>If the element has content, then False; otherwise, - True.</returns>
		public override bool IsEmpty()
		{
			// The element is empty only when both the method and the value are missing or
			// zero-length.
			return ((((FDigestMethod == null) || ((FDigestMethod.Length == 0))) && ((FDigestValue == null) || (FDigestValue.Length == 0))));
		}
		
		/// <summary>
		/// Loads the element from an XML DOM element.
		/// </summary>
		/// <param name="Element">The XML DOM element.</param>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			// Clear runs first, so a failed validation still leaves the object empty.
			Clear();
			if (Element == null) throw new EElXMLAdESError(725003, "No XML element available.");
			// The local name is compared without regard to case, but the namespace must match
			// exactly; any other element is rejected.
			if (!((Element) is TElXMLDOMElement) || (StrUtils.StringToLowerInvariant(Element.LocalName) != StrUtils.StringToLowerInvariant(FName)) || (Element.NamespaceURI != FNamespaceURI)) throw new EElXMLAdESError(725009, "Invalid XML element.");
			
			FXMLElement = Element;
			TElXMLDOMElement TempElement;

			// Version 1 keeps DigestMethod and DigestValue in the XAdES namespace; later versions
			// use the XML-DSig namespace, as SaveToXML does.
			if (FVersion == 1)
				TempElement = XMLSec.FindChildElementXAdES(Element, "DigestMethod", FNamespaceURI);
			else
				TempElement = XMLSec.FindChildElementSig(Element, "DigestMethod");
			// A missing child leaves that field empty after Clear rather than raising an error.
			if (TempElement != null)
				FDigestMethod = TempElement.get_AttribStrings("Algorithm");

			if (FVersion == 1)
				TempElement = XMLSec.FindChildElementXAdES(Element, "DigestValue", FNamespaceURI);
			else
				TempElement = XMLSec.FindChildElementSig(Element, "DigestValue");
			if (TempElement != null)
				FDigestValue = XMLUtils.ConvertFromBase64String(XMLUtils.GetTextFromXMLElement(TempElement));
		}
		
		/// <summary>
		/// Saves the element to an XML DOM element.
		/// </summary>
		/// <param name="Document">The XML document that will be the owner of the created element.</param>
		/// <param name="Formatter">The XML formatter.</param>
		/// <returns>The XML DOM element.</returns>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null) throw new EElXMLAdESError(725002, "No XML document available.");
   
			String TempStr;
			TElXMLDOMElement TempElement;
			TElXMLDOMElement TempElement2 = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = TempElement2;
  
			// The namespace choice must mirror LoadFromXML, or a saved element would not load
			// back.
			if (FVersion == 1)
				TempElement = Document.CreateElementNS(FNamespaceURI, "DigestMethod");
			else
				TempElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
			TempElement.set_AttribStrings("Algorithm", FDigestMethod);

			if (Formatter != null) Formatter.AppendElement(TempElement2, TempElement);
			else TempElement2.AppendChild(TempElement);			

			if (FVersion == 1)
				TempElement = Document.CreateElementNS(FNamespaceURI, "DigestValue");
			else
				TempElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestValue");
			TempStr = XMLUtils.ConvertToBase64String(FDigestValue);
			if (Formatter != null) Formatter.AppendElementWithText(TempElement2, TempElement, TempStr);
			else 
			{
				XMLUtils.AddTextToXMLElement(TempStr, TempElement);
				TempElement2.AppendChild(TempElement);
			}

			Utils.ReleaseString(ref TempStr);

			return TempElement2;
		}
		
		/// <summary>
		/// Digest method URI.
		/// </summary>
		public String DigestMethod
		{
			get
			{
				return FDigestMethod;
			}
			set
			{
				FDigestMethod = value;
			}
		}

		/// <summary>
		/// Digest value.
		/// </summary>
		public byte[] DigestValue
		{
			get
			{
				return FDigestValue;
			}
			set
			{
				SetDigestValue(value);
			}
		}


		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass: TElXMLAdESElement.MetaClass
		{
			// Instance of the meta-class
			internal readonly static MetaClass fInstance;

			public MetaClass() : base()
			{

			}	
			
			public new static MetaClass Instance {get { return fInstance; }}
			public override Type ActualType {get { return typeof(TElXMLDigestAlgAndValue); }}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public new Object @new(Int16 AVersion)
			{		
				return new TElXMLDigestAlgAndValue(AVersion);
			}
			
			public new Object @new(Int16 AVersion, String AName)
			{		
				return new TElXMLDigestAlgAndValue(AVersion, AName);
			}

			public override Object @new(Int16 AVersion, String AName, bool SupportedV141)
			{		
				return new TElXMLDigestAlgAndValue(AVersion, AName, SupportedV141);
			}
		}
	}

	/// <summary>
	/// Implements the CertID type.
	/// </summary>
	public class TElXMLCertID : TElXMLAdESElement
	{
		/// <summary>
		/// Protected fields
		/// </summary>
		protected TElXMLDigestAlgAndValue FCertDigest;
		protected TElXMLIssuerSerial FIssuerSerial;
		protected String FURI;
		

		#region Property functions
		protected void SetURI(String Value) 
		{ 
			// Version 1 has no URI attribute, so setting one is refused rather than silently
			// dropped on save.
			if (FVersion == 1) throw new EElXMLAdESError(726278, "Property not supported in specified XAdES version."); 
			FURI = Value; 
		}
		#endregion
		
	
		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		public TElXMLCertID(Int16 AVersion) : this(AVersion, "Cert", false)
		{
		}

		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		/// <param name="AName"></param>
		public TElXMLCertID(Int16 AVersion, String AName) : this(AVersion, AName, false)
		{
		}

		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		/// <param name="AName"></param>
		/// <param name="SupportedV141"></param>
		public TElXMLCertID(Int16 AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FCertDigest = new TElXMLDigestAlgAndValue(AVersion, "CertDigest");
			// IssuerSerial shares this element's namespace so that LoadFromXML finds it under the
			// same namespace.
			FIssuerSerial = new TElXMLIssuerSerial("IssuerSerial", FNamespaceURI, "");
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}


		/// <summary>
		/// Destroys an instance of 
		/// <see cref="TElXMLCertID">TElXMLCertID</see> class.
		/// </summary>
		public override void Destroy()
		{		
			object IObj;

			// Owned child elements are freed through an object reference, and the typed fields are
			// set back to the result.
			IObj = FIssuerSerial;
			Utils.FreeAndNil(ref IObj);
			FIssuerSerial = (TElXMLIssuerSerial)IObj;

			IObj = FCertDigest;
			Utils.FreeAndNil(ref IObj);
			FCertDigest = (TElXMLDigestAlgAndValue)IObj;
			
			Utils.ReleaseString(ref FURI);

			base.Destroy();
		}

		/// <summary>
		/// Clears the properties.
		/// </summary>
		public override void Clear() 
		{
			base.Clear();
			FCertDigest.Clear();
			FIssuerSerial.Clear();
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Determines whether the XML element has meaningful content.
		/// </summary>
		/// <returns>If the element has content, then False; otherwise, - True.</returns>
		public override bool IsEmpty()
		{
			// Empty only when both the digest and the issuer/serial part are empty; URI is not
			// considered.
			return ((FCertDigest.IsEmpty() && FIssuerSerial.IsEmpty()));
		}
		
		/// <summary>
		/// Loads the element from an XML DOM element.
		/// </summary>
		/// <param name="Element">The XML DOM element.</param>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
	{
		Clear();
		if (Element == null) throw new EElXMLAdESError(725003, "No XML element available.");
		if (!((Element) is TElXMLDOMElement) || (StrUtils.StringToLowerInvariant(Element.LocalName) != StrUtils.StringToLowerInvariant(FName)) || (Element.NamespaceURI != FNamespaceURI)) throw new EElXMLAdESError(725009, "Invalid XML element.");
	
		FXMLElement = Element;
		TElXMLDOMElement TempElement;

		// Version 1 ignores any URI attribute, keeping the loaded state consistent with SetURI.
		if (FVersion == 1) FURI = ""; 
		else FURI = Element.get_AttribStrings("URI");

		TempElement = XMLSec.FindChildElementXAdES(Element, "CertDigest", FNamespaceURI);
		if (TempElement != null)
			FCertDigest.LoadFromXML(TempElement);

		TempElement = XMLSec.FindChildElementXAdES(Element, "IssuerSerial", FNamespaceURI);
		if (TempElement != null)
			FIssuerSerial.LoadFromXML(TempElement);
	}
		
		/// <summary>
		/// Saves the element to an XML DOM element.
		/// </summary>
		/// <param name="Document">The XML document that will be the owner of the created element.</param>
		/// <param name="Formatter">The XML formatter.</param>
		/// <returns>The XML DOM element.</returns>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		if (Document == null) throw new EElXMLAdESError(725002, "No XML document available.");
  
		TElXMLDOMElement TempElement = Document.CreateElementNS(FNamespaceURI, FName);
		FXMLElement = TempElement;

		// The URI attribute is written only for later versions and only when it is not empty.
		if ((FVersion != 1) && ((FURI != null) && (FURI.Length > 0)))
		{		
			TempElement.set_AttribStrings("URI", FURI);
		}

		if (Formatter != null) 
		{
			Formatter.AppendElement(TempElement, FCertDigest, Document);
			Formatter.AppendElement(TempElement, FIssuerSerial, Document);
		}
		else 
		{
			TempElement.AppendChild(FCertDigest.SaveToXML(Document));
			TempElement.AppendChild(FIssuerSerial.SaveToXML(Document));
		}
		
		return TempElement;
	}
		
		/// <summary>
		/// Tests if a certificate matches this certificate ID.
		/// </summary>
		/// <param name="Cert">The certificate to test.</param>
		/// <param name="LiberalMode">If this property is set to <c>False</c> (strict mode), then the certificate's serial number exactly matches the Serial number specified in the certificate ID. If the property is set to <c>True</c> (liberal mode), and the serial number in the certificate ID is all-zero (not specified), then the certificate's serial number is not tested and may be any.</param>
		/// <returns></returns>
		public bool IsMatch(SBX509.TElX509Certificate Cert) { return IsMatch(Cert, false); }
		public bool IsMatch(SBX509.TElX509Certificate Cert, bool LiberalMode) 
		{
			byte[] ABinary, ABinary2;
			SBHashFunction.TElHashFunction Digest = null;
			bool result = false;

			// First, match digest
			if (Cert == null) return result;

			// The certificate digest is checked before issuer and serial; a mismatch returns false
			// at once. SHA-1 and MD5 are taken from the certificate's own hash getters; any other
			// URI is hashed over the full certificate binary.
			if (CertDigest.DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
			{
				ABinary = SBUtils.__Global.DigestToBinary160(Cert.GetHashSHA1());
				if (!Utils.CompareMem(CertDigest.DigestValue, ABinary))
				{
					Utils.ReleaseArray(ref ABinary);
					return result;
				}
				Utils.ReleaseArray(ref ABinary);
			}
			else if (CertDigest.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
			{
				ABinary = SBUtils.__Global.DigestToBinary128(Cert.GetHashMD5());
				if (!Utils.CompareMem(CertDigest.DigestValue, ABinary))
				{
					Utils.ReleaseArray(ref ABinary);
					return result;
				}
				Utils.ReleaseArray(ref ABinary);
			}
			else
			{
				try
				{
					Digest = new SBHashFunction.TElHashFunction(XMLSec.DigestMethodToHashAlgorithm(XMLSec.URIToDigestMethod(CertDigest.DigestMethod)), (SBCryptoProv.TElCustomCryptoProvider)null);
					try
					{
						Digest.Update(Cert.CertificateBinary, 0, Cert.CertificateSize);
						ABinary = Digest.Finish();
						if (!Utils.CompareMem(CertDigest.DigestValue, ABinary))
						{
							Utils.ReleaseArray(ref ABinary);
							return result;
						}
						Utils.ReleaseArray(ref ABinary);
					}
					finally
					{
						object IObj = Digest;
						Utils.FreeAndNil(ref IObj);
						Digest = (SBHashFunction.TElHashFunction)IObj;
					}
				}
				catch (Exception E)
				{
				    // An unknown digest URI or a hashing failure counts as no match, unless the
				    // default handler asks for the exception to be rethrown.
				    if (Utils.DefaultExceptionHandler(E)) throw;
					return result;
				}
			}

			// Issuer names are compared leniently as strings, so small formatting differences in
			// the RDN do not prevent a match.
			if (SBRDN.__Global.NonstrictCompareRDNAsStrings(IssuerSerial.IssuerRDN, Cert.IssuerRDN))
			{
				// In liberal mode an empty serial in the identifier matches any serial number; in
				// strict mode it must equal the certificate's serial.
				if (((IssuerSerial.SerialNumber == null) || (IssuerSerial.SerialNumber.Length == 0)) && LiberalMode)
					result = true;
				else
				{
					// Both serials are normalized with ToCryptoBinary before comparing, so
					// encodings of the same number that differ only in leading bytes still compare
					// equal.
					ABinary = XMLSec.ToCryptoBinary(Cert.SerialNumber);
					ABinary2 = XMLSec.ToCryptoBinary(IssuerSerial.SerialNumber);
					if (Utils.CompareContent(ABinary, ABinary2))
						result = true;
					Utils.ReleaseArray(ref ABinary);
					Utils.ReleaseArray(ref ABinary2);
				}
			}

			return result;
		}
		
		/// <summary>
		/// Contains a hash of the certificate.
		/// </summary>
		public TElXMLDigestAlgAndValue CertDigest
		{
			get
			{
				return FCertDigest;
			}
		}
		
		/// <summary>
		/// Contains RFC 2253-encoded certificate issuer name and serial number.
		/// </summary>
		public TElXMLIssuerSerial IssuerSerial
		{
			get
			{
				return FIssuerSerial;
			}
		}
		
		/// <summary>
		/// Contains URI of the certificate.
		/// </summary>
		public String URI
		{
			get
			{
				return FURI;
			}
			set
			{
				SetURI(value);
			}
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass: TElXMLAdESElement.MetaClass
		{
			// Instance of the meta-class
			internal readonly static MetaClass fInstance;

			public MetaClass() : base()
			{

			}	
			
			public new static MetaClass Instance {get { return fInstance; }}
			public override Type ActualType {get { return typeof(TElXMLCertID); }}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public new Object @new(Int16 AVersion)
			{		
				return new TElXMLCertID(AVersion);
			}
			
			public new Object @new(Int16 AVersion, String AName)
			{		
				return new TElXMLCertID(AVersion, AName);
			}

			public override Object @new(Int16 AVersion, String AName, bool SupportedV141)
			{		
				return new TElXMLCertID(AVersion, AName, SupportedV141);
			}
		}
	}

	/// <summary>
	/// Implements the CertIDList type.
	/// </summary>
	public class TElXMLCertIDList : TSBDisposableBase
	{
		/// <summary>
		/// Protected fields
		/// </summary>
		protected ArrayList FCertIDs;

		#region Utility functions
		/// <summary>
		/// Returns the index of the first matching identifier, or -1 for a null certificate or when
		/// nothing matches.
		/// </summary>
		protected int HasCertificate(SBX509.TElX509Certificate ACertificate, bool LiberalMode) 
		{
			int index, result = -1;

			if (ACertificate == null) return result;
	
			for (index = 0; index <= FCertIDs.Count - 1; index++)
				if ((FCertIDs[index] as TElXMLCertID).IsMatch(ACertificate, LiberalMode))
				{
					result = index;
					break;
				}

			return result;
		}
		#endregion

		/// <summary>
		/// Returns the index of the certificate identifier that matches the specified certificate, or -1 if there is none.
		/// </summary>
		/// <param name="ACertificate">The certificate to look for.</param>
		/// <returns>Index of the matching certificate identifier or -1.</returns>
		public int HasCertificate(SBX509.TElX509Certificate ACertificate)
		{
			return HasCertificate(ACertificate, false);
		}
		
		#region Property functions
		protected int GetCount() { return FCertIDs.Count; }
		
		protected TElXMLCertID GetCertID(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return (TElXMLCertID)FCertIDs[Index];
			throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
		}
		#endregion
	
		/// <summary>
		/// Constructor
		/// </summary>
		public TElXMLCertIDList() 
		{
			FCertIDs = new ArrayList();
		}


		/// <summary>
		/// Destroys an instance of the 
		/// <see cref="TElXMLCertIDList">TElXMLCertIDList</see> 
		/// class.
		/// </summary>
		public override void Destroy()
		{
			// Clear frees the owned identifiers before the list itself is released.
			Clear();

			object IObj = FCertIDs;
			Utils.FreeAndNil(ref IObj);
			FCertIDs = (ArrayList)IObj;

			base.Destroy();
		}

		/// <summary>
		/// Adds a new certificate identifier to the list from the specified certificate.
		/// The method calculates the certificate's digest according to the method specified in XAdES and XMLDSIG, using SHA-1 algorithm.
		/// </summary>
		/// <param name="ACertificate">Certificate to add.</param>
		/// <param name="AXAdESVersion">Specifies the version of XAdES to be used for the identifier format.</param>
		/// <returns>Returns index of the new certificate identifier in the list.</returns>
		public int AddCertificate(TElX509Certificate ACertificate, short AXAdESVersion) 
		{
			int result;
			TElXMLCertID TempCertID;
			if (ACertificate == null)
			{
				result = -1;
				return result;
			}

			TempCertID = new TElXMLCertID(AXAdESVersion);
			// This overload always uses SHA-1 and a binary (non-hex) serial number.
			TempCertID.CertDigest.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
			TempCertID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1());
			TempCertID.IssuerSerial.SerialNumber = ACertificate.SerialNumber;
			TempCertID.IssuerSerial.HexSerialNumber = false;
			TempCertID.IssuerSerial.IssuerRDN.Assign(ACertificate.IssuerRDN);
			return FCertIDs.Add(TempCertID);
		}		
		
		/// <summary>
		/// Adds a new certificate identifier to the list from the specified certificate.
		/// The method calculates the certificate's digest using the specified message digest algorithm.
		/// </summary>
		/// <param name="ACertificate">Certificate to add.</param>
		/// <param name="DigestMethod">Message digest algorithm to use, as a numerical constant (such as MD5: 0, SHA1: 1).</param>
		/// <param name="AXAdESVersion">Specifies the version of XAdES to be used for the identifier format.</param>
		/// <returns>Returns index of the new certificate identifier in the list.</returns>
		public int AddCertificate(TElX509Certificate ACertificate, short DigestMethod, short AXAdESVersion) { return AddCertificate(ACertificate, DigestMethod, false, AXAdESVersion); }
		
		/// <summary>
		/// Adds a new certificate identifier to the list from the specified certificate.
		/// The method calculates the certificate's digest using the specified message digest algorithm.
		/// </summary>
		/// <param name="ACertificate">Certificate to add.</param>
		/// <param name="DigestMethod">Message digest algorithm to use, as a numerical constant (such as MD5: 0, SHA1: 1).</param>
		/// <param name="HexSerialNumber">Specifies whether the certificate serial number is hex-encoded, or binary.</param>
		/// <param name="AXAdESVersion">Specifies the version of XAdES to be used for the identifier format.</param>
		/// <returns>Returns index of the new certificate identifier in the list.</returns>
		public int AddCertificate(TElX509Certificate ACertificate, short DigestMethod, bool HexSerialNumber, short AXAdESVersion)
		{
			int result;
			TElXMLCertID TempCertID;
			SBHashFunction.TElHashFunction ADigest;
			if (ACertificate == null)
			{
				result = -1;
				return result;
			}

			TempCertID = new TElXMLCertID(AXAdESVersion);
			try
			{
				// Numeric codes 1 and 0 use the certificate's cached SHA-1 and MD5 hashes; other
				// codes hash the whole certificate binary.
				TempCertID.CertDigest.DigestMethod = XMLSec.DigestMethodToURI(DigestMethod);
				if (DigestMethod == 1)
					TempCertID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1());
				else if (DigestMethod == 0)
					TempCertID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary128(ACertificate.GetHashMD5());
				else
				{
					ADigest = new SBHashFunction.TElHashFunction(XMLSec.DigestMethodToHashAlgorithm(DigestMethod), (SBCryptoProv.TElCustomCryptoProvider)null);
					try
					{
						ADigest.Update(ACertificate.CertificateBinary, 0, ACertificate.CertificateSize);
						TempCertID.CertDigest.DigestValue = ADigest.Finish();
					}
					finally
					{
						object IObj = ADigest;
						Utils.FreeAndNil(ref IObj);
						ADigest = (SBHashFunction.TElHashFunction)IObj;
					}
				}

				TempCertID.IssuerSerial.SerialNumber = ACertificate.SerialNumber;
				TempCertID.IssuerSerial.HexSerialNumber = HexSerialNumber;
				TempCertID.IssuerSerial.IssuerRDN.Assign(ACertificate.IssuerRDN);
			} 
			catch (Exception)
			{
				object IObj;

				IObj = TempCertID;
				Utils.FreeAndNil(ref IObj);
				TempCertID = (TElXMLCertID)IObj;

				throw;
			}
			// The list owns the identifier from here on; Delete and Clear free it.
			return FCertIDs.Add(TempCertID);
		}		
		
		/// <summary>
		/// Adds a new certificate identifier to the list from the specified certificate.
		/// </summary>
		/// <param name="ACertID">A new certificate identifier.</param>
		/// <returns>Returns index of the new certificate identifier in the list or -1 on error (e.g., empty identifier).</returns>
		public int Add(TElXMLCertID ACertID)
		{
			int result;
			// A null identifier is not added and gives -1; a non-null one becomes owned by the
			// list.
			if (ACertID != null) result = FCertIDs.Add(ACertID); else result = -1;
		
			return result;
		}
		
		/// <summary>
		/// Inserts new certificate identifier at the given position in the list.
		/// </summary>
		/// <param name="Index">Insertion point.</param>
		/// <param name="ACertID">Certificate identifier to insert.</param>
		public void Insert(int Index, TElXMLCertID ACertID)
		{
			// Unlike Add, null is not checked here and the index is not range-checked beyond
			// ArrayList's own bounds check.
			FCertIDs.Insert(Index, ACertID);
		}
		
		/// <summary>
		/// Deletes certificate identifier at the given position.
		/// </summary>
		/// <param name="Index">The position of the identifier to delete.</param>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
			{
				((TElXMLCertID)FCertIDs[Index]).Free();
				FCertIDs.RemoveAt(Index);
			}
			else
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
		}
		
		/// <summary>
		/// Clears the certificate identifiers list.
		/// </summary>
		public void Clear()
		{
			int index;

			// Every item is freed before the list is emptied, because the list owns its
			// identifiers.
			for (index = 0; index <= FCertIDs.Count - 1; index++)
			{
				((TElXMLCertID)FCertIDs[index]).Free();
				FCertIDs[index] = null;
			}
			FCertIDs.Clear();
		}
		
		/// <summary>
		/// Total count of certificate identifiers in the list.
		/// </summary>
		public int Count 
		{
			get
			{
				return GetCount();
			}
		}
		
		/// <summary>
		/// Provides indexed access to the list's items.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElXMLCertID this[int Index] 
		{
			get
			{
				return GetCertID(Index);
			}
		}
	}

	/// <summary>
	/// Implements the CertIDV2 type.
	/// </summary>
	public class TElXMLCertIDV2 : TElXMLAdESElement
	{
		/// <summary>
		/// Protected fields
		/// </summary>
		protected TElXMLDigestAlgAndValue FCertDigest;
		protected byte[] FIssuerSerialV2;
		protected String FURI;

	
		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		public TElXMLCertIDV2(Int16 AVersion) : this(AVersion, "Cert", false)
		{
		}

		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		/// <param name="AName"></param>
		public TElXMLCertIDV2(Int16 AVersion, String AName) : this(AVersion, AName, false)
		{
		}

		/// <summary>
		/// The component constructor
		/// </summary>
		/// <param name="AVersion"></param>
		/// <param name="AName"></param>
		/// <param name="SupportedV141"></param>
		public TElXMLCertIDV2(Int16 AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FCertDigest = new TElXMLDigestAlgAndValue(AVersion, "CertDigest");
			Utils.SetLength(ref FIssuerSerialV2, 0);
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}


		/// <summary>
		/// Destroys an instance of 
		/// <see cref="TElXMLCertIDV2">TElXMLCertIDV2</see> class.
		/// </summary>
		public override void Destroy()
		{		
			Utils.ReleaseArray(ref FIssuerSerialV2);
			object IObj = FCertDigest;
			Utils.FreeAndNil(ref IObj);
			FCertDigest = (TElXMLDigestAlgAndValue)IObj;
			Utils.ReleaseString(ref FURI);
			base.Destroy();
		}

		/// <summary>
		/// Clears the properties.
		/// </summary>
		public override void Clear() 
		{
			base.Clear();
			FCertDigest.Clear();
			Utils.SetLength(ref FIssuerSerialV2, 0);

			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Determines whether the XML element has meaningful content.
		/// </summary>
		/// <returns>If the element has content, then False; otherwise, - True.</returns>
		public override bool IsEmpty()
		{
			return ((FCertDigest.IsEmpty() && ((FIssuerSerialV2 == null) || (FIssuerSerialV2.Length == 0))));
		}
		
		/// <summary>
		/// Saves the element to an XML DOM element.
		/// </summary>
		/// <param name="Document">The XML document that will be the owner of the created element.</param>
		/// <param name="Formatter">The XML formatter.</param>
		/// <returns>The XML DOM element.</returns>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null) throw new EElXMLAdESError(725002, "No XML document available.");
   
			String TempStr;
			TElXMLDOMElement TempElement;
			TElXMLDOMElement TempElement2 = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = TempElement2;

			// Unlike TElXMLCertID, the URI is written for any version when it is not empty.
			if ((FURI != null) && (FURI.Length > 0))
			{		
				TempElement2.set_AttribStrings("URI", FURI);
			}

			if (Formatter != null)			
				Formatter.AppendElement(TempElement2, FCertDigest, Document);			
			else 			
				TempElement2.AppendChild(FCertDigest.SaveToXML(Document));

			// IssuerSerialV2 is optional; it is written only when it holds bytes.
			if ((FIssuerSerialV2 != null) && (FIssuerSerialV2.Length > 0))
			{		
				TempElement = Document.CreateElementNS(FNamespaceURI, "IssuerSerialV2");
				TempStr = XMLUtils.ConvertToBase64String(FIssuerSerialV2);
				if (Formatter != null) Formatter.AppendElementWithText(TempElement2, TempElement, TempStr); 
				else 
				{
					XMLUtils.AddTextToXMLElement(TempStr, TempElement);
					TempElement2.AppendChild(TempElement);
				}
				
			}

			return TempElement2;
		}

		/// <summary>
		/// Loads the element from an XML DOM element.
		/// </summary>
		/// <param name="Element">The XML DOM element.</param>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null) throw new EElXMLAdESError(725003, "No XML element available.");
			if (!((Element) is TElXMLDOMElement) || (StrUtils.StringToLowerInvariant(Element.LocalName) != StrUtils.StringToLowerInvariant(FName)) || (Element.NamespaceURI != FNamespaceURI)) throw new EElXMLAdESError(725009, "Invalid XML element.");
	
			FXMLElement = Element;
			FURI = Element.get_AttribStrings("URI");

			TElXMLDOMElement TempElement = XMLSec.FindChildElementXAdES(Element, "CertDigest", FNamespaceURI);
			if (TempElement != null)
				FCertDigest.LoadFromXML(TempElement);

			TempElement = XMLSec.FindChildElementXAdES(Element, "IssuerSerialV2", FNamespaceURI);
			if (TempElement != null)
				FIssuerSerialV2 = XMLUtils.ConvertFromBase64String(XMLUtils.GetStrictTextFromXMLElement(TempElement));
		}
		
		/// <summary>
		/// Tests whether this certificate identifier identifies the supplied certificate.
		/// The property to match is CertDigest.
		/// </summary>
		/// <param name="Cert"></param>
		/// <returns></returns>
		public bool IsMatch(TElX509Certificate Cert)
		{
			SBHashFunction.TElHashFunction ADigest;
			byte[] ABinary;				
			bool result = false;

			// First, match digest
			if (Cert == null) return result;

			if (CertDigest.DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
			{
				ABinary = SBUtils.__Global.DigestToBinary160(Cert.GetHashSHA1());
				if (!Utils.CompareMem(CertDigest.DigestValue, ABinary))
				{
					Utils.ReleaseArray(ref ABinary);
					return result;
				}
				Utils.ReleaseArray(ref ABinary);
			}
			else if (CertDigest.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
			{
				ABinary = SBUtils.__Global.DigestToBinary128(Cert.GetHashMD5());
				if (!Utils.CompareMem(CertDigest.DigestValue, ABinary))
				{
					Utils.ReleaseArray(ref ABinary);
					return result;
				}
				Utils.ReleaseArray(ref ABinary);
			}
			else
			{
				try
				{
					// The URI is mapped to a numeric digest method and then to a hash algorithm;
					// an unsupported URI fails here and is caught below.
					ADigest = new SBHashFunction.TElHashFunction(XMLSec.DigestMethodToHashAlgorithm(XMLSec.URIToDigestMethod(CertDigest.DigestMethod)), (SBCryptoProv.TElCustomCryptoProvider)null);
					try
					{
						ADigest.Update(Cert.CertificateBinary, 0, Cert.CertificateSize);
						ABinary = ADigest.Finish();
						if (!Utils.CompareMem(CertDigest.DigestValue, ABinary))
						{
							Utils.ReleaseArray(ref ABinary);
							return result;
						}
						Utils.ReleaseArray(ref ABinary);
					}
					finally
					{
						object IObj = ADigest;
						Utils.FreeAndNil(ref IObj);
						ADigest = (SBHashFunction.TElHashFunction)IObj;
					}
				}
				catch (Exception E)
				{
				    if (Utils.DefaultExceptionHandler(E)) throw;
					return result;
				}
			}

			// Only the digest is checked here; IssuerSerialV2 and URI take no part in the match.
			result = true;
			return result;
		}
		
		/// <summary>
		/// Contains a hash of the certificate.
		/// </summary>
		public TElXMLDigestAlgAndValue CertDigest
		{
			get
			{
				return FCertDigest;
			}
		}
		
		/// <summary>
		/// Contains DER-encoded certificate issuer name and serial number.
		/// </summary>
		public byte[] IssuerSerialV2
		{
			get
			{
				return FIssuerSerialV2;
			}
			set
			{
				// The array is stored without copying, unlike DigestValue, so later changes by the
				// caller show through.
				FIssuerSerialV2 = value;
			}
		}
		
		/// <summary>
		/// Contains URI of the certificate.
		/// </summary>
		public String URI
		{
			get
			{
				return FURI;
			}
			set
			{
				FURI = value;
			}
		}


		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass: TElXMLAdESElement.MetaClass
		{
			// Instance of the meta-class
			internal readonly static MetaClass fInstance;

			public MetaClass() : base()
			{

			}	
			
			public new static MetaClass Instance {get { return fInstance; }}
			public override Type ActualType {get { return typeof(TElXMLCertIDV2); }}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public new Object @new(Int16 AVersion)
			{		
				return new TElXMLCertIDV2(AVersion);
			}
			
			public new Object @new(Int16 AVersion, String AName)
			{		
				return new TElXMLCertIDV2(AVersion, AName);
			}

			public override Object @new(Int16 AVersion, String AName, bool SupportedV141)
			{		
				return new TElXMLCertIDV2(AVersion, AName, SupportedV141);
			}
		}
	}

	#endregion

}
