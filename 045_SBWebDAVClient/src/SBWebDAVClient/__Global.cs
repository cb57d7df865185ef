/*
 * Supplies constants and small static helpers for WebDAV client code. They cover message
 * templates, the status codes for multi-status and no-content replies, and checks for HTTP success
 * and authorization failure. HrefsToList reads DAV href elements from parsed XML into a string
 * list, optionally URL-decoding each entry.
 */
using System.Collections.Generic;
using SBWebDAVCommon;
using SBXMLDefs;
using SBXMLCore;
using SBXMLConsts;
using SBXMLUtils;
using SBWinCertStorage;
using SBUtils;
using SBConstants;
using SBX509;
using SBEncoding;
using SBStringList;

namespace SBWebDAVClient
{
	public class __Global
	{
		public const string SHTTPSWebDAVClientNotSet = "You must set HTTPSWebDAVClient property first";
		public const string SHTTPSWebDAVClientPrecondFailed = "Precondition failed: %s: %s";
		public const string SHTTPSWebDAVClientProtectedOrInheritedACE = "Protected and inherited ACEs can't be used in ACL change request";
		internal static long G_TickCounter = 0;
		public const int SB_WEBDAV_MULTI_STATUS_RESPONSE = 207;
		public const int SB_WEBDAV_NO_CONTENT_RESPONSE = 204;

		public const int wdcOne = 1;
		public const int wdcTwo = 2;
		public const int wdcThree = 4;

		/// <summary>
		/// Appends '/' only to a non-empty string that lacks one, so "dir" becomes "dir/", while
		/// null and "" come back unchanged.
		/// </summary>
		public static string AddSlash(string s)
		{
			int Len = (s != null) ? s.Length : 0;
			string Result = s;
			if ((Len > 0) && (s[Len - 1] != '/'))
				Result = Result + "/";
			return Result;
		}

		/// <summary>
		/// Any 2xx code counts as success, so 204 and 207 both pass.
		/// </summary>
		public static bool HTTPSuccess(int Res)
		{
			return (Res >= 200) && (Res <= 299);
		}

		/// <summary>
		/// True only when both codes match, with 401 as the supplementary code.
		/// </summary>
		public static bool Unauthorized(ESecureBlackboxError Err)
		{
			return (Err.ErrorCode == 0x2B909) && (Err.SupplErrorCode == 401);
		}

		internal static void TickCounter()
		{
			G_TickCounter++;
		}

		internal static string DecodeXMLURL(string URL)
		{
			return SBEncoding.__Global.URLDecode(URL, false);
		}

		/// <summary>
		/// Adds the text of each D:href child, with D bound to "DAV:", to List in document order,
		/// decoding it first when Decode is set.
		/// </summary>
		internal static void HrefsToList(TElXMLDOMElement Elem, TElStringList List, bool Decode)
		{
			TElXMLNamespaceMap Helper = new TElXMLNamespaceMap();
			TElXMLNodeSet Subnodes = default(TElXMLNodeSet);
			
			try
			{
				Helper.AddNamespace("D", "DAV:");
				Subnodes = Elem.SelectNodes("D:href", Helper);
				for (int i = 0; i <= Subnodes.Count - 1; i++)
				{
					TElXMLDOMElement Node = Subnodes.get_NodeDefault(i) as TElXMLDOMElement;
					if (Decode)
					{
						List.Add(DecodeXMLURL(Node.TextContent));
					}
					else
					{
						List.Add(Node.TextContent);
					}
				}
			}
			finally
			{
				// Passes both helper objects through FreeAndNil even when selection or decoding
				// throws.
				object Obj = Subnodes;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Subnodes = (TElXMLNodeSet)Obj;
				Obj = Helper;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Helper = (TElXMLNamespaceMap)Obj;
			}
		}

	}


}
