/*
 * Holds the SAML binding URIs, the numeric binding codes, error messages and form markers shared
 * by the binding classes, plus a few helpers. ParseHTTPParameters splits a query string into its
 * name=value pieces. Base64EncodeStream encodes one stream into another in chunks. DecodeParam
 * decodes a parameter value in one of two ways. FindZero scans a buffer for a zero byte.
 */
using System;
using System.Text;
using System.IO;

using SBUtils;

using SBConstants;
using SBTypes;
using SBEncoding;

using SBXMLUtils;

using SBStringList;
using SBPEM;

namespace SBXMLSAMLBind
{
    public class __Global
    {
        public const string samlBindingSOAP = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
        public const string samlBindingPAOS = "urn:oasis:names:tc:SAML:2.0:bindings:PAOS";
        public const string samlBindingRedirect = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
        public const string samlBindingPOST = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
        public const string samlBindingHTTPArtifact = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
        public const string samlRedirectBindingEncodingDeflate = "urn:oasis:names:tc:SAML:2.0:bindings:URL-Encoding:DEFLATE";

        internal const string SAssignSignerHandler = "You should assign OnRedirectBinderSign event handler";
        internal const string SRelayStateLenExceeded = "Relay state must not exceed 80 bytes";
        internal const string SArtifactPartLenExceeded = "Artifact part must be 20 bytes long";
        internal const string SWrongArtifactFormat = "Wrong artifact format";
        internal const string SNotImplemented = "Not implemented";
        internal const string SWrongRedirectFormat = "Wrong redirect data format";
        internal const string SWrongRedirectSignature = "Wrong redirect signature";
        internal const string SOnParseFormHandlerMissing = "OnParseForm event handler missing";
        internal const string SWrongForm = "Wrong HTML form format";
        internal const string SUnknownSignAlg = "Unknown signing algorithm";
        internal const string SNoKeyMaterial = "No key material set for signing procedure";
        /// <summary>
        /// HTML page with the placeholders %URL%, %RelayState%, %SAMLType% and %SAML% for the
        /// target, relay state, field name and message. The onload script borrows submit from a
        /// newly created form and calls it on the form with id sbb, so the page posts itself on
        /// load. The Continue button lets the user post it by hand.
        /// </summary>
        internal const string SFormTemplate = "<html><head></head><body onload=\"document.createElement('form').submit.call(document.getElementById('sbb'))\"><form " +
              "id=\"sbb\" name=\"sbb\" action=\"%URL%\" method=\"post\">" +
              "<input type=\"hidden\" name=\"RelayState\" value=\"%RelayState%\"/>" +
              "<input type=\"hidden\" name=\"%SAMLType%\" value=\"%SAML%\"/>" +
              "<input type=\"submit\" value=\"Continue\"/></form></body></html>";

        /// <summary>
        /// Form start and end markers appear in lower and upper case so both spellings of the tag
        /// can be matched. The =\"SAML...\" strings match a quoted attribute value, while the _P
        /// strings match a query-parameter prefix.
        /// </summary>
        internal const string SB_FORM_START_L_STR = "<form ";
        internal const string SB_FORM_START_H_STR = "<FORM ";
        internal const string SB_FORM_END_L_STR = "</form>";
        internal const string SB_FORM_END_H_STR = "</FORM>";
        internal const string SB_SAML_RESP_STR = "=\"SAMLResponse\"";
        internal const string SB_SAML_REQ_STR = "=\"SAMLRequest\"";
        internal const string SB_SAML_RESP_P_STR = "SAMLResponse=";
        internal const string SB_SAML_REQ_P_STR = "SAMLRequest=";

        /// <summary>
        /// The same markers as above, held as byte arrays.
        /// </summary>
        internal static TByteArrayConst SB_FORM_START_L = "<form ";
        internal static TByteArrayConst SB_FORM_START_H = "<FORM ";
        internal static TByteArrayConst SB_FORM_END_L = "</form>";
        internal static TByteArrayConst SB_FORM_END_H = "</FORM>";
        internal static TByteArrayConst SB_SAML_RESP = "=\"SAMLResponse\"";
        internal static TByteArrayConst SB_SAML_REQ = "=\"SAMLRequest\"";
        internal static TByteArrayConst SB_SAML_RESP_P = "SAMLResponse=";
        internal static TByteArrayConst SB_SAML_REQ_P = "SAMLRequest=";

        /// <summary>
        /// Bit masks for the flag byte of a GZIP header. RESERVED (0xE0) covers bits 5 to 7, which
        /// none of the other masks use.
        /// </summary>
        internal const int HEAD_CRC = 2;
        internal const int EXTRA_FIELD = 4;
        internal const int ORIG_NAME = 8;
        internal const int COMMENT = 16;
        internal const int RESERVED = 0xE0;

        public const string SCannotParseGZHeader = "Invalid GZIP header.";
        public const string SCannotInflateCompressedData = "Cannot inflate compressed data.";

        /// <summary>
        /// Drops a single leading '?' and adds each '&amp;'-separated piece to Output as it stands,
        /// without decoding it. For example, "?a=1&amp;b=2" adds "a=1" and "b=2". The tokenizer is
        /// freed in finally even if tokenizing throws.
        /// </summary>
        public static void ParseHTTPParameters(string S, SBStringList.TElStringList Output)
        {
            string SS = null;
            SBStringList.TElStringTokenizer Tokenizer = null;

            try
            {
                if (S != null && S.Length > 0 && S[0] == '?')
                    S = SBStrUtils.__Global.StringSubstring(S, 1);

                Tokenizer = new SBStringList.TElStringTokenizer();
                Tokenizer.Delimiters = "&";
                Tokenizer.SourceString = S;
                while (Tokenizer.GetNext(ref SS))
                    Output.Add(SS);
            }
            finally
            {
                object Tmp = Tokenizer;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                Tokenizer = Tmp as SBStringList.TElStringTokenizer;
            }
        }

        /// <summary>
        /// Each binding code is a distinct single bit. sbtNone is 0x01, not zero, so a test for "no
        /// binding" must compare against sbtNone.
        /// </summary>
        public const short sbtNone = 0x01;
        public const short sbtSOAP = 0x02;
        public const short sbtPAOS = 0x04;
        public const short sbtRedirect = 0x08;
        public const short sbtPOST = 0x10;
        public const short sbtArtifact = 0x20;

        /// <summary>
        /// Reads Input in 100 KB chunks until Read returns 0. Each chunk goes into a buffer sized
        /// by B64EstimateEncodedSize. LenMax goes in as that buffer's capacity and comes back as
        /// the count actually written. emNone means the output has no line breaks.
        /// </summary>
        internal static void Base64EncodeStream(System.IO.Stream Input, System.IO.Stream Output)
        {
            TSBBase64Context Context;
            byte[] Buffer = null;
            byte[] Buffer2 = null;
            int Len, LenMax;

            Context = new TSBBase64Context();
            SBPEM.__Global.B64InitializeEncoding(ref Context, 0, TSBEOLMarker.emNone, false);

            SBUtils.__Global.SetLength(ref Buffer, 102400);
            do
            {
                Len = Input.Read(Buffer, 0, Buffer != null ? Buffer.Length : 0);
                if (Len > 0)
                {
                    LenMax = SBPEM.__Global.B64EstimateEncodedSize(Context, Len);
                    SBUtils.__Global.SetLength(ref Buffer2, LenMax);

                    SBPEM.__Global.B64Encode(ref Context, Buffer, 0, Len, ref Buffer2, 0, ref LenMax);
                    Output.Write(Buffer2, 0, LenMax);

                    SBUtils.__Global.ReleaseArray(ref Buffer2);
                }
            }
            while (Len != 0);

            // The first finalize call gets an empty buffer with LenMax 0, so that LenMax reports
            // how much trailing output remains. The buffer is then sized to that count and the
            // call is repeated to produce it.
            LenMax = 0;
            SBUtils.__Global.SetLength(ref Buffer2, 0);
            SBPEM.__Global.B64FinalizeEncoding(ref Context, ref Buffer2, 0, ref LenMax);
            SBUtils.__Global.SetLength(ref Buffer2, LenMax);
            SBPEM.__Global.B64FinalizeEncoding(ref Context, ref Buffer2, 0, ref LenMax);
            if (LenMax > 0)
                Output.Write(Buffer2, 0, LenMax);

            SBUtils.__Global.ReleaseArray(ref Buffer2);
        }

        /// <summary>
        /// URL-decodes first. Only if that leaves the text unchanged are XML entities decoded
        /// instead, so a value gets one decoding, never both. For example, "a%3Db" becomes "a=b",
        /// while "a&amp;amp;b" passes the URL step unchanged and becomes "a&amp;b".
        /// </summary>
        internal static string DecodeParam(string S)
        {
            string Result = SBEncoding.__Global.URLDecode(S, false);
            if (SBStrUtils.__Global.StringEquals(S, Result))
                Result = SBXMLUtils.__Global.DecodeXMLEntities(S);
            return Result;
        }

        /// <summary>
        /// Returns the index of the first zero byte at or after StartOffset. If there is none, it
        /// returns Buf.Length; for a null Buf it returns StartOffset. For example, {5,0,7} with
        /// offset 0 gives 1.
        /// </summary>
        internal static int FindZero(byte[] Buf, int StartOffset)
        {
            int Index = StartOffset;
            while (Buf != null && Index < Buf.Length && Buf[Index] != 0)
                Index++;

            return Index;
        }
    }

    /// <summary>
    /// Exposes the same constants and helpers under the name Unit.
    /// </summary>
    public class Unit : __Global { } // end of Unit
}
