using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBSharedResource;
using SBX509;
using SBPGPKeys;
using SBPKCS11Base;
using SBPKCS11;
using SBCryptoProv;
using SBHashFunction;
using SBRDN;
using SBTypes;

namespace SBXMLSec
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class __Global 
{
#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
// DigestMethods
public const short xdmMD5 = 0;
public const short xdmSHA1 = 1;
public const short xdmSHA224 = 2;
public const short xdmSHA256 = 3;
public const short xdmSHA384 = 4;
public const short xdmSHA512 = 5;
public const short xdmRIPEMD160 = 6;

// SignatureTypes
public const short xmtSig = 0; // Signature
public const short xmtMAC = 1; // MAC 

// SignatureMode
public const short xstDetached = 1;
public const short xstEnveloping = 2;
public const short xstEnveloped = 4;

// SignatureMethods
public const short xsmDSS = 0;
public const short xsmRSA_MD5 = 1;
public const short xsmRSA_SHA1 = 2;
public const short xsmRSA_SHA256 = 3;
public const short xsmRSA_SHA384 = 4;
public const short xsmRSA_SHA512 = 5;
public const short xsmRSA_RIPEMD160 = 6;

// MACMethods
public const short xmmHMAC_MD5 = 0;
public const short xmmHMAC_SHA1 = 1;
public const short xmmHMAC_SHA224 = 2;
public const short xmmHMAC_SHA256 = 3;
public const short xmmHMAC_SHA384 = 4;
public const short xmmHMAC_SHA512 = 5;
public const short xmmHMAC_RIPEMD160 = 6;

// KeyIdentifierTypes
public const short xkidX509IssuerSerial = 1;
public const short xkidX509SKI = 2;
public const short xkidX509SubjectName = 4;
public const short xkidX509Certificate = 8;
public const short xkidX509CRL = 16;
public const short xkidPGPKeyID = 0;
public const short xkidPGPKeyPacket = 1;

// EncryptedDataTypes
public const short xedtElement = 0;
public const short xedtContent = 1;
public const short xedtExternal = 2;

// EncryptionMethods
public const short xem3DES = 0;
public const short xemAES = 1;
public const short xemCamellia = 2;
public const short xemDES = 3;
public const short xemRC4 = 4;
public const short xktRSA15 = 0;
public const short xktRSAOAEP = 1;
public const short xetKeyTransport = 0;
public const short xetKeyWrap = 1;
public const short xwm3DES = 0;
public const short xwmAES128 = 1;
public const short xwmAES192 = 2;
public const short xwmAES256 = 3;

// SignatureComputationModes
public const short xscDSIG = 0;
public const short xscEBICS = 1;
#endif

// DOM node types
private const int ntElement = 1;
private const int ntText = 3;
private const int ntEntityReference = 5;
private const int ntComment = 8;

// Character data reload mode
private const int xdmRead = 4;

/// <summary>
/// Encodes Buf as Base64 without line breaks; null or empty input gives an empty string. The first
/// Base64Encode call only fills i with the required output length, and the second call encodes into
/// a buffer of that size.
/// </summary>
public static string ConvertToBase64String(byte[] Buf)
{
int i = 0;
string Result = "";
byte[] Temp = default(byte[]);

	if (Buf == null 
	? 0 == 0 
	: ((System.Array)Buf).Length == 0)
		Result = "";
	else
	{
		i = 0;
		SBEncoding.__Global.Base64Encode(Buf, ref Temp, ref i, false);
		SBUtils.__Global.SetLength(ref Temp, i);

		if (SBEncoding.__Global.Base64Encode(Buf, ref Temp, ref i, false) 
		? false 
		: true)
			throw new EElXMLError("Encode to Base64 failed.");
		
		SBUtils.__Global.SetLength(ref Temp, i);
		Result = SBUtils.__Global.StringOfBytes(Temp);
	}

	return Result;
}

/// <summary>
/// Decodes Base64 after dropping every character at or below space, so wrapped or indented text is
/// accepted. The first Base64Decode call sizes Result, and the second call decodes and must return
/// 0 or the method throws.
/// </summary>
public static byte[] ConvertFromBase64String(string S)
{
byte[] Temp = default(byte[]);
int i = 0;
int n = 0;
byte[] Result = default(byte[]);

	if ((S != null 
	? S.Length == 0 
	: true))
	{
		SBUtils.__Global.SetLength(ref Result, 0);
		return Result;
	}

	SBUtils.__Global.SetLength(ref Temp, (S != null 
	? S.Length 
	: 0));
	n = 0;
	for (i = 0; i < (S != null 
	? S.Length 
	: 0); i++)
	{
		if ((byte)S[i] > 32)
		{ /* any whitespace */
			Temp[n] = (byte)S[i];
			n ++;
		}
	}

	SBUtils.__Global.SetLength(ref Temp, n);
	i = 0;
	SBEncoding.__Global.Base64Decode(Temp, ref Result, ref i);
	SBUtils.__Global.SetLength(ref Result, i);

	if (SBEncoding.__Global.Base64Decode(Temp, ref Result, ref i) != 0)
		throw new EElXMLError("Decode from Base64 failed.");
	
	SBUtils.__Global.SetLength(ref Result, i);
	return Result;
}

/// <summary>
/// Converts a same-document reference to an Id: "#abc" gives "abc", and "#xpointer(id('abc'))" also
/// gives "abc" after the quotes are stripped. An empty URI gives an empty string; a URI without '#'
/// throws.
/// </summary>
public static string ExtractIdFromLocalURI(string URI)
{
int i = 0;
string Result = "";

	if ((URI != null 
	? URI.Length 
	: 0) == 0)
		return Result;

	if (URI[0] != '#')
		throw new EElXMLError("Failed to extract Id (bad local URI).");
	
	Result = URI.Substring(1);

	if (Result.IndexOf("xpointer(id(") == 0)
	{
		i = Result.IndexOf(')');
		// The 12 skipped characters are the "xpointer(id(" prefix.
		Result = Result.Substring(12, i - 12);

		if ((Result != null 
		? Result.Length 
		: 0) == 0)
			throw new EElXMLError("");
		
		Result = Result.Replace("'", "");
		Result = Result.Replace("\"", "");
	}

	return Result;
}

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
/// <summary>
/// Strips leading zero bytes to get the minimal big-endian form, so {0,0,1,2} becomes {1,2}. An
/// all-zero input becomes empty, and input without leading zeros is returned as the same array.
/// </summary>
public static byte[] ToCryptoBinary(byte[] Buf)
{
int Start = 0;
byte[] Result = default(byte[]);

	Start = 0;

	while (Start < (Buf != null 
	? ((System.Array)Buf).Length 
	: 0) 
	? Buf[Start] == 0 
	: false)
	{
		Start ++;
	}

	if (Start > 0)
	{
		SBUtils.__Global.SetLength(ref Result, (Buf != null 
		? ((System.Array)Buf).Length 
		: 0) - Start);

		if ((Buf != null 
		? ((System.Array)Buf).Length 
		: 0) - Start > 0)
			SBUtils.__Global.Move((System.Array)Buf, Start, (System.Array)Result, 0, (Buf != null 
				? ((System.Array)Buf).Length 
				: 0) - Start);
	}
	else
		Result = Buf;
	
	return Result;
}
#endif

/// <summary>
/// Appends Text to Element as text nodes. Each '&lt;' and '&amp;' becomes an "lt" or "amp" entity
/// reference and each '\0' a numeric one, so "a&lt;b" yields "a", &amp;lt; and "b".
/// GetTextFromXMLElement reverses this.
/// </summary>
public static void AddTextToXMLElement(string Text, TElXMLDOMElement Element)
{
int Pos = 0;
TElXMLDOMDocument Doc = null;
TElXMLDOMNode N = null;
char CharCode = '\uFFFF';
string T = "";

		if (Element == null)
			throw new EElXMLError("No XML element available.");
		
		Doc = Element.OwnerDocument;
		T = Text;

		while ((T != null 
		? T.Length 
		: 0) > 0)
		{
			Pos = 0;

			while (Pos < T.Length)
			{
				if (T[0 + Pos] == '\0' || T[0 + Pos] == '<' || T[0 + Pos] == '&')
					break;

				Pos ++;
			}

			if (Pos >= T.Length)
			{
				// No restricted characters found - create single text node
				N = Doc.CreateTextNode(T);
				T = "";
				Element.AppendChild(N);
			}
			else
			{
				if (Pos > 0)
				{
					// Some text occurs before restricted character - create text node with this text
					N = Doc.CreateTextNode(T.Substring(0 + 0, Pos));
					Element.AppendChild(N);
				}

				// Now process restricted character
				CharCode = T[0 + Pos];
				// And remove it from string
				T = T.Substring(0 + Pos + 1, T.Length - 1 - Pos);
				// Create entity reference
				N = Doc.CreateEntityReference(" ");

				if (CharCode == '<')
					N.NodeValue = "lt";
				else if (CharCode == '&')
					N.NodeValue = "amp";
				else
					N.NodeValue = SBStrUtils.__Global.IntToStr((int)CharCode);
				
				Element.AppendChild(N);
			}
		}
}

/// <summary>
/// Concatenates the text and entity-reference children of Element and ignores every other node
/// type. Named XML entities and decimal numeric values are turned back into characters, and any
/// other entity is kept as "&amp;name;". A null Element gives an empty string.
/// </summary>
public static string GetTextFromXMLElement(TElXMLDOMElement Element)
{
TElXMLDOMNode N = null;
string Result = "";
string CharVal = "";
string SChar = "";

        Result = "";

		if (Element == null)
			return Result;
		
		N = Element.FirstChild;

		while (N != null)
		{
			if (N.NodeType == ntText)
			{
				// Text node - just add text
				if (!((TElXMLDOMCharacterData)N).Loaded)
					((TElXMLDOMCharacterData)N).ReloadData(xdmRead);
				
				Result = Result + ((TElXMLDOMCharacterData)N).Data;
			}
			else if (N.NodeType == ntEntityReference)
			{
				// Entity reference - process well-known entities, otheriwse - leave untouched
				CharVal = N.NodeValue;

				if (CharVal == "apos")
					SChar = "'";
				else if (CharVal == "amp")
					SChar = "&";
				else if (CharVal == "lt")
					SChar = "<";
				else if (CharVal == "gt")
					SChar = ">";
				else if (CharVal == "quot")
					SChar = "\"";
				else if (SBStrUtils.__Global.StrToIntDef(CharVal, -1) >= 0)
					SChar = new string((char)(ushort)SBStrUtils.__Global.StrToInt(CharVal), 1);
				else
					SChar = "&" + CharVal + ";";
				
				Result = Result + SChar;
			}

			N = N.NextSibling;
		}

        return Result;
}

/// <summary>
/// Like GetTextFromXMLElement, but a null Element throws, and so does any child other than text,
/// entity reference or comment, such as a nested element.
/// </summary>
public static string GetStrictTextFromXMLElement(TElXMLDOMElement Element)
{
TElXMLDOMNode N = null;
string Result = "";
string CharVal = "";
string SChar = "";

	Result = "";

	if (Element == null)
		throw new EElXMLError("No XML element available.");
	
	N = Element.FirstChild;

	while (N != null)
	{
		if (N.NodeType == ntText)
		{
			// Text node - just add text
			if (!((TElXMLDOMCharacterData)N).Loaded)
				((TElXMLDOMCharacterData)N).ReloadData(xdmRead);
			
			Result = Result + ((TElXMLDOMCharacterData)N).Data;
		}
		else if (N.NodeType == ntEntityReference)
		{
			// Entity reference - process well-known entities, otheriwse - leave untouched
			CharVal = N.NodeValue;

			if (CharVal == "apos")
				SChar = "'";
			else if (CharVal == "amp")
				SChar = "&";
			else if (CharVal == "lt")
				SChar = "<";
			else if (CharVal == "gt")
				SChar = ">";
			else if (CharVal == "quot")
				SChar = "\"";
			else if (SBStrUtils.__Global.StrToIntDef(CharVal, -1) >= 0)
				SChar = new string((char)(ushort)SBStrUtils.__Global.StrToInt(CharVal), 1);
			else
				SChar = "&" + CharVal + ";";
			
			Result = Result + SChar;
		}
		else if (N.NodeType != ntComment)
			throw new EElXMLError("Invalid XML element.");

		N = N.NextSibling;
	}

	return Result;
}

public static TElXMLDOMElement FindChildElementByLocalName(TElXMLDOMElement Element, string LocalName)
{
TElXMLDOMNode N = null;
TElXMLDOMElement Result = null;

	Result = null;

	if (Element == null)
		return Result;
	
	N = Element.FirstChild;

	while (N != null)
	{
		if (N.NodeType == ntElement 
		? N.LocalName == LocalName 
		: false)
		{
			Result = (TElXMLDOMElement)N;
			break;
		}

		N = N.NextSibling;
	}

	return Result;
}

/// <summary>
/// Returns the first direct child whose local name matches Name, ignoring case, and which is either
/// in NamespaceURI or, when DefaultPrefix has no namespace in scope here, carries that prefix.
/// Deeper descendants are not searched.
/// </summary>
public static TElXMLDOMElement FindChildElement(TElXMLDOMElement Element, string Name, string NamespaceURI, string DefaultPrefix)
{
string CurNSURI = "";
string N2 = "";
TElXMLDOMNode N = null;
TElXMLDOMElement Result = null;

        Result = null;

		if (Element == null)
			return Result;
		
		CurNSURI = Element.GetCurrentNSURI(DefaultPrefix);
		N2 = SBUtils.__Global.LowerCase(Name);

		N = Element.FirstChild;

		while (N != null)
		{
			if (N.NodeType == ntElement 
			&& SBUtils.__Global.LowerCase(N.LocalName) == N2 
			&& (N.NamespaceURI == NamespaceURI || 
			((CurNSURI != null 
			? CurNSURI.Length 
			: 0) == 0 
			&& N.Prefix == DefaultPrefix)))
			{
				Result = (TElXMLDOMElement)N;
				break;
			}

			N = N.NextSibling;
		}

        return Result;
}

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
public static TElXMLDOMElement FindChildElementEnc(TElXMLDOMElement Element, string Name)
{
        return FindChildElement(Element, Name, "http://www.w3.org/2001/04/xmlenc#", "xenc");
}

public static TElXMLDOMElement FindChildElementSig(TElXMLDOMElement Element, string Name)
{
        return FindChildElement(Element, Name, "http://www.w3.org/2000/09/xmldsig#", "ds");
}

public static TElXMLDOMElement FindChildElementXAdES(TElXMLDOMElement Element, string Name, string NamespaceURI)
{
        return FindChildElement(Element, Name, NamespaceURI, "");
}
#endif

/// <summary>
/// Checks the "Id", "id" and "ID" attributes on RootElement itself, then searches its descendants
/// depth-first and returns the first match in document order.
/// </summary>
public static TElXMLDOMElement FindElementById(TElXMLDOMElement RootElement, string ID)
{
   TElXMLDOMElement Result;

  if ((RootElement["Id"] == ID 
  || RootElement["id"] == ID) 
  || RootElement["ID"] == ID)
    Result = RootElement;
  else
    Result = (TElXMLDOMElement)FindChildElementById(RootElement, ID);
  
  return Result;
}

/// <summary>
/// The name and namespace must both match exactly. The root is tested first, then its descendants
/// depth-first.
/// </summary>
public static TElXMLDOMElement FindElementByName(TElXMLDOMElement RootElement, string Name, string NamespaceURI)
{
   TElXMLDOMElement Result;

  if (RootElement.LocalName == Name 
  ? RootElement.NamespaceURI == NamespaceURI 
  : false)
    Result = RootElement;
  else
    Result = (TElXMLDOMElement)FindChildElementByName(RootElement, Name, NamespaceURI);
  
  return Result;
}

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
public static byte[] CalculateDigest(byte[] Buf, short aMethod)
{
        return CalculateDigest(Buf, aMethod, (TElCustomCryptoProviderManager)null, (TElCustomCryptoProvider)null);
}

/// <summary>
/// Hashes all of Buf with the algorithm for aMethod; an empty or null Buf gives the hash of no
/// data. Unsupported methods throw before the hash object exists, and the hash object is always
/// freed.
/// </summary>
public static byte[] CalculateDigest(byte[] Buf, short aMethod, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
{
uint Len = 0;
TElHashFunction Hash = null;
byte[] Result = default(byte[]);

    SBUtils.__Global.SetLength(ref Result, 0);

    Len = (uint)((Buf != null 
    ? ((System.Array)Buf).Length 
    : 0));

	Hash = new TElHashFunction(DigestMethodToHashAlgorithm(aMethod), (TElCPParameters)null, Manager, Prov);

	try
	{
        if (Len > 0u)
            Hash.Update(Buf, 0, (int)Len);
        
        Result = Hash.Finish();
	}
    finally
    {
        object tempObject;
        tempObject = Hash;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        Hash = (TElHashFunction)tempObject;
    }

    return Result;
}
#endif

/// <summary>
/// Hashes Count bytes of Stream starting at its current position.
/// </summary>
public static byte[] CalculateDigest(Stream Stream, long Count, short aMethod, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
{
TElHashFunction Hash = null;
byte[] Result = default(byte[]);

    SBUtils.__Global.SetLength(ref Result, 0);
	Hash = new TElHashFunction(DigestMethodToHashAlgorithm(aMethod), (TElCPParameters)null, Manager, Prov);

	try
	{
		Hash.Update(Stream, Count);
		Result = Hash.Finish();
	}
    finally
    {
        object tempObject;
        tempObject = Hash;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        Hash = (TElHashFunction)tempObject;
    }

    return Result;
}

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
/// <summary>
/// Maps a digest constant to the numeric hash identifier TElHashFunction expects. Any other value
/// throws.
/// </summary>
public static int DigestMethodToHashAlgorithm(short DigestMethod)
{
int Result = 0;

	switch (DigestMethod)
	{
		case xdmMD5 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
			break;
		case xdmSHA1 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			break;
		case xdmSHA224 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
			break;
		case xdmSHA256 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			break;
		case xdmSHA384 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
			break;
		case xdmSHA512 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
			break;
		case xdmRIPEMD160 : 
			Result = SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
			break;
		default:
			throw new EElXMLSecurityError("Hash algorithm not supported.");
	}
	return Result;
}

/// <summary>
/// An unknown digest method gives an empty string instead of throwing, unlike URIToDigestMethod.
/// </summary>
public static string DigestMethodToURI(short DigestMethod)
{
string Result = "";

	Result = "";

	switch (DigestMethod)
	{
		case xdmMD5 : 
			Result = "http://www.w3.org/2001/04/xmldsig-more#md5";
			break;
		case xdmSHA1 : 
			Result = "http://www.w3.org/2000/09/xmldsig#sha1";
			break;
		case xdmSHA224 : 
			Result = "http://www.w3.org/2001/04/xmldsig-more#sha224";
			break;
		case xdmSHA256 : 
			Result = "http://www.w3.org/2001/04/xmlenc#sha256";
			break;
		case xdmSHA384 : 
			Result = "http://www.w3.org/2001/04/xmldsig-more#sha384";
			break;
		case xdmSHA512 : 
			Result = "http://www.w3.org/2001/04/xmlenc#sha512";
			break;
		case xdmRIPEMD160 : 
			Result = "http://www.w3.org/2001/04/xmlenc#ripemd160";
			break;
	}
	return Result;
}
#endif

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
public static short URIToDigestMethod(string DigestMethod)
{
	if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
		return xdmMD5;
	else if (DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
		return xdmSHA1;
	else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha224")
		return xdmSHA224;
	else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha256")
		return xdmSHA256;
	else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha384")
		return xdmSHA384;
	else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha512")
		return xdmSHA512;
	else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#ripemd160")
		return xdmRIPEMD160;
	else
		throw new EElXMLError("Hash algorithm not supported.");
}
#if KEPT_OUT_REPEAT // repeat of SBXMLUtils.__Global's member (the fuller copy, with C14N 1.1, is built)
#endif

public static string CanonicalizationMethodToURI(short ACanonicalizationMethod)
{
	switch (ACanonicalizationMethod)
	{
		case 1 : // canonical XML
			return SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
		case 2 : // canonical XML with comments
			return SBXMLDefs.__Global.xmlCanonicalizationWithComments.DefaultVersion;
		case 5 : // minimal canonicalization
			return "http://www.w3.org/2000/09/xmldsig#minimal";
		case 3 : // exclusive canonical XML
			return SBXMLDefs.__Global.xmlCanonicalizationExcl.DefaultVersion;
		case 4 : // exclusive canonical XML with comments
			return SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.DefaultVersion;
		default:
			throw new EElXMLSecurityError("Bad canonicalization method.");
	}
}

/// <summary>
/// An empty or null URI counts as plain canonical XML (1). Unknown URIs throw.
/// </summary>
public static short URIToCanonicalizationMethod(string AURI)
{
	if ((AURI != null 
	? AURI.Length 
	: 0) == 0 
	? true 
	: SBXMLDefs.__Global.xmlCanonicalization.IsEqual(AURI))
		return 1;
	else if (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(AURI))
		return 2;
	else if (AURI == "http://www.w3.org/2000/09/xmldsig#minimal")
		return 5;
	else if (SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(AURI))
		return 3;
	else if (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(AURI))
		return 4;
	else
		throw new EElXMLSecurityError("Bad canonicalization method.");
}
#endif

/// <summary>
/// Decodes the RDN value at Index by its ASN.1 string tag. Unknown tags fall back to
/// byte-per-character conversion, like the single-byte string types.
/// </summary>
public static string GetRDNStringValue(TElRelativeDistinguishedName RDN, int Index)
{
byte[] OID = default(byte[]);
string Result = "";

	switch (RDN.get_Tags(Index))
	{
		case 18: // NumericString
		case 19: // PrintableString
		case 22: // IA5String
		case 26: // VisibleString
			Result = SBUtils.__Global.StringOfBytes(RDN.get_Values(Index));
			break;
		case 12: // UTF8String
			OID = RDN.get_Values(Index);
			Result = Encoding.UTF8.GetString(OID, 0, (OID != null 
				? ((System.Array)OID).Length 
				: 0));
			break;
		case 30: // BMPString
			OID = RDN.get_Values(Index);
			// BMPString is big-endian UTF-16. A leading FE FF or FF FE byte-order mark selects the
			// byte order and is dropped.
			if ((OID != null 
			? ((System.Array)OID).Length 
			: 0) >= 2 
			&& OID[0] == 254 
			&& OID[1] == 255)
			{
				Result = Encoding.BigEndianUnicode.GetString(OID, 2, (OID != null 
				? ((System.Array)OID).Length 
				: 0) - 2);
			}
			else if ((OID != null 
			? ((System.Array)OID).Length 
			: 0) >= 2 
			&& OID[0] == 255 
			&& OID[1] == 254)
			{
				Result = Encoding.Unicode.GetString(OID, 2, (OID != null 
				? ((System.Array)OID).Length 
				: 0) - 2);
			}
			else
			{
				Result = Encoding.BigEndianUnicode.GetString(OID, 0, (OID != null 
				? ((System.Array)OID).Length 
				: 0));
			}

			break;
		case 28: // UniversalString
			OID = RDN.get_Values(Index);
			// UniversalString is swapped to little-endian for UTF-32 unless it already starts with
			// the little-endian mark FF FE 00 00. A decoded leading U+FEFF is then removed.
			if (!((OID != null 
			? ((System.Array)OID).Length 
			: 0) >= 4 
			&& OID[0] == 255 
			&& OID[1] == 254 
			&& OID[2] == 0 
			&& OID[3] == 0))
				SBUtils.__Global.SwapBigEndianDWords(ref OID);
			
			Result = Encoding.UTF32.GetString(OID, 0, (OID != null 
			? ((System.Array)OID).Length 
			: 0));

			if ((Result != null 
			? Result.Length 
			: 0) > 0 
			? Result[0] == '\xFEFF' 
			: false)
				Result = Result.Remove(0, 1);
			
			break;
		default:
			Result = SBUtils.__Global.StringOfBytes(RDN.get_Values(Index));
			break;
	}
	return Result;
}

/// <summary>
/// Returns true when every attribute in InnerRDN has an equal OID and decoded value somewhere in
/// OuterRDN. Order and extra outer attributes are ignored, and an empty InnerRDN always matches.
/// </summary>
public static bool CompareRDNStringsNonstrict(
TElRelativeDistinguishedName InnerRDN, 
TElRelativeDistinguishedName OuterRDN
)
{
int i = 0;
int j = 0;
bool Found = false;
byte[] OID = default(byte[]);
string Value = "";
bool Result = false;

  Result = false;

  // For each attribute and OID in the inner name
  for (i = 0; i <= InnerRDN.Count - 1; i++)
	{
    OID = InnerRDN.get_OIDs(i);
    Value = GetRDNStringValue(InnerRDN, i);

    // There exists an equal attribute OID and value in the outer name
    Found = false;
    for (j = 0; j <= OuterRDN.Count - 1; j++)
		{
      if (SBUtils.__Global.CompareMem(OuterRDN.get_OIDs(j), OID))
			{
        if (GetRDNStringValue(OuterRDN, j) == Value)
				{
          Found = true;
          break;
        }
      }
    }

    if (!Found)
      return Result;
  }

  return true;
}

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
/// <summary>
/// Formats the RDN as "descriptor=value" pairs joined by ", ". Attributes the descriptor map orders
/// come first, in ascending order; unordered ones (order -1) follow in their original order.
/// </summary>
public static string FormatRDN(TElRelativeDistinguishedName RDN)
{
string DN = "";
string Descriptor = "";
string Value = "";
string Escaped = "";
int First = 0;
int Last = 0;
int K = 0;
int Index = 0;
int[] Idx = default(int[]);
int[] ValueIdx = default(int[]);
int MinIndex = 0;
int MaxIndex = 0;
string Result = "";

    DN = "";
    SBUtils.__Global.SetLength(ref Idx, RDN.Count);
    SBUtils.__Global.SetLength(ref ValueIdx, RDN.Count);
    // MinIndex starts at int.MaxValue so that only non-negative orders lower it. If no attribute
    // has an order, the ordering loop below runs zero times.
    MinIndex = int.MaxValue;
    MaxIndex = 0;

    for (int i = 0; i < (Idx != null 
		? ((System.Array)Idx).Length 
		: 0); i++)
        {
        ValueIdx[i] = RDNDescriptorMap.GetOrder(RDN.get_OIDs(i));
        if (ValueIdx[i] >= 0 
        ? ValueIdx[i] < MinIndex 
        : false)
            MinIndex = ValueIdx[i];
        
        if (ValueIdx[i] > MaxIndex)
            MaxIndex = ValueIdx[i];
        }

    Index = 0;

    for (int j = MinIndex; j <= MaxIndex; j++)
	{
        for (int i = 0; i < (ValueIdx != null 
		? ((System.Array)ValueIdx).Length 
		: 0); i++)
	        {
            if (ValueIdx[i] == j)
				{
                Idx[Index] = i;
                Index ++;
            }
	        }
	}

    for (int i = 0; i < (ValueIdx != null 
	? ((System.Array)ValueIdx).Length 
	: 0); i++)
        {
        if (ValueIdx[i] == -1)
			{
            Idx[Index] = i;
            Index ++;
        }
        }

    for (int i = 0; i < (Idx != null 
	? ((System.Array)Idx).Length 
	: 0); i++)
        {
        // Unknown OIDs are written in dotted form. An attribute whose descriptor is still empty is
        // left out of the output.
        Descriptor = RDNDescriptorMap.FindDescriptor(RDN.get_OIDs(Idx[i]));
        if ((Descriptor != null 
        ? Descriptor.Length 
        : 0) == 0)
            Descriptor = SBStrUtils.__Global.OIDToStr(RDN.get_OIDs(Idx[i]));
        
        if ((Descriptor != null 
        ? Descriptor.Length 
        : 0) > 0)
        {
            if ((DN != null 
            ? DN.Length 
            : 0) > 0)
                DN = DN + ", ";
            
            Value = GetRDNStringValue(RDN, Idx[i]);
            First = 0;

            for (K = 0; K < (Value != null 
			? Value.Length 
			: 0); K++)
			{
                if (Value[K] > ' ')
                    break;
                
                First ++;
            }

            Last = 0;

            for (K = (Value != null 
			? Value.Length 
			: 0) - 1; K >= 0; K--)
	            {
                if (Value[K] > ' ')
                    break;
                
                Last ++;
	            }

            Escaped = "";

            for (K = 0; K < (Value != null 
            ? Value.Length 
            : 0); K++)
			{
                // Whitespace at the beginning and the ending of value and control characters are hex-escaped
                if (K < First 
                || (Value != null 
				? Value.Length 
				: 0) - 1 - K < Last 
                || Value[K] < ' ')
					Escaped = Escaped + "\\" + ((ushort)Value[K]).ToString("X2");
				else if (K == 0 && Value[K] == '#')
					Escaped = Escaped + "\\" + Value[K];
				else if (Value[K] == ',' || Value[K] == '=' || Value[K] == '+' || Value[K] == '<' || Value[K] == '>' || Value[K] == '\\' || Value[K] == ';' || Value[K] == '\"')
					Escaped = Escaped + "\\" + Value[K];
				else
					Escaped = Escaped + Value[K];
            }

            DN = DN + Descriptor + "=" + Escaped;
        }
        }

    Result = DN;
	return Result;
}
#endif

/// <summary>
/// Parses a comma-separated DN string such as "CN=John, O=Acme" into RDN. Every value is added with
/// tag 12 (UTF8String). Empty types or empty values are skipped silently.
/// </summary>
public static void ExtractRDN(string Data, TElRelativeDistinguishedName RDN)
{
int i = 0;
int Pos = 0;
int c = 0;
int d = 0;
string R = "";
string V = "";
string s = "";
byte[] B = default(byte[]);
byte[] Value = default(byte[]);

    R = "";

    while ((Data != null 
    ? Data.Length 
    : 0) > 0)
        {
		    /* Read attribute */
	    Pos = Data.IndexOf(',');
        if (Pos >= 0)
            {
            R = R + Data.Substring(0, Pos);
            Data = Data.Substring(Pos + 1);
        }
        else
    		{
		    R = R + Data;
            Data = "";
        }

        // A value ending in a backslash had its comma escaped, so the comma is put back and the
        // next chunk is appended to the same attribute before it is parsed.
        if (R.Length > 0 && R[R.Length - 1] == '\\')
    		R = R + ",";
	    else
		    {
		    Pos = R.IndexOf('=');
    		if (Pos >= 0)
		    	{
			    s = R.Substring(0, Pos).Trim();
                R = R.Substring(Pos + 1).Trim();
                // The attribute is added only when both the type and the value are non-empty after
                // trimming.
                if ((s != null 
                ? s.Length 
                : 0) > 0 
                ? (R != null 
				? R.Length 
				: 0) > 0 : false)
    				{
	    			B = RDNDescriptorMap().FindOID(s);
		    		if ((B != null 
		    		? ((System.Array)B).Length 
		    		: 0) == 0)
    					{
	    				s = s.ToLower();
		    			if ((s != null 
		    			? s.Length 
		    			: 0) > 4 
		    			? s.Substring(0, 4) == "oid." : false)
			    			s = s.Remove(0, 4);
				    	// Attribute types that the descriptor map does not know are read as dotted
				    	// OIDs, with an optional "oid." prefix. Anything unparsable skips the
				    	// whole attribute.
				    	try
					    {
						    B = SBStrUtils.__Global.StrToOID(s);
					    }
					    catch
					    {
						    R = "";
						    continue;
					    }
				    }

    				// A value starting with '#' is tried as hex. An odd digit count gets a leading
    				// '0', so "#ABC" becomes the bytes 0x0A, 0xBC. Any non-hex digit drops to the
    				// catch, and the raw text is then kept as a UTF-8 value.
    				if (R[0] == '#')
	    			{
		    			// Probably ASN.1-encoded string
		    			s = R.Substring(1);
			    		try
				    	{
    						if (((s != null 
	    					? s.Length 
		    				: 0) & 1) > 0)
			    				s = "0" + s;
				    		
					    	SBUtils.__Global.SetLength(ref Value, (s != null 
						    ? s.Length 
						    : 0) / 2);

			    			i = 0;

				    		while (i < (Value != null 
	    					? ((System.Array)Value).Length 
		    				: 0))
					    	{
            // Hex digits are decoded only from characters below 256; anything wider throws into
            // the catch below, so the value falls back to ordinary text processing.
            if (s[i * 2 + 0] > 255 || s[i * 2 + 1 + 0] > 255)
                throw new System.Exception("");
            
						    	c = SBMath.__Global.HexToDecDigit(s[i * 2 + 0]);
						    	d = SBMath.__Global.HexToDecDigit(s[i * 2 + 1 + 0]);
						    	if ((c < 0 || d < 0))
							    	throw new System.Exception("");
							    	Value[i] = (byte)((c << 4) + d);

							    	i ++;
					    	}

            // The decoded hex bytes are stored under tag 12 (UTF8String) as they stand, not parsed
            // as an ASN.1 element.
            RDN.Add(B, Value, (byte)12);
							    	
						    	R = "";
						    	continue;
						    }
						    catch
						    {
						    	/* Not an ASN.1-encoded string, default processing */
						    }
    					}
				    	else if ((R[0] == '"' 
				    	&& R[R.Length - 1] == '"'))
				    		R = R.Substring(1, R.Length - 2);
				    	else
				    	{
					    V = "";
					    try
					    {
						    i = 0;

						    while (i <= (R != null 
						    ? R.Length 
						    : 0) - 1)
						    {
						    	// "\XX" with two hex digits becomes one character: "\2C" gives
						    	// ','. A backslash before any other character keeps just that
						    	// character, and a trailing lone backslash is kept as is.
						    	if (R[i + 0] == '\\')
						    	{
            c = -1;
            d = -1;
            if (i + 1 <= (R != null 
            ? R.Length 
            : 0) - 1 && R[i + 1 + 0] < 256)
                c = SBMath.__Global.HexToDecDigit(R[i + 1 + 0]);
            
            if (i + 2 <= (R != null 
            ? R.Length 
            : 0) - 1 && R[i + 2 + 0] < 256)
                d = SBMath.__Global.HexToDecDigit(R[i + 2 + 0]);
            
							    	if ((c >= 0 && d >= 0))
							    	{
							    		V = V + (char)(short)((c << 4) + d);
							    		i = i + 2;
							    	}
							    	else if (i + 1 <= (R != null 
							    	? R.Length 
							    	: 0) - 1)
							    	{
								    	V = V + R[i + 1 + 0];
								    	i = i + 1;
							    	}
							    	else
								    	V = V + R[i + 0];
						    	}
						    	else
							    	V = V + R[i + 0];
						    	i ++;
						    }

						    R = V;
					    }
					    catch
					    {
					    	/* V may contain invalid values (trailing backslash?) */
					    }
				    	}
					    
					    RDN.Add(B, SBStrUtils.__Global.StrToUTF8(R), (byte)12);
				    }
    			}
				R = "";
			}
		}
}

/// <summary>
/// Prefixes is a space-separated list. Each prefix is declared as xmlns:prefix for NamespaceURI,
/// and "#default" sets the default namespace instead.
/// </summary>
public static void AddPrefixes(TElXMLDOMElement Element, string Prefixes, string NamespaceURI)
{
string Prefix = "";
int Pos = 0;

        while ((Prefixes != null 
		? Prefixes.Length 
		: 0) > 0)
				{
		Pos = 0;

		while (Pos <= (Prefixes != null 
		? Prefixes.Length 
		: 0) - 1 && Prefixes[Pos + 0] != ' ')
			Pos ++;
		
		Prefix = Prefixes.Substring(0 + 0, Pos - 0).Trim();
		if (Pos < (Prefixes != null 
		? Prefixes.Length 
		: 0))
			Prefixes = Prefixes.Substring(Pos + 1, (Prefixes != null 
			? Prefixes.Length 
			: 0) - 1 - Pos).Trim();
		else
			Prefixes = "";
		
		if ((Prefix != null 
		? Prefix.Length 
		: 0) == 0)
			continue;
		
		if (Prefix == "#default")
			Element.SetAttributeNS("", "xmlns", NamespaceURI);
		else
			Element.SetAttributeNS("", "xmlns:" + Prefix, NamespaceURI);
	}
}

	/// <summary>
	/// Same splitting as AddTextToXMLElement, but each node is inserted before Ref instead of
	/// appended, so the text keeps its order ahead of Ref.
	/// </summary>
	internal static void InsertTextBeforeXMLElement(string Text, TElXMLDOMElement Element, TElXMLDOMNode Ref)
	{
	int Pos = 0;
	TElXMLDOMDocument Doc = null;
	TElXMLDOMNode N = null;
	char CharCode = '\uFFFF';
	string T = "";

			if (Element == null) 
				throw new EElXMLError("No XML element available.");
			
			Doc = Element.OwnerDocument;
			T = Text;

			while ((T != null 
			? T.Length 
			: 0) > 0)
			{
				Pos = 0;

				while (Pos < T.Length)
				{
					if (T[0 + Pos] == '\0' || T[0 + Pos] == '<' || T[0 + Pos] == '&')
						break;
					
					Pos ++;
				}

				if (Pos >= T.Length)
				{
					// No restricted characters found - create single text node
					N = Doc.CreateTextNode(T);
					T = "";
					Element.InsertBefore(N, Ref);
				}
				else
				{
					if (Pos > 0)
					{
						// Some text occurs before restricted character - create text node with this text
						N = Doc.CreateTextNode(T.Substring(0 + 0, Pos));
						Element.InsertBefore(N, Ref);
					}

					// Now process restricted character
					CharCode = T[0 + Pos];
					// And remove it from string
					T = T.Substring(0 + Pos + 1, T.Length - 1 - Pos);
					// Create entity reference
					N = Doc.CreateEntityReference(" ");

					if (CharCode == '<')
						N.NodeValue = "lt";
					else if (CharCode == '&')
						N.NodeValue = "amp";
					else
						N.NodeValue = SBStrUtils.__Global.IntToStr((int)CharCode);
					
					Element.InsertBefore(N, Ref);
				}
			}
	}

	/// <summary>
	/// Depth-first, in document order: an element's own Id is checked before its descendants and
	/// before its following siblings.
	/// </summary>
	private static TElXMLDOMNode FindChildElementById(TElXMLDOMNode Element, string ID)
	{
	TElXMLDOMNode N = null;
	TElXMLDOMNode Result = null;

			Result = null;

			// Enumerate all the child elements
			N = Element.FirstChild;

			while (N != null)
			{
				if (N.NodeType == ntElement)
				{
					if (((TElXMLDOMElement)N)["Id"] == ID || ((TElXMLDOMElement)N)["id"] == ID || ((TElXMLDOMElement)N)["ID"] == ID)
					{
						Result = N;
						return Result;
					}
					else
					{
						// Search recursively in each child element
						Result = FindChildElementById(N, ID);
						
						// If there is an element (found during recursion):
						if (Result != null) 
							return Result;
					}
				}

				N = N.NextSibling;
			}

			return Result;
	}

    private static TElXMLDOMNode FindChildElementByName(TElXMLDOMNode Element, string Name, string NamespaceURI)
{
TElXMLDOMNode N = null;
TElXMLDOMNode Result = null;

		Result = null;

		// Enumerate all the child elements
		N = Element.FirstChild;

		while (N != null)
		{
			if (N.NodeType == ntElement)
			{
				if (N.LocalName == Name && N.NamespaceURI == NamespaceURI)
				{
					// Search succeeded, the wanted element found
					Result = N;
					return Result;
				}
				else
				{
					// Search recursively in each child element
					Result = FindChildElementByName(N, Name, NamespaceURI);
					
					// If there is an element (found during recursion):
					if (Result != null) 
						return Result;
				}
			}

			N = N.NextSibling;
		}

		return Result;
}

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSec/__Global.cs
public static TElXMLDescriptorMap RDNDescriptorMap = new TElXMLDescriptorMap();
#endif
}
}
