/*
 * Supplies the OAuth2 grant type values, numeric codes for client-side and server-reported OAuth2
 * errors, and internal string helpers for reading and building OAuth2 HTTP exchanges. The helpers
 * take the query or fragment out of a URL using the shared URL parser. They find parameters in
 * query strings and header values, matching names without regard to case, and they read or replace
 * "Name: value" lines in a header list. The last helper appends name=value pairs to a query being
 * built. The helpers share no state and each works only on its arguments.
 */
#pragma warning disable 1591

using System.Runtime.InteropServices;
using System.Text;

namespace SBOAuth2 {
	/// <summary>
	///  Defines an enumeration of possible OAuth2 grant types.
	/// </summary>
	public enum TSBOAuth2GrantType
	{
		oauthAuthorizationCode = 0,
		oauthImplicit = 1,
		oauthResourceOwnerPassword = 2,
		oauthClientCredentials = 3,
	}

	/// <summary>
	///  The __Global class provides a collection of static methods.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global 
	{
		/// <summary>
		/// Each base constant equals the first code of its range: client-side errors run from 14592
		/// to 14596, and server-reported errors run from 14576 to 14586, just below them.
		/// </summary>
		public const int SB_OAUTH2_ERROR_BASE = 14592;
		public const int SB_OAUTH2_ERROR_INVALID_HTTP_CODE = 14592;
		public const int SB_OAUTH2_ERROR_INVALID_RESPONSE_FORMAT = 14593;
		public const int SB_OAUTH2_ERROR_INVALID_STATE_PARAMETER = 14594;
		public const int SB_OAUTH2_ERROR_NO_CODE_RECEIVED = 14595;
		public const int SB_OAUTH2_ERROR_NO_REFRESH_TOKEN = 14596;
		public const int SB_OAUTH2_SERVER_ERROR_BASE = 14576;
		public const int SB_OAUTH2_SERVER_ERROR_UNKNOWN = 14576;
		public const int SB_OAUTH2_SERVER_ERROR_ACCESS_DENIED = 14577;
		public const int SB_OAUTH2_SERVER_ERROR_INVALID_CLIENT = 14578;
		public const int SB_OAUTH2_SERVER_ERROR_INVALID_GRANT = 14579;
		public const int SB_OAUTH2_SERVER_ERROR_INVALID_REQUEST = 14580;
		public const int SB_OAUTH2_SERVER_ERROR_INVALID_SCOPE = 14581;
		public const int SB_OAUTH2_SERVER_ERROR_SERVER_FAILURE = 14582;
		public const int SB_OAUTH2_SERVER_ERROR_TEMPORARILY = 14583;
		public const int SB_OAUTH2_SERVER_ERROR_UNAUTH_CLIENT = 14584;
		public const int SB_OAUTH2_SERVER_ERROR_UNSUPPORTED_GRANT = 14585;
		public const int SB_OAUTH2_SERVER_ERROR_UNSUPPORTED_RESPONSE = 14586;

		// Constructor that prevents a default instance of this class from being created.
		private __Global() 
		{

		}

		/// <summary>
		/// Converts the text to UTF-8 bytes and packs those bytes into a string with StringOfBytes;
		/// UTF8Decode reverses the two steps in the opposite order.
		/// </summary>
		internal static string UTF8Encode(string S)
		{
			return SBUtils.__Global.StringOfBytes(SBStrUtils.__Global.StrToUTF8(S));
		}

		internal static string UTF8Decode(string S)
		{
			return SBStrUtils.__Global.UTF8ToStr(SBUtils.__Global.BytesOfString(S));
		}

		internal static string GetFragmentFromURL(string URL)
		{
			string Proto = SBStrUtils.__Global.EmptyString;
			string Login = SBStrUtils.__Global.EmptyString;
			string Password = SBStrUtils.__Global.EmptyString;
			string Host = SBStrUtils.__Global.EmptyString;
			string Path = SBStrUtils.__Global.EmptyString;
			string Query = SBStrUtils.__Global.EmptyString;
			ushort Port = 0;
			string Fragment = SBStrUtils.__Global.EmptyString;

			// ParseURL fills every component through the ref arguments, and only the fragment is
			// kept.
			SBStrUtils.__Global.ParseURL(URL, true, ref Proto, ref Login, ref Password, ref Host, ref Port, ref Path, 
				ref Fragment, ref Query, "");

			return Fragment;
		}

		internal static string GetQueryFromURL(string URL)
		{
			string Proto = SBStrUtils.__Global.EmptyString;
			string Login = SBStrUtils.__Global.EmptyString;
			string Password = SBStrUtils.__Global.EmptyString;
			string Host = SBStrUtils.__Global.EmptyString;
			string Path = SBStrUtils.__Global.EmptyString;
			string Fragment = SBStrUtils.__Global.EmptyString;
			ushort Port = 0;
			string Query = SBStrUtils.__Global.EmptyString;

			SBStrUtils.__Global.ParseURL(URL, true, ref Proto, ref Login, ref Password, ref Host, ref Port, 
				ref Path, ref Fragment, ref Query, "");

			return Query;
		}

		internal static string GetQueryParam(string Query, string ParamName)
		{
			int i = 0;
			int j = 0;
			int p, q;
			char sep;
			string LowerCaseQuery;
			string Delim;
			string Result = SBStrUtils.__Global.EmptyString;

			// Positions found in the lowercased copy are used to cut the original Query, so the
			// returned value keeps its case.
			LowerCaseQuery = SBStrUtils.__Global.StringToLowerInvariant(Query);
			Delim = (SBStrUtils.__Global.StringToLowerInvariant(ParamName) + "=");
			i = 0;
			while (true)
			{
				// A match counts only at the start of the query or right after '&' or '?'. For
				// example, searching "a=1&xcode=2&code=3" for "code" first finds index 5, which
				// follows 'x', so it is skipped. The next find is at 12, after '&', and the value
				// "3" is cut from 17 to the end.
				i = SBStrUtils.__Global.StringIndexOf(LowerCaseQuery, Delim, i);
				if (i < 0) return Result;
				if (i == 0) break;
				sep = Query[i - 1];
				if (sep == '&' || sep == '?') break;
				i++;
			}

			p = i;
			q = Delim != null ? Delim.Length : 0;
			i = p + q;
			// The value ends at the next '&' or at the end of the string, and it is not
			// URL-decoded. A missing parameter returns an empty string, the same as an empty
			// value.
			j = SBStrUtils.__Global.StringIndexOf(LowerCaseQuery, '&', i);
			if (j >= 0)
			{
				Result = SBStrUtils.__Global.StringSubstring(Query, i, j - i);
			}
			else
			{
				Result = SBStrUtils.__Global.StringSubstring(Query, i);
			}

			return Result;

		}

		internal static string GetHeaderByName(SBStringList.TElStringList Headers, string Name)
		{
			string Result = "";
			int lPos = Name != null ? Name.Length : 0;
			int Count = Headers.Count;
			for (int i = 0; i < Count; i++)
			{
				string curString = Headers.get_Strings(i);
				int curLen = curString != null ? curString.Length : 0;
				// A line matches only if it is longer than Name, starts with it, and has ':'
				// directly after it, so "Hostname: x" does not match Name "Host". The first match
				// wins, and leading whitespace is trimmed from the value.
				if (curLen > lPos && SBStrUtils.__Global.StringStartsWith(curString, Name) && curString[lPos] == ':')
				{
					Result = SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring(curString, lPos + 1));
					return Result;
				}
			}

			return Result;
		}

		internal static void SetHeaderByName(SBStringList.TElStringList Headers, string Name, string Value)
		{
			int NameLen = Name != null ? Name.Length : 0;
			int Count = Headers.Count;
			for (int i = 0; i < Count; i++)
			{
				string S = Headers.get_Strings(i);
				int SLen = S != null ? S.Length : 0;
				if (SLen > NameLen && SBStrUtils.__Global.StringStartsWith(S, Name) && S[NameLen] == ':')
				{
					// An existing header line is overwritten in place; otherwise a new line is
					// appended. Both are written as "Name: Value".
					Headers.set_Strings(i, Name + ": " + Value);
					return;
				}
			}

			Headers.Add(Name + ": " + Value);
		}

		internal static string GetHeaderParam(string Value, string ParamName)
		{
			int Pos = 0;
			int Pos2 = 0;
			int p, q;
			string LowerValue, strParamName;
			char sep;
			string Result;

			// With no parameter name, the main value before the first ';' is returned, e.g.
			// "text/html; charset=utf-8" gives "text/html".
			if (SBStrUtils.__Global.StringIsEmpty(ParamName))
			{
				Pos = SBStrUtils.__Global.StringIndexOf(Value, ';');
				if (Pos < 0)
				{
					Result = Value;
				}
				else
				{
					Result = SBStrUtils.__Global.StringSubstring(Value, 0, Pos);
				}

				return Result;
			}

			LowerValue = SBStrUtils.__Global.StringToLowerInvariant(Value);
			strParamName = (SBStrUtils.__Global.StringToLowerInvariant(ParamName) + "=");
			Result = SBStrUtils.__Global.EmptyString;
			Pos = 0;
			while (true)
			{
				// A match must start the value or follow a space or ';'. In "text/html;
				// charset=utf-8", "charset=" is found at 11, so the value runs from 19 to the end,
				// giving "utf-8"; surrounding quotes are not removed.
				Pos = SBStrUtils.__Global.StringIndexOf(LowerValue, strParamName, Pos);
				if (Pos < 0) return Result;
				if (Pos == 0) break;
				sep = Value[Pos - 1];
				if (sep == ' ' || sep == ';') break;
				Pos++;
			}

			p = Pos;
			q = strParamName != null ? strParamName.Length : 0;
			Pos = p + q;
			Pos2 = SBStrUtils.__Global.StringIndexOf(LowerValue, ';', Pos);
			if (Pos2 >= 0)
			{
				Result = SBStrUtils.__Global.StringSubstring(Value, Pos, Pos2 - Pos);
			}
			else
			{
				Result = SBStrUtils.__Global.StringSubstring(Value, Pos);
			}

			return Result;
		}

		internal static void AddParam(StringBuilder SB, string ParamName, string ParamValue)
		{
			// '&' is added only when the builder is non-empty and does not end in '?', so the
			// first pair after "url?" gets no separator. The name and value are appended
			// unencoded.
			if (SB.Length > 0 && SB[SB.Length - 1] != '?') SB.Append('&');
			SB.Append(ParamName);
			SB.Append('=');
			SB.Append(ParamValue);
		}
	}
}
#pragma warning restore 1591
