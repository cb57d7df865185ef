/*
 * Models an XAdES Include element naming data covered by a timestamp: it reads and writes the URI
 * and referencedData attributes and yields the bytes to hash. GetIncludeData tries raw URIData,
 * then a DOM node in URINode, then a signature reference in URIReference. The referencedData flag
 * decides whether a node is used as itself or through a reference's transforms. LoadFromXML clears
 * these sources instead of resolving the URI, so callers must set them through the properties.
 */
using System;
using SBXMLDefs;

namespace SBXMLAdES
{
	public class TElXMLInclude : TElXMLAdESElement
	{
		private const int ElementNodeType = 1;

		protected bool FReferencedData;
		protected string FURI;
		protected byte[] FURIData;
		protected SBXMLCore.TElXMLDOMNode FURINode;
		protected SBXMLSec.TElXMLReference FURIReference;

		public TElXMLInclude(Int16 AVersion) : this(AVersion, "Include") { }

		public TElXMLInclude(Int16 AVersion, String AName)
			: base(AVersion, AName)
		{
			FURI = "";
		}

		public override void Clear()
		{
			base.Clear();
			FReferencedData = false;
			FURI = "";
			SBUtils.__Global.SetLength(ref FURIData, 0);
			FURINode = null;
			FURIReference = null;
		}

		public override bool IsEmpty()
		{
			// Emptiness depends only on the URI; a set URIData or URINode with no URI still counts
			// as empty.
			return FURI == null || FURI.Length == 0;
		}

		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			// The local name is matched case-insensitively against FName, but the namespace must
			// match exactly.
			if (!((Element is SBXMLCore.TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)) && (Element.NamespaceURI == FNamespaceURI)))
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			// The value is trimmed and lowercased, so " TRUE " and "1" set the flag, while any
			// other value, such as "yes", clears it.
			string Value = Element["referencedData"].Trim().ToLower();
			FReferencedData = (Value == "true") || (Value == "1");

			FURI = Element["URI"];
			// Falls back to a lowercase uri attribute when URI is missing or empty.
			if (FURI == null || FURI.Length == 0)
				FURI = Element["uri"];
		}

		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			SBXMLCore.TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			Element["URI"] = FURI;

			// referencedData="false" is written only when the flag is off and the source is a
			// URIReference or a URINode that is a Reference element in the XML Signature
			// namespace; otherwise the attribute is left out.
			if (FReferencedData)
				Element["referencedData"] = "true";
			else if ((FURIReference != null) || ((FURINode != null) && (FURINode.NodeType == ElementNodeType) && (((SBXMLCore.TElXMLDOMElement)FURINode).NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") && (SBUtils.__Global.LowerCase(((SBXMLCore.TElXMLDOMElement)FURINode).LocalName) == "reference")))
				Element["referencedData"] = "false";

			return Element;
		}

		public byte[] GetIncludeData(Int16 CanonicalizationMethod)
		{
			if ((FURIData != null) && (FURIData.Length > 0))
				return FURIData;
			else if (FURINode != null)
			{
				// Without referencedData, the node itself is hashed: its outer XML is
				// canonicalized with the given method and encoded as UTF-8.
				if (!FReferencedData)
				{
					string s = FURINode.GetOuterXMLCanonical(CanonicalizationMethod);
					return SBStrUtils.__Global.StrToUTF8(s);
				}
				else
				{
					// With referencedData, the node must be an element that loads as a signature
					// reference; the data its URI points at is found by Id in the node's own
					// document and run through that reference's transform chain.
					if (FURINode.NodeType != ElementNodeType)
						throw new EElXMLAdESError("Include has a wrong context.");

					SBXMLSec.TElXMLReference Reference = new SBXMLSec.TElXMLReference();
					try
					{
						Reference.LoadFromXML((SBXMLCore.TElXMLDOMElement)FURINode);

						SBXMLCore.TElXMLDOMNode RefNode = null;
						// Any failure while extracting the Id or searching for it is swallowed,
						// which leaves RefNode null so the error below is raised instead.
						try
						{
							String ReferencedID = SBXMLSec.__Global.ExtractIdFromLocalURI(Reference.URI);
							if (ReferencedID != "")
								RefNode = SBXMLSec.__Global.FindElementById(FURINode.OwnerDocument.DocumentElement, ReferencedID);
						}
						catch
						{
						}

						if (RefNode == null)
							throw new EElXMLAdESError("Reference require context.");

						return Reference.TransformChain.TransformData(RefNode);
					}
					finally
					{
						// FreeAndNil takes an object by ref, so the reference goes through an
						// object-typed local and is copied back.
						object RefObj = Reference;
						SBUtils.__Global.FreeAndNil(ref RefObj);
						Reference = RefObj as SBXMLSec.TElXMLReference;
					}
				}
			}
			else if (FURIReference != null)
			{
				// A URIReference can only be used in referencedData mode; its URIData takes
				// precedence over its URINode.
				if (!FReferencedData)
					throw new EElXMLAdESError("Include has a wrong context.");

				if (FURIReference.URIData != null && FURIReference.URIData.Length > 0)
					return FURIReference.TransformChain.TransformData(FURIReference.URIData);
				else if (FURIReference.URINode != null)
					return FURIReference.TransformChain.TransformData(FURIReference.URINode);
				else
					throw new EElXMLAdESError("Reference require context.");
			}
			else
				throw new EElXMLAdESError("Include require context.");
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLInclude.MetaClass.instance; }
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLInclude.MetaClass Instance { get { return TElXMLInclude.MetaClass.instance; } }

			internal static readonly TElXMLInclude.MetaClass instance = new TElXMLInclude.MetaClass();

			public override Type ActualType { get { return typeof(TElXMLInclude); } }
			public override Object @new(Int16 AVersion, String AName) { return new TElXMLInclude(AVersion, AName); }
			public override Object @new(Int16 AVersion) { return new TElXMLInclude(AVersion); }
		}

		public bool ReferencedData { get { return FReferencedData; } set { FReferencedData = value; } }
		public string URI { get { return FURI; } set { FURI = value; } }
		public byte[] URIData { get { return FURIData; } set { FURIData = value; } }
		public SBXMLCore.TElXMLDOMNode URINode { get { return FURINode; } set { FURINode = value; } }
		public SBXMLSec.TElXMLReference URIReference { get { return FURIReference; } set { FURIReference = value; } }
	}
}
