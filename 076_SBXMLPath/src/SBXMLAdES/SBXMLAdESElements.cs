/*
 * Maps XAdES signature properties (signature policy identifier, counter signature, data object
 * format, commitment type indication and its qualifiers) between objects and DOM elements, and
 * adds list wrappers for three of them. Each element class carries a nested singleton MetaClass
 * whose two @new overloads forward to its constructors, so instances can be created by version and
 * optional name through the metaclass. LoadFromXML always clears first, rejects a missing element
 * or one whose local name (compared case-insensitively) or namespace does not match, records the
 * element in FXMLElement, then reads child elements. SaveToXML creates a new element named FName
 * in FNamespaceURI, records it in FXMLElement and appends children either through the optional
 * formatter or with AppendChild. The list classes wrap an ArrayList and throw EElXMLAdESError on
 * an out-of-range index.
 */
using System;
using System.Collections;

using SBXMLDefs;
using SBXMLSec;
using SBStringList;
using SBXMLCore;
using SBUtils;
using static SBUtils.__Global;
using static SBXMLSec.__Global;

namespace SBXMLAdES
{
	/// <summary>
	/// XML Advanced Electronic Signatures SignaturePolicyIdentifier element.
	/// </summary>
	public class TElXMLSignaturePolicyIdentifier :
		TElXMLAdESElement
	{
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return Instance_;
				}
			}
			
			/// <summary>
			/// Created once when the nested class is initialised, so every call to Instance and
			/// every GetMetaClass call gets the same object.
			/// </summary>
			internal readonly static MetaClass Instance_ = new MetaClass();
			
			#region implementation of abstract MetaClass members
			public override Type ActualType
  			{
  				get { return typeof(TElXMLSignaturePolicyIdentifier); }
  			}
  			
  			/// <summary>
  			/// Forwards to the matching constructor, so a metaclass-created object starts in the
  			/// same state as one built directly, including the version-1 implied default.
  			/// </summary>
  			public override object @new(short AVersion, string AName)
  			{
  				return new TElXMLSignaturePolicyIdentifier(AVersion, AName);
  			}
  			
  			public override object @new(short AVersion)
  			{
  				return new TElXMLSignaturePolicyIdentifier(AVersion);
  			}
			#endregion
		}
		
		/// <summary>
		/// May be null; it is created by the SignaturePolicyId getter or by turning the implied
		/// flag off, and released by Clear and Assign.
		/// </summary>
		protected TElXMLSignaturePolicyId FSignaturePolicyId;
		/// <summary>
		/// True means the policy is implied and SaveToXML writes an empty SignaturePolicyImplied
		/// child instead of a SignaturePolicyId child.
		/// </summary>
		protected bool FSignaturePolicyImplied;

		/// <summary>
		/// Lazily creates the policy id with this element's version, so reading SignaturePolicyId
		/// never returns null unless null was assigned through the setter.
		/// </summary>
		protected TElXMLSignaturePolicyId GetSignaturePolicyId()
		{
			if (FSignaturePolicyId == null)
				FSignaturePolicyId = new TElXMLSignaturePolicyId(FVersion);
			
			return FSignaturePolicyId;
		}

		/// <summary>
		/// Switching to an explicit policy makes sure an id object exists for SaveToXML to write;
		/// switching to implied keeps any existing id.
		/// </summary>
		protected void SetSignaturePolicyImplied(bool Value)
		{
			FSignaturePolicyImplied = Value;
			if ((!FSignaturePolicyImplied) && (FSignaturePolicyId == null))
				FSignaturePolicyId = new TElXMLSignaturePolicyId(FVersion);
		}

		public TElXMLSignaturePolicyIdentifier(short AVersion) : this(AVersion, "SignaturePolicyIdentifier")
		{
		}

		/// <summary>
		/// Version 1 starts with an implied policy and no id object; any other version starts
		/// explicit with an empty id already created.
		/// </summary>
		public TElXMLSignaturePolicyIdentifier(short AVersion, string AName) : base(AVersion, AName)
		{
			SetSignaturePolicyImplied(AVersion == 1);
		}

		/// <summary>
		/// The type check comes before base.Assign, so a wrong source leaves this object untouched;
		/// the old id is released and, if the source has one, the lazy getter creates a fresh id
		/// with this object's version and copies into it, so the two objects do not share the id
		/// instance.
		/// </summary>
		public override void Assign(TElXMLAdESElement Source)
		{
			if (!(Source is TElXMLSignaturePolicyIdentifier))
				throw new EElXMLAdESError("Invalid type cast");
			
			base.Assign(Source);
			FSignaturePolicyImplied = (Source as TElXMLSignaturePolicyIdentifier).FSignaturePolicyImplied;
			// FreeAndNil takes an object reference, so the typed field is copied into a local,
			// passed by ref, and the field is then set from whatever the call leaves in the local.
			object policyId = FSignaturePolicyId;
			FreeAndNil(ref policyId);
			FSignaturePolicyId = policyId as TElXMLSignaturePolicyId;
			
			if ((Source as TElXMLSignaturePolicyIdentifier).FSignaturePolicyId != null)
				SignaturePolicyId.Assign((Source as TElXMLSignaturePolicyIdentifier).FSignaturePolicyId);
		}

		/// <summary>
		/// Resets to implied with no id, so a cleared element is not empty by IsEmpty and still
		/// saves a SignaturePolicyImplied child.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			object policyId = FSignaturePolicyId;
			FreeAndNil(ref policyId);
			FSignaturePolicyId = policyId as TElXMLSignaturePolicyId;
			FSignaturePolicyImplied = true;
		}

		/// <summary>
		/// Empty only when the policy is explicit and the id is missing or empty; for example after
		/// Clear the flag is true, so the result is false.
		/// </summary>
		public override bool IsEmpty()
		{
			return ((FSignaturePolicyId == null) || (FSignaturePolicyId.IsEmpty())) && (!FSignaturePolicyImplied);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing runs before the argument checks, so even a call that throws leaves the
			// element reset.
			Clear();
			
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			
			// Local names are compared after lowercasing both sides, so SIGNATUREPOLICYIDENTIFIER
			// matches, while the namespace must match exactly.
			if ((!(Element is TElXMLDOMElement)) || (LowerCase(Element.LocalName) != LowerCase(FName)) ||
				(Element.NamespaceURI != FNamespaceURI))
				throw new EElXMLAdESError("Invalid XML element.");
			
			FXMLElement = Element;
			
			// The id child is loaded through the lazy getter, which creates the id object only
			// when the child is present.
			var pel = FindChildElementXAdES(Element, "SignaturePolicyId", FNamespaceURI);
			if (pel != null)
				SignaturePolicyId.LoadFromXML(pel);
			
			pel = FindChildElementXAdES(Element, "SignaturePolicyImplied", FNamespaceURI);
			// Overwrites the true value set by Clear: the flag ends up true only if a
			// SignaturePolicyImplied child exists.
			FSignaturePolicyImplied = pel != null;
		}

		/// <summary>
		/// Writes exactly one child, either the policy id or an empty SignaturePolicyImplied
		/// element, chosen by the implied flag.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
			
			var result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			
			if (!FSignaturePolicyImplied)
			{
				// With a formatter, the id object itself is handed over together with the document
				// instead of a prebuilt DOM element.
				if (Formatter != null)
					Formatter.AppendElement(result, FSignaturePolicyId, Document);
				else
					result.AppendChild(FSignaturePolicyId.SaveToXML(Document));
			}
			else
			{
				var pel = Document.CreateElementNS(FNamespaceURI, "SignaturePolicyImplied");
				if (Formatter != null)
					Formatter.AppendElement(result, pel);
				else
					result.AppendChild(pel);
			}
			
			return result;
		}

        public override TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		/// <summary>
		/// Contains the signature policy id.
		/// </summary>
		public TElXMLSignaturePolicyId  SignaturePolicyId { get { return GetSignaturePolicyId(); } set { FSignaturePolicyId = value; } }
		
		/// <summary>
		/// Tells if signature policy is implied.
		/// </summary>
		public bool SignaturePolicyImplied { get { return FSignaturePolicyImplied; } set { SetSignaturePolicyImplied(value); } }
	}
	
	/// <summary>
	/// XML Advanced Electronic Signatures CounterSignature element.
	/// </summary>
	public class TElXMLCounterSignature : TElXMLAdESElement
	{
		/// <summary>
		/// Factory for TElXMLCounterSignature; Instance and GetMetaClass return the single shared
		/// object.
		/// </summary>
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return Instance_;
				}
			}
			
			internal readonly static MetaClass Instance_ = new MetaClass();
			
			#region implementation of abstract MetaClass members
			public override Type ActualType
  			{
  				get { return typeof(TElXMLCounterSignature); }
  			}
  			
  			public override object @new(short AVersion, string AName)
  			{
  				return new TElXMLCounterSignature(AVersion, AName);
  			}
  			
  			public override object @new(short AVersion)
  			{
  				return new TElXMLCounterSignature(AVersion);
  			}
			#endregion
		}
		
		/// <summary>
		/// Holds a DOM element, not a parsed signature; null means there is no counter signature.
		/// </summary>
		protected SBXMLCore.TElXMLDOMElement FSignature = null;

		public TElXMLCounterSignature(short AVersion) : this(AVersion, "CounterSignature")
		{
		}

        public TElXMLCounterSignature(short AVersion, string AName) : base(AVersion, AName)
        {
        }

		/// <summary>
		/// Releases the held signature element through the same local-variable FreeAndNil pattern
		/// used for the policy id.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			object signature = FSignature;
			FreeAndNil(ref signature);
			FSignature = signature as TElXMLDOMElement;
		}

		/// <summary>
		/// Depends on the signature element alone; the base element's state is not consulted.
		/// </summary>
		public override bool IsEmpty()
		{
			return (FSignature == null);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			
			if ((!(Element is TElXMLDOMElement)) || (LowerCase(Element.LocalName) != LowerCase(FName)) ||
				(Element.NamespaceURI != FNamespaceURI))
				throw new EElXMLAdESError("Invalid XML element.");
			
			FXMLElement = Element;
			
			// The Signature child is looked up with FindChildElementSig, not with the XAdES lookup
			// used for the other elements here, and only the first match is read.
			var pel = FindChildElementSig(Element, "Signature");
			// Cloned with the deep flag set, so the stored element is a separate node from the one
			// in the parsed document.
			if (pel != null)
				FSignature = pel.CloneNode(true) as TElXMLDOMElement;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			var result = Document.CreateElementNS(FNamespaceURI, FName);
			
			FXMLElement = result;
			
			TElXMLDOMElement  pel;
			if (FSignature != null)
			{
				// Cloned into the target document on every save, so the stored element stays with
				// the object and can be saved again into another document.
				pel = FSignature.CloneNode(true, Document) as TElXMLDOMElement;
				if (Formatter != null)
					Formatter.AppendElement(result, pel);
				else
					result.AppendChild(pel);
			}
			
			return result;
		}

        public override TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		/// <summary>
		/// Contains the actual signature this counter signature is for.
		/// </summary>
		public TElXMLDOMElement Signature { get { return FSignature; } set { FSignature = value; } }
	}
	
	/// <summary>
	/// XML Signatures CounterSignature list.
	/// </summary>
	public class TElXMLCounterSignatureList
	{
		/// <summary>
		/// Holds TElXMLCounterSignature items; Add refuses null, but Insert does not check its
		/// argument.
		/// </summary>
		protected ArrayList FCounterSignatures;

		protected int GetCount()
		{
			return FCounterSignatures.Count;
		}

		/// <summary>
		/// Throws EElXMLAdESError for an index outside 0..Count-1; a null stored through Insert
		/// comes back as null.
		/// </summary>
		protected TElXMLCounterSignature GetCounterSignature(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FCounterSignatures[Index] as TElXMLCounterSignature;
			
			throw new EElXMLAdESError("Index out of bounds ("+Index+").");
		}
		
		public TElXMLCounterSignatureList()
		{
			FCounterSignatures = new ArrayList();
		}

		/// <summary>
		/// Returns the new item's index from ArrayList.Add, or -1 when the argument is null and
		/// nothing is added.
		/// </summary>
		public int Add(TElXMLCounterSignature ACounterSignature)
		{
			if (ACounterSignature != null)
				return FCounterSignatures.Add(ACounterSignature);
			else
				return -1;
		}

		/// <summary>
		/// No own check: ArrayList.Insert throws ArgumentOutOfRangeException for an index below 0
		/// or above Count, and a null item is stored as given.
		/// </summary>
		public void Insert(int Index, TElXMLCounterSignature ACounterSignature)
		{
			FCounterSignatures.Insert(Index, ACounterSignature);
		}

		/// <summary>
		/// Bounds-checked like the getter; a valid index removes the item and shifts the later ones
		/// down by one.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FCounterSignatures.RemoveAt(Index);
			else
				throw new EElXMLAdESError("Index out of bounds ("+Index+").");
		}

		/// <summary>
		/// Only drops the references; the counter signature objects themselves are left as they
		/// are.
		/// </summary>
		public void Clear()
		{
			FCounterSignatures.Clear();
		}

		public int Count { get { return GetCount(); } }
		/// <summary>
		/// Sets the name under which the indexer is exposed to other .NET languages to
		/// CounterSignature.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CounterSignature")]
		public TElXMLCounterSignature this[int Index] { get { return GetCounterSignature(Index); } }
	}
	
	/// <summary>
	/// XML Advanced Electronic Signatures DataObjectFormat element.
	/// </summary>
	public class TElXMLDataObjectFormat : TElXMLAdESElement
	{
		/// <summary>
		/// Factory for TElXMLDataObjectFormat; Instance and GetMetaClass return the single shared
		/// object.
		/// </summary>
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return Instance_;
				}
			}
			
			internal readonly static MetaClass Instance_ = new MetaClass();
			
			#region implementation of abstract MetaClass members
			public override Type ActualType
  			{
  				get { return typeof(TElXMLDataObjectFormat); }
  			}
  			
  			public override object @new(short AVersion, string AName)
  			{
  				return new TElXMLDataObjectFormat(AVersion, AName);
  			}
  			
  			public override object @new(short AVersion)
  			{
  				return new TElXMLDataObjectFormat(AVersion);
  			}
			#endregion
		}
		
		/// <summary>
		/// Created lazily by the ObjectIdentifier getter; may stay null until that getter is read
		/// or a value is assigned.
		/// </summary>
		protected TElXMLObjectIdentifier FObjectIdentifier;
		protected string FMimeType;
		protected string FDescription;
		protected string FObjectReference;
		protected string FEncoding;

		/// <summary>
		/// Lazily creates the identifier with this element's version, so the ObjectIdentifier
		/// property returns an object unless null was assigned.
		/// </summary>
		protected TElXMLObjectIdentifier GetObjectIdentifier()
		{
			if (FObjectIdentifier == null)
				FObjectIdentifier = new TElXMLObjectIdentifier(FVersion);
			
			return FObjectIdentifier;
		}

		public TElXMLDataObjectFormat(short AVersion) : this(AVersion, "DataObjectFormat")
		{
		}

        public TElXMLDataObjectFormat(short AVersion, string AName) : base(AVersion, AName)
        {
        }

		/// <summary>
		/// Strings reset to empty; an existing object identifier is cleared in place rather than
		/// released.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FDescription = "";
			if (FObjectIdentifier != null)
				FObjectIdentifier.Clear();
			FObjectReference = "";
			FMimeType = "";
			FEncoding = "";
		}

		/// <summary>
		/// Null and empty strings count the same; for example a Description of "" with every other
		/// part null or empty gives true.
		/// </summary>
		public override bool IsEmpty()
		{
			return ((FDescription == null ? 0 : FDescription.Length) == 0) && ((FMimeType == null ? 0 : FMimeType.Length) == 0) &&
				((FEncoding == null ? 0 : FEncoding.Length) == 0) && ((FObjectReference == null ? 0 : FObjectReference.Length) == 0) &&
				((FObjectIdentifier == null) || (FObjectIdentifier.IsEmpty()));
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			
			if ((!(Element is TElXMLDOMElement)) || (LowerCase(Element.LocalName) != LowerCase(FName)) ||
				(Element.NamespaceURI != FNamespaceURI))
				throw new EElXMLAdESError("Invalid XML element.");
			
			FXMLElement = Element;
			
			// ObjectReference is read from an attribute of the element, while the other parts are
			// child elements.
			FObjectReference = Element["ObjectReference"];
			
			// Text is read only when the child exists, so a missing child leaves the empty string
			// set by Clear.
			var pel = FindChildElementXAdES(Element, "Description", FNamespaceURI);
			if (pel != null)
				FDescription = GetStrictTextFromXMLElement(pel);
			
			pel = FindChildElementXAdES(Element, "ObjectIdentifier", FNamespaceURI);
			if (pel != null)
				ObjectIdentifier.LoadFromXML(pel);
			
			pel = FindChildElementXAdES(Element, "MimeType", FNamespaceURI);
			if (pel != null)
				FMimeType = GetStrictTextFromXMLElement(pel);
			
			pel = FindChildElementXAdES(Element, "Encoding", FNamespaceURI);
			if (pel != null)
				FEncoding = GetStrictTextFromXMLElement(pel);
		}

		/// <summary>
		/// Children are written in the order Description, ObjectIdentifier, MimeType, Encoding, and
		/// each one that is empty is left out.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			var result = Document.CreateElementNS(FNamespaceURI, FName);
			
			FXMLElement = result;
			
			// The attribute assignment runs on every save, whether or not the reference is empty.
			result["ObjectReference"] = FObjectReference;
			
			TElXMLDOMElement pel;
			if ((FDescription == null ? 0 : FDescription.Length) > 0)
			{
				pel = Document.CreateElementNS(FNamespaceURI, "Description");
				if (Formatter != null)
					Formatter.AppendElementWithText(result, pel, FDescription, 0);
				else
				{
					AddTextToXMLElement(FDescription, pel);
					result.AppendChild(pel);
				}
			}

            // Uses the field rather than the lazy getter, so saving never creates an identifier
            // object, and an empty identifier is left out.
            if ((FObjectIdentifier != null) && !FObjectIdentifier.IsEmpty())
            {
				if (Formatter != null)
					Formatter.AppendElement(result, FObjectIdentifier, Document);
				else
				{
					pel = FObjectIdentifier.SaveToXML(Document);
					result.AppendChild(pel);
				}
			}
			
			if ((FMimeType == null ? 0 : FMimeType.Length) > 0)
			{
				pel = Document.CreateElementNS(FNamespaceURI, "MimeType");
				
				if (Formatter != null)
					Formatter.AppendElementWithText(result, pel, FMimeType, 0);
				else
				{
					AddTextToXMLElement(FMimeType, pel);
					result.AppendChild(pel);
				}
			}
			
			if ((FEncoding == null ? 0 : FEncoding.Length) > 0)
			{
				pel = Document.CreateElementNS(FNamespaceURI, "Encoding");
				if (Formatter != null)
					Formatter.AppendElementWithText(result, pel, FEncoding, 0);
				else
				{
					AddTextToXMLElement(FEncoding, pel);
					result.AppendChild(pel);
				}
			}
			
			
			return result;
		}

        public override TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

		/// <summary>
		/// Contains textual description of the data object, if any.
		/// </summary>
		public string Description { get { return FDescription; } set { FDescription = value; } }
		
		/// <summary>
		/// Contains an identifier of the data object format.
		/// </summary>
		public TElXMLObjectIdentifier ObjectIdentifier { get { return GetObjectIdentifier(); } set { FObjectIdentifier = value; } }
		
		/// <summary>
		/// Contains a MIME type of the data object.
		/// </summary>
		public string MimeType { get { return FMimeType; } set { FMimeType = value; } }
		
		/// <summary>
		/// Contains the encoding of the data object, if any.
		/// </summary>
		public string Encoding { get { return FEncoding; } set { FEncoding = value; } }
		
		/// <summary>
		/// Contains the reference to a particular object this type applies to.
		/// </summary>
		public string ObjectReference { get { return FObjectReference; } set { FObjectReference = value; } }
	}
	
	/// <summary>
	/// XML Signatures DataObjectFormat list.
	/// </summary>
	public class TElXMLDataObjectFormatList
	{
		/// <summary>
		/// Holds TElXMLDataObjectFormat items; Add refuses null, but Insert does not check its
		/// argument.
		/// </summary>
		protected ArrayList FDataObjectFormats;

		protected int GetCount()
		{
			return FDataObjectFormats.Count;
		}

		protected TElXMLDataObjectFormat GetDataObjectFormat(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FDataObjectFormats[Index] as TElXMLDataObjectFormat;
			
			throw new EElXMLAdESError("Index out of bounds ("+Index+").");
		}
		
		public TElXMLDataObjectFormatList()
		{
			FDataObjectFormats = new ArrayList();
		}

		/// <summary>
		/// Returns the new index, or -1 when the argument is null and nothing is added.
		/// </summary>
		public int Add(TElXMLDataObjectFormat ADataObjectFormat)
		{
			if (ADataObjectFormat != null)
				return FDataObjectFormats.Add(ADataObjectFormat);
			else
				return -1;
		}

		/// <summary>
		/// ArrayList.Insert throws ArgumentOutOfRangeException for an index below 0 or above Count;
		/// a null item is stored as given.
		/// </summary>
		public void Insert(int Index, TElXMLDataObjectFormat ADataObjectFormat)
		{
			FDataObjectFormats.Insert(Index, ADataObjectFormat);
		}

		/// <summary>
		/// Throws EElXMLAdESError for an index outside 0..Count-1.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FDataObjectFormats.RemoveAt(Index);
			else
				throw new EElXMLAdESError("Index out of bounds ("+Index+").");
		}

		public void Clear()
		{
			FDataObjectFormats.Clear();
		}

		public int Count { get { return GetCount(); } }
		[System.Runtime.CompilerServices.IndexerName("DataObjectFormat")]
		public TElXMLDataObjectFormat this[int Index] { get { return GetDataObjectFormat(Index); } }
	}
	
	/// <summary>
	/// XML Advanced Electronic Signatures CommitmentTypeQualifier element.
	/// </summary>
	public class TElXMLCommitmentTypeQualifier : TElXMLAnyType
	{
		/// <summary>
		/// Factory for TElXMLCommitmentTypeQualifier, built on the TElXMLAnyType metaclass.
		/// </summary>
		new public class MetaClass : TElXMLAnyType.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return Instance_;
				}
			}
			
			internal readonly static MetaClass Instance_ = new MetaClass();
			
			#region implementation of abstract MetaClass members
			public override Type ActualType
  			{
  				get { return typeof(TElXMLCommitmentTypeQualifier); }
  			}
  			
  			public override object @new(short AVersion, string AName)
  			{
  				return new TElXMLCommitmentTypeQualifier(AVersion, AName);
  			}
  			
  			public override object @new(short AVersion)
  			{
  				return new TElXMLCommitmentTypeQualifier(AVersion);
  			}
			#endregion
		}
		
		/// <summary>
		/// Only supplies the default element name; reading and writing come from TElXMLAnyType.
		/// </summary>
		public TElXMLCommitmentTypeQualifier(short AVersion) : this(AVersion, "CommitmentTypeQualifier")
		{
		}

		public TElXMLCommitmentTypeQualifier(short AVersion, string AName) : base(AVersion, AName)
		{
		}

        /// <summary>
        /// The result is declared as the TElXMLAdESElement metaclass, and this class's metaclass
        /// derives from TElXMLAnyType.MetaClass, so it can be returned here.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }
    }
	
	/// <summary>
	/// XML Advanced Electronic Signatures CommitmentTypeIndication element.
	/// </summary>
	public class TElXMLCommitmentTypeIndication : TElXMLAdESElement
	{
		/// <summary>
		/// Factory for TElXMLCommitmentTypeIndication; Instance and GetMetaClass return the single
		/// shared object.
		/// </summary>
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return Instance_;
				}
			}
			
			internal readonly static MetaClass Instance_ = new MetaClass();
			
			#region implementation of abstract MetaClass members
			public override Type ActualType
  			{
  				get { return typeof(TElXMLCommitmentTypeIndication); }
  			}
  			
  			public override object @new(short AVersion, string AName)
  			{
  				return new TElXMLCommitmentTypeIndication(AVersion, AName);
  			}
  			
  			public override object @new(short AVersion)
  			{
  				return new TElXMLCommitmentTypeIndication(AVersion);
  			}
			#endregion
		}
		
		/// <summary>
		/// When true, SaveToXML writes AllSignedDataObjects instead of the ObjectReference entries.
		/// </summary>
		protected bool FAllSignedDataObjects;
		protected TElXMLObjectIdentifier FCommitmentTypeId;
		/// <summary>
		/// Filled by LoadFromXML with TElXMLCommitmentTypeQualifier objects; SaveToXML renames each
		/// entry before writing it.
		/// </summary>
		protected TElXMLAnyTypeList FCommitmentTypeQualifiers;
		protected TElStringList FObjectReference;

		public TElXMLCommitmentTypeIndication(short AVersion) : this(AVersion, "CommitmentTypeIndication")
		{
		}

		/// <summary>
		/// All three members are created here and never replaced, since their properties have no
		/// setters, so Clear, IsEmpty and SaveToXML use them without null checks.
		/// </summary>
		public TElXMLCommitmentTypeIndication(short AVersion, string AName) : base(AVersion, AName)
		{
			FCommitmentTypeId = new TElXMLObjectIdentifier(AVersion, "CommitmentTypeId");
			FCommitmentTypeQualifiers = new TElXMLAnyTypeList();
			FObjectReference = new TElStringList();
		}

		/// <summary>
		/// Members are cleared in place, so references obtained earlier through the properties stay
		/// valid.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FAllSignedDataObjects = false;
			FCommitmentTypeId.Clear();
			FCommitmentTypeQualifiers.Clear();
			FObjectReference.Clear();
		}

		/// <summary>
		/// True only when the flag is off, the type id is empty and both the qualifier and
		/// reference lists are empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return (!FAllSignedDataObjects) && FCommitmentTypeId.IsEmpty() && (FCommitmentTypeQualifiers.Count == 0) &&
				(FObjectReference.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			
			if ((!(Element is TElXMLDOMElement)) || (LowerCase(Element.LocalName) != LowerCase(FName)) ||
				(Element.NamespaceURI != FNamespaceURI))
				throw new EElXMLAdESError("Invalid XML element.");
			
			FXMLElement = Element;
			
			var pel = FindChildElementXAdES(Element, "CommitmentTypeId", FNamespaceURI);
			if (pel != null)
				FCommitmentTypeId.LoadFromXML(pel);
			
			pel = FindChildElementXAdES(Element, "AllSignedDataObjects", FNamespaceURI);
			if (pel != null)
				FAllSignedDataObjects = true;
			
			// Every direct child element whose lowercased local name is objectreference is
			// collected in document order, with no namespace check, unlike the lookups above.
			var pn = Element.FirstChild;
			while (pn != null)
			{
				if ((pn.NodeType == TXMLNodeType.ELEMENT_NODE) && (LowerCase(pn.LocalName) == "objectreference"))
					FObjectReference.Add(GetStrictTextFromXMLElement(pn as TElXMLDOMElement));
				
				pn = pn.NextSibling;
			}
			
			// Each commitmenttypequalifier child becomes a new qualifier; other children of the
			// container are skipped.
			pel = FindChildElementXAdES(Element, "CommitmentTypeQualifiers", FNamespaceURI);
			if (pel != null)
			{
				for (pn = pel.FirstChild; pn != null; pn = pn.NextSibling)
				{
					if ((pn.NodeType == TXMLNodeType.ELEMENT_NODE) && (LowerCase(pn.LocalName) == "commitmenttypequalifier"))
					{
						var qualifier = new TElXMLCommitmentTypeQualifier(FVersion);
						// A qualifier that fails to load is released and the exception rethrown,
						// so loading stops and qualifiers read before it stay in the list.
						try
						{
							qualifier.LoadFromXML(pn as TElXMLDOMElement);
							FCommitmentTypeQualifiers.Add(qualifier);
						}
						catch
						{
							object qualifierObject = qualifier;
							FreeAndNil(ref qualifierObject);
							qualifier = qualifierObject as TElXMLCommitmentTypeQualifier;
							throw;
						}
					}
				}
			}
		}

		public override TElXMLDOMElement  SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			var result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			TElXMLDOMElement pel;
			// The commitment type id is always written, even when it is empty.
			if (Formatter != null)
				Formatter.AppendElement(result, FCommitmentTypeId, Document);
			else
			{
				pel = FCommitmentTypeId.SaveToXML(Document);
				result.AppendChild(pel);
			}
			
			// The flag and the reference list are never both written: with the flag on and two
			// stored references, only AllSignedDataObjects appears, though the references stay in
			// memory.
			if (FAllSignedDataObjects)
			{
				pel = Document.CreateElementNS(FNamespaceURI, "AllSignedDataObjects");
				if (Formatter != null)
					Formatter.AppendElement(result, pel);
				else
					result.AppendChild(pel);
			}
			else
			{
				// stop1 is Count - 1, so an empty list gives -1 and the loop body does not run.
				for (int i = 0, stop1 = FObjectReference.Count - 1; i <= stop1; i++)
				{
					pel = Document.CreateElementNS(FNamespaceURI, "ObjectReference");
					if (Formatter != null)
						Formatter.AppendElementWithText(result, pel, FObjectReference.get_Strings(i), 0);
					else
					{
						AddTextToXMLElement(FObjectReference.get_Strings(i), pel);
						result.AppendChild(pel);
					}
				}
			}
			
			if (FCommitmentTypeQualifiers.Count > 0)
			{
				// The container is built before it is attached to the result, and is written only
				// when at least one qualifier exists.
				pel = Document.CreateElementNS(FNamespaceURI, "CommitmentTypeQualifiers");
				// Push and the Pop below bracket the qualifiers, so the formatter handles them
				// while result is the current parent, even though they are appended to the
				// detached container.
				if (Formatter != null)
					Formatter.Push(result);
				
				for (int i = 0, stop2 = FCommitmentTypeQualifiers.Count - 1; i <= stop2; i++)
				{
					// Forces the element name, so an entry created under another name is still
					// written as CommitmentTypeQualifier; the change stays on the stored object.
					FCommitmentTypeQualifiers[i].FName = "CommitmentTypeQualifier";
					if (Formatter != null)
						Formatter.AppendElement(pel, FCommitmentTypeQualifiers[i], Document);
					else
					{
						TElXMLDOMElement pel2 = FCommitmentTypeQualifiers[i].SaveToXML(Document);
						pel.AppendChild(pel2);
					}
				}
				
				// After Pop the filled container is appended to the result through the formatter,
				// matching the non-formatter path.
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(result, pel);
				}
				else
					result.AppendChild(pel);
			}
			
			return result;
		}

        public override TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

        public bool AllSignedDataObjects { get { return FAllSignedDataObjects; } set { FAllSignedDataObjects = value; } }
		/// <summary>
		/// Read-only reference to the member created in the constructor; callers change its
		/// contents rather than replace it.
		/// </summary>
		public TElXMLObjectIdentifier CommitmentTypeId { get { return FCommitmentTypeId; } }
		public TElXMLAnyTypeList CommitmentTypeQualifiers { get { return FCommitmentTypeQualifiers; } }
		public TElStringList ObjectReference { get { return FObjectReference; } }
	}
	
	/// <summary>
	/// XML Signatures CommitmentTypeIndication list.
	/// </summary>
	public class TElXMLCommitmentTypeIndicationList
	{
		/// <summary>
		/// Holds TElXMLCommitmentTypeIndication items; Add refuses null, but Insert does not check
		/// its argument.
		/// </summary>
		protected ArrayList FCommitmentTypeIndications;

		protected int GetCount()
		{
			return FCommitmentTypeIndications.Count;
		}

		protected TElXMLCommitmentTypeIndication GetCommitmentTypeIndication(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FCommitmentTypeIndications[Index] as TElXMLCommitmentTypeIndication;
			
			throw new EElXMLAdESError("Index out of bounds ("+Index+").");
		}
		
		public TElXMLCommitmentTypeIndicationList()
		{
			FCommitmentTypeIndications = new ArrayList();
		}

		/// <summary>
		/// Returns the new index, or -1 when the argument is null and nothing is added.
		/// </summary>
		public int Add(TElXMLCommitmentTypeIndication ACommitmentTypeIndication)
		{
			if (ACommitmentTypeIndication != null)
				return FCommitmentTypeIndications.Add(ACommitmentTypeIndication);
			else
				return -1;
		}

		/// <summary>
		/// ArrayList.Insert throws ArgumentOutOfRangeException for an index below 0 or above Count;
		/// a null item is stored as given.
		/// </summary>
		public void Insert(int Index, TElXMLCommitmentTypeIndication ACommitmentTypeIndication)
		{
			FCommitmentTypeIndications.Insert(Index, ACommitmentTypeIndication);
		}

		/// <summary>
		/// Throws EElXMLAdESError for an index outside 0..Count-1; otherwise removes the item and
		/// shifts the later ones down.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FCommitmentTypeIndications.RemoveAt(Index);
			else
				throw new EElXMLAdESError("Index out of bounds ("+Index+").");
		}

		public void Clear()
		{
			FCommitmentTypeIndications.Clear();
		}

		public int Count { get { return GetCount(); } }
		[System.Runtime.CompilerServices.IndexerName("CommitmentTypeIndication")]
		public TElXMLCommitmentTypeIndication this[int Index] { get { return GetCommitmentTypeIndication(Index); } }
	}
}
