/*
 * Runs a client-side SAML Web SSO exchange on top of an HTTPS client. HandleReadyData gathers
 * response body bytes into FSAMLBuf. When a document ends, HandleDocumentEnd inspects those bytes
 * and, depending on the numeric value in FSAMLSettings.State, rewrites the client parameters so
 * the next request POSTs a url-encoded form to another URL. States move 1 → 2 → 3, then either 5 →
 * 6 → 7 or 4 → 5 → 6 → 7, and 7 leads back to 1. HandlePerformExchange advances states 2, 4 and 6
 * once the POST flagged by FInSAMLPost has gone out, and HandleRedirection catches requests
 * carried in a redirect URL.
 */
using System;
using System.IO;

namespace SBXMLSAMLCommon
{
	#region SBHTTPSCommon declarations
	
	public class TElSAMLAdapter : SBHTTPSCommon.TElCustomSAMLAdapter
	{	
		/// <summary>
		/// Holds the WebSSOEnabled switch, the current State and the detected protocol name
		/// (Proto); it is created in the constructor and freed in Destroy.
		/// </summary>
		protected TElSAMLClientSettings FSAMLSettings;
		
		/// <summary>
		/// Response body bytes appended by HandleReadyData; the buffer starts empty and only Reset
		/// empties it again.
		/// </summary>
		protected byte[] FSAMLBuf;

		/// <summary>
		/// Set whenever HandleDocumentEnd or DoSAMLReceive queues a form POST;
		/// HandlePerformExchange clears it and advances the state, so each queued POST moves the
		/// state exactly one step.
		/// </summary>
		protected bool FInSAMLPost;

		protected TSBHTTPSAMLStateChanged FOnSAMLStateChanged;

		protected SBXMLSAMLBind.TSBSAMLPOSTBindingParseForm FOnSAMLParseForm;

		protected TSBHTTPSAMLCredentialsChallenge FOnSAMLCredentialsChallenge;
		
		/// <summary>
		/// The state is stored before the event fires, so a handler reading SAMLSettings.State
		/// already sees the new value.
		/// </summary>
		protected void DoSAMLChangeState(short State)
		{
			FSAMLSettings.State = State;
			if (FOnSAMLStateChanged != null)
			{
				FOnSAMLStateChanged(this, State);
			}
		}
		
		public TElSAMLAdapter() : base()
		{
			FSAMLSettings = new TElSAMLClientSettings();
			FSAMLBuf = SBUtils.__Global.EmptyArray();
		}

		public override void Destroy()
		{
			object __temp1 = FSAMLSettings;
			SBUtils.__Global.FreeAndNil(ref __temp1);
			FSAMLSettings = (TElSAMLClientSettings)__temp1;
			SBUtils.__Global.ReleaseArray(ref FSAMLBuf);
			base.Destroy();
		}

		public override void HandleDocumentEnd(SBHTTPSCommon.TElHTTPSClientParams Param)
		{
			SBXMLSAMLBind.TSBSAMLDataType Type;
			SBXMLSAMLBind.TElSAMLPOSTBinding POST;
			string Request = null;
			string FormRedirect = null;
			string Param1;
			byte[] Param2;

			byte[] Data = null;
			string ParamName = null, ParamValue = null;
			SBStringList.TElStringList Params;
			byte[] ReqURL;
			bool Pair = false;
			int i;
			MemoryStream strIn;

			// Nothing happens unless Web SSO is enabled; in that case HandleReadyData does not
			// fill the buffer either.
			if (!FSAMLSettings.WebSSOEnabled)
			{
				return;
			}

			// In state 1 only a POST-binding request form in the buffer starts the flow; a
			// response or any other content leaves the state at 1.
			if (FSAMLSettings.State == 1)
			{
				Type = SBXMLSAMLBind.TElSAMLPOSTBinding.Detect(FSAMLBuf, out Param1);
				if (Type != SBXMLSAMLBind.TSBSAMLDataType.sdtRequest)
				{
					return;
				}

				// Keeps the protocol name reported by Detect; the state 2/3 branch later compares
				// it with LogoutRequest.
				FSAMLSettings.Proto = Param1;
				POST = new SBXMLSAMLBind.TElSAMLPOSTBinding();
				try
				{
					POST.Mode = SBXMLSAMLBind.TSBSAMLPOSTBindingMode.spmServer;
					POST.OnParseForm += FOnSAMLParseForm;
					Request = SBUtils.__Global.StringOfBytes(FSAMLBuf);
					// The form is parsed and then re-serialized, so the POST body is the binding's
					// own url-encoded output rather than the raw page.
					POST.LoadRequest(Request);
					SBUtils.__Global.ReleaseString(ref Request);
					Request = POST.SaveRequest((SBXMLCore.TElXMLDOMDocument)null);
					Data = SBUtils.__Global.BytesOfString(Request);
					SBUtils.__Global.ReleaseString(ref Request);
					DoSAMLChangeState(2);
					// The client is told to reconnect to the form's target URL with method code 2
					// and a url-encoded body of unknown length (-1), which is read from
					// DataStreams.
					Param.DoReconnect = true;
					Param.IntoDataRedirection = true;
					Param.RelocationURL = POST.URL;
					Param.RequestMethod = 2;
					Param.ContentLength = -1;
					Param.ContentType = "application/x-www-form-urlencoded";
					strIn = new MemoryStream();
					strIn.Write(Data, 0, (Data != null) ? ((System.Array)Data).Length : 0);
					SBUtils.__Global.ReleaseArray(ref Data);
					strIn.Position = 0;
					Param.DataStreams.Clear();
					Param.SentStreams.Clear();
					// Both stream lists are cleared first so earlier streams are not sent again,
					// then an empty stream is queued ahead of the body stream.
					Param.DataStreams.Add(new SBStreams.TElDataStream(new MemoryStream(), true));
					Param.DataStreams.Add(new SBStreams.TElDataStream(strIn, true));
					FInSAMLPost = true;
				}
				finally
				{
					object __temp2 = POST;
					SBUtils.__Global.FreeAndNil(ref __temp2);
					POST = (SBXMLSAMLBind.TElSAMLPOSTBinding)__temp2;
				}
			}
			else if (((Param.ServerStatusCode == 200)) &&
				((FSAMLSettings.State == 2) || (FSAMLSettings.State == 3)))
			{
				// After a logout request was posted, any 200 answer ends the flow and returns to
				// state 1 without looking at the body.
				if (SBStrUtils.__Global.StringEquals(FSAMLSettings.Proto, "LogoutRequest"))
				{
					DoSAMLChangeState(1);
					return;
				}
				// A response form in the body is relayed onward (state 5, then 6 inside
				// DoSAMLReceive); anything else is treated as a page needing credentials (state
				// 4).
				switch (SBXMLSAMLBind.TElSAMLPOSTBinding.Detect(FSAMLBuf, out Param1))
				{
					case SBXMLSAMLBind.TSBSAMLDataType.sdtResponse:
						DoSAMLChangeState(5);
						DoSAMLReceive(Param);
						break;
					default:
						DoSAMLChangeState(4);
						if (FOnSAMLCredentialsChallenge == null)
						{
							// Without a handler the challenge cannot be answered, so the exchange
							// fails with EElSAMLError.
							throw new SBXMLSAMLCore.EElSAMLError("OnSAMLCredentialsChallenge event handler is required");
						}
						Params = new SBStringList.TElStringList();
						try
						{
							// The handler gets the current URL and the raw page, must set
							// FormRedirect to the target that accepts the credentials, and fills
							// Params with name=value lines.
							FOnSAMLCredentialsChallenge(this, Param.URL, FSAMLBuf, ref FormRedirect, Params);
							if (SBStrUtils.__Global.SBLength(FormRedirect) == 0)
							{
								throw new SBXMLSAMLCore.EElSAMLError("TargetURL parameter of OnSAMLCredentialsChallenge event handler should be set to IDP URL that accepts login credentials");
							}
							SBUtils.__Global.SetLength(ref Data, 0);
							i = 0;
							// Builds the body by URL-encoding each field and joining with &:
							// Params "user=alice" and "remember" give "user=alice&remember"; an
							// empty list gives an empty body.
							while (i < Params.Count)
							{
								GetNameValue(Params.get_Strings(i), ref ParamName, ref ParamValue, ref Pair);
								if (Pair)
								{
									Param1 = SBEncoding.__Global.URLEncode(ParamName) + "=" + SBEncoding.__Global.URLEncode(ParamValue);
								}
								else
								{
									Param1 = SBEncoding.__Global.URLEncode(ParamName);
								}
								// Param2 keeps the old array so it can be released once
								// SBConcatArrays has built the longer one.
								Param2 = Data;
								if (i == 0)
								{
									ReqURL = SBUtils.__Global.BytesOfString(Param1);
								}
								else
								{
									ReqURL = SBUtils.__Global.BytesOfString("&" + Param1);
								}
								Data = SBUtils.__Global.SBConcatArrays(Param2, ReqURL);
								SBUtils.__Global.ReleaseArray(ref Param2);
								SBUtils.__Global.ReleaseArray(ref ReqURL);
								i++;
							}
							strIn = new MemoryStream();
							strIn.Write(Data, 0, (Data != null) ? ((System.Array)Data).Length : 0);
							SBUtils.__Global.ReleaseArray(ref Data);
							Param.DoReconnect = true;
							Param.IntoDataRedirection = true;
							Param.RelocationURL = FormRedirect;
							Param.RequestMethod = 2;
							Param.ContentLength = -1;
							Param.ContentType = "application/x-www-form-urlencoded";
							strIn.Position = 0;
							Param.SentStreams.Clear();
							Param.DataStreams.Clear();
							Param.DataStreams.Add(new SBStreams.TElDataStream(new MemoryStream(), true));
							Param.DataStreams.Add(new SBStreams.TElDataStream(strIn, true));
							FInSAMLPost = true;
						}
						finally
						{
							object __temp3 = Params;
							SBUtils.__Global.FreeAndNil(ref __temp3);
							Params = (SBStringList.TElStringList)__temp3;
						}
						break;
				}
			}
			else if (FSAMLSettings.State == 5)
			{
				switch (SBXMLSAMLBind.TElSAMLPOSTBinding.Detect(FSAMLBuf, out Param1))
				{
					case SBXMLSAMLBind.TSBSAMLDataType.sdtResponse:
						DoSAMLReceive(Param);
						break;
				}
			}
			else if (FSAMLSettings.State == 7)
			{
				// Completes the cycle by writing State directly, so OnSAMLStateChanged is not
				// raised for this return to 1.
				FSAMLSettings.State = 1;
			}
		}

		/// <summary>
		/// Follows the same steps as the state 1 request path, but for a response form: parse,
		/// re-serialize, move to state 6 and queue a url-encoded POST to the form's URL.
		/// </summary>
		void DoSAMLReceive(SBHTTPSCommon.TElHTTPSClientParams Param)
		{
			SBXMLSAMLBind.TElSAMLPOSTBinding POST = new SBXMLSAMLBind.TElSAMLPOSTBinding();
			try
			{
				POST.Mode = SBXMLSAMLBind.TSBSAMLPOSTBindingMode.spmServer;
				POST.OnParseForm += FOnSAMLParseForm;
				MemoryStream strIn;
				String Response;
				Response = SBUtils.__Global.StringOfBytes(FSAMLBuf);
				POST.LoadResponse(Response);
				SBUtils.__Global.ReleaseString(ref Response);
				Response = POST.SaveResponse((SBXMLCore.TElXMLDOMDocument)null);
				byte[] Data = SBUtils.__Global.BytesOfString(Response);
				SBUtils.__Global.ReleaseString(ref Response);
				DoSAMLChangeState(6);
				Param.DoReconnect = true;
				Param.IntoDataRedirection = true;
				Param.RelocationURL = POST.URL;
				Param.RequestMethod = 2;
				Param.ContentLength = -1;
				Param.ContentType = "application/x-www-form-urlencoded";

				strIn = new MemoryStream();
				strIn.Write(Data, 0, (Data != null) ? ((System.Array)Data).Length : 0);
				SBUtils.__Global.ReleaseArray(ref Data);
				strIn.Position = 0;
				Param.SentStreams.Clear();
				Param.DataStreams.Clear();
				Param.DataStreams.Add(new SBStreams.TElDataStream(new MemoryStream(), true));
				Param.DataStreams.Add(new SBStreams.TElDataStream(strIn, true));
				FInSAMLPost = true;

			}
			finally
			{
				object __temp4 = POST;
				SBUtils.__Global.FreeAndNil(ref __temp4);
				POST = (SBXMLSAMLBind.TElSAMLPOSTBinding)__temp4;
			}

		}

		/// <summary>
		/// Splits a Params line into name and value; a line without a value keeps its whole text as
		/// the name and sets ValueExists false, so no '=' is written.
		/// </summary>
		void GetNameValue(string Param, ref string ParamName, ref string ParamValue, ref bool ValueExists)
		{
			ValueExists = SBStrUtils.__Global.StringSplitPV(Param, out ParamName, out ParamValue);
			if (!ValueExists)
				ParamName = Param;

		}

		/// <summary>
		/// Empties the body buffer only; the SAML state and settings are kept.
		/// </summary>
		public override void Reset()
		{
			SBUtils.__Global.ReleaseArray(ref FSAMLBuf);
			FSAMLBuf = SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// Only the first exchange after a queued POST changes the state (2→3, 4→5, 6→7); other
		/// states are left unchanged.
		/// </summary>
		public override void HandlePerformExchange(SBHTTPSCommon.TElHTTPSClientParams Param)
		{
			if (FInSAMLPost)
			{
				FInSAMLPost = false;
				if (FSAMLSettings.State == 2)
				{
					DoSAMLChangeState(3);
				}
				else if (FSAMLSettings.State == 4)
				{
					DoSAMLChangeState(5);
				}
				else if (FSAMLSettings.State == 6)
				{
					DoSAMLChangeState(7);
				}
			}
		}
		
		/// <summary>
		/// Any redirection is allowed while Web SSO is on. In state 1, a redirect URL carrying a
		/// SAML request moves the state to 2, and Proto takes whatever Detect reports even when no
		/// request is found.
		/// </summary>
		public override void HandleRedirection(SBHTTPSCommon.TElHTTPSClientParams Param)
		{
			if (FSAMLSettings.WebSSOEnabled)
			{
				String Proto;
				Param.AllowRedirection = true;
				if (FSAMLSettings.State == 1)
				{
					if (SBXMLSAMLBind.TElSAMLRedirectBinding.Detect(Param.NewURL, out Proto) == SBXMLSAMLBind.TSBSAMLDataType.sdtRequest)
						DoSAMLChangeState(2);
					FSAMLSettings.Proto = Proto;
				}
			}
		}
		
		/// <summary>
		/// Appends Buf to FSAMLBuf: with 10 bytes held and a 4-byte chunk, the array grows to 14
		/// and the chunk lands at offset 10; a null Buf adds nothing.
		/// </summary>
		public override void HandleReadyData(byte[] Buf)
		{
			if (FSAMLSettings.WebSSOEnabled)
			{
				int l;
                l = (((FSAMLBuf != null) ? ((System.Array)FSAMLBuf).Length : 0));
                SBUtils.__Global.SetLength(ref FSAMLBuf, l + (((Buf != null) ? ((System.Array)Buf).Length : 0)));
                SBUtils.__Global.SBMove(Buf, 0, FSAMLBuf, l, (((Buf != null) ? ((System.Array)Buf).Length : 0)));
			}
		}

		public TElSAMLClientSettings SAMLSettings
		{
			get
			{
				return FSAMLSettings;
			}
		}

		public event TSBHTTPSAMLStateChanged OnSAMLStateChanged
		{
			add
			{
				FOnSAMLStateChanged = (TSBHTTPSAMLStateChanged) System.Delegate.Combine(FOnSAMLStateChanged, value);
			}

			remove
			{
				FOnSAMLStateChanged = (TSBHTTPSAMLStateChanged) System.Delegate.Remove(FOnSAMLStateChanged, value);
			}

		}

		public event SBXMLSAMLBind.TSBSAMLPOSTBindingParseForm OnSAMLParseForm
		{
			add
			{
				FOnSAMLParseForm = (SBXMLSAMLBind.TSBSAMLPOSTBindingParseForm) System.Delegate.Combine(FOnSAMLParseForm, value);
			}

			remove
			{
				FOnSAMLParseForm = (SBXMLSAMLBind.TSBSAMLPOSTBindingParseForm) System.Delegate.Remove(FOnSAMLParseForm, value);
			}

		}

		public event TSBHTTPSAMLCredentialsChallenge OnSAMLCredentialsChallenge
		{
			add
			{
				FOnSAMLCredentialsChallenge = (TSBHTTPSAMLCredentialsChallenge) System.Delegate.Combine(FOnSAMLCredentialsChallenge, value);
			}

			remove
			{
				FOnSAMLCredentialsChallenge = (TSBHTTPSAMLCredentialsChallenge) System.Delegate.Remove(FOnSAMLCredentialsChallenge, value);
			}

		}

	}
	
	#endregion

	
}
