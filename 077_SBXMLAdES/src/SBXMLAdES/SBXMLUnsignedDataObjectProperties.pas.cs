/*
 * Models a signed data object properties element that holds commitment type indications, data
 * object formats, an Id and two lists of timestamps, and a related unsigned data object property
 * element. The constructor picks the concrete timestamp list class from the version number.
 * LoadFromXML wipes the current state, checks the element's name and namespace, then sends each
 * child element to a matching list by its lower-cased local name. SaveToXML rebuilds the element
 * and writes its children in a fixed order, either through a formatter or by appending them
 * directly. A nested MetaClass singleton for each class reports the class type and forwards
 * creation calls to its constructors.
 */
using System;

namespace SBXMLAdES
{
    public class TElXMLSignedDataObjectProperties : TElXMLAdESElement
    {
        protected TElXMLCommitmentTypeIndicationList FCommitmentTypeIndications;
        protected TElXMLDataObjectFormatList FDataObjectFormats;
        /// <summary>
        /// Both timestamp lists stay null when the version is not 1 to 4, which is why Clear,
        /// IsEmpty and SaveToXML test them for null.
        /// </summary>
        protected TElXMLCustomTimestampList FAllDataObjectsTimestamps;
        protected TElXMLCustomTimestampList FIndividualDataObjectsTimestamps;
        /// <summary>
        /// Element Id. It is set to the empty XML string on construction and by Clear, and is left
        /// empty on load when the version is 1.
        /// </summary>
        protected string FID;
        /// <summary>
        /// Assigns the value as given, with no check. Null or empty counts as no Id in IsEmpty and
        /// SaveToXML.
        /// </summary>
        protected void SetID(string Value)
        {
            FID = Value;
        }

        /// <summary>
        /// Creates an instance of the TElXMLSignedDataObjectProperties class instance.
        /// </summary>
        /// <param name="AVersion">XAdES format version.</param>
        public TElXMLSignedDataObjectProperties(short AVersion) : this(AVersion, "SignedDataObjectProperties", false) { }

        /// <summary>
        /// Creates an instance of the TElXMLSignedDataObjectProperties class instance.
        /// </summary>
        /// <param name="AVersion">XAdES format version.</param>
        /// <param name="AName">Element name.</param>
        public TElXMLSignedDataObjectProperties(short AVersion, string AName) : this(AVersion, AName, false) { }

        /// <summary>
        /// Creates an instance of the TElXMLSignedDataObjectProperties class instance.
        /// </summary>
        /// <param name="AVersion">XAdES format version.</param>
        /// <param name="SupportedV141">
        /// If true, the element can be used with XAdES v1.4.1 or later.
        /// </param>
        public TElXMLSignedDataObjectProperties(short AVersion, string AName, bool SupportedV141) :
            base(AVersion, AName, SupportedV141)
        {
            FCommitmentTypeIndications = new TElXMLCommitmentTypeIndicationList();
            FDataObjectFormats = new TElXMLDataObjectFormatList();

            // Version 1 gets TElXMLTimestampList, version 2 gets TElXMLTimestampList_v1_2_2, and
            // versions 3 and 4 share TElXMLGenericTimestampList. Any other version matches no case
            // and leaves both lists null.
            switch (AVersion)
            {
                case 1:
                    FAllDataObjectsTimestamps = new TElXMLTimestampList();
                    FIndividualDataObjectsTimestamps = new TElXMLTimestampList();
                    break;
                case 2:
                    FAllDataObjectsTimestamps = new TElXMLTimestampList_v1_2_2();
                    FIndividualDataObjectsTimestamps = new TElXMLTimestampList_v1_2_2();
                    break;
                case 3:
                case 4:
                    FAllDataObjectsTimestamps = new TElXMLGenericTimestampList();
                    FIndividualDataObjectsTimestamps = new TElXMLGenericTimestampList();
                    break;
            }

            FID = SBXMLDefs.__Global.EmptyXMLString;
        }

        /// <summary>
        /// Passes each owned list through FreeAndNil by reference and writes the returned reference
        /// back to its field, then releases the Id string before running the base teardown.
        /// </summary>
        public override void Destroy()
        {
            object tmpRef = FCommitmentTypeIndications;
            SBUtils.__Global.FreeAndNil(ref tmpRef);
            FCommitmentTypeIndications = (TElXMLCommitmentTypeIndicationList)tmpRef;
            tmpRef = FDataObjectFormats;
            SBUtils.__Global.FreeAndNil(ref tmpRef);
            FDataObjectFormats = (TElXMLDataObjectFormatList)tmpRef;
            tmpRef = FAllDataObjectsTimestamps;
            SBUtils.__Global.FreeAndNil(ref tmpRef);
            FAllDataObjectsTimestamps = (TElXMLCustomTimestampList)tmpRef;
            tmpRef = FIndividualDataObjectsTimestamps;
            SBUtils.__Global.FreeAndNil(ref tmpRef);
            FIndividualDataObjectsTimestamps = (TElXMLCustomTimestampList)tmpRef;
            SBUtils.__Global.ReleaseString(ref FID);

            base.Destroy();
        }


        /// <summary>
        /// The base state is reset first, then the Id and all four lists. The commitment and format
        /// lists are cleared without a null check because the constructor always creates them.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            FID = SBXMLDefs.__Global.EmptyXMLString;
            FCommitmentTypeIndications.Clear();
            FDataObjectFormats.Clear();

            if (FAllDataObjectsTimestamps != null)
                FAllDataObjectsTimestamps.Clear();

            if (FIndividualDataObjectsTimestamps != null)
                FIndividualDataObjectsTimestamps.Clear();
        }

        /// <summary>
        /// Reports true only when both required lists are empty and the Id is null or empty. A
        /// timestamp list that was never created, because the version fell outside 1 to 4, counts
        /// as empty.
        /// </summary>
        public override bool IsEmpty()
        {
            return FCommitmentTypeIndications.Count == 0 && String.IsNullOrEmpty(FID) &&
                   FDataObjectFormats.Count == 0 &&
                   (FAllDataObjectsTimestamps != null ? FAllDataObjectsTimestamps.Count == 0 : true) &&
                   (FIndividualDataObjectsTimestamps != null ? FIndividualDataObjectsTimestamps.Count == 0 : true);
        }

        /// <summary>
        /// This procedure loads the element from XML.
        /// </summary>
        /// <param name="Element">XML element.</param>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            SBXMLCore.TElXMLDOMNode Node;
            TElXMLCommitmentTypeIndication CommitmentTypeIndication;
            TElXMLDataObjectFormat DataObjectFormat;
            string Name = null;

            // Clear runs before the null and name checks, so a call that then throws still leaves
            // this object empty.
            Clear();

            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError(725003, "No XML element available.");

            // The local name is compared case-insensitively against FName, but the namespace URI
            // must match exactly. For example, "signeddataobjectproperties" is accepted for the
            // default name only when its namespace equals FNamespaceURI.
            if ((Element is SBXMLCore.TElXMLDOMElement ? SBStrUtils.__Global.StringToLowerInvariant(((SBXMLCore.TElXMLDOMNode)Element).LocalName) : "") != SBStrUtils.__Global.StringToLowerInvariant(FName) ||
                ((SBXMLCore.TElXMLDOMNode)Element).NamespaceURI != FNamespaceURI)
                throw new SBXMLDefs.EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;

            // Under version 1 any Id attribute on the element is ignored, so FID stays empty after
            // the load.
            if (FVersion == 1)
                FID = "";
            else
                FID = Element.get_AttribStrings("Id");

			try
            {
			Node = ((SBXMLCore.TElXMLDOMNode)Element).FirstChild;
			while (Node != null)
			{
                // Only nodes of DOM type 1, which are elements, are dispatched. Text, whitespace
                // and comment children are skipped without error.
                if (Node.NodeType == 1)
                {
					Name = SBStrUtils.__Global.StringToLowerInvariant(Node.LocalName);
					if (Name == "commitmenttypeindication")
					{
						CommitmentTypeIndication = new TElXMLCommitmentTypeIndication(FVersion);
						// On a failed child load, the newly built item is freed and the exception
						// is rethrown. Items already added from earlier siblings stay in their
						// lists, so a failure leaves a partial load behind.
						try
						{
							CommitmentTypeIndication.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FCommitmentTypeIndications.Add(CommitmentTypeIndication);
						}
						catch
						{
                            object tmpRef = CommitmentTypeIndication;
                            SBUtils.__Global.FreeAndNil(ref tmpRef);
                            CommitmentTypeIndication = (SBXMLAdES.TElXMLCommitmentTypeIndication)tmpRef;
							throw;
						}
					}
					else
						if (Name == "dataobjectformat")
						{
							DataObjectFormat = new TElXMLDataObjectFormat(FVersion);
							try
							{
								DataObjectFormat.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
								FDataObjectFormats.Add(DataObjectFormat);
							}
							catch
							{
                                object tmpRef = DataObjectFormat;
                                SBUtils.__Global.FreeAndNil(ref tmpRef);
                                DataObjectFormat = (SBXMLAdES.TElXMLDataObjectFormat)tmpRef;
								throw;
							}
						}
						else
							if (Name == "alldataobjectstimestamp")
								__Global.LoadTimestamp(FAllDataObjectsTimestamps, Node as SBXMLCore.TElXMLDOMElement, FVersion, "AllDataObjectsTimeStamp");
							else
								if (Name == "individualdataobjectstimestamp")
									__Global.LoadTimestamp(FIndividualDataObjectsTimestamps, Node as SBXMLCore.TElXMLDOMElement, FVersion, "IndividualDataObjectsTimeStamp");
								else
									throw new SBXMLDefs.EElXMLAdESError(725009, "Invalid XML element.");
				}

				// Children are accepted in any order and may repeat. Each one appends to its list,
				// and an element with an unknown name ends the load with error 725009.
				Node = Node.NextSibling;
			}
            }
            finally
            {
                // Runs whether the loop finishes or throws, releasing the lower-cased name held
                // from the last element visited.
                SBUtils.__Global.ReleaseString(ref Name);
            }
        }

        /// <summary>
        /// This function saves the element to XML.
        /// </summary>
        /// <param name="Document">XML document.</param>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document,
            SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            SBXMLCore.TElXMLDOMElement tmpSaveToXML;
            int i = 0;
            int stop = 0;
            // A null document is rejected before anything changes. After this check, FXMLElement
            // is set to the newly created element.
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError(725002, "No XML document available.");
            SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Result;
            // The Id attribute is written only when it is non-empty. Under version 1 it can still
            // be written if the ID property was set, even though loading ignores it.
            if (!(FID == null || FID.Length == 0))
                Result.set_AttribStrings("Id", FID);
			// With an empty list, stop is -1 and the loop body never runs. For Count = 3, i runs
			// 0, 1 and 2.
			stop = FDataObjectFormats.Count - 1;
			for (i = 0; i <= stop; i++)
            {
                // When a formatter is given, it does the appending. Otherwise the child is saved
                // with the one-argument SaveToXML and attached with AppendChild.
                if (Formatter != null)
                    Formatter.AppendElement(Result, FDataObjectFormats[i], Document);
                else
                {
                    tmpSaveToXML = FDataObjectFormats[i].SaveToXML(Document);
                    ((SBXMLCore.TElXMLDOMNode)Result).AppendChild(
                        ((SBXMLCore.TElXMLDOMNode)tmpSaveToXML));
                }
            }

            // Output order is fixed: data object formats, then commitment type indications, then
            // all-objects timestamps, then individual timestamps. This differs from the order of
            // the branches in LoadFromXML, which accepts children in any order.
            stop = FCommitmentTypeIndications.Count - 1;
            for (i = 0; i <= stop; i++)
            {
                if (Formatter != null)
                    Formatter.AppendElement(Result, FCommitmentTypeIndications[i], Document);
                else
                {
                    tmpSaveToXML = FCommitmentTypeIndications[i].SaveToXML(Document);
                    ((SBXMLCore.TElXMLDOMNode)Result).AppendChild(((SBXMLCore.TElXMLDOMNode)tmpSaveToXML));
                }
            }

            if (FAllDataObjectsTimestamps != null)
            {
                stop = FAllDataObjectsTimestamps.Count - 1;
                for (i = 0; i <= stop; i++)
                {
                    // Each item's element name is overwritten before it is saved, so a timestamp
                    // that came from the other list is still written under this list's tag.
                    FAllDataObjectsTimestamps[i].FName = "AllDataObjectsTimeStamp";

                    if (Formatter != null)
                        Formatter.AppendElement(Result, FAllDataObjectsTimestamps[i], Document);
                    else
                    {
                        tmpSaveToXML = FAllDataObjectsTimestamps[i].SaveToXML(Document);
                        ((SBXMLCore.TElXMLDOMNode)Result).AppendChild(((SBXMLCore.TElXMLDOMNode)tmpSaveToXML));
                    }
                }
            }

            if (FIndividualDataObjectsTimestamps != null)
            {
                stop = FIndividualDataObjectsTimestamps.Count - 1;
                for (i = 0; i <= stop; i++)
                {
                    // This forces the IndividualDataObjectsTimeStamp tag the same way as the
                    // all-objects loop above. The change to FName persists on the item after
                    // saving.
                    FIndividualDataObjectsTimestamps[i].FName = "IndividualDataObjectsTimeStamp";

                    if (Formatter != null)
                        Formatter.AppendElement(Result, FIndividualDataObjectsTimestamps[i], Document);
                    else
                    {
                        tmpSaveToXML = FIndividualDataObjectsTimestamps[i].SaveToXML(Document);
                        ((SBXMLCore.TElXMLDOMNode)Result).AppendChild(((SBXMLCore.TElXMLDOMNode)tmpSaveToXML));
                    }
                }
            }

            // Returns the new element, which is also stored in FXMLElement for this instance.
            return Result;
        }

        /// <summary>
        /// This property contains data object formats.
        /// </summary>
        public TElXMLDataObjectFormatList DataObjectFormats
        {
            get
            {
                return FDataObjectFormats;
            }
        }

        /// <summary>
        /// This property contains commitment type indications.
        /// </summary>
        public TElXMLCommitmentTypeIndicationList CommitmentTypeIndications
        {
            get
            {
                return FCommitmentTypeIndications;
            }
        }

        /// <summary>
        /// This property contains all data objects timestamps.
        /// </summary>
        public TElXMLCustomTimestampList AllDataObjectsTimestamps
        {
            get
            {
                return FAllDataObjectsTimestamps;
            }
        }

        /// <summary>
        /// This property contains individual data objects timestamps.
        /// </summary>
        public TElXMLCustomTimestampList IndividualDataObjectsTimestamps
        {
            get
            {
                return FIndividualDataObjectsTimestamps;
            }
        }

        /// <summary>
        /// This property contains the element ID.
        /// </summary>
        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                // The setter routes through SetID, so any change to SetID also applies to
                // assignments made through this property.
                TElXMLSignedDataObjectProperties _this = this;
                _this.SetID(value);
            }
        }


        /// <summary>
        /// Returns the shared MetaClass singleton instead of a new object on each call.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLSignedDataObjectProperties.MetaClass.Instance;
        }

        /// <summary>
        /// Hides the base MetaClass, so code that names this class's MetaClass type gets the
        /// creators for TElXMLSignedDataObjectProperties.
        /// </summary>
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass()
                : base()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLSignedDataObjectProperties);
                }
            }

            /// <summary>
            /// The static constructor builds the single instance once, before Instance is first
            /// read.
            /// </summary>
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public object @new(short AVersion)
            {
                return new TElXMLSignedDataObjectProperties(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLSignedDataObjectProperties(AVersion, AName);
            }

            /// <summary>
            /// Only the three-argument creator overrides the base. The one- and two-argument
            /// versions are reachable only through this MetaClass type, not through a base
            /// MetaClass reference.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignedDataObjectProperties(AVersion, AName, SupportedV141);
            }

        }
    }

    /// <summary>
    /// Adds no state or behaviour of its own. The constructors supply the default name
    /// UnsignedDataObjectProperty and a false SupportedV141 flag, and everything else is inherited.
    /// </summary>
    public class TElXMLUnsignedDataObjectProperty : TElXMLAnyType
    {
        /// <summary>
        /// Creates an instance of the XML element implementing <code>UnsignedDataObjectProperty</code>
        /// </summary>
        /// <param name="AVersion">XAdES version.</param>
        public TElXMLUnsignedDataObjectProperty(short AVersion) : this(AVersion, "UnsignedDataObjectProperty", false) { }

        /// <summary>
        /// Creates an instance of the XML element implementing <code>UnsignedDataObjectProperty</code>
        /// </summary>
        /// <param name="AVersion">XAdES version.</param>
        /// <param name="AName">Element name.</param>
        public TElXMLUnsignedDataObjectProperty(short AVersion, string AName) : this(AVersion, AName, false) { }

        /// <summary>
        /// Creates an instance of the TElXMLUnsignedDataObjectProperty class instance.
        /// </summary>
        /// <param name="AVersion">XAdES format version.</param>
        /// <param name="SupportedV141">
        /// If true, the element can be used with XAdES v1.4.1 or later.
        /// </param>
        public TElXMLUnsignedDataObjectProperty(short AVersion, string AName, bool SupportedV141) :
            base(AVersion, AName, SupportedV141)
        {

        }

        /// <summary>
        /// Returns this class's singleton MetaClass, so callers working through the base type still
        /// create the right class.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLUnsignedDataObjectProperty.MetaClass.Instance;
        }

        /// <summary>
        /// Follows the same singleton pattern as the signed properties MetaClass. ActualType
        /// reports TElXMLUnsignedDataObjectProperty, and the creators forward to its constructors.
        /// </summary>
        public new class MetaClass : TElXMLAnyType.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass()
                : base()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLUnsignedDataObjectProperty);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public object @new(short AVersion)
            {
                return new TElXMLUnsignedDataObjectProperty(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLUnsignedDataObjectProperty(AVersion, AName);
            }

            /// <summary>
            /// The base-visible creator, which passes the name and v1.4.1 flag through unchanged to
            /// the three-argument constructor.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLUnsignedDataObjectProperty(AVersion, AName, SupportedV141);
            }

        }
    }
}
