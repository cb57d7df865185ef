/*
 * Carries SAML messages over HTTP POST in one of two modes. In client mode (the default), Save
 * base64-encodes the canonical XML into an auto-submitting HTML form, and Load reads a URL-encoded
 * parameter list and base64-decodes the SAMLRequest or SAMLResponse value. In the other mode, Save
 * builds a URL-encoded body from Body and RelayState, and Load pulls the action URL, the raw body
 * and the relay state out of an HTML form, through OnParseForm when a handler is set or through a
 * built-in scanner otherwise. URL, Body and RelayState are shared state, so after a Load they hold
 * the last parsed values. The static Detect method classifies a raw buffer as request or response
 * and reports the root element's local name.
 */
using System;
using System.IO;
using System.Text;
using SBXMLSAMLProtocol;
using SBXMLSAMLCore;
using SBXMLCore;
using SBStringList;
using SBXMLUtils;
using SBEncoding;
using SBUtils;
using SBStrUtils;
using SBConstants;

namespace SBXMLSAMLBind
{
	public class TElSAMLPOSTBinding : TElSAMLBinding 
	{
		private string FURL;
		private string FRelayState;
		private string FFormTemplate;
		private string FBody;
		private TSBSAMLPOSTBindingMode FMode;

		private TSBSAMLPOSTBindingParseForm FOnParseForm;

		#region Internal functions

		/// <summary>
		/// QS is the form field name, SAMLRequest or SAMLResponse. In client mode the document is
		/// used and Body is ignored; in the other mode Doc is ignored and the already-set Body is
		/// sent.
		/// </summary>
		private string Save(TElXMLDOMDocument Doc, string QS)
		{
			string Result;

			if (FMode == TSBSAMLPOSTBindingMode.spmClient)
			{
				MemoryStream InStream = new MemoryStream();

				try
				{
					string Str = Doc.DocumentElement.GetOuterXMLCanonical(1);

					DoXMLPrepared(Str);

					byte[] Buffer = SBStrUtils.__Global.StrToUTF8(Str);
					SBUtils.__Global.ReleaseString(ref Str);
					InStream.Write(Buffer, 0, (Buffer == null) ? 0 : Buffer.Length);
					SBUtils.__Global.ReleaseArray(ref Buffer);

					// Both streams are rewound after writing so that the next reader starts at
					// byte 0.
					InStream.Position = 0;
					MemoryStream OutStream = new MemoryStream();

					try
					{
						__Global.Base64EncodeStream(InStream, OutStream);

						OutStream.Position = 0;

						Str = SBXMLSAMLCore.__Global.StreamToStr(OutStream);

						// URL and relay state go into attribute values, so they are HTML-encoded.
						// The base64 text is inserted as is, since its alphabet contains no
						// characters that need HTML escaping.
						Result = FFormTemplate;
						Result = SBStrUtils.__Global.StringReplace(Result, "%URL%", System.Net.WebUtility.HtmlEncode(FURL));
						Result = SBStrUtils.__Global.StringReplace(Result, "%RelayState%", System.Net.WebUtility.HtmlEncode(FRelayState));
						Result = SBStrUtils.__Global.StringReplace(Result, "%SAMLType%", QS);
						Result = SBStrUtils.__Global.StringReplace(Result, "%SAML%", Str);

						SBUtils.__Global.ReleaseString(ref Str);
					}
					finally
					{
						object OutObj = OutStream;
						SBUtils.__Global.FreeAndNil(ref OutObj);
					}
				}
				finally
				{
					object InObj = InStream;
					SBUtils.__Global.FreeAndNil(ref InObj);
				}
			}
			else
			{
				// For example, Body "abc" and RelayState "xyz" give
				// "SAMLResponse=abc&RelayState=xyz" after URL-encoding each value. The RelayState
				// pair is left out when the relay state is null or empty.
				Result = QS + "=" + SBEncoding.__Global.URLEncode(FBody);
				if (((FRelayState == null) ? 0 : FRelayState.Length) > 0)
					Result = Result + "&RelayState=" + SBEncoding.__Global.URLEncode(FRelayState);
			}

			return Result;
		}

		/// <summary>
		/// Returns the message text: decoded XML in client mode, and the raw form value (still
		/// base64) in the other mode.
		/// </summary>
		private string Load(string Input, string QS)
		{
			string Result=default(string);

			if (FMode == TSBSAMLPOSTBindingMode.spmClient)
			{
				// Client input carries no target URL, so any earlier URL is cleared.
				FURL = SBStrUtils.__Global.EmptyString;
				TElStringList HTTPPs = new TElStringList();
				try
				{
					__Global.ParseHTTPParameters(Input, HTTPPs);

					string S = HTTPPs.Value(QS);

					// A missing or empty parameter for QS is rejected before decoding. The value
					// is URL-decoded first and then base64-decoded.
					if (SBStrUtils.__Global.StringIsEmpty(S))
						throw new EElSAMLError("Wrong redirect data format");

                    Result = SBEncoding.__Global.Base64DecodeString(SBEncoding.__Global.URLDecode(S, false));
					SBUtils.__Global.ReleaseString(ref S);
					FRelayState = SBEncoding.__Global.URLDecode(HTTPPs.Value("RelayState"), false);
				}
				finally
				{
					object ListObj = HTTPPs;
					SBUtils.__Global.FreeAndNil(ref ListObj);
				}
			}
			else if (FOnParseForm != null)
			{
				// The handler must fill URL, body and relay state from the input. An empty URL or
				// an empty body after the call is treated as a malformed form.
				FOnParseForm(this, Input, QS, ref FURL, ref FBody, ref FRelayState);
				if (((FURL == null) ? 0 : FURL.Length) == 0 || ((FBody == null) ? 0 : FBody.Length) == 0)
					throw new EElSAMLError("Wrong HTML form format");

				Result = FBody;
			}
			else
			{
				int Offset;
				string formString;
				int finishIdx;
				StringBuilder attrValBuilder;
				bool isBody;
				StringBuilder formValBuilder;
				int tagIdx;
				
                // Only the exact lower-case or upper-case tag text is matched, so mixed case such
                // as "<Form " is not found. The closing tag must come after the opening one.
                Offset = SBStrUtils.__Global.StringIndexOf(Input, "<form ");
                if (Offset < 0)
                {
                    Offset = SBStrUtils.__Global.StringIndexOf(Input, "<FORM ");
                }
				
				if (Offset < 0)
					throw new EElSAMLError("Wrong HTML form format");

                finishIdx = SBStrUtils.__Global.StringIndexOf(Input, "</form>");

				if (finishIdx < 0) 
				{
					finishIdx = SBStrUtils.__Global.StringIndexOf(Input, "</FORM>");
				}

				if (finishIdx < 0)
					throw new EElSAMLError("Wrong HTML form format");
					
				if (finishIdx <= Offset)
					throw new EElSAMLError("Wrong HTML form format");
			
				// formString runs from "<form " up to, but not including, "</form>".
				formString = SBStrUtils.__Global.StringSubstring(Input, Offset, finishIdx - Offset);

				int attrStartIdx = SBStrUtils.__Global.StringIndexOf(formString, "action=\"");
				if (attrStartIdx < 0) 
				{
					attrStartIdx = SBStrUtils.__Global.StringIndexOf(formString, "ACTION=\"");
				}
				
				if (attrStartIdx < 0)
					throw new EElSAMLError("Wrong HTML form format");

				attrValBuilder = new StringBuilder();

				// Skips the 8 characters of action=" so that collection starts at the first
				// character of the value.
				attrStartIdx += 8;
			
				while ((formString[attrStartIdx] != '\"') && (attrStartIdx < finishIdx))
				{
					attrValBuilder.Append(formString[attrStartIdx]);
					attrStartIdx ++;
				}

				// The action value is everything up to the next double quote, passed through
				// DecodeParam.
				FURL = __Global.DecodeParam(attrValBuilder.ToString());

				// Scanning of input tags starts just past the action value.
				int searchIdx = attrStartIdx;

				do
				{
                    tagIdx = SBStrUtils.__Global.StringIndexOf(formString, "<input ", searchIdx);
				    if (tagIdx < 0)
				    {
				        tagIdx = SBStrUtils.__Global.StringIndexOf(formString, "<INPUT ", searchIdx);
				    } 
                    
                    if (tagIdx >= 0)
					{
                        // The tag ends at the first '>' after the 7-character "<input " text; a
                        // tag with no '>' is rejected.
                        searchIdx = SBStrUtils.__Global.StringIndexOf(formString, '>', tagIdx + 7);

						if (searchIdx < 0) 
						{
							throw new EElSAMLError("Wrong HTML form format");
						}
				
						string tagString = SBStrUtils.__Global.StringSubstring(formString, tagIdx, searchIdx - tagIdx);
				
						// A match at index 0 is impossible here because every tag starts with
						// "<input", so > 0 means "found". Tags that mention neither name hit
						// continue, which in this do-while jumps to the tagIdx test and resumes
						// the search after that tag's '>'.
						if (SBStrUtils.__Global.StringIndexOf(tagString, QS) > 0)
						{
							isBody = true;
						}
						else if (SBStrUtils.__Global.StringIndexOf(tagString, "RelayState") > 0)
						{
							isBody = false;
						}
						else 
						{
							continue;
						}
				
						attrStartIdx = SBStrUtils.__Global.StringIndexOf(tagString, "value=\"");
						if (attrStartIdx < 0) 
						{
							attrStartIdx = SBStrUtils.__Global.StringIndexOf(tagString, "VALUE=\"");
						}
					
						if (attrStartIdx < 0)
							throw new EElSAMLError("Wrong HTML form format");

						formValBuilder = new StringBuilder();
				
						// Skips the 7 characters of value=" before collecting up to the closing
						// quote.
						attrStartIdx += 7;
				
						while ((tagString[attrStartIdx] != '\"') && 
							(attrStartIdx < tagString.Length))
						{
							formValBuilder.Append(tagString[attrStartIdx]);
							attrStartIdx ++;
						}
				
						// When several inputs match, the last one wins. The body is kept
						// undecoded, and only a non-empty relay state goes through DecodeParam.
						if (isBody)
						{
							FBody = formValBuilder.ToString();
						}
						else
						{
							FRelayState = formValBuilder.ToString();
						}

						if (!isBody && ((FRelayState == null) ? 0 : FRelayState.Length) > 0)
						{
							FRelayState = __Global.DecodeParam(FRelayState);
						}

						SBUtils.__Global.ReleaseString(ref tagString);
					}
				} 
				while (tagIdx >= 0);
				
				// If no matching input was found, Body keeps whatever value it had before this
				// call.
				Result = FBody;

				SBUtils.__Global.ReleaseString(ref formString);
			}

			return Result;
		}

		#endregion

		#region Frontend

		private void SetRelayState(string Value)
		{
			FRelayState = Value;
		}
		#endregion Frontend

		public TElSAMLPOSTBinding()
		{
			FURL = SBStrUtils.__Global.EmptyString;
			FRelayState = SBStrUtils.__Global.EmptyString;
			// The placeholders %URL%, %RelayState%, %SAMLType% and %SAML% are the ones Save
			// replaces. On page load, script submits the form with id sbb, and the Continue button
			// allows a manual submit.
			FFormTemplate = "<html><head></head><body onload=\"document.createElement('form').submit.call(document.getElementById('sbb'))\"><form id=\"sbb\" name=\"sbb\" action=\"%URL%\" method=\"post\"><input type=\"hidden\" name=\"RelayState\" value=\"%RelayState%\"/><input type=\"hidden\" name=\"%SAMLType%\" value=\"%SAML%\"/><input type=\"submit\" value=\"Continue\"/></form></body></html>"
 
+ "";
			FBody = SBStrUtils.__Global.EmptyString;
			FMode = TSBSAMLPOSTBindingMode.spmClient;
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FURL);
			SBUtils.__Global.ReleaseString(ref FRelayState);
			SBUtils.__Global.ReleaseString(ref FFormTemplate);
			SBUtils.__Global.ReleaseString(ref FBody);
		}
		
		/// <summary>
		/// Returns sdtNone with a null Proto when nothing is recognised. If a form-start marker is
		/// present, the form region is searched for the response marker and then the request
		/// marker. The form is then parsed with a temporary binding to read the root element name
		/// into Proto. Without a form, only the posted-parameter markers are checked, and Proto
		/// stays null. Exceptions raised while parsing the form itself are not caught here.
		/// </summary>
		public static TSBSAMLDataType Detect(byte[] Buf, out string Proto)
		{
			byte[] Arr;

			int Start;
			int Finish;
			TSBSAMLDataType Result = TSBSAMLDataType.sdtNone;

			Proto = null;

			Start = SBStrUtils.__Global.SBPos(__Global.SB_FORM_START_L, Buf, 0);
			if (Start < 0)
				Start = SBStrUtils.__Global.SBPos(__Global.SB_FORM_START_H, Buf, 0);

			if (Start >= 0)
			{
				Finish = SBStrUtils.__Global.SBPos(__Global.SB_FORM_END_L, Buf, 0);
				if (Finish < 0)
					Finish = SBStrUtils.__Global.SBPos(__Global.SB_FORM_END_H, Buf, 0);
				
				if (Finish < 0)
				{
					return Result;
				}

				if (Finish <= Start)
				{
					return Result;
				}
			
				Arr = SBStrUtils.__Global.SBCopy(Buf, Start, Finish - Start);

				Start = SBStrUtils.__Global.SBPos(__Global.SB_SAML_RESP, Arr, 0);
				// The marker must be found past the first byte of the form region, while the
				// posted-parameter checks below accept position 0.
				if (Start > 0)
				{
					Result = TSBSAMLDataType.sdtResponse;
				}
				else
				{
					Start = SBStrUtils.__Global.SBPos(__Global.SB_SAML_REQ, Arr, 0);
					if (Start > 0)
					{
						Result = TSBSAMLDataType.sdtRequest;
					}
				}

				SBUtils.__Global.ReleaseArray(ref Arr);

				if (Result != TSBSAMLDataType.sdtNone)
				{
					TElSAMLPOSTBinding Binding = new TElSAMLPOSTBinding();
					// the mode whose Load parses an HTML form (the default one parses a posted body)
					Binding.Mode = TSBSAMLPOSTBindingMode.spmServer;

					try
					{
						string S = SBUtils.__Global.StringOfBytes(Buf);

						if (Result == TSBSAMLDataType.sdtRequest)
							Binding.LoadRequest(S);
						else
							Binding.LoadResponse(S);
						SBUtils.__Global.ReleaseString(ref S);
					
						TElXMLDOMDocument tempDoc = new TElXMLDOMDocument();
						try
						{
							TElXMLDOMElement elem;
							try
							{
								// The first attempt loads the decoded bytes as a whole document.
								// Any exception leaves elem null, which triggers the string-based
								// fallback below.
								MemoryStream stream = new MemoryStream();
								try
								{
									byte[] bts = SBEncoding.__Global.Base64DecodeArray(Binding.Body);
									stream.Write(bts, 0, (bts == null) ? 0 : bts.Length);
									SBUtils.__Global.ReleaseArray(ref bts);

									stream.Position = 0;
									tempDoc.LoadFromStream(stream);
									elem = tempDoc.DocumentElement;
								}
								finally
								{
									object StreamObj = stream;
									SBUtils.__Global.FreeAndNil(ref StreamObj);
								}
							}
							catch (Exception)
							{
								elem = null;
							}

							if (elem == null)
							{
								try
								{
                                    S = SBEncoding.__Global.Base64DecodeString(Binding.Body);
									elem = SBXMLUtils.__Global.ParseElementFromXMLString(S, tempDoc);
									SBUtils.__Global.ReleaseString(ref S);
								}
								catch (Exception)
								{
									// If the fallback also fails, the detected type is still
									// returned, with Proto left null.
									return Result;
								}
							}

							Proto = elem.LocalName;
						}
						finally
						{
							object DocObj = tempDoc;
							SBUtils.__Global.FreeAndNil(ref DocObj);
						}
					}
					finally
					{
						object BindingObj = Binding;
						SBUtils.__Global.FreeAndNil(ref BindingObj);
					}
				}
			}
			else
			{
				Start = SBStrUtils.__Global.SBPos(__Global.SB_SAML_RESP_P, Buf, 0);
				
				if (Start >= 0)
				{
					Result = TSBSAMLDataType.sdtResponse;
				}
				else 
				{
					Start = SBStrUtils.__Global.SBPos(__Global.SB_SAML_REQ_P, Buf, 0);
					if (Start >= 0)
					{
						Result = TSBSAMLDataType.sdtRequest;
					}
				}
			}

			return Result;
		}

		public override string GetName()
		{
			return "POST";
		}

		public override string SaveRequest(TElXMLDOMDocument Doc)
		{
			// SaveRequest, SaveResponse, LoadRequest and LoadResponse differ only in the field
			// name they pass to Save or Load.
			return Save(Doc, "SAMLRequest");
		}

		public override string SaveResponse(TElXMLDOMDocument Doc)
		{
			return Save(Doc, "SAMLResponse");
		}

		public override string LoadRequest(string Request)
		{
			return Load(Request, "SAMLRequest");
		}

		public override string LoadResponse(string Response)
		{
			return Load(Response, "SAMLResponse");
		}

		public string URL
		{
			get
			{
				return FURL;
			}
			set
			{
				FURL = value;
			}
		}

		public string RelayState
		{
			get
			{
				return FRelayState;
			}
			set
			{
				SetRelayState(value);
			}
		}

		public string FormTemplate
		{
			get
			{
				return FFormTemplate;
			}
			set
			{
				FFormTemplate = value;
			}
		}

		public string Body
		{
			get
			{
				return FBody;
			}
			set
			{
				FBody = value;
			}
		}

		public TSBSAMLPOSTBindingMode Mode
		{
			get
			{
				return FMode;
			}
			set
			{
				FMode = value;
			}
		}

		public event TSBSAMLPOSTBindingParseForm OnParseForm
		{
			add
			{
				FOnParseForm += value;
			}
			remove
			{
				FOnParseForm -= value;
			}
		}
}
}
