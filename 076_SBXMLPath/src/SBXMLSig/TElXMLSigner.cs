/*
 * Builds an XML-DSig signature over a list of references and writes it into a DOM tree, optionally
 * with XAdES qualifying properties and time stamps. Sign (or GenerateSignature) runs first: after
 * a licence check, SignLicensed resets state, maps the chosen method codes to algorithm URIs,
 * attaches the shared reference list and XAdES properties, and checks the key. Save then places
 * the signature element, recomputes reference digests, canonicalizes SignedInfo into FSignedInfo
 * and signs it with HMAC, DSA or RSA, before handing the result to the XAdES processor for time
 * stamps. Clear unlinks the shared lists before freeing the signature, and Dispose calls it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
namespace SBXMLSig{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(true)]
	public partial class TElXMLSigner : TElXMLSigProcessor{
		/// <summary>
		/// Set once Dispose has run, so a second Dispose does not call Clear again.
		/// </summary>
		private bool FDisposed;
		/// <summary>
		/// Optional. When set, SignLicensed links its qualifying properties into the signature and
		/// Save asks it for time stamps; Clear compares against it by identity to unlink them.
		/// </summary>
		protected SBXMLAdESIntf.TElXAdESSigner FXAdESProcessor;
		/// <summary>
		/// Placement chosen in Save: 2 wraps the given element in an Object inside the signature
		/// and puts the signature in its place, 2 and 4 both need a node, and any other value
		/// appends the signature under the node.
		/// </summary>
		protected short FSignatureType;
		/// <summary>
		/// Defaults to true in the constructor; when true, SignLicensed writes the key data into
		/// KeyInfo.
		/// </summary>
		protected bool FIncludeKey;
		/// <summary>
		/// Save builds a formatter only when this or FOnFormatText has a handler; otherwise
		/// elements are saved without one.
		/// </summary>
		protected SBXMLSec.TSBXMLFormatElementEvent FOnFormatElement;
		protected SBXMLSec.TSBXMLFormatTextEvent FOnFormatText;
		/// <summary>
		/// Stores the signature of Buf, the UTF-8 canonical SignedInfo from Save, in
		/// SignatureValue. Method type 1 means HMAC with the key from KeyData; otherwise method 0
		/// picks DSA and any other value RSA, each after checking that the key material has the
		/// matching type. With FAsyncSign set, nothing is stored here.
		/// </summary>
		protected void CalculateSignatureValue(System.Byte[] Buf){
			if (FAsyncSign) return;
			if (FSignatureMethodType == 1){
				if(!(KeyData is SBXMLSec.TElXMLKeyInfoHMACData)){
					throw new SBXMLDefs.EElXMLSecurityError("HMAC key data expected.");
				}
				Signature.SignatureValue.Value = CalculateHMAC(Buf, (KeyData as SBXMLSec.TElXMLKeyInfoHMACData).Key, FMACMethod);
			}else if (FSignatureMethod == 0){
				if(!(FKeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)){
					throw new SBXMLDefs.EElXMLSecurityError("DSA key data expected.");
				}
				Signature.SignatureValue.Value = SignDSA(Buf, FKeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial);
			}else{
				if(!(FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial)){
					throw new SBXMLDefs.EElXMLSecurityError("RSA key data expected.");
				}
				Signature.SignatureValue.Value = SignRSA(Buf, FKeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial, FSignatureMethod);
			}
		}

		/// <summary>
		/// Checks, without signing, that key and method fit: HMAC needs HMAC key data and a MAC
		/// method from 0 to 6, DSA (method 0) needs DSA key material, and RSA needs RSA key
		/// material and a method from 1 to 6, the same set SignRSA accepts.
		/// </summary>
		protected void TestSigning(){
			if (FSignatureMethodType == 1){
				if(!(KeyData is SBXMLSec.TElXMLKeyInfoHMACData)){
					throw new SBXMLDefs.EElXMLSecurityError("HMAC key data expected.");
				}
				if((FMACMethod != 0) && (FMACMethod != 1) && (FMACMethod != 2) && (FMACMethod != 3) && (FMACMethod != 4) && (FMACMethod != 5) && (FMACMethod != 6)){
					throw new SBXMLDefs.EElXMLSecurityError("HMAC method not supported.");
				}
			}else if (FSignatureMethod == 0){
				if(!(FKeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)){
					throw new SBXMLDefs.EElXMLSecurityError("DSA key data expected.");
				}
			}else{
				if(!(FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial)){
					throw new SBXMLDefs.EElXMLSecurityError("RSA key data expected.");
				}
				if((FSignatureMethod != 2) && (FSignatureMethod != 1) && (FSignatureMethod != 3) && (FSignatureMethod != 4) && (FSignatureMethod != 5) && (FSignatureMethod != 6)){
					throw new SBXMLDefs.EElXMLSecurityError("Signature method not supported for this type of the certificate.");
				}
			}
		}

		/// <summary>
		/// Drops the signature built by the last Sign. The references list and the XAdES properties
		/// belong to the signer and its XAdES processor and are only lent to the signature, so each
		/// is unlinked, if it is still the same object, before FreeAndNil; FSignedInfo is emptied
		/// too.
		/// </summary>
		protected void Clear(){
			if(FSignature != null && FSignature.FSignedInfo != null && FSignature.FSignedInfo.FReferences == FReferences){
				FSignature.FSignedInfo.FReferences = null;
			}
			if(FSignature != null && FXAdESProcessor != null){
				if(FSignature.FQualifyingProperties == FXAdESProcessor.QualifyingProperties){
					FSignature.FQualifyingProperties = null;
				}
				if(FSignature.FQualifyingPropertiesReferences == FXAdESProcessor.QualifyingPropertiesReferences){
					FSignature.FQualifyingPropertiesReferences = null;
				}
			}
			// FreeAndNil takes an object by ref, so the field goes through a temporary and back;
			// afterwards FSignature is null.
			object tmpRefParam0 = FSignature;
			SBUtils.__Global.FreeAndNil(ref tmpRefParam0);
			FSignature = tmpRefParam0 as TElXMLSignature;
			SBUtils.__Global.SetLength(ref FSignedInfo, 0);
		}

		/// <summary>
		/// Hashes Buf with the same digest id and hash constant that SignRSA uses for rsa-sha1,
		/// matching the dsa-sha1 URI written by SignLicensed. It then signs that hash and returns R
		/// and S laid out as two fixed-width halves.
		/// </summary>
		protected System.Byte[] SignDSA(System.Byte[] Buf, SBPublicKeyCrypto.TElDSAKeyMaterial KeyMaterial){
			System.Byte[] Result = default(System.Byte[]);
			SBUtils.__Global.SetLength(ref Result, 0);
			System.Byte[] _result = SBXMLSec.__Global.CalculateDigest(Buf, 1, FCryptoProviderManager, null);
			SBPublicKeyCrypto.TElDSAPublicKeyCrypto Crypto = new SBPublicKeyCrypto.TElDSAPublicKeyCrypto(5, FCryptoProviderManager,null);
			try{
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				Crypto.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				Crypto.InputIsHash = true;
				Crypto.HashAlgorithm = 0x7101;
				int Count = 0;
				// The first call, made with an empty Result, sets Count; Result is resized to it
				// and the second call fills it. SignRSA uses the same two-step pattern.
				Crypto.SignDetached(_result, 0, (_result == null) ? 0 : _result.Length, ref Result, 0, ref Count);
				SBUtils.__Global.SetLength(ref Result, Count);
				Crypto.SignDetached(_result, 0, (_result == null) ? 0 : _result.Length, ref Result, 0, ref Count);
				SBUtils.__Global.SetLength(ref Result, Count);
				// XML-DSig writes R and S (DER from the crypto) as two big-endian values of Q's size
				System.Byte[] R = null, S = null;int RSize = 0, SSize = 0, Half = KeyMaterial.QBits >> 3;
				SBUtils.__Global.DecodeDSASignature(Result, ref R, ref RSize, ref S, ref SSize);
				// Each value is right-aligned behind leading zero bytes: with QBits 160, Half is
				// 20 and Result is 40 bytes, so an R of 19 bytes goes to offset 1 and an S of 20
				// bytes to offset 20.
				Result = new System.Byte[2 * Half];
				SBUtils.__Global.Move(R, 0, Result, Half - RSize, RSize);
				SBUtils.__Global.Move(S, 0, Result, 2 * Half - SSize, SSize);
			}finally{
				// The crypto object is freed even if signing throws.
				object tmpRefParam1 = Crypto;
				SBUtils.__Global.FreeAndNil(ref tmpRefParam1);
				Crypto = tmpRefParam1 as SBPublicKeyCrypto.TElDSAPublicKeyCrypto;
			}
			return Result;
		}

		/// <summary>
		/// Maps the signature method code to a crypto algorithm, a digest id for CalculateDigest
		/// and a hash constant. For example, 3 (rsa-sha256 in SignLicensed) gives 8, 3 and 0x7104,
		/// and codes outside 1 to 6 throw. The digest is signed as PKCS#1 with the algorithm
		/// prefix.
		/// </summary>
		protected System.Byte[] SignRSA(System.Byte[] Buf, SBPublicKeyCrypto.TElRSAKeyMaterial KeyMaterial, short AMethod){
			System.Byte[] Result = default(System.Byte[]);
			SBUtils.__Global.SetLength(ref Result, 0);
			int Alg = 0;short HashAlg = 0;int Hash = 0;
			switch(AMethod){
				case 2:
					Alg = 3;
					HashAlg = 1;
					Hash = 0x7101;
					break;
				case 1:
					Alg = 2;
					HashAlg = 0;
					Hash = 0x7102;
					break;
				case 3:
					Alg = 8;
					HashAlg = 3;
					Hash = 0x7104;
					break;
				case 4:
					Alg = 9;
					HashAlg = 4;
					Hash = 0x7105;
					break;
				case 5:
					Alg = 10;
					HashAlg = 5;
					Hash = 0x7106;
					break;
				case 6:
					Alg = 13;
					HashAlg = 6;
					Hash = 0x7109;
					break;
				default:
					throw new SBXMLDefs.EElXMLSecurityError("Signature method not supported for this type of the certificate.");
			}
			// Hashing happens here, not in the crypto object, which InputIsHash tells that its
			// input is already the digest.
			System.Byte[] _result = SBXMLSec.__Global.CalculateDigest(Buf, HashAlg, FCryptoProviderManager, null);
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto Crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(Alg, FCryptoProviderManager,null);
			try{
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				Crypto.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				Crypto.InputIsHash = true;
				Crypto.HashAlgorithm = Hash;
				Crypto.UseAlgorithmPrefix = true;
				Crypto.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				int Count = 0;
				Crypto.SignDetached(_result, 0, (_result == null) ? 0 : _result.Length, ref Result, 0, ref Count);
				SBUtils.__Global.SetLength(ref Result, Count);
				Crypto.SignDetached(_result, 0, (_result == null) ? 0 : _result.Length, ref Result, 0, ref Count);
				SBUtils.__Global.SetLength(ref Result, Count);
			}finally{
				object tmpRefParam1 = Crypto;
				SBUtils.__Global.FreeAndNil(ref tmpRefParam1);
				Crypto = tmpRefParam1 as SBPublicKeyCrypto.TElRSAPublicKeyCrypto;
			}
			return Result;
		}

		/// <summary>
		/// Zero is refused, so a signer always has some canonicalization method; the constructor
		/// starts with 1.
		/// </summary>
		protected void SetCanonicalizationMethod(short Value){
			if (Value == 0){
				throw new SBXMLDefs.EElXMLSecurityError("No canonicalization method used.");
			}
			FCanonicalizationMethod = Value;
		}
		/// <summary>
		/// Runs once. Clear runs only for an explicit dispose, and the base class is disposed even
		/// if Clear throws.
		/// </summary>
		protected override void Dispose(bool Disposing){
			if(!FDisposed){
				try{
					if(Disposing){
						Clear();
					}
					FDisposed = true;
				}finally{
					base.Dispose(Disposing);
				}
			}
		}
		/// <summary>
		/// Sets the defaults a new signer relies on: canonicalization 1, the key included in
		/// KeyInfo, and an empty references list.
		/// </summary>
		public TElXMLSigner(System.ComponentModel.Component AOwner):base(AOwner){
			FCanonicalizationMethod = 1;
			FIncludeKey = true;
			// Callers (055, 037) add to References straight away.
			FReferences = new SBXMLSec.TElXMLReferenceList();
		}

		public TElXMLSigner():this(null){
		}

		/// <summary>
		/// Checks that the licence includes XML. It then waits 1.5 seconds when GetVersion is
		/// non-zero or the user name differs from the company name, before building the signature
		/// in SignLicensed. Save must run afterwards to compute the digests and the signature
		/// value.
		/// </summary>
		public void Sign(){
			if(!SBUtils.TSBLicenseTypes.op_In(SBUtils.TSBLicenseType.ltXML, SBUtils.__Global.GetLicense())){
				throw new SBUtils.ESecureBlackboxError("Your SecureBlackbox license key doesn't enable the requested functionality.");
			}
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())){
				System.Threading.Thread.Sleep(1500);
			}
			SignLicensed();
		}

		/// <summary>The signature as Sign makes it; Save then computes its value.</summary>
		public void GenerateSignature(){
			Sign();
		}

		/// <summary>What Sign does once the licence is checked.</summary>
		internal void SignLicensed(){
			// Clear comes first, so each Sign starts from a fresh signature and the previous
			// signature's lists are unlinked.
			Clear();
			if (FKeyData == null){
				throw new SBXMLDefs.EElXMLSecurityError("No key data available.");
			}
			Signature.SignedInfo.CanonicalizationMethod = SBXMLUtils.__Global.CanonicalizationMethodToURI(FCanonicalizationMethod);
			Signature.SignatureCompliance = FSignatureCompliance;
			if (FSignatureCompliance == 1){
				Signature.SignaturePrefix = "";
			}
			string Algorithm;
			// Method type 1 selects HMAC and writes its URI plus the output length from
			// HMACOutputLengthes. Any other type uses FSignatureMethod, where 0 is DSA and 1 to 6
			// are RSA with different hashes.
			if (FSignatureMethodType == 1){
				switch(FMACMethod){
					case 0:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-md5";
						break;
					case 1:
						Algorithm = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
						break;
					case 2:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha224";
						break;
					case 3:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256";
						break;
					case 4:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384";
						break;
					case 5:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512";
						break;
					case 6:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-ripemd160";
						break;
					default:
						throw new SBXMLDefs.EElXMLSecurityError("HMAC method not supported.");
				}
				Signature.SignedInfo.SignatureMethod.Algorithm = Algorithm;
				// FMACMethod is within 0 to 6 here, since the switch has thrown for any other
				// value.
				Signature.SignedInfo.SignatureMethod.HMACOutputLength = __Global.HMACOutputLengthes[FMACMethod];
			}else{
				switch(FSignatureMethod){
					case 0:
						Algorithm = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
						break;
					case 2:
						Algorithm = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
						break;
					case 1:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
						break;
					case 3:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
						break;
					case 4:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
						break;
					case 5:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
						break;
					case 6:
						Algorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-ripemd160";
						break;
					default:
						throw new SBXMLDefs.EElXMLSecurityError("Signature method not supported.");
				}
				Signature.SignedInfo.SignatureMethod.Algorithm = Algorithm;
			}
			// The same list object is shared, not copied. Clear later recognises it by identity,
			// and references added to References after Sign are seen by Save.
			Signature.SignedInfo.References = FReferences;
			if (FXAdESProcessor != null){
				// Qualifying properties come from the XAdES processor. Once the
				// signature-properties reference is set up, its digest method is taken from the
				// processor's SignedPropertiesReferenceDigestMethod.
				Signature.FQualifyingProperties = FXAdESProcessor.QualifyingProperties;
				Signature.FQualifyingPropertiesReferences = FXAdESProcessor.QualifyingPropertiesReferences;
				Signature.SetSignaturePropertiesReference();
				if ((FXAdESProcessor is SBXMLAdESIntf.TElXAdESSigner XS) && (Signature.SignedInfo.SigPropRef != null))
					Signature.SignedInfo.SigPropRef.DigestMethod = XS.SignedPropertiesReferenceDigestMethod;
			}
			// Only the public-key path refreshes key material; HMAC takes its key from KeyData.
			if (FSignatureMethodType == 0){
				UpdateKeyMaterial(true);
			}
			// Asynchronous signing skips the key check, matching CalculateSignatureValue, which
			// stores no value in that mode.
			if (!FAsyncSign) TestSigning();
			if (FIncludeKey){
				Signature.KeyInfo.SetKeyData(KeyData, true); // Sign has checked the licence
			}
			Signature.KeyInfo.KeyName = FKeyName;
		}

		/// <summary>
		/// Writes the signature built by Sign into Node's document and fills in digests and the
		/// signature value; FSignature is read directly, so Sign must have run first. Node may be a
		/// document, an element or null, and null makes a new document. On return, Node is the
		/// signature element when it was null or SignatureType is 2, and is unchanged otherwise.
		/// </summary>
		public void Save(ref SBXMLCore.TElXMLDOMNode Node){
			SBXMLCore.TElXMLDOMDocument doc;
			if ((Node != null) && (Node is SBXMLCore.TElXMLDOMDocument)){
				doc = Node as SBXMLCore.TElXMLDOMDocument;
			}else if (Node != null){
				doc = Node.OwnerDocument;
			}else{
				doc = new SBXMLCore.TElXMLDOMDocument();
			}
			SBXMLCore.TElXMLDOMElement Root;
			SBXMLCore.TElXMLDOMElement SignedInfo;
			SBXMLCore.TElXMLDOMElement Tmp;
			TElXMLObject O;
			SBXMLSec.TElXMLReference R;
			SBXMLSec.TElXMLFormatter Formatter;
			System.Byte[] Buf;
			string s;
			// A formatter is built only when a formatting handler is attached; each save below has
			// a plain SaveToXML path for when it is null.
			if((FOnFormatText != null) || (FOnFormatElement != null)){
				Formatter = new SBXMLSec.TElXMLFormatter();
				Formatter.OnFormatElement = FOnFormatElement;
				Formatter.OnFormatText = FOnFormatText;
			}else{
				Formatter = null;
			}
			try{
				// XAdES versions 1 and 2 need Id attributes to point at. Empty IDs on SignedInfo,
				// on each reference and on the signed-properties reference get random ones, such
				// as "Ref-" followed by a number up to 0x7FFFFFFF.
				if (FSignature.FQualifyingProperties != null && ((FSignature.FQualifyingProperties.XAdESVersion == 1) || (FSignature.FQualifyingProperties.XAdESVersion == 2))){
					if (string.IsNullOrEmpty(FSignature.SignedInfo.ID))
						FSignature.SignedInfo.ID = "SignedInfo-" + SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate(0x7FFFFFFF));
					if (FReferences != null){
						int I;
						int LastIndex = FReferences.Count - 1;
						for (I = 0; I <= LastIndex; ++I){
							R = FReferences[I];
							if (string.IsNullOrEmpty(R.ID))
								R.ID = "Ref-" + SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate(0x7FFFFFFF));
						}
					}
					if ((!FSignature.QualifyingProperties.SignedProperties.IsEmpty()) && string.IsNullOrEmpty(FSignature.SignedInfo.FSigPropRef.ID))
						FSignature.SignedInfo.FSigPropRef.ID = "Ref-" + SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate(0x7FFFFFFF));
				}
				if (Node != null){
					// Enveloping: Node goes into an Object with FEnvelopingObjectID. It is a copy
					// when Node sits in a parent, because the original is then replaced there by
					// the signature. The Object is removed from Signature.Objects once the XML is
					// built, so the saved element keeps it but the signature model does not.
					if (FSignatureType == 2){
						// Invalid enveloped signature for standalone element
						if (Node is SBXMLCore.TElXMLDOMDocument){
							throw new SBXMLDefs.EElXMLSecurityError("Invalid XML element.");
						}
						O = new TElXMLObject();
						O.ID = FEnvelopingObjectID;
						if (Node.ParentNode != null) O.DataList.Add(Node.CloneNode(true));
						else O.DataList.Add(Node);
						int index = Signature.Objects.Add(O);
						if (Formatter != null){
							Root = Formatter.AppendElement(null,Signature, doc);
						}else{
							Root = Signature.SaveToXML(doc);
						}
						if (Node.ParentNode != null) Node.ParentNode.ReplaceChild(Root, Node);
						Node = Root;
						Signature.Objects.Delete(index);
					}else{
						if (Formatter != null){
							Root = Formatter.AppendElement(null,Signature, doc);
						}else{
							Root = Signature.SaveToXML(doc);
						}
						// NodeType 3 is a text node. When the last child is whitespace-only text,
						// the signature goes before it, so that trailing whitespace stays last.
						if ((Node.LastChild != null) && (Node.LastChild.NodeType == 3) && string.IsNullOrEmpty(SBUtils.__Global.Trim(Node.LastChild.NodeValue))){
							Node.InsertBefore(Root, Node.LastChild);
						}else{
							Node.AppendChild(Root);
						}
					}
				}else {
					// Without a node, types 2 and 4 throw; otherwise the signature becomes a
					// top-level child of the new document.
					if (FSignatureType == 2 || FSignatureType == 4){
						throw new SBXMLDefs.EElXMLSecurityError("No XML element available.");
					}
					if (Formatter != null){
						Root = Formatter.AppendElement(null,Signature, doc);
					}else{
						Root = Signature.SaveToXML(doc);
					}
					doc.AppendChild(Root);
					Node = Root;
				}
				// SignedInfo is located in the saved tree; if it is missing, Save stops without
				// computing digests or a value.
				SignedInfo = SBXMLSec.__Global.FindChildElementSig(Root, "SignedInfo");
				if (SignedInfo == null){
					return;
				}
				if (FReferences != null){
					int I;
					int LastIndex = FReferences.Count - 1;
					for (I = 0; I <= LastIndex; ++I){
						R = FReferences[I];
						// A URI that is no local "#id" (a detached file or package part) names no element here.
						s = (string.IsNullOrEmpty(R.URI) || R.URI[0] != '#') ? "" : SBXMLSec.__Global.ExtractIdFromLocalURI(R.URI);
						if (s != "") Tmp = SBXMLSec.__Global.FindElementById(Root, s);
						else Tmp = null;
						// A reference is redigested when it has no digest yet or its local target
						// was found in the saved tree. A reference that already carries a digest
						// and whose target is not found keeps its value. The newly saved reference
						// element replaces the old one in SignedInfo.
						if ((R.DigestValue == null) || (R.DigestValue.Length == 0) || (Tmp != null)){
							R.URINode = Tmp;
							R.UpdateDigestValue(FCryptoProviderManager,null);
							Tmp = R.XMLElement;
							if (Formatter != null){
								// The formatter gets the ancestor chain, Root then SignedInfo,
								// before appending the reference, and is cleared afterwards so the
								// next save starts empty.
								Formatter.Push(Root);
								Formatter.Push(SignedInfo);
								SignedInfo.ReplaceChild(Formatter.AppendElement(null,R, doc), Tmp);
								Formatter.Clear();
							}else{
								SignedInfo.ReplaceChild(R.SaveToXML(doc), Tmp);
							}
						}
					}
				}
				// With non-empty signed properties, XAdES 1 also needs Id attributes on the signed
				// signature properties and signed data object properties elements. These are set
				// first, and then the signed-properties digest is recomputed.
				if (FSignature.FQualifyingProperties != null && !FSignature.QualifyingProperties.SignedProperties.IsEmpty()){
					if (FSignature.FQualifyingProperties.XAdESVersion == 1 && (FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement != null) && string.IsNullOrEmpty(FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement.get_AttribStringsDefault("Id"))){
						FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement.set_AttribStringsDefault("Id","SignedSignatureProperties-" + SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate(0x7FFFFFFF)));
					}
					if (FSignature.FQualifyingProperties.XAdESVersion == 1 && (FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement != null) && string.IsNullOrEmpty(FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.get_AttribStringsDefault("Id"))){
						FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.set_AttribStringsDefault("Id","SignedDataObjectProperties-" + SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate(0x7FFFFFFF)));
					}
					// The old digest is kept for comparison. Only when the new one differs is the
					// DigestValue element's text replaced with its Base64 form.
					Buf = FSignature.SignedInfo.FSigPropRef.DigestValue;
					FSignature.SignedInfo.FSigPropRef.UpdateDigestValue(FCryptoProviderManager,null);
					if (!SBUtils.__Global.CompareMem(Buf, FSignature.SignedInfo.FSigPropRef.DigestValue)){
						Tmp = FSignature.SignedInfo.FSigPropRefDigestElement;
						while (Tmp.LastChild != null){
							Tmp.RemoveChild(Tmp.LastChild);
						}
						s = SBXMLSec.__Global.ConvertToBase64String(FSignature.SignedInfo.FSigPropRef.DigestValue);
						if (Formatter != null){
							Formatter.Push(null);
							Formatter.Push(Root);
							Formatter.Push(SignedInfo);
							Formatter.Push(Tmp.ParentNode as SBXMLCore.TElXMLDOMElement);
							Formatter.Push(Tmp);
							Formatter.AppendText(Tmp, s, 1);
							Formatter.Clear();
						}else
							SBXMLSec.__Global.AddTextToXMLElement(s, Tmp);
					}
				}
				// SignedInfo is canonicalized only after every digest above is in place, since
				// those digests are part of the signed bytes; the UTF-8 result is kept in
				// FSignedInfo.
				s = SignedInfo.GetOuterXMLCanonical(FCanonicalizationMethod);
				Buf = SBStrUtils.__Global.StrToUTF8(s);
				// A time stamp needs the SignatureValue to have an Id, so a random one is set on
				// the model and on its existing element. SignatureValue is not part of SignedInfo,
				// so this does not alter the signed bytes.
				if (FXAdESProcessor != null && FXAdESProcessor.TSPClient != null && string.IsNullOrEmpty(FSignature.SignatureValue.ID)){
					FSignature.SignatureValue.ID = "SignatureValue-" + SBStrUtils.__Global.IntToStr((int)SBRandom.__Global.SBRndGenerate(0x7FFFFFFF));
					if (FSignature.SignatureValue.XMLElement != null) FSignature.SignatureValue.XMLElement["Id"] = FSignature.SignatureValue.ID;
				}
				FSignedInfo = Buf;
				CalculateSignatureValue(FSignedInfo);
				// The element saved with the rest of the signature is replaced by one saved after
				// CalculateSignatureValue has set the value.
				Tmp = FSignature.SignatureValue.XMLElement;
				if (Formatter != null){
					Formatter.Push(null);
					Formatter.Push(Root);
					Root.ReplaceChild(FSignature.SignatureValue.SaveToXML(doc,Formatter), Tmp);
					Formatter.Clear();
				}else{
					Root.ReplaceChild(FSignature.SignatureValue.SaveToXML(doc), Tmp);
				}
				// With a TSP client, the SignatureValue element is time-stamped, and a non-zero
				// result throws with that code in the message. The deepest existing element among
				// the unsigned signature properties, unsigned properties and qualifying properties
				// is then saved again in place, so the DOM reflects the model after time stamping.
				if (FXAdESProcessor != null && FXAdESProcessor.TSPClient != null){
					int R2 = FXAdESProcessor.TimestampSignature(Signature.SignatureValue.XMLElement);
					if (R2 != 0){
						throw new SBXMLDefs.EElXMLSecurityError(string.Format("Timestamp failed ({0}).", R2));
					}
					if (Formatter != null) Formatter.Push(Root);
					if (FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement != null){
						Tmp = FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement;
						if (Formatter != null){
							Formatter.Push(FSignature.QualifyingProperties.XMLElement.ParentNode as SBXMLCore.TElXMLDOMElement);
							Formatter.Push(FSignature.QualifyingProperties.XMLElement);
							Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.XMLElement);
							Tmp.ParentNode.ReplaceChild(Formatter.AppendElement(null,Signature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, doc), Tmp);
						}else
							Tmp.ParentNode.ReplaceChild(Signature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SaveToXML(doc), Tmp);
					}else if (FSignature.QualifyingProperties.UnsignedProperties.XMLElement != null){
						Tmp = FSignature.QualifyingProperties.UnsignedProperties.XMLElement;
						if (Formatter != null){
							Formatter.Push(FSignature.QualifyingProperties.XMLElement.ParentNode as SBXMLCore.TElXMLDOMElement);
							Formatter.Push(FSignature.QualifyingProperties.XMLElement);
							Tmp.ParentNode.ReplaceChild(Formatter.AppendElement(null,Signature.QualifyingProperties.UnsignedProperties,doc), Tmp);
						}else
							Tmp.ParentNode.ReplaceChild(Signature.QualifyingProperties.UnsignedProperties.SaveToXML(doc), Tmp);
					}else if (FSignature.QualifyingProperties.XMLElement != null){
						Tmp = FSignature.QualifyingProperties.XMLElement;
						if (Formatter != null){
							Formatter.Push(FSignature.QualifyingProperties.XMLElement.ParentNode as SBXMLCore.TElXMLDOMElement);
							Tmp.ParentNode.ReplaceChild(Formatter.AppendElement(null,Signature.QualifyingProperties, doc), Tmp);
						}else
							Tmp.ParentNode.ReplaceChild(Signature.QualifyingProperties.SaveToXML(doc), Tmp);
					}
					if (Formatter != null) Formatter.Clear();
				}
				// A clone of the signed-properties reference is appended to FReferences only for
				// the TimestampUnsignedObjects call and is removed once that call returns.
				if (FXAdESProcessor != null){
					if (Formatter != null){
						Formatter.Push(Root);
						Formatter.Push(FSignature.QualifyingProperties.XMLElement.ParentNode as SBXMLCore.TElXMLDOMElement);
						Formatter.Push(FSignature.QualifyingProperties.XMLElement);
						if (FSignature.QualifyingProperties.UnsignedProperties.XMLElement != null) Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.XMLElement);
						if (FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement != null) Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement);
					}
					if (FSignature.SignedInfo.FSigPropRef != null) FReferences.Add(FSignature.SignedInfo.FSigPropRef.Clone());
					int R2 = FXAdESProcessor.TimestampUnsignedObjects(Signature.SignedInfo.XMLElement, Signature.SignatureValue.XMLElement, Signature.KeyInfo.XMLElement, FReferences, Formatter);
					if (FSignature.SignedInfo.FSigPropRef != null) FReferences.Delete(FReferences.Count - 1);
					if (R2 != 0){
						throw new SBXMLDefs.EElXMLSecurityError(string.Format("Timestamp failed ({0}).", R2));
					}
				}
			}finally{
				// The formatter, when one was made, is freed even if Save throws.
				object tmpRefParam1 = Formatter;
				SBUtils.__Global.FreeAndNil(ref tmpRefParam1);
				Formatter = tmpRefParam1 as SBXMLSec.TElXMLFormatter;
			}
		}

		/// <summary>
		/// Recomputes digests without saving. A reference is updated when it has URI data or a URI
		/// node, or when its type is none of Object, Manifest, SignatureProperties or
		/// SignatureProperty. For example, a Manifest reference with neither data nor node keeps
		/// its digest, while one with URIData is redigested.
		/// </summary>
		public void UpdateReferencesDigest(){
			if (FReferences == null) return;
			SBXMLSec.TElXMLReference Ref;
			int I;
			int LastIndex = FReferences.Count - 1;
			for (I = 0; I <= LastIndex; ++I){
				Ref = FReferences[I];
				if ((((Ref.URIData != null) && (Ref.URIData.Length != 0)) || (Ref.URINode != null)) || ((!(Ref.RefType == "http://www.w3.org/2000/09/xmldsig#Object" || Ref.RefType == "http://www.w3.org/2000/09/xmldsig#Manifest"))
					&& (Ref.RefType != "http://www.w3.org/2000/09/xmldsig#SignatureProperties") && (Ref.RefType != "http://www.w3.org/2000/02/xmldsig#SignatureProperty"))){
					Ref.UpdateDigestValue(FCryptoProviderManager,null);
				}
			}
		}

		/// <summary>
		/// Replacing the list changes what Sign shares with the signature and what Save digests.
		/// Clear unlinks from the signature only the list it currently holds.
		/// </summary>
		public SBXMLSec.TElXMLReferenceList References{
			get{
				return FReferences;
			}
			set{
				FReferences = value;
			}
		}

		public SBXMLAdESIntf.TElXAdESSigner XAdESProcessor{
			get{
				return FXAdESProcessor;
			}
			set{
				FXAdESProcessor = value;
			}
		}

		/// <summary>
		/// The setter goes through SetCanonicalizationMethod, so 0 throws.
		/// </summary>
		public short CanonicalizationMethod{
			get{
				return FCanonicalizationMethod;
			}
			set{
				SetCanonicalizationMethod(value);
			}
		}

		public short SignatureType{
			get{
				return FSignatureType;
			}
			set{
				FSignatureType = value;
			}
		}

		public short SignatureCompliance{
			get{
				return FSignatureCompliance;
			}
			set{
				FSignatureCompliance = value;
			}
		}

		/// <summary>
		/// 1 selects HMAC with MACMethod; any other value selects public-key signing with
		/// SignatureMethod.
		/// </summary>
		public short SignatureMethodType{
			get{
				return FSignatureMethodType;
			}
			set{
				FSignatureMethodType = value;
			}
		}

		public short MACMethod{
			get{
				return FMACMethod;
			}
			set{
				FMACMethod = value;
			}
		}

		public short SignatureMethod{
			get{
				return FSignatureMethod;
			}
			set{
				FSignatureMethod = value;
			}
		}

		public bool IncludeKey{
			get{
				return FIncludeKey;
			}
			set{
				FIncludeKey = value;
			}
		}

		public string KeyName{
			get{
				return FKeyName;
			}
			set{
				FKeyName = value;
			}
		}

		/// <summary>
		/// Attaching a handler to this event or to OnFormatText makes Save route its element output
		/// through a formatter.
		/// </summary>
		public event SBXMLSec.TSBXMLFormatElementEvent OnFormatElement{
			add{
				FOnFormatElement = System.Delegate.Combine(FOnFormatElement, value) as SBXMLSec.TSBXMLFormatElementEvent;
			}
			remove{
				FOnFormatElement = System.Delegate.Remove(FOnFormatElement, value) as SBXMLSec.TSBXMLFormatElementEvent;
			}
		}

		public event SBXMLSec.TSBXMLFormatTextEvent OnFormatText{
			add{
				FOnFormatText = System.Delegate.Combine(FOnFormatText, value) as SBXMLSec.TSBXMLFormatTextEvent;
			}
			remove{
				FOnFormatText = System.Delegate.Remove(FOnFormatText, value) as SBXMLSec.TSBXMLFormatTextEvent;
			}
		}
	}
}
