/*
 * Supplies helpers for SOAP documents: a version number resolves to an envelope namespace URI, and
 * an element's Id attribute can be read or written. Both Id helpers use the same matching rule. An
 * attribute matches when its local name is Id, ID or id and its namespace is either the SOAP
 * security namespace or empty. A value written by the setter is therefore the one the getter later
 * returns. Both helpers throw EElXMLSOAPError with code 725003 on a null element, and the string
 * constants hold messages for that error type.
 */
using System;

namespace SBXMLSOAPCore
{
	using SBXMLCore;
	using SBUtils;
	using SBXMLDefs;
	using SBConstants;
	using SBStrUtils;
	using SBXMLUtils;
	using System.IO;
	using System.Text;
	using Stream = System.IO.Stream;
	using StringBuilder = System.Text.StringBuilder;
	using Byte = System.Byte;
	using SByte = System.SByte;
	using Word = System.UInt16;
	using Integer = System.Int32;
	using Cardinal = System.UInt32;
	using Int64 = System.Int64;
	using UInt64 = System.UInt64;
	using LongInt = System.Int32;
	using LongWord = System.UInt32;
	using Char = System.Char;
	using PChar = System.String;
	using Real48 = System.Double;
	using Single = System.Single;
	using Double = System.Double;
	using Extended = System.Double;
	using Comp = System.Double;
	using TSBString = System.String;
	using Boolean = System.Boolean;
	using Real = System.Double;
	using POleVariant = System.Object;
	
	public class __Global : Object
	{
		/// <summary>
		/// Version numbers accepted by GetSOAPNamespaceURI; 1 and 2 are the only values with their
		/// own switch case.
		/// </summary>
		public const short SOAP_v1_1 = 1;
		
		public const short SOAP_v1_2 = 2;
		
		public const string SSOAPUnsupportedOperation = "This operation is not supported";
		
		public const string SSOAPDocumentElementExists = "The XML document already contains a DocumentElement";
		
		public const string SSOAPEnvelopeBodyElementExists = "SOAP envelope already contain a Body element";
		
		public const string SSOAPEnvelopeHeaderElementExists = "SOAP envelope already contain a Header element";
		
		public const string SSOAPHeaderElementNotLoaded = "Header element is not loaded";
		
		public const string SSOAPHeaderBlockNotLoaded = "Header block is not loaded";
		
		public const string SSOAPBodyElementNotLoaded = "Body element is not loaded";
		
		
		/// <summary>
		/// Any value other than 2 yields the SOAP 1.1 envelope URI, so 0 or 3 behave like
		/// SOAP_v1_1; only 2 reads the value held in SBXMLDefs.
		/// </summary>
		public static string GetSOAPNamespaceURI(short Version)
		{
			string Result;
			switch ((int) Version)
			{
				case 1: 
					Result = "http://schemas.xmlsoap.org/soap/envelope/";
					break;
				
				case 2: 
					Result = SBXMLDefs.__Global.xmlSOAPEnvelopeNamespace_v1_2.DefaultVersion;
					break;
				
				default: 
					Result = "http://schemas.xmlsoap.org/soap/envelope/";
					break;
				
			}
			return Result;
		}
		
		
		/// <summary>
		/// Returns the value of the first matching attribute in attribute order, or an empty string
		/// when none matches, so callers cannot tell an element without an Id from one whose Id is
		/// empty.
		/// </summary>
		public static string SOAPSecGetElementId(TElXMLDOMElement Element)
		{
			string Result = "";
			TElXMLDOMNode Attr;
			if (Element == null)
				throw new EElXMLSOAPError(725003, "No XML element available.");
			
			int stop = Element.Attributes.Count - 1;
			{
				for (int i = 0; i <= stop; i++)
				{
					Attr = Element.Attributes[i];
					// NodeType 2 is the DOM attribute node type, so other node kinds in the list
					// are skipped; the name test is exact per spelling, so iD, or an Id in some
					// other namespace, is not taken.
					if ((Attr.NodeType == 2) && (String.CompareOrdinal(Attr.LocalName, "Id") == 0 || String.CompareOrdinal(Attr.LocalName, "ID") == 0 || String.CompareOrdinal(Attr.LocalName, "id") == 0) && (String.CompareOrdinal(Attr.NamespaceURI, "http://schemas.xmlsoap.org/soap/security/2000-12") == 0 || SBStrUtils.__Global.StringIsEmpty(Attr.NamespaceURI)))
					{
						Result = Attr.NodeValue;
						break;
					}
				}
			}
			return Result;
		}
		
		
		/// <summary>
		/// Overwrites the first attribute the getter would read, keeping its existing name and
		/// namespace; only if none matches does it add a new Id in the SOAP security namespace.
		/// </summary>
		public static void SOAPSecSetElementId(TElXMLDOMElement Element, string Value)
		{
			TElXMLDOMNode Attr;
			if (Element == null)
				throw new EElXMLSOAPError(725003, "No XML element available.");
			
			int stop = Element.Attributes.Count - 1;
			{
				for (int i = 0; i <= stop; i++)
				{
					Attr = Element.Attributes[i];
					if ((Attr.NodeType == 2) && (String.CompareOrdinal(Attr.LocalName, "Id") == 0 || String.CompareOrdinal(Attr.LocalName, "ID") == 0 || String.CompareOrdinal(Attr.LocalName, "id") == 0) && (String.CompareOrdinal(Attr.NamespaceURI, "http://schemas.xmlsoap.org/soap/security/2000-12") == 0 || SBStrUtils.__Global.StringIsEmpty(Attr.NamespaceURI)))
					{
						Attr.NodeValue = Value;
						// Returning here stops the scan, so a second matching attribute keeps its
						// old value and no new attribute is added.
						return ;
					}
				}
			}
			Element.SetAttributeNS("http://schemas.xmlsoap.org/soap/security/2000-12", "Id", Value);
		}
	}
	
	
	/// <summary>
	/// Has no members of its own; it exposes the same static constants and helpers as __Global.
	/// </summary>
	public class Unit : __Global
	{
	}
	
	
	/// <summary>
	/// Each constructor passes its arguments unchanged to the matching EElXMLSecurityError
	/// constructor, so catching the base type also catches these errors.
	/// </summary>
	public class EElXMLSOAPError : SBXMLDefs.EElXMLSecurityError
	{
		public EElXMLSOAPError(string AMessage) : base(AMessage)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElXMLSOAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
	}
}
