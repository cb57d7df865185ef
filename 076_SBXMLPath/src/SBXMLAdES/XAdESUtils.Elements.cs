/*
 * Models several XAdES signature-property elements: certificate identifiers and a list of them,
 * signature-policy notice references, user notices, policy URIs, policy qualifiers and policy
 * identifiers. Each element class follows the same cycle: Clear resets state, LoadFromXML clears
 * and then checks the element's name (case-insensitively) and namespace before filling its fields
 * from named children, and SaveToXML builds a new DOM element and its children. When a formatter
 * is given, children go through its Append methods. Without one, they are appended to the DOM
 * directly. Container elements hand their children to the children's own LoadFromXML and
 * SaveToXML. Each class keeps the DOM element it last read or wrote in FXMLElement.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLSec;
using SBXMLTransform;
using SBX509;

namespace SBXMLAdES
{
	/// <summary>
	/// Identifies one certificate by a digest of the certificate plus its issuer name and serial
	/// number, with an optional URI attribute that only non-version-1 elements carry.
	/// </summary>
	public class TElXMLCertID :
		TElXMLAdESElement
	{
		protected
			TElXMLDigestAlgAndValue FCertDigest;
		protected
			TElXMLIssuerSerial FIssuerSerial;
		protected
			string FURI;

		/// <summary>
		/// Rejects any URI when the element is version 1, so a version-1 CertID keeps an empty URI
		/// whether it was set through this property or loaded.
		/// </summary>
		protected
			void SetURI(string Value)
		{
			if (FVersion == 1)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			FURI = Value;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLCertID.MetaClass.instance; }

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLCertID.MetaClass Instance { get { return TElXMLCertID.MetaClass.instance; } }
			internal static readonly TElXMLCertID.MetaClass instance = new TElXMLCertID.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLCertID); } }

			public override object @new(short AVersion, string AName) { return new TElXMLCertID(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLCertID(AVersion); }
		};

		public TElXMLCertID(short AVersion) :
			this(AVersion, "Cert")
		{
		}

		public TElXMLCertID(short AVersion, string AName) :
			base(AVersion, AName)
		{
			// The child objects are created here, after the base constructor has run, so
			// FNamespaceURI is already set when it is passed to the IssuerSerial child.
			FCertDigest = new TElXMLDigestAlgAndValue(AVersion, "CertDigest");
			FIssuerSerial = new TElXMLIssuerSerial("IssuerSerial", FNamespaceURI, "");
			FURI = "";
		}

		public override void Clear()
		{
			base.Clear();

			FCertDigest.Clear();
			FIssuerSerial.Clear();
			FURI = "";
		}

		/// <summary>
		/// Only the digest and the issuer/serial parts count, so a CertID with just a URI still
		/// reports itself empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return FCertDigest.IsEmpty() && FIssuerSerial.IsEmpty();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing first means a failed name check or a missing child leaves the object reset
			// rather than holding values from an earlier load.
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if ((!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			// Version 1 ignores any URI attribute present in the input. Later versions read it,
			// and an absent attribute yields whatever the DOM indexer returns for a missing
			// attribute.
			if (FVersion == 1)
				FURI = "";
			else
				FURI = Element["URI"];

			// Children are looked up by name, so their order in the input does not matter. A
			// missing CertDigest or IssuerSerial simply stays in its cleared state.
			TElXMLDOMElement _Element = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertDigest", FNamespaceURI);
			if (_Element != null)
				FCertDigest.LoadFromXML(_Element);
			_Element = SBXMLSec.__Global.FindChildElementXAdES(Element, "IssuerSerial", FNamespaceURI);
			if (_Element != null)
				FIssuerSerial.LoadFromXML(_Element);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			// The URI attribute is written only for versions other than 1, and only when it is
			// non-empty. For example, a version-2 CertID with URI "" gets no attribute.
			if (FVersion != 1)
			{
				string _FURI = FURI;
				if (((_FURI == null) ? 0 : _FURI.Length) > 0)
					Element["URI"] = FURI;
			}

			// Both children are always emitted, even when they are empty, and CertDigest always
			// comes before IssuerSerial.
			if (Formatter != null)
			{
				Formatter.AppendElement(Element, FCertDigest, Document);
				Formatter.AppendElement(Element, FIssuerSerial, Document);
			}
			else
			{
				Element.AppendChild(FCertDigest.SaveToXML(Document));
				Element.AppendChild(FIssuerSerial.SaveToXML(Document));
			}

			return Element;
		}

		public TElXMLDigestAlgAndValue CertDigest
		{
			get
			{
				return FCertDigest;
			}
			// Replaces the child object itself. Later Clear, Load and Save calls act on the new
			// object, and the old one is no longer referenced here.
			set
			{
				FCertDigest = value;
			}
		}

		public TElXMLIssuerSerial IssuerSerial
		{
			get
			{
				return FIssuerSerial;
			}
			set
			{
				FIssuerSerial = value;
			}
		}

		public string URI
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
	}

	/// <summary>
	/// Ordered list of CertID entries backed by an ArrayList. Indexes returned by AddCertificate,
	/// Add and HasCertificate are positions in this list and shift after Insert or Delete.
	/// </summary>
	public class TElXMLCertIDList
	{
		protected System.Collections.ArrayList FCertIDs;
		protected int GetCount()
		{
			return FCertIDs.Count;
		}

		/// <summary>
		/// Checks the index against Count. For example, with 3 entries an index of 3 throws "Index
		/// out of bounds (3)." instead of an ArrayList exception.
		/// </summary>
		protected TElXMLCertID GetCertID(int Index)
		{
			if (Index >= 0 && Index < Count)
				return FCertIDs[Index] as TElXMLCertID;
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public TElXMLCertIDList()
		{
			FCertIDs = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Builds a CertID from a certificate using a SHA-1 digest, with the serial number stored
		/// as non-hex, and the issuer RDN copied by Assign. Returns the new entry's index, so the
		/// first add to an empty list returns 0. A null certificate adds nothing and returns -1.
		/// </summary>
		public int AddCertificate(TElX509Certificate ACertificate, short AXAdESVersion)
		{
			if (ACertificate == null)
				return -1;
			TElXMLCertID CertID = new TElXMLCertID(AXAdESVersion);
			CertID.CertDigest.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
			CertID.CertDigest.DigestValue = SBXMLSec.__Global.ToCryptoBinary(SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1()));
			CertID.IssuerSerial.SerialNumber = ACertificate.SerialNumber;
			CertID.IssuerSerial.HexSerialNumber = false;
			CertID.IssuerSerial.IssuerRDN.Assign(ACertificate.IssuerRDN);
			return FCertIDs.Add(CertID);
		}

		/// <summary>
		/// Returns the index of the first entry that matches the certificate, or -1. An entry whose
		/// digest method is SHA-1 or MD5 is skipped when its stored digest differs from the
		/// certificate's digest under that algorithm. Entries with any other method skip the digest
		/// test. Each remaining entry must match on issuer RDN, compared non-strictly, and on
		/// serial number, with both serials normalized through ToCryptoBinary. For example, with
		/// entry 0 holding a mismatching SHA-1 digest and entry 1 matching in full, the result is
		/// 1.
		/// </summary>
		public int HasCertificate(TElX509Certificate ACertificate)
		{
			int result = -1;
			for (int I = 0, _I_ = FCertIDs.Count - 1; I <= _I_; ++I)
			{
				TElXMLCertID CertID = FCertIDs[I] as TElXMLCertID;
				if (CertID.CertDigest.DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1" &&
					!SBUtils.__Global.CompareMem(CertID.CertDigest.DigestValue, SBXMLSec.__Global.ToCryptoBinary(SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1()))))
					continue;
				if (CertID.CertDigest.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5" &&
					!SBUtils.__Global.CompareMem(CertID.CertDigest.DigestValue, SBXMLSec.__Global.ToCryptoBinary(SBUtils.__Global.DigestToBinary128(ACertificate.GetHashMD5()))))
					continue;
				// Serials pass through ToCryptoBinary on both sides so that encodings of the same
				// number with different leading bytes can compare equal.
				if (SBXMLSec.__Global.CompareRDNStringsNonstrict(CertID.IssuerSerial.IssuerRDN, ACertificate.IssuerRDN) &&
					SBUtils.__Global.CompareMem(SBXMLSec.__Global.ToCryptoBinary(ACertificate.SerialNumber), SBXMLSec.__Global.ToCryptoBinary(CertID.IssuerSerial.SerialNumber)))
				{
					result = I;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// A null entry is not stored and yields -1. Otherwise the return value is the new entry's
		/// position.
		/// </summary>
		public int Add(TElXMLCertID ACertID)
		{
			if (ACertID != null)
				return FCertIDs.Add(ACertID);
			else
				return -1;
		}

		/// <summary>
		/// No range check is made here. ArrayList itself accepts indexes from 0 to Count inclusive,
		/// where Count appends.
		/// </summary>
		public void Insert(int Index, TElXMLCertID ACertID)
		{
			FCertIDs.Insert(Index, ACertID);
		}

		public void Delete(int Index)
		{
			if (Index >= 0 && Index < Count)
				FCertIDs.RemoveAt(Index);
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public void Clear()
		{
			FCertIDs.Clear();
		}

		public int Count { get { return GetCount(); } }

		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElXMLCertID this[int Index] { get { return GetCertID(Index); } }

	}

	/// <summary>
	/// Notice reference made of an organization name and a list of integer notice numbers. Neither
	/// field is set by the constructors, so both stay null until Clear or a setter runs, and
	/// IsEmpty treats null the same as empty.
	/// </summary>
	public class TElXMLNoticeReference :
		TElXMLAdESElement
	{
		protected System.Int32[] FNoticeNumbers;
		protected string FOrganization;

		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLNoticeReference.MetaClass.instance; }

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLNoticeReference.MetaClass Instance { get { return TElXMLNoticeReference.MetaClass.instance; } }
			internal static readonly TElXMLNoticeReference.MetaClass instance = new TElXMLNoticeReference.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLNoticeReference); } }

			public override object @new(short AVersion, string AName) { return new TElXMLNoticeReference(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLNoticeReference(AVersion); }
		};

		public TElXMLNoticeReference(short AVersion) :
			base(AVersion)
		{
		}

		public TElXMLNoticeReference(short AVersion, string AName) :
			base(AVersion, AName)
		{
		}

		public override void Clear()
		{
			base.Clear();
			FOrganization = "";
			SBUtils.__Global.SetLength(ref FNoticeNumbers, 0);
		}

		/// <summary>
		/// Empty means no organization text and no notice numbers. A null string or array counts as
		/// length 0.
		/// </summary>
		public override bool IsEmpty()
		{
			string _FOrganization = FOrganization;
			bool t1 = ((_FOrganization == null) ? 0 : _FOrganization.Length) == 0;
			System.Int32[] _FNoticeNumbers = FNoticeNumbers;
			return (t1 && (((_FNoticeNumbers == null) ? 0 : ((System.Array)_FNoticeNumbers).Length) == 0));
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if ((!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			// The organization text is read only when an Organization child exists. Otherwise it
			// stays "" from Clear.
			TElXMLDOMElement _Element = SBXMLSec.__Global.FindChildElementXAdES(Element, "Organization", FNamespaceURI);
			if (_Element != null)
				FOrganization = SBXMLSec.__Global.GetStrictTextFromXMLElement(_Element);
			_Element = SBXMLSec.__Global.FindChildElementXAdES(Element, "NoticeNumbers", FNamespaceURI);
			if (_Element != null)
			{
				// A first pass counts the element children (NodeType 1) whose local name is "int"
				// in any letter case, so the array can be sized before parsing. The namespace of
				// these children is not checked.
				int ncount = 0;
				TElXMLDOMNode cur = _Element.FirstChild;
				while (cur != null)
				{
					if (cur.NodeType == 1 && SBUtils.__Global.LowerCase(cur.LocalName) == "int")
						ncount++;
					cur = cur.NextSibling;
				}

				SBUtils.__Global.SetLength(ref FNoticeNumbers, ncount);
				ncount = 0;
				cur = _Element.FirstChild;
				// A second pass parses each counted child's text with StrToInt into the array in
				// document order. For example, <int>3</int>, some text, then <int>7</int> gives
				// [3, 7], because text nodes are skipped.
				while (cur != null)
				{
					if (cur.NodeType == 1 && SBUtils.__Global.LowerCase(cur.LocalName) == "int")
					{
						int num = SBStrUtils.__Global.StrToInt(SBXMLSec.__Global.GetStrictTextFromXMLElement(cur as TElXMLDOMElement));
						FNoticeNumbers[ncount] = num;
						ncount++;
					}
					cur = cur.NextSibling;
				}
				// Trims the array to the number actually filled, which here equals the count from
				// the first pass.
				SBUtils.__Global.SetLength(ref FNoticeNumbers, ncount);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			// Organization is always written, even when its text is empty, and it comes before
			// NoticeNumbers.
			TElXMLDOMElement _Element = Document.CreateElementNS(FNamespaceURI, "Organization");
			if (Formatter != null)
				Formatter.AppendElementWithText(Element, _Element, FOrganization, 0);
			else
			{
				Element.AppendChild(_Element);
				SBXMLSec.__Global.AddTextToXMLElement(FOrganization, _Element);
			}

			TElXMLDOMElement Numbers = Document.CreateElementNS(FNamespaceURI, "NoticeNumbers");
			TElXMLDOMElement nel;
			// Push and Pop bracket the appends of the int children into Numbers. Numbers is
			// attached to Element only after all its children have been built, in both branches.
			if (Formatter != null)
				Formatter.Push(Element);
			System.Int32[] _FNoticeNumbers = FNoticeNumbers;
			// A null array gives a high index of -1, so the loop writes no int children, but an
			// empty NoticeNumbers element is still emitted.
			int _FNoticeNumbers_High = ((_FNoticeNumbers == null) ? 0 : ((System.Array)_FNoticeNumbers).Length) - 1;
			for (int I = 0, _I_ = _FNoticeNumbers_High; I <= _I_; ++I)
			{
				nel = Document.CreateElementNS(FNamespaceURI, "int");
				if (Formatter != null)
					Formatter.AppendElementWithText(Numbers, nel, SBStrUtils.__Global.IntToStr(FNoticeNumbers[I]), 0);
				else
				{
					SBXMLSec.__Global.AddTextToXMLElement(SBStrUtils.__Global.IntToStr(FNoticeNumbers[I]), nel);
					Numbers.AppendChild(nel);
				}
			}
			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement(Element, Numbers);
			}
			else
				Element.AppendChild(Numbers);

			return Element;
		}

		public System.Int32[] NoticeNumbers
		{
			get
			{
				return FNoticeNumbers;
			}
			set
			{
				FNoticeNumbers = value;
			}
		}

		public string Organization
		{
			get
			{
				return FOrganization;
			}
			set
			{
				FOrganization = value;
			}
		}
	}

	/// <summary>
	/// User notice holding an optional notice reference and an optional text kept in the field
	/// named ExplicitTex. Either part is written only when it is non-empty.
	/// </summary>
	public class TElXMLSPUserNotice :
		TElXMLAdESElement
	{
		protected
			string FExplicitTex;
		protected
			TElXMLNoticeReference FNoticeRef;
		/// <summary>
		/// Creates the notice reference on first access, with the same version and the element name
		/// "NoticeRef". Clear releases it, and the getter builds a fresh one whenever the field is
		/// null.
		/// </summary>
		protected
			TElXMLNoticeReference GetNoticeRef()
		{
			if (FNoticeRef == null)
				FNoticeRef = new TElXMLNoticeReference(FVersion, "NoticeRef");
			return FNoticeRef;
		}


		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLSPUserNotice.MetaClass.instance; }

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLSPUserNotice.MetaClass Instance { get { return TElXMLSPUserNotice.MetaClass.instance; } }
			internal static readonly TElXMLSPUserNotice.MetaClass instance = new TElXMLSPUserNotice.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLSPUserNotice); } }

			public override object @new(short AVersion, string AName) { return new TElXMLSPUserNotice(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLSPUserNotice(AVersion); }
		};

		public TElXMLSPUserNotice(short AVersion) :
			this(AVersion, "SPUserNotice")
		{
		}

		public TElXMLSPUserNotice(short AVersion, string AName) :
			base(AVersion, AName)
		{
		}

		public override void Clear()
		{
			base.Clear();
			FExplicitTex = "";
			object _FNoticeRef = FNoticeRef;
			SBUtils.__Global.FreeAndNil(ref _FNoticeRef);
			FNoticeRef = _FNoticeRef as TElXMLNoticeReference;
		}

		/// <summary>
		/// A notice reference that was never created counts as empty. This means reading the
		/// NoticeRef property, which creates one, does not by itself make the notice non-empty.
		/// </summary>
		public override bool IsEmpty()
		{
			string _FExplicitTex = FExplicitTex;
			return (((_FExplicitTex == null) ? 0 : _FExplicitTex.Length) == 0 &&
				((FNoticeRef == null) || FNoticeRef.IsEmpty()));
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if ((!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			// Loads through the NoticeRef property so that the lazily created child exists before
			// its LoadFromXML runs.
			TElXMLDOMElement Child = SBXMLSec.__Global.FindChildElementXAdES(Element, "NoticeRef", FNamespaceURI);
			if (Child != null)
				NoticeRef.LoadFromXML(Child);
			// The text is taken from a child named "ExplicitTex", and the same name is used when
			// saving.
			Child = SBXMLSec.__Global.FindChildElementXAdES(Element, "ExplicitTex", FNamespaceURI);
			if (Child != null)
				FExplicitTex = SBXMLSec.__Global.GetStrictTextFromXMLElement(Child);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			// Skips the NoticeRef child when it is absent or empty, so a saved and reloaded notice
			// does not gain an empty reference.
			if (((FNoticeRef != null) && !FNoticeRef.IsEmpty()))
			{
				if (Formatter != null)
					Formatter.AppendElement(Element, FNoticeRef, Document);
				else
					Element.AppendChild(FNoticeRef.SaveToXML(Document));
			}

			string _FExplicitTex = FExplicitTex;
			if (((_FExplicitTex == null) ? 0 : _FExplicitTex.Length) > 0)
			{
				TElXMLDOMElement Child = Document.CreateElementNS(FNamespaceURI, "ExplicitTex");
				if (Formatter != null)
					Formatter.AppendElementWithText(Element, Child, FExplicitTex, 0);
				else
				{
					SBXMLSec.__Global.AddTextToXMLElement(FExplicitTex, Child);
					Element.AppendChild(Child);
				}
			}

			return Element;
		}

		public TElXMLNoticeReference NoticeRef
		{
			get
			{
				return GetNoticeRef();
			}
			set
			{
				FNoticeRef = value;
			}
		}

		public string ExplicitTex
		{
			get
			{
				return FExplicitTex;
			}
			set
			{
				FExplicitTex = value;
			}
		}
	}

	/// <summary>
	/// Signature-policy URI stored as the text content of its own element, with no child elements.
	/// </summary>
	public class TElXMLSPURI :
		TElXMLAdESElement
	{
		protected string FURI;
		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLSPURI.MetaClass.instance; }

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLSPURI.MetaClass Instance { get { return TElXMLSPURI.MetaClass.instance; } }
			internal static readonly TElXMLSPURI.MetaClass instance = new TElXMLSPURI.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLSPURI); } }

			public override object @new(short AVersion, string AName) { return new TElXMLSPURI(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLSPURI(AVersion); }
		};

		public TElXMLSPURI(short AVersion) :
			this(AVersion, "SPURI")
		{
		}

		public TElXMLSPURI(short AVersion, string AName) :
			base(AVersion, AName)
		{
		}

		public override void Clear()
		{
			base.Clear();
			FURI = "";
		}

		public override bool IsEmpty()
		{
			string _FURI = FURI;
			return ((_FURI == null) ? 0 : _FURI.Length) == 0;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if ((!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			// The whole strict text of the element becomes the URI. An element with no text leaves
			// the URI in the state GetStrictTextFromXMLElement returns.
			FURI = SBXMLSec.__Global.GetStrictTextFromXMLElement(Element);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			// The URI is written even when it is empty, so an empty SPURI still produces its
			// element.
			if (Formatter != null)
				Formatter.AppendText(Element, FURI, 0);
			else
				SBXMLSec.__Global.AddTextToXMLElement(FURI, Element);

			return Element;
		}

		public string URI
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
	}

	/// <summary>
	/// Policy qualifier of arbitrary content, with all behaviour inherited from TElXMLAnyType. Only
	/// the default element name "SigPolicyQualifier" is set here.
	/// </summary>
	public class TElXMLSigPolicyQualifier :
		TElXMLAnyType
	{
		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLSigPolicyQualifier.MetaClass.instance; }

		public class MetaClass : TElXMLAnyType.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLSigPolicyQualifier.MetaClass Instance { get { return TElXMLSigPolicyQualifier.MetaClass.instance; } }
			internal static readonly TElXMLSigPolicyQualifier.MetaClass instance = new TElXMLSigPolicyQualifier.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLSigPolicyQualifier); } }

			public override object @new(short AVersion, string AName) { return new TElXMLSigPolicyQualifier(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLSigPolicyQualifier(AVersion); }
		};

		public TElXMLSigPolicyQualifier(short AVersion) :
			base(AVersion, "SigPolicyQualifier")
		{
		}

		public TElXMLSigPolicyQualifier(short AVersion, string AName) :
			base(AVersion, AName)
		{
		}
	}

	/// <summary>
	/// Signature-policy identifier made of an object identifier, a digest of the policy, an
	/// optional transform chain and a list of qualifiers. The object-identifier, digest and
	/// qualifier-list children are created in the constructor and live as long as this object. The
	/// transform chain is replaced on Assign.
	/// </summary>
	public class TElXMLSignaturePolicyId :
		TElXMLAdESElement
	{
		protected
			TElXMLObjectIdentifier FSigPolicyId;
		protected
			TElXMLDigestAlgAndValue FSigPolicyHash;
		protected
			TElXMLAnyTypeList FSigPolicyQualifiers;
		protected
			TElXMLTransformChain FTransformChain;
		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLSignaturePolicyId.MetaClass.instance; }

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLSignaturePolicyId.MetaClass Instance { get { return TElXMLSignaturePolicyId.MetaClass.instance; } }
			internal static readonly TElXMLSignaturePolicyId.MetaClass instance = new TElXMLSignaturePolicyId.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLSignaturePolicyId); } }

			public override object @new(short AVersion, string AName) { return new TElXMLSignaturePolicyId(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLSignaturePolicyId(AVersion); }
		};

		public TElXMLSignaturePolicyId(short AVersion) :
			this(AVersion, "SignaturePolicyId")
		{
		}

		public TElXMLSignaturePolicyId(short AVersion, string AName) :
			base(AVersion, AName)
		{
			FSigPolicyId = new TElXMLObjectIdentifier(AVersion, "SigPolicyId");
			FSigPolicyHash = new TElXMLDigestAlgAndValue(AVersion, "SigPolicyHash");
			FSigPolicyQualifiers = new TElXMLAnyTypeList();
			FTransformChain = new TElXMLTransformChain(FNamespaceURI);
		}

		/// <summary>
		/// Accepts only another TElXMLSignaturePolicyId. The qualifiers are copied with this
		/// object's version, and the transform chain is released and replaced by a clone built for
		/// this object's namespace, so the two objects do not share the chain.
		/// </summary>
		public override void Assign(TElXMLAdESElement Source)
		{
			if (!(Source is TElXMLSignaturePolicyId))
				throw new EElXMLAdESError("Invalid type cast");

			base.Assign(Source);

			FSigPolicyId.Assign(((TElXMLSignaturePolicyId)Source).FSigPolicyId);
			FSigPolicyHash.Assign(((TElXMLSignaturePolicyId)Source).FSigPolicyHash);
			FSigPolicyQualifiers.Assign(((TElXMLSignaturePolicyId)Source).FSigPolicyQualifiers, FVersion);

			object _FTransformChain = FTransformChain;
			SBUtils.__Global.FreeAndNil(ref _FTransformChain);
			FTransformChain = _FTransformChain as TElXMLTransformChain;
			FTransformChain = ((TElXMLSignaturePolicyId)Source).FTransformChain.CloneTransforms(FNamespaceURI);
		}

		public override void Clear()
		{
			base.Clear();

			FSigPolicyId.Clear();
			FSigPolicyHash.Clear();
			FSigPolicyQualifiers.Clear();
			FTransformChain.Clear();
		}

		/// <summary>
		/// Empty only when all four parts are empty. A single qualifier or transform makes the
		/// identifier non-empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return (FSigPolicyId.IsEmpty() && FSigPolicyHash.IsEmpty() && FSigPolicyQualifiers.Count == 0 && FTransformChain.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if ((!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			TElXMLDOMElement Child = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyId", FNamespaceURI);
			if (Child != null)
				FSigPolicyId.LoadFromXML(Child);
			Child = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyHash", FNamespaceURI);
			if (Child != null)
				FSigPolicyHash.LoadFromXML(Child);
			// Children are found by name, so a Transforms element is read wherever it sits among
			// its siblings. On save, it is written between SigPolicyId and SigPolicyHash.
			Child = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);
			if (Child != null)
				FTransformChain.LoadFromXML(Child);
			Child = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyQualifiers", FNamespaceURI);
			if (Child != null)
			{
				TElXMLDOMNode cur = Child.FirstChild;
				while (cur != null)
				{
					// Only element children named "sigpolicyqualifier", compared in lowercase, are
					// loaded. Each is parsed into a new qualifier before being added.
					if (cur.NodeType == 1 && SBUtils.__Global.LowerCase(cur.LocalName) == "sigpolicyqualifier")
					{
						TElXMLSigPolicyQualifier QualifierElement = new TElXMLSigPolicyQualifier(FVersion);
						try
						{
							QualifierElement.LoadFromXML(cur as TElXMLDOMElement);
							FSigPolicyQualifiers.Add(QualifierElement);
						}
						catch
						{
							object _QualifierElement = QualifierElement;
							SBUtils.__Global.FreeAndNil(ref _QualifierElement);
							throw;
						}
					}
					cur = cur.NextSibling;
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			TElXMLDOMElement Child;
			// SigPolicyId and SigPolicyHash are always written. Transforms and SigPolicyQualifiers
			// are written only when they hold items, giving the order SigPolicyId, Transforms,
			// SigPolicyHash, SigPolicyQualifiers.
			if (Formatter != null)
				Formatter.AppendElement(Element, FSigPolicyId, Document);
			else
			{
				Child = FSigPolicyId.SaveToXML(Document);
				Element.AppendChild(Child);
			}

			if (FTransformChain.Count > 0)
			{
				if (Formatter != null)
					Formatter.AppendElement(Element, FTransformChain, Document);
				else
				{
					// In this branch Formatter is null, so the chain saves without formatting.
					Child = FTransformChain.SaveToXML(Document, Formatter);
					Element.AppendChild(Child);
				}
			}

			if (Formatter != null)
				Formatter.AppendElement(Element, FSigPolicyHash, Document);
			else
			{
				Child = FSigPolicyHash.SaveToXML(Document);
				Element.AppendChild(Child);
			}

			if (FSigPolicyQualifiers.Count > 0)
			{
				Child = Document.CreateElementNS(FNamespaceURI, "SigPolicyQualifiers");
				TElXMLDOMElement nel;
				if (Formatter != null)
					Formatter.Push(Element);
				for (int I = 0, _I_ = FSigPolicyQualifiers.Count - 1; I <= _I_; ++I)
				{
					// Renames each stored qualifier before saving, so every item is written as
					// SigPolicyQualifier whatever name it was created with. The rename persists on
					// the list items.
					FSigPolicyQualifiers[I].FName = "SigPolicyQualifier";
					if (Formatter != null)
						Formatter.AppendElement(Child, FSigPolicyQualifiers[I], Document);
					else
					{
						nel = FSigPolicyQualifiers[I].SaveToXML(Document);
						Child.AppendChild(nel);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Element, Child);
				}
				else
					Element.AppendChild(Child);
			}

			return Element;
		}

		/// <summary>
		/// The read-only parts can be changed only through their own members. The objects
		/// themselves cannot be replaced, except the transform chain, which Assign replaces.
		/// </summary>
		public TElXMLObjectIdentifier SigPolicyId
		{
			get
			{
				return FSigPolicyId;
			}
		}

		public TElXMLDigestAlgAndValue SigPolicyHash
		{
			get
			{
				return FSigPolicyHash;
			}
		}

		public TElXMLAnyTypeList SigPolicyQualifiers
		{
			get
			{
				return FSigPolicyQualifiers;
			}
		}

		public TElXMLTransformChain TransformChain
		{
			get
			{
				return FTransformChain;
			}
		}
	}
}
