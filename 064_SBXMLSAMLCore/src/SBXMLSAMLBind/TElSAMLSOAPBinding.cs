/*
 * Wraps a SAML message DOM in a SOAP envelope and unwraps the body content from received SOAP
 * text. Requests and responses are handled alike. Detect classifies a SOAP string by the name of
 * its single body entry. Version sets the envelope version for the next save, and OnBeforeEnvelope
 * can edit the finished envelope before it is serialized. Each method creates its own document and
 * SOAP message objects and frees them in finally blocks.
 */
using System;

using SBUtils;

using SBXMLCore;
using SBXMLSOAP;

using System.IO;
using SBXMLUtils;

namespace SBXMLSAMLBind
{
    public class TElSAMLSOAPBinding : TElSAMLBinding
    {
        /// <summary>
        /// Passed to CreateEnvelope on each save; the constructor sets it to 1.
        /// </summary>
        private short FVersion;
        private TSBSAMLBeforeSOAPEnvelope FOnBeforeEnvelope;

        public TElSAMLSOAPBinding() : base()
        {
            FVersion = 1;
        }


        public override void Destroy()
        {
            base.Destroy();
        }

        public override string GetName()
        {
            return "SOAP";
        }

        /// <summary>
        /// Parses Buf as a SOAP message and, only when the body has exactly one entry, sets Proto
        /// to that entry's node name. "Response" is checked first, so "samlp:ArtifactResponse"
        /// gives sdtResponse, while "samlp:ArtifactResolve" (which has "Resolve" but no "Request")
        /// gives sdtRequest. Any parse or envelope error is swallowed and yields sdtNone. Proto can
        /// be set even when the result is sdtNone.
        /// </summary>
        public static TSBSAMLDataType Detect(string Buf, out string Proto)
        {
            TElXMLDOMDocument Document = null;
            SBXMLCore.TElXMLDOMElement RootElement = null;
            TElXMLSOAPMessage SOAPMsg = null;
            object Tmp;

            TSBSAMLDataType Result = TSBSAMLDataType.sdtNone;
            Proto = null;

            try
            {
                Document = new SBXMLCore.TElXMLDOMDocument();
                RootElement = SBXMLUtils.__Global.ParseElementFromXMLString(Buf, Document);

                SOAPMsg = new TElXMLSOAPMessage(null);
                try
                {
                    SOAPMsg.LoadFromXML(RootElement);
                    if (SOAPMsg.Envelope.Body.EntryCount == 1)
                    {
                        Proto = SOAPMsg.Envelope.Body[0].XMLElement.NodeName;
                        if (SBStrUtils.__Global.StringIndexOf(Proto, "Response") >= 0)
                            Result = TSBSAMLDataType.sdtResponse;
                        else if (SBStrUtils.__Global.StringIndexOf(Proto, "Request") >= 0 || SBStrUtils.__Global.StringIndexOf(Proto, "Resolve") >= 0)
                            Result = TSBSAMLDataType.sdtRequest;
                    }
                }
                finally
                {
                    Tmp = SOAPMsg;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    SOAPMsg = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Tmp = Document;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                Document = null;
            }

            return Result;
        }

        public override string SaveRequest(TElXMLDOMDocument Doc)
        {
            TElXMLSOAPMessage SOAPMsg = new TElXMLSOAPMessage(null);
            string s, Result;
            TElXMLDOMDocument HeaderDocument = null;
            SBXMLCore.TElXMLDOMElement Element;
            object Tmp;

            try
            {
                // The unwrapped message is serialized canonically and handed to OnXMLPrepared
                // before any SOAP wrapping is added.
                s = Doc.DocumentElement.GetOuterXMLCanonical(0);
                DoXMLPrepared(s);
                SBUtils.__Global.ReleaseString(ref s);

                // The envelope lives in HeaderDocument, so the message is cloned into the body's
                // owner document before it is appended there.
                HeaderDocument = new TElXMLDOMDocument();
                try
                {
                    SOAPMsg.CreateEnvelope(HeaderDocument, FVersion);
                    SOAPMsg.Envelope.CreateHeader();
                    SOAPMsg.Envelope.CreateBody();

                    Element = Doc.DocumentElement.CloneNode(true, SOAPMsg.Envelope.Body.XMLElement.OwnerDocument) as SBXMLCore.TElXMLDOMElement;
                    SOAPMsg.Envelope.Body.XMLElement.AppendChild(Element);

                    // The handler sees the finished envelope with header, body and message, so
                    // anything it changes appears in the returned text.
                    if (FOnBeforeEnvelope != null)
                        FOnBeforeEnvelope(this, SOAPMsg);

                    // Serialized into a string before finally frees HeaderDocument, so the result
                    // does not depend on the freed DOM.
                    Result = SOAPMsg.Envelope.XMLElement.GetOuterXMLCanonical(1);
                }
                finally
                {
                    Tmp = HeaderDocument;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    HeaderDocument = null;
                }
            }
            finally
            {
                Tmp = SOAPMsg;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                SOAPMsg = null;
            }

            return Result;
        }

        /// <summary>
        /// Responses use the same wrapping as requests.
        /// </summary>
        public override string SaveResponse(TElXMLDOMDocument Doc)
        {
            return SaveRequest(Doc);
        }

        /// <summary>
        /// First tries to parse the text directly. If that throws, it loads the string's bytes
        /// through a stream and uses the document element instead. If the fallback also fails, the
        /// exception propagates after the document is freed.
        /// </summary>
        public override string LoadRequest(string Request)
        {
            TElXMLDOMDocument Document = null;
            TElXMLSOAPMessage SOAPMsg = null;
            SBXMLCore.TElXMLDOMElement Element = null;
            string Result;
            object Tmp;

            Document = new TElXMLDOMDocument();
            try
            {
                try
                {
                    Element = SBXMLUtils.__Global.ParseElementFromXMLString(Request, Document);
                }
                catch (Exception)
                {
                    System.IO.MemoryStream TmpStream = new System.IO.MemoryStream();
                    try
                    {
                        byte[] Cp = SBUtils.__Global.BytesOfString(Request);
                        TmpStream.Write(Cp, 0, Cp.Length);
                        TmpStream.Position = 0;
                        // The stream already holds a copy of the bytes, so the array can be
                        // released before loading.
                        SBUtils.__Global.ReleaseArray(ref Cp);

                        Document.LoadFromStream(TmpStream);
                        Element = Document.DocumentElement;
                    }
                    finally
                    {
                        Tmp = TmpStream;
                        SBUtils.__Global.FreeAndNil(ref Tmp);
                        TmpStream = null;
                    }
                }

                SOAPMsg = new TElXMLSOAPMessage(null);
                try
                {
                    SOAPMsg.LoadFromXML(Element);

                    // Returns the body's inner XML, meaning the body's children as text without
                    // the Body element itself.
                    Result = SOAPMsg.Envelope.Body.XMLElement.InnerXML;
                }
                finally
                {
                    Tmp = SOAPMsg;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    SOAPMsg = null;
                }
            }
            finally
            {
                Tmp = Document;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                Document = null;
            }
            return Result;
        }
        public override string LoadResponse(string Response)
        {
            return LoadRequest(Response);
        }

        /// <summary>
        /// Read only when SaveRequest builds an envelope, so a change affects the next save.
        /// </summary>
        public short Version
        {
            get
            {
                return FVersion;
            }
            set
            {
                FVersion = value;
            }
        }
    
        public event TSBSAMLBeforeSOAPEnvelope OnBeforeEnvelope
        {
            add { FOnBeforeEnvelope = System.Delegate.Combine(FOnBeforeEnvelope, value) as TSBSAMLBeforeSOAPEnvelope; }
            remove { FOnBeforeEnvelope = System.Delegate.Remove(FOnBeforeEnvelope, value) as TSBSAMLBeforeSOAPEnvelope; }
        }
    } // end of TElSAMLSOAPBinding
}
