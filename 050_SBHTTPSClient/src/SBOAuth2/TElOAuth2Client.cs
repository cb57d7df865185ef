/*
 * Runs an OAuth 2.0 token exchange as a series of steps: it builds each request and reads each
 * reply, but sends nothing itself. Start builds the first request. For the authorization-code and
 * implicit grants this is a URL to open; for the password and client-credentials grants it is a
 * form-encoded token request. The caller sends it and passes the reply to Process, which either
 * stores the tokens and returns true, or builds a follow-up token request and returns false.
 * Refresh builds a refresh_token request. Redirect replies are read by ProcessUrlResponse and JSON
 * replies by ProcessJsonResponse, and the F-fields carry state between these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using SBUtils;
using SBStringList;
using SBJSON;

namespace SBOAuth2
{
	/// <summary>
	/// Process, Refresh and Start each come in two forms: one fills out parameters, and one returns
	/// a TElOAuth2Request built from those same out parameters.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElOAuth2Client : TSBDisposableBase
	{
		/// <summary>
		/// Written only when a reply is parsed; Start, Refresh and Apply clear it.
		/// </summary>
		protected internal String FAccessToken;
		protected internal String FAuthURL;
		protected internal String FClientID;
		protected internal String FClientSecret;
		/// <summary>
		/// Process reads this to choose its authorization-code step: empty means the reply is the
		/// redirect, and non-empty means the reply comes from the token endpoint.
		/// </summary>
		protected internal String FCode;
		/// <summary>
		/// Set true by Process once tokens are stored; Start, Refresh and Apply set it false.
		/// </summary>
		protected internal Boolean FComplete;
		/// <summary>
		/// Start, Refresh and Apply reset it exactly as the constructor does.
		/// </summary>
		protected internal DateTime FExpiresAt;
		/// <summary>
		/// Seconds taken from the last reply; 0 when none was given.
		/// </summary>
		protected internal Int32 FExpiresIn;
		protected internal TSBOAuth2GrantType FGrantType;
		protected internal String FPassword;
		protected internal String FRedirectURL;
		/// <summary>
		/// Start clears it, but Apply copies it from the settings, so after Apply with a refresh
		/// token the next Process call takes the refresh branch.
		/// </summary>
		protected internal String FRefreshToken;
		protected internal String FScope;
		/// <summary>
		/// When non-empty, it is sent in authorization and code-exchange requests and must match
		/// any state in replies; RaiseUrlError overwrites it with the state found in an error
		/// redirect.
		/// </summary>
		protected internal String FState;
		protected internal String FTokenType;
		protected internal String FTokenURL;
		/// <summary>
		/// When false, a non-empty ClientID and ClientSecret go into a Basic Authorization header;
		/// when true, they go into the form body as client_id and client_secret.
		/// </summary>
		protected internal Boolean FUseClientParams;
		protected internal String FUserName;

		/// <summary>
		/// Returns a JSON object that the caller owns and must free; ProcessJsonResponse frees it
		/// in its finally block.
		/// </summary>
		protected internal TElJsonObject ParseJsonResponse(TElStringList ResponseHeader, byte[] ResponseBody)
		{
			String VContentType;
			TElJsonEntity VJson;

			// A missing or empty Content-Type header is rejected with code 14593 before the body
			// is looked at.
			VContentType = __Global.GetHeaderByName(ResponseHeader, "Content-Type");
			if (SBStrUtils.__Global.StringIsEmpty(VContentType))
				throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No content type specified in the response header"), 14593, 0);
			
			// GetHeaderParam is called with an empty parameter name; the result is compared to
			// application/json without regard to case.
			VContentType = __Global.GetHeaderParam(VContentType, SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringEquals(VContentType, "application/json", true))
				throw new EElOAuth2Error(
					String.Format("Invalid OAuth response format: {0}", String.Format("Invalid response content type: {0}", VContentType)),
					14593, 0);

			try
			{
				// Parsing happens inside the try, so a parser exception is reported as a format
				// error.
				VJson = SBJSON.__Global.Read(ResponseBody);
				if (!(VJson is TElJsonObject))
				{
					// The non-object root is freed before the throw, since nothing else holds a
					// reference to it.
					object obj = VJson;
					SBUtils.__Global.FreeAndNil(ref obj);
					VJson = obj as TElJsonEntity;
					throw new EElOAuth2Error("JSON root entity must be an object", 14593, 0);
				}

				return VJson as TElJsonObject;
			}
			catch (Exception E)
			{
				// This catch also catches the error thrown above, so that message becomes "Invalid
				// OAuth response format: JSON root entity must be an object".
				throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", E.Message), 14593, 0);
			}
		}

		/// <summary>
		/// Each field is written as soon as it is read and checked. If a later check fails, fields
		/// already written stay set; for example, access_token is stored and then an invalid
		/// token_type throws.
		/// </summary>
		protected internal void ProcessJsonResponse(TElStringList ResponseHeader, byte[] ResponseBody)
		{
			Int32 VIndex;
			TElJsonObject VJson = ParseJsonResponse(ResponseHeader, ResponseBody);
			try
			{
				TElJsonEntity VValue;
				
				// When a state was sent and the JSON reply carries one, it must be an equal string.
				// This check comes before the error check, just as in the redirect path.
				if (!SBStrUtils.__Global.StringIsEmpty(FState) && (VJson.IndexOf("state") >= 0))
				{
					VIndex = VJson.IndexOf("state");
					VValue = VJson.ValueAtIndex(VIndex);
					// A state that is not a string is rejected the same way as a state that does
					// not match.
					if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
						throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid state parameter value"), 14593, 0);

					if (!SBStrUtils.__Global.StringEquals((VValue as TElJsonValue).AsString, FState))
						throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid state parameter value"), 14593, 0);
				}

				// RaiseJsonError always throws, so nothing below runs when the reply contains an
				// error.
				if (VJson.IndexOf("error") >= 0)
					RaiseJsonError(VJson);

				// access_token and token_type are required; expires_in, refresh_token and scope
				// are optional.
				VIndex = VJson.IndexOf("access_token");
				if (VIndex < 0)
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No access token returned by authorization server"), 14593, 0);

				VValue = VJson.ValueAtIndex(VIndex);
				if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid access token value type"), 14593, 0);

				FAccessToken = (VValue as TElJsonValue).AsString;

				VIndex = VJson.IndexOf("token_type");
				if (VIndex < 0)
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No token type returned by authorization server"), 14593, 0);

				VValue = VJson.ValueAtIndex(VIndex);
				if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid token type value type"), 14593, 0);

				FTokenType = (VValue as TElJsonValue).AsString;

				VIndex = VJson.IndexOf("expires_in");
				if (VIndex >= 0)
				{
					VValue = VJson.ValueAtIndex(VIndex);
					if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsNumber))
						throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid expires value type"), 14593, 0);

					// For example, expires_in 3600 gives ExpiresIn 3600 and ExpiresAt one hour
					// after the current UTC time.
					FExpiresIn = Convert.ToInt32((VValue as TElJsonValue).AsNumber);
					FExpiresAt = SBUtils.__Global.DateTimeAddSeconds(SBUtils.__Global.DateTimeUtcNow(), FExpiresIn);
				}

				// When this key is absent, FRefreshToken is left as it is; the refresh branch of
				// Process relies on that to tell whether a new token came back.
				VIndex = VJson.IndexOf("refresh_token");
				if (VIndex >= 0)
				{
					VValue = VJson.ValueAtIndex(VIndex);
					if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
						throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid refresh token value type"), 14593, 0);

					FRefreshToken = (VValue as TElJsonValue).AsString;
				}

				// When absent, the scope that was requested stays in FScope.
				VIndex = VJson.IndexOf("scope");
				if (VIndex >= 0)
				{
					VValue = VJson.ValueAtIndex(VIndex);
					if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
						throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid scope value type"), 14593, 0);

					FScope = (VValue as TElJsonValue).AsString;
				}
			}
			finally
			{
				// Runs on success and on every throw, including the throw inside RaiseJsonError,
				// so the parsed object is always freed.
				object obj = VJson;
				SBUtils.__Global.FreeAndNil(ref obj);
				VJson = obj as TElJsonObject;
			}
		}

		/// <summary>
		/// The first header line decides where the URL comes from. A status line such as "HTTP/1.1
		/// 302 Found" is a redirect response, and its URL is taken from Location. A request line
		/// such as "GET /cb?code=abc HTTP/1.1" is a request that reached the redirect listener, and
		/// its target is used. Any other first line is used as the URL itself.
		/// </summary>
		protected internal void ProcessUrlResponse(TElStringList ResponseHeader)
		{
			int VIndex, VIndex2, VCode;
			String VData, VURL, VParams;

			if (ResponseHeader.Count == 0)
				throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No Location field in the response"), 14593, 0);

			VURL = ResponseHeader.get_Strings(0);
			if (SBStrUtils.__Global.StringStartsWith(VURL, "HTTP/1.", true))
			{
				// For "HTTP/1.1 302 Found" the spaces are at 8 and 12, so the substring starting
				// at 9 with length 3 is "302". If there is no second space, the code check is
				// skipped.
				VIndex = SBStrUtils.__Global.StringIndexOf(VURL, ' ');
				if (VIndex >= 0)
				{
					VIndex2 = SBStrUtils.__Global.StringIndexOf(VURL, ' ', VIndex + 1);
					if (VIndex2 >= 0)
					{
						VURL = SBStrUtils.__Global.StringSubstring(VURL, VIndex + 1, VIndex2 - VIndex - 1);
						// A code that is not a number becomes 0 and therefore fails the 302 check.
						VCode = SBStrUtils.__Global.StrToIntDef(VURL, 0);
						if (VCode != 302)
							throw new EElOAuth2Error(String.Format("Invalid HTTP response code received ({0}) while {1} expected", VCode, 302), 14592, 0);
					}
				}

				VURL = __Global.GetHeaderByName(ResponseHeader, "Location");
				if (SBStrUtils.__Global.StringIsEmpty(VURL))
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No Location field in the response"), 14593, 0);
			}
			else if (SBStrUtils.__Global.StringStartsWith(VURL, "GET ", true))
			{
				// For "GET /cb?code=abc HTTP/1.1" the last space is at 16, so 12 characters
				// starting at 4 give "/cb?code=abc".
				VIndex2 = SBStrUtils.__Global.StringLastIndexOf(VURL, ' ');
				VURL = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(VURL, 4, VIndex2 - 4 - 0));
			}

			// Authorization-code results arrive in the query string; the implicit grant and any
			// other grant type read the fragment.
			if (FGrantType == TSBOAuth2GrantType.oauthAuthorizationCode)
				VParams = __Global.GetQueryFromURL(VURL);
			else
				VParams = __Global.GetFragmentFromURL(VURL);

			if (SBStrUtils.__Global.StringIsEmpty(VParams))
				throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No authorization result data"), 14593, 0);

			// A leading '?' or '#' is removed before the parameters are looked up by name.
			if (VParams[0] == '?' || VParams[0] == '#')
				VParams = VParams.Remove(0, 1);
			
			// Unlike the JSON path, a state that is missing here is also rejected, with code
			// 14594. This check runs before the error check, so an error redirect with a wrong
			// state reports the state error.
			if (!SBStrUtils.__Global.StringIsEmpty(FState))
			{
				VURL = __Global.GetQueryParam(VParams, "state");
				if (SBStrUtils.__Global.StringIsEmpty(VURL) || !SBStrUtils.__Global.StringEquals(VURL, FState))
					throw new EElOAuth2Error("Invalid state parameter value", 14594, 0);
			}

			if (__Global.GetQueryParam(VParams, "error") != "")
				RaiseUrlError(VParams);

			// Process picks its next step from the code stored here. code, access_token and
			// token_type are overwritten on every call, while refresh_token and scope only replace
			// stored values when they are non-empty.
			FCode = SBEncoding.__Global.URLDecode(__Global.GetQueryParam(VParams, "code"));
			FAccessToken = SBEncoding.__Global.URLDecode(__Global.GetQueryParam(VParams, "access_token"));
			FTokenType = SBEncoding.__Global.URLDecode(__Global.GetQueryParam(VParams, "token_type"));
			// A missing or non-numeric expires_in becomes 0 and leaves ExpiresAt as it is.
			FExpiresIn = SBStrUtils.__Global.StrToIntDef(__Global.GetQueryParam(VParams, "expires_in"), 0);
			if (FExpiresIn > 0)
				FExpiresAt = SBUtils.__Global.DateTimeAddSeconds(SBUtils.__Global.DateTimeUtcNow(), FExpiresIn);

			VData = SBEncoding.__Global.URLDecode(__Global.GetQueryParam(VParams, "refresh_token"));
			if (!SBStrUtils.__Global.StringIsEmpty(VData))
				FRefreshToken = VData;

			VData = SBEncoding.__Global.URLDecode(__Global.GetQueryParam(VParams, "scope"));
			if (!SBStrUtils.__Global.StringIsEmpty(VData))
				FScope = VData;
		}

		/// <summary>
		/// Always throws. A missing or non-string error value gives a format error; otherwise an
		/// EElOAuth2ServerError is raised with the error, a description and URI that are empty when
		/// absent, and the client's own FState rather than any state in the JSON.
		/// </summary>
		protected internal void RaiseJsonError(TElJsonObject Error)
		{
			String VError;
			String VDescription;
			String VURI;
			Int32 VIndex;
			TElJsonEntity VValue;

			VError = SBStrUtils.__Global.EmptyString;
			VDescription = SBStrUtils.__Global.EmptyString;
			VURI = SBStrUtils.__Global.EmptyString;

			VIndex = Error.IndexOf("error");
			if (VIndex < 0)
				throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "No error specifier received"), 14593, 0);

			VValue = Error.ValueAtIndex(VIndex);
			if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
				throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid error specified value type"), 14593, 0);

			VError = (VValue as TElJsonValue).AsString;

			VIndex = Error.IndexOf("error_description");
			if (VIndex >= 0)
			{
				VValue = Error.ValueAtIndex(VIndex);
				if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid error description value type"), 14593, 0);

				VDescription = (VValue as TElJsonValue).AsString;
			}

			VIndex = Error.IndexOf("error_uri");
			if (VIndex >= 0)
			{
				VValue = Error.ValueAtIndex(VIndex);
				if (!(VValue is TElJsonValue) || !((VValue as TElJsonValue).IsString))
					throw new EElOAuth2Error(String.Format("Invalid OAuth response format: {0}", "Invalid error URI value type"), 14593, 0);

				VURI = (VValue as TElJsonValue).AsString;
			}

			throw new EElOAuth2ServerError(VError, VDescription, VURI, FState);
		}

		/// <summary>
		/// The values are passed on exactly as they appear in the parameter string, without URL
		/// decoding. FState is replaced first, so the exception and the State property carry the
		/// state from the redirect.
		/// </summary>
		protected internal void RaiseUrlError(String Params)
		{
			String VError, VDescription, VURI;

			VError = __Global.GetQueryParam(Params, "error");
			VDescription = __Global.GetQueryParam(Params, "error_description");
			VURI = __Global.GetQueryParam(Params, "error_uri");
			FState = __Global.GetQueryParam(Params, "state");
			throw new EElOAuth2ServerError(VError, VDescription, VURI, this.State);
		}

		/// <summary>
		/// Returns true when the flow is complete and nothing more needs to be sent. Returns false
		/// when the out parameters describe a request to send, whose reply comes back here. Outputs
		/// are set to Method 0, an empty URL and an empty body before any branch runs.
		/// RequestHeader is not cleared here; headers are set by name.
		/// </summary>
		public Boolean Process(TElStringList ResponseHeader, byte[] ResponseBody, out Int32 Method, out String URL, TElStringList RequestHeader,
			out byte[] RequestBody)
		{
			Boolean Result = false;
			String Auth;
			StringBuilder Params;

			Params = new StringBuilder();
			Method = 0;
			URL = SBStrUtils.__Global.EmptyString;
			RequestBody = null;
			SBUtils.__Global.SetLength(ref RequestBody, 0);

			// Any non-empty refresh token means the reply is taken as the answer to a refresh
			// request, whatever the grant type. It is cleared before parsing, so a refresh_token
			// in the reply becomes the new value. Without one, the previous value is restored
			// after parsing.
			if (!SBStrUtils.__Global.StringIsEmpty(FRefreshToken))
			{
				// The old value is kept so a reply without a new refresh_token does not lose it.
				String VOldRefreshToken = FRefreshToken;
				FRefreshToken = SBStrUtils.__Global.EmptyString;
				ProcessJsonResponse(ResponseHeader, ResponseBody);
				if (SBStrUtils.__Global.StringIsEmpty(FRefreshToken))
					FRefreshToken = VOldRefreshToken;
				FComplete = true;
				Result = true;
				return Result;
			}

			// A grant type that matches no case leaves Result false with the default outputs.
			switch (FGrantType)
			{
				case TSBOAuth2GrantType.oauthAuthorizationCode:
				{
					// An empty code means this reply is the redirect. After it is parsed, the code
					// exchange request is built from the code just stored.
					if (SBStrUtils.__Global.StringIsEmpty(FCode))
					{
						ProcessUrlResponse(ResponseHeader);
						Method = 2;
						URL = FTokenURL;
						__Global.SetHeaderByName(RequestHeader, "Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
						if (!FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
						{
							// For example, ClientID "app" and secret "s3" give "Basic YXBwOnMz".
							// An empty secret still adds the colon, giving "app:".
							Auth = SBEncoding.__Global.Base64EncodeString(FClientID + ":" + FClientSecret, false);
							__Global.SetHeaderByName(RequestHeader, "Authorization", "Basic " + Auth);
						}

						__Global.AddParam(Params, "grant_type", "authorization_code");
						__Global.AddParam(Params, "code", SBEncoding.__Global.URLEncode(FCode));
						__Global.AddParam(Params, "redirect_uri", SBEncoding.__Global.URLEncode(FRedirectURL));

						if (FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
						{
							__Global.AddParam(Params, "client_id", SBEncoding.__Global.URLEncode(FClientID));
							if (!SBStrUtils.__Global.StringIsEmpty(FClientSecret))
								__Global.AddParam(Params, "client_secret", SBEncoding.__Global.URLEncode(FClientSecret));
						}

						// The state is sent to the token endpoint as well, and ProcessJsonResponse
						// later compares it when it is echoed back.
						if (!SBStrUtils.__Global.StringIsEmpty(FState))
							__Global.AddParam(Params, "state", SBEncoding.__Global.URLEncode(FState));

						// Content-Length is set from the encoded byte count.
						RequestBody = SBUtils.__Global.BytesOfString(Params.ToString());
						__Global.SetHeaderByName(RequestHeader, "Content-Length", SBStrUtils.__Global.IntToStr(RequestBody == null ? 0 : RequestBody.Length));
						// false tells the caller to send the exchange request and then call
						// Process again with its reply.
						Result = false;
					}
					else
					{
						// Cleared before parsing so the code is used only once. If
						// ProcessJsonResponse throws, a later Process call reads its reply as a
						// redirect again.
						FCode = SBStrUtils.__Global.EmptyString;
						ProcessJsonResponse(ResponseHeader, ResponseBody);
						FComplete = true;
						Result = true;
					}
					break;
				}
				// The implicit grant gets its tokens in the redirect fragment and never contacts
				// the token endpoint.
				case TSBOAuth2GrantType.oauthImplicit:
				{
					ProcessUrlResponse(ResponseHeader);
					FComplete = true;
					Result = true;
					break;
				}
				// Both grants get a JSON reply to the token request that Start built.
				case TSBOAuth2GrantType.oauthResourceOwnerPassword:
				case TSBOAuth2GrantType.oauthClientCredentials:
				{
					ProcessJsonResponse(ResponseHeader, ResponseBody);
					FComplete = true;
					Result = true;
					break;
				}
			}

			return Result;
		}

		/// <summary>
		/// Needs a refresh token from an earlier reply or from Apply, else throws code 14596.
		/// FRefreshToken and FScope are kept, so the following Process call takes its refresh
		/// branch. The request carries no scope and does not clear RequestHeader.
		/// </summary>
		public void Refresh(out Int32 Method, out String URL, TElStringList RequestHeader, out byte[] RequestBody)
		{
			String Auth;
			StringBuilder Params;

			if (SBStrUtils.__Global.StringIsEmpty(FRefreshToken))
				throw new EElOAuth2Error("No refresh token returned by authorization server", 14596, 0);

			FAccessToken = SBStrUtils.__Global.EmptyString;
			FComplete = false;
			// Expiry and token fields are reset, so the next reply sets them fresh.
			FExpiresAt = SBUtils.__Global.DateTimeAddYears(SBUtils.__Global.DateTimeNow(), 1);
			FExpiresIn = 0;
			FTokenType = SBStrUtils.__Global.EmptyString;
			Method = 2;
			URL = FTokenURL;
			__Global.SetHeaderByName(RequestHeader, "Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
			if (!FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
			{
				Auth = SBEncoding.__Global.Base64EncodeString(FClientID + ":" + FClientSecret, false);
				__Global.SetHeaderByName(RequestHeader, "Authorization", "Basic " + Auth);
			}

			Params = new StringBuilder();
			__Global.AddParam(Params, "grant_type", "refresh_token");
			__Global.AddParam(Params, "refresh_token", SBEncoding.__Global.URLEncode(FRefreshToken));

			if (FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
			{
				__Global.AddParam(Params, "client_id", SBEncoding.__Global.URLEncode(FClientID));
				if (!SBStrUtils.__Global.StringIsEmpty(FClientSecret))
					__Global.AddParam(Params, "client_secret", SBEncoding.__Global.URLEncode(FClientSecret));
			}

			RequestBody = SBUtils.__Global.BytesOfString(Params.ToString());
			__Global.SetHeaderByName(RequestHeader, "Content-Length", SBStrUtils.__Global.IntToStr(RequestBody == null ? 0 : RequestBody.Length));
		}

		/// <summary>
		/// Clears every token result, including the refresh token, so Process will not take the
		/// refresh branch. Authorization-code and implicit produce only a URL (AuthURL, '?', then
		/// parameters) with no body; the password and client-credentials grants produce a form
		/// request to TokenURL.
		/// </summary>
		public void Start(out Int32 Method, out String URL, TElStringList RequestHeader, out byte[] RequestBody)
		{
			String Auth;
			StringBuilder Params;

			Params = new StringBuilder();
			FAccessToken = SBStrUtils.__Global.EmptyString;
			FCode = SBStrUtils.__Global.EmptyString;
			FComplete = false;
			FExpiresAt = SBUtils.__Global.DateTimeAddYears(SBUtils.__Global.DateTimeNow(), 1);
			FExpiresIn = 0;
			FRefreshToken = SBStrUtils.__Global.EmptyString;
			FTokenType = SBStrUtils.__Global.EmptyString;
			Method = 0;
			URL = SBStrUtils.__Global.EmptyString;
			// Only this method clears the header list; the token-request branches then write into
			// it by name.
			if (RequestHeader != null)
				RequestHeader.Clear();
			RequestBody = null;
			SBUtils.__Global.SetLength(ref RequestBody, 0);

			switch (FGrantType)
			{
				case TSBOAuth2GrantType.oauthAuthorizationCode:
				{
					Method = 1;
					Params.Append(FAuthURL);
					Params.Append('?');
					__Global.AddParam(Params, "response_type", "code");
					// Here client_id is always sent, even when empty, unlike in the token
					// requests.
					__Global.AddParam(Params, "client_id", SBEncoding.__Global.URLEncode(FClientID));

					if (!SBStrUtils.__Global.StringIsEmpty(FRedirectURL))
						__Global.AddParam(Params, "redirect_uri", SBEncoding.__Global.URLEncode(FRedirectURL));

					if (!SBStrUtils.__Global.StringIsEmpty(FScope))
						__Global.AddParam(Params, "scope", SBEncoding.__Global.URLEncode(FScope));

					if (!SBStrUtils.__Global.StringIsEmpty(FState))
						__Global.AddParam(Params, "state", SBEncoding.__Global.URLEncode(FState));

					URL = Params.ToString();
					RequestBody = null;
					break;
				}
				case TSBOAuth2GrantType.oauthImplicit:
				{
					Method = 1;
					Params.Append(FAuthURL);
					Params.Append('?');
					__Global.AddParam(Params, "response_type", "token");
					__Global.AddParam(Params, "client_id", SBEncoding.__Global.URLEncode(FClientID));

					if (!SBStrUtils.__Global.StringIsEmpty(FRedirectURL))
						__Global.AddParam(Params, "redirect_uri", SBEncoding.__Global.URLEncode(FRedirectURL));

					if (!SBStrUtils.__Global.StringIsEmpty(FScope))
						__Global.AddParam(Params, "scope", SBEncoding.__Global.URLEncode(FScope));

					if (!SBStrUtils.__Global.StringIsEmpty(FState))
						__Global.AddParam(Params, "state", SBEncoding.__Global.URLEncode(FState));

					URL = Params.ToString();
					RequestBody = null;
					break;
				}
				case TSBOAuth2GrantType.oauthResourceOwnerPassword:
				{
					Method = 2;
					URL = FTokenURL;
					__Global.SetHeaderByName(RequestHeader, "Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
					if (!FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
					{
						Auth = SBEncoding.__Global.Base64EncodeString(FClientID + ":" + FClientSecret, false);
						__Global.SetHeaderByName(RequestHeader, "Authorization", "Basic " + Auth);
					}

					__Global.AddParam(Params, "grant_type", "password");
					// Only username and password go through UTF8Encode before URL encoding.
					__Global.AddParam(Params, "username", SBEncoding.__Global.URLEncode(__Global.UTF8Encode(FUserName)));
					__Global.AddParam(Params, "password", SBEncoding.__Global.URLEncode(__Global.UTF8Encode(FPassword)));

					if (FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
					{
						__Global.AddParam(Params, "client_id", SBEncoding.__Global.URLEncode(FClientID));
						if (!SBStrUtils.__Global.StringIsEmpty(FClientSecret))
							__Global.AddParam(Params, "client_secret", SBEncoding.__Global.URLEncode(FClientSecret));
					}

					if (!SBStrUtils.__Global.StringIsEmpty(FScope))
						__Global.AddParam(Params, "scope", SBEncoding.__Global.URLEncode(FScope));

					RequestBody = SBUtils.__Global.BytesOfString(Params.ToString());
					__Global.SetHeaderByName(RequestHeader, "Content-Length", SBStrUtils.__Global.IntToStr(RequestBody == null ? 0 : RequestBody.Length));
					break;
				}
				case TSBOAuth2GrantType.oauthClientCredentials:
				{
					Method = 2;
					URL = FTokenURL;
					__Global.SetHeaderByName(RequestHeader, "Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
					if (!FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
					{
						Auth = SBEncoding.__Global.Base64EncodeString(FClientID + ":" + FClientSecret, false);
						__Global.SetHeaderByName(RequestHeader, "Authorization", "Basic " + Auth);
					}

					// Besides grant_type, only the optional client parameters and scope are sent.
					__Global.AddParam(Params, "grant_type", "client_credentials");

					if (FUseClientParams && !SBStrUtils.__Global.StringIsEmpty(FClientID))
					{
						__Global.AddParam(Params, "client_id", SBEncoding.__Global.URLEncode(FClientID));
						if (!SBStrUtils.__Global.StringIsEmpty(FClientSecret))
							__Global.AddParam(Params, "client_secret", SBEncoding.__Global.URLEncode(FClientSecret));
					}

					if (!SBStrUtils.__Global.StringIsEmpty(FScope))
						__Global.AddParam(Params, "scope", SBEncoding.__Global.URLEncode(FScope));

					RequestBody = SBUtils.__Global.BytesOfString(Params.ToString());
					__Global.SetHeaderByName(RequestHeader, "Content-Length", SBStrUtils.__Global.IntToStr(RequestBody == null ? 0 : RequestBody.Length));
					break;
				}
			}
		}

		public TElOAuth2Client() : base()
		{
			FAccessToken = SBStrUtils.__Global.EmptyString;
			FAuthURL = SBStrUtils.__Global.EmptyString;
			FClientID = SBStrUtils.__Global.EmptyString;
			FClientSecret = SBStrUtils.__Global.EmptyString;
			FCode = SBStrUtils.__Global.EmptyString;
			FComplete = false;
			// ExpiresAt starts one year from now. A reply's expires_in sets it, in UTC.
			FExpiresAt = SBUtils.__Global.DateTimeAddYears(SBUtils.__Global.DateTimeNow(), 1);
			FExpiresIn = 0;
			// With all strings empty, this default grant needs TokenURL, UserName and Password set
			// before Start.
			FGrantType = TSBOAuth2GrantType.oauthResourceOwnerPassword;
			FPassword = SBStrUtils.__Global.EmptyString;
			FRedirectURL = SBStrUtils.__Global.EmptyString;
			FRefreshToken = SBStrUtils.__Global.EmptyString;
			FScope = SBStrUtils.__Global.EmptyString;
			FState = SBStrUtils.__Global.EmptyString;
			FTokenType = SBStrUtils.__Global.EmptyString;
			FTokenURL = SBStrUtils.__Global.EmptyString;
			FUseClientParams = false;
			FUserName = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Copies connection settings and clears token results. UserName and Password are not
		/// copied and keep their current values. The refresh token is copied, which makes Process
		/// take its refresh branch when it is non-empty.
		/// </summary>
		public void Apply(TElOAuth2Settings Settings)
		{
			FAccessToken = SBStrUtils.__Global.EmptyString;
			FCode = SBStrUtils.__Global.EmptyString;
			FComplete = false;
			FExpiresAt = SBUtils.__Global.DateTimeAddYears(SBUtils.__Global.DateTimeNow(), 1);
			FExpiresIn = 0;
			FTokenType = SBStrUtils.__Global.EmptyString;
			FAuthURL = Settings.FAuthURL;
			FClientID = Settings.FClientID;
			FClientSecret = Settings.FClientSecret;
			FGrantType = Settings.FGrantType;
			FRedirectURL = Settings.FRedirectURL;
			FRefreshToken = Settings.FRefreshToken;
			FScope = Settings.FScope;
			FState = Settings.FState;
			FTokenURL = Settings.FTokenURL;
			FUseClientParams = Settings.FUseClientParams;
		}

		public TElOAuth2Request Process(TElStringList ResponseHeader, byte[] ResponseBody)
		{
			TElOAuth2Request Result = new TElOAuth2Request();
			try
			{
				// When Process returns true the request is freed and null is returned, so a null
				// result means the flow is complete.
				if (Process(ResponseHeader, ResponseBody, out Result.FMethod, out Result.FURL, Result.FHeader, out Result.FBody))
				{
					object obj = Result;
					SBUtils.__Global.FreeAndNil(ref obj);
					Result = obj as TElOAuth2Request;
				}
			}
			catch
			{
				// On any exception the unfinished request is freed and the exception is rethrown
				// unchanged.
				object obj = Result;
				SBUtils.__Global.FreeAndNil(ref obj);
				Result = obj as TElOAuth2Request;
				throw;
			}
			return Result;
		}

		public TElOAuth2Request Refresh()
		{
			TElOAuth2Request Result = new TElOAuth2Request();
			try
			{
				// Throws before anything is built when there is no refresh token; the request
				// object is then freed below.
				Refresh(out Result.FMethod, out Result.FURL, Result.FHeader, out Result.FBody);
			}
			catch
			{
				object obj = Result;
				SBUtils.__Global.FreeAndNil(ref obj);
				Result = obj as TElOAuth2Request;
				throw;
			}
			return Result;
		}

		public TElOAuth2Request Start()
		{
			TElOAuth2Request Result = new TElOAuth2Request();
			try
			{
				// Start resets token state even though this wrapper discards nothing else.
				Start(out Result.FMethod, out Result.FURL, Result.FHeader, out Result.FBody);
			}
			catch
			{
				object obj = Result;
				SBUtils.__Global.FreeAndNil(ref obj);
				Result = obj as TElOAuth2Request;
				throw;
			}
			return Result;
		}

		/// <summary>
		/// Read-only; filled by Process from a redirect or a JSON reply.
		/// </summary>
		public String AccessToken
		{
			get
			{
				return FAccessToken;
			}
		}

		public String AuthURL
		{
			get
			{
				return FAuthURL;
			}
			set
			{
				FAuthURL = value;
			}
		}

		public String ClientID
		{
			get
			{
				return FClientID;
			}
			set
			{
				FClientID = value;
			}
		}

		public String ClientSecret
		{
			get
			{
				return FClientSecret;
			}
			set
			{
				FClientSecret = value;
			}
		}

		/// <summary>
		/// Read-only; true only after Process has returned true.
		/// </summary>
		public Boolean Complete
		{
			get
			{
				return FComplete;
			}
		}

		/// <summary>
		/// Local time one year ahead until a reply carries expires_in, after which it is UTC.
		/// </summary>
		public DateTime ExpiresAt
		{
			get
			{
				return FExpiresAt;
			}
		}

		public Int32 ExpiresIn
		{
			get
			{
				return FExpiresIn;
			}
		}

		public TSBOAuth2GrantType GrantType
		{
			get
			{
				return FGrantType;
			}
			set
			{
				FGrantType = value;
			}
		}

		/// <summary>
		/// Sent only by the password grant, after UTF-8 and URL encoding.
		/// </summary>
		public String Password
		{
			get
			{
				return FPassword;
			}
			set
			{
				FPassword = value;
			}
		}

		public String RedirectURL
		{
			get
			{
				return FRedirectURL;
			}
			set
			{
				FRedirectURL = value;
			}
		}

		/// <summary>
		/// Read-only; set by Apply or from a reply, and cleared by Start.
		/// </summary>
		public String RefreshToken
		{
			get
			{
				return FRefreshToken;
			}
		}

		public String Scope
		{
			get
			{
				return FScope;
			}
			set
			{
				FScope = value;
			}
		}

		/// <summary>
		/// Also changed by RaiseUrlError to the state found in an error redirect.
		/// </summary>
		public String State
		{
			get
			{
				return FState;
			}
			set
			{
				FState = value;
			}
		}

		public String TokenType
		{
			get
			{
				return FTokenType;
			}
		}

		public String TokenURL
		{
			get
			{
				return FTokenURL;
			}
			set
			{
				FTokenURL = value;
			}
		}

		/// <summary>
		/// Decides whether client credentials go in the Authorization header or in the form body of
		/// token requests.
		/// </summary>
		public Boolean UseClientParams
		{
			get
			{
				return FUseClientParams;
			}
			set
			{
				FUseClientParams = value;
			}
		}

		/// <summary>
		/// Used only by the password grant and not set by Apply.
		/// </summary>
		public String UserName
		{
			get
			{
				return FUserName;
			}
			set
			{
				FUserName = value;
			}
		}
	}
}
