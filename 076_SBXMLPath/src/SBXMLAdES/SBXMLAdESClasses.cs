/*
 * Converts XAdES qualifying-property elements between an in-memory object model and XML DOM
 * elements. TElXMLQualifyingProperties holds a signed and an unsigned property group, and
 * TElXMLUnsignedProperties holds unsigned signature properties plus a list of unsigned data object
 * properties; these groups are created on first access. Loading first clears the object, then
 * checks the element's local name (ignoring case) and its namespace, then reads attributes and
 * child elements. Saving builds a new element in the given document and adds children through a
 * formatter when one is supplied, or by direct AppendChild otherwise. Each element class keeps the
 * DOM element it last loaded or saved, and a per-class MetaClass singleton constructs instances
 * from a version and an optional name.
 */
using System;
using System.Runtime.InteropServices;
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using SBPublicKeyCrypto;
using SBUtils;
using SBX509;
using SBXMLCore;
using SBXMLDefs;
using SBXMLEnc;
using SBXMLSec;
using SBXMLTransform;
using Org.Mentalis.Security.Cryptography;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	#pragma warning disable 1591
	public class TElXMLUnsignedProperties : TElXMLAdESElement
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static SBXMLAdES.TElXMLUnsignedProperties.MetaClass Instance
			{
				 get { return instance; }
			}
			
			/// <summary>
			/// Single shared descriptor; the protected internal constructor keeps outside code from
			/// making more.
			/// </summary>
			internal static readonly SBXMLAdES.TElXMLUnsignedProperties.MetaClass instance = new SBXMLAdES.TElXMLUnsignedProperties.MetaClass();
			public override Type ActualType
      		{
         		get { return typeof(TElXMLUnsignedProperties); }
      		}
			
			public override object @new(short AVersion, string AName)
      		{
         		return new TElXMLUnsignedProperties(AVersion, AName);
      		}
			
			public override object @new(short AVersion)
      		{
         		return new TElXMLUnsignedProperties(AVersion);
      		}
		}
		
		#pragma warning restore 1591

		
		protected string FID;
		protected TElXMLUnsignedSignatureProperties FUnsignedSignatureProperties;
		/// <summary>
		/// Created once in the constructor and only emptied by Clear, so Count can be read without
		/// a null check.
		/// </summary>
		protected TElXMLAnyTypeList FUnsignedDataObjectProperties;

		/// <summary>
		/// Creates the signature properties with this element's version on first access, so the
		/// property getter never returns null even after Clear has released the field.
		/// </summary>
		protected TElXMLUnsignedSignatureProperties GetUnsignedSignatureProperties()
        {
            if (FUnsignedSignatureProperties == null)
				FUnsignedSignatureProperties = new TElXMLUnsignedSignatureProperties(FVersion);
			return FUnsignedSignatureProperties;
        }


		public TElXMLUnsignedProperties(short AVersion) : this(AVersion, "UnsignedProperties")
		{
		}

		public TElXMLUnsignedProperties(short AVersion, string AName) : base(AVersion, AName)
		{
			FID = "";
			FUnsignedDataObjectProperties = new TElXMLAnyTypeList();
		}

		public override void Clear()
		{
			base.Clear();

			FID = "";

			// FreeAndNil takes an object reference, so the field is copied to a local, released,
			// and the result cast back into the field; the next read of
			// UnsignedSignatureProperties creates a fresh instance.
			object obj = FUnsignedSignatureProperties;
			SBUtils.__Global.FreeAndNil(ref obj);
			FUnsignedSignatureProperties = obj as TElXMLUnsignedSignatureProperties;

			FUnsignedDataObjectProperties.Clear();
		}

		/// <summary>
		/// A null signature-properties field counts as empty, and this check does not create it;
		/// all three parts must be empty for the whole element to be empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return (((FID == null) ? 0 : FID.Length) == 0) && 
				(FUnsignedSignatureProperties != null ? FUnsignedSignatureProperties.IsEmpty() : true) && 
				(FUnsignedDataObjectProperties.Count == 0);
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing first keeps content from an earlier load from mixing with the new element's
			// content.
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
				
			// Local names are compared after lowercasing both sides, so a name that differs only
			// in case is accepted, but the namespace URI must match exactly.
			if ((Element is TElXMLDOMElement && SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
				
			FXMLElement = Element;
			
			FID = Element["Id"];

			TElXMLDOMElement s1 = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedSignatureProperties", FNamespaceURI);

			// Going through the property creates the signature properties object only when the
			// child element exists.
			if (s1 != null)
				UnsignedSignatureProperties.LoadFromXML(s1);

			s1 = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedDataObjectProperties", FNamespaceURI);

			if (s1 != null)
			{
				TElXMLDOMNode Node = s1.FirstChild;

				// Only direct children are visited; element nodes (type 1) whose lowercased local
				// name is unsigneddataobjectproperty are parsed, and text, comments and other
				// elements are skipped.
				while (Node != null)
				{
					if ((Node.NodeType == 1) && SBUtils.__Global.LowerCase(Node.LocalName) == "unsigneddataobjectproperty") 
					{
						TElXMLUnsignedDataObjectProperty temp = new TElXMLUnsignedDataObjectProperty(FVersion);

						// If one item fails to parse, that item is released and the exception
						// rethrown; items added earlier in the loop stay in the list.
						try
						{
							temp.LoadFromXML(Node as TElXMLDOMElement);
							FUnsignedDataObjectProperties.Add(temp);
						}
						catch
						{
							object obj = temp;
							SBUtils.__Global.FreeAndNil(ref obj);
							throw; // re-throw
						}
					}

					Node = Node.NextSibling;
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
				
			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;

			if (((FID == null) ? 0 : FID.Length) > 0)
				result["Id"] = FID;

				
			// The signature properties are written when present and either their form is none of
			// BES, EPES and T, or they hold content. An empty block in BES, EPES or T form is
			// therefore left out, while an empty block in any other form is still written.
			if (FUnsignedSignatureProperties != null && 
					(!(FUnsignedSignatureProperties.XAdESForm == TElXAdESForm.xfXADES_BES ||
					FUnsignedSignatureProperties.XAdESForm == TElXAdESForm.xfXADES_EPES ||
					FUnsignedSignatureProperties.XAdESForm == TElXAdESForm.xfXADES_T) ||
					!FUnsignedSignatureProperties.IsEmpty()))
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FUnsignedSignatureProperties, Document);
				else
				{
					TElXMLDOMElement temp = FUnsignedSignatureProperties.SaveToXML(Document);
					result.AppendChild(temp);
				}
			}

			if (FUnsignedDataObjectProperties.Count > 0)
			{
				TElXMLDOMElement temp = Document.CreateElementNS(FNamespaceURI, "UnsignedDataObjectProperties");

				// With a formatter, result is pushed while items go into the wrapper and popped
				// before the wrapper itself is appended to result, so the formatter sees the
				// nesting in order.
				if (Formatter != null)
					Formatter.Push(result);

				int i1 = FUnsignedDataObjectProperties.Count - 1;

				for (int i = 0; i <= i1; i++)
				{
					// Every item's name is forced to UnsignedDataObjectProperty before saving, so
					// items added under another name are still written under this element name.
					FUnsignedDataObjectProperties[i].FName = "UnsignedDataObjectProperty";
					
					if (Formatter != null)
						Formatter.AppendElement(temp, FUnsignedDataObjectProperties[i], Document);
					else
					{
						TElXMLDOMElement s = FUnsignedDataObjectProperties[i].SaveToXML(Document);
						temp.AppendChild(s);
					}
				}

				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(result, temp);
				}
				else
				{
					result.AppendChild(temp);
				}
			}

			return result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLUnsignedProperties.MetaClass.instance;
		}
		
		public string ID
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

		/// <summary>
		/// Assigning null is allowed; the next read then creates a fresh, empty instance.
		/// </summary>
		public TElXMLUnsignedSignatureProperties UnsignedSignatureProperties
		{
			get
			{
				return GetUnsignedSignatureProperties();
			}
			set
			{
				FUnsignedSignatureProperties = value;
			}
		}


		public TElXMLAnyTypeList UnsignedDataObjectProperties
		{
			get
			{
				return FUnsignedDataObjectProperties;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	#pragma warning disable 1591
	public class TElXMLQualifyingProperties : TElXMLAdESElement
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static SBXMLAdES.TElXMLQualifyingProperties.MetaClass Instance
			{
				 get { return instance; }
			}
			
			internal static readonly SBXMLAdES.TElXMLQualifyingProperties.MetaClass instance = new SBXMLAdES.TElXMLQualifyingProperties.MetaClass();
			public override Type ActualType
      		{
         		get { return typeof(TElXMLQualifyingProperties); }
      		}
			
			public override object @new(short AVersion, string AName)
      		{
         		return new TElXMLQualifyingProperties(AVersion, AName);
      		}
			
			public override object @new(short AVersion)
      		{
         		return new TElXMLQualifyingProperties(AVersion);
      		}
		}
		
		#pragma warning restore 1591

		
		protected string FID;
		protected string FTarget;
		protected TElXMLSignedProperties FSignedProperties;
		protected TElXMLUnsignedProperties FUnsignedProperties;
		/// <summary>
		/// Prefix handed to AddPrefixes when saving; it starts as "#default".
		/// </summary>
		protected string FXAdESPrefix;

		/// <summary>
		/// Same lazy creation as the unsigned group: the first read creates it with this element's
		/// version, so the properties below never return null.
		/// </summary>
		protected TElXMLSignedProperties GetSignedProperties()
        {
            if (FSignedProperties == null)
				FSignedProperties = new TElXMLSignedProperties(FVersion);
			return FSignedProperties;
        }

		protected TElXMLUnsignedProperties GetUnsignedProperties()
        {
            if (FUnsignedProperties == null)
				FUnsignedProperties = new TElXMLUnsignedProperties(FVersion);
			return FUnsignedProperties;
        }

		public TElXMLQualifyingProperties(short AVersion) : this(AVersion, "QualifyingProperties")
		{
		}

		public TElXMLQualifyingProperties(short AVersion, string AName) : base(AVersion, AName)
		{
			// FID and FTarget stay null until Clear or LoadFromXML runs; IsEmpty and the Id check
			// in SaveToXML treat null as an empty string.
			FXAdESPrefix = "#default";
		}

		public override void Clear()
		{
			base.Clear();
			FID = "";
			FTarget = "";

			// Both groups are released the same way as in TElXMLUnsignedProperties.Clear and are
			// recreated on the next property read.
			object obj = FSignedProperties;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSignedProperties = obj as TElXMLSignedProperties;

			obj = FUnsignedProperties;
			SBUtils.__Global.FreeAndNil(ref obj);
			FUnsignedProperties = obj as TElXMLUnsignedProperties;
		}

		public override bool IsEmpty()
		{
			return ((((FID == null) ? 0 : FID.Length) == 0) && (((FTarget == null) ? 0 : FTarget.Length) == 0)) && (FSignedProperties != null ? FSignedProperties.IsEmpty() : true) && (FUnsignedProperties != null ? FUnsignedProperties.IsEmpty() : true);
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
				
			if ((Element is TElXMLDOMElement && SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
				
			FXMLElement = Element;
			
			FID = Element["Id"];

			// Target is read as given; no check is made that it points at an existing signature.
			FTarget = Element["Target"];

			TElXMLDOMElement temp = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedProperties", FNamespaceURI);

			// Groups are created through the properties only when the matching child exists, so a
			// missing child leaves the field null and counted as empty.
			if (temp != null)
				SignedProperties.LoadFromXML(temp);

			temp = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedProperties", FNamespaceURI);

			if (temp != null)
				UnsignedProperties.LoadFromXML(temp);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
				
			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			// Prefix declarations are added before any attribute or child, so the children are
			// built under the chosen prefix.
			SBXMLSec.__Global.AddPrefixes(result, FXAdESPrefix, FNamespaceURI);


			// Target is always written, even when empty, while Id is written only when non-empty.
			result["Target"] = FTarget;

			if (((FID == null) ? 0 : FID.Length) > 0)
				result["Id"] = FID;

			// Each group is written only when it exists and has content, signed before unsigned.
			if (FSignedProperties != null && !FSignedProperties.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FSignedProperties, Document);
				else
				{
					TElXMLDOMElement temp = FSignedProperties.SaveToXML(Document);
					result.AppendChild(temp);
				}
			}

			if (FUnsignedProperties != null && !FUnsignedProperties.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FUnsignedProperties, Document);
				else
				{
					TElXMLDOMElement temp = FUnsignedProperties.SaveToXML(Document);
					result.AppendChild(temp);
				}
			}

			return result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLQualifyingProperties.MetaClass.instance;
		}
		
		public string XAdESPrefix
		{
			get
			{
				return FXAdESPrefix;
			}
			set
			{
				FXAdESPrefix = value;
			}
		}
		
		public string ID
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

		public string Target
		{
			get
			{
				return FTarget;
			}
			set
			{
				FTarget = value;
			}
		}


		public TElXMLSignedProperties SignedProperties
		{
			get
			{
				return GetSignedProperties();
			}
			set
			{
				FSignedProperties = value;
			}
		}


		public TElXMLUnsignedProperties UnsignedProperties
		{
			get
			{
				return GetUnsignedProperties();
			}
			set
			{
				FUnsignedProperties = value;
			}
		}


	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	#pragma warning disable 1591
	public class TElXMLQualifyingPropertiesReference : TElXMLAdESElement
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static SBXMLAdES.TElXMLQualifyingPropertiesReference.MetaClass Instance
			{
				 get { return instance; }
			}
			
			internal static readonly SBXMLAdES.TElXMLQualifyingPropertiesReference.MetaClass instance = new SBXMLAdES.TElXMLQualifyingPropertiesReference.MetaClass();
			public override Type ActualType
      		{
         		get { return typeof(TElXMLQualifyingPropertiesReference); }
      		}
			
			public override object @new(short AVersion, string AName)
      		{
         		return new TElXMLQualifyingPropertiesReference(AVersion, AName);
      		}
			
			public override object @new(short AVersion)
      		{
         		return new TElXMLQualifyingPropertiesReference(AVersion);
      		}
		}
		
		#pragma warning restore 1591

		
		protected string FID;
		protected string FURI;
		protected TElXMLTransformChain FTransformChain;
		/// <summary>
		/// Held for the caller only: it is neither loaded nor saved here, and IsEmpty ignores it.
		/// </summary>
		protected TElXMLDOMElement FQualifyingProperties;

		public TElXMLQualifyingPropertiesReference(short AVersion) : this(AVersion, "QualifyingPropertiesReference")
		{
		}

		public TElXMLQualifyingPropertiesReference(short AVersion, string AName) : base(AVersion, AName)
		{
			// The transform chain is created once with this element's namespace URI; Clear empties
			// it but keeps the object.
			FTransformChain = new TElXMLTransformChain(FNamespaceURI);
		}

		public override void Clear()
		{
			base.Clear();

			FID = "";
			FURI = "";
			FTransformChain.Clear();
			FQualifyingProperties = null; // should be owned by document
		}

		public override bool IsEmpty()
		{
			// Empty means no Id, no URI and no transforms.
			return ((((FID == null) ? 0 : FID.Length) == 0) && (((FURI == null) ? 0 : FURI.Length) == 0)) && FTransformChain.Count == 0;
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
				
			if ((Element is TElXMLDOMElement && SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
				
			FXMLElement = Element;
			
			FID = Element["Id"];

			FURI = Element["URI"];

			TElXMLDOMElement temp = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);

			if (temp != null)
				FTransformChain.LoadFromXML(temp);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
				
			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;

			// Declares the element's namespace as the default, so unprefixed names inside it
			// resolve to FNamespaceURI.
			result.SetAttributeNS("", "xmlns", FNamespaceURI);

			// URI is always written, and the transform chain below is always appended, even when
			// it has no transforms.
			result["URI"] = FURI;

			if (((FID == null) ? 0 : FID.Length) > 0)
				result["Id"] = FID;

			if (Formatter != null)
				Formatter.AppendElement(result, FTransformChain, Document);
			else
			{
				// Without a formatter the chain saves itself and is passed the same null
				// formatter.
				TElXMLDOMElement temp = FTransformChain.SaveToXML(Document, Formatter);
				result.AppendChild(temp);
			}

			return result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLQualifyingPropertiesReference.MetaClass.instance;
		}
		
		public string ID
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

		public string URI
		{
			get
			{
				return FURI;
			}
			set
			{
				FURI = value;
			}
		}

		public TElXMLTransformChain TransformChain
		{
			get
			{
				return FTransformChain;
			}
		}


		public TElXMLDOMElement QualifyingProperties
		{
			get
			{
				return FQualifyingProperties;
			}
			set
			{
				FQualifyingProperties = value;
			}
		}


	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	#pragma warning disable 1591
	public class TElXMLQualifyingPropertiesReferenceList
	{
		/// <summary>
		/// Untyped list; reads cast each entry back with "as".
		/// </summary>
		protected System.Collections.ArrayList FQualifyingPropertiesRefs;

		protected int GetCount()
		{
			return FQualifyingPropertiesRefs.Count;
		}

		protected TElXMLQualifyingPropertiesReference GetQualifyingPropertiesRef(int Index)
		{
			// Index must be from 0 to Count - 1; for example with 3 entries, index 3 throws
			// EElXMLAdESError whose message includes 3.
			if (Index >= 0 && Index < Count)
				return FQualifyingPropertiesRefs[Index] as TElXMLQualifyingPropertiesReference;
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}
		
		public TElXMLQualifyingPropertiesReferenceList()
		{
			FQualifyingPropertiesRefs = new System.Collections.ArrayList();
		}

		/// <summary>
		/// A null reference is not stored and yields -1; otherwise the return value is the new
		/// entry's position from ArrayList.Add.
		/// </summary>
		public int Add(TElXMLQualifyingPropertiesReference AQualifyingPropertiesRef)
		{
			if (AQualifyingPropertiesRef != null)
				return FQualifyingPropertiesRefs.Add(AQualifyingPropertiesRef);
			else
				return -1;
		}

		/// <summary>
		/// Unlike Add, Insert passes null through and leaves range checking to ArrayList, which
		/// throws its own ArgumentOutOfRangeException rather than EElXMLAdESError.
		/// </summary>
		public void Insert(int Index, TElXMLQualifyingPropertiesReference AQualifyingPropertiesRef)
		{
			FQualifyingPropertiesRefs.Insert(Index, AQualifyingPropertiesRef);
		}

		public void Delete(int Index)
		{
			if (Index >= 0 && Index < Count)
				FQualifyingPropertiesRefs.RemoveAt(Index);
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// Removes the references only; the reference objects themselves are not released.
		/// </summary>
		public void Clear()
		{
			FQualifyingPropertiesRefs.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		
		/// <summary>
		/// IndexerName exposes this read-only indexer as QualifyingPropertiesReference to other
		/// .NET languages; it uses the same bounds check as GetQualifyingPropertiesRef.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("QualifyingPropertiesReference")]
		public TElXMLQualifyingPropertiesReference this[int Index]
		{
			get
			{
				return GetQualifyingPropertiesRef(Index);
			}
		}			
	}
}
#pragma warning restore 1591
