/*
 * Provides shared SAML 2.0 support. __Global keeps namespace, name-ID format and message
 * constants, a process-wide namespace map used to prefix new element names, stream-reading
 * helpers, boolean and date conversion, random ID generation, and the time zone setting that both
 * DateTimeToString and CurrentDateTime read. TElSAMLSubjectElement maps a Subject element to one
 * identifier object plus a list of subject confirmation objects. It loads them from a DOM element
 * and writes them back through CreateElementNS, so the prefixes in its output follow the current
 * NSMap.
 */
using System;
using System.IO;
using System.Collections;

namespace SBXMLSAMLCore
{
	#region SBSAML declarations
	
	/// <summary>
	/// Holds static members only; Unit derives from it, so the same members can be reached under
	/// either name.
	/// </summary>
	public class __Global
	{
		/// <summary>The unit's initialization (namespace map, strict transforms), before its first use.</summary>
		static __Global()
		{
			Initialize();
		}

		/// <summary>
		/// Chunk size in bytes (100 KB) for the stream readers below.
		/// </summary>
		public const int BUF_SZ = 102400;

		/// <summary>
		/// CurrentDateTime gives local time only for SB_SAML_TIMEZONE_LOCAL (-1) and UTC otherwise;
		/// DateTimeToString writes an offset only for positive values.
		/// </summary>
		public static int TimeZoneOffset = 0;

		public const int SB_SAML_TIMEZONE_UTC = 0;
		public const int SB_SAML_TIMEZONE_LOCAL = -1;

		public const String SAMLVersion = "2.0";

		public const String xmlSAMLAssertionNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";
		public const String xmlSAMLProtocolNamespace = "urn:oasis:names:tc:SAML:2.0:protocol";
		public const String xmlSAMLMetadataNamespace = "urn:oasis:names:tc:SAML:2.0:metadata";
		public const String xmlSAMLMDPrefix = "md";

		public const String xmlSAMLNameIDFormatUnspecified = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";
		public const String xmlSAMLNameIDFormatEmailAddress11 = "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress";
		public const String xmlSAMLNameIDFormatEmailAddress = "urn:oasis:names:tc:SAML:2.0:nameid-format:email";
		public const String xmlSAMLNameIDFormatX509SubjectName = "urn:oasis:names:tc:SAML:1.1:nameid-format:X509SubjectName";
		public const String xmlSAMLNameIDFormatWindowsDomainQualifiedName = "urn:oasis:names:tc:SAML:1.1:nameid-format:WindowsDomainQualifiedName";
		public const String xmlSAMLNameIDFormatKerberos = "urn:oasis:names:tc:SAML:2.0:nameid-format:kerberos";
		public const String xmlSAMLNameIDFormatEntity = "urn:oasis:names:tc:SAML:2.0:nameid-format:entity";
		public const String xmlSAMLNameIDFormatPersistent = "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent";
		public const String xmlSAMLNameIDFormatTransient = "urn:oasis:names:tc:SAML:2.0:nameid-format:transient";
		public const String xmlSAMLKeyInfoConfirmationDataType = "saml:KeyInfoConfirmationDataType";
		public const String xmlSAMLPrefix = "saml";
		public const String xmlSAMLProtocolPrefix = "samlp";

		public const String SNotImplemented = "Not implemented";
		public const String SMissingAttribute = "Missing required attribute";
		public const String SMissingElement = "Missing required element";
		public const String SInvalidAttributeValue = "Invalid attribute value";
		public const String SEncryptionError = "Encryption error";
		public const String SDecryptionError = "Decryption error {0}";
		public const String SInvalidSignature = "Element signature is invalid";

		public const String SPermit = "Permit";
		public const String SDeny = "Deny";
		public const String SIndeterminate = "Indeterminate";

		public const String STrue1 = "true";
		public const char STrue2 = '1';
		public const String SFalse1 = "false";
		public const char SFalse2 = '0';

		/// <summary>
		/// Set by Initialize so the map is built only once.
		/// </summary>
		static internal bool Inited = false;

		/// <summary>
		/// Prefix map consulted by AppendPrefix; replacing it through SetSAMLNSMap changes the
		/// prefixes of every element created afterwards.
		/// </summary>
		public static SBXMLCore.TElXMLNamespaceMap NSMap;

		public static SBXMLCore.TElXMLNamespaceMap GetSAMLNSMap()
		{
			return NSMap;
		}

		public static void SetSAMLNSMap(SBXMLCore.TElXMLNamespaceMap Value)
		{
			NSMap = Value;
		}

		/// <summary>
		/// Looks up the prefix registered for URI: with the default map, the assertion namespace
		/// and "Subject" give "saml:Subject"; a URI with no prefix or an empty prefix leaves the
		/// name bare.
		/// </summary>
		internal static String AppendPrefix(String URI, String Name)
		{
			String Prefix = NSMap.FindPrefix(URI);
			String Result;
			if ((Prefix != null) && (Prefix.Length > 0))
			{
				Result = Prefix + ":" + Name;
			}
			else
			{
				Result = Name;
			}
			SBUtils.__Global.ReleaseString(ref Prefix);
			return Result;
		}
		
		public static SBXMLCore.TElXMLDOMElement CreateElementNS(SBXMLCore.TElXMLDOMDocument Document, String URI, 
			String Name)
		{
			return Document.CreateElementNS(URI, AppendPrefix(URI, Name));
		}

		/// <summary>
		/// Reads until Read returns 0 and converts each chunk separately with StringOfBytes; unlike
		/// StreamToStrUTF8, it keeps no state between chunks.
		/// </summary>
		public static string StreamToStr(Stream Input)
		{
			byte[] Buf = null;
			int N;
			string Result = "";
			
			SBUtils.__Global.SetLength(ref Buf, BUF_SZ);
			do
			{
				N = Input.Read(Buf, 0, Buf != null ? ((System.Array)Buf).Length : 0);
				if (N > 0)
					Result += SBUtils.__Global.StringOfBytes(Buf, 0, N);
			} while (N != 0);
			SBUtils.__Global.ReleaseArray(ref Buf);
			
			return Result;
		}

		/// <summary>
		/// Each chunk goes through one decoder, which keeps the bytes of a multi-byte UTF-8
		/// character split across a chunk boundary until the rest of it is read.
		/// </summary>
		public static string StreamToStrUTF8(Stream Input)
		{
			byte[] Buf = null;
			byte[] Bytes;
			int N;
			string Result = "";
			System.Text.Decoder Decoder = System.Text.Encoding.UTF8.GetDecoder();
			// up to 3 bytes held from the previous chunk come before this one's
			char[] Chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(BUF_SZ + 3)];
			
			SBUtils.__Global.SetLength(ref Buf, BUF_SZ);
			do
			{
				N = Input.Read(Buf, 0, Buf != null ? ((System.Array)Buf).Length : 0);
				if (N > 0)
				{
					// A short read is copied to an exact-size array before decoding; a full chunk
					// is decoded in place.
					if (N < (Buf != null ? ((System.Array)Buf).Length : 0))
					{
						Bytes = SBStrUtils.__Global.SBCopy(Buf, 0, N);
						Result += new string(Chars, 0, Decoder.GetChars(Bytes, 0, N, Chars, 0));
						SBUtils.__Global.ReleaseArray(ref Bytes);
					}
					else
					{
						Result += new string(Chars, 0, Decoder.GetChars(Buf, 0, N, Chars, 0));
					}
				}
			} while (N != 0);
			// The final call with flush set emits whatever the decoder still holds from an
			// incomplete trailing sequence.
			Result += new string(Chars, 0, Decoder.GetChars(Buf, 0, 0, Chars, 0, true));
			SBUtils.__Global.ReleaseArray(ref Buf);
			
			return Result;
		}

		/// <summary>
		/// Collects the whole stream, growing the result by each chunk: reads of 102400 and 5 bytes
		/// give a 102405-byte array, and an empty stream gives an empty array.
		/// </summary>
		public static byte[] StreamToArray(Stream Input)
		{
			byte[] Buf = null;
			byte[] Result = null;
			int N, L;
			
			SBUtils.__Global.SetLength(ref Result, 0);
			SBUtils.__Global.SetLength(ref Buf, BUF_SZ);
			do
			{
				N = Input.Read(Buf, 0, Buf != null ? ((System.Array)Buf).Length : 0);
				if (N > 0)
				{
					L = ((Result != null) ? ((System.Array)Result).Length : 0);
					SBUtils.__Global.SetLength(ref Result, L + N);
					SBUtils.__Global.SBMove(Buf, 0, Result, L, N);
				}
			} while (N != 0);
			SBUtils.__Global.ReleaseArray(ref Buf);
			
			return Result;
		}
		
		public static SBXMLCore.TElXMLDOMElement FindChildElement(SBXMLCore.TElXMLDOMElement Element, String Name, String NamespaceURI)
		{
			return SBXMLUtils.Unit.FindChildElement(Element, Name, NamespaceURI, "");
		}

		/// <summary>
		/// Frees every item and then empties the list, but the list object itself stays; a null
		/// list is ignored.
		/// </summary>
		public static void FreeList(ArrayList List)
		{
			object obj;
			if (List == null)
				return;
			int cnt = List.Count - 1;
			for (int i = 0; i <= cnt; i++)
			{
				obj = List[i];
				SBUtils.__Global.FreeAndNil(ref obj);
			}
			List.Clear();
		}

		/// <summary>
		/// Accepts exactly "true", "1", "false" or "0", case-sensitive; anything else, including
		/// null or "True", throws EElSAMLError with SInvalidAttributeValue.
		/// </summary>
		public static bool XMLStrToBool(String S)
		{
			if (((S == STrue1) || (S == "1")))
			{
				return true;
			}
			else if (((S == SFalse1) || (S == "0")))
			{
				return false;
			}
			else
			{
				throw new EElSAMLError(SInvalidAttributeValue);
			}
		}
		
		public static String BoolToXMLStr(bool B)
		{
			if (B == true)
			{
				return STrue1;
			}
			else
			{
				return SFalse1;
			}
		}
		
		/// <summary>
		/// Prefixes "Id-" to Len random bytes rendered by BinaryToString.
		/// </summary>
		public static String GenerateID(int Len)
		{
			return "Id-" + RandomString(Len);
		}

		public static String GenerateID()
		{
			return "Id-" + RandomString();
		}

		public static String RandomString(int Len)
		{
			byte[] Buf = null;
			String Result;
			
			SBUtils.__Global.SetLength(ref Buf, Len);
			SBRandom.__Global.SBRndGenerate(ref Buf, Len);
			Result = SBUtils.__Global.BinaryToString(Buf, 0, Len);
			SBUtils.__Global.ReleaseArray(ref Buf);
			return Result;
		}

		/// <summary>
		/// Same as RandomString(Len) with a length of 16 bytes.
		/// </summary>
		public static String RandomString()
		{
			byte[] Buf = null;
			String Result;
			int Len = 16;
			
			SBUtils.__Global.SetLength(ref Buf, Len);
			SBRandom.__Global.SBRndGenerate(ref Buf, Len);
			Result = SBUtils.__Global.BinaryToString(Buf, 0, Len);
			SBUtils.__Global.ReleaseArray(ref Buf);
			return Result;
		}

		public static String DateTimeToString(DateTime DT)
		{
			// Writes DATE_TIME structure as an XML string according
			// to dateTime scheme. 
			if (TimeZoneOffset <= 0)
			{
				// don't append timezone if it's 0 (no timezone) or negative (UTC)
				return SBXMLUtils.Unit.DateTimeToXMLString(DT, SBXMLUtils.TSBXMLDateTimeFormat.xdf7);
			}
			else
			{
				return SBXMLUtils.Unit.DateTimeToXMLString(DT, SBXMLUtils.TSBXMLDateTimeFormat.xdf7, TimeZoneOffset);
			}
		}

		/// <summary>
		/// Only SB_SAML_TIMEZONE_LOCAL selects local time; 0 and positive offsets both use UTC.
		/// </summary>
		public static DateTime CurrentDateTime()
		{
			if (TimeZoneOffset == SB_SAML_TIMEZONE_LOCAL)
			{
				return SBUtils.__Global.DateTimeNow();
			}
			return SBUtils.__Global.DateTimeUtcNow();
		}

		/// <summary>
		/// Runs from the static constructor; any later call returns at once, so it never overwrites
		/// a map set through SetSAMLNSMap.
		/// </summary>
		public static void Initialize()
		{
			if (Inited)
				return;

			NSMap = new SBXMLCore.TElXMLNamespaceMap();
			NSMap.AddNamespace(xmlSAMLPrefix, xmlSAMLAssertionNamespace);
			NSMap.AddNamespace(xmlSAMLProtocolPrefix, xmlSAMLProtocolNamespace);
			NSMap.AddNamespace(xmlSAMLMDPrefix, xmlSAMLMetadataNamespace);
			NSMap.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
			// force strict mode for transforms
			SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass.Instance.SetDefaultStrictMode(true);
			Inited = true;
		}
	}

	public class Unit : __Global
	{
	}
	
	#endregion

	#region TElSAMLSubjectElement

	/// <summary>
	/// Holds at most one identifier, taken from BaseID, else NameID, else EncryptedID, plus any
	/// number of subject confirmations; the element owns both and frees them in Cleanup.
	/// </summary>
	public class TElSAMLSubjectElement : TElSAMLElement
	{	
		/// <summary>
		/// True when LoadFromXML found an identifier element; no other member changes it.
		/// </summary>
		protected bool FSequence;

		protected TElSAMLID FID;

		protected ArrayList FSubjectConfirmations;
		
		
		/// <summary>
		/// Frees the identifier and each confirmation and empties the list but keeps the list
		/// object, so the element can be loaded again; Destroy frees the list itself afterwards.
		/// </summary>
		private void Cleanup()
		{
			
			object t = FID;
			SBUtils.__Global.FreeAndNil(ref t);
			FID = (TElSAMLID) t;

			TElSAMLSubjectConfirmationElement T;
			int cnt = FSubjectConfirmations.Count - 1;
			for (int i = 0; i <= cnt; i++)
			{
				T = FSubjectConfirmations[i] as TElSAMLSubjectConfirmationElement;
				t = T;
				SBUtils.__Global.FreeAndNil(ref t);
				T = (TElSAMLSubjectConfirmationElement) t;
			}
			FSubjectConfirmations.Clear();
		}
		
		/// <summary>
		/// An index out of range yields null rather than an exception.
		/// </summary>
		protected TElSAMLSubjectConfirmationElement GetSubjectConfirmation(int Index)
		{
			if ((Index >= 0) && (Index < FSubjectConfirmations.Count))
			{
				return FSubjectConfirmations[Index]  as TElSAMLSubjectConfirmationElement;
			}
			return null;
		}

		protected int GetSubjectConfirmationCount()
		{
			return FSubjectConfirmations.Count;
		}

		public TElSAMLSubjectElement() : base()
		{
			FSubjectConfirmations = new ArrayList();
		}

		public override void Destroy()
		{
			Cleanup();
			object t = FSubjectConfirmations;
			SBUtils.__Global.FreeAndNil(ref t);
			FSubjectConfirmations = (ArrayList) t;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			TElSAMLSubjectConfirmationElement SubjectConfirmation;
			SBXMLCore.TElXMLNamespaceMap NSMap = null;
			SBXMLCore.TElXMLDOMElement ChildElement;
			SBXMLCore.TElXMLNodeSet Nodes = null;
			int i;
			
			if (Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			// Only the local name is checked, so a Subject element in any namespace is accepted.
			if (Element.LocalName != "Subject")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			// Clear runs before loading, so a failure partway leaves whatever had been read up to
			// that point.
			Clear();
			FXMLElement = Element;
			// The identifier kinds are tried in order and the first one found wins; ChildElement
			// ends up null only when none is present.
			ChildElement = __Global.FindChildElement(Element, "BaseID", __Global.xmlSAMLAssertionNamespace);
			if (ChildElement != null)
			{
				FID = new TElSAMLBaseIDElement();
				FID.LoadFromXML(ChildElement);
			}
			else
			{
				ChildElement = __Global.FindChildElement(Element, "NameID", __Global.xmlSAMLAssertionNamespace);
				if (ChildElement != null)
				{
					FID = new TElSAMLNameIDElement();
					FID.LoadFromXML(ChildElement);
				}
				else
				{
					ChildElement = __Global.FindChildElement(Element, "EncryptedID", __Global.xmlSAMLAssertionNamespace);
					if (ChildElement != null)
					{
						FID = new TElSAMLEncryptedIDElement();
						FID.LoadFromXML(ChildElement);
					}
				}
			}
			FSequence = (ChildElement != null);
			
			try
			{
				// A local map binds the saml prefix for this query, independent of the shared
				// NSMap.
				NSMap = new SBXMLCore.TElXMLNamespaceMap();
				NSMap.AddNamespace(__Global.xmlSAMLPrefix, __Global.xmlSAMLAssertionNamespace);
				Nodes = Element.SelectNodes("saml:SubjectConfirmation", NSMap);
				if (Nodes != null)
				{
					int cnt = Nodes.Count - 1;
					for (i = 0; i <= cnt; i++)
					{
						SubjectConfirmation = new TElSAMLSubjectConfirmationElement();
						SubjectConfirmation.LoadFromXML(Nodes.get_NodeDefault(i) as SBXMLCore.TElXMLDOMElement);
						FSubjectConfirmations.Add(SubjectConfirmation);
					}
				}
			}
			finally
			{
				object tmp;
				tmp = Nodes;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Nodes = (SBXMLCore.TElXMLNodeSet) tmp;
				tmp = NSMap;
				SBUtils.__Global.FreeAndNil(ref tmp);
				NSMap = (SBXMLCore.TElXMLNamespaceMap) tmp;
			}
			// A Subject with neither an identifier nor a confirmation is rejected after loading.
			if (!FSequence && (FSubjectConfirmations.Count == 0))
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
		}

		/// <summary>
		/// Writes the identifier first, then the confirmations in list order; with both empty the
		/// result is an empty Subject element.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			SBXMLCore.TElXMLDOMElement result, tmp;
			TElSAMLSubjectConfirmationElement SubjectConfirmation;
			int i;
			
			result = __Global.CreateElementNS(Document, __Global.xmlSAMLAssertionNamespace, "Subject");
			if (FID != null)
			{
				tmp = FID.SaveToXML(Document, Formatter);
				result.AppendChild(tmp);
			}
			int cnt = FSubjectConfirmations.Count - 1;
			for (i = 0; i <= cnt; i++)
			{
				SubjectConfirmation = FSubjectConfirmations[i] as TElSAMLSubjectConfirmationElement;
				tmp = SubjectConfirmation.SaveToXML(Document, Formatter);
				result.AppendChild(tmp);
			}
			return result;
		}

		/// <summary>
		/// Appends an empty confirmation and returns its index, for use with the
		/// SubjectConfirmations indexer.
		/// </summary>
		public int AddSubjectConfirmation()
		{
			TElSAMLSubjectConfirmationElement T;
			T = new TElSAMLSubjectConfirmationElement();
			return FSubjectConfirmations.Add(T);
		}

		/// <summary>
		/// ArrayList.RemoveAt throws ArgumentOutOfRangeException when Index is out of range.
		/// </summary>
		public void RemoveSubjectConfirmation(int Index)
		{
			FSubjectConfirmations.RemoveAt(Index);
		}
		
		public bool Sequence
		{
			get
			{
				return FSequence;
			}
		}

		/// <summary>
		/// The setter stores the object as given and leaves Sequence unchanged; Cleanup later frees
		/// whatever ID holds.
		/// </summary>
		public TElSAMLID ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("SubjectConfirmations")]
		public TElSAMLSubjectConfirmationElement this[int Index]
		{
			get
			{
				return GetSubjectConfirmation(Index);
			}
		}

		public int SubjectConfirmationCount
		{
			get
			{
				return GetSubjectConfirmationCount();
			}
		}

	}
	
	#endregion

}
