/*
 * Holds the shared codes and static helpers used by the XML signature and encryption code. Small
 * Int16 codes name the digest, signature, MAC, key-info, encryption and key-wrap methods, and the
 * methods translate between those codes, W3C algorithm URIs and the numeric hash identifiers
 * TElHashFunction takes. A typical path runs from a signature method code through
 * GetDigestMethodFromSignatureMethod and DigestMethodToHashAlgorithm into CalculateDigest, which
 * builds, feeds and frees a hash object. URIs read from a document enter through URIToDigestMethod
 * and leave through DigestMethodToURI. FormatRDN turns a distinguished name into text using the
 * ordering, names and separator held in the static RDNDescriptorMapInt, which every caller shares,
 * and smaller helpers trim leading zero bytes, parse OID URNs and convert zero-prefixed hex text.
 */
using System;
using System.IO;
using SBUtils;
using SBASN1Tree;
using SBCryptoProv;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBHashFunction;
using SBStrUtils;
using SBRDN;

namespace SBXMLSec
{
	public partial class __Global
	{
	
		/// <summary>
		/// Digest method codes. DigestMethodToHashAlgorithm, DigestMethodToURI, URIToDigestMethod
		/// and HashAlgorithmToDigestMethod each need a case for every code here. The values jump
		/// from 6 to 8, so 7 names no digest and falls to the default branches.
		/// </summary>
		public const Int16 xdmMD5 = (Int16)0;
		public const Int16 xdmSHA1 = (Int16)1;
		public const Int16 xdmSHA224 = (Int16)2;
		public const Int16 xdmSHA256 = (Int16)3;
		public const Int16 xdmSHA384 = (Int16)4;
		public const Int16 xdmSHA512 = (Int16)5;
		public const Int16 xdmRIPEMD160 = (Int16)6;
		public const Int16 xdmGOST = (Int16)8;
		public const Int16 xdmWhirlpool = (Int16)9;
		public const Int16 xdmSHA3_224 = (Int16)10;
		public const Int16 xdmSHA3_256 = (Int16)11;
		public const Int16 xdmSHA3_384 = (Int16)12;
		public const Int16 xdmSHA3_512 = (Int16)13;
		
		public const Int16 xmtSig = (Int16)0;
		public const Int16 xmtMAC = (Int16)1;
		
		/// <summary>
		/// Signature type codes are distinct bits (1, 2, 4), so an OR of several, such as 1 | 4 =
		/// 5, can still be taken apart bit by bit.
		/// </summary>
		public const Int16 xstDetached = (Int16)1;
		public const Int16 xstEnveloping = (Int16)2;
		public const Int16 xstEnveloped = (Int16)4;
		
		/// <summary>
		/// Signature method codes. GetDigestMethodFromSignatureMethod maps each one to its digest,
		/// and ChooseSignatureMethodByCertificateAlgorithm goes the other way, from a key code and
		/// a digest.
		/// </summary>
		public const Int16 xsmDSS = (Int16)0;
		public const Int16 xsmRSA_MD5 = (Int16)1;
		public const Int16 xsmRSA_SHA1 = (Int16)2;
		public const Int16 xsmRSA_SHA256 = (Int16)3;
		public const Int16 xsmRSA_SHA384 = (Int16)4;
		public const Int16 xsmRSA_SHA512 = (Int16)5;
		public const Int16 xsmRSA_RIPEMD160 = (Int16)6;
		public const Int16 xsmECDSA_SHA1 = (Int16)7;
		public const Int16 xsmGOST1994 = (Int16)8;
		public const Int16 xsmGOST2001 = (Int16)9;
		public const Int16 xsmRSA_SHA224 = (Int16)10;
		public const Int16 xsmRSA_Whirlpool = (Int16)11;
		public const Int16 xsmDSA_SHA256 = (Int16)12;
		public const Int16 xsmECDSA_SHA224 = (Int16)13;
		public const Int16 xsmECDSA_SHA256 = (Int16)14;
		public const Int16 xsmECDSA_SHA384 = (Int16)15;
		public const Int16 xsmECDSA_SHA512 = (Int16)16;
		public const Int16 xsmECDSA_RIPEMD160 = (Int16)17;
		public const Int16 xsmECDSA_Whirlpool = (Int16)18;
		public const Int16 xsmRSA_PSS = (Int16)19;
		public const Int16 xsmRSA_PSS_MD5_MGF1 = (Int16)20;
		public const Int16 xsmRSA_PSS_SHA1_MGF1 = (Int16)21;
		public const Int16 xsmRSA_PSS_SHA224_MGF1 = (Int16)22;
		public const Int16 xsmRSA_PSS_SHA256_MGF1 = (Int16)23;
		public const Int16 xsmRSA_PSS_SHA384_MGF1 = (Int16)24;
		public const Int16 xsmRSA_PSS_SHA512_MGF1 = (Int16)25;
		public const Int16 xsmRSA_PSS_RIPEMD160_MGF1 = (Int16)26;
		public const Int16 xsmRSA_PSS_Whirlpool_MGF1 = (Int16)27;
		
		public const Int16 xmmHMAC_MD5 = (Int16)0;
		public const Int16 xmmHMAC_SHA1 = (Int16)1;
		public const Int16 xmmHMAC_SHA224 = (Int16)2;
		public const Int16 xmmHMAC_SHA256 = (Int16)3;
		public const Int16 xmmHMAC_SHA384 = (Int16)4;
		public const Int16 xmmHMAC_SHA512 = (Int16)5;
		public const Int16 xmmHMAC_RIPEMD160 = (Int16)6;
		
		/// <summary>
		/// The X509 key-info codes are single bits (1, 2, 4, 8, 16), so several can be OR-ed
		/// together. The PGP codes below reuse 0 and 1, so they form a separate value space rather
		/// than more bits of this one.
		/// </summary>
		public const Int16 xkidX509IssuerSerial = (Int16)0x1;
		public const Int16 xkidX509SKI = (Int16)0x2;
		public const Int16 xkidX509SubjectName = (Int16)0x4;
		public const Int16 xkidX509Certificate = (Int16)0x8;
		public const Int16 xkidX509CRL = (Int16)0x10;
		public const Int16 xkidPGPKeyID = (Int16)0;
		public const Int16 xkidPGPKeyPacket = (Int16)0x1;
		
		public const Int16 xedtElement = (Int16)0;
		public const Int16 xedtContent = (Int16)1;
		public const Int16 xedtExternal = (Int16)2;
		
		public const Int16 xem3DES = (Int16)0;
		public const Int16 xemAES = (Int16)1;
		public const Int16 xemCamellia = (Int16)2;
		public const Int16 xemDES = (Int16)3;
		public const Int16 xemRC4 = (Int16)4;
		public const Int16 xemSEED = (Int16)5;
		public const Int16 xemAES_GCM = (Int16)6;
		
		public const Int16 xktRSA15 = (Int16)0;
		public const Int16 xktRSAOAEP = (Int16)1;
		
		public const Int16 xetKeyTransport = (Int16)0;
		public const Int16 xetKeyWrap = (Int16)1;
		
		public const Int16 xwm3DES = (Int16)0;
		public const Int16 xwmAES128 = (Int16)1;
		public const Int16 xwmAES192 = (Int16)2;
		public const Int16 xwmAES256 = (Int16)3;
		public const Int16 xwmCamellia128 = (Int16)4;
		public const Int16 xwmCamellia192 = (Int16)5;
		public const Int16 xwmCamellia256 = (Int16)6;
		public const Int16 xwmSEED = (Int16)7;
		
		public const Int16 xscDSIG = (Int16)0;
		public const Int16 xscEBICS = (Int16)1;
		public const Int16 xscEBICS_H3 = (Int16)2;
		public const Int16 xscEBICS_H4 = (Int16)3;
		public const Int16 xscEBICS_H5 = (Int16)4;

		/// <summary>The signature compliance a loaded signature gets (the xsc* values).</summary>
		public const Int16 XMLSig_IsOrdinary = xscDSIG;
		public const Int16 XMLSig_IsEBICS = xscEBICS;
		public const Int16 XMLSig_IsEBICS_H003 = xscEBICS_H3;
		public const Int16 XMLSig_IsEBICS_H004 = xscEBICS_H4;
		public const Int16 XMLSig_IsEBICS_H005 = xscEBICS_H5;

		/// <summary>
		/// FindChildElementSig passes the same namespace and prefix as literals, so the two must
		/// change together.
		/// </summary>
		public const string XMLSig_NS = "http://www.w3.org/2000/09/xmldsig#";
		public const string XMLSig_NSP = "ds";
		public const string XMLSig_ID = "Id";
		public const string XMLSig_SignatureTN = "Signature";
		public const string XMLSig_SignedInfo = "SignedInfo";
		public const string XMLSig_SignatureValue = "SignatureValue";
		public const string XMLSig_KeyInfo = "KeyInfo";
		public const string XMLSig_Object = "Object";
		public const string XMLProps_SignedProperties = "SignedProperties";

		/// <summary>The EBICS authentication signature: its element and namespaces (EBICS H003-H005 and the base of the others).</summary>
		public const string EbicsAuthSigTN = "AuthSignature";
		public const string EbicsAuthSigNS_EBICS = "http://www.ebics.org/";
		public const string EbicsAuthSigNS_H003 = "http://www.ebics.org/H003";
		public const string EbicsAuthSigNS_H004 = "urn:org:ebics:H004";
		public const string EbicsAuthSigNS_H005 = "urn:org:ebics:H005";
		
		public const Int16 xekfRFC4050 = (Int16)0;
		public const Int16 xekfDSIG11 = (Int16)1;
		
		public const Int16 xeptInteger = (Int16)0;
		public const Int16 xeptHex = (Int16)1;
		
		public const string SXMLReferenceNoContext = "Reference requires a context";
		public const string SXMLUnsupportedECFieldType = "Unsupported EC field type";
		public const string SXMLNotSupportedAlgorithm = "Unsupported algorithm";
		
		internal const string SXMLInternalError = "Internal error";
		internal const string SXMLInvalidPublicKey = "Invalid public key";
		internal const string SXMLTranformChainNoData = "Transform chain returned no data";
		internal const string SXMLUnsupportedHashAlgorithm = "Hash algorithm not supported";
		internal const string SXMLUnsupportedPrimeNumberType = "Unsupported prime number type";
		internal const string SXMLUnsupportedCertificatePublicKeyAlg = "Unsupported certificate public key algorithm";
		internal const string SXMLNoSigningCertificate = "Signing Certificate not present in the Certificate Storage";
		/// <summary>
		/// The {0} placeholder receives the unrecognised URI when URIToMaskGenerationFunction
		/// throws.
		/// </summary>
		internal const string SXMLUnsupportedMaskGenerationFunction = "Mask generation function is unknown or unsupported: {0}";
		internal const string SXMLWrongRdnValue = "Wrong RDN value format";
		/// <summary>
		/// 3 is xdmSHA256, the same digest GetDigestMethodFromSignatureMethod assigns to plain
		/// xsmRSA_PSS.
		/// </summary>
		internal const Int16 DefaultDigestMethod = (Int16)3;
		/// <summary>
		/// This is the only mask generation function value that MaskGenerationFunctionToURI and
		/// URIToMaskGenerationFunction translate; both map it to and from the MGF1 URI.
		/// </summary>
		internal const int DefaultMaskGenerationFunction = 0x201;
		internal const int DefaultSaltLength = 32;
		internal const int DefaultTrailerField = 1;

		/// <summary>
		/// Keeps one leading zero byte, the same as calling the two-argument overload with
		/// KeepTrailingZero set.
		/// </summary>
		public static byte[] ToCryptoBinary(byte[] Buf)
		{
			return ToCryptoBinary(Buf, true);
		}
	
		/// <summary>
		/// Counts the leading zero bytes, then returns either Buf itself or a new, shorter copy.
		/// With KeepTrailingZero true, one zero stays: {0,0,0,5} gives {0,5} and {0,0} gives {0}.
		/// With it false, every leading zero goes: {0,0,0,5} gives {5} and {0,0} gives an empty
		/// array. Null input yields null, and an empty array comes back unchanged.
		/// </summary>
		public static byte[] ToCryptoBinary(byte[] Buf, bool KeepTrailingZero)
		{
			byte[] result = null;
			int n = 0;
			int cnt = (int)((Buf != null) ? Buf.Length : 0);
			while ((n < cnt) && (Buf[n] == 0x0)) n++;
			// No copy is made when nothing would be removed, that is, when there is no leading
			// zero or exactly one zero that is to be kept. In those cases the caller receives the
			// same array instance it passed in.
			if (n <= 1 && ((KeepTrailingZero) || (n == 0)))
				result = Buf;
			else
			{
				// Steps back one position so that a single zero byte survives at the front of the
				// copy.
				if (KeepTrailingZero)
					n--;
				cnt -= n;
				// When every byte was a removed zero, cnt is 0 and the result is an empty array
				// with no move.
				SBUtils.__Global.SetLength(ref result, cnt);
				if (cnt > 0)
					SBUtils.__Global.SBMove(Buf, n, result, 0, cnt);
			}
			return result;
		}

		/// <summary>
		/// These three finders differ only in the namespace and prefix handed to FindChildElement.
		/// The XAdES one takes the namespace from the caller and passes an empty prefix.
		/// </summary>
		public static TElXMLDOMElement FindChildElementEnc(TElXMLDOMElement Element, string Name)
		{
			return SBXMLUtils.__Global.FindChildElement(Element, Name, "http://www.w3.org/2001/04/xmlenc#", "xenc");
		}
	
		public static TElXMLDOMElement FindChildElementSig(TElXMLDOMElement Element, string Name)
		{
			return SBXMLUtils.__Global.FindChildElement(Element, Name, "http://www.w3.org/2000/09/xmldsig#", "ds");
		}
	
		public static TElXMLDOMElement FindChildElementXAdES(TElXMLDOMElement Element, string Name, string NamespaceURI)
		{
			return SBXMLUtils.__Global.FindChildElement(Element, Name, NamespaceURI, "");
		}

		/// <summary>
		/// Passes null for both the provider manager and the provider.
		/// </summary>
		public static byte[] CalculateDigest(byte[] Buf, Int16 aMethod)
		{
			return CalculateDigest(Buf, aMethod, null, null);
		}
	
		/// <summary>
		/// Hashes the whole buffer in one Update and returns the output of Finish; a null or empty
		/// buffer skips Update and yields the digest of empty input. An unsupported aMethod throws
		/// from DigestMethodToHashAlgorithm before the hash object is built, so the finally block
		/// is never entered in that case.
		/// </summary>
		public static byte[] CalculateDigest(byte[] Buf, Int16 aMethod, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			byte[] result = null;
			int bufLen = 0;
			SBUtils.__Global.SetLength(ref result, 0);
			bufLen = (int)((Buf != null) ? Buf.Length : 0);
			SBHashFunction.TElHashFunction hash = new SBHashFunction.TElHashFunction(DigestMethodToHashAlgorithm(aMethod), (TElCPParameters)null, Manager, Prov);
			try
			{
				if (bufLen > 0)
					hash.Update(Buf, 0, bufLen);
				result = hash.Finish();
			}
			finally
			{
				// FreeAndNil takes an object by reference, so the hash passes through a local
				// object variable and the nulled value is copied back.
				object hashObj = hash;
				SBUtils.__Global.FreeAndNil(ref hashObj);
				hash = (SBHashFunction.TElHashFunction)hashObj;
			}
			return result;
		}
		
		/// <summary>
		/// Works like the four-argument overload, but takes the provider parameters from Parameters
		/// when Parameters is non-null.
		/// </summary>
		public static byte[] CalculateDigest(byte[] Buf, Int16 aMethod, TElXMLAlgorithmParameters Parameters, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			byte[] result = null;
			SBHashFunction.TElHashFunction hash = null;
			int bufLen = (int)((Buf != null) ? Buf.Length : 0);
			SBUtils.__Global.SetLength(ref result, 0);
			TElCPParameters hashParams = null;
			if (Parameters != null)
				hashParams = Parameters.GetCryptoProviderParameters();
			hash = new SBHashFunction.TElHashFunction(DigestMethodToHashAlgorithm(aMethod), hashParams, Manager, Prov);
			try
			{
				if (bufLen > 0)
					hash.Update(Buf, 0, bufLen);
				result = hash.Finish();
			}
			finally
			{
				object hashObj = hash;
				SBUtils.__Global.FreeAndNil(ref hashObj);
				hash = (SBHashFunction.TElHashFunction)hashObj;
				// The object returned by GetCryptoProviderParameters is freed here along with the
				// hash. This method therefore owns it, and nothing else may keep it.
				object paramsObj = hashParams;
				SBUtils.__Global.FreeAndNil(ref paramsObj);
				hashParams = (TElCPParameters)paramsObj;
			}
			return result;
		}
		
		/// <summary>
		/// Hashes Count bytes through UpdateStream instead of from a byte array, using the same
		/// create, finish and free sequence as CalculateDigest. Stream is passed on as given, with
		/// no null check here.
		/// </summary>
		public static byte[] CalculateDigestStream(Stream Stream, long Count, Int16 aMethod, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			byte[] result = null;
			SBUtils.__Global.SetLength(ref result, 0);
			SBHashFunction.TElHashFunction hash = new SBHashFunction.TElHashFunction(DigestMethodToHashAlgorithm(aMethod), (TElCPParameters)null, Manager, Prov);
			try
			{
				hash.UpdateStream(Stream, Count);
				result = hash.Finish();
			}
			finally
			{
				object hashObj = hash;
				SBUtils.__Global.FreeAndNil(ref hashObj);
				hash = (SBHashFunction.TElHashFunction)hashObj;
			}
			return result;
		}
	
		/// <summary>
		/// Maps an xdm code to the hash identifier TElHashFunction expects.
		/// HashAlgorithmToDigestMethod holds the reverse table with the same literal identifiers,
		/// so the two must stay in step. Unknown codes throw EElXMLSecurityError rather than
		/// returning 0.
		/// </summary>
		public static int DigestMethodToHashAlgorithm(Int16 DigestMethod)
		{
			int result = 0;
			switch (DigestMethod)
			{
				case xdmMD5:
					{
						result = SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
						break;
					}
				case
					xdmSHA1: {
						result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
						break;
															}
				case
					xdmSHA224: {
						result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
						break;
															}
				case xdmSHA256:
					{
						result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
						break;
					}
				case xdmSHA384:
					{
						result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
						break;
					}
				case xdmSHA512:
					{
						result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
						break;
					}
				case xdmRIPEMD160:
					{
						result = SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
						break;
					}
				case xdmGOST:
					{
						result = 28940;
						break;
					}
				case xdmWhirlpool:
					{
						result = 28941 /* SB_CALGID_WHIRLPOOL */;
						break;
					}
				case xdmSHA3_224:
					{
						result = 28943 /* SB_CALGID_SHA3_224 */;
						break;
					}
				case xdmSHA3_256:
					{
						result = 28946 /* SB_CALGID_SHA3_256 */;
						break;
					}
				case xdmSHA3_384:
					{
						result = 28944 /* SB_CALGID_SHA3_384 */;
						break;
					}
				case xdmSHA3_512:
					{
						result = 28945 /* SB_CALGID_SHA3_512 */;
						break;
					}
					
				// Every code without a case above ends here, including 7.
				default:
					throw new EElXMLSecurityError(725763, SXMLUnsupportedHashAlgorithm);
			}
			return result;
		}

		/// <summary>
		/// Returns the W3C algorithm URI for an xdm code. Unlike DigestMethodToHashAlgorithm, an
		/// unknown code does not throw; it returns EmptyXMLString, so callers must test for that
		/// value.
		/// </summary>
		public static string DigestMethodToURI(Int16 DigestMethod)
		{
			string result = null;
			result = SBXMLDefs.__Global.EmptyXMLString;
			switch (DigestMethod)
			{
				case xdmMD5:
					result = "http://www.w3.org/2001/04/xmldsig-more#md5";
					break;
				case xdmSHA1:
					result = "http://www.w3.org/2000/09/xmldsig#sha1";
					break;
				case xdmSHA224:
					result = "http://www.w3.org/2001/04/xmldsig-more#sha224";
					break;
				// SHA-256, SHA-512 and RIPEMD-160 use xmlenc namespace URIs. URIToDigestMethod
				// accepts exactly these strings, so each code survives a round trip.
				case xdmSHA256:
					result = "http://www.w3.org/2001/04/xmlenc#sha256";
					break;
				case xdmSHA384:
					result = "http://www.w3.org/2001/04/xmldsig-more#sha384";
					break;
				case xdmSHA512:
					result = "http://www.w3.org/2001/04/xmlenc#sha512";
					break;
				case xdmRIPEMD160:
					result = "http://www.w3.org/2001/04/xmlenc#ripemd160";
					break;
				case xdmGOST:
					// GOST takes the descriptor's DefaultVersion, and URIToDigestMethod recognises
					// it through IsEqual on the same descriptor.
					result = SBXMLDefs.__Global.xmlDigestMethodGOSTR3411.DefaultVersion;
					break;
				case xdmWhirlpool:
					result = "http://www.w3.org/2007/05/xmldsig-more#whirlpool";
					break;
				case xdmSHA3_224:
					result = "http://www.w3.org/2007/05/xmldsig-more#sha3-224";
					break;
				case xdmSHA3_256:
					result = "http://www.w3.org/2007/05/xmldsig-more#sha3-256";
					break;
				case xdmSHA3_384:
					result = "http://www.w3.org/2007/05/xmldsig-more#sha3-384";
					break;
				case xdmSHA3_512:
					result = "http://www.w3.org/2007/05/xmldsig-more#sha3-512";
					break;
			}
			return result;
		}

		/// <summary>
		/// Reverses DigestMethodToURI by exact string comparison. Two spellings give xdmSHA256: the
		/// xmlenc one and the xmldsig one. So xmldsig#sha256 read in comes back out of
		/// DigestMethodToURI as xmlenc#sha256. An unknown URI throws EElXMLError, whereas the
		/// code-based lookups throw EElXMLSecurityError.
		/// </summary>
		public static Int16 URIToDigestMethod(string DigestMethod)
		{
			Int16 result = (Int16)0;
			if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
				result = xdmMD5;
			else if (DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
				result = xdmSHA1;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha224")
				result = xdmSHA224;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha256")
				result = xdmSHA256;
			else if (DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha256")
				result = xdmSHA256;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha384")
				result = xdmSHA384;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha512")
				result = xdmSHA512;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#ripemd160")
				result = xdmRIPEMD160;
			else if (SBXMLDefs.__Global.xmlDigestMethodGOSTR3411.IsEqual(DigestMethod))
				result = xdmGOST;
			else if (DigestMethod == "http://www.w3.org/2007/05/xmldsig-more#whirlpool")
				result = xdmWhirlpool;
			else if (DigestMethod == "http://www.w3.org/2007/05/xmldsig-more#sha3-224")
				result = xdmSHA3_224;
			else if (DigestMethod == "http://www.w3.org/2007/05/xmldsig-more#sha3-256")
				result = xdmSHA3_256;
			else if (DigestMethod == "http://www.w3.org/2007/05/xmldsig-more#sha3-384")
				result = xdmSHA3_384;
			else if (DigestMethod == "http://www.w3.org/2007/05/xmldsig-more#sha3-512")
				result = xdmSHA3_512;
			else
				throw new EElXMLError(725763, SXMLUnsupportedHashAlgorithm);
			return result;
		}

		/// <summary>
		/// Reverses DigestMethodToHashAlgorithm; any identifier without a case throws
		/// EElXMLSecurityError.
		/// </summary>
		public static Int16 HashAlgorithmToDigestMethod(int HashAlgorithm)
		{
			Int16 result = (Int16)0;
			switch (HashAlgorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1:
					result = xdmSHA1;
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5:
					result = xdmMD5;
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224:
					result = xdmSHA224;
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256:
					result = xdmSHA256;
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384:
					result = xdmSHA384;
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512:
					result = xdmSHA512;
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160:
					result = xdmRIPEMD160;
					break;
				// This literal and those below must match the values DigestMethodToHashAlgorithm
				// returns for the same digests.
				case 28940:
					result = xdmGOST;
					break;
				case 28941 /* SB_CALGID_WHIRLPOOL */:
					result = xdmWhirlpool;
					break;
				case 28943 /* SB_CALGID_SHA3_224 */:
					result = xdmSHA3_224;
					break;
				case 28946 /* SB_CALGID_SHA3_256 */:
					result = xdmSHA3_256;
					break;
				case 28944 /* SB_CALGID_SHA3_384 */:
					result = xdmSHA3_384;
					break;
				case 28945 /* SB_CALGID_SHA3_512 */:
					result = xdmSHA3_512;
					break;
				default:
					throw new EElXMLSecurityError(725763, SXMLUnsupportedHashAlgorithm);
			}
			return result;
		}

		/// <summary>
		/// Gives the digest a signature method hashes with. DSS and plain xsmRSA_PSS name no digest
		/// in their code, and this table assigns them SHA-1 and SHA-256. GOST 1994 and GOST 2001
		/// both map to xdmGOST.
		/// </summary>
		public static Int16 GetDigestMethodFromSignatureMethod(Int16 SignatureMethod)
		{
			Int16 result = (Int16)0;
			switch (SignatureMethod)
			{
				case xsmDSS:
					result = xdmSHA1;
					break;
				case xsmRSA_SHA1:
					result = xdmSHA1;
					break;
				case xsmRSA_SHA256:
					result = xdmSHA256;
					break;
				case xsmRSA_SHA384:
					result = xdmSHA384;
					break;
				case xsmRSA_SHA512:
					result = xdmSHA512;
					break;
				case xsmRSA_MD5:
					result = xdmMD5;
					break;
				case xsmRSA_RIPEMD160:
					result = xdmRIPEMD160;
					break;
				case xsmGOST1994:
					result = xdmGOST;
					break;
				case xsmGOST2001:
					result = xdmGOST;
					break;
				case xsmRSA_SHA224:
					result = xdmSHA224;
					break;
				case xsmRSA_Whirlpool:
					result = xdmWhirlpool;
					break;
				case xsmDSA_SHA256:
					result = xdmSHA256;
					break;
				case xsmECDSA_SHA1:
					result = xdmSHA1;
					break;
				case xsmECDSA_SHA224:
					result = xdmSHA224;
					break;
				case xsmECDSA_SHA256:
					result = xdmSHA256;
					break;
				case xsmECDSA_SHA384:
					result = xdmSHA384;
					break;
				case xsmECDSA_SHA512:
					result = xdmSHA512;
					break;
				case xsmECDSA_RIPEMD160:
					result = xdmRIPEMD160;
					break;
				case xsmECDSA_Whirlpool:
					result = xdmWhirlpool;
					break;
				case xsmRSA_PSS:
					result = xdmSHA256;
					break;
				case xsmRSA_PSS_MD5_MGF1:
					result = xdmMD5;
					break;
				case xsmRSA_PSS_SHA1_MGF1:
					result = xdmSHA1;
					break;
				case xsmRSA_PSS_SHA224_MGF1:
					result = xdmSHA224;
					break;
				case xsmRSA_PSS_SHA256_MGF1:
					result = xdmSHA256;
					break;
				case xsmRSA_PSS_SHA384_MGF1:
					result = xdmSHA384;
					break;
				case xsmRSA_PSS_SHA512_MGF1:
					result = xdmSHA512;
					break;
				case xsmRSA_PSS_RIPEMD160_MGF1:
					result = xdmRIPEMD160;
					break;
				case xsmRSA_PSS_Whirlpool_MGF1:
					result = xdmWhirlpool;
					break;
				default:
					throw new EElXMLSecurityError(725763, SXMLUnsupportedHashAlgorithm);
			}
			return result;
		}
		
		/// <summary>
		/// Picks a signature method from a public key algorithm code and a digest code. The first
		/// branch yields RSA methods, switching to the PSS family when UsePSS is set; the next
		/// yields ECDSA; two branches yield the GOST methods without looking at the digest; the
		/// last yields DSA methods. A digest a family has no method for falls back to that family's
		/// default instead of failing. For example, on the RSA branch with UsePSS false, SHA3-256
		/// yields xsmRSA_SHA1 while SHA-384 yields xsmRSA_SHA384 (4). Only an unknown key code
		/// throws.
		/// </summary>
		public static Int16 ChooseSignatureMethodByCertificateAlgorithm(int PublicKeyAlgorithm, Int16 DigestMethod, bool UsePSS)
		{
			Int16 result = (Int16) 0;
			switch (PublicKeyAlgorithm)
			{
				case 0:
				case 11: 
				case 12: 
				{
					if (!UsePSS)
					{
						switch (DigestMethod)
						{
							case xdmMD5: 
								result = xsmRSA_MD5;
								break;
							case xdmSHA224:
								result = xsmRSA_SHA224;
								break;
							case xdmSHA256:
								result = xsmRSA_SHA256;
								break;
							case xdmSHA384: 
								result = xsmRSA_SHA384;
								break;
							case xdmSHA512: 
								result = xsmRSA_SHA512;
								break;
							case xdmRIPEMD160: 
								result = xsmRSA_RIPEMD160;
								break;
							case xdmWhirlpool:
								result = xsmRSA_Whirlpool;
								break;
							// SHA-1 has no case of its own and lands here, as do GOST and the
							// SHA-3 codes.
							default:
								result = xsmRSA_SHA1;
								break;
						}
					}
					else
					{
						switch (DigestMethod)
						{
							case xdmMD5: 
								result = xsmRSA_PSS_MD5_MGF1;
								break;
							case xdmSHA1:
								result = xsmRSA_PSS_SHA1_MGF1;
								break;
							case xdmSHA224: 
								result = xsmRSA_PSS_SHA224_MGF1;
								break;
							case xdmSHA256: 
								result = xsmRSA_PSS_SHA256_MGF1;
								break;
							case xdmSHA384:
								result = xsmRSA_PSS_SHA384_MGF1;
								break;
							case xdmSHA512: 
								result = xsmRSA_PSS_SHA512_MGF1;
								break;
							case xdmRIPEMD160: 
								result = xsmRSA_PSS_RIPEMD160_MGF1;
								break;
							case xdmWhirlpool: 
								result = xsmRSA_PSS_Whirlpool_MGF1;
								break;
							// Digests with no PSS variant, including SHA-3 and GOST, get the
							// generic xsmRSA_PSS. GetDigestMethodFromSignatureMethod maps that
							// method to xdmSHA256.
							default:
								result = xsmRSA_PSS;
								break;
						}
					}
					break;
				}
				case 21:
				{
					switch (DigestMethod)
					{
						case xdmSHA224: 
							result = xsmECDSA_SHA224;
							break;
						case xdmSHA256: 
							result = xsmECDSA_SHA256;
							break;
						case xdmSHA384: 
							result = xsmECDSA_SHA384;
							break;
						case xdmSHA512:
							result = xsmECDSA_SHA512;
							break;
						case xdmRIPEMD160:
							result = xsmECDSA_RIPEMD160;
							break;
						case xdmWhirlpool:
							result = xsmECDSA_Whirlpool;
							break;
						// MD5, SHA-1, GOST and every SHA-3 code all become xsmECDSA_SHA1 here.
						default:  
							result = xsmECDSA_SHA1;
							break;
					}
					break;
				}
				case 23: 
				case 25:
				{
					result = xsmGOST1994;
					break;
				}
				case 24: 
				case 26: 
				{
					result = xsmGOST2001;
					break;
				}
				// Only SHA-256 selects xsmDSA_SHA256. Every other digest gives xsmDSS, which
				// GetDigestMethodFromSignatureMethod pairs with SHA-1.
				case 4: 
				case 5:
				{
					switch (DigestMethod)
					{
						case xdmSHA256: 
							result = xsmDSA_SHA256;
							break;
						default:
							result = xsmDSS;
							break;
					}
					break;
				}
				default:
					throw new EElXMLSecurityError(725791, SXMLUnsupportedCertificatePublicKeyAlg);
			}
			return result;
		}
		
		/// <summary>
		/// Builds a text form of the RDN in two passes: the first settles the output order of the
		/// attributes, and the second writes each one as name=value, joined by the map's Separator.
		/// Attributes the map gives an order come first, by rising order number, with ties kept in
		/// index order. Attributes with order -1 follow, in reverse index order when ReverseOrder
		/// is set. Known attributes get their descriptor name and an escaped string value; the
		/// others get the OIDToStr text as the name and '#' plus BinaryToString of the encoded
		/// ASN.1 tag as the value.
		/// </summary>
		public static string FormatRDN(TElRelativeDistinguishedName RDN)
		{
			string result = null;
			string txt = null;
			string s = null;
			int i = 0;
			int j = 0;
			int k = 0;
			int l = 0;
			int cnt = 0;
			int[] orders = null;
			int[] indexes = null;
			string s1 = "";
			bool already_encoded = false;
			TElASN1SimpleTag tag = null;
			byte[] val = null;
			SBUtils.__Global.SetLength(ref indexes, RDN.Count);
			SBUtils.__Global.SetLength(ref orders, RDN.Count);
			try
			{
				// After this loop, k is the smallest non-negative order and l the largest. If
				// every order is -1, k stays int.MaxValue and the next loop does nothing.
				k = int.MaxValue;
				l = 0;
				int stop = indexes.Length - 1;
				for (i = 0; i <= stop; i++)
				{
					orders[i] = RDNDescriptorMapInt.GetOrder(RDN.get_OIDs(i));
					if ((orders[i] >= 0) && (orders[i] < k))
						k = orders[i];
					if (orders[i] > l)
						l = orders[i];
				}
				cnt = 0;
				// Walks each order number from k to l and collects the attributes that carry it.
				// For example, orders {2,-1,0,2} give indexes {2,0,3}; the -1 entry is then
				// appended, giving {2,0,3,1}.
				for (i = k; i <= l; i++)
				{
					for (j = 0; j <= orders.Length - 1; j++)
					{
						if (orders[j] == i)
						{
							indexes[cnt] = j;
							cnt++;
						}
					}
				}
				// Attributes the map does not order always go last; ReverseOrder only flips their
				// order among themselves.
				if (RDNDescriptorMapInt.ReverseOrder)
				{
					for (i = orders.Length - 1; i >= 0; i--)
					{
						if (orders[i] == -1)
						{
							indexes[cnt] = i;
							cnt++;
						}
					}
				}
				else
				{
					for (i = 0; i <= orders.Length - 1; i++)
					{
						if (orders[i] == -1)
						{
							indexes[cnt] = i;
							cnt++;
						}
					}
				}
				for (i = 0; i <= indexes.Length - 1; i++)
				{
					txt = RDNDescriptorMapInt.FindDescriptor(RDN.get_OIDs(indexes[i]));
					// A descriptor name means the value is written as escaped text; without one,
					// the OID text becomes the name and the raw encoding the value. An attribute
					// for which both lookups give an empty string is left out, and no separator is
					// added for it.
					already_encoded = ((txt != null) && (txt.Length > 0));
					if (txt == null || txt.Length == 0)
						txt = SBStrUtils.__Global.OIDToStr(RDN.get_OIDs(indexes[i]));
					if ((txt != null) && (txt.Length > 0))
					{
						if (s1.Length > 0)
							s1 += RDNDescriptorMapInt.Separator;
						if (already_encoded)
						{
							s = SBRDN.__Global.GetRDNStringValue(RDN, indexes[i]);
							// l and j are reused here as string bounds, since the ordering pass
							// that needed l is finished. initSpaces and endSpaces count the run of
							// characters up to and including space at each end of the value.
							int initSpaces = 0;
							l = s.Length - 1;
							for (j = 0; j <= l; j++)
							{
								char c = s[j];
								if (c > ' ')
									break;
								initSpaces++;
							}
							int endSpaces = 0;
							l = s.Length - 1;
							for (j = l; j >= 0; j--)
							{
								char c = s[j];
								if (c > ' ')
									break;
								endSpaces++;
							}
							string ss = "";
							l = s.Length - 1;
							for (j = 0; j <= l; j++)
							{
								// Characters in the leading or trailing whitespace run, and any
								// control character, become a backslash plus two hex digits. A '#'
								// in first position, and any of , = + < > \ ; ", get a backslash
								// in front. All other characters are copied as they are. For
								// example, " a,b" becomes "\20a\,b", and a value made only of
								// spaces is escaped in full.
								if (
									((j < initSpaces) || (j >= s.Length - endSpaces)) || (
																															 s[j] < ' ')
									)
									ss += "\\" + ((short) s[j]).ToString("X2");
								else
									if (((j == 0) && (s[j] == '#')))
									ss += "\\" + s[j];
								else
									if (((
													  (s[j] == ',')  || (s[j] == '=')) || (s[j] == '+')) || (s[j] == '<') || (s[j] == '>') || (s[j] == '\\') || (s[j] == ';') || (s[j] == '"'))
									ss += "\\" + s[j];
								else
									ss += s[j];
							}
							s = ss;
						}
						else
						{
							tag = new TElASN1SimpleTag();
							try
							{
								tag.TagId = RDN.get_Tags(indexes[i]);
								tag.Content = RDN.get_Values(indexes[i]);
								// cnt is reused as a byte count; the index list it counted earlier
								// is already complete.
								cnt = 0;
								SBUtils.__Global.SetLength(ref val, 0);
								// SaveToBuffer is called once with an empty buffer to get the size
								// into cnt, then again after the buffer is sized to cnt. The last
								// SetLength trims the buffer to the length actually reported.
								tag.SaveToBuffer(ref val, 0, ref cnt);
								SBUtils.__Global.SetLength(ref val, cnt);
								tag.SaveToBuffer(ref val, 0, ref cnt);
								SBUtils.__Global.SetLength(ref val, cnt);
								s = "#" + SBUtils.__Global.BinaryToString(val);
							}
							finally
							{
								object tagObj = tag;
								SBUtils.__Global.FreeAndNil(ref tagObj);
								tag = (TElASN1SimpleTag)tagObj;
							}
						}
						// s1 accumulates the pairs. A separator was added before this pair only if
						// something had already been written.
						s1 += txt + "=" + s;
					}
				}
				result = s1;
			}
			finally
			{
				// The working arrays and strings are released even when an exception leaves the
				// loop.
				SBUtils.__Global.ReleaseArray(ref indexes);
				SBUtils.__Global.ReleaseArray(ref orders);
				SBUtils.__Global.ReleaseString(ref txt);
				SBUtils.__Global.ReleaseString(ref s);
			}
			return result;
		}
		
		// *** RDNDescriptorMap
		
		internal static TElXMLDescriptorMap RDNDescriptorMapInt = new TElXMLDescriptorMap();
		
		/// <summary>
		/// Returns the shared RDNDescriptorMapInt itself, so any setting changed through it affects
		/// every later FormatRDN call.
		/// </summary>
		public static TElXMLDescriptorMap RDNDescriptorMap()
		{
			return RDNDescriptorMapInt;
		}
		
		// *** ticker and counter ***
		
		internal static long G_TickCounter = 0;
	
		/// <summary>
		/// Each call adds one to the static G_TickCounter.
		/// </summary>
		public static void TickCounter()
		{
			G_TickCounter++;
		}
		
		/// <summary>
		/// Normalises an OID written as a URN before parsing. It trims and lowercases the text,
		/// drops a leading "urn:", then drops a leading "oid:" or "oid.". For example, "
		/// URN:OID:1.2.3 " reaches StrToOID as "1.2.3". The prefixes are checked in that order, so
		/// "oid:urn:1.2" becomes "urn:1.2".
		/// </summary>
		internal static byte[] URNStrToOID(string Str)
		{
			byte[] result = null;
			string s = null;
			try
			{
				s = SBStrUtils.__Global.StringToLowerInvariant(SBStrUtils.__Global.StringTrim(Str));
				if (SBStrUtils.__Global.StringStartsWith(s, (string) "urn:"))
					s = SBStrUtils.__Global.StringRemove(s, 0, 4);
				if (SBStrUtils.__Global.StringStartsWith(s, (string) "oid:") || SBStrUtils.__Global.StringStartsWith(s, (string) "oid."))
					s = SBStrUtils.__Global.StringRemove(s, 0, 4);
				result = SBStrUtils.__Global.StrToOID(s);
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
			}
			return result;
		}
		
		/// <summary>
		/// Only DefaultMaskGenerationFunction has a URI; any other value returns EmptyXMLString
		/// instead of throwing.
		/// </summary>
		internal static string MaskGenerationFunctionToURI(int MGF)
		{
			string result = null;
			switch (MGF)
			{
				case DefaultMaskGenerationFunction:
					result = "http://www.w3.org/2007/05/xmldsig-more#MGF1";
					break;
				default:
					result = SBXMLDefs.__Global.EmptyXMLString;
					break;
			}
			return result;
		}
	
		/// <summary>
		/// Reverses MaskGenerationFunctionToURI; any other URI throws, with the URI inserted into
		/// the message.
		/// </summary>
		internal static int URIToMaskGenerationFunction(string URI)
		{
			int result = 0;
			if (SBStrUtils.__Global.StringEquals(URI, "http://www.w3.org/2007/05/xmldsig-more#MGF1"))
				result = (int) DefaultMaskGenerationFunction;
			else
				throw new SBXMLDefs.EElXMLSecurityError(725765, SXMLUnsupportedMaskGenerationFunction, URI);
			return result;
		}
		
			/// <summary>
			/// Reads back the text ArrayToHex writes. StringToBinary is called once with an empty
			/// buffer to learn the size, then again to fill the sized buffer; the leading zero byte
			/// is then checked and removed. Input whose first byte is not zero is rejected with
			/// EElXMLError, and the input must decode to at least one byte because result[0] is
			/// read.
			/// </summary>
			internal static byte[] HexToArray(string S)
		{
			byte[] result = null;
			int resultSize = 0;
			SBUtils.__Global.SetLength(ref result, resultSize);
			SBUtils.__Global.StringToBinary(S, ref result, ref resultSize);
			SBUtils.__Global.SetLength(ref result, resultSize);
			SBUtils.__Global.StringToBinary(S, ref result, ref resultSize);
			SBUtils.__Global.SetLength(ref result, resultSize);
			if (result[0] == 0x0)
				result = SBStrUtils.__Global.SBCopy(result, 1, result.Length - 1);
			else
				throw new SBXMLDefs.EElXMLError(725009, "Invalid XML element.");
			return result;
		}
	
		/// <summary>
		/// Prepends "00" to the BinaryToString text of Buf, so HexToArray finds the zero byte it
		/// requires and strips it. For example, {0xAB} becomes "00" followed by the text for 0xAB,
		/// which reads back as {0xAB}. A null or empty Buf gives an empty string rather than "00".
		/// </summary>
		internal static string ArrayToHex(byte[] Buf)
		{
			return ((Buf != null) ? Buf.Length : 0) > 0 ? "00" + SBUtils.__Global.BinaryToString(Buf) : "";
		}
	}
}
