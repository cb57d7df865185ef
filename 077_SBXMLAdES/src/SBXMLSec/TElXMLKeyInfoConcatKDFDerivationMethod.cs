/*
 * Models the ConcatKDF key derivation method of XML Encryption 1.1 and derives key bytes from a
 * shared secret. It reads and writes the ConcatKDFParams element, which sits under the element
 * built by the base class. LoadFromXML fills the five hex-encoded parameter fields and the digest
 * URI, and SaveToXML writes them back. Derive reads the same fields, so whatever was loaded or set
 * through the properties drives the derivation. For each output block, Derive hashes a 32-bit
 * big-endian counter, the shared secret and the joined parameters, then cuts the result to the
 * requested size.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;
using SBUtils;
using SBCustomCertStorage;
using System.Security.Cryptography.X509Certificates;
using SBHashFunction;
using SBRandom;
using SBRSA;
using SBASN1Tree;
using SBASN1;
using SBDSA;
using SBCustomCertStorage;
using SBPEM;
using SBPublicKeyCrypto;
using SBConstants;
using SBX509;
using SBX509Ext;
using SBMessages;
using SBCryptoProv;
using SBConstants;
using SBOCSPCommon;
using SBOCSPClient;
using SBX509Ext;
using SBSymmetricCrypto;
using SBXMLCore;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Runtime.Versioning;
using System.Runtime.ExceptionServices;

namespace SBXMLSec
{
	#pragma warning disable 1591, 1573, 1572, 3021

	public class TElXMLKeyInfoConcatKDFDerivationMethod : TElXMLKeyInfoKeyDerivationMethod
	{

		/// <summary>
		/// Parameter values are held as raw bytes; they are hex-encoded only in the XML attributes.
		/// </summary>
		protected byte[] FAlgorithmID;

		protected byte[] FPartyUInfo;

		protected byte[] FPartyVInfo;

		protected byte[] FSuppPubInfo;

		protected byte[] FSuppPrivInfo;

		/// <summary>
		/// Digest URI that Derive maps to a hash function. Only the SHA-1, SHA-256, SHA-384 and
		/// SHA-512 URIs tested there are accepted; any other value makes Derive throw.
		/// </summary>
		protected String FDigestMethod;

		public TElXMLKeyInfoConcatKDFDerivationMethod() : base() {
			// Every parameter starts empty and the digest defaults to SHA-256, so SaveToXML can
			// run on a fresh instance, writing the three mandatory attributes from empty arrays.
			FAlgorithmID = SBUtils.__Global.EmptyArray();
			FPartyUInfo = SBUtils.__Global.EmptyArray();
			FPartyVInfo = SBUtils.__Global.EmptyArray();
			FSuppPubInfo = SBUtils.__Global.EmptyArray();
			FSuppPrivInfo = SBUtils.__Global.EmptyArray();
			FDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
			FAlgorithm = "http://www.w3.org/2009/xmlenc11#ConcatKDF";
		}

		public override void Destroy()  {
			SBUtils.__Global.ReleaseArray(ref FAlgorithmID);
			SBUtils.__Global.ReleaseArray(ref FPartyUInfo);
			SBUtils.__Global.ReleaseArray(ref FPartyVInfo);
			SBUtils.__Global.ReleaseArray(ref FSuppPubInfo);
			SBUtils.__Global.ReleaseArray(ref FSuppPrivInfo);
			SBUtils.__Global.ReleaseString(ref FDigestMethod);
			base.Destroy();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)  {
			base.LoadFromXML(Element);
			// FAlgorithm, as left by the base load, must be the ConcatKDF URI; any other
			// derivation algorithm is rejected here.
			if (!SBStrUtils.__Global.StringEquals(FAlgorithm, "http://www.w3.org/2009/xmlenc11#ConcatKDF"))
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			var Temp = SBXMLUtils.__Global.FindElementByName(Element, "ConcatKDFParams", "http://www.w3.org/2009/xmlenc11#");
			if (Temp == null)
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			// AlgorithmID, PartyUInfo and PartyVInfo are mandatory: an absent or empty attribute
			// throws.
			String S = Temp.get_AttribStrings("AlgorithmID");
			if (SBStrUtils.__Global.StringIsEmpty(S))
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			FAlgorithmID = __Global.HexToArray(S);
			S = Temp.get_AttribStrings("PartyUInfo");
			if (SBStrUtils.__Global.StringIsEmpty(S))
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			FPartyUInfo = __Global.HexToArray(S);
			S = Temp.get_AttribStrings("PartyVInfo");
			if (SBStrUtils.__Global.StringIsEmpty(S))
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			FPartyVInfo = __Global.HexToArray(S);
			// The two supplementary values are optional. When absent they are reset to empty, so
			// values from an earlier load or assignment do not survive.
			S = Temp.get_AttribStrings("SuppPubInfo");
			if (!SBStrUtils.__Global.StringIsEmpty(S))
			{
				FSuppPubInfo = __Global.HexToArray(S);
			}
			else
			{
				FSuppPubInfo = SBUtils.__Global.EmptyArray();
			}
			S = Temp.get_AttribStrings("SuppPrivInfo");
			if (!SBStrUtils.__Global.StringIsEmpty(S))
			{
				FSuppPrivInfo = __Global.HexToArray(S);
			}
			else
			{
				FSuppPrivInfo = SBUtils.__Global.EmptyArray();
			}
			// DigestMethod is searched under ConcatKDFParams. Its Algorithm attribute is stored
			// unchecked, so an unsupported URI only fails later, in Derive.
			Temp = SBXMLUtils.__Global.FindElementByName(Temp, "DigestMethod", "http://www.w3.org/2000/09/xmldsig#");
			if (Temp == null)
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			S = Temp.get_AttribStrings("Algorithm");
			FDigestMethod = S;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)  {
			TElXMLDOMElement DigestMEthodElement;
			var ConcatKDFElement = base.SaveToXML(Document, Formatter);
			var Temp = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "ConcatKDFParams");
			ConcatKDFElement.AppendChild(Temp);
			Temp.SetAttribute("AlgorithmID", __Global.ArrayToHex(FAlgorithmID));
			Temp.SetAttribute("PartyUInfo", __Global.ArrayToHex(FPartyUInfo));
			Temp.SetAttribute("PartyVInfo", __Global.ArrayToHex(FPartyVInfo));
			// Optional attributes are left out when empty, and LoadFromXML reads a missing
			// attribute back as empty, so save and load round-trip.
			if (FSuppPubInfo != null && FSuppPubInfo.Length > 0)
			{
				Temp.SetAttribute("SuppPubInfo", __Global.ArrayToHex(FSuppPubInfo));
			}
			if (FSuppPrivInfo != null && FSuppPrivInfo.Length > 0)
			{
				Temp.SetAttribute("SuppPrivInfo", __Global.ArrayToHex(FSuppPrivInfo));
			}
			DigestMEthodElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
			Temp.AppendChild(DigestMEthodElement);
			DigestMEthodElement.SetAttribute("Algorithm", FDigestMethod);
			return ConcatKDFElement;
		}

		/// <summary>
		/// KeyDataLen is a length in bits, compared against the hash output size in bits. The
		/// returned array holds at most KeyDataLen / 8 bytes.
		/// </summary>
		public override byte[] Derive(byte[] SharedSecret, int KeyDataLen)  {
			TElHashFunction HashFunction;
			int HashLen;
			int HashId;
			byte[] CurrentCounter;
			byte[] CurrentHash;
			UInt32 I;
			double NumberOfHashIterations;
			var Result = new byte[0];
			if (FDigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
			{
				HashId = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				HashLen = 160;
			}
			else
			{
				if (FDigestMethod == "http://www.w3.org/2001/04/xmlenc#sha256")
				{
					HashId = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
					HashLen = 256;
				}
				else
				{
					if (FDigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha384")
					{
						HashId = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
						HashLen = 384;
					}
					else
					{
						if (FDigestMethod == "http://www.w3.org/2001/04/xmlenc#sha512")
						{
							HashId = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
							HashLen = 512;
						}
						else
						{
							throw new EElXMLError(725763, "Hash algorithm not supported");
						}
					}
				}
			}
			// Blocks needed = ceil(KeyDataLen / HashLen). For example, 384 bits with SHA-256 gives
			// 384/256 = 1.5, rounded up to 2 blocks, or 64 bytes before truncation. KeyDataLen 0
			// gives no blocks and an empty result.
			NumberOfHashIterations = (double)KeyDataLen / HashLen;
			NumberOfHashIterations = Math.Ceiling(NumberOfHashIterations);
			// OtherInfo is AlgorithmID, PartyUInfo and PartyVInfo, then SuppPubInfo and
			// SuppPrivInfo only when non-empty, in that order. Changing the order changes every
			// derived key.
			var OtherInfo = SBUtils.__Global.SBConcatArrays(FAlgorithmID, FPartyUInfo, FPartyVInfo);
			if (FSuppPubInfo != null && FSuppPubInfo.Length > 0)
			{
				OtherInfo = SBUtils.__Global.SBConcatArrays(OtherInfo, FSuppPubInfo);
			}
			if (FSuppPrivInfo != null && FSuppPrivInfo.Length > 0)
			{
				OtherInfo = SBUtils.__Global.SBConcatArrays(OtherInfo, FSuppPrivInfo);
			}
			HashFunction = new TElHashFunction(HashId, (TElCustomCryptoProvider)null);
			try
			{
				var stop__1 = (uint)(NumberOfHashIterations);
				// The counter starts at 1, not 0, and is encoded as four big-endian bytes. Each
				// block is Hash(counter, shared secret, OtherInfo), and blocks are appended in
				// counter order.
				for (I = 1; 
				I <= stop__1; I++)
				{
					CurrentCounter = SBUtils.__Global.GetByteArrayFromDWordBE(I);
					HashFunction.Reset();
					HashFunction.Update(CurrentCounter);
					HashFunction.Update(SharedSecret);
					HashFunction.Update(OtherInfo);
					CurrentHash = HashFunction.Finish();
					Result = SBUtils.__Global.SBConcatArrays(Result, CurrentHash);
					SBUtils.__Global.ReleaseArrays(ref CurrentCounter, ref CurrentHash);
				}
			}
			finally
			{
				// The hash object is freed even when hashing throws.
				object __tmpHashFunction = HashFunction;
				SBUtils.__Global.FreeAndNil(ref __tmpHashFunction);
				HashFunction = (TElHashFunction)__tmpHashFunction;
			}
			// Integer division drops a partial byte: KeyDataLen 100 keeps 12 bytes. With SHA-256
			// and 128 bits, the single 32-byte block is cut to its first 16 bytes.
			var TruncatedLength = KeyDataLen / 8;
			if (Result.Length > TruncatedLength)
			{
				Result = SBStrUtils.__Global.SBCopy(Result, 0, TruncatedLength);
			}
			return Result;
		}

		public byte[] AlgorithmID
		{
			get
			{
				return FAlgorithmID;
			}

			set
			{
				FAlgorithmID = value;
			}
		}

		public byte[] PartyUInfo
		{
			get
			{
				return FPartyUInfo;
			}

			set
			{
				FPartyUInfo = value;
			}
		}

		public byte[] PartyVInfo
		{
			get
			{
				return FPartyVInfo;
			}

			set
			{
				FPartyVInfo = value;
			}
		}

		public byte[] SuppPubInfo
		{
			get
			{
				return FSuppPubInfo;
			}

			set
			{
				FSuppPubInfo = value;
			}
		}

		public byte[] SuppPrivInfo
		{
			get
			{
				return FSuppPrivInfo;
			}

			set
			{
				FSuppPrivInfo = value;
			}
		}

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
	}

	#pragma warning restore 1591, 1573, 1572, 3021
}
