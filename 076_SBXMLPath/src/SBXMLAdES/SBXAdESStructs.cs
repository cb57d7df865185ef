/*
 * Models XAdES revocation values, signed data object properties and unsigned data object
 * properties as objects that load from and save to an XML DOM tree. Each class has a nested
 * MetaClass singleton that reports the concrete type and builds new instances from a version and
 * an element name, and GetMetaClass returns that singleton. LoadFromXML first clears the object,
 * then checks the element's local name (ignoring case) and its namespace against the object's own.
 * It then walks the child elements and hands each recognised one to a new child object's
 * LoadFromXML. SaveToXML creates an element in FNamespaceURI and either appends the children
 * directly or routes them through an optional TElXMLCustomFormatter.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBPKCS10;
using SBCMS;
using SBConstants;
using SBAttrCert;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLAdES
{
	/// <summary>
	/// Encapsulated PKI data element whose default element name is EncapsulatedCRLValue; it adds no
	/// fields, only its own type, default name and metaclass.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLEncapsulatedCRLValue : TElXMLEncapsulatedPKIData
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
		{
			internal static readonly TElXMLEncapsulatedCRLValue.MetaClass instance;

			public static TElXMLEncapsulatedCRLValue.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLEncapsulatedCRLValue);
				}
			}

			/// <summary>
			/// Returns object, so callers must cast the result; the one-argument overload below
			/// falls back to the class's default element name.
			/// </summary>
			public override object @new(short AVersion, string AName)
			{
				return new TElXMLEncapsulatedCRLValue(AVersion, AName);
			}

			public override object @new(short AVersion)
			{
				return new TElXMLEncapsulatedCRLValue(AVersion);
			}

			static MetaClass()
			{
				instance = new TElXMLEncapsulatedCRLValue.MetaClass();
			}

			protected internal MetaClass()
			{
			}
		}

		public TElXMLEncapsulatedCRLValue(short AVersion) : base(AVersion, "EncapsulatedCRLValue")
		{
		}

		public TElXMLEncapsulatedCRLValue(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		/// <summary>
		/// Overrides the base result, so code that holds this element through a base reference
		/// still gets this class's metaclass and, through it, this class's ActualType.
		/// </summary>
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
		    return TElXMLEncapsulatedCRLValue.MetaClass.instance;
		}
	}
	
	/// <summary>
	/// OCSP counterpart of TElXMLEncapsulatedCRLValue, with the same shape and the default element
	/// name EncapsulatedOCSPValue.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLEncapsulatedOCSPValue : TElXMLEncapsulatedPKIData
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
		{
			internal static readonly TElXMLEncapsulatedOCSPValue.MetaClass instance;

			public static TElXMLEncapsulatedOCSPValue.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLEncapsulatedOCSPValue);
				}
			}

			public override object @new(short AVersion, string AName)
			{
				return new TElXMLEncapsulatedOCSPValue(AVersion, AName);
			}

			public override object @new(short AVersion)
			{
				return new TElXMLEncapsulatedOCSPValue(AVersion);
			}

			static MetaClass()
			{
				instance = new TElXMLEncapsulatedOCSPValue.MetaClass();
			}

			protected internal MetaClass()
			{
			}
		}

		public TElXMLEncapsulatedOCSPValue(short AVersion) : base(AVersion, "EncapsulatedOCSPValue")
		{
		}

		public TElXMLEncapsulatedOCSPValue(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLEncapsulatedOCSPValue.MetaClass.instance;
		}
	}
	
	/// <summary>
	/// Holds a signature's revocation data: an optional Id, CRL and OCSP entries as encapsulated
	/// PKI data, and any other values as untyped elements. On save, each non-empty list is wrapped
	/// in its own container element (CRLValues, OCSPValues, OtherValues); on load, the containers
	/// are found by name and their children sorted back into the lists.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLRevocationValues : TElXMLAdESElement
	{
		/// <summary>
		/// Written as the Id attribute only when non-empty; IsEmpty and SaveToXML treat null and
		/// the empty string alike.
		/// </summary>
		protected string FID;
		/// <summary>
		/// After a load this holds both generic CRLValue items and TElXMLEncapsulatedCRLValue
		/// items, since both are TElXMLEncapsulatedPKIData.
		/// </summary>
		protected TElXMLEncapsulatedPKIDataList FCRLValues;
		protected TElXMLEncapsulatedPKIDataList FOCSPValues;
		protected TElXMLAnyTypeList FOtherValues;

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLRevocationValues.MetaClass instance;

			public static TElXMLRevocationValues.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLRevocationValues);
				}
			}

			public override object @new(short AVersion, string AName)
			{
				return new TElXMLRevocationValues(AVersion, AName);
			}

			public override object @new(short AVersion)
			{
				return new TElXMLRevocationValues(AVersion);
			}

			static MetaClass()
			{
				instance = new TElXMLRevocationValues.MetaClass();
			}

			protected internal MetaClass()
			{
			}
		}

		public TElXMLRevocationValues(short AVersion) : this(AVersion, "RevocationValues")
		{
		}

		/// <summary>
		/// All three lists are created here and never replaced, so the other members use them
		/// without null checks, and the read-only properties expose these same instances for
		/// callers to fill.
		/// </summary>
		public TElXMLRevocationValues(short AVersion, string AName) : base(AVersion, AName)
		{
			FCRLValues = new TElXMLEncapsulatedPKIDataList();
			FOCSPValues = new TElXMLEncapsulatedPKIDataList();
			FOtherValues = new TElXMLAnyTypeList();
		}

		/// <summary>
		/// Empties the lists in place rather than recreating them, so references obtained earlier
		/// through CRLValues, OCSPValues or OtherValues stay valid.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FCRLValues.Clear();
			FOCSPValues.Clear();
			FOtherValues.Clear();
		}

		/// <summary>
		/// True only when there is no Id and every list has zero items; for example, an object with
		/// just ID set to "r1" is not empty and saves as an element carrying only that attribute.
		/// </summary>
		public override bool IsEmpty()
		{
			return (FID == null || FID.Length == 0) && FCRLValues.Count == 0 && 
				FOCSPValues.Count == 0 && FOtherValues.Count == 0;
		}

		/// <summary>
		/// Loads the element from an XML DOM element.
		/// </summary>
		/// <param name="Element">The XML element to load element data from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing comes before the argument checks, so even a null or mismatched element
			// leaves this object empty before the exception is thrown.
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			// The local name is compared with FName after lowercasing both, while the namespace
			// URI must equal FNamespaceURI exactly.
			if (Element is TElXMLDOMElement && SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || 
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			// Keeps a reference to the source element; SaveToXML later replaces it with the
			// element it creates.
			FXMLElement = Element;
			FID = Element["Id"];
			// A missing CRLValues container is not an error: the block is skipped and FCRLValues
			// stays empty.
			TElXMLDOMElement Values = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLValues", FNamespaceURI);
			TElXMLDOMNode tmpNode;
			if (Values != null)
			{
				tmpNode = Values.FirstChild;
				while (tmpNode != null)
				{
					// NodeType 1 is the DOM element node type, so text, comments and whitespace
					// between children are passed over.
					if (tmpNode.NodeType == 1 && SBUtils.__Global.LowerCase(tmpNode.LocalName) == 
						SBUtils.__Global.LowerCase("CRLValue"))
					{
						TElXMLEncapsulatedPKIData newData = null;
						// A plain CRLValue element loads into the base encapsulated type under
						// that name, while EncapsulatedCRLValue below gets the dedicated subclass;
						// both land in the same list.
						newData = new TElXMLEncapsulatedPKIData(FVersion, "CRLValue");
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FCRLValues.Add(newData);
						}
						catch
						{
							// When a child fails to load, that child is released and the exception
							// rethrown; items already added to the lists stay there, because Clear
							// ran only at the start.
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					else if (tmpNode.NodeType == 1 && SBUtils.__Global.LowerCase(tmpNode.LocalName) == 
						SBUtils.__Global.LowerCase("EncapsulatedCRLValue"))
					{
						TElXMLEncapsulatedPKIData newData = null;
						newData = new TElXMLEncapsulatedCRLValue(FVersion);
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FCRLValues.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					// Element children with any other name are skipped without error, whereas
					// TElXMLSignedDataObjectProperties throws on them.
					tmpNode = tmpNode.NextSibling;
				}
			}
			// OCSP values follow the CRL rules: OCSPValue loads as the base type,
			// EncapsulatedOCSPValue as the subclass, and other children are ignored.
			Values = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPValues", FNamespaceURI);
			if (Values != null)
			{
				tmpNode = Values.FirstChild;
				while (tmpNode != null)
				{
					if (tmpNode.NodeType == 1 && SBUtils.__Global.LowerCase(tmpNode.LocalName) == 
						SBUtils.__Global.LowerCase("OCSPValue"))
					{
						TElXMLEncapsulatedPKIData newData = null;
						newData = new TElXMLEncapsulatedPKIData(FVersion, "OCSPValue");
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FOCSPValues.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					else if (tmpNode.NodeType == 1 && SBUtils.__Global.LowerCase(tmpNode.LocalName) == 
						SBUtils.__Global.LowerCase("EncapsulatedOCSPValue"))
					{
						TElXMLEncapsulatedPKIData newData = null;
						newData = new TElXMLEncapsulatedOCSPValue(FVersion);
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FOCSPValues.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					tmpNode = tmpNode.NextSibling;
				}
			}
			// Only OtherValue children are read here, and each becomes a TElXMLAnyType.
			Values = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherValues", FNamespaceURI);
			if (Values != null)
			{
				tmpNode = Values.FirstChild;
				while (tmpNode != null)
				{
					if (tmpNode.NodeType == 1 && SBUtils.__Global.LowerCase(tmpNode.LocalName) == SBUtils.__Global.LowerCase("OtherValue"))
					{
						TElXMLAnyType newData = null;
						newData = new TElXMLAnyType(FVersion, "OtherValue");
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FOtherValues.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					tmpNode = tmpNode.NextSibling;
				}
			}
		}

		/// <summary>
		/// Saves the element to an XML DOM element.
		/// </summary>
		/// <param name="Document">XML DOM document object.</param>
		/// <param name="Formatter">Optional XML custom formatter used to append child elements.</param>
		/// <returns>The XML DOM element.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
			TElXMLDOMElement Values, Element;
			int I;
			// The element is created with this object's own name and namespace, and becomes
			// FXMLElement before any children are added.
			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			if (FID != null && FID.Length > 0)
				Result["Id"] = FID;
			// An empty list produces no container at all; loading the saved output then finds no
			// container and leaves that list empty again.
			if (FCRLValues.Count > 0)
			{
				Values = Document.CreateElementNS(FNamespaceURI, "CRLValues");
				// With a formatter, Result is pushed before the children go into Values and popped
				// before Values itself is appended to Result, so each Push is paired with a Pop
				// around the loop.
				if (Formatter != null)
					Formatter.Push(Result);
				for (I = 0; I < FCRLValues.Count; I++)
				{
					// Every item's name is overwritten before saving, so an entry loaded from a
					// CRLValue element is written back as EncapsulatedCRLValue, and the item keeps
					// the new name after the call.
					FCRLValues[I].FName = "EncapsulatedCRLValue";
					if (Formatter != null)
					{
						Formatter.AppendElement(Values, FCRLValues[I], Document);
					}
					else 
					{
						Element = FCRLValues[I].SaveToXML(Document);
						Values.AppendChild(Element);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, Values);
				}
				else 
					Result.AppendChild(Values);
			}
			if (FOCSPValues.Count > 0)
			{
				Values = Document.CreateElementNS(FNamespaceURI, "OCSPValues");
				if (Formatter != null)
					Formatter.Push(Result);
				for (I = 0; I < FOCSPValues.Count; I++)
				{
					// Same renaming as for CRL items: entries loaded as OCSPValue are saved as
					// EncapsulatedOCSPValue.
					FOCSPValues[I].FName = "EncapsulatedOCSPValue";
					if (Formatter != null)
					{
						Formatter.AppendElement(Values, FOCSPValues[I], Document);
					}
					else 
					{
						Element = FOCSPValues[I].SaveToXML(Document);
						Values.AppendChild(Element);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, Values);
				}
				else 
					Result.AppendChild(Values);
			}
			if (FOtherValues.Count > 0)
			{
				Values = Document.CreateElementNS(FNamespaceURI, "OtherValues");
				if (Formatter != null)
					Formatter.Push(Result);
				for (I = 0; I < FOtherValues.Count; I++)
				{
					// Other values are forced to the name OtherValue, whatever name they were
					// created with.
					FOtherValues[I].FName = "OtherValue";
					if (Formatter != null)
					{
						Formatter.AppendElement(Values, FOtherValues[I], Document);
					}
					else 
					{
						Element = FOtherValues[I].SaveToXML(Document);
						Values.AppendChild(Element);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, Values);
				}
				else 
					Result.AppendChild(Values);
			}
			// Children always appear in the same order: CRLValues, then OCSPValues, then
			// OtherValues, each only when non-empty.
			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLRevocationValues.MetaClass.instance;
		}

		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}

		public TElXMLEncapsulatedPKIDataList CRLValues
		{
			get { return FCRLValues; }
		}

		public TElXMLEncapsulatedPKIDataList OCSPValues
		{
			get { return FOCSPValues; }
		}

		public TElXMLAnyTypeList OtherValues
		{
			get { return FOtherValues; }
		}
	}
	
	/// <summary>
	/// Signed properties of the signed data objects: commitment type indications, data object
	/// formats and two kinds of data object timestamps, all written as direct children with no
	/// wrapper elements.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLSignedDataObjectProperties : TElXMLAdESElement
	{
		protected TElXMLCommitmentTypeIndicationList FCommitmentTypeIndications;
		protected TElXMLDataObjectFormatList FDataObjectFormats;
		/// <summary>
		/// Both timestamp lists stay null unless the constructor recognises the version, which is
		/// why every use below checks for null.
		/// </summary>
		protected TElXMLCustomTimestampList FAllDataObjectsTimestamps;
		protected TElXMLCustomTimestampList FIndividualDataObjectsTimestamps;

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLSignedDataObjectProperties.MetaClass instance;

			public static TElXMLSignedDataObjectProperties.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSignedDataObjectProperties);
				}
			}

			public override object @new(short AVersion, string AName)
			{
				return new TElXMLSignedDataObjectProperties(AVersion, AName);
			}

			public override object @new(short AVersion)
			{
				return new TElXMLSignedDataObjectProperties(AVersion);
			}

			static MetaClass()
			{
				instance = new TElXMLSignedDataObjectProperties.MetaClass();
			}

			protected internal MetaClass()
			{
			}
		}

		public TElXMLSignedDataObjectProperties(short AVersion) : this(AVersion, "SignedDataObjectProperties")
		{
		}

		public TElXMLSignedDataObjectProperties(short AVersion, string AName) : base(AVersion, AName)
		{
			FCommitmentTypeIndications = new TElXMLCommitmentTypeIndicationList();
			FDataObjectFormats = new TElXMLDataObjectFormatList();
			// The version picks the timestamp list class: 1 gives TElXMLTimestampList, 2 gives
			// TElXMLTimestampList_v1_2_2 and 3 gives TElXMLGenericTimestampList. Any other value,
			// for example 4, leaves both lists null, and the two timestamp properties then return
			// null.
			switch (AVersion)
			{
				case 1:
				{
					FAllDataObjectsTimestamps = new TElXMLTimestampList();
					FIndividualDataObjectsTimestamps = new TElXMLTimestampList();
					break;
				}
				case 2:
				{
					FAllDataObjectsTimestamps = new TElXMLTimestampList_v1_2_2();
					FIndividualDataObjectsTimestamps = new TElXMLTimestampList_v1_2_2();
					break;
				}
				case 3:
				{
					FAllDataObjectsTimestamps = new TElXMLGenericTimestampList();
					FIndividualDataObjectsTimestamps = new TElXMLGenericTimestampList();
					break;
				}
			}
		}

		public override void Clear()
		{
			base.Clear();
			FCommitmentTypeIndications.Clear();
			FDataObjectFormats.Clear();
			if (FAllDataObjectsTimestamps != null)
				FAllDataObjectsTimestamps.Clear();
			if (FIndividualDataObjectsTimestamps != null)
				FIndividualDataObjectsTimestamps.Clear();
		}

		public override bool IsEmpty()
		{
			// A null timestamp list counts as empty, so an object built with an unrecognised
			// version is empty whenever it has no formats and no indications.
			return FCommitmentTypeIndications.Count == 0 && FDataObjectFormats.Count == 0 &&
				(FAllDataObjectsTimestamps != null ? FAllDataObjectsTimestamps.Count == 0 : true) &&
				(FIndividualDataObjectsTimestamps != null ? FIndividualDataObjectsTimestamps.Count == 0 : true);
		}

		/// <summary>
		/// Loads the element from an XML DOM element.
		/// </summary>
		/// <param name="Element">The XML element to load element data from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (Element is TElXMLDOMElement && SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || 
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;
			TElXMLDOMNode tmpNode;
			tmpNode = Element.FirstChild;
			string tmpLocalName;
			while (tmpNode != null)
			{
				// Non-element nodes are skipped. Each element child's local name is lowercased and
				// must match one of the four names below, otherwise loading stops with an
				// exception and the items read so far stay in the lists.
				if (tmpNode.NodeType == 1)
				{
					tmpLocalName = SBUtils.__Global.LowerCase(tmpNode.LocalName);
					if (tmpLocalName == "commitmenttypeindication")
					{
						TElXMLCommitmentTypeIndication newData = null;
						newData = new TElXMLCommitmentTypeIndication(FVersion);
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FCommitmentTypeIndications.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					else if (tmpLocalName == "dataobjectformat")
					{
						TElXMLDataObjectFormat newData = null;
						newData = new TElXMLDataObjectFormat(FVersion);
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FDataObjectFormats.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					else if (tmpLocalName == "alldataobjectstimestamp")
						__Global.LoadTimestamp(FAllDataObjectsTimestamps, tmpNode as TElXMLDOMElement, FVersion, "AllDataObjectsTimeStamp");
					else if (tmpLocalName == "individualdataobjectstimestamp")
						__Global.LoadTimestamp(FIndividualDataObjectsTimestamps, tmpNode as TElXMLDOMElement, FVersion, "IndividualDataObjectsTimeStamp");
					else
						throw new EElXMLAdESError("Invalid XML element.");
				}
				tmpNode = tmpNode.NextSibling;
			}
		}

		/// <summary>
		/// Saves the element to an XML DOM element.
		/// </summary>
		/// <param name="Document">XML DOM document object.</param>
		/// <param name="Formatter">Optional XML custom formatter used to append child elements.</param>
		/// <returns>The XML DOM element.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
			TElXMLDOMElement clementElement;
			int I;
			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			// The save order is fixed whatever order was read: data object formats, then
			// commitment type indications, then all-data timestamps, then individual timestamps.
			// Unlike TElXMLRevocationValues, this method does no formatter Push or Pop.
			for (I = 0; I < FDataObjectFormats.Count; I++)
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, FDataObjectFormats[I], Document);
				else 
				{
					clementElement = FDataObjectFormats[I].SaveToXML(Document);
					Result.AppendChild(clementElement);
				}
			}
			for (I = 0; I < FCommitmentTypeIndications.Count; I++)
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, FCommitmentTypeIndications[I], Document);
				else 
				{
					clementElement = FCommitmentTypeIndications[I].SaveToXML(Document);
					Result.AppendChild(clementElement);
				}
			}
			if (FAllDataObjectsTimestamps != null)
			{
				for (I = 0; I < FAllDataObjectsTimestamps.Count; I++)
				{
					// Each timestamp is renamed first, so it is written as AllDataObjectsTimeStamp
					// whatever name it carried before.
					FAllDataObjectsTimestamps[I].FName = "AllDataObjectsTimeStamp";
					if (Formatter != null)
						Formatter.AppendElement(Result, FAllDataObjectsTimestamps[I], Document);
					else 
					{
						clementElement = FAllDataObjectsTimestamps[I].SaveToXML(Document);
						Result.AppendChild(clementElement);
					}
				}
			}
			if (FIndividualDataObjectsTimestamps != null)
			{
				for (I = 0; I < FIndividualDataObjectsTimestamps.Count; I++)
				{
					FIndividualDataObjectsTimestamps[I].FName = "IndividualDataObjectsTimeStamp";
					if (Formatter != null)
						Formatter.AppendElement(Result, FIndividualDataObjectsTimestamps[I], Document);
					else 
					{
						clementElement = FIndividualDataObjectsTimestamps[I].SaveToXML(Document);
						Result.AppendChild(clementElement);
					}
				}
			}
			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
		    return TElXMLSignedDataObjectProperties.MetaClass.instance;
		}

		public TElXMLDataObjectFormatList DataObjectFormats
		{
			get { return FDataObjectFormats; }
		}

		public TElXMLCommitmentTypeIndicationList CommitmentTypeIndications
		{
			get { return FCommitmentTypeIndications; }
		}

		public TElXMLCustomTimestampList AllDataObjectsTimestamps
		{
			get { return FAllDataObjectsTimestamps; }
		}

		public TElXMLCustomTimestampList IndividualDataObjectsTimestamps
		{
			get { return FIndividualDataObjectsTimestamps; }
		}
	}
	
	/// <summary>
	/// Unsigned data object property held as an untyped element; it differs from TElXMLAnyType only
	/// in its default name, UnsignedDataObjectProperty, and its own metaclass.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLUnsignedDataObjectProperty : TElXMLAnyType
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElXMLAnyType.MetaClass
		{
			internal static readonly TElXMLUnsignedDataObjectProperty.MetaClass instance;

			public static TElXMLUnsignedDataObjectProperty.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLUnsignedDataObjectProperty);
				}
			}

			public override object @new(short AVersion, string AName)
			{
				return new TElXMLUnsignedDataObjectProperty(AVersion, AName);
			}

			public override object @new(short AVersion)
			{
				return new TElXMLUnsignedDataObjectProperty(AVersion);
			}

			static MetaClass()
			{
				instance = new TElXMLUnsignedDataObjectProperty.MetaClass();
			}

			protected internal MetaClass()
			{
			}
		}

		public TElXMLUnsignedDataObjectProperty(short AVersion) : base(AVersion, "UnsignedDataObjectProperty")
		{
		}

		public TElXMLUnsignedDataObjectProperty(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLUnsignedDataObjectProperty.MetaClass.instance;
		}
	}
}
