/*
 * Holds the fault code, fault string, fault actor and detail text of a SOAP fault as plain
 * strings, which LoadFromXML fills from a fault element. LoadFromXML first lets the base class
 * read the element, then picks the child layout by FVersion: version 2 reads the namespaced
 * Code/Value, Reason/Text and Detail children, and any other version reads the unqualified
 * faultcode, faultstring, faultactor and detail children. A field whose element is missing keeps
 * its previous value, so a new or cleared instance reports the empty XML string for it. The
 * MetaClass singleton lets callers create faults through a class reference instead of a direct
 * constructor call.
 */
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLSOAPCore;

namespace SBXMLSOAPClient
{
	/// <summary>
	/// This class stores the data of a SOAP fault.
	/// </summary>
	public class TElXMLSOAPFault : TElXMLSOAPElement
	{
		/// <summary>
		/// Only the non-version-2 branch of LoadFromXML or the FaultActor setter changes this
		/// field; loading a version 2 fault leaves it as it was.
		/// </summary>
		protected string FFaultActor;
		protected string FFaultCode;
		protected string FFaultString;
		protected string FDetail;
		
		/// <summary>
		/// Uses "Fault" as the default element name.
		/// </summary>
		public TElXMLSOAPFault(short AVersion, string ANamespaceURI) : this(AVersion, ANamespaceURI, "Fault")
		{
		}

		/// <param name="AName">the name of this element in the resulting XML document.</param>
		public TElXMLSOAPFault(short AVersion, string ANamespaceURI, string AName) : base(AVersion, ANamespaceURI, AName)
		{
			// All four fields start as the empty XML string, so the properties return that value
			// before any load.
			FFaultActor = SBXMLDefs.__Global.EmptyXMLString;
			FFaultCode = SBXMLDefs.__Global.EmptyXMLString;
			FFaultString = SBXMLDefs.__Global.EmptyXMLString;
			FDetail = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Passes null as BeforeChild and "Fault" as the name to the full parent-element
		/// constructor.
		/// </summary>
		public TElXMLSOAPFault(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) : this(ParentElement, null, AVersion, ANamespaceURI, "Fault")
		{
		}

		/// <param name="AName">the name of this element in the resulting XML document.</param>
		public TElXMLSOAPFault(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName) : base(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName)
		{
			FFaultActor = SBXMLDefs.__Global.EmptyXMLString;
			FFaultCode = SBXMLDefs.__Global.EmptyXMLString;
			FFaultString = SBXMLDefs.__Global.EmptyXMLString;
			FDetail = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Destructor. Called internally.
		/// </summary>
		public override void Destroy()
		{
			// Releases this class's own strings first, then lets the base class do its cleanup.
			SBUtils.__Global.ReleaseString(ref FFaultActor);
			SBUtils.__Global.ReleaseString(ref FFaultCode);
			SBUtils.__Global.ReleaseString(ref FFaultString);
			SBUtils.__Global.ReleaseString(ref FDetail);
			base.Destroy();
		}

		/// <summary>
		/// Clear all data for this element.
		/// </summary>
		public override void Clear()
		{
			// Puts the four fault fields back into the same state the constructors leave them in.
			FFaultActor = SBXMLDefs.__Global.EmptyXMLString;
			FFaultCode = SBXMLDefs.__Global.EmptyXMLString;
			FFaultString = SBXMLDefs.__Global.EmptyXMLString;
			FDetail = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Load data from XML.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// The base class reads its part of the element before the fault fields are looked up.
			base.LoadFromXML(Element);
			TElXMLDOMElement tmpNode;
			TElXMLDOMElement tmpNode2;

			// Version 2 nests each value one level deeper and qualifies it with FNamespaceURI; for
			// example, the code comes from Code/Value rather than from a faultcode child.
			if (FVersion == 2)
			{
				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "Code", FNamespaceURI, "");
				if (tmpNode != null)
				{
					// If Code exists but has no Value child, FFaultCode keeps its previous value.
					tmpNode2 = SBXMLUtils.__Global.FindChildElement(tmpNode, "Value", FNamespaceURI, "");
					if (tmpNode2 != null)
						FFaultCode = SBXMLUtils.__Global.GetTextFromXMLElement(tmpNode2);
				}

				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "Reason", FNamespaceURI, "");
				if (tmpNode != null)
				{
					// Reason's Text child supplies the fault string; if it is absent, FFaultString
					// is left unchanged.
					tmpNode2 = SBXMLUtils.__Global.FindChildElement(tmpNode, "Text", FNamespaceURI, "");
					if (tmpNode2 != null)
						FFaultString = SBXMLUtils.__Global.GetTextFromXMLElement(tmpNode2);
				}

				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "Detail", FNamespaceURI, "");
				if (tmpNode != null)
				{
					// The whole text of the Detail element, its child elements' text included, is
					// taken as one string, not its child structure.
					FDetail = tmpNode.TextContent;
				}
			}
			else
			{
				// Other versions look up lowercase child names with an empty namespace.
				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "faultcode", "", "");
				if (tmpNode != null)
					FFaultCode = SBXMLUtils.__Global.GetTextFromXMLElement(tmpNode);
					
				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "faultstring", "", "");
				if (tmpNode != null)
					FFaultString = SBXMLUtils.__Global.GetTextFromXMLElement(tmpNode);

				// faultactor is read only in this branch.
				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "faultactor", "", "");
				if (tmpNode != null)
					FFaultActor = SBXMLUtils.__Global.GetTextFromXMLElement(tmpNode);

				// Unlike the version 2 branch, detail is read here through GetTextFromXMLElement
				// rather than TextContent.
				tmpNode = SBXMLUtils.__Global.FindChildElement(Element, "detail", "", "");
				if (tmpNode != null)
					FDetail = SBXMLUtils.__Global.GetTextFromXMLElement(tmpNode);
			}
		}

		/// <summary>
		/// Not supported; always throws.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			throw new EElXMLSOAPError(0xB2005, "This operation is not supported");
		}

		/// <summary>
		/// The setters store the given value directly, without checks; a later LoadFromXML
		/// overwrites only the fields whose elements it finds.
		/// </summary>
		public string FaultActor
		{
			get
			{
				return FFaultActor;
			}
			
			set
			{
				FFaultActor = value;
			}
		}
		
		public string FaultCode
		{
			get
			{
				return FFaultCode;
			}
			
			set
			{
				FFaultCode = value;
			}
		}
		
		public string FaultString
		{
			get
			{
				return FFaultString;
			}
			
			set
			{
				FFaultString = value;
			}
		}
		
		public string Detail
		{
			get
			{
				return FDetail;
			}
			
			set
			{
				FDetail = value;
			}
		}

		public override TElXMLSOAPElement.MetaClass GetMetaClass()
		{
			// Every instance returns the one shared MetaClass object built by the static
			// constructor.
			return MetaClass.fInstance;
		}

		public class MetaClass : TElXMLSOAPElement.MetaClass
		{
			internal static readonly MetaClass fInstance;

			public MetaClass() : base()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSOAPFault);
				}
			}
			
			/// <summary>
			/// Runs once before the class is first used, so fInstance and Instance are set whenever
			/// they are read.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			/// <summary>
			/// This overload and the one that takes only a parent element are additions, not
			/// overrides, so they can be reached only through a TElXMLSOAPFault.MetaClass
			/// reference.
			/// </summary>
			public object @new(short AVersion, string ANamespaceURI)
			{
				return new TElXMLSOAPFault(AVersion, ANamespaceURI);
			}

			public override object @new(short AVersion, string ANamespaceURI, string AName)
			{
				return new TElXMLSOAPFault(AVersion, ANamespaceURI, AName);
			}

			public object @new(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI)
			{
				return new TElXMLSOAPFault(ParentElement, AVersion, ANamespaceURI);
			}

			public override object @new(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName)
			{
				return new TElXMLSOAPFault(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName);
			}
		}
	}
}
