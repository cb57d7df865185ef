/*
 * Holds an X.509 issuer name and certificate serial number, and moves them between object state
 * and an XML element. By default that element is X509IssuerSerial in the xmldsig namespace.
 * LoadFromXML clears the object and checks the element. It then reads an optional X509SerialNumber
 * child into bytes by way of a big integer, and an optional X509IssuerName child into the RDN.
 * SaveToXML works the other way, writing the issuer name first and the serial second. The
 * HexSerialNumber flag picks the text form of the serial, and both methods point FXMLElement at
 * the element they read or built.
 */
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBMath;
using SBRDN;

namespace SBXMLSec
{
using System.Runtime.InteropServices;
using System;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElXMLIssuerSerial : TElXMLCustomElement
{
	/// <summary>
	/// FName, FNamespaceURI and FPrefix give the outer element's local name, namespace URI and
	/// prefix; LoadFromXML checks against them and SaveToXML uses the name and URI.
	/// </summary>
	protected string FName;
	
	protected string FNamespaceURI;
	
	protected string FPrefix;
	
	protected TElRelativeDistinguishedName FIssuerRDN;
	
	/// <summary>
	/// Serial as produced by LIntToPointer; null or empty means no serial, which IsEmpty treats the
	/// same way.
	/// </summary>
	protected byte[] FSerialNumber;
	
	/// <summary>
	/// When true, SaveToXML writes the serial as "0" followed by LToStr output instead of decimal
	/// digits; false unless set.
	/// </summary>
	protected bool FHexSerialNumber;

	
	public TElXMLIssuerSerial() : base()
	{
		this.FIssuerRDN = new TElRelativeDistinguishedName();
		this.FName = "X509IssuerSerial";
		this.FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
		this.FPrefix = "ds";
	}
	
	public TElXMLIssuerSerial(string AName, string ANamespaceURI, string APrefix) : base()
	{
		this.FIssuerRDN = new TElRelativeDistinguishedName();
		this.FName = AName;
		this.FNamespaceURI = ANamespaceURI;
		this.FPrefix = APrefix;
	}
	
	public override void Clear()
	{
		base.Clear();
		this.FIssuerRDN.Clear();
		SBUtils.__Global.SetLength(ref this.FSerialNumber, 0);
	}
	
	public bool IsEmpty()
	{
		return (this.FIssuerRDN.Count == 0) && (((this.FSerialNumber != null) ? this.FSerialNumber.Length : 0) == 0);
	}
	
	public override void LoadFromXML(TElXMLDOMElement Element)
	{
		// Clearing before the checks means a rejected element still leaves the object empty.
		this.Clear();
		if (Element == null)
			throw new EElXMLSecurityError("No XML element available.");
		
		// The element passes when its local name matches and either its namespace URI or its
		// prefix matches.
		if ((!(Element is TElXMLDOMElement) || Element.LocalName != this.FName) || (Element.NamespaceURI != this.FNamespaceURI && Element.Prefix != this.FPrefix))
			throw new EElXMLSecurityError("Invalid XML element.");
		
		this.FXMLElement = Element;
		TElXMLDOMElement Child = __Global.FindChildElementSig(Element, "X509SerialNumber");
		if (Child != null)
		{
			TLInt Serial, Base, Digit, Multiplier;
			byte[] SerialBytes = null;
			SBMath.__Global.LCreate(out Serial);
			SBMath.__Global.LCreate(out Base);
			SBMath.__Global.LCreate(out Digit);
			SBMath.__Global.LCreate(out Multiplier);
			try
			{
				string Str = SBUtils.__Global.Trim(__Global.GetStrictTextFromXMLElement(Child));
				// An empty string or one starting with '0' (the form SaveToXML writes when
				// HexSerialNumber is set) goes to LInit whole; anything else is parsed here as
				// signed decimal.
				if ((((Str != null) ? Str.Length : 0) == 0) || Str[0] == '0')
					SBMath.__Global.LInit(ref Serial, Str);
				else
				{
					bool Sign;
					try
					{
						string intVal;
						// Sign true means non-negative; a leading '-' is stripped from the digits
						// and clears it.
						if (Str[0] == '-')
						{
							intVal = Str.Substring(1);
							Sign = false;
						}
						else
						{
							intVal = Str;
							Sign = true;
						}
						
						SBMath.__Global.LZero(ref Serial);
						Base.Length = 1;
						Base.Digits[0] = (uint) 10;
						Digit.Length = 1;
						int i = intVal.Length - 1;
						int k;
						// Accumulates digits left to right as Serial*10+digit: for "-123" Serial
						// goes 0, 1, 12, 123, then Sign becomes false.
						for (k = 0; k <= i; k++)
						{
							SBMath.__Global.LMult(Serial, Base, ref Multiplier);
							Digit.Digits[0] = (uint) SBStrUtils.__Global.StrToInt(new string(intVal[k], 1));
							SBMath.__Global.LAdd(Multiplier, Digit, ref Serial);
						}
						
						Serial.Sign = Sign;
					}
					catch
					{
						// If any step of the decimal parse throws, the whole trimmed string, sign
						// included, is given to LInit instead.
						SBMath.__Global.LInit(ref Serial, Str);
					}
				}
				
				SBUtils.__Global.LIntToPointer(Serial, ref SerialBytes);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref Multiplier);
				SBMath.__Global.LDestroy(ref Digit);
				SBMath.__Global.LDestroy(ref Base);
				SBMath.__Global.LDestroy(ref Serial);
			}
			
			// Assigned only after the temporaries are destroyed; with no X509SerialNumber child
			// the serial stays empty from Clear.
			this.FSerialNumber = SerialBytes;
		}
		
		// A missing X509IssuerName child leaves the RDN empty.
		Child = __Global.FindChildElementSig(Element, "X509IssuerName");
		if (Child != null)
			__Global.ExtractRDN(__Global.GetStrictTextFromXMLElement(Child), this.FIssuerRDN);
	}
	
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		if (Document == null)
			throw new EElXMLError("No XML document available.");
		
		TElXMLDOMElement Child;
		string Data;
		byte[] Serial;
		TLInt BigInteger, Quote, Remainder;
		int RemainderVal;
		// The outer element uses the configured namespace and name, but both children always use
		// the xmldsig namespace.
		TElXMLDOMElement Result = Document.CreateElementNS(this.FNamespaceURI, this.FName);
		this.FXMLElement = Result;
		Child = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509IssuerName");
		if (Formatter != null)
			Formatter.AppendElementWithText(Result, Child, __Global.FormatRDN(this.FIssuerRDN), 0);
		else
		{
			__Global.AddTextToXMLElement(__Global.FormatRDN(this.FIssuerRDN), Child);
			Result.AppendChild(Child);
		}
		
		Child = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509SerialNumber");
		SBMath.__Global.LCreate(out BigInteger);
		Serial = this.FSerialNumber;
		// An empty serial skips the byte conversion and leaves BigInteger as LCreate made it.
		if (((Serial != null) ? Serial.Length : 0) > 0)
			SBUtils.__Global.PointerToLInt(ref BigInteger, Serial);
		
		if (this.FHexSerialNumber)
			Data = "0" + SBMath.__Global.LToStr(BigInteger);
		else
		{
			SBMath.__Global.LCreate(out Quote);
			SBMath.__Global.LCreate(out Remainder);
			SBMath.__Global.LInit(ref Quote, "A");
			Data = "";
			// Emits base-10^9 chunks from the least significant upward. For 1234567890123, the
			// first pass gives quotient 1234 and remainder 567890123. The second pass leaves
			// quotient 0 and remainder 1234, so the text is "1234567890123".
			while (!SBMath.__Global.LNull(BigInteger))
			{
				SBMath.__Global.LDivSh(BigInteger, 1000000000, Quote, Remainder);
				SBMath.__Global.LCopy(ref BigInteger, Quote);
				if (!SBMath.__Global.LNull(BigInteger))
				{
					// Lower chunks are zero-padded to nine digits; a remainder not held in exactly
					// one digit word is written as 000000000.
					if (Remainder.Length == 1)
						RemainderVal = (int) Remainder.Digits[0];
					else
						RemainderVal = 0;
					
					Data = RemainderVal.ToString("D9") + Data;
				}
				else if (Remainder.Length == 1)
					Data = SBStrUtils.__Global.IntToStr((int) Remainder.Digits[0]) + Data;
			}
			
			// A false Sign on the value left after the loop adds a leading minus.
			if (!BigInteger.Sign)
				Data = "-" + Data;
			
			// A zero serial produces no chunks, so "0" is written.
			if (((Data != null) ? Data.Length : 0) == 0)
				Data = "0";
			
			SBMath.__Global.LDestroy(ref Remainder);
			SBMath.__Global.LDestroy(ref Quote);
		}
		
		SBMath.__Global.LDestroy(ref BigInteger);
		if (Formatter != null)
			Formatter.AppendElementWithText(Result, Child, Data, 0);
		else
		{
			__Global.AddTextToXMLElement(Data, Child);
			Result.AppendChild(Child);
		}
		
		return Result;
	}
	
	public TElRelativeDistinguishedName IssuerRDN
	{
		get
		{
			return this.FIssuerRDN;
		}
	}
	
	public byte[] SerialNumber
	{
		get
		{
			return this.FSerialNumber;
		}
		set
		{
			this.FSerialNumber = value;
		}
	}
	
	public bool HexSerialNumber
	{
		get
		{
			return this.FHexSerialNumber;
		}
		set
		{
			this.FHexSerialNumber = value;
		}
	}
	
}

}
