/*
 * Reads and writes the XML that describes how an Office file is encrypted, and the SignatureTime
 * element used by package digital signatures. TElOfficeXMLEncryption owns a keyData part, a
 * dataIntegrity part and a list of key encryptors. Each key encryptor is parsed as a password
 * encryptor that keeps salt, hash and cipher settings and encrypted verifier and key blobs as
 * attributes. Every class follows one pattern: LoadFromXML clears its state, checks the element's
 * local name and namespace, stores the element in FXMLElement and then reads its children.
 * SaveToXML builds a fresh element in the given document and adds children through the formatter
 * when one is given, or with AppendChild when it is not. Parents free the child objects they own
 * in Clear, Delete or Destroy.
 */
#pragma warning disable 1574

using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SBOfficeCommon;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBXMLDefs.__Global;
using static SBXMLUtils.__Global;

namespace SBOfficeXMLCore
{

	/// <summary>
	/// A list of key encryptors that owns its items: an item handed to Add or Insert is freed by
	/// Delete, Clear or Destroy, so callers must not free it themselves.
	/// </summary>
	public class TElOfficeXMLKeyEncryptors : TElXMLCustomElement
	{
		/// <summary>
		/// Holds TElOfficeXMLKeyEncryptor instances only; the casts in the accessors and in Clear
		/// rely on this.
		/// </summary>
		protected ArrayList FKeyEncryptors;
		
		protected int GetCount() { return FKeyEncryptors.Count; }
		
		protected TElOfficeXMLKeyEncryptor GetKeyEncryptor(int Index)
		{
			TElOfficeXMLKeyEncryptor result;
			// Valid indexes run from 0 to Count - 1, so on an empty list every index raises the
			// error.
			if (Index >= 0 && Index < Count)
				result = (TElOfficeXMLKeyEncryptor)FKeyEncryptors[Index];
			else
				throw new EElOfficeXMLError(733187, "Index out of bounds ({0})", Index);
			return result;
		}
		
		public TElOfficeXMLKeyEncryptors()
				: base()
		{
			FKeyEncryptors = new ArrayList();
		}
		
		public override void Destroy()
		{
			// Items are freed by Clear before the list object itself is released.
			Clear();
			object List = FKeyEncryptors;
			FreeAndNil(ref List);
			FKeyEncryptors = (ArrayList)List;
			base.Destroy();
		}
		
		public int Add(TElOfficeXMLKeyEncryptor AKeyEncryptor)
		{
			int result;
			// A null encryptor is not stored and the result is -1, so a caller can tell that
			// nothing was added.
			if (AKeyEncryptor != null)
				result = FKeyEncryptors.Add(AKeyEncryptor);
			else
				result = -1;
			return result;
		}
		
		public void Insert(int Index, TElOfficeXMLKeyEncryptor AKeyEncryptor)
		{
			// There is no bounds check here beyond the one ArrayList.Insert makes, which accepts
			// an index equal to Count and so appends.
			FKeyEncryptors.Insert(Index, AKeyEncryptor);
		}
		
		public void Delete(int Index)
		{
			if (Index >= 0 && Index < Count)
			{
				((TElOfficeXMLKeyEncryptor)FKeyEncryptors[Index]).Free();
				FKeyEncryptors.RemoveAt(Index);
			}
			else
				throw new EElOfficeXMLError(733187, "Index out of bounds ({0})", Index);
		}
		
		public override void Clear()
		{
			base.Clear();
			int I = 0;
			// For an empty list stop is -1 and the loop is skipped; otherwise stop is raised by
			// one so that the do-while runs for indexes 0 to Count - 1. For example, with 3 items
			// it frees indexes 0, 1 and 2.
			int stop = FKeyEncryptors.Count - 1;
			if (I <= stop)
			{
				stop++;
				do
				{
					((TElOfficeXMLKeyEncryptor)FKeyEncryptors[I]).Free();
					// Each slot is set to null after its item is freed, and only then is the list
					// emptied.
					FKeyEncryptors[I] = null;
					I++;
				}
				while (I != stop);
			}
			FKeyEncryptors.Clear();
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing first frees any encryptors from an earlier load; if a later child fails to
			// parse, the encryptors added before it stay in the list.
			Clear();
			
			if (Element == null)
				throw new EElOfficeXMLParseError(734211, "No XML element available");
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "keyEncryptors" || Element.NamespaceURI != "http://schemas.microsoft.com/office/2006/encryption") 
				throw new EElOfficeXMLParseError(734210, "Invalid XML element");
			
			FXMLElement = Element;
			TElXMLDOMNode Child = Element.FirstChild as TElXMLDOMNode;
			while (Child != null)
			{
				// Node type 1 is the DOM element node type. Text, comments and elements with other
				// names are skipped, and the namespace of the child is not checked here.
				if (Child.NodeType == 1 && Child.LocalName == "keyEncryptor")
				{
					// Every keyEncryptor child is parsed as a password encryptor. Its LoadFromXML
					// throws when the uri attribute differs, so a keyEncryptor of any other kind
					// aborts the whole load.
					TElOfficeXMLKeyEncryptor KeyEnc = new TElOfficeXMLPasswordKeyEncryptor();
					try
					{
						KeyEnc.LoadFromXML(Child as TElXMLDOMElement);
						FKeyEncryptors.Add(KeyEnc);
					}
					catch (Exception)
					{
						// The encryptor was not added to the list yet, so it is freed here before
						// the exception is rethrown, keeping ownership with the list only.
						object Obj = KeyEnc;
						FreeAndNil(ref Obj);
						KeyEnc = (TElOfficeXMLKeyEncryptor)Obj;
						throw;
					}
				}
				Child = Child.NextSibling as TElXMLDOMNode;
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result;
			
			if (Document == null)
				throw new EElOfficeXMLError(734212, "No XML document available");
			
			TElXMLDOMElement Child;
			TElXMLDOMElement Element = Document.CreateElementNS("http://schemas.microsoft.com/office/2006/encryption", "keyEncryptors");
			FXMLElement = Element;
			
			// Uses the same exclusive-end loop as Clear, so the children are written in list order
			// and an empty list gives an empty keyEncryptors element.
			int stop = Count - 1;
			int J = 0;
			if (J <= stop)
			{
				stop++;
				do
				{
					// With a formatter, the formatter appends the child element; without one, the
					// child builds its own element and it is appended directly.
					if (Formatter != null)
						Formatter.AppendElement(Element, this[J], Document);
					else
					{
						Child = this[J].SaveToXML(Document);
						Element.AppendChild(Child);
					}
					J++;
				}
				while (J != stop);
			}
			
			result = Element;
			return result;
		}
		
		public int Count { get { return GetCount(); } }
		
		/// <summary>
		/// IndexerName makes the indexer appear as a property named KeyEncryptors to other .NET
		/// languages.
		/// </summary>
		[IndexerName("KeyEncryptors")]
		public TElOfficeXMLKeyEncryptor this[int Index] { get { return GetKeyEncryptor(Index); } }
	}
	
	
	/// <summary>
	/// A password-based key encryptor stored as a keyEncryptor element whose encryptedKey child, in
	/// the password namespace, carries every setting as an attribute.
	/// </summary>
	public class TElOfficeXMLPasswordKeyEncryptor : TElOfficeXMLKeyEncryptor
	{
		private byte[] FEncryptedVerifierHashInput;
		private byte[] FEncryptedKeyValue;
		private byte[] FSaltValue;
		private byte[] FEncryptedVerifierHashValue;
		
		private int FHashSize;
		private int FSpinCount;
		private int FBlockSize;
		private int FSaltSize;
		private int FKeyBits;
		
		private string FHashAlgorithm;
		private string FCipherAlgorithm;
		private string FCipherChaining;
		
		private void SetSaltValue(byte[] Value)
		{
			FSaltValue = CloneArray(Value);
		}
		
		private void SetEncryptedVerifierHashInput(byte[] Value)
		{
			FEncryptedVerifierHashInput = CloneArray(Value);
		}
		
		private void SetEncryptedVerifierHashValue(byte[] Value)
		{
			FEncryptedVerifierHashValue = CloneArray(Value);
		}
		
		private void SetEncryptedKeyValue(byte[] Value)
		{
			FEncryptedKeyValue = CloneArray(Value);
		}
		
		public TElOfficeXMLPasswordKeyEncryptor() : base()
		{
			// LoadFromXML compares the element's uri attribute against this value and rejects any
			// other kind of encryptor.
			FURI = "http://schemas.microsoft.com/office/2006/keyEncryptor/password";

			SetLength(ref FSaltValue, 0);
			SetLength(ref FEncryptedVerifierHashInput, 0);
			SetLength(ref FEncryptedVerifierHashValue, 0);
			SetLength(ref FEncryptedKeyValue, 0);
			
			FHashSize = 0;
			FKeyBits = 0;
			FSaltSize = 0;
			FBlockSize = 0;
			// A spin count of -1 marks it as unset, and it is the same default that LoadFromXML
			// uses when the attribute is missing.
			FSpinCount = -1;
			
			FHashAlgorithm = EmptyXMLString;
			FCipherAlgorithm = EmptyXMLString;
			FCipherChaining = EmptyXMLString;
		}
		
		public override void Destroy()
		{
			ReleaseArray(ref FSaltValue);
			ReleaseArray(ref FEncryptedVerifierHashInput);
			ReleaseArray(ref FEncryptedVerifierHashValue);
			ReleaseArray(ref FEncryptedKeyValue);
			
			ReleaseString(ref FHashAlgorithm);
			ReleaseString(ref FCipherAlgorithm);
			ReleaseString(ref FCipherChaining);
			
			base.Destroy();
		}
		
		public override void Clear()
		{
			// Resets to the same values the constructor sets, so a cleared object matches a new
			// one.
			base.Clear();

			SetLength(ref FSaltValue, 0);
			SetLength(ref FEncryptedVerifierHashInput, 0);
			SetLength(ref FEncryptedVerifierHashValue, 0);
			SetLength(ref FEncryptedKeyValue, 0);
			
			FHashSize = 0;
			FKeyBits = 0;
			FSaltSize = 0;
			FBlockSize = 0;
			FSpinCount = -1;
			
			FHashAlgorithm = EmptyXMLString;
			FCipherAlgorithm = EmptyXMLString;
			FCipherChaining = EmptyXMLString;
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement EncryptedKeyEl;
			
			Clear();
			
			if (Element == null)
				throw new EElOfficeXMLParseError(734211, "No XML element available");
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "keyEncryptor" || Element.NamespaceURI != "http://schemas.microsoft.com/office/2006/encryption") 
				throw new EElOfficeXMLParseError(734210, "Invalid XML element");
			// The uri attribute must match FURI exactly; an element with a different key encryptor
			// URI gets its own error code.
			if (Element.get_AttribStrings("uri") != FURI)
				throw new EElOfficeXMLParseError(734213, "Invalid key encryptor XML element");
			
			FXMLElement = Element;
			// The encryptedKey child is looked up in the password namespace, with "p" as the
			// prefix argument.
			EncryptedKeyEl = FindChildElement(Element, "encryptedKey", "http://schemas.microsoft.com/office/2006/keyEncryptor/password", "p");
			
			// StrToIntDef gives the default when an attribute is missing or not a number, so such
			// values become 0, or -1 for spinCount.
			FHashSize = StrToIntDef(EncryptedKeyEl.get_AttribStrings("hashSize"), 0);
			FKeyBits = StrToIntDef(EncryptedKeyEl.get_AttribStrings("keyBits"), 0);
			FSaltSize = StrToIntDef(EncryptedKeyEl.get_AttribStrings("saltSize"), 0);
			FBlockSize = StrToIntDef(EncryptedKeyEl.get_AttribStrings("blockSize"), 0);
			FSpinCount = StrToIntDef(EncryptedKeyEl.get_AttribStrings("spinCount"), -1);
			
			FHashAlgorithm = EncryptedKeyEl.get_AttribStrings("hashAlgorithm");
			FCipherAlgorithm = EncryptedKeyEl.get_AttribStrings("cipherAlgorithm");
			FCipherChaining = EncryptedKeyEl.get_AttribStrings("cipherChaining");
			
			// The four binary values are stored in the XML as base64 text and are decoded into
			// byte arrays here.
			FSaltValue = ConvertFromBase64String(EncryptedKeyEl.get_AttribStrings("saltValue"));
			FEncryptedVerifierHashInput = ConvertFromBase64String(EncryptedKeyEl.get_AttribStrings("encryptedVerifierHashInput"));
			FEncryptedVerifierHashValue = ConvertFromBase64String(EncryptedKeyEl.get_AttribStrings("encryptedVerifierHashValue"));
			FEncryptedKeyValue = ConvertFromBase64String(EncryptedKeyEl.get_AttribStrings("encryptedKeyValue"));
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element;
			TElXMLDOMElement EncryptedKeyEl;
			TElXMLDOMElement result;
			
			if (Document == null)
				throw new EElOfficeXMLError(734212, "No XML document available");
			
			// Each field is written back, defaults included, so an unset spin count is saved as
			// "-1".
			Element = Document.CreateElementNS("http://schemas.microsoft.com/office/2006/encryption", "keyEncryptor");
			FXMLElement = Element;
			Element.set_AttribStrings("uri", FURI);
			
			// The password-namespace child is created here; TElOfficeXMLEncryption.SaveToXML
			// declares the "p" prefix for this namespace on the root element.
			EncryptedKeyEl = Document.CreateElementNS("http://schemas.microsoft.com/office/2006/keyEncryptor/password", "encryptedKey");
			EncryptedKeyEl.set_AttribStrings("hashSize", IntToStr(FHashSize));
			EncryptedKeyEl.set_AttribStrings("keyBits", IntToStr(FKeyBits));
			EncryptedKeyEl.set_AttribStrings("saltSize", IntToStr(FSaltSize));
			EncryptedKeyEl.set_AttribStrings("blockSize", IntToStr(FBlockSize));
			EncryptedKeyEl.set_AttribStrings("spinCount", IntToStr(FSpinCount));
			EncryptedKeyEl.set_AttribStrings("hashAlgorithm", FHashAlgorithm);
			EncryptedKeyEl.set_AttribStrings("cipherAlgorithm", FCipherAlgorithm);
			EncryptedKeyEl.set_AttribStrings("cipherChaining", FCipherChaining);
			
			EncryptedKeyEl.set_AttribStrings("saltValue", ConvertToBase64String(FSaltValue));
			EncryptedKeyEl.set_AttribStrings("encryptedVerifierHashInput", ConvertToBase64String(FEncryptedVerifierHashInput));
			EncryptedKeyEl.set_AttribStrings("encryptedVerifierHashValue", ConvertToBase64String(FEncryptedVerifierHashValue));
			EncryptedKeyEl.set_AttribStrings("encryptedKeyValue", ConvertToBase64String(FEncryptedKeyValue));
			
			if (Formatter != null)
				Formatter.AppendElement(Element, EncryptedKeyEl);
			else
				Element.AppendChild(EncryptedKeyEl);
			
			result = Element;
			return result;
		}
		
		public int SaltSize { get { return FSaltSize; } set { FSaltSize = value; } }
		
		public int BlockSize { get { return FBlockSize; } set { FBlockSize = value; } }

		public int KeyBits { get { return FKeyBits; } set { FKeyBits = value; } }
		
		public int HashSize { get { return FHashSize; } set { FHashSize = value; } }
		
		public string CipherAlgorithm { get { return FCipherAlgorithm; } set { FCipherAlgorithm = value; } }
		
		public string CipherChaining { get { return FCipherChaining; } set { FCipherChaining = value; } }
		
		public string HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
		
		public byte[] SaltValue { get { return FSaltValue; } set { SetSaltValue(value); } }
		
		public int SpinCount { get { return FSpinCount; } set { FSpinCount = value; } }
		
		public byte[] EncryptedVerifierHashInput { get { return FEncryptedVerifierHashInput; } set { SetEncryptedVerifierHashInput(value); } }
		
		public byte[] EncryptedVerifierHashValue { get { return FEncryptedVerifierHashValue; } set { SetEncryptedVerifierHashValue(value); } }
		
		public byte[] EncryptedKeyValue { get { return FEncryptedKeyValue; } set { SetEncryptedKeyValue(value); } }
	
	}
	
	
	/// <summary>
	/// The root encryption element. It owns one keyData, one dataIntegrity and one key encryptor
	/// list, and they exist from construction until Destroy.
	/// </summary>
	public class TElOfficeXMLEncryption : TElXMLCustomElement
	{
		#region Attributes

		TElOfficeXMLDataIntegrity FDataIntegrity;
		TElOfficeXMLKeyData FKeyData;
		TElOfficeXMLKeyEncryptors FKeyEncryptors;

		#endregion

		#region Constructor and destructor
		
		public TElOfficeXMLEncryption() : base()
		{
			// All three parts are created up front, so Clear, LoadFromXML and SaveToXML can use
			// them without null checks.
			FDataIntegrity = new TElOfficeXMLDataIntegrity();
			FKeyData = new TElOfficeXMLKeyData();
			FKeyEncryptors = new TElOfficeXMLKeyEncryptors();
		}
		
		public override void Destroy()
		{
			object Obj = FDataIntegrity;
			FreeAndNil(ref Obj);
			FDataIntegrity = (TElOfficeXMLDataIntegrity)Obj;
			Obj = FKeyData;
			FreeAndNil(ref Obj);
			FKeyData = (TElOfficeXMLKeyData)Obj;
			Obj = FKeyEncryptors;
			FreeAndNil(ref Obj);
			FKeyEncryptors = (TElOfficeXMLKeyEncryptors)Obj;
			base.Destroy();
		}

		#endregion

		#region Public methods

		public override void Clear()
		{
			base.Clear();

			FDataIntegrity.Clear();
			FKeyData.Clear();
			FKeyEncryptors.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement Child;
			
			// Clearing first means any part whose child element is missing stays in its cleared
			// state after the load.
			Clear();
			
			if (Element == null)
				throw new EElOfficeXMLParseError(734211, "No XML element available");
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "encryption" || Element.NamespaceURI != "http://schemas.microsoft.com/office/2006/encryption") 
				throw new EElOfficeXMLParseError(734210, "Invalid XML element");

			FXMLElement = Element;
			// The three children are found by name, so their order in the source XML does not
			// matter; it does matter on save.
			Child = FindChildElement(Element, "keyData", "http://schemas.microsoft.com/office/2006/encryption", "");
			
			if (Child != null)
				FKeyData.LoadFromXML(Child);
			
			Child = FindChildElement(Element, "dataIntegrity", "http://schemas.microsoft.com/office/2006/encryption", "");
			
			if (Child != null)
				FDataIntegrity.LoadFromXML(Child);
			
			Child = FindChildElement(Element, "keyEncryptors", "http://schemas.microsoft.com/office/2006/encryption", "");

			if (Child != null)
				FKeyEncryptors.LoadFromXML(Child);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Child;
			TElXMLDOMElement result;
			
			if (Document == null)
				throw new EElOfficeXMLError(734212, "No XML document available");
			
			TElXMLDOMElement Element = Document.CreateElementNS("http://schemas.microsoft.com/office/2006/encryption", "encryption");
			FXMLElement = Element;
			
			// Declares the "p" prefix for the password namespace on the root, where the nested
			// encryptedKey elements can use it.
			AddPrefixes(Element, "p", "http://schemas.microsoft.com/office/2006/keyEncryptor/password");
			
			if (Formatter != null)
			{
				Formatter.AppendElement(Element, FKeyData, Document);
				// The dataIntegrity element is written only when the HMAC key or the HMAC value
				// holds at least one byte; keyData and keyEncryptors are written in every case.
				// Both branches follow this same order and condition.
				if ((FDataIntegrity.EncryptedHmacKey != null && FDataIntegrity.EncryptedHmacKey.Length > 0 || 
					FDataIntegrity.EncryptedHmacValue != null && FDataIntegrity.EncryptedHmacValue.Length > 0))
				{
					Formatter.AppendElement(Element, FDataIntegrity, Document);
				}	
				Formatter.AppendElement(Element, FKeyEncryptors, Document);
			}
			else
			{
				Child = FKeyData.SaveToXML(Document);
				Element.AppendChild(Child);
				if ((FDataIntegrity.EncryptedHmacKey != null && FDataIntegrity.EncryptedHmacKey.Length > 0 ||
					FDataIntegrity.EncryptedHmacValue != null && FDataIntegrity.EncryptedHmacValue.Length > 0))
				{
					Child = FDataIntegrity.SaveToXML(Document);
					Element.AppendChild(Child);
				}	
				Child = FKeyEncryptors.SaveToXML(Document);
				Element.AppendChild(Child);
			}
			
			result = Element;
			return result;
		}
		#endregion

		#region Properties

		public TElOfficeXMLDataIntegrity DataIntegrity { get { return FDataIntegrity; } }
		
		public TElOfficeXMLKeyData KeyData { get { return FKeyData; } }
		
		public TElOfficeXMLKeyEncryptors KeyEncryptors { get { return FKeyEncryptors; } }

		#endregion
	}
	
	
	/// <summary>
	/// The SignatureTime element of a package signature, holding Format and Value as plain text.
	/// </summary>
	public class TElOfficeXMLSignatureTime : TElXMLCustomElement
	{
		private string FValue;
		private string FFormat;
		
		private DateTime GetValueUTC()
		{
			// Parses the stored Value text whatever Format says, so a Value that is not in the
			// expected XML date form depends on how XMLStringToDateTime handles it.
			return XMLStringToDateTime(FValue);
		}
		
		private void SetValueUTC(DateTime AValue)
		{
			// Format and Value are set together from one format constant, so after this setter
			// they agree.
			FFormat = DateTimeFormatToString(TSBXMLDateTimeFormat.dfUTCZ);
			FValue = DateTimeToXMLString(AValue, TSBXMLDateTimeFormat.dfUTCZ);
		}
		
		public TElOfficeXMLSignatureTime()
				: base()
		{
			FValue = EmptyXMLString;
			FFormat = EmptyXMLString;
		}
		
		public override void Destroy()
		{
			ReleaseString(ref FValue);
			ReleaseString(ref FFormat);
			base.Destroy();
		}
		
		public override void Clear()
		{
			base.Clear();
			FValue = EmptyXMLString;
			FFormat = EmptyXMLString;
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement Child;
			
			Clear();
			
			if (Element == null)
				throw new EElOfficeXMLParseError(734211, "No XML element available");
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "SignatureTime" || Element.NamespaceURI != "http://schemas.openxmlformats.org/package/2006/digital-signature") 
				throw new EElOfficeXMLParseError(734210, "Invalid XML element");
			
			FXMLElement = Element;
			// Both Format and Value are optional on load; a missing child leaves its field at the
			// empty string set by Clear.
			Child = FindChildElement(Element, "Format", "http://schemas.openxmlformats.org/package/2006/digital-signature", "");
			if (Child != null)
				FFormat = GetStrictTextFromXMLElement(Child);
			Child = FindChildElement(Element, "Value", "http://schemas.openxmlformats.org/package/2006/digital-signature", "");
			if (Child != null)
				FValue = GetStrictTextFromXMLElement(Child);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Child;
			TElXMLDOMElement result;
			
			if (Document == null)
				throw new EElOfficeXMLError(734212, "No XML document available");
			
			TElXMLDOMElement Element = Document.CreateElementNS("http://schemas.openxmlformats.org/package/2006/digital-signature", "SignatureTime");
			FXMLElement = Element;
			
			// Format and Value children are written every time, even when their text is empty.
			Child = Document.CreateElementNS("http://schemas.openxmlformats.org/package/2006/digital-signature", "Format");
			if (Formatter != null)
				Formatter.AppendElementWithText(Element, Child, FFormat, 0);
			else
			{
				AddTextToXMLElement(FFormat, Child);
				Element.AppendChild(Child);
			}
			
			Child = Document.CreateElementNS("http://schemas.openxmlformats.org/package/2006/digital-signature", "Value");
			if (Formatter != null)
				Formatter.AppendElementWithText(Element, Child, FValue, 0);
			else
			{
				AddTextToXMLElement(FValue, Child);
				Element.AppendChild(Child);
			}
			
			result = Element;
			return result;
		}
		
		public string Format { get { return FFormat; } set { FFormat = value; } }
		
		public string Value { get { return FValue; } set { FValue = value; } }
		
		public DateTime ValueUTC { get { return GetValueUTC(); } set { SetValueUTC(value); } }
	}
}
