/*
 * Models the unsigned signature properties container of an XAdES signature and moves it to and
 * from XML. The constructor picks timestamp list types by the version number and sets the form
 * value. The reference and value containers are created on first access by their getters.
 * LoadFromXML fills every container from child elements and then works out a form value from which
 * containers hold data. SaveToXML writes the containers in a fixed order and stops at a cutoff
 * chosen by that form. IsEmpty uses the same form cascade, and Clear and Destroy free or empty
 * what the object owns.
 */
using System;
using SBAES;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBSHA;
using SBStrUtils;
using SBUtils;
using SBX509;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
namespace SBXMLAdES
{
	/// <summary>
	/// Every child object it holds is owned by this instance. Destroy frees all of them, and Clear
	/// frees the lazily created ones, including any object given to a property setter.
	/// </summary>
	public class TElXMLUnsignedSignatureProperties : TElXMLAdESElement
	{
		/// <summary>
		/// Holds the Id attribute value. SetID rejects it for versions 1 and 2, and LoadFromXML and
		/// SaveToXML ignore it for those versions.
		/// </summary>
		protected string FID;

		/// <summary>
		/// Stores the current form value. It is written only through the XAdESForm setter, so the
		/// version checks in SetXAdESForm always apply. It sets how far SaveToXML writes and which
		/// containers IsEmpty checks.
		/// </summary>
		protected short FXAdESForm;

		/// <summary>
		/// Created in the constructor for every version. IsEmpty, Clear and SaveToXML use it
		/// without a null check.
		/// </summary>
		protected TElXMLCounterSignatureList FCounterSignatures;

		/// <summary>
		/// The constructor creates the timestamp lists with a type chosen by version. For a version
		/// outside 1 to 4 it stays null, which is why Clear, IsEmpty and SaveToXML test it for
		/// null.
		/// </summary>
		protected TElXMLCustomTimestampList FSignatureTimestamps;

		/// <summary>
		/// Starts as null. GetCompleteCertificateRefs creates it when first asked, and Clear frees
		/// it again.
		/// </summary>
		protected TElXMLCompleteCertificateRefs FCompleteCertificateRefs;

		/// <summary>
		/// Only the getter creates this, and it throws for versions 1 and 2. For those versions it
		/// stays null unless a setter assigns it.
		/// </summary>
		protected TElXMLCertIDListV2 FCompleteCertificateRefsV2;

		protected TElXMLCompleteRevocationRefs FCompleteRevocationRefs;

		/// <summary>
		/// Holds the attribute certificate references in the same container type as the complete
		/// references, under a different element name.
		/// </summary>
		protected TElXMLCompleteCertificateRefs FAttributeCertificateRefs;

		protected TElXMLCertIDListV2 FAttributeCertificateRefsV2;

		protected TElXMLCompleteRevocationRefs FAttributeRevocationRefs;

		protected TElXMLCustomTimestampList FRefsOnlyTimestamps;

		/// <summary>
		/// Created only for versions 3 and 4. For the others it stays null, and LoadFromXML then
		/// skips the matching child elements.
		/// </summary>
		protected TElXMLCustomTimestampList FRefsOnlyTimestampsV2;

		protected TElXMLCustomTimestampList FSigAndRefsTimestamps;

		protected TElXMLCustomTimestampList FSigAndRefsTimestampsV2;

		protected TElXMLCertificateValues FCertificateValues;

		protected TElXMLRevocationValues FRevocationValues;

		protected TElXMLCertificateValues FAttrAuthoritiesCertValues;

		protected TElXMLRevocationValues FAttributeRevocationValues;

		/// <summary>
		/// Holds archive timestamps found in the object's own namespace. Those found in the fixed
		/// 1.4.1 namespace go to FArchiveTimestampsV141.
		/// </summary>
		protected TElXMLCustomTimestampList FArchiveTimestamps;

		protected TElXMLCustomTimestampList FArchiveTimestampsV141;

		/// <summary>
		/// Created only for versions 3 and 4. It is filled by LoadFromXML from children in the
		/// fixed 1.4.1 namespace.
		/// </summary>
		protected TElXMLTimeStampValidationDataList FTimeStampValidationDataList;

		/// <summary>
		/// Lazy getter that throws for versions 1 and 2. On first use it creates the container with
		/// an explicit element name, so it is not confused with CertificateValues, which uses the
		/// same type.
		/// </summary>
		protected TElXMLCertificateValues GetAttrAuthoritiesCertValues()
		{
			if ((FVersion == 1) || (FVersion == 2))
			{
				throw new EElXMLAdESError(726279, "Property not supported in specified XAdES version.");
			}
			if (FAttrAuthoritiesCertValues == null)
			{
				FAttrAuthoritiesCertValues = new TElXMLCertificateValues(FVersion, "AttrAuthoritiesCertValues");
			}
			return FAttrAuthoritiesCertValues;
		}

		/// <summary>
		/// Rejects only version 1, so version 2 can hold attribute certificate references while the
		/// V2 list below stays unavailable.
		/// </summary>
		protected TElXMLCompleteCertificateRefs GetAttributeCertificateRefs()
		{
			if (FVersion == 1)
			{
				throw new EElXMLAdESError(726278, "Property not supported in specified XAdES version.");
			}
			if (FAttributeCertificateRefs == null)
			{
				FAttributeCertificateRefs = new TElXMLCompleteCertificateRefs(FVersion, "AttributeCertificateRefs");
			}
			return FAttributeCertificateRefs;
		}

		/// <summary>
		/// The list is always built with version 4, whatever FVersion is. The true argument is
		/// passed as the last constructor parameter, as in the CompleteCertificateRefsV2 getter.
		/// </summary>
		protected TElXMLCertIDListV2 GetAttributeCertificateRefsV2()
		{
			if ((FVersion == 1) || (FVersion == 2))
			{
				throw new EElXMLAdESError(726279, "Property not supported in specified XAdES version.");
			}
			if (FAttributeCertificateRefsV2 == null)
			{
				FAttributeCertificateRefsV2 = new TElXMLCertIDListV2(4, "AttributeCertificateRefsV2", true);
			}
			return FAttributeCertificateRefsV2;
		}

		protected TElXMLCompleteRevocationRefs GetAttributeRevocationRefs()
		{
			if (FVersion == 1)
			{
				throw new EElXMLAdESError(726278, "Property not supported in specified XAdES version.");
			}
			if (FAttributeRevocationRefs == null)
			{
				FAttributeRevocationRefs = new TElXMLCompleteRevocationRefs(FVersion, "AttributeRevocationRefs");
			}
			return FAttributeRevocationRefs;
		}

		/// <summary>
		/// Same version rule as GetAttrAuthoritiesCertValues: versions 1 and 2 throw, and other
		/// versions create the container once.
		/// </summary>
		protected TElXMLRevocationValues GetAttributeRevocationValues()
		{
			if ((FVersion == 1) || (FVersion == 2))
			{
				throw new EElXMLAdESError(726279, "Property not supported in specified XAdES version.");
			}
			if (FAttributeRevocationValues == null)
			{
				FAttributeRevocationValues = new TElXMLRevocationValues(FVersion, "AttributeRevocationValues");
			}
			return FAttributeRevocationValues;
		}

		/// <summary>
		/// No version check here. Certificate values are available in every version and are created
		/// on first access with the default element name.
		/// </summary>
		protected TElXMLCertificateValues GetCertificateValues()
		{
			if (FCertificateValues == null)
			{
				FCertificateValues = new TElXMLCertificateValues(FVersion);
			}
			return FCertificateValues;
		}

		protected TElXMLCompleteCertificateRefs GetCompleteCertificateRefs()
		{
			if (FCompleteCertificateRefs == null)
			{
				FCompleteCertificateRefs = new TElXMLCompleteCertificateRefs(FVersion);
			}
			return FCompleteCertificateRefs;
		}

		protected TElXMLCertIDListV2 GetCompleteCertificateRefsV2()
		{
			if ((FVersion == 1) || (FVersion == 2))
			{
				throw new EElXMLAdESError(726279, "Property not supported in specified XAdES version.");
			}
			if (FCompleteCertificateRefsV2 == null)
			{
				FCompleteCertificateRefsV2 = new TElXMLCertIDListV2(4, "CompleteCertificateRefsV2", true);
			}
			return FCompleteCertificateRefsV2;
		}

		protected TElXMLCompleteRevocationRefs GetCompleteRevocationRefs()
		{
			if (FCompleteRevocationRefs == null)
			{
				FCompleteRevocationRefs = new TElXMLCompleteRevocationRefs(FVersion);
			}
			return FCompleteRevocationRefs;
		}

		protected TElXMLRevocationValues GetRevocationValues()
		{
			if (FRevocationValues == null)
			{
				FRevocationValues = new TElXMLRevocationValues(FVersion);
			}
			return FRevocationValues;
		}

		/// <summary>
		/// Backs the ID property setter. The constructor and LoadFromXML write FID directly, so
		/// they skip this check.
		/// </summary>
		protected void SetID(string Value)
		{
			if ((FVersion == 1) || (FVersion == 2))
			{
				throw new EElXMLAdESError(726279, "Property not supported in specified XAdES version.");
			}
			FID = Value;
		}

		/// <summary>
		/// Validates a form value against the version. Form 1 is allowed only for version 1, and
		/// forms 2 and 3 are rejected for version 1. Any value IsExtendedXAdESForm accepts is
		/// rejected for versions 1 and 2. Example: version 2 with value 1 throws, and version 1
		/// with value 3 throws.
		/// </summary>
		protected void SetXAdESForm(short Value)
		{
			if (((Value == 1) && (FVersion != 1)) || (((Value == 2) || (Value == 3)) && (FVersion == 1)))
			{
				throw new EElXMLAdESError(726280, "XAdES form not supported by this XAdES version.");
			}
			if (((FVersion == 1) || (FVersion == 2)) && __Global.IsExtendedXAdESForm(Value))
			{
				throw new EElXMLAdESError(726280, "XAdES form not supported by this XAdES version.");
			}
			FXAdESForm = Value;
		}

		/// <summary>
		/// Uses the default element name and passes false for the last base constructor argument.
		/// </summary>
		public TElXMLUnsignedSignatureProperties(short AVersion) : this(AVersion, "UnsignedSignatureProperties", false)
		{
		}

		public TElXMLUnsignedSignatureProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}

		/// <summary>
		/// Builds the counter signature list and then the timestamp lists of the version's type. It
		/// ends by setting form 8 through the setter, so the version checks in SetXAdESForm already
		/// run during construction.
		/// </summary>
		public TElXMLUnsignedSignatureProperties(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FCounterSignatures = new TElXMLCounterSignatureList();
			// Versions 1 and 2 get only the four basic timestamp lists. The V2, 1.4.1 archive and
			// validation data lists remain null for them.
			switch (FVersion)
			{
				case 1:
				{
					FSignatureTimestamps = new TElXMLTimestampList();
					FSigAndRefsTimestamps = new TElXMLTimestampList();
					FRefsOnlyTimestamps = new TElXMLTimestampList();
					FArchiveTimestamps = new TElXMLTimestampList();
					break;
				}
				case 2:
				{
					FSignatureTimestamps = new TElXMLTimestampList_v1_2_2();
					FSigAndRefsTimestamps = new TElXMLTimestampList_v1_2_2();
					FRefsOnlyTimestamps = new TElXMLTimestampList_v1_2_2();
					FArchiveTimestamps = new TElXMLTimestampList_v1_2_2();
					break;
				}
				// Versions 3 and 4 share one setup, which also creates the V2, 1.4.1 archive and
				// validation data lists.
				case 3:
				case 4:
				{
					FSignatureTimestamps = new TElXMLGenericTimestampList();
					FSigAndRefsTimestamps = new TElXMLGenericTimestampList();
					FRefsOnlyTimestamps = new TElXMLGenericTimestampList();
					FArchiveTimestamps = new TElXMLGenericTimestampList();
					FArchiveTimestampsV141 = new TElXMLGenericTimestampList();
					FTimeStampValidationDataList = new TElXMLTimeStampValidationDataList();
					FSigAndRefsTimestampsV2 = new TElXMLGenericTimestampList();
					FRefsOnlyTimestampsV2 = new TElXMLGenericTimestampList();
					break;
				}
			}
			XAdESForm = 8;
		}

		/// <summary>
		/// Frees every owned child, then the Id string, and calls base.Destroy last. FreeAndNil
		/// takes an object by reference, so each field is copied into Obj and the nulled value is
		/// cast back. This leaves no field pointing to a freed object.
		/// </summary>
		public override void Destroy()
		{
			object Obj = FCounterSignatures;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCounterSignatures = (TElXMLCounterSignatureList)Obj;
			Obj = FAttrAuthoritiesCertValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttrAuthoritiesCertValues = (TElXMLCertificateValues)Obj;
			Obj = FAttributeCertificateRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeCertificateRefs = (TElXMLCompleteCertificateRefs)Obj;
			Obj = FAttributeCertificateRefsV2;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeCertificateRefsV2 = (TElXMLCertIDListV2)Obj;
			Obj = FAttributeRevocationRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeRevocationRefs = (TElXMLCompleteRevocationRefs)Obj;
			Obj = FAttributeRevocationValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeRevocationValues = (TElXMLRevocationValues)Obj;
			Obj = FCompleteCertificateRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCompleteCertificateRefs = (TElXMLCompleteCertificateRefs)Obj;
			Obj = FCompleteCertificateRefsV2;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCompleteCertificateRefsV2 = (TElXMLCertIDListV2)Obj;
			Obj = FCompleteRevocationRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCompleteRevocationRefs = (TElXMLCompleteRevocationRefs)Obj;
			Obj = FCertificateValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCertificateValues = (TElXMLCertificateValues)Obj;
			Obj = FRevocationValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FRevocationValues = (TElXMLRevocationValues)Obj;
			Obj = FSignatureTimestamps;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FSignatureTimestamps = (TElXMLCustomTimestampList)Obj;
			Obj = FSigAndRefsTimestamps;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FSigAndRefsTimestamps = (TElXMLCustomTimestampList)Obj;
			Obj = FSigAndRefsTimestampsV2;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FSigAndRefsTimestampsV2 = (TElXMLCustomTimestampList)Obj;
			Obj = FRefsOnlyTimestamps;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FRefsOnlyTimestamps = (TElXMLCustomTimestampList)Obj;
			Obj = FRefsOnlyTimestampsV2;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FRefsOnlyTimestampsV2 = (TElXMLCustomTimestampList)Obj;
			Obj = FArchiveTimestamps;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FArchiveTimestamps = (TElXMLCustomTimestampList)Obj;
			Obj = FArchiveTimestampsV141;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FArchiveTimestampsV141 = (TElXMLCustomTimestampList)Obj;
			Obj = FTimeStampValidationDataList;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FTimeStampValidationDataList = (TElXMLTimeStampValidationDataList)Obj;
			SBUtils.__Global.ReleaseString(ref FID);
			base.Destroy();
		}

		/// <summary>
		/// Resets to the state just after construction. Lazily created containers are freed because
		/// their getters rebuild them on demand. The timestamp and validation data lists are only
		/// emptied, because nothing recreates them once they are freed.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FCounterSignatures.Clear();
			object Obj = FAttrAuthoritiesCertValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttrAuthoritiesCertValues = (TElXMLCertificateValues)Obj;
			Obj = FAttributeCertificateRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeCertificateRefs = (TElXMLCompleteCertificateRefs)Obj;
			Obj = FAttributeCertificateRefsV2;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeCertificateRefsV2 = (TElXMLCertIDListV2)Obj;
			Obj = FAttributeRevocationRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeRevocationRefs = (TElXMLCompleteRevocationRefs)Obj;
			Obj = FAttributeRevocationValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAttributeRevocationValues = (TElXMLRevocationValues)Obj;
			Obj = FCompleteCertificateRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCompleteCertificateRefs = (TElXMLCompleteCertificateRefs)Obj;
			Obj = FCompleteCertificateRefsV2;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCompleteCertificateRefsV2 = (TElXMLCertIDListV2)Obj;
			Obj = FCompleteRevocationRefs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCompleteRevocationRefs = (TElXMLCompleteRevocationRefs)Obj;
			Obj = FCertificateValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCertificateValues = (TElXMLCertificateValues)Obj;
			Obj = FRevocationValues;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FRevocationValues = (TElXMLRevocationValues)Obj;
			// The null checks cover versions where the constructor never created these lists.
			if (FSignatureTimestamps != null)
			{
				FSignatureTimestamps.Clear();
			}
			if (FSigAndRefsTimestamps != null)
			{
				FSigAndRefsTimestamps.Clear();
			}
			if (FSigAndRefsTimestampsV2 != null)
			{
				FSigAndRefsTimestampsV2.Clear();
			}
			if (FRefsOnlyTimestamps != null)
			{
				FRefsOnlyTimestamps.Clear();
			}
			if (FRefsOnlyTimestampsV2 != null)
			{
				FRefsOnlyTimestampsV2.Clear();
			}
			if (FArchiveTimestamps != null)
			{
				FArchiveTimestamps.Clear();
			}
			if (FArchiveTimestampsV141 != null)
			{
				FArchiveTimestampsV141.Clear();
			}
			if (FTimeStampValidationDataList != null)
			{
				FTimeStampValidationDataList.Clear();
			}
			// Restores the same form value the constructor sets, through the validating setter.
			XAdESForm = 8;
		}

		/// <summary>
		/// Checks emptiness as a cascade that starts at the current form. Each level checks its own
		/// containers and then moves Val down one step, so higher forms also check everything below
		/// them. Example: form 6 checks the two timestamp lists, then the references at 5, then the
		/// signature timestamps at 4, but not the certificate values. Forms 1 to 3, 9 and 10 match
		/// no branch, so only the Id and counter signatures count.
		/// </summary>
		public override bool IsEmpty()
		{
			int Val;
			bool Result;
			// This base condition holds for every form. Any Id or any counter signature makes the
			// object non-empty.
			Result = (string.IsNullOrEmpty(FID) && FCounterSignatures.Count == 0);
			Val = FXAdESForm;
			if (Val == 8)
			{
				Result = (Result && ((FArchiveTimestamps != null ? FArchiveTimestamps.Count == 0 : true) && (FArchiveTimestampsV141 != null ? FArchiveTimestampsV141.Count == 0 : true)));
				// Dropping to 7 makes the next if block run as well. That fall-through is what
				// chains the levels.
				Val = 7;
			}
			if (Val == 7)
			{
				Result = (Result && ((FCertificateValues != null ? FCertificateValues.IsEmpty() : true) && (FRevocationValues != null ? FRevocationValues.IsEmpty() : true) && (FAttrAuthoritiesCertValues != null ? FAttrAuthoritiesCertValues.IsEmpty() : true) && (FAttributeRevocationValues != null ? FAttributeRevocationValues.IsEmpty() : true)));
				Val = 6;
			}
			if (Val == 6)
			{
				Result = (Result && ((FSigAndRefsTimestamps != null ? FSigAndRefsTimestamps.Count == 0 : true) && (FRefsOnlyTimestamps != null ? FRefsOnlyTimestamps.Count == 0 : true)));
				Val = 5;
			}
			if (Val == 5)
			{
				Result = (Result && ((FCompleteCertificateRefs != null ? FCompleteCertificateRefs.IsEmpty() : true) && (FCompleteRevocationRefs != null ? FCompleteRevocationRefs.IsEmpty() : true) && (FAttributeCertificateRefs != null ? FAttributeCertificateRefs.IsEmpty() : true) && (FAttributeRevocationRefs != null ? FAttributeRevocationRefs.IsEmpty() : true)));
				Val = 4;
			}
			if (Val == 4)
			{
				// The basic chain ends here with Val still at 4, so none of the extended branches
				// below run for forms 4 to 8.
				Result = (Result && (FSignatureTimestamps != null ? FSignatureTimestamps.Count == 0 : true));
			}
			// Extended chain: form 16 checks archives, forms 15 and 14 check values, 13 checks V2
			// timestamps, 12 checks references and 11 checks signature timestamps.
			if (Val == 16)
			{
				Result = (Result && ((FArchiveTimestamps != null ? FArchiveTimestamps.Count == 0 : true) && (FArchiveTimestampsV141 != null ? FArchiveTimestampsV141.Count == 0 : true)));
				Val = 15;
			}
			if ((Val == 15) || (Val == 14))
			{
				Result = (Result && ((FCertificateValues != null ? FCertificateValues.IsEmpty() : true) && (FRevocationValues != null ? FRevocationValues.IsEmpty() : true) && (FAttrAuthoritiesCertValues != null ? FAttrAuthoritiesCertValues.IsEmpty() : true) && (FAttributeRevocationValues != null ? FAttributeRevocationValues.IsEmpty() : true)));
				Val = 13;
			}
			if (Val == 13)
			{
				Result = (Result && ((FSigAndRefsTimestampsV2 != null ? FSigAndRefsTimestampsV2.Count == 0 : true) && (FRefsOnlyTimestampsV2 != null ? FRefsOnlyTimestampsV2.Count == 0 : true)));
				Val = 12;
			}
			if (Val == 12)
			{
				// The V2 reference lists are tested with Count rather than IsEmpty. The revocation
				// references keep using the basic containers.
				Result = (Result && ((FCompleteCertificateRefsV2 != null ? FCompleteCertificateRefsV2.Count == 0 : true) && (FCompleteRevocationRefs != null ? FCompleteRevocationRefs.IsEmpty() : true) && (FAttributeCertificateRefsV2 != null ? FAttributeCertificateRefsV2.Count == 0 : true) && (FAttributeRevocationRefs != null ? FAttributeRevocationRefs.IsEmpty() : true)));
				Val = 11;
			}
			if (Val == 11)
			{
				Result = (Result && (FSignatureTimestamps != null ? FSignatureTimestamps.Count == 0 : true));
			}
			return Result;
		}

		/// <summary>
		/// Replaces all content with what is found under Element. Clear runs before the null and
		/// name checks, so a failed or null call still leaves the object emptied.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement TmpElement;
			TElXMLDOMNode Child;
			string S = "";
			TElXMLCounterSignature CounterSignature = null;
			TElXMLTimeStampValidationData TimeStampValidationDataItem = null;
			object Obj;
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError(725003, "No XML element available.");
			}
			// The local name is compared case-insensitively, but the namespace must match
			// FNamespaceURI exactly.
			if ((SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) || (Element.NamespaceURI != FNamespaceURI))
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}
			// Keeps the source element before any child is parsed.
			FXMLElement = Element;
			if ((FVersion == 1) || (FVersion == 2))
			{
				FID = "";
			}
			else
			{
				FID = Element.get_AttribStrings("Id");
			}
			// Going through the property getters creates a container only when its element is
			// present. Each lookup returns one child, so a repeated container element is not read
			// again.
			TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteCertificateRefs", FNamespaceURI);
			if (TmpElement != null)
			{
				CompleteCertificateRefs.LoadFromXML(TmpElement);
			}
			if ((FVersion != 1) && (FVersion != 2))
			{
				// The V2 containers are looked up under the fixed 1.4.1 namespace, not under
				// FNamespaceURI.
				TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteCertificateRefsV2", "http://uri.etsi.org/01903/v1.4.1#");
				if (TmpElement != null)
				{
					CompleteCertificateRefsV2.LoadFromXML(TmpElement);
				}
			}
			TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteRevocationRefs", FNamespaceURI);
			if (TmpElement != null)
			{
				CompleteRevocationRefs.LoadFromXML(TmpElement);
			}
			// Attribute references are read for every version except 1. The V2 form is read only
			// above version 2, matching the getters' throw conditions.
			if (FVersion != 1)
			{
				TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeCertificateRefs", FNamespaceURI);
				if (TmpElement != null)
				{
					AttributeCertificateRefs.LoadFromXML(TmpElement);
				}
				if (FVersion != 2)
				{
					TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeCertificateRefsV2", "http://uri.etsi.org/01903/v1.4.1#");
					if (TmpElement != null)
					{
						AttributeCertificateRefsV2.LoadFromXML(TmpElement);
					}
				}
				TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeRevocationRefs", FNamespaceURI);
				if (TmpElement != null)
				{
					AttributeRevocationRefs.LoadFromXML(TmpElement);
				}
			}
			TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertificateValues", FNamespaceURI);
			if (TmpElement != null)
			{
				CertificateValues.LoadFromXML(TmpElement);
			}
			TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "RevocationValues", FNamespaceURI);
			if (TmpElement != null)
			{
				RevocationValues.LoadFromXML(TmpElement);
			}
			// These getters throw for versions 1 and 2, so the lookup is limited to the other
			// versions.
			if ((FVersion != 1) && (FVersion != 2))
			{
				TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttrAuthoritiesCertValues", FNamespaceURI);
				if (TmpElement != null)
				{
					AttrAuthoritiesCertValues.LoadFromXML(TmpElement);
				}
				TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeRevocationValues", FNamespaceURI);
				if (TmpElement != null)
				{
					AttributeRevocationValues.LoadFromXML(TmpElement);
				}
			}
			// Walks the direct children in document order. Node type 1 is the DOM element node
			// type. Names are lowercased, so matching is case-insensitive. Repeated timestamp
			// elements keep adding to the same list.
			try
			{
				Child = Element.FirstChild;
				while (true)
				{
					if (Child == null)
					{
						break;
					}
					if (Child.NodeType == 1)
					{
						S = SBStrUtils.__Global.StringToLowerInvariant(Child.LocalName);
						if (S == "countersignature")
						{
							// A counter signature is added only after it loads fully. If loading
							// fails, it is freed before the exception is rethrown. Earlier counter
							// signatures stay in the list.
							CounterSignature = new TElXMLCounterSignature(FVersion);
							try
							{
								CounterSignature.LoadFromXML(Child as TElXMLDOMElement);
								FCounterSignatures.Add(CounterSignature);
							}
							catch (System.Exception)
							{
								Obj = CounterSignature;
								SBUtils.__Global.FreeAndNil(ref Obj);
								CounterSignature = null;
								throw;
							}
						}
						else if (S == "signaturetimestamp")
						{
							__Global.LoadTimestamp(FSignatureTimestamps, Child as TElXMLDOMElement, FVersion, "SignatureTimeStamp");
						}
						else if (S == "sigandrefstimestamp")
						{
							__Global.LoadTimestamp(FSigAndRefsTimestamps, Child as TElXMLDOMElement, FVersion, "SigAndRefsTimeStamp");
						}
						else if ((FSigAndRefsTimestampsV2 != null) && (S == "sigandrefstimestampv2") && (Child.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#"))
						{
							__Global.LoadTimestamp(FSigAndRefsTimestampsV2, Child as TElXMLDOMElement, 4, "SigAndRefsTimeStampV2");
						}
						else if (S == "refsonlytimestamp")
						{
							__Global.LoadTimestamp(FRefsOnlyTimestamps, Child as TElXMLDOMElement, FVersion, "RefsOnlyTimeStamp");
						}
						else if ((FRefsOnlyTimestampsV2 != null) && (S == "refsonlytimestampv2") && (Child.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#"))
						{
							__Global.LoadTimestamp(FRefsOnlyTimestampsV2, Child as TElXMLDOMElement, 4, "RefsOnlyTimeStampV2");
						}
						else if (S == "archivetimestamp")
						{
							if (Child.NamespaceURI == FNamespaceURI)
							{
								__Global.LoadTimestamp(FArchiveTimestamps, Child as TElXMLDOMElement, FVersion, "ArchiveTimeStamp");
							}
							else if ((FArchiveTimestampsV141 != null) && (Child.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#"))
							{
								__Global.LoadTimestamp(FArchiveTimestampsV141, Child as TElXMLDOMElement, 4, "ArchiveTimeStamp");
							}
						}
						else if ((S == "timestampvalidationdata") && (Child.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#") && (FTimeStampValidationDataList != null))
						{
							TimeStampValidationDataItem = new TElXMLTimeStampValidationData(4);
							try
							{
								TimeStampValidationDataItem.LoadFromXML(Child as TElXMLDOMElement);
								FTimeStampValidationDataList.Add(TimeStampValidationDataItem);
							}
							catch (System.Exception)
							{
								Obj = TimeStampValidationDataItem;
								SBUtils.__Global.FreeAndNil(ref Obj);
								TimeStampValidationDataItem = null;
								throw;
							}
						}
					}
					Child = Child.NextSibling;
				}
			}
			finally
			{
				// Releases the last lowered name on every exit, including when an exception is
				// rethrown.
				SBUtils.__Global.ReleaseString(ref S);
			}
			// Sets the form from the highest level that holds data: archives give 8, certificate
			// or revocation values give 7, timestamps give 6, references give 5 and signature
			// timestamps give 4. Only the first true branch applies. Example: only
			// RevocationValues loaded gives 7. Nothing loaded gives 1 for version 1 and 3
			// otherwise.
			if ((FArchiveTimestampsV141 != null) && (FArchiveTimestampsV141.Count > 0))
			{
				XAdESForm = 8;
			}
			else if ((FArchiveTimestamps != null) && (FArchiveTimestamps.Count > 0))
			{
				XAdESForm = 8;
			}
			else if (((FCertificateValues != null) && !FCertificateValues.IsEmpty()) || ((FRevocationValues != null) && !FRevocationValues.IsEmpty()))
			{
				XAdESForm = 7;
			}
			else if (((FSigAndRefsTimestamps != null) && (FSigAndRefsTimestamps.Count > 0)) || ((FRefsOnlyTimestamps != null) && (FRefsOnlyTimestamps.Count > 0)))
			{
				XAdESForm = 6;
			}
			else if (((FCompleteCertificateRefs != null) && !FCompleteCertificateRefs.IsEmpty()) || ((FCompleteRevocationRefs != null) && !FCompleteRevocationRefs.IsEmpty()))
			{
				XAdESForm = 5;
			}
			else if ((FSignatureTimestamps != null) && (FSignatureTimestamps.Count > 0))
			{
				XAdESForm = 4;
			}
			else if (FVersion == 1)
			{
				XAdESForm = 1;
			}
			else
			{
				XAdESForm = 3;
			}
			// For versions 3 and 4, non-empty V2 references convert the form with
			// XAdESFormToExtendedForm. V2 timestamps convert it again and raise it to 13 unless it
			// is already 14, 15 or 16. Without V2 timestamps a result of 15 is lowered to 14.
			if ((FVersion != 1) && (FVersion != 2))
			{
				if ((FCompleteCertificateRefsV2 != null) && !FCompleteCertificateRefsV2.IsEmpty())
				{
					XAdESForm = __Global.XAdESFormToExtendedForm(XAdESForm);
				}
				if (((FSigAndRefsTimestampsV2 != null) && (FSigAndRefsTimestampsV2.Count > 0)) || ((FRefsOnlyTimestampsV2 != null) && (FRefsOnlyTimestampsV2.Count > 0)))
				{
					XAdESForm = __Global.XAdESFormToExtendedForm(XAdESForm);
					if ((((XAdESForm != 16) && (XAdESForm != 15)) && (XAdESForm != 14)))
					{
						XAdESForm = 13;
					}
				}
				else if (XAdESForm == 15)
				{
					XAdESForm = 14;
				}
			}
		}

		/// <summary>
		/// Builds a new element and appends the children in a fixed order. Each child goes through
		/// Formatter when one is given, otherwise through its own SaveToXML. Returns early at the
		/// cutoff for the current form. Throws if Document is null.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element;
			TElXMLDOMElement NestedElement;
			int i;
			int Dummy;
			if (Document == null)
			{
				throw new EElXMLAdESError(725002, "No XML document available.");
			}
			Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;
			// Writes Id only for versions other than 1 and 2, and only when it is set.
			if ((FVersion != 1) && (FVersion != 2) && !string.IsNullOrEmpty(FID))
			{
				Element.set_AttribStrings("Id", FID);
			}
			i = 0;
			// Dummy is Count minus 1, so an empty list gives -1 and the do-while body never runs.
			Dummy = FCounterSignatures.Count - 1;
			if (i <= Dummy)
			{
				do
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Element, FCounterSignatures[i], Document);
					}
					else
					{
						NestedElement = FCounterSignatures[i].SaveToXML(Document);
						Element.AppendChild(NestedElement);
					}
					i++;
				}
				while (i <= Dummy);
			}
			// Forms 1, 2, 3, 9 and 10 write counter signatures only.
			if (((((FXAdESForm == 1) || (FXAdESForm == 2)) || (FXAdESForm == 3)) || (FXAdESForm == 9)) || (FXAdESForm == 10))
			{
				return Element;
			}
			if (FSignatureTimestamps != null)
			{
				i = 0;
				Dummy = FSignatureTimestamps.Count - 1;
				if (i <= Dummy)
				{
					do
					{
						// Each item's FName is overwritten before saving, so the written element
						// name depends on which list holds the item.
						FSignatureTimestamps[i].FName = "SignatureTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement(Element, FSignatureTimestamps[i], Document);
						}
						else
						{
							NestedElement = FSignatureTimestamps[i].SaveToXML(Document);
							Element.AppendChild(NestedElement);
						}
						i++;
					}
					while (i <= Dummy);
				}
			}
			// Forms 4 and 11 stop after the signature timestamps.
			if (((XAdESForm == 4) || (XAdESForm == 11)))
			{
				return Element;
			}
			// Containers that are null or empty are left out, so lazily created but unused
			// containers add no elements.
			if ((FCompleteCertificateRefs != null) && !FCompleteCertificateRefs.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Element, FCompleteCertificateRefs, Document);
				}
				else
				{
					NestedElement = FCompleteCertificateRefs.SaveToXML(Document);
					Element.AppendChild(NestedElement);
				}
			}
			if ((FCompleteCertificateRefsV2 != null) && !FCompleteCertificateRefsV2.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Element, FCompleteCertificateRefsV2, Document);
				}
				else
				{
					NestedElement = FCompleteCertificateRefsV2.SaveToXML(Document);
					Element.AppendChild(NestedElement);
				}
			}
			if ((FCompleteRevocationRefs != null) && !FCompleteRevocationRefs.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Element, FCompleteRevocationRefs, Document);
				}
				else
				{
					NestedElement = FCompleteRevocationRefs.SaveToXML(Document);
					Element.AppendChild(NestedElement);
				}
			}
			// The attribute containers follow the same version limits as their getters in
			// LoadFromXML.
			if (FVersion != 1)
			{
				if ((FAttributeCertificateRefs != null) && !FAttributeCertificateRefs.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Element, FAttributeCertificateRefs, Document);
					}
					else
					{
						NestedElement = FAttributeCertificateRefs.SaveToXML(Document);
						Element.AppendChild(NestedElement);
					}
				}
				if ((FAttributeCertificateRefsV2 != null) && !FAttributeCertificateRefsV2.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Element, FAttributeCertificateRefsV2, Document);
					}
					else
					{
						NestedElement = FAttributeCertificateRefsV2.SaveToXML(Document);
						Element.AppendChild(NestedElement);
					}
				}
				if ((FAttributeRevocationRefs != null) && !FAttributeRevocationRefs.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Element, FAttributeRevocationRefs, Document);
					}
					else
					{
						NestedElement = FAttributeRevocationRefs.SaveToXML(Document);
						Element.AppendChild(NestedElement);
					}
				}
			}
			// Forms 5 and 12 stop after the references.
			if (((XAdESForm == 5) || (XAdESForm == 12)))
			{
				return Element;
			}
			if (FSigAndRefsTimestamps != null)
			{
				i = 0;
				Dummy = FSigAndRefsTimestamps.Count - 1;
				if (i <= Dummy)
				{
					do
					{
						FSigAndRefsTimestamps[i].FName = "SigAndRefsTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement(Element, FSigAndRefsTimestamps[i], Document);
						}
						else
						{
							NestedElement = FSigAndRefsTimestamps[i].SaveToXML(Document);
							Element.AppendChild(NestedElement);
						}
						i++;
					}
					while (i <= Dummy);
				}
			}
			if (FSigAndRefsTimestampsV2 != null)
			{
				i = 0;
				Dummy = FSigAndRefsTimestampsV2.Count - 1;
				if (i <= Dummy)
				{
					do
					{
						FSigAndRefsTimestampsV2[i].FName = "SigAndRefsTimeStampV2";
						if (Formatter != null)
						{
							Formatter.AppendElement(Element, FSigAndRefsTimestampsV2[i], Document);
						}
						else
						{
							NestedElement = FSigAndRefsTimestampsV2[i].SaveToXML(Document);
							Element.AppendChild(NestedElement);
						}
						i++;
					}
					while (i <= Dummy);
				}
			}
			if (FRefsOnlyTimestamps != null)
			{
				i = 0;
				Dummy = FRefsOnlyTimestamps.Count - 1;
				if (i <= Dummy)
				{
					do
					{
						FRefsOnlyTimestamps[i].FName = "RefsOnlyTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement(Element, FRefsOnlyTimestamps[i], Document);
						}
						else
						{
							NestedElement = FRefsOnlyTimestamps[i].SaveToXML(Document);
							Element.AppendChild(NestedElement);
						}
						i++;
					}
					while (i <= Dummy);
				}
			}
			if (FRefsOnlyTimestampsV2 != null)
			{
				i = 0;
				Dummy = FRefsOnlyTimestampsV2.Count - 1;
				if (i <= Dummy)
				{
					do
					{
						FRefsOnlyTimestampsV2[i].FName = "RefsOnlyTimeStampV2";
						if (Formatter != null)
						{
							Formatter.AppendElement(Element, FRefsOnlyTimestampsV2[i], Document);
						}
						else
						{
							NestedElement = FRefsOnlyTimestampsV2[i].SaveToXML(Document);
							Element.AppendChild(NestedElement);
						}
						i++;
					}
					while (i <= Dummy);
				}
			}
			// Forms 6 and 13 stop after the reference and signature timestamps.
			if (((XAdESForm == 6) || (XAdESForm == 13)))
			{
				return Element;
			}
			if ((FCertificateValues != null) && !FCertificateValues.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Element, FCertificateValues, Document);
				}
				else
				{
					NestedElement = FCertificateValues.SaveToXML(Document);
					Element.AppendChild(NestedElement);
				}
			}
			if ((FRevocationValues != null) && !FRevocationValues.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Element, FRevocationValues, Document);
				}
				else
				{
					NestedElement = FRevocationValues.SaveToXML(Document);
					Element.AppendChild(NestedElement);
				}
			}
			if ((FVersion != 1) && (FVersion != 2))
			{
				if ((FAttrAuthoritiesCertValues != null) && !FAttrAuthoritiesCertValues.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Element, FAttrAuthoritiesCertValues, Document);
					}
					else
					{
						NestedElement = FAttrAuthoritiesCertValues.SaveToXML(Document);
						Element.AppendChild(NestedElement);
					}
				}
				if ((FAttributeRevocationValues != null) && !FAttributeRevocationValues.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Element, FAttributeRevocationValues, Document);
					}
					else
					{
						NestedElement = FAttributeRevocationValues.SaveToXML(Document);
						Element.AppendChild(NestedElement);
					}
				}
			}
			// Forms 7, 14 and 15 stop after the values. Any other form goes on to write the
			// archive timestamps.
			if ((((XAdESForm == 7) || (XAdESForm == 14)) || (XAdESForm == 15)))
			{
				return Element;
			}
			if (FArchiveTimestamps != null)
			{
				i = 0;
				Dummy = FArchiveTimestamps.Count - 1;
				if (i <= Dummy)
				{
					do
					{
						FArchiveTimestamps[i].FName = "ArchiveTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement(Element, FArchiveTimestamps[i], Document);
						}
						else
						{
							NestedElement = FArchiveTimestamps[i].SaveToXML(Document);
							Element.AppendChild(NestedElement);
						}
						i++;
					}
					while (i <= Dummy);
				}
			}
			return Element;
		}

		/// <summary>
		/// Reading returns the stored form. Writing goes through SetXAdESForm, which throws when
		/// the value does not fit the version.
		/// </summary>
		public short XAdESForm
		{
			get
			{
				return FXAdESForm;
			}
			set
			{
				SetXAdESForm(value);
			}
		}

		/// <summary>
		/// Writing throws for versions 1 and 2.
		/// </summary>
		public string ID
		{
			get
			{
				return FID;
			}
			set
			{
				SetID(value);
			}
		}

		/// <summary>
		/// This property and the other list properties without a setter return the list built by
		/// the constructor. Callers change content by editing the list itself.
		/// </summary>
		public TElXMLCounterSignatureList CounterSignatures
		{
			get
			{
				return FCounterSignatures;
			}
		}

		public TElXMLCustomTimestampList SignatureTimestamps
		{
			get
			{
				return FSignatureTimestamps;
			}
		}

		/// <summary>
		/// The getter creates the container on demand. The setter stores the given object with no
		/// version check. This object then belongs to this instance and is freed by Clear or
		/// Destroy.
		/// </summary>
		public TElXMLCompleteCertificateRefs CompleteCertificateRefs
		{
			get
			{
				return GetCompleteCertificateRefs();
			}
			set
			{
				FCompleteCertificateRefs = value;
			}
		}

		public TElXMLCompleteRevocationRefs CompleteRevocationRefs
		{
			get
			{
				return GetCompleteRevocationRefs();
			}
			set
			{
				FCompleteRevocationRefs = value;
			}
		}

		/// <summary>
		/// The getter throws for version 1, but the setter stores any value without that check.
		/// </summary>
		public TElXMLCompleteCertificateRefs AttributeCertificateRefs
		{
			get
			{
				return GetAttributeCertificateRefs();
			}
			set
			{
				FAttributeCertificateRefs = value;
			}
		}

		public TElXMLCompleteRevocationRefs AttributeRevocationRefs
		{
			get
			{
				return GetAttributeRevocationRefs();
			}
			set
			{
				FAttributeRevocationRefs = value;
			}
		}

		/// <summary>
		/// The basic timestamp lists are null only for a version outside 1 to 4.
		/// </summary>
		public TElXMLCustomTimestampList SigAndRefsTimestamps
		{
			get
			{
				return FSigAndRefsTimestamps;
			}
		}

		public TElXMLCustomTimestampList RefsOnlyTimestamps
		{
			get
			{
				return FRefsOnlyTimestamps;
			}
		}

		public TElXMLCertificateValues CertificateValues
		{
			get
			{
				return GetCertificateValues();
			}
			set
			{
				FCertificateValues = value;
			}
		}

		public TElXMLRevocationValues RevocationValues
		{
			get
			{
				return GetRevocationValues();
			}
			set
			{
				FRevocationValues = value;
			}
		}

		public TElXMLCertificateValues AttrAuthoritiesCertValues
		{
			get
			{
				return GetAttrAuthoritiesCertValues();
			}
			set
			{
				FAttrAuthoritiesCertValues = value;
			}
		}

		public TElXMLRevocationValues AttributeRevocationValues
		{
			get
			{
				return GetAttributeRevocationValues();
			}
			set
			{
				FAttributeRevocationValues = value;
			}
		}

		public TElXMLCustomTimestampList ArchiveTimestamps
		{
			get
			{
				return FArchiveTimestamps;
			}
		}

		/// <summary>
		/// Null for versions 1 and 2.
		/// </summary>
		public TElXMLCustomTimestampList ArchiveTimestampsV141
		{
			get
			{
				return FArchiveTimestampsV141;
			}
		}

		public TElXMLTimeStampValidationDataList TimeStampValidationDataList
		{
			get
			{
				return FTimeStampValidationDataList;
			}
		}

		/// <summary>
		/// The getter throws for versions 1 and 2, but the setter stores the value without a
		/// version check.
		/// </summary>
		public TElXMLCertIDListV2 CompleteCertificateRefsV2
		{
			get
			{
				return GetCompleteCertificateRefsV2();
			}
			set
			{
				FCompleteCertificateRefsV2 = value;
			}
		}

		public TElXMLCertIDListV2 AttributeCertificateRefsV2
		{
			get
			{
				return GetAttributeCertificateRefsV2();
			}
			set
			{
				FAttributeCertificateRefsV2 = value;
			}
		}

		/// <summary>
		/// Returns null for versions 1 and 2. This list and RefsOnlyTimestampsV2 are written by
		/// SaveToXML and read by LoadFromXML only when present.
		/// </summary>
		public TElXMLCustomTimestampList SigAndRefsTimestampsV2
		{
			get
			{
				return FSigAndRefsTimestampsV2;
			}
		}

		public TElXMLCustomTimestampList RefsOnlyTimestampsV2
		{
			get
			{
				return FRefsOnlyTimestampsV2;
			}
		}

		/// <summary>
		/// Returns the one shared MetaClass instance, so callers can create this type without
		/// naming it.
		/// </summary>
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLUnsignedSignatureProperties.MetaClass.fInstance;
		}

		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLUnsignedSignatureProperties.MetaClass fInstance;

			public MetaClass()
			{
			}

			public static TElXMLUnsignedSignatureProperties.MetaClass Instance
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
					return typeof(TElXMLUnsignedSignatureProperties);
				}
			}

			static MetaClass()
			{
				fInstance = new TElXMLUnsignedSignatureProperties.MetaClass();
			}

			public object @new(short AVersion)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion, AName);
			}

			/// <summary>
			/// Overrides the base factory method, so code holding a base MetaClass builds this
			/// subclass.
			/// </summary>
			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion, AName, SupportedV141);
			}
		}
	}
}
