/*
 * Carries the X509Data part of a signature's key info: issuer-serial pairs, subject names, subject
 * key identifiers, certificates and one CRL. LoadFromXML parses those children into the lists and
 * sets one bit of FIncludeDataParams for each kind it finds; SaveToXML writes only the kinds whose
 * bit is set, in a fixed order. Update rebuilds the lists from the certificate or the certificate
 * storage. When a storage is present, it takes precedence over the single certificate in both
 * Update and SaveToXML. OwnResources decides whether Destroy frees the certificate and the
 * storage.
 */
using System;
using SBConstants;
using SBUtils;
using SBCustomCertStorage;
using SBX509;
using SBRDN;
using SBStrUtils;
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;
using SBCryptoProv;

namespace SBXMLSec
{
	public class TElXMLKeyInfoX509Data : TElXMLKeyInfoAsymmetricData
	{
		
		private const String XMLDSigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		
		/// <summary>
		/// Bit flags combined in FIncludeDataParams; each bit enables one kind of X509Data child.
		/// </summary>
		private const short XDI_ISSUER_SERIAL = 1;
		
		private const short XDI_SKI = 2;
		
		private const short XDI_SUBJECT_RDN = 4;
		
		private const short XDI_CERTIFICATE = 8;
		
		private const short XDI_CRL = 16;
		
		private const short FormatPlainText = 0;
		
		private const short FormatBase64Text = 1;
		
		/// <summary>
		/// Tested as a bit against a certificate's Extensions.Included to tell whether it carries a
		/// subject key identifier.
		/// </summary>
		private const int SubjectKeyIdentifierExtension = 2;
		
		protected internal TElX509Certificate FCertificate;
		
		protected internal TElCustomCertStorage FCertStorage;
		
		protected internal short FIncludeDataParams;
		
		protected internal Boolean FIncludeKeyValue;
		
		/// <summary>
		/// Holds TElXMLIssuerSerial objects owned by this instance; ClearIssuerSerials frees each
		/// one.
		/// </summary>
		protected internal ArrayList FIssuerSerials;
		
		protected internal ArrayList FSubjectRDNs;
		
		protected internal TElByteArrayList FSKIs;
		
		protected internal byte[] FCRLData;
		
		protected internal TElXMLKeyInfoData FGeneratedKeyValue;
		
		protected internal Boolean FHexSerialNumber;
		
		protected internal void ClearIssuerSerials()
		{
			int i;
			// Each entry is freed and its slot set to null before the list is emptied, so no slot
			// points at a freed object.
			for (i = 0; i < FIssuerSerials.Count; i++)
			{
				(FIssuerSerials[i] as TElXMLIssuerSerial).Free();
				FIssuerSerials[i] = null;
			}
			FIssuerSerials.Clear();
		}
		
		protected internal void ClearSubjectRDNs()
		{
			int i;
			for (i = 0; i < FSubjectRDNs.Count; i++)
			{
				(FSubjectRDNs[i] as TElRelativeDistinguishedName).Free();
				FSubjectRDNs[i] = null;
			}
			FSubjectRDNs.Clear();
		}
		
		/// <summary>
		/// Empties the lists and the CRL; the certificate, the storage and FIncludeDataParams are
		/// left as they are.
		/// </summary>
		protected internal void Clear()
		{
			ClearIssuerSerials();
			ClearSubjectRDNs();
			FSKIs.Clear();
			SBUtils.__Global.SetLength(ref FCRLData, 0);
			FGeneratedKeyValue = null;
		}
		
		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			TElXMLDOMNode Node;
			byte[] Data = null;
			TElX509Certificate Cert;
			object __tmpvar__;
			TElXMLIssuerSerial AIssuerSerial;
			TElRelativeDistinguishedName ASubjectRDN;
			// Clearing first means a failed load leaves the lists empty or partly filled, never
			// mixed with older contents.
			Clear();
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "X509Data" || Element.NamespaceURI != XMLDSigNamespace && Element.Prefix != "ds")
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			// Resets the flags so that after a load they name exactly the kinds found; for
			// example, one certificate and one subject name give 8 | 4 = 12.
			FIncludeDataParams = 0;
			try
			{
				Node = Element.FirstChild;
				while (Node != null)
				{
					// Node type 1 is an element in DOM numbering, so text and comment nodes are
					// skipped. Elements outside the signature namespace with another prefix, and
					// unknown local names, are skipped too.
					if (Node.NodeType == 1 && (Node.NamespaceURI == XMLDSigNamespace || Node.Prefix == "ds"))
					{
						if (Node.LocalName == "X509IssuerSerial")
						{
							AIssuerSerial = new TElXMLIssuerSerial();
							AIssuerSerial.LoadFromXML(Node as TElXMLDOMElement);
							// A pair with neither an issuer RDN nor a serial is freed and not
							// counted, so it sets no flag.
							if (AIssuerSerial.IssuerRDN.Count > 0 || (AIssuerSerial.SerialNumber != null && AIssuerSerial.SerialNumber.Length > 0))
							{
								FIssuerSerials.Add(AIssuerSerial);
								FIncludeDataParams |= XDI_ISSUER_SERIAL;
							}
							else
							{
								__tmpvar__ = AIssuerSerial;
								SBUtils.__Global.FreeAndNil(ref __tmpvar__);
								AIssuerSerial = (TElXMLIssuerSerial)__tmpvar__;
							}
						}
						else
						{
							if (Node.LocalName == "X509SubjectName")
							{
								ASubjectRDN = new TElRelativeDistinguishedName();
								SBXMLSec.__Global.ExtractRDN(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node as TElXMLDOMElement), ASubjectRDN);
								if (ASubjectRDN.Count > 0)
								{
									FSubjectRDNs.Add(ASubjectRDN);
									FIncludeDataParams |= XDI_SUBJECT_RDN;
								}
								else
								{
									__tmpvar__ = ASubjectRDN;
									SBUtils.__Global.FreeAndNil(ref __tmpvar__);
									ASubjectRDN = (TElRelativeDistinguishedName)__tmpvar__;
								}
							}
							else
							{
								if (Node.LocalName == "X509SKI")
								{
									Data = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node as TElXMLDOMElement));
									// An identifier that decodes to no bytes is dropped and sets
									// no flag.
									if (Data != null && Data.Length > 0)
									{
										FSKIs.Add(Data);
										FIncludeDataParams |= XDI_SKI;
									}
								}
								else
								{
									if (Node.LocalName == "X509Certificate")
									{
										Data = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node as TElXMLDOMElement));
										if (Data != null && Data.Length > 0)
										{
											Cert = new TElX509Certificate(null);
											Cert.CryptoProviderManager = FCryptoProviderManager;
											try
											{
												// A certificate that fails to parse is freed and the
												// exception is rethrown, which ends the whole load;
												// items already added stay in the lists.
												Cert.LoadFromBuffer(Data, 0, Data.Length);
												FIncludeDataParams |= XDI_CERTIFICATE;
											}
											catch (Exception)
											{
												__tmpvar__ = Cert;
												SBUtils.__Global.FreeAndNil(ref __tmpvar__);
												Cert = (TElX509Certificate)__tmpvar__;
												throw;
											}
											// Certificates created here are owned by this object,
											// so Destroy will free the certificate and the store.
											// A certificate or store the caller set without
											// ownership is dropped first, not freed or filled.
											if (!FOwnResources)
											{
												FCertificate = null;
												FCertStorage = null;
											}
											FOwnResources = true;
											// While no storage exists, the first certificate goes
											// to FCertificate. On the second, a memory storage is
											// created, the first certificate is added and freed,
											// then the new one is added and freed. After three
											// certificates, each has been passed to the storage's
											// Add and FCertificate is null.
											if (FCertificate != null)
											{
												if (FCertStorage == null)
												{
													FCertStorage = new TElMemoryCertStorage(null);
													FCertStorage.CryptoProviderManager = FCryptoProviderManager;
												}
												FCertStorage.Add(FCertificate, true);
												__tmpvar__ = FCertificate;
												SBUtils.__Global.FreeAndNil(ref __tmpvar__);
												FCertificate = (TElX509Certificate)__tmpvar__;
												FCertStorage.Add(Cert, true);
												__tmpvar__ = Cert;
												SBUtils.__Global.FreeAndNil(ref __tmpvar__);
												Cert = (TElX509Certificate)__tmpvar__;
											}
											else
											{
												if (FCertStorage == null)
												{
													FCertificate = Cert;
												}
												else
												{
													// Once a storage exists, each further certificate
													// goes straight into it and the local object is
													// freed.
													FCertStorage.Add(Cert, true);
													__tmpvar__ = Cert;
													SBUtils.__Global.FreeAndNil(ref __tmpvar__);
													Cert = (TElX509Certificate)__tmpvar__;
												}
											}
										}
									}
									else
									{
										if (Node.LocalName == "X509CRL")
										{
											// The CRL is kept and flagged even when it decodes to
											// nothing, and a later X509CRL replaces an earlier
											// one, so only the last is kept.
											FCRLData = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node as TElXMLDOMElement));
											FIncludeDataParams |= XDI_CRL;
										}
									}
								}
							}
						}
					}
					Node = Node.NextSibling;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Data);
			}
		}
		
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			TElXMLDOMElement Element;
			int I;
			byte[] Data = null;
			String B64 = null;
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			// The X509Data element is returned without being attached; the caller places it in the
			// document.
			TElXMLDOMNode X509Data = Document.CreateElementNS(XMLDSigNamespace, "X509Data");
			try
			{
				// Children are written grouped by kind in this order, whatever order they had when
				// loaded.
				if ((XDI_ISSUER_SERIAL & IncludeDataParams) > 0)
				{
					I = 0;
					// Each pair is given this object's HexSerialNumber before it is written, which
					// overrides any value set on the pair itself.
					while (I < FIssuerSerials.Count)
					{
						(FIssuerSerials[I] as TElXMLIssuerSerial).HexSerialNumber = HexSerialNumber;
						if (Formatter != null)
						{
							Formatter.AppendElement(X509Data as TElXMLDOMElement, FIssuerSerials[I] as TElXMLIssuerSerial, Document);
						}
						else
						{
							Element = (FIssuerSerials[I] as TElXMLIssuerSerial).SaveToXML(Document);
							X509Data.AppendChild(Element);
						}
						I++;
					}
				}
				if ((XDI_SUBJECT_RDN & IncludeDataParams) > 0)
				{
					I = 0;
					while (I < FSubjectRDNs.Count)
					{
						Element = Document.CreateElementNS(XMLDSigNamespace, "X509SubjectName");
						// B64 is reused here for the plain subject name text; the finally block
						// releases the string either way.
						B64 = SBXMLSec.__Global.FormatRDN(FSubjectRDNs[I] as TElRelativeDistinguishedName);
						if (Formatter != null)
						{
							Formatter.AppendElementWithText(X509Data as TElXMLDOMElement, Element, B64, FormatPlainText);
						}
						else
						{
							SBXMLUtils.__Global.AddTextToXMLElement(B64, Element);
							X509Data.AppendChild(Element);
						}
						I++;
					}
				}
				if ((XDI_SKI & IncludeDataParams) > 0)
				{
					I = 0;
					while (I < FSKIs.Count)
					{
						Element = Document.CreateElementNS(XMLDSigNamespace, "X509SKI");
						B64 = SBXMLUtils.__Global.ConvertToBase64String(FSKIs[I]);
						if (Formatter != null)
						{
							Formatter.AppendElementWithText(X509Data as TElXMLDOMElement, Element, B64, FormatBase64Text);
						}
						else
						{
							SBXMLUtils.__Global.AddTextToXMLElement(B64, Element);
							X509Data.AppendChild(Element);
						}
						I++;
					}
				}
				if ((XDI_CERTIFICATE & IncludeDataParams) > 0)
				{
					// When a storage is present, all its certificates are written and FCertificate
					// is not written separately.
					if (FCertStorage != null)
					{
						I = 0;
						while (I < FCertStorage.Count)
						{
							Element = Document.CreateElementNS(XMLDSigNamespace, "X509Certificate");
							// The encoded certificate is copied into Data, sized from
							// CertificateSize, before the Base64 conversion.
							SBUtils.__Global.SetLength(ref Data, FCertStorage.get_Certificates(I).CertificateSize);
							SBUtils.__Global.SBMove(FCertStorage.get_Certificates(I).CertificateBinary, 0, Data, 0, FCertStorage.get_Certificates(I).CertificateSize);
							B64 = SBXMLUtils.__Global.ConvertToBase64String(Data);
							if (Formatter != null)
							{
								Formatter.AppendElementWithText(X509Data as TElXMLDOMElement, Element, B64, FormatBase64Text);
							}
							else
							{
								SBXMLUtils.__Global.AddTextToXMLElement(B64, Element);
								X509Data.AppendChild(Element);
							}
							I++;
						}
					}
					else
					{
						if (FCertificate != null)
						{
							Element = Document.CreateElementNS(XMLDSigNamespace, "X509Certificate");
							SBUtils.__Global.SetLength(ref Data, Certificate.CertificateSize);
							SBUtils.__Global.SBMove(Certificate.CertificateBinary, 0, Data, 0, Certificate.CertificateSize);
							B64 = SBXMLUtils.__Global.ConvertToBase64String(Data);
							if (Formatter != null)
							{
								Formatter.AppendElementWithText(X509Data as TElXMLDOMElement, Element, B64, FormatBase64Text);
							}
							else
							{
								SBXMLUtils.__Global.AddTextToXMLElement(B64, Element);
								X509Data.AppendChild(Element);
							}
						}
					}
				}
				if ((XDI_CRL & IncludeDataParams) > 0)
				{
					// With the CRL bit set but no CRL bytes held, nothing is written.
					if (CRLData != null && CRLData.Length > 0)
					{
						Element = Document.CreateElementNS(XMLDSigNamespace, "X509CRL");
						B64 = SBXMLUtils.__Global.ConvertToBase64String(FCRLData);
						if (Formatter != null)
						{
							Formatter.AppendElementWithText(X509Data as TElXMLDOMElement, Element, B64, FormatBase64Text);
						}
						else
						{
							SBXMLUtils.__Global.AddTextToXMLElement(B64, Element);
							X509Data.AppendChild(Element);
						}
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Data);
				SBUtils.__Global.ReleaseString(ref B64);
			}
			return X509Data;
		}
		
		protected internal int GetIssuerSerialCount()
		{
			return FIssuerSerials.Count;
		}
		
		protected internal int GetSubjectRDNCount()
		{
			return FSubjectRDNs.Count;
		}
		
		protected internal int GetSKICount()
		{
			return FSKIs.Count;
		}
		
		/// <summary>
		/// Returns the RDN object inside the stored pair, not a copy, so changes to it alter what
		/// SaveToXML writes.
		/// </summary>
		public TElRelativeDistinguishedName GetIssuerRDNs(int Index)
		{
			TElRelativeDistinguishedName AResult;
			if (Index >= 0 && Index < IssuerSerialCount)
			{
				AResult = (FIssuerSerials[Index] as TElXMLIssuerSerial).IssuerRDN;
				return AResult;
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
		}
		
		/// <summary>
		/// Returns the stored serial array itself. An index outside 0 to IssuerSerialCount - 1
		/// raises error 724995, as in the other index getters.
		/// </summary>
		public byte[] GetSerialNumbers(int Index)
		{
			byte[] AResult;
			if (Index >= 0 && Index < IssuerSerialCount)
			{
				AResult = (FIssuerSerials[Index] as TElXMLIssuerSerial).SerialNumber;
				return AResult;
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
		}
		
		public TElRelativeDistinguishedName GetSubjectRDNs(int Index)
		{
			TElRelativeDistinguishedName AResult;
			if (Index >= 0 && Index < SubjectRDNCount)
			{
				AResult = FSubjectRDNs[Index] as TElRelativeDistinguishedName;
				return AResult;
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
		}
		
		public byte[] GetSKIs(int Index)
		{
			byte[] AResult;
			if (Index >= 0 && Index < SKICount)
			{
				AResult = FSKIs[Index];
				return AResult;
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
		}
		
		public TElXMLKeyInfoX509Data(Boolean OwnResources)
			: base(OwnResources)
		{
			// By default, issuer serials, subject names and certificates are enabled, 1 | 4 | 8 =
			// 13; SKIs and the CRL are written only after their bits are added.
			FIncludeDataParams = XDI_ISSUER_SERIAL | XDI_SUBJECT_RDN | XDI_CERTIFICATE;
			FIncludeKeyValue = true;
			FIssuerSerials = new ArrayList();
			FSubjectRDNs = new ArrayList();
			FSKIs = new TElByteArrayList();
			SBUtils.__Global.SetLength(ref FCRLData, 0);
			FHexSerialNumber = false;
			FCertificate = null;
			FCertStorage = null;
			FGeneratedKeyValue = null;
		}
		
		public TElXMLKeyInfoX509Data(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			: base(AOwnResources, Manager, Prov)
		{
			FIncludeDataParams = XDI_ISSUER_SERIAL | XDI_SUBJECT_RDN | XDI_CERTIFICATE;
			FIncludeKeyValue = true;
			FIssuerSerials = new ArrayList();
			FSubjectRDNs = new ArrayList();
			FSKIs = new TElByteArrayList();
			SBUtils.__Global.SetLength(ref FCRLData, 0);
			FHexSerialNumber = false;
			FCertificate = null;
			FCertStorage = null;
			FGeneratedKeyValue = null;
		}
		
		/// <summary>
		/// The certificate and storage are freed only when OwnResources is set; otherwise they are
		/// just dropped. The owned lists are always freed.
		/// </summary>
		public override void Destroy()
		{
			object __tmpvar__;
			if (OwnResources)
			{
				__tmpvar__ = FCertificate;
				SBUtils.__Global.FreeAndNil(ref __tmpvar__);
				FCertificate = (TElX509Certificate)__tmpvar__;
				__tmpvar__ = FCertStorage;
				SBUtils.__Global.FreeAndNil(ref __tmpvar__);
				FCertStorage = (TElCustomCertStorage)__tmpvar__;
			}
			else
			{
				FCertificate = null;
				FCertStorage = null;
			}
			ClearIssuerSerials();
			__tmpvar__ = FIssuerSerials;
			SBUtils.__Global.FreeAndNil(ref __tmpvar__);
			FIssuerSerials = (ArrayList)__tmpvar__;
			ClearSubjectRDNs();
			__tmpvar__ = FSubjectRDNs;
			SBUtils.__Global.FreeAndNil(ref __tmpvar__);
			FSubjectRDNs = (ArrayList)__tmpvar__;
			__tmpvar__ = FSKIs;
			SBUtils.__Global.FreeAndNil(ref __tmpvar__);
			FSKIs = (TElByteArrayList)__tmpvar__;
			SBUtils.__Global.ReleaseArray(ref FCRLData);
			FGeneratedKeyValue = null;
			base.Destroy();
		}
		
		/// <summary>
		/// Rebuilds issuer serials, subject names and SKIs from the storage or, without one, from
		/// the single certificate. Clear runs first, so CRL data and anything loaded from XML are
		/// discarded. IncludeDataParams is not changed, so SKIs collected here are written only if
		/// bit 2 is set.
		/// </summary>
		public void Update()
		{
			TElXMLIssuerSerial AST;
			TElRelativeDistinguishedName ASR;
			Clear();
			if (FCertStorage != null)
			{
				// A certificate set alongside a storage must already be in that storage, or error
				// 725762 is raised; by then the lists have already been cleared.
				if (FCertificate != null && FCertStorage.IndexOf(FCertificate) < 0)
				{
					throw new EElXMLSecurityError(725762, "Signing Certificate not present in the Certificate Storage");
				}
				int I = 0;
				while (I < FCertStorage.Count)
				{
					AST = new TElXMLIssuerSerial();
					AST.IssuerRDN.Assign(FCertStorage.get_Certificates(I).IssuerRDN);
					// Serials are cloned, so each pair keeps its own array apart from the
					// certificate's.
					AST.SerialNumber = SBUtils.__Global.CloneArray(FCertStorage.get_Certificates(I).SerialNumber);
					FIssuerSerials.Add(AST);
					ASR = new TElRelativeDistinguishedName();
					ASR.Assign(FCertStorage.get_Certificates(I).SubjectRDN);
					FSubjectRDNs.Add(ASR);
					// A certificate without the extension bit adds no SKI, so SKICount can be
					// lower than IssuerSerialCount.
					if ((SubjectKeyIdentifierExtension & FCertStorage.get_Certificates(I).Extensions.Included) > 0)
					{
						FSKIs.Add(FCertStorage.get_Certificates(I).Extensions.SubjectKeyIdentifier.KeyIdentifier);
					}
					I++;
				}
			}
			else
			{
				if (FCertificate != null)
				{
					AST = new TElXMLIssuerSerial();
					AST.IssuerRDN.Assign(Certificate.IssuerRDN);
					AST.SerialNumber = SBUtils.__Global.CloneArray(Certificate.SerialNumber);
					FIssuerSerials.Add(AST);
					ASR = new TElRelativeDistinguishedName();
					ASR.Assign(Certificate.SubjectRDN);
					FSubjectRDNs.Add(ASR);
					if ((SubjectKeyIdentifierExtension & FCertificate.Extensions.Included) > 0)
					{
						FSKIs.Add(FCertificate.Extensions.SubjectKeyIdentifier.KeyIdentifier);
					}
				}
			}
		}
		
		/// <summary>
		/// Any value is accepted; SaveToXML looks only at the five XDI bits.
		/// </summary>
		public short IncludeDataParams
		{
			get
			{
				return FIncludeDataParams;
			}
			set
			{
				FIncludeDataParams = value;
			}
		}
		
		public Boolean IncludeKeyValue
		{
			get
			{
				return FIncludeKeyValue;
			}
			set
			{
				FIncludeKeyValue = value;
			}
		}
		
		public TElX509Certificate Certificate
		{
			get
			{
				return FCertificate;
			}
			set
			{
				// Setting the certificate or the storage does not refresh the lists; they change
				// only when Update or LoadFromXML runs.
				FCertificate = value;
			}
		}
		
		public TElCustomCertStorage CertStorage
		{
			get
			{
				return FCertStorage;
			}
			set
			{
				FCertStorage = value;
			}
		}
		
		public Boolean HexSerialNumber
		{
			get
			{
				return FHexSerialNumber;
			}
			set
			{
				FHexSerialNumber = value;
			}
		}
		
		public int IssuerSerialCount
		{
			get
			{
				return GetIssuerSerialCount();
			}
		}
		
		public int SubjectRDNCount
		{
			get
			{
				return GetSubjectRDNCount();
			}
		}
		
		public int SKICount
		{
			get
			{
				return GetSKICount();
			}
		}
		
		/// <summary>
		/// The indexer is published under the name IssuerRDNs and returns the issuer RDN of each
		/// stored pair.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("IssuerRDNs")]
		public TElRelativeDistinguishedName this[int Index]
		{
			get
			{
				return GetIssuerRDNs(Index);
			}
		}
		
		/// <summary>
		/// These special-name accessors expose the other lists by index with the same bounds
		/// checks.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public byte[] get_SerialNumbers(int Index)
		{
			return GetSerialNumbers(Index);
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public TElRelativeDistinguishedName get_SubjectRDNs(int Index)
		{
			return GetSubjectRDNs(Index);
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public byte[] get_SKIs(int Index)
		{
			return GetSKIs(Index);
		}
		
		/// <summary>
		/// Filled only by LoadFromXML; there is no setter.
		/// </summary>
		public byte[] CRLData
		{
			get
			{
				return FCRLData;
			}
		}
		
		public TElXMLKeyInfoData GeneratedKeyValue
		{
			get
			{
				return FGeneratedKeyValue;
			}
		}
		
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		public class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
				: base()
			{}
			public static MetaClass Instance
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
					return typeof(TElXMLKeyInfoX509Data);
				}
			}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override Object @new(Boolean OwnResources)
			{
				return new TElXMLKeyInfoX509Data(OwnResources);
			}
			
			public override Object @new(Boolean AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoX509Data(AOwnResources, Manager, Prov);
			}
		}
	}
}
