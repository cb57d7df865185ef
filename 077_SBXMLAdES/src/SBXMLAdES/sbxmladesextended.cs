/*
 * Models several XAdES signature-property elements as objects that read themselves from and write
 * themselves to an XML DOM. They cover a list of certificate identifiers holding certificate
 * digests, a notice reference made of an organization and notice numbers, a user notice combining
 * that reference with explicit text, a policy URI, and a policy qualifier. In every class that
 * defines LoadFromXML, it clears the object first, then checks the element's name against FName
 * and its namespace against FNamespaceURI, stores the element in FXMLElement and reads the
 * children. SaveToXML builds a new element, stores it in FXMLElement, and either hands the
 * children to a formatter or appends them directly. Each class has a nested MetaClass singleton
 * whose @new overloads build instances from a class reference.
 */
using System;
using SBXMLDefs;
using SBXMLCore;
using System.Collections;

namespace SBXMLAdES{
	/// <summary>
	/// A list of TElXMLCertIDV2 entries, named "SigningCertificateV2" by default; entries that
	/// enter through Add, AddCertificate, Insert or LoadFromXML are freed by Delete, Clear and
	/// Destroy.
	/// </summary>
	public class TElXMLCertIDListV2 : TElXMLAdESElement
	{
		/// <summary>
		/// Owns its items: Clear and Delete free each entry before removing it, and Destroy frees
		/// the list itself and leaves the field null.
		/// </summary>
		protected System.Collections.ArrayList FCertIDs;

		protected int GetCount()
		{
			return FCertIDs.Count;
		}

		protected TElXMLCertIDV2 GetCertID(int Index)
		{
			TElXMLCertIDV2 Result;
			// Valid indices run from 0 to Count - 1; with three entries, index 3 or -1 raises
			// error 724995, carrying the index.
			if (((Index >= 0) && (Index < Count)))
				Result = FCertIDs[Index] as TElXMLCertIDV2;
			else
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
			return Result;
		}

		public TElXMLCertIDListV2(short AVersion) : this( AVersion, "SigningCertificateV2")
		{
		}

		public TElXMLCertIDListV2(short AVersion, string AName) : this( AVersion, AName, false )
		{
		}

		public TElXMLCertIDListV2(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FCertIDs = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			// Entries are freed before the list so that none is left without an owner; FreeAndNil
			// takes a ref object, so a local is used and cast back into the field.
			Clear();
			object List = FCertIDs;
			SBUtils.__Global.FreeAndNil(ref List);
			FCertIDs = (System.Collections.ArrayList)List;
			base.Destroy();
		}

		public override bool IsEmpty()
		{
			// A null list, as after Destroy, counts as empty.
			return (FCertIDs != null) ? (FCertIDs.Count == 0) : true;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing before validation means that a rejected element still leaves the list
			// empty.
			Clear();
			if (Element == null)
				throw new EElXMLAdESError(725003, "No XML element available.");
			// Unlike the other classes here, the local name is compared case-sensitively.
			if ((Element as TElXMLDOMElement == null || Element.LocalName != FName) ||
				Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;

			TElXMLDOMNode Child = Element.FirstChild;
			while (Child != null)
			{
				// Node type 1 is an element node; only child elements named "Cert" are loaded,
				// their namespace is not checked, and any other children are skipped.
				if (Child.NodeType == 1 && Child.LocalName == "Cert")
				{
					TElXMLCertIDV2 CertID = new TElXMLCertIDV2(FVersion);
					// If an entry fails to load, that entry is freed and the error rethrown;
					// entries loaded before it stay in the list.
					try
					{
						CertID.LoadFromXML(Child as TElXMLDOMElement);
						Add(CertID);
					}
					catch (System.Exception )
					{
						object CertObj = CertID;
						SBUtils.__Global.FreeAndNil(ref CertObj);
						CertID = (TElXMLCertIDV2)CertObj;
						throw;
					}
				}

				Child = Child.NextSibling;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, ChildElem;
			int i;

			if (Document == null)
				throw new EElXMLAdESError(725002, "No XML document available.");

			Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			// Entries are written in list order, each through the formatter when one is given, or
			// otherwise serialized by the entry itself and appended.
			for (i = 0; i <= (FCertIDs.Count - 1); i++)
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, this[i], Document);
				else
				{
					ChildElem = (this[i] as TElXMLCertIDV2).SaveToXML(Document);
					Result.AppendChild(ChildElem);
				}
			}

			return Result;
		}

		/// <summary>
		/// Always records a SHA-1 digest, with the matching xmldsig URI; returns the new index, or
		/// -1 when the certificate is null.
		/// </summary>
		public int AddCertificate(SBX509.TElX509Certificate ACertificate, short AXAdESVersion)
		{
			int Result;
			TElXMLCertIDV2 CertID;
			if (ACertificate == null)
			{
				Result = -1;
				return Result;
			}

			CertID = new TElXMLCertIDV2(AXAdESVersion);
			CertID.CertDigest.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
			CertID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1());

			return FCertIDs.Add(CertID);
		}

		/// <summary>
		/// DigestMethod 1 uses the certificate's SHA-1 hash and 0 its MD5 hash; any other value
		/// hashes the raw certificate bytes with the algorithm mapped from that value. The URI is
		/// set first, so an unmappable value can fail there.
		/// </summary>
		public int AddCertificate(SBX509.TElX509Certificate ACertificate, short DigestMethod, short AXAdESVersion)
		{
			int Result;
			TElXMLCertIDV2 CertID;
			SBHashFunction.TElHashFunction HashObj;

			if (ACertificate == null)
			{
				Result = -1;
				return Result;
			}

			CertID = new TElXMLCertIDV2(AXAdESVersion);

			// On any failure the new entry is freed and the exception rethrown, so nothing is
			// added.
			try
			{

				CertID.CertDigest.DigestMethod = SBXMLSec.__Global.DigestMethodToURI(DigestMethod);
				if (DigestMethod == 1)
					CertID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1());
				else if (DigestMethod == 0)
					CertID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary128(ACertificate.GetHashMD5());
				else
				{
					HashObj = new SBHashFunction.TElHashFunction(SBXMLSec.__Global.DigestMethodToHashAlgorithm(DigestMethod));
					try
					{
						// Hashes the first CertificateSize bytes of CertificateBinary; the finally
						// block frees the hash object whether or not hashing succeeds.
						HashObj.Update(ACertificate.CertificateBinary, 0, ACertificate.CertificateSize);
						CertID.CertDigest.DigestValue = HashObj.Finish();
					}
					finally
					{
						object HashRef = HashObj;
						SBUtils.__Global.FreeAndNil(ref HashRef);
						HashObj = (SBHashFunction.TElHashFunction)HashRef;
					}
				}
			}
			catch (System.Exception )
			{
				object CertObj = CertID;
				SBUtils.__Global.FreeAndNil(ref CertObj);
				CertID = (TElXMLCertIDV2)CertObj;
				throw;
			}

			return FCertIDs.Add(CertID);
		}

		/// <summary>
		/// Linear search that returns the index of the first entry whose IsMatch accepts the
		/// certificate, or -1 when none does or the certificate is null.
		/// </summary>
		public int HasCertificate(SBX509.TElX509Certificate ACertificate)
		{
			int Result = -1;
			if (ACertificate == null)
			{
				return Result;
			}

			for (int i = 0; i <= (FCertIDs.Count - 1); i++)
			{
				if ((FCertIDs[i] as TElXMLCertIDV2).IsMatch(ACertificate))
				{
					Result = i;
					return Result;
				}
			}
			return Result;
		}

		/// <summary>
		/// A null entry is ignored and -1 returned; otherwise the list takes ownership and returns
		/// the new index. Duplicates are not checked.
		/// </summary>
		public int Add(TElXMLCertIDV2 ACertID)
		{
			int Result;
			if (ACertID != null)
				Result = FCertIDs.Add(ACertID);
			else
				Result = -1;
			return Result;
		}

		public void Insert(int Index, TElXMLCertIDV2 ACertID)
		{
			// ArrayList checks the range and throws if Index is below 0 or above Count; Index
			// equal to Count appends.
			FCertIDs.Insert(Index, ACertID);
		}

		/// <summary>
		/// Frees the entry and then removes it, so later entries each shift down one index.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
			{
				(FCertIDs[Index] as TElXMLCertIDV2).Free();
				FCertIDs.RemoveAt(Index);
			}
			else
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
		}

		public override void Clear()
		{
			// The early return covers a list already released; each slot is freed and nulled
			// before the list is emptied.
			base.Clear();
			if (FCertIDs == null)
				return;
			for (int i = 0; i <= (FCertIDs.Count - 1); i++)
			{
				(FCertIDs[i] as TElXMLCertIDV2).Free();
				FCertIDs[i] = null;
			}
			FCertIDs.Clear();
		}

		public int Count {get{ return GetCount(); } }
		/// <summary>
		/// The indexer appears as CertIDs in metadata; it is read-only and bounds-checked through
		/// GetCertID.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElXMLCertIDV2 this[int Index]{get{ return GetCertID(Index); } }

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance{get{ return fInstance; } }
			public override Type ActualType{get{ return typeof(TElXMLCertIDListV2); } }
			public object @new(short AVersion) {return new TElXMLCertIDListV2(AVersion);}
			public object @new(short AVersion, string AName) {return new TElXMLCertIDListV2(AVersion, AName);}
			public  override object @new(short AVersion, string AName, bool SupportedV141) {return new TElXMLCertIDListV2(AVersion, AName, SupportedV141);}
		}
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLCertIDListV2.MetaClass.fInstance;
		}
	} // TElXMLCertIDListV2

	/// <summary>
	/// Holds an organization name and an array of notice numbers; its constructors pass the name
	/// through to the base unchanged.
	/// </summary>
	public class TElXMLNoticeReference : TElXMLAdESElement
	{
		protected int[] FNoticeNumbers;
		protected string FOrganization;

		protected void SetNoticeNumbers(int[] Value)
		{
			// Stores the result of CloneArray, whereas the getter hands back the stored array
			// itself.
			FNoticeNumbers = SBUtils.__Global.CloneArray(Value);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FNoticeNumbers);
			SBUtils.__Global.ReleaseString(ref FOrganization);
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
			FOrganization = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FNoticeNumbers, 0);
		}

		public override bool IsEmpty()
		{
			// Null and zero-length values count the same, so the reference is empty only when both
			// parts are.
			return ((FOrganization == null ?  0 : FOrganization.Length) == 0) && ((FNoticeNumbers == null ? 0 : FNoticeNumbers.Length) == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement ASecondElem;
			TElXMLDOMNode Child;
			int i, j;
			
			Clear();
			if (Element == null)
				throw new EElXMLAdESError(725003, "No XML element available.");
			// Name comparison is case-insensitive: both sides are lower-cased invariantly before
			// comparing.
			if ((Element as TElXMLDOMElement == null || SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;

			// A missing Organization child leaves the value that Clear set.
			ASecondElem = SBXMLSec.__Global.FindChildElementXAdES(Element, "Organization", FNamespaceURI);
			if (ASecondElem != null)
				FOrganization = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ASecondElem);

			ASecondElem = SBXMLSec.__Global.FindChildElementXAdES(Element, "NoticeNumbers", FNamespaceURI);
			if (ASecondElem != null)
			{
				// The first pass counts "int" child elements (case-insensitive) to size the array,
				// and the second parses each one's text; for <int>3</int><int>7</int>, the count
				// is 2 and the result is [3, 7].
				i = 0;
				Child = ASecondElem.FirstChild;
				while (Child != null)
				{
					if (Child.NodeType == 1 && SBStrUtils.__Global.StringToLowerInvariant(Child.LocalName) == "int")
						i++;
					Child = Child.NextSibling;
				}

				SBUtils.__Global.SetLength(ref FNoticeNumbers, i);

				j = 0;
				Child = ASecondElem.FirstChild;
				while (Child != null)
				{
					if (Child.NodeType == 1 && SBStrUtils.__Global.StringToLowerInvariant(Child.LocalName) == "int")
					{
						i = SBStrUtils.__Global.StrToInt(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Child as TElXMLDOMElement));
						FNoticeNumbers[j] = i;
						j++;
					}

					Child = Child.NextSibling;
				}

				// j ends equal to the count from the first pass, so this resize keeps the length
				// the first pass set.
				SBUtils.__Global.SetLength(ref FNoticeNumbers, j);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, ASecondElem, ChildElement;

			if (Document == null)
				throw new EElXMLAdESError(725002, "No XML document available.");

			Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			// Organization is always written, even when empty, and it comes before NoticeNumbers.
			ASecondElem = Document.CreateElementNS(FNamespaceURI, "Organization");

			if (Formatter != null)
				Formatter.AppendElementWithText(Result, ASecondElem, FOrganization, 0);
			else
			{
				Result.AppendChild(ASecondElem);
				SBXMLUtils.__Global.AddTextToXMLElement(FOrganization, ASecondElem);
			}

			ASecondElem = Document.CreateElementNS(FNamespaceURI, "NoticeNumbers");
			// Push and Pop bracket the int children built under the still-detached NoticeNumbers
			// element; only after Pop is NoticeNumbers appended to Result, so this order has to
			// stay.
			if (Formatter != null)
				Formatter.Push(Result);

			// Writes one "int" element per number; an empty or null array still produces an empty
			// NoticeNumbers element.
			for(int i = 0; i <= ((FNoticeNumbers == null ? 0 : FNoticeNumbers.Length) - 1); i++)
			{
				ChildElement = Document.CreateElementNS(FNamespaceURI, "int");
				if (Formatter != null)
					Formatter.AppendElementWithText(ASecondElem, ChildElement, SBStrUtils.__Global.IntToStr(FNoticeNumbers[i]), 0);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(SBStrUtils.__Global.IntToStr(FNoticeNumbers[i]), ChildElement);
					ASecondElem.AppendChild(ChildElement);
				}
			}

			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement(Result, ASecondElem);
			}
			else
				Result.AppendChild(ASecondElem);

			return Result;
		}

		public string Organization {get{ return FOrganization; } set{ FOrganization = value; } }
		public int[] NoticeNumbers {get{ return FNoticeNumbers; } set{ SetNoticeNumbers(value); } }
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLNoticeReference.MetaClass.fInstance;
		}

		public TElXMLNoticeReference(short AVersion) : base(AVersion)
		{
		}

		public TElXMLNoticeReference(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		public TElXMLNoticeReference(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance{get{ return fInstance; } }
			public override Type ActualType{get{ return typeof(TElXMLNoticeReference); } }
			public  override object @new(short AVersion, string AName, bool SupportedV141) {return new TElXMLNoticeReference(AVersion, AName, SupportedV141);}
			public object @new(short AVersion) {return new TElXMLNoticeReference(AVersion);}
		}
	} // TElXMLNoticeReference

	/// <summary>
	/// A user notice with an optional notice reference and optional explicit text; it owns the
	/// reference and frees it in Clear and Destroy.
	/// </summary>
	public class TElXMLSPUserNotice : TElXMLAdESElement
	{
		protected string FExplicitText;
		protected TElXMLNoticeReference FNoticeRef;

		protected TElXMLNoticeReference GetNoticeRef()
		{
			// Created lazily, named "NoticeRef" and carrying this element's version, so reading
			// NoticeRef never yields null, even after it was set to null.
			if (FNoticeRef == null)
				FNoticeRef = new TElXMLNoticeReference(FVersion, "NoticeRef");
			return FNoticeRef;
		}

		public TElXMLSPUserNotice(short AVersion) : this(AVersion, "SPUserNotice")
		{
		}

		public TElXMLSPUserNotice(short AVersion, string AName) : this(AVersion, AName ,false)
		{
		}

		public TElXMLSPUserNotice(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FExplicitText = SBXMLDefs.__Global.EmptyXMLString;
			FNoticeRef = null;
		}

		public override void Destroy()
		{
			object NoticeRefObj = FNoticeRef;
			SBUtils.__Global.FreeAndNil(ref NoticeRefObj);
			FNoticeRef = (TElXMLNoticeReference)NoticeRefObj;
			SBUtils.__Global.ReleaseString(ref FExplicitText);
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
			FExplicitText = SBXMLDefs.__Global.EmptyXMLString;
			// Freeing the reference here means the next read of NoticeRef creates a fresh, empty
			// one.
			object NoticeRefObj = FNoticeRef;
			SBUtils.__Global.FreeAndNil(ref NoticeRefObj);
			FNoticeRef = (TElXMLNoticeReference)NoticeRefObj;
		}

		public override bool IsEmpty()
		{
			// An absent notice reference counts as empty.
			return ((FExplicitText == null ? 0 : FExplicitText.Length) == 0) && ((FNoticeRef != null) ? FNoticeRef.IsEmpty() : true);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement NoticeRefEl;
			
			Clear();
			if (Element == null)
				throw new EElXMLAdESError(725003, "No XML element available.");
			if ((Element as TElXMLDOMElement == null || SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;

			NoticeRefEl = SBXMLSec.__Global.FindChildElementXAdES(Element, "NoticeRef", FNamespaceURI);
			// Goes through the property so that the reference is created on demand before loading;
			// a failure inside propagates to the caller.
			if (NoticeRefEl != null)
				NoticeRef.LoadFromXML(NoticeRefEl);

			NoticeRefEl = SBXMLSec.__Global.FindChildElementXAdES(Element, "ExplicitText", FNamespaceURI);
			if (NoticeRefEl != null)
				FExplicitText = SBXMLUtils.__Global.GetStrictTextFromXMLElement(NoticeRefEl);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, TextElem;

			if (Document == null)
				throw new EElXMLAdESError(725002, "No XML document available.");

			Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			// An absent or empty reference and empty text are both left out, so an empty notice
			// saves as a bare element; when present, NoticeRef comes before ExplicitText.
			if((FNoticeRef != null) && (!FNoticeRef.IsEmpty()))
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, FNoticeRef, Document);
				else
					Result.AppendChild(FNoticeRef.SaveToXML(Document));
			}

			if ((FExplicitText == null ? 0 : FExplicitText.Length) > 0)
			{
				TextElem = Document.CreateElementNS(FNamespaceURI, "ExplicitText");
				
				if (Formatter != null)
					Formatter.AppendElementWithText(Result, TextElem, FExplicitText, 0);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(FExplicitText, TextElem);
					Result.AppendChild(TextElem);
				}
			}

			return Result;
		}

		/// <summary>
		/// The setter stores the given object, which from then on is freed by this notice's Clear
		/// and Destroy.
		/// </summary>
		public TElXMLNoticeReference NoticeRef {get{ return GetNoticeRef(); } set{ FNoticeRef = value; } }
		public string ExplicitText {get{ return FExplicitText; } set{ FExplicitText = value; } }
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLSPUserNotice.MetaClass.fInstance;
		}
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance{get{ return fInstance; } }
			public override Type ActualType{get{ return typeof(TElXMLSPUserNotice); } }
			public object @new(short AVersion) {return new TElXMLSPUserNotice(AVersion);}
			public object @new(short AVersion, string AName) {return new TElXMLSPUserNotice(AVersion, AName);}
			public  override object @new(short AVersion, string AName, bool SupportedV141) {return new TElXMLSPUserNotice(AVersion, AName, SupportedV141);}
		}
	} // TElXMLSPUserNotice

	/// <summary>
	/// An element whose whole text content is a URI, named "SPURI" by default.
	/// </summary>
	public class TElXMLSPURI : TElXMLAdESElement
	{
		protected string FURI;
		public TElXMLSPURI(short AVersion) : this( AVersion, "SPURI")
		{
		}

		public TElXMLSPURI(short AVersion, string AName) : this( AVersion, AName, false)
		{
		}

		public TElXMLSPURI(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FURI);
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override bool IsEmpty()
		{
			return (FURI == null ?  0 : FURI.Length) == 0;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLAdESError(725003, "No XML element available.");
			if ((Element as TElXMLDOMElement == null || SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;

			// Takes all of the element's text as the URI, with no check of its form.
			FURI = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result;

			if (Document == null)
				throw new EElXMLAdESError(725002, "No XML document available.");

			Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			// The element is written even when the URI is empty, and then has no text.
			if (Formatter != null)
				Formatter.AppendText(Result, FURI, 0);
			else
				SBXMLUtils.__Global.AddTextToXMLElement(FURI, Result);

			return Result;
		}

		public string URI {get{ return FURI; } set{ FURI = value; } }
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLSPURI.MetaClass.fInstance;
		}
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance{get{ return fInstance; } }
			public override Type ActualType{get{ return typeof(TElXMLSPURI); } }
			public object @new(short AVersion) {return new TElXMLSPURI(AVersion);}
			public object @new(short AVersion, string AName) {return new TElXMLSPURI(AVersion, AName);}
			public  override object @new(short AVersion, string AName, bool SupportedV141) {return new TElXMLSPURI(AVersion, AName, SupportedV141);}
		}
	} // TElXMLSPURI

	/// <summary>
	/// A policy qualifier whose loading, saving and emptiness rules all come from TElXMLAnyType; it
	/// adds only the default name "SigPolicyQualifier" and its own MetaClass.
	/// </summary>
	public class TElXMLSigPolicyQualifier : TElXMLAnyType
	{
		public TElXMLSigPolicyQualifier(short AVersion) : this(AVersion, "SigPolicyQualifier")
		{
		}

		public TElXMLSigPolicyQualifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}

		public TElXMLSigPolicyQualifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			
		}
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLSigPolicyQualifier.MetaClass.fInstance;
		}
		public class MetaClass : TElXMLAnyType.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance{get{ return fInstance; } }
			public override Type ActualType{get{ return typeof(TElXMLSigPolicyQualifier); } }
			public object @new(short AVersion) {return new TElXMLSigPolicyQualifier(AVersion);}
			public object @new(short AVersion, string AName) {return new TElXMLSigPolicyQualifier(AVersion, AName);}
			public  override object @new(short AVersion, string AName, bool SupportedV141) {return new TElXMLSigPolicyQualifier(AVersion, AName, SupportedV141);}
		}
	} // TElXMLSigPolicyQualifier
} // SBXMLAdES
