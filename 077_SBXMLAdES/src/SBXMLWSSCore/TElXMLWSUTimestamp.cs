/*
 * Models a WS-Security utility Timestamp with optional Created and Expires child wrappers. The
 * element itself is placed in the utility namespace rather than the one the base class would use.
 * Each child exists only after its Create* method runs or after LoadFromXML finds it. CreatedUTC
 * and ExpiresUTC read MinValue when their wrapper is absent and create the wrapper when assigned.
 * Destroy and Clear free both wrappers.
 */
using System;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
namespace SBXMLWSSCore
{
	public class TElXMLWSUTimestamp : TElXMLWSSEBaseToken
	{
		protected internal TElXMLWSUDateTime FCreated;
		protected internal TElXMLWSUDateTime FExpires;

		protected internal DateTime GetCreatedUTC()
		{
			// MinValue means the Created element is absent; GetExpiresUTC uses the same
			// convention.
			return FCreated != null ? (DateTime)FCreated.ValueUTC : DateTime.MinValue;
		}

		protected internal DateTime GetExpiresUTC()
		{
			return FExpires != null ? (DateTime)FExpires.ValueUTC : DateTime.MinValue;
		}

		protected internal void SetCreatedUTC(DateTime Value)
		{
			// Creating the wrapper on demand lets the setter work without an earlier CreateCreated
			// call, which would throw if the wrapper already existed.
			if (FCreated == null)
				this.CreateCreated();
			FCreated.ValueUTC = Value;
		}

		protected internal void SetExpiresUTC(DateTime Value)
		{
			if (FExpires == null)
				this.CreateExpires();
			FExpires.ValueUTC = Value;
		}
		public TElXMLWSUTimestamp() : this("Timestamp"/*#, UnicodeString*/)
		{
		}

		public TElXMLWSUTimestamp(String AName) : base(AName)
		{
			// Set after the base constructor runs, so this namespace replaces any default and is
			// used for the element created below.
			FNamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
		}

		public TElXMLWSUTimestamp(TElXMLDOMElement ParentElement) : this(ParentElement, "Timestamp"/*#, UnicodeString*/)
		{
		}

		/// <summary>
		/// Chains to this(AName) rather than the base ParentElement constructor, so the namespace
		/// is set before the element is created. A null parent throws 725003.
		/// </summary>
		public TElXMLWSUTimestamp(TElXMLDOMElement ParentElement, String AName) : this(AName)
		{
			if (ParentElement == null)
				throw new EElXMLWSSError(725003, "No XML element available.");
			// Creates the element in the utility namespace and appends it to the parent, so the
			// timestamp is immediately part of the parent's document.
			FXMLElement = ParentElement.OwnerDocument.CreateElementNS(FNamespaceURI, FName);
			ParentElement.AppendChild(FXMLElement);
		}

		public override void Destroy()
		{
			object obj = FCreated;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCreated = (TElXMLWSUDateTime)obj;
			obj = FExpires;
			SBUtils.__Global.FreeAndNil(ref obj);
			FExpires = (TElXMLWSUDateTime)obj;
			base.Destroy();
		}

		public override void Clear()
		{
			// Runs the base reset first, then frees both wrappers, leaving FCreated and FExpires
			// null.
			base.Clear();
			object obj = FCreated;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCreated = (TElXMLWSUDateTime)obj;
			obj = FExpires;
			SBUtils.__Global.FreeAndNil(ref obj);
			FExpires = (TElXMLWSUDateTime)obj;
		}

		public void CreateCreated()
		{
			if (FCreated != null)
				throw new EElXMLWSSError(729357, "Timestamp element already contains a Created element");
			FCreated = new TElXMLWSUDateTime(XMLElement, "Created");
		}

		public void CreateExpires()
		{
			if (FExpires != null)
				throw new EElXMLWSSError(729358, "Timestamp element already contains a Expires element");
			FExpires = new TElXMLWSUDateTime(XMLElement, "Expires");
		}

		/// <summary>
		/// Both children are looked up in the utility namespace. A missing child leaves its field
		/// as it was, because this method does not reset fields.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement child;
			base.LoadFromXML(Element);
			child = SBXMLUtils.__Global.FindChildElement(Element, "Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "");
			if (child != null)
			{
				FCreated = new TElXMLWSUDateTime("Created"/*#, UnicodeString*/);
				FCreated.LoadFromXML(child);
			}
			child = SBXMLUtils.__Global.FindChildElement(Element, "Expires", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "");
			if (child != null)
			{
				FExpires = new TElXMLWSUDateTime("Expires"/*#, UnicodeString*/);
				FExpires.LoadFromXML(child);
			}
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

		public TElXMLWSUDateTime Expires
		{
			get { return FExpires; }
		}

		public DateTime ExpiresUTC
		{
			get { return GetExpiresUTC(); }
			set { SetExpiresUTC(value); }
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
				get { return typeof(TElXMLWSUTimestamp); }
			}

			public object @new()
			{
				return new TElXMLWSUTimestamp();
			}

			public override object @new(string AName)
			{
				return new TElXMLWSUTimestamp(AName);
			}

			public object @new(TElXMLDOMElement ParentElement)
			{
				return new TElXMLWSUTimestamp(ParentElement);
			}

			public override object @new(TElXMLDOMElement ParentElement, string AName)
			{
				return new TElXMLWSUTimestamp(ParentElement, AName);
			}
		}
	}
}
