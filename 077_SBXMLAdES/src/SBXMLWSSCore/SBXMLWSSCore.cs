/*
 * Wraps DOM elements of WS-Security headers in typed objects. Each wrapper binds to an element in
 * one of two ways: LoadFromXML binds an existing element after checking its local name and
 * namespace, or a constructor creates a new element under a given parent. From then on the wrapper
 * reads and writes that element's text and attributes in place. Until one of those two steps has
 * run, every property access throws, and writing out through SaveToXML is rejected. Each class has
 * a nested MetaClass singleton that builds instances of its own type, and the shared __Global
 * helpers find or set an element's Id attribute and map token types to value-type URIs.
 */
using System;

namespace SBXMLWSSCore
{
#region Classes forward 
	/// <summary>
	/// Base of the wrappers. FName and FNamespaceURI hold the local name and namespace the bound
	/// element must have or is created with, and the inherited FXMLElement is the bound DOM
	/// element.
	/// </summary>
	public abstract class TElXMLWSSEElement : SBXMLCore.TElXMLCustomElement
	{
		protected internal string FName;
		/// <summary>
		/// Set to the secext namespace by the base constructors; TElXMLWSUDateTime replaces it with
		/// the utility namespace after the base constructor has run.
		/// </summary>
		protected internal string FNamespaceURI;
		/// <summary>
		/// Chains to the name constructor with the shared empty XML string, so the namespace is
		/// still set but no element is bound until LoadFromXML runs.
		/// </summary>
		public TElXMLWSSEElement() : this(SBXMLDefs.__Global.EmptyXMLString)
		{
		}

		/// <summary>
		/// Only records name and namespace and leaves FXMLElement unset, so subclass properties
		/// throw until LoadFromXML binds an element.
		/// </summary>
		public TElXMLWSSEElement(string AName)
		{
			FName = AName;
			FNamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		}

		/// <summary>
		/// Refuses construction from a parent alone, since there is no name for the element to
		/// create; every subclass constructor of this shape chains here and so throws as well.
		/// </summary>
		public TElXMLWSSEElement(SBXMLCore.TElXMLDOMElement ParentElement)
		{
			throw new EElXMLWSSError(729093, "This operation is not supported");
		}

		/// <summary>
		/// Creates the element in the parent's owner document with FNamespaceURI and FName, appends
		/// it as the parent's last child and binds it, so the wrapper is usable at once. A null
		/// parent throws before any field is set.
		/// </summary>
		public TElXMLWSSEElement(SBXMLCore.TElXMLDOMElement ParentElement, string AName)
		{
			if (ParentElement == null)
			{
				throw new EElXMLWSSError(725003, "No XML element available.");
			}
			FName = AName;
			FNamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
			FXMLElement = ParentElement.OwnerDocument.CreateElementNS(FNamespaceURI, FName);
			ParentElement.AppendChild(FXMLElement);
		}

		/// <summary>
		/// Releases both strings before the base teardown runs.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FNamespaceURI);
			base.Destroy();
		}

		/// <summary>
		/// Clear runs before the checks, so an element that is then rejected still leaves this
		/// wrapper cleared. The match is exact on both local name and namespace: with FName
		/// "Nonce", a Nonce element in the utility namespace throws the invalid element error. The
		/// element is referenced rather than copied, so later setters change the caller's document.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new EElXMLWSSError(725003, "No XML element available.");
			}
			if ((string)Element.LocalName != FName || (string)Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLWSSError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;
		}

		/// <summary>
		/// Output through a formatter is refused; changes go straight into the bound element
		/// instead.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			throw new EElXMLWSSError(729093, "This operation is not supported");
		}


	     public virtual MetaClass GetMetaClass() { return MetaClass.Instance; }

	   	public class MetaClass
		{
	        internal static readonly MetaClass fInstance =
	            new MetaClass();
	        public static MetaClass Instance { get {return fInstance;} }
	        public virtual Type ActualType { get {return typeof(TElXMLWSSEElement);} }

			public object @new() { throw new Exception("abstract method"); }
			public virtual object @new(string AName) { throw new Exception("abstract method"); }
			public object @new(SBXMLCore.TElXMLDOMElement ParentElement) { throw new Exception("abstract method"); }
			public virtual object @new(SBXMLCore.TElXMLDOMElement ParentElement, string AName) { throw new Exception("abstract method"); }
		}


	}
	/// <summary>
	/// Token element whose ID property reads and writes its Id attribute through the shared
	/// __Global helpers.
	/// </summary>
	public class TElXMLWSSEBaseToken : TElXMLWSSEElement
	{
		/// <summary>
		/// Returns the value of the first Id, ID or id attribute in an accepted namespace, or an
		/// empty string when there is none; throws if no element is bound.
		/// </summary>
		protected internal string GetID()
		{
			string result = null;
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729346, "Token is not loaded");
			}
			result = __Global.WSUGetElementId(FXMLElement);
			return result;
		}

		/// <summary>
		/// Overwrites the first matching Id attribute, or adds wsu:Id in the utility namespace when
		/// none matches.
		/// </summary>
		protected internal void SetID(string Value)
		{
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729346, "Token is not loaded");
			}
			__Global.WSUSetElementId(FXMLElement, Value);
		}


		public string ID
		{
			get { return GetID(); }
			set { SetID(value); }
		}


	     public override TElXMLWSSEElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public TElXMLWSSEBaseToken()
		{
		}

		public TElXMLWSSEBaseToken(string AName) : base(AName)
		{
		}

		public TElXMLWSSEBaseToken(SBXMLCore.TElXMLDOMElement ParentElement) : base(ParentElement)
		{
		}

		public TElXMLWSSEBaseToken(SBXMLCore.TElXMLDOMElement ParentElement, string AName) : base(ParentElement, AName)
		{
		}

	   	public new class MetaClass : TElXMLWSSEElement.MetaClass
		{
	        new internal static readonly MetaClass fInstance =
	            new MetaClass();
	        new public static MetaClass Instance { get {return fInstance;} }
	        public override Type ActualType { get {return typeof(TElXMLWSSEBaseToken);} }

			public override object @new(string AName) { return new TElXMLWSSEBaseToken(AName); }
			public override object @new(SBXMLCore.TElXMLDOMElement ParentElement, string AName) { return new TElXMLWSSEBaseToken(ParentElement, AName); }
			public new object @new() { return new TElXMLWSSEBaseToken(); }
		}

	}

	/// <summary>
	/// Element whose Data property is the bound element's text.
	/// </summary>
	public class TElXMLWSSETextElement : TElXMLWSSEElement
	{
		/// <summary>
		/// Reads through the shared XML text helper, while SetData writes TextContent directly.
		/// </summary>
		protected internal string GetData()
		{
			string result = null;
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729347, "Element is not loaded");
			}
			result = SBXMLUtils.Unit.GetTextFromXMLElement(FXMLElement);
			return result;
		}

		protected internal void SetData(string Value)
		{
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729347, "Element is not loaded");
			}
			FXMLElement.TextContent = Value;
		}


		public string Data
		{
			get { return GetData(); }
			set { SetData(value); }
		}


	     public override TElXMLWSSEElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public TElXMLWSSETextElement()
		{
		}

		public TElXMLWSSETextElement(string AName) : base(AName)
		{
		}

		public TElXMLWSSETextElement(SBXMLCore.TElXMLDOMElement ParentElement) : base(ParentElement)
		{
		}

		public TElXMLWSSETextElement(SBXMLCore.TElXMLDOMElement ParentElement, string AName) : base(ParentElement, AName)
		{
		}

	   	public new class MetaClass : TElXMLWSSEElement.MetaClass
		{
	        new internal static readonly MetaClass fInstance =
	            new MetaClass();
	        new public static MetaClass Instance { get {return fInstance;} }
	        public override Type ActualType { get {return typeof(TElXMLWSSETextElement);} }

			public override object @new(string AName) { return new TElXMLWSSETextElement(AName); }
			public override object @new(SBXMLCore.TElXMLDOMElement ParentElement, string AName) { return new TElXMLWSSETextElement(ParentElement, AName); }
			public new object @new() { return new TElXMLWSSETextElement(); }
		}

	}
	/// <summary>
	/// Text element that also exposes its Type attribute as PasswordType.
	/// </summary>
	public class TElXMLWSSEPassword : TElXMLWSSETextElement
	{
		protected internal string GetPasswordType()
		{
			string result = null;
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729349, "Password is not loaded");
			}
			result = FXMLElement.get_AttribStrings("Type");
			return result;
		}

		/// <summary>
		/// Writes Type exactly as given; there is no empty-value branch here like the one in
		/// TElXMLWSUDateTime.SetValueType.
		/// </summary>
		protected internal void SetPasswordType(string Value)
		{
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729349, "Password is not loaded");
			}
			FXMLElement.set_AttribStrings("Type", Value);
		}


		public string PasswordType
		{
			get { return GetPasswordType(); }
			set { SetPasswordType(value); }
		}


	     public override TElXMLWSSEElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public TElXMLWSSEPassword()
		{
		}

		public TElXMLWSSEPassword(string AName) : base(AName)
		{
		}

		public TElXMLWSSEPassword(SBXMLCore.TElXMLDOMElement ParentElement) : base(ParentElement)
		{
		}

		public TElXMLWSSEPassword(SBXMLCore.TElXMLDOMElement ParentElement, string AName) : base(ParentElement, AName)
		{
		}

	   	public new class MetaClass : TElXMLWSSETextElement.MetaClass
		{
	        new internal static readonly MetaClass fInstance =
	            new MetaClass();
	        new public static MetaClass Instance { get {return fInstance;} }
	        public override Type ActualType { get {return typeof(TElXMLWSSEPassword);} }

			public override object @new(string AName) { return new TElXMLWSSEPassword(AName); }
			public override object @new(SBXMLCore.TElXMLDOMElement ParentElement, string AName) { return new TElXMLWSSEPassword(ParentElement, AName); }
			public new object @new() { return new TElXMLWSSEPassword(); }
		}

	}
	/// <summary>
	/// Text element that also exposes its EncodingType attribute.
	/// </summary>
	public class TElXMLWSSENonce : TElXMLWSSETextElement
	{
		protected internal string GetEncodingType()
		{
			string result = null;
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729350, "Nonce is not loaded");
			}
			result = FXMLElement.get_AttribStrings("EncodingType");
			return result;
		}

		protected internal void SetEncodingType(string Value)
		{
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729350, "Nonce is not loaded");
			}
			FXMLElement.set_AttribStrings("EncodingType", Value);
		}


		public string EncodingType
		{
			get { return GetEncodingType(); }
			set { SetEncodingType(value); }
		}


	     public override TElXMLWSSEElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public TElXMLWSSENonce()
		{
		}

		public TElXMLWSSENonce(string AName) : base(AName)
		{
		}

		public TElXMLWSSENonce(SBXMLCore.TElXMLDOMElement ParentElement) : base(ParentElement)
		{
		}

		public TElXMLWSSENonce(SBXMLCore.TElXMLDOMElement ParentElement, string AName) : base(ParentElement, AName)
		{
		}

	   	public new class MetaClass : TElXMLWSSETextElement.MetaClass
		{
	        new internal static readonly MetaClass fInstance =
	            new MetaClass();
	        new public static MetaClass Instance { get {return fInstance;} }
	        public override Type ActualType { get {return typeof(TElXMLWSSENonce);} }

			public override object @new(string AName) { return new TElXMLWSSENonce(AName); }
			public override object @new(SBXMLCore.TElXMLDOMElement ParentElement, string AName) { return new TElXMLWSSENonce(ParentElement, AName); }
			public new object @new() { return new TElXMLWSSENonce(); }
		}

	}
	/// <summary>
	/// Date-time element in the utility namespace. Its text holds an XML date-time string, and it
	/// carries an optional ValueType attribute.
	/// </summary>
	public class TElXMLWSUDateTime : TElXMLWSSEElement
	{
		protected internal string GetValue()
		{
			string result = null;
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729356, "DateTime is not loaded");
			}
			result = SBXMLUtils.Unit.GetTextFromXMLElement(FXMLElement);
			return result;
		}

		protected internal string GetValueType()
		{
			string result = null;
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729356, "DateTime is not loaded");
			}
			result = FXMLElement.get_AttribStrings("ValueType");
			return result;
		}

		/// <summary>
		/// Has no bound-element check of its own: it reads through the Value getter, which throws
		/// when nothing is bound, and then parses the text with XMLStringToDateTime.
		/// </summary>
		protected internal DateTime GetValueUTC()
		{
			DateTime result = new DateTime();
			result = SBXMLUtils.Unit.XMLStringToDateTime(this.Value);
			return result;
		}

		protected internal void SetValue(string AValue)
		{
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729356, "DateTime is not loaded");
			}
			FXMLElement.TextContent = AValue;
		}

		/// <summary>
		/// A null or empty value removes ValueType instead of writing an empty attribute. For
		/// example, SetValueType(null) gives length 0, so the else branch runs.
		/// </summary>
		protected internal void SetValueType(string AValue)
		{
			if (FXMLElement == null)
			{
				throw new EElXMLWSSError(729356, "DateTime is not loaded");
			}
			if ((AValue != null ? AValue.Length : 0) > 0)
			{
				FXMLElement.set_AttribStrings("ValueType", AValue);
			}
			else
			{
				FXMLElement.RemoveAttribute("ValueType");
			}
		}

		/// <summary>
		/// Writes the formatted text first and then sets ValueType to "", which removes the
		/// attribute. Both steps go through the checking setters, so with no bound element the
		/// first one throws before anything changes.
		/// </summary>
		protected internal void SetValueUTC(DateTime AValue)
		{
			this.Value = SBXMLUtils.Unit.DateTimeToXMLString(AValue);
			this.ValueType = "";
		}

		public TElXMLWSUDateTime() : this(SBXMLDefs.__Global.EmptyXMLString)
		{
		}

		/// <summary>
		/// base(AName) first sets the secext namespace and this line replaces it, so LoadFromXML on
		/// this class expects the utility namespace.
		/// </summary>
		public TElXMLWSUDateTime(string AName) : base(AName)
		{
			FNamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
		}

		public TElXMLWSUDateTime(SBXMLCore.TElXMLDOMElement ParentElement) : base(ParentElement)
		{
			throw new EElXMLWSSError(729093, "This operation is not supported");
		}

		/// <summary>
		/// Chains to the name constructor rather than to the base parent constructor, so the
		/// utility namespace is in place before CreateElementNS runs; the base version would create
		/// the element in the secext namespace.
		/// </summary>
		public TElXMLWSUDateTime(SBXMLCore.TElXMLDOMElement ParentElement, string AName) : this(AName)
		{
			if (ParentElement == null)
			{
				throw new EElXMLWSSError(725003, "No XML element available.");
			}
			FXMLElement = ParentElement.OwnerDocument.CreateElementNS(FNamespaceURI, FName);
			ParentElement.AppendChild(FXMLElement);
		}


		public string Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		public string ValueType
		{
			get { return GetValueType(); }
			set { SetValueType(value); }
		}

		/// <summary>
		/// Converts between DateTime and the element text: reading parses the current text, and
		/// writing also drops ValueType.
		/// </summary>
		public DateTime ValueUTC
		{
			get { return GetValueUTC(); }
			set { SetValueUTC(value); }
		}


	     public override TElXMLWSSEElement.MetaClass GetMetaClass() { return MetaClass.Instance; }
	   	public new class MetaClass : TElXMLWSSEElement.MetaClass
		{
	        new internal static readonly MetaClass fInstance =
	            new MetaClass();
	        new public static MetaClass Instance { get {return fInstance;} }
	        public override Type ActualType { get {return typeof(TElXMLWSUDateTime);} }

			public new object @new() { return new TElXMLWSUDateTime(); }
			public override object @new(string AName) { return new TElXMLWSUDateTime(AName); }
			public new object @new(SBXMLCore.TElXMLDOMElement ParentElement) { return new TElXMLWSUDateTime(ParentElement); }
			public override object @new(SBXMLCore.TElXMLDOMElement ParentElement, string AName) { return new TElXMLWSUDateTime(ParentElement, AName); }
		}

	}

#endregion
}

namespace SBXMLWSSCore
{
#region Types declaration
	/// <summary>
	/// Static helpers and constants shared by the wrappers. Unit derives from this class, so the
	/// same members can be reached through either name.
	/// </summary>
	public class __Global
	{
	    /// <summary>
	    /// Four reference-kind codes, numbered 0 to 3.
	    /// </summary>
	    public const short wsrtNone = 0;
	    public const short wsrtReference = 1;
	    public const short wsrtKeyIdentifier = 2;
	    public const short wsrtEmbeddedReference = 3;

#region Constants declaration
		/// <summary>
		/// Message texts; the wrappers above pass the same texts as literals together with their
		/// error codes.
		/// </summary>
		internal const string SWSSNoHeaderBlockAvailable = "No header block available.";
		internal const string SWSSElementNotLoaded = "Element is not loaded";
		internal const string SWSSBinarySecurityTokenNotLoaded = "BinarySecurityToken is not loaded";
		internal const string SWSSPasswordNotLoaded = "Password is not loaded";
		internal const string SWSSNonceNotLoaded = "Nonce is not loaded";
		internal const string SWSSDateTimeNotLoaded = "DateTime is not loaded";
		internal const string SWSSTokenNotLoaded = "Token is not loaded";
		internal const string SWSSInvalidValueType = "Invalid value type";
		internal const string SWSSFailedToAddToken = "Cannot add/move token element";
		internal const string SWSSUsernameTokenUsernameElementExists = "UsernameToken element already contains a Username element";
		internal const string SWSSUsernameTokenPasswordElementExists = "UsernameToken element already contains a Password element";
		internal const string SWSSUsernameTokenNonceElementExists = "UsernameToken element already contains a Nonce element";
		internal const string SWSSUsernameTokenCreatedElementExists = "UsernameToken element already contains a Created element";
		internal const string SWSSTimestampCreatedElementExists = "Timestamp element already contains a Created element";
		internal const string SWSSTimestampExpiresElementExists = "Timestamp element already contains a Expires element";
#endregion

#region Static methods
		/// <summary>
		/// Walks the attributes in order and returns the first match: node type 2 (a DOM attribute
		/// node), local name Id, ID or id, and a namespace that is utility, empty or secext. With
		/// wsu:Id="a" followed by id="b", the result is "a". A null element throws, and no match
		/// returns "".
		/// </summary>
		public static string WSUGetElementId(SBXMLCore.TElXMLDOMElement Element)
		{
			string result = "";
			if (Element == null)
			{
				throw new EElXMLWSSError(725003, "No XML element available.");
			}
			SBXMLCore.TElXMLDOMNode tmpNode = default(SBXMLCore.TElXMLDOMNode);
			int i = 0;
			int stop = Element.Attributes.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				tmpNode = Element.Attributes[i];
				if (tmpNode.NodeType == 2 && ((string)tmpNode.LocalName == "Id" || (string)tmpNode.LocalName == "ID" || (string)tmpNode.LocalName == "id") && ((string)tmpNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd" || true == SBStrUtils.__Global.StringIsEmpty((string)tmpNode.NamespaceURI) || (string)tmpNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"))
				{
					result = (string)tmpNode.NodeValue;
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Matches exactly as WSUGetElementId does, so the getter and the setter always touch the
		/// same attribute. Only the first match is changed; later matches keep their values.
		/// </summary>
		public static void WSUSetElementId(SBXMLCore.TElXMLDOMElement Element, string Value)
		{
			if (Element == null)
			{
				throw new EElXMLWSSError(725003, "No XML element available.");
			}
			SBXMLCore.TElXMLDOMNode tmpNode = default(SBXMLCore.TElXMLDOMNode);
			int i = 0;
			int stop = Element.Attributes.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				tmpNode = Element.Attributes[i];
				if (tmpNode.NodeType == 2 && ((string)tmpNode.LocalName == "Id" || (string)tmpNode.LocalName == "ID" || (string)tmpNode.LocalName == "id") && ((string)tmpNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd" || true == SBStrUtils.__Global.StringIsEmpty((string)tmpNode.NamespaceURI) || (string)tmpNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"))
				{
					tmpNode.NodeValue = Value;
					return;
				}
			}
			// Reached only when no attribute matched; adds a new attribute with the prefixed name
			// wsu:Id in the utility namespace.
			Element.SetAttributeNS("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "wsu:Id", Value);
		}

		/// <summary>
		/// Maps the three X.509 token-profile types to their value-type URIs; any other token type
		/// yields the shared empty XML string.
		/// </summary>
		public static string WSSETokenTypeToURI(TSBXMLWSSETokenType TokenType)
		{
			string result = "";
			if (TokenType == TSBXMLWSSETokenType.X509v3)
			{
				result = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
			}
			else if (TokenType == TSBXMLWSSETokenType.PKCS7)
			{
				result = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#PKCS7";
			}
			else if (TokenType == TSBXMLWSSETokenType.X509PKIPathv1)
			{
				result = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1";
			}
			else
			{
				result = SBXMLDefs.__Global.EmptyXMLString;
			}
			return result;
		}
#endregion

	}
	public class Unit : __Global
	{
	}
	/// <summary>
	/// Error type raised by these wrappers. Each constructor passes its arguments unchanged to the
	/// SOAP error base, which handles the codes and message formatting.
	/// </summary>
	public class EElXMLWSSError : SBXMLSOAPCore.EElXMLSOAPError
	{
		public EElXMLWSSError(string AMessage) : base(AMessage)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLWSSError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElXMLWSSError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElXMLWSSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLWSSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLWSSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLWSSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLWSSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
	}
#endregion
}
