/*
 * Gathers shared declarations for several XML security namespaces. TElXMLObjectList owns its
 * TElXMLObject entries: Add and Insert take them in, and Delete, Clear and Destroy call Free on
 * them, so an entry must not be freed elsewhere while the list holds it. TElXMLSignatureValue
 * reads and writes an XML-DSig SignatureValue element, keeping an optional Id attribute and the
 * raw bytes that the element text carries in base64. The rest declares static holder classes with
 * a single Value field, callback delegate signatures for certificate, CRL, OCSP, formatting,
 * remote-signing and decryption handlers, and small enums.
 */
using System;
using System.Runtime.CompilerServices;

using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBX509;
using SBCertValidator;
using SBCustomCertStorage;
using SBCRL;
using SBOCSPClient;
using SBHashFunction;
using SBXMLSec;
using SBXMLSig;
using SBXMLAdES;
using SBXMLEnc;
using SBXMLTransform;
namespace SBXMLSig
{
	public class TElXMLObjectList : TSBDisposableBase
	{
		
		/// <summary>
		/// Entries are TElXMLObject instances owned by the list; Clear and Delete free them, not
		/// only remove them.
		/// </summary>
		protected internal ArrayList FObjects = new ArrayList();

		protected internal int GetCount()
		{
			return FObjects.Count;
		}

		protected internal TElXMLObject GetObjects(int Index)
		{
			TElXMLObject result;
			// Valid indexes run from 0 to Count - 1; with three entries, index 3 or -1 raises the
			// out-of-bounds error.
			if (Index >= 0 && Index < Count)
			{
				result = FObjects[Index] as TElXMLObject;
			}
			else
			{
				throw new EElXMLSecurityError(724995, "Index out of bounds ({0}).", Index);
			}
			return result;
		}

		public override void Destroy()
		{
			// Entries are freed through Clear before the backing list itself is released, since
			// afterwards FObjects can no longer be walked.
			Clear();
			// FreeAndNil takes an object by ref, so the field goes through a local and is written
			// back with whatever FreeAndNil left in it.
			object Obj = FObjects;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FObjects = (ArrayList)Obj;
			base.Destroy();
		}

		public int Add(TElXMLObject AObject)
		{
			int result;
			// A null object is not stored; -1 is returned instead of an index, while a stored
			// object gets the ArrayList index, e.g. 0 for the first.
			if (AObject != null)
			{
				result = FObjects.Add(AObject);
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public void Clear()
		{

			int Limit = FObjects.Count - 1;
			int I = 0;
			if (I <= Limit)
			{
				Limit++;
				do
				{
					(FObjects[I] as TElXMLObject).Free();
					FObjects[I] = null;
					I++;
				}
				while (I != Limit);
			}
			// Slots were only freed and nulled above, so the list still has its length until this
			// call empties it.
			FObjects.Clear();
		}

		public void Delete(int Index)
		{
			// The entry is freed before its slot is removed; a bad index raises the same error as
			// the indexer.
			if (Index >= 0 && Index < Count)
			{
				(FObjects[Index] as TElXMLObject).Free();
				FObjects.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLSecurityError(724995, "Index out of bounds ({0}).", Index);
			}
		}

		public void Insert(int Index, TElXMLObject AObject)
		{
			// A null object is ignored without error; the index is not checked here, so
			// ArrayList.Insert decides, accepting Index equal to Count as an append.
			if (AObject != null)
			{
				FObjects.Insert(Index, AObject);
			}
		}

		public int Count
		{
			get { return GetCount(); }
		}

		/// <summary>
		/// The indexer is published under the name Objects and reaches GetObjects through
		/// get_ObjectsDefault, so it keeps the same bounds check.
		/// </summary>
		[IndexerName("Objects")]
		public TElXMLObject this[int Index]
		{
			get { return this.get_ObjectsDefault(Index); }
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLObject get_ObjectsDefault(int Index)
		{
			return GetObjects(Index);
		}
	}

	public class TElXMLSignatureValue : TElXMLCustomElement
	{
		
		protected internal string FID;
		/// <summary>
		/// Raw signature bytes, decoded from the element's base64 text on load and encoded back on
		/// save.
		/// </summary>
		protected internal byte[] FValue;

		protected internal void SetValue(byte[] v)
		{
			// The setter stores the result of CloneArray, while the Value getter returns the
			// stored array itself.
			FValue = SBUtils.__Global.CloneArray(v);
		}

		public TElXMLSignatureValue() : base()
		{
			FID = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FValue, 0);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseArray(ref FValue);
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
			FID = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FValue, 0);
		}

		public bool IsEmpty()
		{
			// True only when both Id and value are null or empty; an element holding just an Id
			// counts as not empty.
			return (FID == null || FID.Length == 0) && (FValue == null || FValue.Length == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// State is reset first, so a load that throws below leaves the object cleared rather
			// than holding earlier values.
			Clear();
			if (Element == null)
			{
				throw new EElXMLSecurityError(725006, "No XML element available.");
			}
			// The local name must be SignatureValue, and either the XML-DSig namespace or the ds
			// prefix is enough; a ds-prefixed element in another namespace still passes.
			if (Element.LocalName != "SignatureValue" || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
			{
				throw new EElXMLSecurityError(725009, "Invalid XML element.");
			}
			// The source element is kept as FXMLElement before its Id and text are read.
			FXMLElement = Element;
			FID = Element.get_AttribStrings("Id");
			FValue = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			string Tag = null;
			if (Document == null)
			{
				throw new EElXMLSecurityError(725002, "No XML document available.");
			}
			// Saving always builds the element in the XML-DSig namespace and makes it the new
			// FXMLElement.
			TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignatureValue");
			FXMLElement = result;
			// The Id attribute is written only when non-empty, so a loaded element without Id is
			// saved without one.
			if (FID != null && FID.Length > 0)
			{
				result.set_AttribStrings("Id", FID);
			}
			try
			{
				// An empty value yields a SignatureValue element with no text.
				if (FValue != null && FValue.Length > 0)
				{
					Tag = SBXMLUtils.__Global.ConvertToBase64String(FValue);
					// A formatter, when given, appends the base64 text with a level argument of 1;
					// without one the text is added directly.
					if (Formatter != null)
					{
						Formatter.AppendText(result, Tag, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(Tag, result);
					}
				}
			}
			finally
			{
				// The base64 string is released even when appending the text throws.
				SBUtils.__Global.ReleaseString(ref Tag);
			}
			return result;
		}

		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}

		public byte[] Value
		{
			get { return FValue; }
			set { this.SetValue(value); }
		}
	}

}
namespace SBXMLSOAP
{
	/// <summary>
	/// Each holder class in these blocks exposes one shared static Value field of the named type
	/// and nothing else.
	/// </summary>
	internal static class TElXMLSOAPSignatureHandlerClass
	{
		public static TElXMLSOAPCustomSignatureHandler.MetaClass Value;
	}
}
namespace SBXMLWSSCore
{
	internal static class TElXMLWSSESecurityTokenReferenceType
	{
		public static short Value;
	}
}
namespace SBXMLAdESIntf
{
	internal static class TElXAdESIncludedProperty
	{
		public static int Value;
	}
	internal static class TElXAdESIncludedProperties
	{
		public static int Value;
	}
	internal static class TSBXAdESOption
	{
		public static int Value;
	}
	internal static class TSBXAdESOptions
	{
		public static int Value;
	}
	internal static class TSBXAdESValidityReason
	{
		public static int Value;
	}
	internal static class TSBXAdESValidityReasons
	{
		public static int Value;
	}
}
namespace SBXMLAdES
{
	internal static class TSBXAdESVersion
	{
		public static short Value;
	}
	internal static class TSBXAdESForm
	{
		public static short Value;
	}
	internal static class TSBXAdESQualifierType
	{
		public static short Value;
	}
	internal static class TSBXAdESEncodingMethod
	{
		public static short Value;
	}
	internal static class TSBXAdESResponderIDType
	{
		public static short Value;
	}
	internal static class TSBXAdESReferenceTimestampType
	{
		public static short Value;
	}
	internal static class TElXMLAdESTimestamp
	{
		public static TElXMLGenericTimestamp Value;
	}
	internal static class TElXMLAdESTimestampList
	{
		public static TElXMLGenericTimestampList Value;
	}
	/// <summary>
	/// Value here is an int array rather than a single number.
	/// </summary>
	internal static class TSBXMLIntegerList
	{
		public static int[] Value;
	}
	internal static class TElXMLSigPolicyQualifierList
	{
		public static TElXMLAnyTypeList Value;
	}
	internal static class TElXMLCommitmentTypeQualifierList
	{
		public static TElXMLAnyTypeList Value;
	}
	internal static class TElXMLOtherCertStatusRefs
	{
		public static TElXMLAnyTypeList Value;
	}
	internal static class TElXMLOtherCertStatusValues
	{
		public static TElXMLAnyTypeList Value;
	}
	internal static class TElXMLUnsignedDataObjectProperties
	{
		public static TElXMLAnyTypeList Value;
	}

}
namespace SBXMLSec
{
	internal static class TElXMLSignatureType
	{
		public static short Value;
	}
	internal static class TElXMLSignatureTypes
	{
		public static short Value;
	}
	internal static class TElXMLSignatureCompliance
	{
		public static short Value;
	}
	internal static class TElXMLSigMethodType
	{
		public static short Value;
	}
	internal static class TElXMLDigestMethod
	{
		public static short Value;
	}
	internal static class TElXMLSignatureMethod
	{
		public static short Value;
	}
	internal static class TElXMLMACMethod
	{
		public static short Value;
	}
	internal static class TElXMLKeyInfoX509DataParam
	{
		public static short Value;
	}
	internal static class TElXMLKeyInfoX509DataParams
	{
		public static short Value;
	}
	internal static class TElXMLKeyInfoPGPDataParam
	{
		public static short Value;
	}
	internal static class TElXMLEncryptedDataType
	{
		public static short Value;
	}
	internal static class TElXMLEncryptionMethod
	{
		public static short Value;
	}
	internal static class TElXMLKeyEncryptionType
	{
		public static short Value;
	}
	internal static class TElXMLKeyTransportMethod
	{
		public static short Value;
	}
	internal static class TElXMLKeyWrapMethod
	{
		public static short Value;
	}
	internal static class TSBXMLECKeyValueFormat
	{
		public static short Value;
	}
	internal static class TSBXMLECPrimeNumberType
	{
		public static short Value;
	}
}
namespace SBXMLSOAPCore
{
	internal static class TSBXMLSOAPVersion
	{
		public static short Value;
	}
}
namespace SBXMLTransform
{
	internal static class TSBTransformProperties
	{
		public static TElSet Value;
	}
	internal static class TSBTransformedDataType
	{
		public static short Value;
	}
	internal static class TElXMLNodeArray
	{
		public static TElXMLDOMNode[] Value;
	}
	internal static class TElXMLTransformClass
	{
		public static TElXMLTransform.MetaClass Value;
	}
	internal static class TSBXPathFilterOperation
	{
		public static short Value;
	}

}
namespace SBXMLAdESIntf
{

	public delegate void TSBXAdESAfterCertificateValidateEvent(
		object Sender,
		TElX509Certificate Cert,
		TElX509CertificateValidator CertValidator,
		TSBCertificateValidity Validity, int Reason);

	public delegate void TSBXAdESBeforeCertificateValidateEvent(
		object Sender,
		TElX509Certificate Cert,
		TElX509CertificateValidator CertValidator);

	public delegate void TSBXAdESBeforeSaveUnsignedPropertyEvent(
		object Sender,
		TElXMLAdESElement Element);

	/// <summary>
	/// The handler receives the lookup and hands back a certificate through the ref Cert parameter.
	/// </summary>
	public delegate void TSBXAdESCertificateNeededEvent(
		object Sender,
		TElCertificateLookup Lookup, ref TElX509Certificate Cert);

	/// <summary>
	/// Retrieve handlers get a URI and the reference element, and return the fetched object and the
	/// ReleaseObj flag through ref parameters.
	/// </summary>
	public delegate void TSBXAdESRetrieveCRLEvent(
		object Sender,
		string URI,
		TElXMLCRLRef CRLRef, ref TElAbstractCRL CRL, ref bool ReleaseObj);

	public delegate void TSBXAdESRetrieveCertificateEvent(
		object Sender,
		string URI,
		TElXMLCertID CertID, ref TElX509Certificate Cert, ref bool ReleaseObj);

	public delegate void TSBXAdESRetrieveCertificateV2Event(
		object Sender,
		string URI,
		TElXMLCertIDV2 CertID, ref TElX509Certificate Cert, ref bool ReleaseObj);

	public delegate void TSBXAdESRetrieveOCSPResponseEvent(
		object Sender,
		string URI,
		TElXMLOCSPRef OCSPRef, ref TElOCSPResponse OCSPResponse, ref bool ReleaseObj);

	/// <summary>
	/// Store handlers receive the object and return its URI through the ref parameter.
	/// </summary>
	public delegate void TSBXAdESStoreCRLEvent(
		object Sender,
		TElAbstractCRL CRL, ref string URI);

	public delegate void TSBXAdESStoreCertificateEvent(
		object Sender,
		TElX509Certificate Cert, ref string URI);

	public delegate void TSBXAdESStoreOCSPResponseEvent(
		object Sender,
		TElOCSPResponse OCSPResponse, ref string URI);

	/// <summary>
	/// Ordered from 0 to 2, with invalid lowest and valid highest.
	/// </summary>
	public enum TSBXAdESValidity
	{
		xsvInvalid = 0,
		xsvIncomplete = 1,
		xsvValid = 2,
	}
}
namespace SBXMLSOAP
{
	public delegate void TSBXMLSOAPSignEvent(
		object Sender,
		TElXMLSigner Signer);

	/// <summary>
	/// Unknown is 0, so a status that was never set reads as Unknown.
	/// </summary>
	public enum TSBXMLSOAPSignatureValidationStatus
	{
		Unknown = 0,
		Valid = 1,
		InvalidSignature = 2,
		InvalidReferenceDigest = 3,
		NoKey = 4,
	}
}
namespace SBXMLSOAPSecurity
{
	/// <summary>
	/// None is the last value, 4, after the four placement choices.
	/// </summary>
	public enum TSBXMLWSSEmbedCertificate
	{
		InSignature = 0,
		InBinarySecurityToken = 1,
		InSignedBinarySecurityToken = 2,
		InBinarySecurityTokenAndSignature = 3,
		None = 4,
	}
}
namespace SBXMLSec
{
	/// <summary>
	/// Values 0 to 3 name the compatibility modes; Custom is 2 and ASN1 is 3.
	/// </summary>
	public enum TElXMLRDNCompatibilityMode
	{
		RFC = 0,
		DotNET = 1,
		Custom = 2,
		ASN1 = 3,
	}

	/// <summary>
	/// The handler gets the element, its nesting level and path, and can replace the whitespace
	/// before the start and end tags through the ref strings.
	/// </summary>
	public delegate void TSBXMLFormatElementEvent(
		object Sender,
		TElXMLDOMElement Element,
		int Level, string Path,
		ref string StartTagWhitespace, ref string EndTagWhitespace);

	/// <summary>
	/// The text is passed by ref so the handler can rewrite it in place.
	/// </summary>
	public delegate void TSBXMLFormatTextEvent(
		object Sender,
		ref string Text, short TextType, int Level, string Path);

	/// <summary>
	/// The handler sets DataProcessed by ref after feeding data to the given hash function.
	/// </summary>
	public delegate void TSBXMLReferenceProcessDataEvent(
		object Sender,
		TElHashFunction HashFunc, 
		short CanonicalizationMethod,
		ref bool DataProcessed);
}
namespace SBXMLSig
{
	/// <summary>
	/// The handler receives the hash bytes and returns the signed result through SignedHash.
	/// </summary>
	public delegate void TSBXMLRemoteSignEvent(
		object Sender,
		byte[] Hash,
		ref byte[] SignedHash);
}
namespace SBXMLEnc
{

	/// <summary>
	/// The handler gets the result of the previous attempt in PrevResult, returns a bool, and can
	/// supply key data through the ref KeyData.
	/// </summary>
	public delegate bool TSBXMLDecryptKeyDataEvent(
		object Sender,
		TElXMLDOMElement EncryptedData,
		TElXMLDecryptor Decryptor,
		int PrevResult,
		ref TElXMLKeyInfoData KeyData);
}
namespace SBXMLWSSCore
{
	/// <summary>
	/// Unknown is 3, after the three named token formats.
	/// </summary>
	public enum TSBXMLWSSETokenType
	{
		X509v3 = 0,
		PKCS7 = 1,
		X509PKIPathv1 = 2,
		Unknown = 3,
	}
}
