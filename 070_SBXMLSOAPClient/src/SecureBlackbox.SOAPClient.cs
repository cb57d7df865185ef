/*
 * Builds a SOAP request from an operation name and a tree of parameters, posts it through an
 * attached HTTP client, and parses the reply step by step into typed response data.
 * GenerateMessage (or one of the LoadMessage overloads) fills the request document, and
 * SendMessage or SendMessageWithAttachments serialises it, posts it, and hands the captured body
 * to ProcessReply. ProcessReply turns that body into an XML document, then a SOAP message, and
 * then either a fault list or response parameters. It stops at whichever stage
 * ExpectedResponseType names. Clear, ClearMessage and ClearResponse free the objects that each
 * stage owns, so that a later call starts from a known state.
 */
namespace SBXMLSOAPClient
{
	using System;
    using System.IO;
    using System.Collections;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using SBUtils;
    using SBTypes;
    using SBHTTPSClient;
    using SBHTTPSCommon;
    using SBXMLDefs;
    using SBXMLCore;    
    using SBXMLSec;
    using SBXMLSOAPCore;
    using SBXMLSOAP;

    [ToolboxItem(true)]
    [PopulateAsyncMethods(true)]
	public class TElXMLSOAPClient: TSBControlBase
	{
		/// <summary>
		/// Request document and the SOAP message built on it; both stay null until GenerateMessage
		/// or LoadMessage runs, and ClearMessage frees them together.
		/// </summary>
		protected TElXMLDOMDocument FXMLDocument;
		protected TElXMLSOAPMessage FSOAPMessage;
		/// <summary>
		/// Selects the transport style in both send methods: 1 sends text/xml with a SOAPAction
		/// header, and any other value sends application/soap+xml with the action in the content
		/// type.
		/// </summary>
		protected short FSOAPVersion;
		protected string FSOAPPrefix;
		protected TElXMLNamespaceMap FMessageNSMap;
		protected string FOperationName;
		protected string FOperationNamespaceURI;
		protected string FOperationResponseName;
		protected string FOperationResponseNamespaceURI;
		/// <summary>
		/// Body element picked by ProcessReply as the operation result; it points into
		/// FResponseSOAPMessage and is reset before each reply is processed.
		/// </summary>
		protected TElXMLDOMElement FOperationResponseXMLElement;
		protected string FEncoding;
		protected string FSOAPAction;
		/// <summary>
		/// Records that SOAPAction was assigned, so that the action is sent even when its value is
		/// empty.
		/// </summary>
		protected bool FSOAPActionIsSet;
		protected TElXMLSOAPCompoundParameter FRootParameter;
		protected TElXMLSOAPCompoundParameter FResponseRootParameter;
		protected int FHTTPStatusCode;
		/// <summary>
		/// Last parsing stage ProcessReply should reach; FResponseType records the stage it
		/// actually reached.
		/// </summary>
		protected TSBXMLSOAPResponseType FExpectedResponseType;
		protected TSBXMLSOAPResponseType FResponseType;
		/// <summary>
		/// Captures the HTTP response body: it is assigned as the client's OutputStream during a
		/// post and is owned and freed by this class.
		/// </summary>
		protected MemoryStream FResponseStream;
		protected TElXMLDOMDocument FResponseXMLDocument;
		protected TElXMLSOAPMessage FResponseSOAPMessage;
		/// <summary>
		/// Holds TElXMLSOAPFault objects owned by this class; ClearFaults frees every one of them.
		/// </summary>
		protected ArrayList FFaults;
		/// <summary>
		/// Referenced but not owned; Destroy only drops the reference.
		/// </summary>
		protected TElHTTPSClient FHTTPClient;
		protected string FURL;
		protected TSBXMLFormatElementEvent FOnFormatElement;
		protected TSBXMLFormatTextEvent FOnFormatText;
		
		/// <summary>
		/// Stores the reference only; the client is never freed here, so its lifetime stays with
		/// whoever created it.
		/// </summary>
		protected void SetHTTPClient(TElHTTPSClient Value)
		{
			if (FHTTPClient != Value)
			{
				FHTTPClient = Value;
			}
		}
		
		/// <summary>
		/// Any assignment, including an empty string, sets the flag, so the send methods will emit
		/// an empty action rather than omit it.
		/// </summary>
		protected void SetSOAPAction(string Value)
		{
			FSOAPAction = Value;
			FSOAPActionIsSet = true;
		}
		
		/// <summary>
		/// Frees each fault before emptying the list, because ArrayList.Clear would only drop the
		/// references; on an empty list the loop body is skipped.
		/// </summary>
		protected void ClearFaults()
		{
			int I;
			int tmp_I = FFaults.Count - 1;
			I = 0;
			if (I <= tmp_I)
            {
                tmp_I++;
				do 
				{
					((((object) FFaults[I])) as TElXMLSOAPFault).Free();
					FFaults[I] = null;
					I++;
				}
				while (I != tmp_I);
			}
			FFaults.Clear();
		}

		/// <summary>
		/// Frees the SOAP message before the document it was built over; FreeAndNil leaves both
		/// fields null, which the send methods test to decide whether to regenerate.
		/// </summary>
		protected void ClearMessage()
		{
            object o;
            o = FSOAPMessage;
            SBUtils.__Global.FreeAndNil(ref o);
            FSOAPMessage = (TElXMLSOAPMessage)o;
            o = FXMLDocument;
            SBUtils.__Global.FreeAndNil(ref o);
            FXMLDocument = (TElXMLDOMDocument)o;

        }
		
		/// <summary>
		/// Returns a formatter only when at least one format handler is attached, otherwise null.
		/// Callers treat null as "append nodes as-is" and must free whatever is returned.
		/// </summary>
		protected TElXMLCustomFormatter CreateFormatter()
		{
			TElXMLCustomFormatter Result;
			if (FOnFormatText != null || FOnFormatElement != null)
			{
				Result = new TElXMLFormatter();
				(Result as TElXMLFormatter).OnFormatElement = FOnFormatElement;
				(Result as TElXMLFormatter).OnFormatText  = FOnFormatText;
			}
			else
			{
				Result = null;
			}
			return Result;
		}
		
		/// <summary>
		/// Advances the reply through three stages, raw stream, XML document and SOAP message,
		/// returning as soon as FResponseType equals FExpectedResponseType. If parsing fails, the
		/// partial object is freed and the exception is rethrown, leaving FResponseType at the last
		/// stage that succeeded.
		/// </summary>
		protected void ProcessReply()
		{
			FResponseType = TSBXMLSOAPResponseType.Stream;
			// Since && binds tighter than ||, only 2xx and 5xx codes get past this check. For
			// example, 404 throws through the middle clause, while 503 passes every clause and
			// later has its body read as faults.
			if ( !(FHTTPStatusCode >= 200) || !(FHTTPStatusCode <= 299) && !(FHTTPStatusCode >= 500) || !(FHTTPStatusCode <= 599) )
				throw new EElXMLSOAPError
					 (729857, FHTTPStatusCode, "Unexpected HTTP status code: {0}", FHTTPStatusCode);
			if (FResponseType == FExpectedResponseType)
				return;
			
			TElXMLSOAPFault F;
			TElXMLDOMElement El;
			int i;
			Stream ResponseStream;
			object o;
			// A multipart reply is detected only when the client wrote into this class's own
			// response stream; the SOAP part is then taken from the client's processed output into
			// a temporary stream, which the finally block frees.
			bool IsMultipart = (FHTTPClient != null) && (FResponseStream != null) && (FHTTPClient.OutputStream == FResponseStream) && FHTTPClient.IsResponseMultipart;
            if (IsMultipart)
            {
                ResponseStream = new MemoryStream();
                FHTTPClient.GetProcessedOutput(ResponseStream);
            }
            else
            {
                ResponseStream = FResponseStream;
            }
            try
            {
                FResponseXMLDocument = new TElXMLDOMDocument();
                try
                {
                    // Rewinds the stream, because the HTTP client or CopyStream leaves its
                    // position at the end of the body.
                    ResponseStream.Position = 0;
				    FResponseXMLDocument.LoadFromStream(ResponseStream);
			    }
			    catch (Exception)
			    {
                    o = FResponseXMLDocument;
                    SBUtils.__Global.FreeAndNil(ref o);
                    FResponseXMLDocument = (TElXMLDOMDocument)o;
                    throw;
                }
			    FResponseType = TSBXMLSOAPResponseType.XMLDocument;
			    if (FResponseType == FExpectedResponseType)
				    return;

                FResponseSOAPMessage = new TElXMLSOAPMessage(null);
                try
                {
                    FResponseSOAPMessage.LoadFromXML(FResponseXMLDocument);
                }
                catch (Exception)
                {
                    o = FResponseSOAPMessage;
                    SBUtils.__Global.FreeAndNil(ref o);
                    FResponseSOAPMessage = (TElXMLSOAPMessage)o;
                    throw;
                }
                FResponseType = TSBXMLSOAPResponseType.SOAPMessage;
                // A 5xx reply is treated as a fault response: each body entry is parsed as a
                // fault, and no response parameters are loaded.
                if (FHTTPStatusCode >= 500)
                {
                    for (int tmp_i = FResponseSOAPMessage.Envelope.Body.EntryCount - 1, i_ = 0; i_ <= tmp_i; i_++)
                    {
                        i = i_;
                        El = FResponseSOAPMessage.Envelope.Body[i].XMLElement;
                        F = new TElXMLSOAPFault(FResponseSOAPMessage.SOAPVersion, FResponseSOAPMessage.Envelope.NamespaceURI);
                        try
                        {
                            F.LoadFromXML(El);
                            FFaults.Add(F);
                        }
                        catch (Exception E)
                        {
                            // An entry that fails to load as a fault is freed and skipped, unless
                            // DefaultExceptionHandler returns true, in which case the exception
                            // propagates.
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                throw;
                            o = F;
                            SBUtils.__Global.FreeAndNil(ref o);
                            F = (TElXMLSOAPFault)o;
                        }
                    };
                }
                else
                {
                    for (int tmp_i = FResponseSOAPMessage.Envelope.Body.EntryCount - 1, i_ = 0; i_ <= tmp_i; i_++)
                    {
                        i = i_;
                        El = FResponseSOAPMessage.Envelope.Body[i].XMLElement;
                        // An element matches if its namespace equals
                        // OperationResponseNamespaceURI, or that URI is empty and the namespace
                        // equals OperationNamespaceURI. Its local name must equal
                        // OperationResponseName, or that name must be empty and the local name
                        // must be the operation name plus "Response" or "Return". For example,
                        // operation "GetQuote" with no response name set matches
                        // "GetQuoteResponse". The loop does not stop, so the last matching entry
                        // wins.
                        if (((El.NamespaceURI == FOperationResponseNamespaceURI) || (((((FOperationResponseNamespaceURI != null) ? FOperationResponseNamespaceURI : "") == ((String)("")))) && (El.NamespaceURI == FOperationNamespaceURI))) && (((El.LocalName == FOperationResponseName) || (((((FOperationResponseName != null) ? FOperationResponseName : "") == ((String)("")))) && ((El.LocalName == (FOperationName + "Response")) || (El.LocalName == (FOperationName + "Return"))))))) 
                            FOperationResponseXMLElement = El;
                    };
                    // Falls back to the first body entry when nothing matched, so a reply whose
                    // element has an unexpected name still fills the response parameters.
                    if ((FOperationResponseXMLElement == null) && (FResponseSOAPMessage.Envelope.Body.EntryCount > 0))
                        FOperationResponseXMLElement = FResponseSOAPMessage.Envelope.Body[0].XMLElement;
                    if (FOperationResponseXMLElement != null)
                        FResponseRootParameter.LoadItemsFromXML(FOperationResponseXMLElement);
                }
            }
            finally
            {
                if (IsMultipart)
                {
                    o = ResponseStream;
                    SBUtils.__Global.FreeAndNil(ref o);
                    ResponseStream = (Stream)o;
                }
            }
		}
		
		/// <summary>
		/// Lets a reply obtained outside SendMessage be parsed with the same rules. It resets
		/// faults, parsed objects and response parameters but keeps the request. With a null
		/// stream, the previously captured FResponseStream is parsed again.
		/// </summary>
		public void ProcessReply(int AHTTPStatusCode, Stream AResponseStream)
		{
			FHTTPStatusCode = AHTTPStatusCode;
			ClearFaults();
			FOperationResponseXMLElement = null;
			object r = FResponseXMLDocument;
			SBUtils.__Global.FreeAndNil(ref r);
			FResponseXMLDocument = (TElXMLDOMDocument)r;
			r = FResponseSOAPMessage;
			SBUtils.__Global.FreeAndNil(ref r);
			FResponseSOAPMessage = (TElXMLSOAPMessage)r;
			FResponseRootParameter.Clear();
			if (AResponseStream != null)
			{
                object o = FResponseStream;
                SBUtils.__Global.FreeAndNil(ref o);
                FResponseStream = (MemoryStream)o;
				// Copies the caller's stream into a fresh MemoryStream, so the parsed reply is
				// independent of the caller's stream after this returns.
				FResponseStream = new MemoryStream();
				SBStreams.__Global.CopyStream(AResponseStream, FResponseStream, 0, AResponseStream.Length, true);
			}
			ProcessReply();
		}
		
		protected int GetParameterCount()
		{
			return FRootParameter.Count;
		}
		
		protected TElXMLSOAPCustomParameter GetParameter(int Index)
		{
			return FRootParameter[Index];
		}
		
		protected string GetParameterName(int Index)
		{
			return FRootParameter[Index].ParameterName;
		}
		
		/// <summary>
		/// Only simple parameters have a string form; a compound or other non-base parameter yields
		/// an empty string instead of an exception.
		/// </summary>
		protected string GetParameterValue(int Index)
		{
			TElXMLSOAPCustomParameter param;
		    param = FRootParameter[Index];
		    string Result;
		    if (param is TElXMLSOAPBaseParameter)
				Result = (param as TElXMLSOAPBaseParameter).StringValue;
			else
				Result = SBXMLDefs.__Global.EmptyXMLString;
			return Result;
		}
		
		protected int GetResponseParameterCount()
		{
			return FResponseRootParameter.Count;
		}
		
		protected TElXMLSOAPCustomParameter GetResponseParameter(int Index)
		{
			return FResponseRootParameter[Index];
		}
		
		protected string GetResponseParameterName(int Index)
		{
			return FResponseRootParameter[Index].ParameterName;
		}
		
		protected string GetResponseParameterValue(int Index)
		{
			TElXMLSOAPCustomParameter param;
		    param = FResponseRootParameter[Index];
		    string Result;
		    if (param is TElXMLSOAPBaseParameter)
				Result = (param as TElXMLSOAPBaseParameter).StringValue;
			else
				Result = SBXMLDefs.__Global.EmptyXMLString;
			return Result;
		}
		
		protected int GetFaultCount()
		{
			return FFaults.Count;
		}
		
		/// <summary>
		/// Raises EElXMLSOAPError for any index outside 0..FaultCount-1 instead of letting
		/// ArrayList throw its own exception.
		/// </summary>
		protected TElXMLSOAPFault GetFault(int Index)
		{
			TElXMLSOAPFault Result;
			if (Index >= 0 && Index < FFaults.Count)
				Result = FFaults[Index] as TElXMLSOAPFault;
			else
				throw new EElXMLSOAPError(724995, "Index out of bounds ({0}).", Index);
			return Result;
		}
		
		/// <summary>
		/// This getter and the next two read only the first fault; with no faults they return an
		/// empty string.
		/// </summary>
		protected string GetFaultActor()
		{
			string Result;
			if (FFaults.Count > 0)
				Result = (FFaults[0] as TElXMLSOAPFault).FaultActor;
			else
				Result = SBXMLDefs.__Global.EmptyXMLString;
			return Result;
		}
		
		protected string GetFaultCode()
		{
			string Result;
			if (FFaults.Count > 0)
				Result = (FFaults[0] as TElXMLSOAPFault).FaultCode;
			else
				Result = SBXMLDefs.__Global.EmptyXMLString;
			return Result;
		}
		
		protected string GetFaultString()
		{
			string Result;
			if (FFaults.Count > 0)
				Result = (FFaults[0] as TElXMLSOAPFault).FaultString;
			else
				Result = SBXMLDefs.__Global.EmptyXMLString;
			return Result;
		}
		
		/// <summary>
		/// Sets the defaults that Clear also restores: SOAP version 1, UTF-8 encoding, no action,
		/// and the message stage as the expected response type.
		/// </summary>
		public TElXMLSOAPClient(TSBComponentBase AOwner)
		{
			FXMLDocument = null;
			FSOAPMessage = null;
			FSOAPVersion = 1;
			FSOAPPrefix = SBXMLDefs.__Global.EmptyXMLString;
			FMessageNSMap = new TElXMLNamespaceMap();
			// Removes every entry the new map starts with, so GenerateMessage declares only the
			// namespaces a caller adds.
			while (FMessageNSMap.Count > 0)
            {
                FMessageNSMap.RemoveNamespace(FMessageNSMap.get_Prefix(0));
			}
			FOperationName = SBXMLDefs.__Global.EmptyXMLString;
			FOperationNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			FOperationResponseName = SBXMLDefs.__Global.EmptyXMLString;
			FOperationResponseNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			FOperationResponseXMLElement = null;
			FEncoding = "utf-8";
			FSOAPAction = "";
			FSOAPActionIsSet = false;
			FRootParameter = new TElXMLSOAPCompoundParameter();
			FResponseRootParameter = new TElXMLSOAPCompoundParameter();
			FHTTPStatusCode = 0;
			FExpectedResponseType = TSBXMLSOAPResponseType.SOAPMessage;
			FResponseType = TSBXMLSOAPResponseType.None;
			FResponseStream = null;
			FResponseXMLDocument = null;
			FResponseSOAPMessage = null;
			FFaults = new ArrayList();
			FURL = "";
		}

        public TElXMLSOAPClient()
            : this(null)
        {
        }
		
		/// <summary>
		/// Clear must run first, because it frees the request, response and faults that live inside
		/// the containers freed below. The HTTP client is only released as a reference, not freed.
		/// </summary>
		public override void Destroy()
		{
			Clear();
			object o = FMessageNSMap;
			SBUtils.__Global.FreeAndNil(ref o);
            FMessageNSMap = (TElXMLNamespaceMap)o;
            o = FRootParameter;
            SBUtils.__Global.FreeAndNil(ref o);
            FRootParameter = (TElXMLSOAPCompoundParameter)o;
            o = FResponseRootParameter;
            SBUtils.__Global.FreeAndNil(ref o);
            FResponseRootParameter = (TElXMLSOAPCompoundParameter)o;
            o = FFaults;
            SBUtils.__Global.FreeAndNil(ref o);
            FFaults = (ArrayList)o;
			FHTTPClient = null;
			SBUtils.__Global.ReleaseString(ref FSOAPPrefix);
			SBUtils.__Global.ReleaseString(ref FOperationName);
			SBUtils.__Global.ReleaseString(ref FOperationNamespaceURI);
			SBUtils.__Global.ReleaseString(ref FOperationResponseName);
			SBUtils.__Global.ReleaseString(ref FOperationResponseNamespaceURI);
			FOperationResponseXMLElement = null;
			SBUtils.__Global.ReleaseString(ref FEncoding);
			SBUtils.__Global.ReleaseString(ref FSOAPAction);
			SBUtils.__Global.ReleaseString(ref FURL);
			base.Destroy();
		}
		
		/// <summary>
		/// Returns the client to its constructed state, except for the HTTP client reference and
		/// the expected response type, which both survive.
		/// </summary>
		public void Clear()
		{
			ClearMessage();
			ClearResponse();
			FRootParameter.Clear();
			FOperationName = SBXMLDefs.__Global.EmptyXMLString;
			FOperationNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			FOperationResponseName = SBXMLDefs.__Global.EmptyXMLString;
			FOperationResponseNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			FEncoding = "utf-8";
			FSOAPAction = "";
			FSOAPActionIsSet = false;
			FMessageNSMap.Clear();
			// The loop empties whatever Clear leaves in the map, matching the constructor's
			// behaviour.
			while (FMessageNSMap.Count > 0)
            {
                FMessageNSMap.RemoveNamespace(FMessageNSMap.get_Prefix(0));
			}
			FSOAPVersion = 1;
			FSOAPPrefix = SBXMLDefs.__Global.EmptyXMLString;
			FURL = "";
		}
		
		/// <summary>
		/// Frees every reply object and detaches the response stream from the HTTP client, so the
		/// client keeps no reference to the freed stream.
		/// </summary>
		public void ClearResponse()
		{
			ClearFaults();
			FOperationResponseXMLElement = null;
			object o = FResponseStream;
			SBUtils.__Global.FreeAndNil(ref o);
			FResponseStream = (MemoryStream)o;
			o = FResponseXMLDocument;
			SBUtils.__Global.FreeAndNil(ref o);
			FResponseXMLDocument = (TElXMLDOMDocument)o;
			o = FResponseSOAPMessage;
			SBUtils.__Global.FreeAndNil(ref o);
			FResponseSOAPMessage = (TElXMLSOAPMessage)o;
			FResponseRootParameter.Clear();
			FResponseType = TSBXMLSOAPResponseType.None;
			FHTTPStatusCode = 0;
			if (FHTTPClient != null)
				FHTTPClient.OutputStream = null;

		}
		
		/// <summary>
		/// Order matters: the envelope must exist before namespaces are declared on it. The
		/// operation element must be in the body before ReloadEntries, so the body's entry list
		/// includes it. Parameters are serialised last, under that element.
		/// </summary>
		public void GenerateMessage()
		{
			ClearMessage();
			FXMLDocument = new TElXMLDOMDocument();
			FSOAPMessage = new TElXMLSOAPMessage(null);
			// The prefixed overload is used only for a non-empty prefix; a null prefix counts as
			// empty.
			if ((((string)((FSOAPPrefix != null) ? FSOAPPrefix : ""))).Length > 0)
				FSOAPMessage.CreateEnvelope(FXMLDocument, FSOAPVersion, FSOAPPrefix);
			else
				FSOAPMessage.CreateEnvelope(FXMLDocument, FSOAPVersion);
			int i;
			for (int tmp_i = FMessageNSMap.Count - 1, i_ = 0; i_ <= tmp_i; i_++)
			{
				i = i_;
				// Each mapped namespace becomes an xmlns:prefix attribute on the envelope. For
				// example, the pair ("m", "urn:x") yields xmlns:m="urn:x".
				FSOAPMessage.Envelope.XMLElement.SetAttributeNS("", "xmlns:" +  FMessageNSMap.get_Prefix(i), FMessageNSMap.get_URI(i));
			};
			TElXMLCustomFormatter Formatter = CreateFormatter();
			try
			{
				FSOAPMessage.Envelope.CreateBody();
				// Puts encodingStyle on the body in the envelope's own namespace, so it carries
				// whatever prefix the envelope uses.
				FSOAPMessage.Envelope.Body.XMLElement.SetAttributeNS(FSOAPMessage.Envelope.XMLElement.NamespaceURI, "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/");
				TElXMLDOMElement OperationElement = FXMLDocument.CreateElementNS(FOperationNamespaceURI, FOperationName);
				if (Formatter != null)
					Formatter.AppendElement(FSOAPMessage.Envelope.Body.XMLElement, OperationElement);
				else
					FSOAPMessage.Envelope.Body.XMLElement.AppendChild(OperationElement);
				FSOAPMessage.Envelope.Body.ReloadEntries();
				// Passes the formatter, or null, down so parameter elements are formatted the same
				// way as the operation element.
				FRootParameter.SaveItemsToXML(OperationElement, FXMLDocument, Formatter);
			}
			finally
			{
                object o = Formatter;
                SBUtils.__Global.FreeAndNil(ref o);
                Formatter = (TElXMLCustomFormatter)o;
            }
		}
		
		/// <summary>
		/// Deep-copies each top-level node into a document this class owns, so it keeps no
		/// reference to ADocument and Clear can free its copy independently.
		/// </summary>
		public void LoadMessage(TElXMLDOMDocument ADocument)
		{
			ClearMessage();
			FXMLDocument = new TElXMLDOMDocument();
			FSOAPMessage = new TElXMLSOAPMessage(null);
			for (TElXMLDOMNode Child = ADocument.FirstChild; Child != null; Child = Child.NextSibling)
			{
				FXMLDocument.AppendChild(Child.CloneNode(true, FXMLDocument));
			}
			FSOAPMessage.LoadFromXML(FXMLDocument);
		}
		
		public void LoadMessage(Stream AStream)
		{
			ClearMessage();
			FXMLDocument = new TElXMLDOMDocument();
			FSOAPMessage = new TElXMLSOAPMessage(null);
			FXMLDocument.LoadFromStream(AStream);
			FSOAPMessage.LoadFromXML(FXMLDocument);
		}
		
		public void LoadMessage(string AFileName)
		{
			ClearMessage();
			FXMLDocument = new TElXMLDOMDocument();
			FSOAPMessage = new TElXMLSOAPMessage(null);
			FXMLDocument.LoadFromFile(AFileName);
			FSOAPMessage.LoadFromXML(FXMLDocument);
		}
		
		/// <summary>
		/// Builds a message only when none exists, so a loaded or previously generated message is
		/// sent unchanged. ClearResponse runs before the client check, so a missing client still
		/// discards the previous reply.
		/// </summary>
		public void SendMessage()
		{
			if (FXMLDocument == null || FSOAPMessage == null)
				GenerateMessage();
			ClearResponse();
			MemoryStream MsgStream = null;
			if (FHTTPClient == null)
				throw new EElXMLSOAPError(729858, "HTTPClient is missing");
			try
			{
			    MsgStream = new MemoryStream();
			    // The request is serialised in FEncoding and rewound so that Post reads it from
			    // the start.
			    FXMLDocument.SaveToStream(MsgStream, 0, FEncoding);
			    MsgStream.Position = 0;
			    FResponseStream = new MemoryStream();
                try
                {
                    // Routing the client's output into FResponseStream is what gives ProcessReply
                    // a body to parse.
                    FHTTPClient.OutputStream = FResponseStream;
                    if (FSOAPVersion == 1)
                    {
                        string ContentType = "text/xml";
                        if ((((string)((FEncoding != null) ? FEncoding : ""))).Length > 0)
                            ContentType += "; charset=" + FEncoding;
                        FHTTPClient.RequestParameters.ContentType = ContentType;
                        // The header is sent when the action was explicitly set or is non-empty;
                        // an action never set and left empty sends no SOAPAction header.
                        if (FSOAPActionIsSet || (((string)((FSOAPAction != null) ? FSOAPAction : ""))).Length > 0)
                            TElHTTPUtils.SetHeaderByName(FHTTPClient.RequestParameters.CustomHeaders, "SOAPAction", FSOAPAction);
                    }
                    else
                    {
                        string ContentType = "application/soap+xml";
                        if ((((string)((FEncoding != null) ? FEncoding : ""))).Length > 0)
                            ContentType += "; charset=" + FEncoding;
                        if (FSOAPActionIsSet || (((string)((FSOAPAction != null) ? FSOAPAction : ""))).Length > 0)
                            ContentType += "; action=\"" + FSOAPAction + "\"";
                        FHTTPClient.RequestParameters.ContentType = ContentType;
                    }
                    FHTTPStatusCode = FHTTPClient.Post(FURL, MsgStream, false);
                }
                catch (Exception)
                {
                    // On a failed post the half-filled response stream is freed, so no partial
                    // reply is left visible before the exception propagates.
                    object r = FResponseStream;
                    SBUtils.__Global.FreeAndNil(ref r);
                    FResponseStream = (MemoryStream)r;
                    throw;
                }
            }
            finally
            {
				object o = MsgStream;
				SBUtils.__Global.FreeAndNil(ref o);
				MsgStream = (MemoryStream)o;
            }
			// Runs only after a successful post; a status code outside 2xx and 5xx makes it throw.
			ProcessReply();
		}

		public void SendSOAPMessage()
		{
			SendMessage();
		}
		
		/// <summary>
		/// Wraps a single attachment in a temporary part list, freed afterwards; CloseStream is
		/// passed to the part unchanged.
		/// </summary>
		public void SendMessageWithAttachment(string PrimaryMessageID, string ContentID, string ContentType, Stream ContentStream, bool CloseStream)
		{
			TElHTTPMultipartList PartsList = new TElHTTPMultipartList();
			try
			{
				PartsList.AddContentStream(ContentID, ContentType, ContentStream, CloseStream);
				SendMessageWithAttachments(PrimaryMessageID, "", "", PartsList);
			}
			finally
			{
				object o = PartsList;
				SBUtils.__Global.FreeAndNil(ref o);
				PartsList = (TElHTTPMultipartList)o;
			}
		}
		
		public void SendMessageWithAttachments(string PrimaryMessageID, TElHTTPMultipartList PartsList)
		{
			SendMessageWithAttachments(PrimaryMessageID, "", "", PartsList);
		}
		
		/// <summary>
		/// Posts a multipart/related request whose first part is the envelope and whose later parts
		/// come from PartsList. PrimaryMessageID serves as both the envelope part's Content-ID and
		/// the start reference.
		/// </summary>
		public void SendMessageWithAttachments(string PrimaryMessageID, string RelatedStartInfo, string RelatedType, TElHTTPMultipartList PartsList)
		{
			if (FXMLDocument == null || FSOAPMessage == null)
				GenerateMessage();
			ClearResponse();
			if (FHTTPClient == null)
				throw new EElXMLSOAPError(729858, "HTTPClient is missing");
			if (PartsList == null)
				throw new EElXMLSOAPError(729859, "Invalid PartsList parameter");
			MemoryStream MsgStream = null;
			string MessageContentType = "";
			string RelatedType_ = RelatedType;
            try
            {
                MsgStream = new MemoryStream();
                FXMLDocument.SaveToStream(MsgStream, 0, FEncoding);
                MsgStream.Position = 0;
                FResponseStream = new MemoryStream();
                try
                {
                    FHTTPClient.OutputStream = FResponseStream;
                    if (FSOAPVersion == 1)
                    {
                        MessageContentType = "text/xml";
                        // RelatedType defaults to the bare media type, taken before the charset is
                        // appended, so it never carries a charset parameter.
                        if ((((string)((RelatedType_ != null) ? RelatedType_ : ""))).Length == 0)
                            RelatedType_ = MessageContentType;
                        if ((((string)((FEncoding != null) ? FEncoding : ""))).Length > 0)
                            MessageContentType += "; charset=" + FEncoding;
                        if (FSOAPActionIsSet || (((string)((FSOAPAction != null) ? FSOAPAction : ""))).Length > 0)
                            TElHTTPUtils.SetHeaderByName(FHTTPClient.RequestParameters.CustomHeaders, "SOAPAction", FSOAPAction);
                    }
                    else
                    {
                        MessageContentType = "application/soap+xml";
                        if ((((string)((RelatedType_ != null) ? RelatedType_ : ""))).Length == 0)
                            RelatedType_ = MessageContentType;
                        if ((((string)((FEncoding != null) ? FEncoding : ""))).Length > 0)
                            MessageContentType += "; charset=" + FEncoding;
                        // Here the action goes into the envelope part's content type, not the HTTP
                        // request's Content-Type.
                        if (FSOAPActionIsSet || (((string)((FSOAPAction != null) ? FSOAPAction : ""))).Length > 0)
                            MessageContentType += "; action=\"" + FSOAPAction + "\"";
                    }
                    TElHTTPMultipartPart Part = new TElHTTPMultipartPart();
                    // The envelope is inserted at index 0 so it is the first part. CloseStream
                    // stays false because MsgStream is freed by this method's finally block.
                    PartsList.Insert(0, Part);
                    Part.ContentID = PrimaryMessageID;
                    Part.ContentType = MessageContentType;
                    Part.ContentTransferEncoding = "8bit";
                    Part.Stream = MsgStream;
                    Part.CloseStream = false;
                    try
                    {
                        FHTTPStatusCode = FHTTPClient.PostMultipart(FURL, TSBHTTPMultipartMode.hmpRelated, PrimaryMessageID, RelatedStartInfo, RelatedType_, PartsList);
                    }
                    finally
                    {
                        // Removes the inserted part even when the post fails, leaving the caller's
                        // list as it was passed in.
                        PartsList.Delete(0);
                    }
                }
                catch (Exception)
                {
                    object r = FResponseStream;
                    SBUtils.__Global.FreeAndNil(ref r);
                    FResponseStream = (MemoryStream)r;
                    throw;
                }
            }
            finally
            {
				object o = MsgStream;
				SBUtils.__Global.FreeAndNil(ref o);
				MsgStream = (MemoryStream)o;
				SBUtils.__Global.ReleaseString(ref MessageContentType);
				SBUtils.__Global.ReleaseString(ref RelatedType_);
			}
			ProcessReply();
		}
		
		public int AddParameter(TElXMLSOAPCustomParameter Param)
		{
			return FRootParameter.Add(Param);
		}
		
		/// <summary>
		/// Takes OperationNamespaceURI at call time, so that property must be set before parameters
		/// are added. NEL normalisation defaults to true.
		/// </summary>
		public int AddStringParameter(string ParamName, string Value)
		{
			return AddStringParameter(ParamName, this.OperationNamespaceURI, Value, true);
		}
		
		/// <summary>
		/// Unlike the four-argument overload, this one always normalises NEL.
		/// </summary>
		public int AddStringParameter(string ParamName, string ParamNamespaceURI, string Value)
		{
			return FRootParameter.AddString(ParamName, ParamNamespaceURI, Value, true);
		}

		public int AddStringParameter(string ParamName, string ParamNamespaceURI, string Value, bool NormalizeNEL)
		{
			return FRootParameter.AddString(ParamName, ParamNamespaceURI, Value, NormalizeNEL);
		}

		/// <summary>
		/// This and the other two-argument Add methods put the parameter in the current
		/// OperationNamespaceURI and return its index in the root parameter.
		/// </summary>
		public int AddBooleanParameter(string ParamName, bool Value)
		{
			return AddBooleanParameter(ParamName, this.OperationNamespaceURI, Value);
		}
		
		public int AddBooleanParameter(string ParamName, string ParamNamespaceURI, bool Value)
		{
			return FRootParameter.AddBoolean(ParamName, ParamNamespaceURI, Value);
		}
		
		public int AddIntegerParameter(string ParamName, Int32 Value)
		{
			return AddIntegerParameter(ParamName, this.OperationNamespaceURI, Value);
		}
		
		public int AddIntegerParameter(string ParamName, string ParamNamespaceURI, Int32 Value)
		{
			return FRootParameter.AddInteger(ParamName, ParamNamespaceURI, Value);
		}

		public int AddInt64Parameter(string ParamName, Int64 Value)
		{
			return AddInt64Parameter(ParamName, this.OperationNamespaceURI, Value);
		}
		
		public int AddInt64Parameter(string ParamName, string ParamNamespaceURI, Int64 Value)
		{
			return FRootParameter.AddInt64(ParamName, ParamNamespaceURI, Value);
		}
		
		public int AddDoubleParameter(string ParamName, double Value)
		{
			return AddDoubleParameter(ParamName, this.OperationNamespaceURI, Value);
		}
		
		public int AddDoubleParameter(string ParamName, string ParamNamespaceURI, double Value)
		{
			return FRootParameter.AddDouble(ParamName, ParamNamespaceURI, Value);
		}

		public int AddDateTimeParameter(string ParamName, DateTime Value)
		{
			return AddDateTimeParameter(ParamName, this.OperationNamespaceURI, Value);
		}
		
		public int AddDateTimeParameter(string ParamName, string ParamNamespaceURI, DateTime Value)
		{
			return FRootParameter.AddDateTime(ParamName, ParamNamespaceURI, Value);
		}

		public int AddBase64BinaryParameter(string ParamName, byte[] Value)
		{
			return AddBase64BinaryParameter(ParamName, this.OperationNamespaceURI, Value);
		}
		
		public int AddBase64BinaryParameter(string ParamName, string ParamNamespaceURI, byte[] Value)
		{
			return FRootParameter.AddBase64Binary(ParamName, ParamNamespaceURI, Value);
		}
		
		public int AddCompoundParameter(string ParamName)
		{
			return AddCompoundParameter(ParamName, this.OperationNamespaceURI);
		}

		public int AddCompoundParameter(string ParamName, string ParamNamespaceURI)
		{
			return FRootParameter.AddCompound(ParamName, ParamNamespaceURI);
		}

		/// <summary>
		/// Indices of later parameters shift down after a delete, so indices saved from the Add
		/// methods may no longer be valid.
		/// </summary>
		public void DeleteParameter(int Index)
		{
			FRootParameter.Delete(Index);
		}

		/// <summary>
		/// Null until GenerateMessage or LoadMessage runs, and again after Clear.
		/// </summary>
		public TElXMLDOMDocument XMLDocument
		{
			get {
				return FXMLDocument;
			}
		}

		public TElXMLSOAPMessage SOAPMessage
		{
			get {
				return FSOAPMessage;
			}
		}

		/// <summary>
		/// Read by GenerateMessage and by both send methods; changing it after a message is built
		/// does not rebuild the envelope.
		/// </summary>
		public short SOAPVersion
		{
			get {
				return FSOAPVersion;
			}
			set {
				FSOAPVersion = value;
			}
		}

		public string SOAPPrefix
		{
			get {
				return FSOAPPrefix;
			}
			set {
				FSOAPPrefix = value;
			}
		}
		
		/// <summary>
		/// Entries here are written as xmlns declarations on the envelope by GenerateMessage.
		/// </summary>
		public TElXMLNamespaceMap MessageNamespaces
		{
			get {
				return FMessageNSMap;
			}
		}

		public string OperationName
		{
			get {
				return FOperationName;
			}
			set {
				FOperationName = value;
			}
		}

		public string OperationNamespaceURI
		{
			get {
				return FOperationNamespaceURI;
			}
			set {
				FOperationNamespaceURI = value;
			}
		}

		public string OperationResponseName
		{
			get {
				return FOperationResponseName;
			}
			set {
				FOperationResponseName = value;
			}
		}

		public string OperationResponseNamespaceURI
		{
			get {
				return FOperationResponseNamespaceURI;
			}
			set {
				FOperationResponseNamespaceURI = value;
			}
		}

		public string Encoding
		{
			get {
				return FEncoding;
			}
			set {
				FEncoding = value;
			}
		}

		public string SOAPAction
		{
			get {
				return FSOAPAction;
			}
			set {
				SetSOAPAction(value);
			}
		}

		public TElXMLSOAPCompoundParameter RootParameter
		{
			get {
				return FRootParameter;
			}
		}

		public int ParameterCount
		{
			get {
				return GetParameterCount();
			}
		}
		
		/// <summary>
		/// IndexerName exposes this indexer as "Parameters" to other .NET languages.
		/// </summary>
		[IndexerName("Parameters")]
		public TElXMLSOAPCustomParameter this[int Index]
		{
			get {
				return GetParameter(Index);
			}
		}
		
		public string get_ParameterNames(int Index)
		{
			return GetParameterName(Index);
		}
		
		public string get_ParameterValues(int Index)
		{
			return GetParameterValue(Index);
		}
		
		public int HTTPStatusCode
		{
			get {
				return FHTTPStatusCode;
			}
		}
		
		/// <summary>
		/// Setting an earlier stage skips later parsing. For example, XMLDocument leaves
		/// ResponseSOAPMessage, faults and response parameters empty.
		/// </summary>
		public TSBXMLSOAPResponseType ExpectedResponseType
		{
			get {
				return FExpectedResponseType;
			}
			set {
				FExpectedResponseType = value;
			}
		}
		
		public TSBXMLSOAPResponseType ResponseType
		{
			get {
				return FResponseType;
			}
		}
		
		/// <summary>
		/// Holds the raw reply until ClearResponse, Clear, or the next send frees it.
		/// </summary>
		public MemoryStream ResponseStream
		{
			get {
				return FResponseStream;
			}
		}
		
		public TElXMLDOMDocument ResponseXMLDocument
		{
			get {
				return FResponseXMLDocument;
			}
		}
		
		public TElXMLSOAPMessage ResponseSOAPMessage
		{
			get {
				return FResponseSOAPMessage;
			}
		}
		
		/// <summary>
		/// Null for fault replies and for replies processed only up to the document stage.
		/// </summary>
		public TElXMLDOMElement OperationResponseXMLElement
		{
			get {
				return FOperationResponseXMLElement;
			}
		}
		
		public TElXMLSOAPCompoundParameter ResponseRootParameter
		{
			get {
				return FResponseRootParameter;
			}
		}
		
		public int ResponseParameterCount
		{
			get {
				return GetResponseParameterCount();
			}
		}

		public TElXMLSOAPCustomParameter get_ResponseParameters(int Index)
		{
			return GetResponseParameter(Index);
		}
		
		public string get_ResponseParameterNames(int Index)
		{
			return GetResponseParameterName(Index);
		}
		
		public string get_ResponseParameterValues(int Index)
		{
			return GetResponseParameterValue(Index);
		}
		
		public int FaultCount
		{
			get {
				return GetFaultCount();
			}
		}
		
		public TElXMLSOAPFault get_Faults(int Index)
		{
			return GetFault(Index);
		}
		
		public string FaultActor
		{
			get {
				return GetFaultActor();
			}
		}
		
		public string FaultCode
		{
			get {
				return GetFaultCode();
			}
		}
		
		public string FaultString
		{
			get {
				return GetFaultString();
			}
		}
		
		/// <summary>
		/// Any send without a client raises EElXMLSOAPError.
		/// </summary>
		public TElHTTPSClient HTTPClient
		{
			get {
				return FHTTPClient;
			}
			set {
				SetHTTPClient(value);
			}
		}

		public string URL
		{
			get {
				return FURL;
			}
			set {
				FURL = value;
			}
		}

		/// <summary>
		/// Attaching a handler to this event or to OnFormatText makes CreateFormatter return a
		/// formatter for GenerateMessage.
		/// </summary>
		public event TSBXMLFormatElementEvent OnFormatElement
		{
			add {
				FOnFormatElement = Delegate.Combine(FOnFormatElement, value) as TSBXMLFormatElementEvent;
			}
			remove {
				FOnFormatElement = Delegate.Remove(FOnFormatElement, value) as TSBXMLFormatElementEvent;
			}
		}

		public event TSBXMLFormatTextEvent OnFormatText
		{
			add {
				FOnFormatText = Delegate.Combine(FOnFormatText, value) as TSBXMLFormatTextEvent;
			}
			remove {
				FOnFormatText = Delegate.Remove(FOnFormatText, value) as TSBXMLFormatTextEvent;
			}
		}
    }
}
