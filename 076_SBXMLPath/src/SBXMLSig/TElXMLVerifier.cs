/*
 * Verifies an XML-DSig signature found in a DOM tree. Load locates the Signature element (or an
 * AuthSignature element of the H003 namespace) and parses it. It then canonicalizes SignedInfo
 * into FSignedInfo, maps the SignatureMethod URI to a MAC or public-key method, and sorts the
 * references into FSignatureType. After Load, ValidateSignature checks the signature value over
 * those SignedInfo bytes, using either the HMAC key or the key material, and sets KeyDataNeeded
 * when the right key is missing. ValidateReferences recomputes each reference digest and compares
 * it with the stored one, and RemoveSignature detaches the loaded signature from its document.
 * Each public validation method checks the licence and then runs its ...Licensed counterpart.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace SBXMLSig
{
	using SBXMLSec;
	using SBXMLCore;
	using SBXMLAdESIntf;
	using SBXMLDefs;
	using SBUtils;
	using SBPublicKeyCrypto;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	public class TElXMLVerifier : TElXMLSigProcessor
	{
		#region Variables
		private bool FDisposed;
		protected TElXAdESVerifier FXAdESProcessor;
		/// <summary>
		/// Secret for the HMAC methods. When it is null, validating an HMAC signature sets
		/// KeyDataNeeded and returns false.
		/// </summary>
		protected TElXMLKeyInfoHMACData FHMACKey;
		/// <summary>
		/// Signature element found by Load. RemoveSignature detaches it and resets this field to
		/// null, so a second call throws.
		/// </summary>
		protected TElXMLDOMNode FSourceNode;
		/// <summary>
		/// Set by Load. The value 1 means no reference is same-document. Bit 2 means an untyped
		/// same-document reference named an element found by an id search from the signature. Bit 4
		/// means such an element was not found.
		/// </summary>
		protected short FSignatureType;
		protected bool FKeyDataNeeded;
		#endregion

		#region Methods
		protected void Clear()
		{
			// FReferences points into the signature's SignedInfo, so it is only dropped here, not
			// freed.
			FReferences = null;
			FKeyName = "";
			SBUtils.__Global.SetLength(ref FSignedInfo, 0);
			FSourceNode = null;
			object tmpobj = FSignature;
			SBUtils.__Global.FreeAndNil(ref tmpobj);
			FSignature = tmpobj as TElXMLSignature;
		}

		/// <summary>
		/// Compares the first Count bytes by OR-ing their XORs, so every byte is visited even after
		/// a mismatch. It returns false for a null array, for Count of zero or less, or when either
		/// array is shorter than Count.
		/// </summary>
		private static bool EqualBytes(byte[] A, byte[] B, int Count)
		{
			if (A == null || B == null || Count <= 0 || A.Length < Count || B.Length < Count)
				return false;
			int diff = 0;
			for (int i = 0; i < Count; i++)
				diff |= A[i] ^ B[i];
			return diff == 0;
		}

		protected TSBPublicKeyVerificationResult VerifyDSA(byte[] Buf, byte[] Sig, TElDSAKeyMaterial KeyMaterial)
		{
			// The digest is computed here and passed with InputIsHash set, so the crypto object
			// does not hash the data again.
			byte[] tmpdigest = SBXMLSec.__Global.CalculateDigest(Buf, 1, FCryptoProviderManager, null);
			TElDSAPublicKeyCrypto crypto = new TElDSAPublicKeyCrypto(5, FCryptoProviderManager, null);
			try
			{
				crypto.KeyMaterial = KeyMaterial;
				crypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.InputIsHash = true;
				crypto.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				// XML-DSig gives R and S as two halves; the crypto takes them DER encoded
				int half = (Sig == null) ? 0 : Sig.Length / 2, size = 0;
				byte[] der = null;
				// The first call, with a null buffer, only reports the size needed. The buffer is
				// then allocated and the call repeated to fill it.
				SBUtils.__Global.EncodeDSASignature(SBUtils.__Global.CloneArray(Sig, 0, half), SBUtils.__Global.CloneArray(Sig, half, half), ref der, ref size);
				der = new byte[size];
				SBUtils.__Global.EncodeDSASignature(SBUtils.__Global.CloneArray(Sig, 0, half), SBUtils.__Global.CloneArray(Sig, half, half), ref der, ref size);
				return crypto.VerifyDetached(tmpdigest, 0, tmpdigest == null ? 0 : tmpdigest.Length, der, 0, size);
			}
			finally
			{
				object tmpobj = crypto;
				SBUtils.__Global.FreeAndNil(ref tmpobj);
				crypto = tmpobj as TElDSAPublicKeyCrypto;
			}
		}

		protected TSBPublicKeyVerificationResult VerifyRSA(byte[] Buf, byte[] Sig, TElRSAKeyMaterial KeyMaterial, 
			short AMethod)
		{
			short digestMethod;
			int cryptoAlgorithm;
			// AMethod is the FSignatureMethod code set by Load. rsa-md5 gives 1, rsa-sha256 to
			// rsa-sha512 give 3 to 5, and rsa-ripemd160 gives 6. rsa-sha1, coded 2, falls through
			// to the default branch.
			switch (AMethod)
			{
				case 1:
					digestMethod = 0;
					cryptoAlgorithm = 2;
					break;
				case 3:
					digestMethod = 3;
					cryptoAlgorithm = 8;
					break;
				case 4:
					digestMethod = 4;
					cryptoAlgorithm = 9;
					break;
				case 5:
					digestMethod = 5;
					cryptoAlgorithm = 10;
					break;
				case 6:
					digestMethod = 6;
					cryptoAlgorithm = 13;
					break;
				default:
					digestMethod = 1;
					cryptoAlgorithm = 3;
					break;
			}
			byte[] tmpdigest = SBXMLSec.__Global.CalculateDigest(Buf, digestMethod, FCryptoProviderManager, null);
			TElRSAPublicKeyCrypto tmpcrypto = new TElRSAPublicKeyCrypto(cryptoAlgorithm, FCryptoProviderManager, null);
			try
			{
				tmpcrypto.KeyMaterial = KeyMaterial;
				tmpcrypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				tmpcrypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				tmpcrypto.InputIsHash = true;
				tmpcrypto.UseAlgorithmPrefix = true;
				tmpcrypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;

				return tmpcrypto.VerifyDetached(tmpdigest, 0, tmpdigest == null ? 0 : tmpdigest.Length, Sig, 
					0, Sig == null ? 0 : Sig.Length);
			}
			finally
			{
				object tmpobj = tmpcrypto;
				SBUtils.__Global.FreeAndNil(ref tmpobj);
				tmpcrypto = tmpobj as TElRSAPublicKeyCrypto;
			}
		}

		public void Load(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");

			TElXMLDOMElement tmpelem;
			// && binds tighter than ||. An element named Signature is used as is when it has the
			// XML-DSig namespace or the ds prefix; otherwise a Signature element is searched for
			// below it.
			if (Element.LocalName != "Signature" || Element.NamespaceURI != 
				"http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")
			{
				tmpelem = SBXMLSec.__Global.FindElementByName(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
				// When no Signature element is found, an element that is itself AuthSignature in
				// the H003 namespace is kept; otherwise one is searched for, and failing that the
				// call throws.
				if (tmpelem != null)
					Element = tmpelem;
				else if (Element.LocalName != "AuthSignature" || Element.NamespaceURI != "http://www.ebics.org/H003")
				{
					tmpelem = SBXMLSec.__Global.FindElementByName(Element, "AuthSignature", "http://www.ebics.org/H003");
					if (tmpelem != null)
						Element = tmpelem;
					else
						throw new EElXMLSecurityError("Invalid XML element.");
				}
			}

			Signature.LoadFromXML(Element);
			FCanonicalizationMethod = SBXMLUtils.__Global.URIToCanonicalizationMethod(Signature.SignedInfo.CanonicalizationMethod);
			FSignatureCompliance = Signature.SignatureCompliance;
			tmpelem = SBXMLSec.__Global.FindChildElementSig(Element, "SignedInfo");
			string tmpstr;
			if (tmpelem != null)
			{
				// The SignedInfo subtree is canonicalized where it sits in the source document.
				// Its UTF-8 bytes are what the signature value is checked against. If SignedInfo
				// is missing, FSignedInfo stays empty and validation returns false.
				tmpstr = tmpelem.GetOuterXMLCanonical(FCanonicalizationMethod);
				FSignedInfo = SBStrUtils.__Global.StrToUTF8(tmpstr);
			}

			// FSignatureMethodType 1 marks an HMAC method, with FMACMethod chosen. A value of 0
			// marks a public-key method, with FSignatureMethod chosen. Any other URI throws, but
			// the signature has already been loaded by then.
			tmpstr = Signature.SignedInfo.SignatureMethod.Algorithm;
			if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#hmac-md5")
			{
				FSignatureMethodType = 1;
				FMACMethod = 0;
			}
			else if (tmpstr == "http://www.w3.org/2000/09/xmldsig#hmac-sha1")
			{
				FSignatureMethodType = 1;
				FMACMethod = 1;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha224")
			{
				FSignatureMethodType = 1;
				FMACMethod = 2;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
			{
				FSignatureMethodType = 1;
				FMACMethod = 3;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384")
			{
				FSignatureMethodType = 1;
				FMACMethod = 4;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512")
			{
				FSignatureMethodType = 1;
				FMACMethod = 5;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#hmac-ripemd160")
			{
				FSignatureMethodType = 1;
				FMACMethod = 6;
			}
			else if (tmpstr == "http://www.w3.org/2000/09/xmldsig#dsa-sha1")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 0;
			}
			else if (tmpstr == "http://www.w3.org/2000/09/xmldsig#rsa-sha1")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 2;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#rsa-md5")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 1;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 3;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 4;
			}
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 5;
			}
			// The form without '#' is the one that earlier signatures of TElXMLSigner carry.
			else if (tmpstr == "http://www.w3.org/2001/04/xmldsig-more#rsa-ripemd160" || tmpstr == "http://www.w3.org/2001/04/xmldsig-more/rsa-ripemd160")
			{
				FSignatureMethodType = 0;
				FSignatureMethod = 6;
			}
			else
				throw new EElXMLSecurityError("Unsupported signature algorithm.");

			FKeyName = Signature.KeyInfo.KeyName;
			FReferences = Signature.SignedInfo.References;
			// The XAdES processor receives the qualifying properties, the SignedInfo,
			// SignatureValue and KeyInfo elements, and the same reference list.
			if (FXAdESProcessor != null)
				FXAdESProcessor.Load(Signature.FQualifyingProperties, Signature.FQualifyingPropertiesReferences, 
					Signature.SignedInfo.XMLElement, Signature.SignatureValue.XMLElement, Signature.KeyInfo.XMLElement, 
					FReferences);

			FSignatureType = 0;
			bool hasLocalRefs = false;
			for (int i = 0; i < FReferences.Count; i++)
			{
				TElXMLReference reference = FReferences[i];
				string tempURI = reference.URI;
				// An empty URI, or one starting with '#', counts as a same-document reference.
				if ((tempURI == null ? 0 : tempURI.Length) == 0 || reference.URI[0] == '#')
				{
					hasLocalRefs = true;
					try
					{
						tmpstr = SBXMLSec.__Global.ExtractIdFromLocalURI(reference.URI);
						// Only references typed as Object, Manifest, signature properties or
						// signed properties have their target node resolved here, ready for
						// digesting. Exceptions in this lookup are swallowed, so such a reference
						// is simply skipped.
						if (tmpstr != "" && 
							(reference.RefType == "http://www.w3.org/2000/09/xmldsig#Object" ||
							reference.RefType == "http://www.w3.org/2000/09/xmldsig#Manifest" ||
							reference.RefType == "http://www.w3.org/2000/09/xmldsig#SignatureProperties" ||
							reference.RefType == "http://www.w3.org/2000/02/xmldsig#SignatureProperty" ||
							reference.RefType == "http://uri.etsi.org/01903/v1.1.1#SignedProperties" ||
							reference.RefType == "http://uri.etsi.org/01903/v1.2.2#SignedProperties" ||
							reference.RefType == "http://uri.etsi.org/01903#SignedProperties"))
							reference.URINode = SBXMLSec.__Global.FindElementById(Element, tmpstr);
						else if (SBXMLSec.__Global.FindElementById(Element, tmpstr) != null)
							FSignatureType |= 2;
						else
							FSignatureType |= 4;
					}
					catch
					{
					}
				}
			}

			// With no same-document reference at all, the bits gathered above are replaced by the
			// plain value 1.
			if (!hasLocalRefs)
				FSignatureType = 1;
			FSourceNode = Element;
		}

		public bool ValidateSignature()
		{
			// Reset on every call, so this flag reflects only the latest validation attempt.
			FKeyDataNeeded = false;
			if (!TSBLicenseTypes.op_In((TSBLicenseType)11, SBUtils.__Global.GetLicense()))
				throw new ESecureBlackboxError("Your SecureBlackbox license key doesn't enable the requested functionality.");
			// Waits 1.5 seconds unless the version is 0 and the user name equals the company name,
			// then runs the actual check.
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			return ValidateSignatureLicensed();
		}

		/// <summary>What ValidateSignature does once the licence is checked.</summary>
		internal bool ValidateSignatureLicensed()
		{
			bool result = false;

			// With nothing loaded, or no SignedInfo bytes, the result is false and KeyDataNeeded
			// stays false.
			if (FSignature == null || (FSignedInfo == null ? 0 : FSignedInfo.Length) == 0)
				return result;
			byte[] tempValue = Signature.SignatureValue.Value;
			if ((tempValue == null ? 0 : tempValue.Length) == 0)
				return result;

			if (FSignatureMethodType == 1)
			{
				if (FHMACKey == null)
				{
					FKeyDataNeeded = true;
					return result;
				}

				byte[] tmphmac = CalculateHMAC(FSignedInfo, FHMACKey.Key, FMACMethod);
				byte[] sigValue = Signature.SignatureValue.FValue;
				// HMACOutputLength is in bits, and the first outputLength/8 bytes are compared.
				// For HMAC-SHA256, hmacBits is 256, so a value of 128 compares 16 bytes, while 64
				// fails the 80-bit minimum and 300 exceeds 256; both return false.
				int hmacBits = (tmphmac == null ? 0 : tmphmac.Length) * 8;
				int outputLength = Signature.SignedInfo.SignatureMethod.HMACOutputLength;
				if (outputLength > 0)
				{
					if (outputLength < 80 || outputLength < hmacBits / 2 || outputLength > hmacBits)
						return result;
					result = EqualBytes(sigValue, tmphmac, outputLength / 8);
				}
				else
					result = sigValue != null && tmphmac != null && sigValue.Length == tmphmac.Length &&
						EqualBytes(sigValue, tmphmac, tmphmac.Length);
			}
			else
			{
				UpdateKeyMaterial(false);
				if (FSignatureMethod == 0)
				{
					// Key material of the wrong kind counts as missing. KeyDataNeeded is set and
					// false returned, so the caller can supply a key and call again.
					if (!(FKeyMaterial is TElDSAKeyMaterial))
					{
						FKeyDataNeeded = true;
						return result;
					}
					result = VerifyDSA(FSignedInfo, Signature.SignatureValue.FValue, FKeyMaterial as TElDSAKeyMaterial) == 
						TSBPublicKeyVerificationResult.pkvrSuccess;
				}
				else
				{
					if (!(FKeyMaterial is TElRSAKeyMaterial))
					{
						FKeyDataNeeded = true;
						return result;
					}
					result = VerifyRSA(FSignedInfo, Signature.SignatureValue.FValue, FKeyMaterial as TElRSAKeyMaterial, 
						FSignatureMethod) == TSBPublicKeyVerificationResult.pkvrSuccess;
				}
			}
			return result;
		}

		/// <summary>
		/// True when every reference of the signature checks against its digest value.
		/// </summary>
		public bool ValidateReferences()
		{
			// Goes through the public ValidateReference, so the licence check runs once for each
			// reference. The loop stops at the first failing reference.
			for (int i = 0; i < FReferences.Count; i++)
				if (!ValidateReference(FReferences[i]))
					return false;
			return true;
		}

		/// <summary>What ValidateReferences does past ValidateReference's licence check.</summary>
		internal bool ValidateReferencesLicensed()
		{
			// Same loop as ValidateReferences, but it calls the unchecked per-reference method.
			for (int i = 0; i < FReferences.Count; i++)
				if (!ValidateReferenceLicensed(FReferences[i]))
					return false;
			return true;
		}

		public bool ValidateReference(TElXMLReference Reference)
		{
			if (!TSBLicenseTypes.op_In((TSBLicenseType)11, SBUtils.__Global.GetLicense()))
				throw new ESecureBlackboxError("Your SecureBlackbox license key doesn't enable the requested functionality.");
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			return ValidateReferenceLicensed(Reference);
		}

		/// <summary>What ValidateReference does once the licence is checked.</summary>
		internal bool ValidateReferenceLicensed(TElXMLReference Reference)
		{
			bool result = false;

			if (Reference != null)
			{
				byte[] tempURIData = Reference.URIData;
				// The target is resolved only when neither a node nor raw data is already attached
				// to the reference.
				if (Reference.URINode == null && (tempURIData == null ? 0 : tempURIData.Length) == 0)
				{
					try
					{
						string tmpid = SBXMLSec.__Global.ExtractIdFromLocalURI(Reference.URI);
						// a same-document reference may point outside the signature (the enveloping
						// element of an enveloped signature): the search starts at the top element
						TElXMLDOMElement top = Signature.XMLElement;
						while (top.ParentNode is TElXMLDOMElement)
							top = (TElXMLDOMElement)top.ParentNode;
						if ((tmpid == null ? 0 : tmpid.Length) > 0)
							Reference.URINode = SBXMLSec.__Global.FindElementById(top, tmpid);
					}
					catch
					{
					}
				}

				// UpdateDigestValue overwrites Reference.DigestValue, so the stated digest is
				// saved first and restored at the end. The reference therefore keeps the value the
				// document gave.
				byte[] tmpdigest = Reference.DigestValue;
				try
				{
					// The default computation is tried first, then modes 1 and 2 in turn; the
					// first match ends the search. Any exception here leaves the result false.
					Reference.UpdateDigestValue(FCryptoProviderManager, null);
					result = SBUtils.__Global.CompareMem(tmpdigest, Reference.DigestValue);
					if (!result)
					{
						Reference.UpdateDigestValue(1, FCryptoProviderManager, null);
						result = SBUtils.__Global.CompareMem(tmpdigest, Reference.DigestValue);
						if (!result)
						{
							Reference.UpdateDigestValue(2, FCryptoProviderManager, null);
							result = SBUtils.__Global.CompareMem(tmpdigest, Reference.DigestValue);
						}
					}
				}
				catch
				{
				}
				Reference.DigestValue = tmpdigest;
			}
			else
			{
				// A null Reference validates every reference through the public method, stopping
				// at the first failure. An empty list gives true.
				result = true;
				for (int i = 0; i < References.Count; i++)
				{
					if (References[i] != null)
						result = ValidateReference(References[i]);
					if (!result)
						break;
				}
			}
			return result;
		}

		public void RemoveSignature()
		{
			if (FSourceNode == null)
				throw new EElXMLSecurityError("Signature not loaded or already removed.");

			TElXMLDOMNode parent;
			// Without bit 2, the signature element is simply removed from its parent.
			if ((FSignatureType & 2) == 0)
			{
				parent = FSourceNode.ParentNode;
				parent.RemoveChild(FSourceNode);
			}
			else
			{
				parent = FSourceNode.ParentNode;
				for (int i = 0; i < Signature.Objects.Count; i++)
				{
					TElXMLObject obj = Signature.Objects[i];
					for (int j = 0; j < obj.DataList.Count; j++)
					{
						if (obj.DataList[j] is TElXMLDOMNode)
						{
							TElXMLDOMNode node = obj.DataList[j] as TElXMLDOMNode;
							// && binds tighter than ||. Non-element nodes are kept, and so are
							// elements other than QualifyingProperties and
							// QualifyingPropertiesReferences. Copies of the kept nodes are
							// inserted before the signature in their original order, and then the
							// signature element is removed.
							if (node.NodeType != 1 || node.LocalName != "QualifyingProperties" && 
								node.LocalName != "QualifyingPropertiesReferences")
								parent.InsertBefore(node.CloneNode(true), FSourceNode);
						}
					}
				}
				parent.RemoveChild(FSourceNode);
			}
			FSourceNode = null;
		}
		#endregion

		protected override void Dispose(bool Disposing)
		{
			// Repeated calls return at once. The base class's Dispose still runs on the first
			// call, even if Clear throws.
			if (FDisposed)
				return;

			try
			{
				if (Disposing)
					Clear();
				FDisposed = true;

			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		#region Properties
		public TElXMLKeyInfoHMACData HMACKey
		{
			get
			{
				return FHMACKey;
			}
			set
			{
				FHMACKey = value;
			}
		}

		public TElXMLReferenceList References
		{
			get
			{
				return FReferences;
			}
		}

		public short CanonicalizationMethod
		{
			get
			{
				return FCanonicalizationMethod;
			}
		}

		public short SignatureType
		{
			get
			{
				return FSignatureType;
			}
		}

		public short SignatureCompliance
		{
			get
			{
				return FSignatureCompliance;
			}
		}

		public short SignatureMethodType
		{
			get
			{
				return FSignatureMethodType;
			}
		}

		public short MACMethod
		{
			get
			{
				return FMACMethod;
			}
		}

		public short SignatureMethod
		{
			get
			{
				return FSignatureMethod;
			}
		}

		public bool KeyDataNeeded
		{
			get
			{
				return FKeyDataNeeded;
			}
		}

		public string KeyName
		{
			get
			{
				return FKeyName;
			}
		}

		public TElXAdESVerifier XAdESProcessor
		{
			get
			{
				return FXAdESProcessor;
			}
			set
			{
				FXAdESProcessor = value;
			}
		}
		#endregion

		#region Constructor and destructor
		public TElXMLVerifier(Component AOwner) : base(AOwner)
		{
		}

		public TElXMLVerifier() : this(null)
		{
		}
		#endregion
	}
}
