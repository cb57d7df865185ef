/*
 * Models a WS-Security UsernameToken as a set of optional child wrappers: Username, Password,
 * Nonce and Created. A child exists only after its Create* method runs or after LoadFromXML finds
 * it, and the matching field stays null until then. Create* refuses to make a second instance of a
 * child. Destroy and Clear free all four wrappers. CreatedUTC hides the Created wrapper behind a
 * DateTime: reading it gives MinValue when the wrapper is absent, and writing it creates the
 * wrapper on demand.
 */
using System;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
namespace SBXMLWSSCore
{
	public class TElXMLWSSEUsernameToken : TElXMLWSSEBaseToken
	{
		/// <summary>
		/// Null means the child element is absent. Each property returns these fields directly, so
		/// callers must check for null.
		/// </summary>
		protected internal TElXMLWSSETextElement FUsername;
		protected internal TElXMLWSSEPassword FPassword;
		protected internal TElXMLWSSENonce FNonce;
		protected internal TElXMLWSUDateTime FCreated;

		protected internal DateTime GetCreatedUTC()
		{
			// DateTime.MinValue stands for "no Created element", so it cannot be told apart from a
			// real MinValue timestamp.
			return FCreated == null ? DateTime.MinValue : (DateTime)FCreated.ValueUTC;
		}
		protected internal void SetCreatedUTC(DateTime Value)
		{
			// Creating the wrapper here lets CreatedUTC be set without calling CreateCreated
			// first. CreateCreated would throw if the wrapper already existed.
			if (FCreated == null)
				this.CreateCreated();
			FCreated.ValueUTC = Value;
		}
		public TElXMLWSSEUsernameToken() : this("UsernameToken"/*#, UnicodeString*/)
		{
		}

		public TElXMLWSSEUsernameToken(String AName) : base(AName)
		{
		}

		public TElXMLWSSEUsernameToken(TElXMLDOMElement ParentElement) : this(ParentElement, "UsernameToken"/*#, UnicodeString*/)
		{
		}

		public TElXMLWSSEUsernameToken(TElXMLDOMElement ParentElement, String AName) : base(ParentElement, AName)
		{
		}

		/// <summary>
		/// Frees the child wrappers before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			object obj = FUsername;
			SBUtils.__Global.FreeAndNil(ref obj);
			FUsername = (TElXMLWSSETextElement)obj;
			obj = FPassword;
			SBUtils.__Global.FreeAndNil(ref obj);
			FPassword = (TElXMLWSSEPassword)obj;
			obj = FNonce;
			SBUtils.__Global.FreeAndNil(ref obj);
			FNonce = (TElXMLWSSENonce)obj;
			obj = FCreated;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCreated = (TElXMLWSUDateTime)obj;
			base.Destroy();
		}

		public override void Clear()
		{
			// Unlike Destroy, Clear runs the base reset first and then frees the wrappers, leaving
			// every field null.
			base.Clear();
			object obj = FUsername;
			SBUtils.__Global.FreeAndNil(ref obj);
			FUsername = (TElXMLWSSETextElement)obj;
			obj = FPassword;
			SBUtils.__Global.FreeAndNil(ref obj);
			FPassword = (TElXMLWSSEPassword)obj;
			obj = FNonce;
			SBUtils.__Global.FreeAndNil(ref obj);
			FNonce = (TElXMLWSSENonce)obj;
			obj = FCreated;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCreated = (TElXMLWSUDateTime)obj;
		}

		public void CreateUsername()
		{
			if (FUsername != null)
				throw new EElXMLWSSError(729355, "UsernameToken element already contains a Username element");
			// The new child is built under XMLElement. Call this only after the token has an
			// element.
			FUsername = new TElXMLWSSETextElement(XMLElement, "Username");
		}

		public void CreatePassword()
		{
			if (FPassword != null)
				throw new EElXMLWSSError(729354, "UsernameToken element already contains a Password element");
			FPassword = new TElXMLWSSEPassword(XMLElement, "Password");
		}

		public void CreateNonce()
		{
			if (FNonce != null)
				throw new EElXMLWSSError(729353, "UsernameToken element already contains a Nonce element");
			FNonce = new TElXMLWSSENonce(XMLElement, "Nonce");
		}

		public void CreateCreated()
		{
			if (FCreated != null)
				throw new EElXMLWSSError(729359, "UsernameToken element already contains a Created element");
			FCreated = new TElXMLWSUDateTime(XMLElement, "Created");
		}

		/// <summary>
		/// Looks up each child by local name and namespace. Created lives in the WS-Security
		/// utility namespace; the other three use the secext namespace. A wrapper is made only for
		/// a child that is found, and this method does not reset fields for children that are
		/// missing.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement child;
			base.LoadFromXML(Element);
			child = SBXMLUtils.__Global.FindChildElement(Element, "Username", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "");
			if (child != null)
			{
				// The wrapper is created by name only and then bound to the existing child through
				// its own LoadFromXML.
				FUsername = new TElXMLWSSETextElement("Username"/*#, UnicodeString*/);
				FUsername.LoadFromXML(child);
			}
			child = SBXMLUtils.__Global.FindChildElement(Element, "Password", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "");
			if (child != null)
			{
				FPassword = new TElXMLWSSEPassword("Password"/*#, UnicodeString*/);
				FPassword.LoadFromXML(child);
			}
			child = SBXMLUtils.__Global.FindChildElement(Element, "Nonce", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "");
			if (child != null)
			{
				FNonce = new TElXMLWSSENonce("Nonce"/*#, UnicodeString*/);
				FNonce.LoadFromXML(child);
			}
			child = SBXMLUtils.__Global.FindChildElement(Element, "Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "");
			if (child != null)
			{
				FCreated = new TElXMLWSUDateTime("Created"/*#, UnicodeString*/);
				FCreated.LoadFromXML(child);
			}
		}

		public TElXMLWSSETextElement Username
		{
			get { return FUsername; }
		}

		public TElXMLWSSEPassword Password
		{
			get { return FPassword; }
		}

		public TElXMLWSSENonce Nonce
		{
			get { return FNonce; }
		}

		public TElXMLWSUDateTime Created
		{
			get { return FCreated; }
		}

		public DateTime CreatedUTC
		{
			get { return GetCreatedUTC(); }
			set { SetCreatedUTC(value); }
		}

		public override TElXMLWSSEElement.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public new class MetaClass : TElXMLWSSEBaseToken.MetaClass
		{
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass()
			{
			}

			public new static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElXMLWSSEUsernameToken); }
			}

			public object @new()
			{
				return new TElXMLWSSEUsernameToken();
			}

			public override object @new(string AName)
			{
				return new TElXMLWSSEUsernameToken(AName);
			}

			public object @new(TElXMLDOMElement ParentElement)
			{
				return new TElXMLWSSEUsernameToken(ParentElement);
			}

			public override object @new(TElXMLDOMElement ParentElement, string AName)
			{
				return new TElXMLWSSEUsernameToken(ParentElement, AName);
			}
		}
	}
}
