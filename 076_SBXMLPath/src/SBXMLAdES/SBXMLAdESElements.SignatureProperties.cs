/*
 * Maps two XAdES property elements to and from XML DOM elements: the unsigned signature properties
 * and the signed properties. The unsigned class holds counter-signatures and four timestamp lists
 * that exist from construction, plus reference and value containers created only on first property
 * read. Its numeric XAdESForm level controls how far SaveToXML writes through a fixed order of
 * child groups and which groups IsEmpty looks at. LoadFromXML clears, checks the element's name
 * and namespace, loads the children it finds through the lazy getters, and then infers the form
 * from what was loaded. The signed class wraps an Id and two lazily created child elements, and
 * each class has a singleton MetaClass factory.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSec;

namespace SBXMLAdES
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLUnsignedSignatureProperties : TElXMLAdESElement
	{
		/// <summary>
		/// Loaded, saved and settable through ID only when FVersion is neither 1 nor 2; the
		/// constructor and Clear write it directly to bypass that check.
		/// </summary>
		protected string FID;
		/// <summary>
		/// Level from 1 to 8 as the code uses it; SaveToXML stops after the group that matches it,
		/// and IsEmpty checks only the groups at or below it.
		/// </summary>
		protected short FXAdESForm;
		/// <summary>
		/// Created in the constructor and never replaced, so IsEmpty and SaveToXML read Count
		/// without a null check.
		/// </summary>
		protected TElXMLCounterSignatureList FCounterSignatures;
		/// <summary>
		/// The four timestamp lists get a version-specific list class in the constructor; a version
		/// other than 1 to 3 leaves them null, which is why every use checks for null.
		/// </summary>
		protected TElXMLCustomTimestampList FSignatureTimestamps;
		/// <summary>
		/// The reference and value containers below start null, are created by their getters on
		/// first read, and are freed and nulled again by Clear.
		/// </summary>
		protected TElXMLCompleteCertificateRefs FCompleteCertificateRefs;
		protected TElXMLCompleteRevocationRefs FCompleteRevocationRefs;
		protected TElXMLCompleteCertificateRefs FAttributeCertificateRefs;
		protected TElXMLCompleteRevocationRefs FAttributeRevocationRefs;
		protected TElXMLCustomTimestampList FRefsOnlyTimestamps;
		protected TElXMLCustomTimestampList FSigAndRefsTimestamps;
		protected TElXMLCertificateValues FCertificateValues;
		protected TElXMLRevocationValues FRevocationValues;
		protected TElXMLCertificateValues FAttrAuthoritiesCertValues;
		protected TElXMLRevocationValues FAttributeRevocationValues;
		protected TElXMLCustomTimestampList FArchiveTimestamps;

		/// <summary>
		/// Routes the value through FreeAndNil as an object and casts back whatever is left in the
		/// reference, so callers can write field = ReleaseObject(field) for any class type.
		/// </summary>
		private static T ReleaseObject<T>(T Value) where T : class
		{
			object Obj = Value;
			SBUtils.__Global.FreeAndNil(ref Obj);
			return Obj as T;
		}

		/// <summary>
		/// Rejects versions 1 and 2 before creating anything, so reading AttrAuthoritiesCertValues
		/// on those versions throws instead of allocating.
		/// </summary>
		protected TElXMLCertificateValues GetAttrAuthoritiesCertValues()
		{
			if (FVersion == 1 || FVersion == 2)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");

			if (FAttrAuthoritiesCertValues == null)
				FAttrAuthoritiesCertValues = new TElXMLCertificateValues(FVersion, "AttrAuthoritiesCertValues");
			
			return FAttrAuthoritiesCertValues;
		}

		/// <summary>
		/// Only version 1 is rejected here, whereas the attribute value getters also reject version
		/// 2.
		/// </summary>
		protected TElXMLCompleteCertificateRefs GetAttributeCertificateRefs()
		{
			if (FVersion == 1)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");

			if (FAttributeCertificateRefs == null)
				FAttributeCertificateRefs = new TElXMLCompleteCertificateRefs(FVersion, "AttributeCertificateRefs");
			
			return FAttributeCertificateRefs;
		}

		protected TElXMLCompleteRevocationRefs GetAttributeRevocationRefs()
		{
			if (FVersion == 1)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");

			if (FAttributeRevocationRefs == null)
				FAttributeRevocationRefs = new TElXMLCompleteRevocationRefs(FVersion, "AttributeRevocationRefs");
			
			return FAttributeRevocationRefs;
		}

		protected TElXMLRevocationValues GetAttributeRevocationValues()
		{
			if (FVersion == 1 || FVersion == 2)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");

			if (FAttributeRevocationValues == null)
				FAttributeRevocationValues = new TElXMLRevocationValues(FVersion, "AttributeRevocationValues");
			
			return FAttributeRevocationValues;
		}

		/// <summary>
		/// Uses the constructor overload without a name, so the element name comes from that class;
		/// the attribute variants pass an explicit name because they share these container classes.
		/// </summary>
		protected TElXMLCertificateValues GetCertificateValues()
		{
			if (FCertificateValues == null)
				FCertificateValues = new TElXMLCertificateValues(FVersion);
			
			return FCertificateValues;
		}

		protected TElXMLCompleteCertificateRefs GetCompleteCertificateRefs()
		{
			if (FCompleteCertificateRefs == null)
				FCompleteCertificateRefs = new TElXMLCompleteCertificateRefs(FVersion);
			
			return FCompleteCertificateRefs;
		}
		
		protected TElXMLCompleteRevocationRefs GetCompleteRevocationRefs()
		{
			if (FCompleteRevocationRefs == null)
				FCompleteRevocationRefs = new TElXMLCompleteRevocationRefs(FVersion);
			
			return FCompleteRevocationRefs;
		}

		protected TElXMLRevocationValues GetRevocationValues()
		{
			if (FRevocationValues == null)
				FRevocationValues = new TElXMLRevocationValues(FVersion);
			
			return FRevocationValues;
		}

		/// <summary>
		/// Versions 1 and 2 cannot carry an Id here; an empty or null value is accepted and then
		/// makes SaveToXML omit the attribute.
		/// </summary>
		protected void SetID(string Value)
		{
			if (FVersion == 1 || FVersion == 2)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			FID = Value;
		}

		/// <summary>
		/// Value 1 is allowed only for version 1, and values 2 and 3 are rejected for version 1;
		/// every other value passes unchecked. Example: version 3 with value 1 throws, while
		/// version 1 with value 8 is stored.
		/// </summary>
		protected void SetXAdESForm(short Value)
		{
			if ((Value == 1 && FVersion != 1)
				|| ((Value == 2 || Value == 3) && FVersion == 1))
				throw new EElXMLAdESError("XAdES form not supported by this XAdES version.");
			FXAdESForm = Value;
		}

		public TElXMLUnsignedSignatureProperties(short AVersion) : this(AVersion, "UnsignedSignatureProperties")
		{
		}

		/// <summary>
		/// Timestamp lists and the counter-signature list are built here; reference and value
		/// containers are left for the getters to create.
		/// </summary>
		public TElXMLUnsignedSignatureProperties(short AVersion, string AName) : base(AVersion, AName)
		{
			FID = "";
			FCounterSignatures = new TElXMLCounterSignatureList();
			// The version picks the concrete list class, so each list only ever holds entries that
			// class accepts.
			switch( FVersion )
			{
				case 1 :
					FSignatureTimestamps = new TElXMLTimestampList();
					FSigAndRefsTimestamps = new TElXMLTimestampList();
					FRefsOnlyTimestamps = new TElXMLTimestampList();
					FArchiveTimestamps = new TElXMLTimestampList();	
					break;

				case 2 :
					FSignatureTimestamps = new TElXMLTimestampList_v1_2_2();
					FSigAndRefsTimestamps = new TElXMLTimestampList_v1_2_2();
					FRefsOnlyTimestamps = new TElXMLTimestampList_v1_2_2();
					FArchiveTimestamps = new TElXMLTimestampList_v1_2_2();	
					break;

				case 3 :
					FSignatureTimestamps = new TElXMLGenericTimestampList();
					FSigAndRefsTimestamps = new TElXMLGenericTimestampList();
					FRefsOnlyTimestamps = new TElXMLGenericTimestampList();
					FArchiveTimestamps = new TElXMLGenericTimestampList();	
					break;
			}
			// Goes through the property; value 8 passes SetXAdESForm for any version, so a new
			// object saves every group it holds.
			XAdESForm = 8;
		}

		/// <summary>
		/// Containers created on demand are freed, while the counter-signature and timestamp lists
		/// are only emptied, keeping the list classes that were chosen by version.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			FID = "";
			FCounterSignatures.Clear();
      FAttrAuthoritiesCertValues = ReleaseObject(FAttrAuthoritiesCertValues);
      FAttributeCertificateRefs = ReleaseObject(FAttributeCertificateRefs);
      FAttributeRevocationRefs = ReleaseObject(FAttributeRevocationRefs);
      FAttributeRevocationValues = ReleaseObject(FAttributeRevocationValues);
      FCompleteCertificateRefs = ReleaseObject(FCompleteCertificateRefs);
      FCompleteRevocationRefs = ReleaseObject(FCompleteRevocationRefs);
      FCertificateValues = ReleaseObject(FCertificateValues);
      FRevocationValues = ReleaseObject(FRevocationValues);
      if (FSignatureTimestamps != null)
				FSignatureTimestamps.Clear();
			if (FSigAndRefsTimestamps != null)
				FSigAndRefsTimestamps.Clear();
			if (FRefsOnlyTimestamps != null)
				FRefsOnlyTimestamps.Clear();
			if (FArchiveTimestamps != null)
				FArchiveTimestamps.Clear();
			XAdESForm = 8;
		}

		/// <summary>
		/// Works as a fall-through cascade: each matching block lowers Frm, so every block below it
		/// also runs. Example: form 6 checks SigAndRefs and RefsOnly timestamps, then all reference
		/// containers, then signature timestamps, but ignores archive timestamps and the value
		/// containers. Forms 1 to 3 match no block, so only the Id and the counter-signatures
		/// count.
		/// </summary>
		public override bool IsEmpty()
		{
			short Frm = XAdESForm;
			bool Res = string.IsNullOrEmpty(FID);

			if (Frm == 8)
			{
				Res = Res && (FArchiveTimestamps == null || FArchiveTimestamps.Count == 0);
				Frm = 7;
			}
			if (Frm == 7)
			{
				Res = Res
					&& (FCertificateValues == null || FCertificateValues.IsEmpty())
					&& (FRevocationValues == null || FRevocationValues.IsEmpty())
					&& (FAttrAuthoritiesCertValues == null || FAttrAuthoritiesCertValues.IsEmpty())
					&& (FAttributeRevocationValues == null || FAttributeRevocationValues.IsEmpty());
				Frm = 6;
			}
			if (Frm == 6)
			{
				Res = Res
					&& (FSigAndRefsTimestamps == null || FSigAndRefsTimestamps.Count == 0)
					&& (FRefsOnlyTimestamps == null || FRefsOnlyTimestamps.Count == 0);
				Frm = 5;
			}
			if (Frm == 5)
			{
				Res = Res
					&& (FCompleteCertificateRefs == null || FCompleteCertificateRefs.IsEmpty())
					&& (FCompleteRevocationRefs == null || FCompleteRevocationRefs.IsEmpty())
					&& (FAttributeCertificateRefs == null || FAttributeCertificateRefs.IsEmpty())
					&& (FAttributeRevocationRefs == null || FAttributeRevocationRefs.IsEmpty());
				Frm = 4;
			}
			if (Frm == 4)
			{
				Res = Res && (FSignatureTimestamps == null || FSignatureTimestamps.Count == 0);
			}
			return Res && FCounterSignatures.Count == 0;
		}

		/// <summary>
		/// Clear runs before validation, so earlier content is dropped even when the element is
		/// then rejected; the name is compared case-insensitively but the namespace must match
		/// exactly.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (!(Element is TElXMLDOMElement)
				|| SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)
				|| Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;
			if (FVersion == 1 || FVersion == 2)
				FID = "";
			else
				FID = Element["Id"];

			// Each child is loaded through its property, which creates the container only when the
			// child exists; a non-null container after loading therefore means that element was
			// present.
			TElXMLDOMElement child;

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteCertificateRefs", FNamespaceURI);
			if (child != null)
				CompleteCertificateRefs.LoadFromXML(child);

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteRevocationRefs", FNamespaceURI);
			if (child != null)
				CompleteRevocationRefs.LoadFromXML(child);

			// The version gates match the getters: attribute references are skipped for version 1
			// and attribute values for versions 1 and 2, where the getters would throw.
			if (FVersion != 1)
			{
				child = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeCertificateRefs", FNamespaceURI);
				if (child != null)
					AttributeCertificateRefs.LoadFromXML(child);

				child = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeRevocationRefs", FNamespaceURI);
				if (child != null)
					AttributeRevocationRefs.LoadFromXML(child);
			}

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertificateValues", FNamespaceURI);
			if (child != null)
				CertificateValues.LoadFromXML(child);

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "RevocationValues", FNamespaceURI);
			if (child != null)
				RevocationValues.LoadFromXML(child);

			if (FVersion != 1 && FVersion != 2)
			{
				child = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttrAuthoritiesCertValues", FNamespaceURI);
				if (child != null)
					AttrAuthoritiesCertValues.LoadFromXML(child);

				child = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeRevocationValues", FNamespaceURI);
				if (child != null)
					AttributeRevocationValues.LoadFromXML(child);
			}

			// Counter-signatures and timestamps may repeat, so every direct child is scanned
			// rather than searched once; node type 1 is an element node in DOM numbering, and
			// unknown names are ignored.
			TElXMLDOMNode node = Element.FirstChild;
			while (node != null)
			{
				if (node.NodeType == 1)
				{
					switch (SBUtils.__Global.LowerCase(node.LocalName))
					{
						case "countersignature":
							// The entry is added only after it loads, and on failure it is freed
							// before the exception is rethrown, so a bad counter-signature leaves
							// no entry in the list.
							TElXMLCounterSignature CntrSgn = new TElXMLCounterSignature(FVersion);
							try
							{
								CntrSgn.LoadFromXML(node as TElXMLDOMElement);
								FCounterSignatures.Add(CntrSgn);
							}
							catch
							{
                CntrSgn = ReleaseObject(CntrSgn);
								throw;
							}
							break;

						case "signaturetimestamp":
							// Each timestamp is handed to LoadTimestamp with its list and the
							// element name for its group.
							__Global.LoadTimestamp(FSignatureTimestamps, node as TElXMLDOMElement, FVersion, "SignatureTimeStamp");
							break;

						case "sigandrefstimestamp":
							__Global.LoadTimestamp(FSigAndRefsTimestamps, node as TElXMLDOMElement, FVersion, "SigAndRefsTimeStamp");
							break; 

						case "refsonlytimestamp":
							__Global.LoadTimestamp(FRefsOnlyTimestamps, node as TElXMLDOMElement, FVersion, "RefsOnlyTimeStamp");
							break; 

						case "archivetimestamp":
							__Global.LoadTimestamp(FArchiveTimestamps, node as TElXMLDOMElement, FVersion, "ArchiveTimeStamp");
							break;
					}
				}
				node = node.NextSibling;
			}

			// The highest group present decides the form. Example: an element with
			// CompleteCertificateRefs and one SignatureTimeStamp but no archive timestamps, values
			// or SigAndRefs/RefsOnly timestamps leaves the refs container non-null and yields 5.
			// With none of these present, version 1 gets 1 and any other version gets 3, both
			// allowed by SetXAdESForm.
			if (FArchiveTimestamps != null && FArchiveTimestamps.Count > 0)
				XAdESForm = 8;
			else if (FCertificateValues != null || FRevocationValues != null)
				XAdESForm = 7;
			else if ((FSigAndRefsTimestamps != null && FSigAndRefsTimestamps.Count > 0)
				|| (FRefsOnlyTimestamps != null && FRefsOnlyTimestamps.Count > 0))
				XAdESForm = 6;
			else if (FCompleteCertificateRefs != null || FCompleteRevocationRefs != null)
				XAdESForm = 5;
			else if (FSignatureTimestamps != null && FSignatureTimestamps.Count > 0)
				XAdESForm = 4;
			else if (FVersion == 1)
				XAdESForm = 1;
			else
				XAdESForm = 3;
		}

		/// <summary>
		/// Builds a new element in the given document and records it as FXMLElement, then appends
		/// groups in a fixed order, stopping once the form's group is written; a non-null Formatter
		/// appends each child, otherwise the child's own SaveToXML result is appended.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
			
			TElXMLDOMElement Node;

			Node = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Node;

			if ((FVersion != 1 && FVersion != 2) && !string.IsNullOrEmpty(FID))
				Node["Id"] = FID;

			TElXMLDOMElement SE;

			int I;
			// Counter-signatures come first and are written for every form.
			int stop = FCounterSignatures.Count - 1;
			for (I = 0; I <= stop; I++)
			{
				if (Formatter != null)
					Formatter.AppendElement(Node, FCounterSignatures[I], Document);
				else
				{
					SE = FCounterSignatures[I].SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			// Forms 1 to 3 carry nothing beyond counter-signatures.
			if (FXAdESForm == 1 ||
				FXAdESForm == 2 ||
				FXAdESForm == 3)
				return Node;

			if (FSignatureTimestamps != null)
			{
				stop = FSignatureTimestamps.Count - 1;
				for (I = 0; I <= stop; I++)
				{
					// FName is overwritten before saving, so every entry is written under its
					// group's element name whatever name it was created or loaded with.
					FSignatureTimestamps[I].FName = "SignatureTimeStamp";
					if (Formatter != null)
						Formatter.AppendElement(Node, FSignatureTimestamps[I], Document);
					else
					{
						SE = FSignatureTimestamps[I].SaveToXML(Document);
            Node.AppendChild(SE);
					}
				}
			}

			if (XAdESForm == 4)
				return Node;

			// Containers are written only when non-null and non-empty, so merely reading a
			// property, which creates an empty container, adds no element.
			if (FCompleteCertificateRefs != null && !FCompleteCertificateRefs.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(Node, FCompleteCertificateRefs, Document);
				else
				{
					SE = FCompleteCertificateRefs.SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			if (FCompleteRevocationRefs != null && !FCompleteRevocationRefs.IsEmpty())
			{
				if (Formatter != null) 
					Formatter.AppendElement(Node, FCompleteRevocationRefs, Document);
				else
				{
					SE = FCompleteRevocationRefs.SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			// The same version gates as LoadFromXML apply, so a version 1 object never writes
			// attribute references even if one was assigned through the setter.
			if (FVersion != 1)
			{
				if (FAttributeCertificateRefs != null && !FAttributeCertificateRefs.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Node, FAttributeCertificateRefs, Document);
					else
					{
						SE = FAttributeCertificateRefs.SaveToXML(Document);
          	Node.AppendChild(SE);
					}
				}

				if (FAttributeRevocationRefs != null && !FAttributeRevocationRefs.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Node, FAttributeRevocationRefs, Document);
					else
					{
						SE = FAttributeRevocationRefs.SaveToXML(Document);
  	        Node.AppendChild(SE);
					}
				}
			}
			
			if (XAdESForm == 5)
				return Node;
			
			if (FSigAndRefsTimestamps != null)
			{
				stop = FSigAndRefsTimestamps.Count - 1;
				for (I = 0; I <= stop; I++)
				{
					FSigAndRefsTimestamps[I].FName = "SigAndRefsTimeStamp";
					if (Formatter != null)
						Formatter.AppendElement(Node, FSigAndRefsTimestamps[I], Document);
					else
					{
						SE = FSigAndRefsTimestamps[I].SaveToXML(Document);
            Node.AppendChild(SE);
					}
				}
			}

			if (FRefsOnlyTimestamps != null)
			{
				stop = FRefsOnlyTimestamps.Count - 1;
				for (I = 0; I <= stop; I++)
				{
					FRefsOnlyTimestamps[I].FName = "RefsOnlyTimeStamp";
					if (Formatter != null)
						Formatter.AppendElement(Node, FRefsOnlyTimestamps[I], Document);
					else
					{
						SE = FRefsOnlyTimestamps[I].SaveToXML(Document);
            Node.AppendChild(SE);
					}
				}
			}

			if (XAdESForm == 6)
				return Node;

			if (FCertificateValues != null && !FCertificateValues.IsEmpty())
			{
				if (Formatter != null) 
					Formatter.AppendElement(Node, FCertificateValues, Document);
				else
				{
					SE = FCertificateValues.SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			if (FRevocationValues != null && !FRevocationValues.IsEmpty())
			{
				if (Formatter != null) 
					Formatter.AppendElement(Node, FRevocationValues, Document);
				else
				{
					SE = FRevocationValues.SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			// Attribute value containers are written only for versions other than 1 and 2.
			if (FVersion != 1 && FVersion != 2)
			{
				if (FAttrAuthoritiesCertValues != null && !FAttrAuthoritiesCertValues.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Node, FAttrAuthoritiesCertValues, Document);
					else
					{
						SE = FAttrAuthoritiesCertValues.SaveToXML(Document);
  	        Node.AppendChild(SE);
					}
				}

				if (FAttributeRevocationValues != null && !FAttributeRevocationValues.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Node, FAttributeRevocationValues, Document);
					else
					{
						SE = FAttributeRevocationValues.SaveToXML(Document);
  	        Node.AppendChild(SE);
					}
				}
			}

			if (XAdESForm == 7)
				return Node;

			// Archive timestamps are reached only when the form is none of 1 to 7, such as the
			// default 8.
			if (FArchiveTimestamps != null)
			{
				stop = FArchiveTimestamps.Count - 1;
				for (I = 0; I <= stop; I++)
				{
					FArchiveTimestamps[I].FName = "ArchiveTimeStamp";
					if (Formatter != null) 
						Formatter.AppendElement(Node, FArchiveTimestamps[I], Document);
					else
					{
						SE = FArchiveTimestamps[I].SaveToXML(Document);
						Node.AppendChild(SE);
					}
				}
			}

			return Node;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static new MetaClass Instance { get { return instance; } }
			internal readonly static MetaClass instance = new MetaClass();

			public override System.Type ActualType
			{
				get { return typeof(TElXMLUnsignedSignatureProperties); }
			}

      public override Object @new(short AVersion, string AName)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion, AName);
			}

			public override Object @new(short AVersion)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion);
			}
		}

		/// <summary>
		/// Writes go through SetXAdESForm, so an invalid form for the version throws and leaves the
		/// current value unchanged.
		/// </summary>
		public short XAdESForm 
    { 
      get { return FXAdESForm; } 
      set { SetXAdESForm(value); } 
    }
		
		/// <summary>
		/// Writes go through SetID and throw for versions 1 and 2.
		/// </summary>
		public string ID 
    { 
      get { return FID; } 
      set { SetID(value); } 
    }
		
		public TElXMLCounterSignatureList CounterSignatures 
    { 
      get { return FCounterSignatures; } 
    }
		
		/// <summary>
		/// The timestamp and counter-signature lists are read-only properties; callers change their
		/// contents, not the list objects.
		/// </summary>
		public TElXMLCustomTimestampList SignatureTimestamps 
    { 
      get { return FSignatureTimestamps; } 
    }
		
    /// <summary>
    /// The getter creates the container on first read; the setter stores the given object as is,
    /// including null, and Clear later frees whatever is stored.
    /// </summary>
    public TElXMLCompleteCertificateRefs CompleteCertificateRefs 
    { 
      get { return GetCompleteCertificateRefs(); } 
      set { FCompleteCertificateRefs = value; } 
    }
		
		public TElXMLCompleteRevocationRefs CompleteRevocationRefs 
    { 
      get { return GetCompleteRevocationRefs(); } 
      set { FCompleteRevocationRefs = value; } 
    }
		
		/// <summary>
		/// Unlike the getter, the setter applies no version check.
		/// </summary>
		public TElXMLCompleteCertificateRefs AttributeCertificateRefs 
    { 
      get { return GetAttributeCertificateRefs(); }
      set { FAttributeCertificateRefs = value; }
    }
		
		public TElXMLCompleteRevocationRefs AttributeRevocationRefs 
    { 
      get { return GetAttributeRevocationRefs(); }
      set { FAttributeRevocationRefs = value; }
    }
		
		public TElXMLCustomTimestampList SigAndRefsTimestamps 
    { 
      get { return FSigAndRefsTimestamps; } 
    }
		
		public TElXMLCustomTimestampList RefsOnlyTimestamps 
    { 
      get { return FRefsOnlyTimestamps; } 
    }
		
		public TElXMLCertificateValues CertificateValues 
    { 
      get { return GetCertificateValues(); } 
      set { FCertificateValues = value; } 
    }
		
		public TElXMLRevocationValues RevocationValues 
    { 
      get { return GetRevocationValues(); }
      set { FRevocationValues = value; }
    }
		
		/// <summary>
		/// The setter stores the object for any version, but SaveToXML writes it only for versions
		/// other than 1 and 2.
		/// </summary>
		public TElXMLCertificateValues AttrAuthoritiesCertValues 
    { 
      get { return GetAttrAuthoritiesCertValues(); }
      set { FAttrAuthoritiesCertValues = value; }
    }
		
		public TElXMLRevocationValues AttributeRevocationValues 
    { 
      get { return GetAttributeRevocationValues(); }
      set { FAttributeRevocationValues = value; }
    }
		
		public TElXMLCustomTimestampList ArchiveTimestamps 
    { 
      get { return FArchiveTimestamps; }
    }
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLSignedProperties : TElXMLAdESElement
	{
		/// <summary>
		/// Not set by the constructor, so it stays null until Clear, LoadFromXML or the ID setter
		/// runs; IsEmpty and SaveToXML treat null like an empty string.
		/// </summary>
		protected string FID;
		protected TElXMLSignedSignatureProperties FSignedSignatureProperties;
		protected TElXMLSignedDataObjectProperties FSignedDataObjectProperties;

		/// <summary>
		/// Same FreeAndNil pass-through as in the unsigned class, so Clear can free and null a
		/// field in one assignment.
		/// </summary>
		private static T ReleaseObject<T>(T Value) where T : class
		{
			object Obj = Value;
			SBUtils.__Global.FreeAndNil(ref Obj);
			return Obj as T;
		}

		/// <summary>
		/// Created on first read with the object's version, so a fresh instance allocates its
		/// children only when they are used.
		/// </summary>
		protected TElXMLSignedDataObjectProperties GetSignedDataObjectProperties()
		{
			if (FSignedDataObjectProperties == null)
				FSignedDataObjectProperties = new TElXMLSignedDataObjectProperties(FVersion);
			return FSignedDataObjectProperties;
		}

		protected TElXMLSignedSignatureProperties GetSignedSignatureProperties()
		{
			if (FSignedSignatureProperties == null)
				FSignedSignatureProperties = new TElXMLSignedSignatureProperties(FVersion);
			return FSignedSignatureProperties;
		}

		public TElXMLSignedProperties(short AVersion) : this(AVersion, "SignedProperties")
		{
		}

		/// <summary>
		/// Leaves both children null; they are created by the getters, either during LoadFromXML or
		/// on first property read.
		/// </summary>
		public TElXMLSignedProperties(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		/// <summary>
		/// Frees both children, so the next property read builds fresh empty ones.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = "";
      FSignedSignatureProperties = ReleaseObject(FSignedSignatureProperties);
      FSignedDataObjectProperties = ReleaseObject(FSignedDataObjectProperties);
		}

		/// <summary>
		/// Null children count as empty, so an object whose children were never read is empty when
		/// it has no Id.
		/// </summary>
		public override bool IsEmpty()
		{
			return string.IsNullOrEmpty(FID)
				&& (FSignedSignatureProperties == null || FSignedSignatureProperties.IsEmpty())
				&& (FSignedDataObjectProperties == null || FSignedDataObjectProperties.IsEmpty());
		}

		/// <summary>
		/// Unlike the unsigned class, the Id attribute is read for every version.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (!(Element is TElXMLDOMElement)
				|| SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)
				|| Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;

			FID = Element["Id"];

			TElXMLDOMElement child;

			// Each child found is loaded through its property, which creates the child object on
			// demand; a missing child leaves its field null.
			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedSignatureProperties", FNamespaceURI);
			if (child != null)
				SignedSignatureProperties.LoadFromXML(child);

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedDataObjectProperties", FNamespaceURI);
			if (child != null)
				SignedDataObjectProperties.LoadFromXML(child);
		}

		/// <summary>
		/// Writes SignedSignatureProperties before SignedDataObjectProperties and skips either one
		/// when it is null or empty.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
			
			TElXMLDOMElement Node;
      TElXMLDOMElement SE;

			Node = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Node;

			if (!string.IsNullOrEmpty(FID))
				Node["Id"] = FID;

			if (FSignedSignatureProperties != null && !FSignedSignatureProperties.IsEmpty())
			{
				if (Formatter != null) 
					Formatter.AppendElement(Node, FSignedSignatureProperties, Document);
				else
				{
					SE = FSignedSignatureProperties.SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			if (FSignedDataObjectProperties != null && !FSignedDataObjectProperties.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(Node, FSignedDataObjectProperties, Document);
				else
				{
					SE = FSignedDataObjectProperties.SaveToXML(Document);
          Node.AppendChild(SE);
				}
			}

			return Node;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		/// <summary>
		/// Factory singleton for the signed properties element, used through GetMetaClass like the
		/// unsigned one.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static new MetaClass Instance { get { return instance; } }
			internal readonly static MetaClass instance = new MetaClass();

			public override System.Type ActualType
			{
				get { return typeof(TElXMLSignedProperties); }
			}

      public override Object @new(short AVersion, string AName)
			{
				return new TElXMLSignedProperties(AVersion, AName);
			}

			public override Object @new(short AVersion)
			{
				return new TElXMLSignedProperties(AVersion);
			}
		}

		/// <summary>
		/// The setter has no version check, unlike the unsigned class's ID.
		/// </summary>
		public string ID 
    { 
      get { return FID; } 
      set { FID = value; }
    }

		/// <summary>
		/// The getter creates the child on first read; the setter stores the given object directly,
		/// and Clear frees whatever is stored.
		/// </summary>
		public TElXMLSignedSignatureProperties SignedSignatureProperties 
    { 
      get { return GetSignedSignatureProperties(); }
      set { FSignedSignatureProperties = value; }
    }

		public TElXMLSignedDataObjectProperties SignedDataObjectProperties 
    { 
      get { return GetSignedDataObjectProperties(); }
      set { FSignedDataObjectProperties = value; }
    }
	}
}
