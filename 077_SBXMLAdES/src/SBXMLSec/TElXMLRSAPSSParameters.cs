/*
 * Holds RSA-PSS signature parameters (digest method, mask generation function, salt length and
 * trailer field) and maps them to and from an RSAPSSParams element in the xmldsig-more namespace.
 * The constructor and Clear set the same four defaults. LoadFromXML starts from Clear, so anything
 * missing from the element keeps its default. SaveToXML writes only values that differ from the
 * defaults and returns null when all four match them. Both methods record the element they handled
 * in FXMLElement.
 */
using SBUtils;
using SBConstants;

using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;

using SBCryptoProv;

namespace SBXMLSec
{
	public class TElXMLRSAPSSParameters : TElXMLAlgorithmParameters
	{
		/// <summary>
		/// DigestMethod and MaskGenerationFunction hold numeric codes that the SBXMLSec helpers
		/// convert to and from algorithm URIs.
		/// </summary>
		protected internal short FDigestMethod;

		protected internal int FMaskGenerationFunction;

		/// <summary>
		/// Salt length in bytes, compared against the digest size in bits shifted right by 3.
		/// </summary>
		protected internal int FSaltLength;

		protected internal int FTrailerField;

		public TElXMLRSAPSSParameters() : base()
		{
			FDigestMethod = 3;
			FMaskGenerationFunction = 513;
			FSaltLength = 32;
			FTrailerField = 1;
			// It is the only value available in current PKCS1 specification
		}

		public override void  Clear()
		{
			FDigestMethod = 3;
			FMaskGenerationFunction = 513;
			FSaltLength = 32;
			FTrailerField = 1;
			// It is the only value available in current PKCS1 specification
			base.Clear();
		}

		/// <summary>
		/// Builds a fresh instance and copies the four parameter fields; FXMLElement and other base
		/// state come from the new object's constructor, not from this one.
		/// </summary>
		public override TElXMLAlgorithmParameters Clone()
		{
			TElXMLAlgorithmParameters Result;
			Result = new TElXMLRSAPSSParameters();
			((TElXMLRSAPSSParameters)Result).FDigestMethod = FDigestMethod;
			((TElXMLRSAPSSParameters)Result).FMaskGenerationFunction = FMaskGenerationFunction
				;
			((TElXMLRSAPSSParameters)Result).FSaltLength = FSaltLength;
			((TElXMLRSAPSSParameters)Result).FTrailerField = FTrailerField;
			return Result;
		}

		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement TmpElement;

			// Clear runs before the null check, so even a call that throws on a null element first
			// resets the fields to their defaults.
			Clear();

			if (Element == null)
				throw new EElXMLError(725003, "No XML element available.");
			// Both the local name and the namespace must match exactly; the prefix is not
			// considered.
			if (Element.LocalName != "RSAPSSParams" || Element.NamespaceURI !=
				"http://www.w3.org/2007/05/xmldsig-more#")
				throw new EElXMLError(725009, "Invalid XML element.");

			FXMLElement = Element;

			// A DigestMethod without an Algorithm attribute leaves the default digest in place.
			TmpElement = SBXMLUtils.__Global.FindChildElement(Element, "DigestMethod",
				"http://www.w3.org/2000/09/xmldsig#", "ds");
			if ((TmpElement != null) && TmpElement.HasAttribute("Algorithm"))
				FDigestMethod = SBXMLSec.__Global.URIToDigestMethod(TmpElement.get_AttribStrings(
					"Algorithm"));

			TmpElement = SBXMLUtils.__Global.FindChildElement(Element, "MaskGenerationFunction",
				"http://www.w3.org/2007/05/xmldsig-more#", "pss"
				);
			if (TmpElement != null)
			{
				if (TmpElement.HasAttribute("Algorithm"))
					FMaskGenerationFunction = SBXMLSec.__Global.URIToMaskGenerationFunction(TmpElement
						.get_AttribStrings("Algorithm"));

				// The digest inside MaskGenerationFunction is read after the top-level one and
				// overwrites it, so when both are present the MGF's digest wins.
				TmpElement = SBXMLUtils.__Global.FindChildElement(TmpElement, "DigestMethod",
					"http://www.w3.org/2000/09/xmldsig#", "ds");
				if ((TmpElement != null) && TmpElement.HasAttribute("Algorithm"))
					FDigestMethod = SBXMLSec.__Global.URIToDigestMethod(TmpElement.get_AttribStrings(
						"Algorithm"));
			}

			// SaltLength and TrailerField are parsed as integers from the strict element text; an
			// absent SaltLength is the digest size in bytes (what SaveToXML leaves out), an absent
			// TrailerField keeps the default.
			TmpElement = SBXMLUtils.__Global.FindChildElement(Element, "SaltLength"
				, "http://www.w3.org/2007/05/xmldsig-more#", "pss");
			// Example: with SaltLength absent and a 512-bit digest, 512 >> 3 gives a salt length
			// of 64.
			if (TmpElement != null)
				FSaltLength = SBStrUtils.__Global.StrToInt(SBXMLUtils.__Global.GetStrictTextFromXMLElement(TmpElement));
			else
				FSaltLength = SBConstants.__Global.GetDigestSizeBits(SBXMLSec.__Global.DigestMethodToHashAlgorithm(FDigestMethod)) >> 3;

			TmpElement = SBXMLUtils.__Global.FindChildElement(Element, "TrailerField"
				, "http://www.w3.org/2007/05/xmldsig-more#", "pss");
			if (TmpElement != null)
				FTrailerField = SBStrUtils.__Global.StrToInt(SBXMLUtils.__Global.GetStrictTextFromXMLElement(TmpElement));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter
			 Formatter)
		{
			TElXMLDOMElement ParamsElement;
			
			// All-default parameters produce no element; the caller gets null, and FXMLElement is
			// left as it was.
			if (FDigestMethod == 3 && FMaskGenerationFunction
				== 513 && FSaltLength
				 == 32 && FTrailerField == 1)
			{
				return null;
			}
			// The qualified name carries the pss prefix, while the child elements below are
			// created with local names only.
			ParamsElement = Document.CreateElementNS("http://www.w3.org/2007/05/xmldsig-more#",
				"pss:RSAPSSParams");
			FXMLElement = ParamsElement;

			if (FDigestMethod != 3)
			{
				TElXMLDOMElement DigestMethodElement;
				
				DigestMethodElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",
					"DigestMethod");
				DigestMethodElement.set_AttribStrings("Algorithm", SBXMLSec.__Global.DigestMethodToURI
					(FDigestMethod));
				// With a Formatter the child is appended through it, otherwise through a plain
				// AppendChild; every child below follows the same choice.
				if (Formatter != null)
				{
					Formatter.AppendElement(ParamsElement, DigestMethodElement);
				}
				else
				{
					ParamsElement.AppendChild(DigestMethodElement);
				}
			}

			if (FMaskGenerationFunction != 513)
			{
				TElXMLDOMElement MgfElement;
				TElXMLDOMElement DigestMethodElement;

				MgfElement = Document.CreateElementNS("http://www.w3.org/2007/05/xmldsig-more#",
					"MaskGenerationFunction");
				MgfElement.set_AttribStrings("Algorithm", SBXMLSec.__Global.MaskGenerationFunctionToURI
					(FMaskGenerationFunction));

				// A non-default digest is written twice, at top level and inside
				// MaskGenerationFunction; LoadFromXML reads both and keeps the inner one, which
				// holds the same value.
				if (FDigestMethod != 3)
				{
					DigestMethodElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",
						"DigestMethod");
					DigestMethodElement.set_AttribStrings("Algorithm", SBXMLSec.__Global.DigestMethodToURI
						(FDigestMethod));
					if (Formatter != null)
					{
						Formatter.AppendElement(MgfElement, DigestMethodElement);
					}
					else
					{
						MgfElement.AppendChild(DigestMethodElement);
					}
				}
				if (Formatter != null)
				{
					Formatter.AppendElement(ParamsElement, MgfElement);
				}
				else
				{
					ParamsElement.AppendChild(MgfElement);
				}
			}

			// SaltLength is left out when it equals the digest size in bytes, matching
			// LoadFromXML's fallback; for example, with a 384-bit digest a salt of 48 writes
			// nothing, while a salt of 20 writes 20.
			if (FSaltLength != SBConstants.__Global.GetDigestSizeBits(SBXMLSec.__Global.DigestMethodToHashAlgorithm
				(FDigestMethod)) >> 3)
			{
				TElXMLDOMElement SaltLengthElement;
				string TempString;

				SaltLengthElement = Document.CreateElementNS("http://www.w3.org/2007/05/xmldsig-more#",
					"SaltLength");
				TempString = SBStrUtils.__Global.IntToStr(FSaltLength);
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(ParamsElement, SaltLengthElement, TempString, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(TempString, SaltLengthElement);
					ParamsElement.AppendChild(SaltLengthElement);
				}
				SBUtils.__Global.ReleaseString(ref TempString);
			}

			// TrailerField is written only when it differs from 1, which LoadFromXML keeps as the
			// default when the element is absent.
			if (FTrailerField != 1)
			{
				TElXMLDOMElement TrailerFieldElement;
				string TempString;

				TrailerFieldElement = Document.CreateElementNS("http://www.w3.org/2007/05/xmldsig-more#",
					"TrailerField");
				TempString = SBStrUtils.__Global.IntToStr(FTrailerField);
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(ParamsElement, TrailerFieldElement, TempString, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(TempString, TrailerFieldElement);
					ParamsElement.AppendChild(TrailerFieldElement);
				}
				SBUtils.__Global.ReleaseString(ref TempString);
			}

			return ParamsElement;
		}

		public override TElCPParameters GetCryptoProviderParameters()
		{
			return null;
		}

		public short DigestMethod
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
		
		public int MaskGenerationFunction
		{
			get
			{
				return FMaskGenerationFunction;
			}
			set
			{
				FMaskGenerationFunction = value;
			}			
		}
		
		public int SaltLength
		{
			get
			{
				return FSaltLength;
			}
			set
			{
				FSaltLength = value;
			}
		}

		public int TrailerField
		{
			get
			{
				return FTrailerField;
			}
			set
			{
				FTrailerField = value;
			}
		}
	}
}
