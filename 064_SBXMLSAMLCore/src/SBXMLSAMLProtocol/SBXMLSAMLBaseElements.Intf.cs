namespace SBXMLSAMLProtocol
{
    /// <summary>
    /// Status code element.
    /// </summary>
    /// <remarks>
    /// This element may be nested within another StatusCode element to provide more specific error information.
    /// To summarize StatusCode document validation rules:
    ///   * If the top-level StatusCode element contains the SAML-defined status code urn:oasis:names:tc:SAML:2.0:status:Success, then no second-level status code or message is required and none MUST be included.
    ///   * If the top-level StatusCode element specifies a code other than urn:oasis:names:tc:SAML:2.0:status:Success, then a second-level status code MAY be included. 
    ///     If one is not included, then no additional information regarding the nature of the error is available.
    ///   * The second-level status code values are not defined by this specification, although some common second-level status codes are defined above.
    ///     Individual third-party deployment profiles of this specification MAY define particular second-level status code values.
    /// </remarks>
    public class TElSAMLStatusCodeElement : SBXMLSAMLCore.TElSAMLElement
    {
        /// <summary>
        /// FSubValue holds only the value of the first nested StatusCode; any deeper levels are
        /// dropped on load.
        /// </summary>
        protected string FValue;
        protected string FSubValue;

        private void Cleanup()
        {
            SBUtils.__Global.ReleaseString(ref this.FValue);
            SBUtils.__Global.ReleaseString(ref this.FSubValue);
        }

        public TElSAMLStatusCodeElement()
        {
            this.FValue = SBStrUtils.__Global.EmptyString;
            this.FSubValue = SBStrUtils.__Global.EmptyString;
        }

        public override void Destroy()
        {
            this.Cleanup();
            base.Destroy();
        }

        /// <summary>
        /// Creates a copy of a SAML element
        /// </summary>
        /// <param name="Other">Source element</param>
        public override void Assign(SBXMLSAMLCore.TElSAMLElement Other)
        {
            if (!(Other is SBXMLSAMLProtocol.TElSAMLStatusCodeElement))
                throw new SBXMLSAMLCore.EElSAMLError("Invalid type cast");

            // Cleanup runs after base.Assign, so the copy's strings replace this element's strings
            // and are not merged with them.
            base.Assign(Other);
            this.Cleanup();
            {
                SBXMLSAMLProtocol.TElSAMLStatusCodeElement SC = Other as SBXMLSAMLProtocol.TElSAMLStatusCodeElement;
                this.FValue = SC.Value;
                this.FSubValue = SC.SubValue;
            }
        }

        /// <summary>
        /// Initializes the element state (clears the contents of the element).
        /// </summary>
        public override void Clear()
        {
            this.Cleanup();
            base.Clear();
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            if (Element == null)
                throw new SBXMLSAMLCore.EElSAMLError(725003, "No XML element available.");

            if (Element.LocalName != (string)"StatusCode")
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            this.Clear();
            this.FXMLElement = Element;

            SBXMLCore.TElXMLDOMNode Node = Element.Attributes.GetNamedItem("Value");
            if (Node != null)
                this.FValue = (Node as SBXMLCore.TElXMLDOMAttr).Value;
            else
                throw new SBXMLSAMLCore.EElSAMLError("Missing required attribute");

            // Only the direct child StatusCode is read. Its own nested codes are parsed, but only
            // its Value is kept.
            SBXMLCore.TElXMLDOMElement ChildElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "StatusCode", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (ChildElement != null)
            {
                SBXMLSAMLProtocol.TElSAMLStatusCodeElement InnerCode = new SBXMLSAMLProtocol.TElSAMLStatusCodeElement();
                // The temporary inner element is always freed, even when it fails to load; the
                // exception still propagates to the caller.
                try
                {
                    InnerCode.LoadFromXML(ChildElement);
                    this.FSubValue = InnerCode.Value;
                }
                finally { { object Obj = InnerCode; SBUtils.__Global.FreeAndNil(ref Obj); InnerCode = (SBXMLSAMLProtocol.TElSAMLStatusCodeElement)Obj; } }
            }
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            SBXMLCore.TElXMLDOMElement Res = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "StatusCode");
            Res.SetAttribute("Value", this.FValue);

            // A nested StatusCode is written only when SubValue is non-empty, so an empty SubValue
            // gives a single-level code.
            if (!SBStrUtils.__Global.StringEquals(this.FSubValue, SBStrUtils.__Global.EmptyString))
            {
                SBXMLSAMLProtocol.TElSAMLStatusCodeElement InnerCode = new SBXMLSAMLProtocol.TElSAMLStatusCodeElement();
                try
                {
                    InnerCode.Value = this.FSubValue;
                    SBXMLCore.TElXMLDOMElement ChildElem = InnerCode.SaveToXML(Document, Formatter);
                    Res.AppendChild(ChildElem);
                }
                finally { { object Obj = InnerCode; SBUtils.__Global.FreeAndNil(ref Obj); InnerCode = (SBXMLSAMLProtocol.TElSAMLStatusCodeElement)Obj; } }
            }

            return Res;
        }

        /// <summary>
        /// Gets and sets the status code.
        /// </summary>
        /// <remarks>
        /// This attribute specifies a top-level status code. 
        /// There are several supported top-level status codes defined in this specification, representing the most common situations that arise when processing the various SAML protocols. 
        /// However, top-level status code values MAY be defined outside of this specification, such as by individual profiles or transport bindings.
        /// </remarks>
        public string Value
        {
            get
            {
                return this.FValue;
            }

            set
            {
                this.FValue = value;
            }
        }

        /// <summary>
        /// Gets and sets the second-level status code.
        /// </summary>
        public string SubValue
        {
            get
            {
                return this.FSubValue;
            }

            set
            {
                this.FSubValue = value;
            }
        }
    }

    /// <summary>
    /// Status message element.
    /// </summary>
    /// <remarks>
    /// This element specifies an info in the given language.
    /// </remarks>
    public class TElSAMLStatusMessageElement : SBXMLSAMLCore.TElSAMLElement
    {
        /// <summary>
        /// The status message starts unset, because no constructor initializes it.
        /// </summary>
        protected string FStatusMessage;

        private void Cleanup()
        {
            SBUtils.__Global.ReleaseString(ref this.FStatusMessage);
        }

        public override void Destroy()
        {
            this.Cleanup();
            base.Destroy();
        }

        /// <summary>
        /// Creates a copy of a SAML element
        /// </summary>
        /// <param name="Other">Source element</param>
        public override void Assign(SBXMLSAMLCore.TElSAMLElement Other)
        {
            if (!(Other is SBXMLSAMLProtocol.TElSAMLStatusMessageElement))
                throw new SBXMLSAMLCore.EElSAMLError("Invalid type cast");

            base.Assign(Other);
            this.Cleanup();
            {
                SBXMLSAMLProtocol.TElSAMLStatusMessageElement SM = Other as SBXMLSAMLProtocol.TElSAMLStatusMessageElement;
                this.FStatusMessage = SM.StatusMessage;
            }
        }

        /// <summary>
        /// Initializes the element state (clears the contents of the element).
        /// </summary>
        public override void Clear()
        {
            this.Cleanup();
            base.Clear();
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            if (Element == null)
                throw new SBXMLSAMLCore.EElSAMLError(725003, "No XML element available.");

            if (Element.LocalName != (string)"StatusMessage")
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            this.Clear();
            this.FXMLElement = Element;
            // TextContent takes all the text beneath the element, including the text of any nested
            // elements.
            this.FStatusMessage = Element.TextContent;
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            SBXMLCore.TElXMLDOMElement Res = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "StatusMessage");
            Res.TextContent = this.FStatusMessage;

            return Res;
        }

        /// <summary>
        /// Gets and sets the status message.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return this.FStatusMessage;
            }

            set
            {
                this.FStatusMessage = value;
            }
        }
    }

    /// <summary>
    /// Additional info for status.
    /// </summary>
    /// <remarks>May be provided by a service provider to indicate the outcome of an identity provider's attempt to service a request.</remarks>
    public class TElSAMLStatusDetailElement : SBXMLSAMLCore.TElSAMLElement
    {
        protected System.Collections.ArrayList FList;

        /// <summary>
        /// Frees every element the list holds and then empties the list, so the list owns its
        /// entries.
        /// </summary>
        private void Cleanup()
        {
            int _i;
            int _stop;
            if (this.FList.Count > 0)
            {
                _stop = this.FList.Count - 1;
                for (_i = 0; _i <= _stop; _i++)
                {
                    SBXMLSAMLCore.TElSAMLElement E = (this.FList[_i] as SBXMLSAMLCore.TElSAMLElement);

                    { object Obj = E; SBUtils.__Global.FreeAndNil(ref Obj); E = (SBXMLSAMLCore.TElSAMLElement)Obj; }
                }
            }

            this.FList.Clear();
        }

        protected SBXMLSAMLCore.TElSAMLElement GetElement(int Index)
        {
            SBXMLSAMLCore.TElSAMLElement Result = null;
            // An index outside the range 0 to Count-1 returns null instead of throwing.
            if ((Index >= 0) && (Index < this.FList.Count))
                Result = this.FList[Index] as SBXMLSAMLCore.TElSAMLElement;
            else
                Result = null;

            return Result;
        }

        protected int GetElementCount()
        {
            return this.FList.Count;
        }

        public TElSAMLStatusDetailElement()
        {
            this.FList = new System.Collections.ArrayList();
        }


        public override void Destroy()
        {
            this.Cleanup();
            { object Obj = this.FList; SBUtils.__Global.FreeAndNil(ref Obj); this.FList = (System.Collections.ArrayList)Obj; }
            base.Destroy();
        }

        /// <summary>
        /// Creates a copy of a SAML element
        /// </summary>
        /// <param name="Other">Source element</param>
        public override void Assign(SBXMLSAMLCore.TElSAMLElement Other)
        {
            if (!(Other is SBXMLSAMLProtocol.TElSAMLStatusDetailElement))
                throw new SBXMLSAMLCore.EElSAMLError("Invalid type cast");

            base.Assign(Other);
            this.Cleanup();
            {
                SBXMLSAMLProtocol.TElSAMLStatusDetailElement O = Other as SBXMLSAMLProtocol.TElSAMLStatusDetailElement;
                int _i;
                int _stop;
                if (O.FList.Count > 0)
                {
                    _stop = O.FList.Count - 1;
                    for (_i = 0; _i <= _stop; _i++)
                    {
                        // Each entry is copied into a new base element, so the copy keeps only
                        // what the base TElSAMLElement.Assign copies.
                        SBXMLSAMLCore.TElSAMLElement E = new SBXMLSAMLCore.TElSAMLElement();
                        E.Assign(O.FList[_i] as SBXMLSAMLCore.TElSAMLElement);
                        this.FList.Add(E);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the element state (clears the contents of the element).
        /// </summary>
        public override void Clear()
        {
            this.Cleanup();
            base.Clear();
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            if (Element == null)
                throw new SBXMLSAMLCore.EElSAMLError(725003, "No XML element available.");

            if (Element.LocalName != (string)"StatusDetail")
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            this.Clear();
            this.FXMLElement = Element;

            SBXMLSAMLCore.TElSAMLElement Elem;
            SBXMLCore.TElXMLDOMNode Node = Element.FirstChild;
            while (Node != null)
            {
                if (Node is SBXMLCore.TElXMLDOMElement)
                {
                    Elem = new SBXMLSAMLCore.TElSAMLElement();
                    Elem.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
                    this.FList.Add(Elem);
                }
                Node = Node.NextSibling;
            }
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            SBXMLCore.TElXMLDOMElement Res = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "StatusDetail");
            int _i;
            int _stop;
            SBXMLCore.TElXMLDOMElement ChildElem;
            if (this.FList.Count > 0)
            {
                _stop = this.FList.Count - 1;
                for (_i = 0; _i <= _stop; _i++)
                {
                    ChildElem = (this.FList[_i] as SBXMLSAMLCore.TElSAMLElement).SaveToXML(Document, Formatter);
                    Res.AppendChild(ChildElem);
                }
            }

            return Res;
        }

        /// <summary>
        /// Adds a new element to the end of the current entity list.
        /// </summary>
        /// <param name="Elem">The element to add.</param>
        /// <returns>The zero-based index at which the element has been added.</returns>
        public int AddElement(SBXMLSAMLCore.TElSAMLElement Elem)
        {
            return this.FList.Add(Elem);
        }

        /// <summary>
        /// Removes the element under the specified index from the current entity list.
        /// </summary>
        /// <param name="Index">Specifies the index of the entity to be removed.</param>
        public void RemoveElement(int Index)
        {
            if ((Index >= 0) && (Index < this.FList.Count))
                this.FList.RemoveAt(Index);
        }

        /// <summary>
        /// Provides access to the elements in this entity by the elements' index.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Elements")]
        public SBXMLSAMLCore.TElSAMLElement this[int Index]
        {
            get
            {
                return this.GetElement(Index);
            }
        }

        /// <summary>
        /// The number of elements in the current entity list.
        /// </summary>
        public int ElementCount
        {
            get
            {
                return this.GetElementCount();
            }
        }
    }
}
