using System;
using System.Globalization;
using System.Collections;

using SBUtils;

namespace SBXMLSOAPClient 
{
    /// <summary>
    /// SOAP Double Parameter.
    /// </summary>
    public class
        TElXMLSOAPDoubleParameter : TElXMLSOAPBaseParameter
    {
        private double GetValue()
        {
            try
            {
                // Parsing uses the invariant culture, so "1.5" reads the same whatever the thread
                // culture. Text that cannot be parsed raises EElXMLSOAPParameterError with the raw
                // text in the message.
                return double.Parse(FStringValue, CultureInfo.InvariantCulture);
            }
            catch (Exception _e_2)
            {
               if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                throw new EElXMLSOAPParameterError(729861, "Parameter value '{0}' is not a number", FStringValue);
            }
        }

        private void SetValue(double Value)
        {
            // The invariant culture always writes '.' as the decimal separator, which keeps the
            // output readable by GetValue. For example, 1.5 is stored as "1.5" and not as "1,5".
            FStringValue = System.Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public static TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            return MetaClass.fInstance.CreateFromXML(Element);
        }

        public override TElXMLSOAPCustomParameter Clone()
        {
            TElXMLSOAPDoubleParameter res;

            res = new TElXMLSOAPDoubleParameter();
            res.ParameterName = FParameterName;
            res.ParameterNamespaceURI = FParameterNamespaceURI;
            CloneAttributes(res);
            res.StringValue = FStringValue;
            return res;
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            base.LoadFromXML(Element);
            // Surrounding whitespace in the element text is trimmed, so " 2.5 " parses as 2.5.
            FStringValue = SBStrUtils.__Global.StringTrim(FStringValue);
        }


        public double Value
        {
            get { return GetValue(); }

            set { SetValue(value); }
        }

        public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass : TElXMLSOAPBaseParameter.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass() : base()
            {
            }
            public static MetaClass Instance { get { return fInstance; } }
            public override System.Type ActualType { get { return typeof(TElXMLSOAPDoubleParameter); } }
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public object @new()
            {
                return new TElXMLSOAPDoubleParameter();
            }

            public override TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
            {
                TElXMLSOAPDoubleParameter res;
                SBXMLCore.TElXMLDOMNode curNode;
                TElXMLSOAPCustomParameter Result = null;

                // An element with any child element is not a simple value. In that case null is
                // returned so the caller can try another parameter class.
                for (curNode = Element.FirstChild; curNode != null; curNode = curNode.NextSibling)
                {
                    if (curNode.NodeType == SBXMLCore.XDOM_Nodes.ELEMENT_NODE)
                    {
                        return Result;
                    }
                }

                res = new TElXMLSOAPDoubleParameter();
                try
                {
                    res.LoadFromXML(Element);
                    // Parsing the value here makes text that cannot be read as a number fail
                    // during creation, and not later on first access. On failure the instance is
                    // freed and null is returned.
                    res.GetValue();
                    Result = res;
                }
                catch (Exception _e_2)
                {
                   if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                    object __TempObj = res;
                    SBUtils.__Global.FreeAndNil(ref __TempObj); res = (TElXMLSOAPDoubleParameter)__TempObj;
                }

                return Result;
            }       

        }
    }


    /// <summary>
    /// SOAP DateTime Parameter.
    /// </summary>
    public class
        TElXMLSOAPDateTimeParameter : TElXMLSOAPBaseParameter
    {
        private DateTime GetValue()
        {
            try
            {
                return SBXMLUtils.__Global.XMLStringToDateTime(FStringValue);
            }
            catch (Exception _e_2)
            {
               if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                throw new EElXMLSOAPParameterError(729862, "Parameter value '{0}' is not a properly formatted DateTime", FStringValue);
            }
        }

        private void SetValue(DateTime Value)
        {
            if (FIncludeTimeZone)
            {
                FStringValue = SBXMLUtils.__Global.DateTimeToXMLString(Value, FDateTimeFormat);
            }
            else
            {
                // When the time zone is excluded, -1000 is passed as the offset argument in place
                // of the default.
                FStringValue = SBXMLUtils.__Global.DateTimeToXMLString(Value, FDateTimeFormat, -1000);
            }
        }

        private SBXMLUtils.TSBXMLDateTimeFormat FDateTimeFormat;
        private bool FIncludeTimeZone;

        public TElXMLSOAPDateTimeParameter() : base()
        {
            FDateTimeFormat = SBXMLUtils.TSBXMLDateTimeFormat.dtfXMLXSDDateTime;
            FIncludeTimeZone = true;
        }
       

        public static TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            return MetaClass.fInstance.CreateFromXML(Element);
        }

        public override TElXMLSOAPCustomParameter Clone()
        {
            TElXMLSOAPDateTimeParameter res;

            res = new TElXMLSOAPDateTimeParameter();
            res.ParameterName = FParameterName;
            res.ParameterNamespaceURI = FParameterNamespaceURI;
            CloneAttributes(res);
            res.StringValue = FStringValue;
            // IncludeTimeZone is not copied, so a clone always starts with its default of true.
            res.DateTimeFormat = FDateTimeFormat;

            return res;
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            base.LoadFromXML(Element);
            FStringValue = SBStrUtils.__Global.StringTrim(FStringValue);
        }


        public DateTime Value { get { return GetValue(); } set { SetValue(value); } }

        /// <summary>
        /// Определяет формат компонента parameter.
        /// <code lang="VB">[VB]
        /// Property DateTimeFormat As TSBXMLDateTimeFormat
        /// </code>
        /// <code lang="C#">[C#]
        /// TSBXMLDateTimeFormat DateTimeFormat;
        /// </code>
        /// </summary>
        public SBXMLUtils.TSBXMLDateTimeFormat
          DateTimeFormat { get { return FDateTimeFormat; } set { FDateTimeFormat = value; } }


        /// <summary>
        /// Определяет, включается ли часовой пояс в значение parameter.
        /// <code lang="VB">[VB]
        /// Property IncludeTimeZone As Boolean
        /// </code>
        /// <code lang="C#">[C#]
        /// bool IncludeTimeZone;
        /// </code>
        /// </summary>
        public bool IncludeTimeZone { get { return FIncludeTimeZone; } set { FIncludeTimeZone = value; } }

        public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass : TElXMLSOAPBaseParameter.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass() : base()
            {
            }
            public static MetaClass Instance { get { return fInstance; } }
            public override System.Type ActualType { get { return typeof(TElXMLSOAPDateTimeParameter); } }
            static MetaClass()
            {
                fInstance = new MetaClass();
            }
            public object @new()
            {
                return new TElXMLSOAPDateTimeParameter();
            }

            public override TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
            {
                TElXMLSOAPDateTimeParameter res;
                SBXMLCore.TElXMLDOMNode curNode;
                TElXMLSOAPCustomParameter Result = null;

                for (curNode = Element.FirstChild; curNode != null; curNode = curNode.NextSibling)
                {
                    if (curNode.NodeType == SBXMLCore.XDOM_Nodes.ELEMENT_NODE)
                    {
                        return Result;
                    }
                }


                res = new TElXMLSOAPDateTimeParameter();
                try
                {
                    res.LoadFromXML(Element);
                    // The text is converted to a DateTime during creation, so a malformed value
                    // makes this class reject the element with null.
                    res.GetValue();
                    Result = res;
                }
                catch (Exception _e_2)
                {
                   if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                    object __TempObj = res;
                    SBUtils.__Global.FreeAndNil(ref __TempObj); res = (TElXMLSOAPDateTimeParameter)__TempObj;
                }

                return Result;
            }

        }
    }

    
    /// <summary>
    /// SOAP Base64 Binary custom Parameter.
    /// </summary>
    public class
        TElXMLSOAPBase64BinaryParameter : TElXMLSOAPBaseParameter
    {
        private byte[] GetValue()
        {
            try
            {
                return SBXMLUtils.__Global.ConvertFromBase64String(FStringValue);
            }
            catch (Exception _e_2)
            {
               if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                throw new EElXMLSOAPParameterError(729863, "Parameter value '{0}' is not a Base64 encoded binary", FStringValue);
            }
        }

        private void SetValue(byte[] Value)
        {
            FStringValue = SBXMLUtils.__Global.ConvertToBase64String(Value);
        }



        public static TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            return MetaClass.fInstance.CreateFromXML(Element);
        }

        public override TElXMLSOAPCustomParameter Clone()
        {
            TElXMLSOAPBase64BinaryParameter res;

            res = new TElXMLSOAPBase64BinaryParameter();
            res.ParameterName = FParameterName;
            res.ParameterNamespaceURI = FParameterNamespaceURI;
            CloneAttributes(res);
            res.StringValue = FStringValue;
            return res;
        }


        /// <summary>
        /// Определяет значение компонента.
        /// <code lang="VB">[VB]
        /// Property Value As byte[]
        /// </code>
        /// <code lang="C#">[C#]
        /// byte[] Value;
        /// </code>
        /// </summary>
        public byte[] Value { get { return GetValue(); } set { SetValue(value); } }

        public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass : TElXMLSOAPBaseParameter.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass() : base()
            {
            }
            public static MetaClass Instance { get { return fInstance; } }
            public override System.Type ActualType { get { return typeof(TElXMLSOAPBase64BinaryParameter); } }
            static MetaClass()
            {
                fInstance = new MetaClass();
            }
            public override TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
            {
                TElXMLSOAPBase64BinaryParameter res;
                SBXMLCore.TElXMLDOMNode curNode;
                TElXMLSOAPCustomParameter Result = null;

                for (curNode = Element.FirstChild; curNode != null; curNode = curNode.NextSibling)
                {
                    if (curNode.NodeType == SBXMLCore.XDOM_Nodes.ELEMENT_NODE)
                    {
                        return Result;
                    }
                }

                res = new TElXMLSOAPBase64BinaryParameter();
                try
                {
                    res.LoadFromXML(Element);
                    // The Base64 text is decoded during creation to validate it. If it is not
                    // valid, null is returned and the element is left for other classes to try.
                    res.GetValue();

                    Result = res;
                }
                catch (Exception _e_2)
                {
                   if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                    object __TempObj = res;
                    SBUtils.__Global.FreeAndNil(ref __TempObj); res = (TElXMLSOAPBase64BinaryParameter)__TempObj;
                }
                return Result;
            }

            public object @new()
            {
                return new TElXMLSOAPBase64BinaryParameter();
            }

        }
    }

    
    /// <summary>
    /// SOAP Compound Parameter.
    /// </summary>
    public class
        TElXMLSOAPCompoundParameter : TElXMLSOAPCustomParameter
    {
        private ArrayList FItems;
        protected internal int FCustomParamsCount;

        private int GetCount()
        { 
            return FItems.Count; 
        }

        private TElXMLSOAPCustomParameter GetItem(int Index)
        {
            TElXMLSOAPCustomParameter item;

            // Indices run from 0 to Count-1. Any other index raises EElXMLSOAPError with code
            // 724995.
            if (Index >= 0 && Index < FItems.Count)
                item = FItems[Index] as TElXMLSOAPCustomParameter;
            else
                throw new SBXMLSOAPCore.EElXMLSOAPError(724995, "Index out of bounds ({0}).", Index);
            
            return item;
        }

        /// <summary>
        /// The first FCustomParamsCount items are the declared parameters. They are only cleared
        /// and stay in the list, while every item after them is freed and removed. With ClearAll
        /// set, or while the count is still -1, everything is freed and the list is emptied.
        /// </summary>
        protected internal void ClearItems(bool ClearAll)
        {
            int i;
            int start;

            if (ClearAll)
                start = 0;
            else
            {
                start = FCustomParamsCount;
                // FCustomParamsCount is -1 until InitCustomParamsCount runs. It is treated as zero
                // here so that all items are freed.
                if (start < 0)
                    start = 0;
            }

            for (i = 0; i <= start - 1; i++)
                {
                ((TElXMLSOAPCustomParameter)(FItems[i])).Clear();
                }

            for (i = start; i <= FItems.Count - 1; i++)
                {
                ((TElXMLSOAPCustomParameter)FItems[i]).Free();
                // The slot is nulled before removal so that no freed object remains reachable
                // through FItems if a later Free throws.
                FItems[i] = null;
                }
            if (start == 0)
                FItems.Clear();
            else
                while (FItems.Count > start)
                    FItems.RemoveAt(FItems.Count - 1);
        }

        /// <summary>
        /// This records the current item count as the number of declared parameters, but only once,
        /// on the first load. It recurses into compound items so that their own declared parameters
        /// are fixed at the same moment. Items added after this call count as loaded content, and
        /// Clear removes them.
        /// </summary>
        protected internal void InitCustomParamsCount()
        {
            int i;
            if (FCustomParamsCount >= 0)
                return;

            FCustomParamsCount = FItems.Count;

            for (i = 0; i <= FCustomParamsCount - 1; i++)
            {
                if (FItems[i] is TElXMLSOAPCompoundParameter)
                    ((TElXMLSOAPCompoundParameter)(FItems[i])).InitCustomParamsCount();
            }
        }

        protected internal virtual void LoadItemsFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            int i;
            TElXMLSOAPCustomParameter par;
            TElXMLSOAPCustomParameter prot;
            SBXMLCore.TElXMLDOMElement curElement;
            SBXMLCore.TElXMLDOMNode curNode;
            // try load parameters from DOM tree
            for (curNode = Element.FirstChild; curNode != null; curNode = curNode.NextSibling)
            {
                if (curNode.NodeType == SBXMLCore.XDOM_Nodes.ELEMENT_NODE)
                {
                    curElement = curNode as SBXMLCore.TElXMLDOMElement;
                    par = null;
                    prot = null;
                    // first, try static parameters
                    for (i = 0; i <= FCustomParamsCount - 1; i++)
                    {
                        par = this[i];
                        if (par.ParameterName == curElement.LocalName && par.ParameterNamespaceURI == curElement.NamespaceURI)
                        {
                            // A declared parameter that already has an XMLElement is not
                            // overwritten. A clone of it is loaded and appended instead, so the
                            // declared instance keeps its current content.
                            if (par.XMLElement != null)
                            { // protected param
                                prot = par;
                            }
                            else
                            { // this is valid param
                                try
                                {
                                    par.LoadFromXML(curElement);
                                }
                                catch(Exception)
                                { par = null; continue; }
                                break;
                            }
                        }
                        // par is cleared on every non-matching pass, so after the loop it is
                        // non-null only if a declared parameter was loaded by the break.
                        par = null;
                    }
                    // If several declared parameters match and are all taken, prot holds the last
                    // of them. If the clone fails to load it is freed, par becomes null, and the
                    // element is then tried through the registered classes.
                    if (prot != null)
                    { // found protected param
                        par = prot.Clone();
                        try
                        {
                            par.LoadFromXML(curElement);
                            FItems.Add(par);
                        }
                        catch (Exception)
                        {
                            object __TempObj = par;
                            SBUtils.__Global.FreeAndNil(ref __TempObj); par = (TElXMLSOAPCustomParameter)__TempObj;
                        }
                    }
                    if (par == null)
                    {
                        // next, try known param classes
                        for (i = (int)__Global.SOAPParametersManagerInt.Count - 1; i >= 0; i--)
                        {
                            if (__Global.SOAPParametersManagerInt[i] != null &&
                                __Global.SOAPParametersManagerInt[i].Length > 0 &&
                                __Global.SOAPParametersManagerInt[i] != curElement.LocalName)
                                continue;
                            if (__Global.SOAPParametersManagerInt.get_ParamNamespaceURIs(i) != null &&
                                __Global.SOAPParametersManagerInt.get_ParamNamespaceURIs(i).Length > 0 && 
                                __Global.SOAPParametersManagerInt.get_ParamNamespaceURIs(i) != curElement.NamespaceURI)
                                continue;
                            // A class signals that it cannot handle the element by returning null,
                            // and the search then continues with the next candidate.
                            par = __Global.SOAPParametersManagerInt.get_ParamClasses(i).CreateFromXML(curElement) as TElXMLSOAPCustomParameter;
                            if (par != null)
                                break;
                        }
                        // finally, try to parse as compound param docs
                        if (par == null)
                        {
                            par = TElXMLSOAPCompoundParameter.MetaClass.Instance.CreateFromXML(curElement) as TElXMLSOAPCustomParameter;
                        }

                        // if param recognized - add it
                        if (par != null)
                            FItems.Add(par);
                    }
                }
            } 
        }

        protected internal virtual void SaveItemsToXML(SBXMLCore.TElXMLDOMElement Element, SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            int i;
            for (i = 0; i <= FItems.Count - 1; i++)
            {
                if (Formatter != null)
                {                                        
                    // With a formatter, each item is appended through the formatter; without one,
                    // each item serialises itself. The output keeps list order, with declared
                    // parameters first.
                    Formatter.AppendElement(Element, (SBXMLCore.TElXMLCustomElement)(FItems[i] as TElXMLSOAPCustomParameter), Document);
                }
                else
                    Element.AppendChild(((TElXMLSOAPCustomParameter)(FItems[i])).SaveToXML(Document, null));
            }
        }

        /// <summary>
        /// TElXMLSOAPCompoundParameter Create constructor.
        /// <code lang="VB">[VB]
        /// Constructor Create
        /// </code>
        /// <code lang="C#">[C#]
        /// TElXMLSOAPCompoundParameter();
        /// </code>
        /// </summary>
        public TElXMLSOAPCompoundParameter() : base()
        {
            FItems = new ArrayList();
            FCustomParamsCount = -1;
        }

        /// <summary>
        /// Frees the TElXMLSOAPCompoundParameter component without using destructor.
        /// <code lang="C#">[C#]
        /// void Destroy ();
        /// </code>
        /// </summary>
        public override void Destroy()
        {
            // Every item is freed, including the declared ones, before the list itself is
            // released.
            ClearItems(true);
            object __TempObj = FItems;
            SBUtils.__Global.FreeAndNil(ref __TempObj); FItems = (ArrayList)__TempObj;
            base.Destroy();
        }

        /// <summary>
        /// Creates this object and returns its as [tt]TElXMLSOAPCompoundParameter.CreateFromXML(Element)[/tt].
        /// <code lang="VB">[VB]
        /// Public Function CreateFromXML(Element As TElXMLDOMElement) As TElXMLSOAPCustomParameter
        /// </code>
        /// <code lang="C#">[C#]
        /// public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element);
        /// </code>
        /// </summary>
        public static TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            return MetaClass.fInstance.CreateFromXML(Element);
        }

        /// <summary>
        /// Clones the parameter together with its items.
        /// <code lang="VB">[VB]
        /// Function Clone : TElXMLSOAPCustomParameter;
        /// </code>
        /// <code lang="C#">[C#]
        /// TElXMLSOAPCustomParameter Clone();
        /// </code>
        /// </summary>
        public override TElXMLSOAPCustomParameter Clone()
        {
            TElXMLSOAPCompoundParameter res;
            int i;

            res = new TElXMLSOAPCompoundParameter();
            res.ParameterName = FParameterName;
            res.ParameterNamespaceURI = FParameterNamespaceURI;
            CloneAttributes(res);
            // The declared count is copied together with all items, so the clone treats the same
            // leading items as declared parameters.
            res.FCustomParamsCount = FCustomParamsCount;
            for (i = 0; i <= FItems.Count - 1; i++)
            {
                res.Add(((TElXMLSOAPCustomParameter)(FItems[i])).Clone());
            }
            return res;
        }

        /// <summary>
        /// Adds the item Param to the end of the list.
        /// <code lang="VB">[VB]
        /// Function Add (Param As TElXMLSOAPCustomParameter) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int Add(TElXMLSOAPCustomParameter Param);
        /// </code>
        /// </summary>
        public int Add(TElXMLSOAPCustomParameter Param)
        {
            // There is no duplicate-name check. The list takes ownership of Param and frees it in
            // Delete, Clear or Destroy.
            return FItems.Add(Param);
        }

        /// <summary>
        /// Adds String-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddString (ParamName As String, Value As String) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddString(string ParamName, string Value);
        /// </code>
        /// </summary>
        public int AddString(string ParamName, string Value)
        {
            return AddString(ParamName, ParameterNamespaceURI, Value, true);
        }

        /// <summary>
        /// Adds String-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddString (ParamName As String, ParamNamespaceURI As String, Value As String) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddString(string ParamName, string ParamNamespaceURI, string Value);
        /// </code>
        /// </summary>
        public int AddString(string ParamName, string ParamNamespaceURI, string Value)
        {
            return AddString(ParamName, ParamNamespaceURI, Value, true);
        }
        /**
         * Adds String-type parameter to the list.
         * @param ParamName The name of the parameter to be added.
         * @param ParamNamespaceURI Specifies the URI of the namespace to be associated with the parameter.
         * @param Value The value of the string parameter to be added.
         * @param NormalizeNEL If normalizing new lines is enabled, all new line
                     * characters are normalized i.e. (\r\n) and (\r) are replaced by (\n)
         **/
        public int AddString(string ParamName, string ParamNamespaceURI, string Value, bool NormalizeNEL)
        {
            TElXMLSOAPStringParameter param;

            // Each Add method rejects a null or empty name with code 729864 before creating
            // anything.
            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPStringParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            // Newlines are normalised to "\n": "\r\n" is replaced first, so a pair does not become
            // two newlines. For example, "a\r\nb\rc" becomes "a\nb\nc".
            if (NormalizeNEL)
                param.StringValue = SBStrUtils.__Global.StringReplace(SBStrUtils.__Global.StringReplace(Value, "\r\n", "\n"), "\r", "\n");
            else
                param.StringValue = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds boolean-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddBoolean (ParamName As String, Value As bool) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddBoolean(string ParamName, bool Value);
        /// </code>
        /// </summary>
        public int AddBoolean(string ParamName, bool Value)
        {
            return AddBoolean(ParamName, ParameterNamespaceURI, Value);
        }

        /// <summary>
        /// Adds boolean-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddBoolean (ParamName As String, ParamNamespaceURI As String, Value As bool) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddBoolean(string ParamName, string ParamNamespaceURI, bool Value);
        /// </code>
        /// </summary>
        public int AddBoolean(string ParamName, string ParamNamespaceURI, bool Value)
        {
            TElXMLSOAPBooleanParameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPBooleanParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            param.Value = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds Integer-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddInteger (ParamName As String, Value As Integer) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddInteger(string ParamName, int Value);
        /// </code>
        /// </summary>
        public int AddInteger(string ParamName, int Value)
        {
            return AddInteger(ParamName, ParameterNamespaceURI, Value);
        }
        /**
         * Adds Integer-type parameter to the list.
         * @param ParamName The name of the parameter to be added.
         * @param ParamNamespaceURI Specifies the URI of the namespace to be associated with the parameter.
         * @param Value The value of the parameter to be added.
         **/
        public int AddInteger(string ParamName, string ParamNamespaceURI, int Value)
        {
            TElXMLSOAPIntegerParameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPIntegerParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            param.Value = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds Int64-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddInt64 (ParamName As String, Value As Int64) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddInt64(string ParamName, long Value);
        /// </code>
        /// </summary>
        public int AddInt64(string ParamName, long Value)
        {
            return AddInt64(ParamName, ParameterNamespaceURI, Value);
        }

        /// <summary>
        /// Adds Int64-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddInt64 (ParamName As String, ParamNamespaceURI As String, Value As Int64) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddInt64(string ParamName, string ParamNamespaceURI, long Value);
        /// </code>
        /// </summary>
        public int AddInt64(string ParamName, string ParamNamespaceURI, long Value)
        {
            TElXMLSOAPInt64Parameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPInt64Parameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            param.Value = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds Double-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddDouble (ParamName As String, Value As Double) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddDouble(string ParamName, double Value);
        /// </code>
        /// </summary>
        public int AddDouble(string ParamName, double Value)
        {
            return AddDouble(ParamName, ParameterNamespaceURI, Value);
        }

        /// <summary>
        /// Adds Double-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddDouble (ParamName As String, ParamNamespaceURI As String, Value As Double) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddDouble(string ParamName, string ParamNamespaceURI, double Value);
        /// </code>
        /// </summary>
        public int AddDouble(string ParamName, string ParamNamespaceURI, double Value)
        {
            TElXMLSOAPDoubleParameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPDoubleParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            param.Value = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds DateTime-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddDateTime (ParamName As String, Value As DateTime) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddDateTime(string ParamName, DateTime Value);
        /// </code>
        /// </summary>
        public int AddDateTime(string ParamName, DateTime Value)
        {
            return AddDateTime(ParamName, ParameterNamespaceURI, Value);
        }

        /// <summary>
        /// Adds DateTime-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddDateTime (ParamName As String, ParamNamespaceURI As String, Value As DateTime) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddDateTime(string ParamName, string ParamNamespaceURI, DateTime Value);
        /// </code>
        /// </summary>
        public int AddDateTime(string ParamName, string ParamNamespaceURI, DateTime Value)
        {
            TElXMLSOAPDateTimeParameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPDateTimeParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            param.Value = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds Base64-type data to the list.
        /// <code lang="VB">[VB]
        /// Function AddBase64Binary (ParamName As String, Value As byte[]) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddBase64Binary(string ParamName, byte[] Value);
        /// </code>
        /// </summary>
        public int AddBase64Binary(string ParamName, byte[] Value)
        {
            return AddBase64Binary(ParamName, ParameterNamespaceURI, Value);
        }

        /// <summary>
        /// Adds Base64-type data to the list.
        /// <code lang="VB">[VB]
        /// Function AddBase64Binary (ParamName As String, ParamNamespaceURI As String, Value As byte[]) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddBase64Binary(string ParamName, string ParamNamespaceURI, byte[] Value);
        /// </code>
        /// </summary>
        public int AddBase64Binary(string ParamName, string ParamNamespaceURI, byte[] Value)
        {
            TElXMLSOAPBase64BinaryParameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPBase64BinaryParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            param.Value = Value;
            return Add(param);
        }

        /// <summary>
        /// Adds Compound-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddCompound (ParamName As String) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddCompound(string ParamName);
        /// </code>
        /// </summary>
        public int AddCompound(string ParamName)
        {
            return AddCompound(ParamName, ParameterNamespaceURI);
        }

        /// <summary>
        /// Adds Compound-type parameter to the list.
        /// <code lang="VB">[VB]
        /// Function AddCompound (ParamName As String, ParamNamespaceURI As String) As Integer
        /// </code>
        /// <code lang="C#">[C#]
        /// public int AddCompound(string ParamName, string ParamNamespaceURI);
        /// </code>
        /// </summary>
        public int AddCompound(string ParamName, string ParamNamespaceURI)
        {
            TElXMLSOAPCompoundParameter param;

            if (ParamName == null || ParamName.Length == 0)
                throw new EElXMLSOAPParameterError(729864, "Invalid parameter name");
            param = new TElXMLSOAPCompoundParameter();
            param.ParameterName = ParamName;
            param.ParameterNamespaceURI = ParamNamespaceURI;
            return Add(param);
        }

        /// <summary>
        /// Deletes the item at the specified position from the collection.
        /// <code lang="VB">[VB]
        /// Procedure Delete (Index As Integer)
        /// </code>
        /// <code lang="C#">[C#]
        /// public void Delete(int Index);
        /// </code>
        /// </summary>
        public void Delete(int Index)
        {
            if (Index >= 0 && Index < FItems.Count)
            {
                 ((TElXMLSOAPCustomParameter)(FItems[Index])).Free();
                 FItems.RemoveAt(Index);
                 if (Index < FCustomParamsCount)
                     FCustomParamsCount--;
            }
            else
                throw new SBXMLSOAPCore.EElXMLSOAPError(724995, "Index out of bounds ({0}).", Index);
            
        }

        /// <summary>
        /// Clears all the properties of TElXMLSOAPCompoundParameter component setting default values.
        /// <code lang="C#">[C#]
        /// public override void Clear();
        /// </code>
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Declared parameters are kept and cleared, while items loaded from XML or added after
            // the first load are removed.
            ClearItems(false);
        }

        /// <summary>
        /// Inherits from TElXMLSOAPCustomParameter.LoadFromXML.
        /// <code lang="C#">[C#]
        /// public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element);
        /// </code>
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            // The declared count has to be fixed before any items are loaded. Otherwise, items
            // appended from XML would be counted as declared parameters.
            if (FCustomParamsCount < 0)
                InitCustomParamsCount();
            
            base.LoadFromXML(Element);
            LoadItemsFromXML(Element);
            return;
        }

        /// <summary>
        /// Inherits from TElXMLSOAPCustomParameter.SaveToXML.
        /// <code lang="C#">[C#]
        /// public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter);
        /// </code>
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            SBXMLCore.TElXMLDOMElement result;

            result = base.SaveToXML(Document, Formatter);
            SaveItemsToXML(result, Document, Formatter);

            return result;
        }

        /// <summary>
        /// Returns the count of parameters list.
        /// <code lang="C#">[C#]
        /// public int Count;
        /// </code>
        /// </summary>
        public int Count { get { return GetCount(); } }

        /// <summary>
        /// Provides access to the selected parameter of the list.
        /// <code lang="VB">[VB]
        /// Property Items (Index As Integer) As TElXMLSOAPCustomParameter
        /// </code>
        /// <code lang="C#">[C#]
        /// TElXMLSOAPCustomParameter this[int Index];
        /// </code>
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public TElXMLSOAPCustomParameter this[int Index] { 
        	
        	get { return GetItem(Index); }
	    }

        [System.Runtime.CompilerServices.SpecialName]
        public TElXMLSOAPCustomParameter get_ItemsDefault(int Index)
        { 
            return GetItem(Index);
        }

        public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public class MetaClass : TElXMLSOAPCustomParameter.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass() : base()
            {
            }
            public static MetaClass Instance { get { return fInstance; } }
            public override System.Type ActualType { get { return typeof(TElXMLSOAPCompoundParameter); } }
            static MetaClass()
            {
                fInstance = new MetaClass();
            }
            public object @new()
            {
                return new TElXMLSOAPCompoundParameter();
            }                         

            /// <summary>
            /// Unlike the simple types, this accepts an element whatever children it has. It
            /// returns null only when loading throws.
            /// </summary>
            public override TElXMLSOAPCustomParameter CreateFromXML(SBXMLCore.TElXMLDOMElement Element)
            {
                TElXMLSOAPCompoundParameter res;
                TElXMLSOAPCustomParameter Result = null;

                res = new TElXMLSOAPCompoundParameter();

                try
                {
                    res.LoadFromXML(Element);
                    Result = res;
                }
                catch (Exception _e_2)
                {
                   if (SBUtils.__Global.DefaultExceptionHandler( _e_2)) throw;

                    object __TempObj = res;
                    SBUtils.__Global.FreeAndNil(ref __TempObj); res = (TElXMLSOAPCompoundParameter)__TempObj;
                }
                return Result;
            }

        }
    }
}
