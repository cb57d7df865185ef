/*
 * Static helpers for the WebDAV server: counting slashes, checking a request's Range and
 * Content-Range values, finding a lock by token, and converting between privilege names and bit
 * flags. Privileges are single-bit Int16 flags combined by OR. The composite read, write and all
 * masks are fields that Initialize fills from the static constructor, so the privilege helpers see
 * them set. The range checks read only the request parameters and keep no state.
 */
using System;
using System.Collections;
using SBStrUtils;
using SBWebDAVCommon;

namespace SBWebDAVServer
{
	public class __Global
	{
		/// <summary>
		/// Scans every character and counts '/'; a null or empty string gives 0, and "/a/b/" gives
		/// 3.
		/// </summary>
		internal static int SlashCount(string S)
		{
			int Result = 0;
			int i = 0;
			int stopVar0 = (S != null ? S.Length : 0) - 1;
			if (i <= stopVar0)
			{
				int stopVar1 = stopVar0 + 1;
				do
				{
					if (S[i] == '/')
						Result++;
					++i;
				} while (!(i == stopVar1));
			}
			return Result;
		}
		
		/// <summary>
		/// True when at least one Range entry was parsed; CheckRange looks only at the first one.
		/// </summary>
		internal static bool RangePresent(SBHTTPSServer.TElHTTPServerRequestParams RequestParams)
		{
			return RequestParams.AcceptRanges.RangeCount > 0;
		}
		
		/// <summary>
		/// A start of 0 or more counts as present; any negative start counts as absent.
		/// </summary>
		internal static bool ContentRangePresent(SBHTTPSServer.TElHTTPServerRequestParams RequestParams)
		{
			return RequestParams.ContentRangeStart > -1L;
		}
		
		/// <summary>
		/// Returns true when no Range entry is present; otherwise it checks the first entry against
		/// a resource of Len bytes.
		/// </summary>
		internal static bool CheckRange(SBHTTPSServer.TElHTTPServerRequestParams RequestParams, long Len)
		{
			bool Result = true;
			if (RequestParams.AcceptRanges.RangeCount > 0)
			{
				long n = RequestParams.AcceptRanges.get_RangeStart(0);
				long e = RequestParams.AcceptRanges.get_RangeEnd(0);
				// Fails when start and end are both -2, when the end is at or past Len, when the
				// start is at or past Len, or when start exceeds end. With Len 100, the range
				// 10-99 passes, while 10-150 and 50-20 fail.
				if (n == -2L && e == -2L || e > 0L && !(e < Len) || (n > 0L && !(e < Len)) || (n >= 0L && !(n < Len)) || (n >= 0L && e >= 0L) && n > e)
					Result = false;
			}
			return Result;
		}
		
		internal static bool CheckContentRange(SBHTTPSServer.TElHTTPServerRequestParams RequestParams)
		{
			bool Result = true;
			if (RequestParams.ContentRangeStart > -1L)
			{
				// Fails when end precedes start, or when a non-negative full size is not above
				// end. Start 0 and end 99 pass with size 100 or a negative size, but fail with
				// size 99.
				if (!(RequestParams.ContentRangeEnd >= RequestParams.ContentRangeStart) || RequestParams.ContentRangeFullSize <= RequestParams.ContentRangeEnd && !(RequestParams.ContentRangeFullSize < 0L))
					Result = false;
			}
			return Result;
		}
		
		/// <summary>
		/// Null, the empty string and the literal "(&lt;&gt;)" all count as no token.
		/// </summary>
		internal static bool EmptyLockToken(string Token)
		{
			return string.IsNullOrEmpty(Token) || Token == "(<>)";
		}
		
		/// <summary>
		/// "read", "write" and "all" map to the composite masks; any unrecognised name throws
		/// EElWebDAVError.
		/// </summary>
		internal static short StrToPrivilege(string S)
		{
			short Result = 0;
			if (SBStrUtils.__Global.StringEquals(S, "write-properties"))
				Result = wdpWriteProps;
			else if (SBStrUtils.__Global.StringEquals(S, "write-content"))
				Result = wdpWriteContent;
			else if (SBStrUtils.__Global.StringEquals(S, "write-acl"))
				Result = wdpWriteACL;
			else if (SBStrUtils.__Global.StringEquals(S, "bind"))
				Result = wdpBind;
			else if (SBStrUtils.__Global.StringEquals(S, "unbind"))
				Result = wdpUnbind;
			else if (SBStrUtils.__Global.StringEquals(S, "read-acl"))
				Result = wdpReadACL;
			else if (SBStrUtils.__Global.StringEquals(S, "read-current-user-privilege-set"))
				Result = wdpReadCurrUserPrivilegeSet;
			else if (SBStrUtils.__Global.StringEquals(S, "unlock"))
				Result = wdpUnlock;
			else if (SBStrUtils.__Global.StringEquals(S, "read"))
				Result = wdpRead;
			else if (SBStrUtils.__Global.StringEquals(S, "write"))
				Result = wdpWrite;
			else if (SBStrUtils.__Global.StringEquals(S, "all"))
				Result = wdpAll;
			else
				throw new SBWebDAVCommon.EElWebDAVError("Internal error");
			return Result;
		}
		
		/// <summary>
		/// Uses exact equality, so only a single flag or one of the three composites converts; a
		/// mix such as 0x18 (bind | unbind) throws.
		/// </summary>
		internal static string PrivilegeToStr(short Privilege)
		{
			string Result = "";
			if (Privilege == wdpWriteProps)
				Result = "write-properties";
			else if (Privilege == wdpWriteContent)
				Result = "write-content";
			else if (Privilege == wdpWriteACL)
				Result = "write-acl";
			else if (Privilege == wdpBind)
				Result = "bind";
			else if (Privilege == wdpUnbind)
				Result = "unbind";
			else if (Privilege == wdpReadACL)
				Result = "read-acl";
			else if (Privilege == wdpReadCurrUserPrivilegeSet)
				Result = "read-current-user-privilege-set";
			else if (Privilege == wdpUnlock)
				Result = "unlock";
			else if (Privilege == wdpRead)
				Result = "read";
			else if (Privilege == wdpWrite)
				Result = "write";
			else if (Privilege == wdpAll)
				Result = "all";
			else
				throw new SBWebDAVCommon.EElWebDAVError("Internal error");
			return Result;
		}
		
		/// <summary>
		/// Lists the matching flags in a fixed order: composites, then read-side flags, then
		/// write-side flags. A composite is listed only when all of its bits are set.
		/// </summary>
		internal static short[] PrivilegesArray(short Privileges, bool IncludeAll, bool IncludeRead, bool IncludeWrite)
		{
			// Ten slots fit the most entries the groups can add: 3 + 2 + 5.
			short[] Result = new short[10];
			int n = 0;
			if (IncludeAll)
			{
				// wdpRead includes 0x100, so an input of 0x60 skips wdpRead here, yet IncludeRead
				// still lists both of its parts.
				if ((Privileges & wdpRead) == wdpRead)
				{
					Result[n] = wdpRead;
					n++;
				}
				if ((Privileges & wdpWrite) == wdpWrite)
				{
					Result[n] = wdpWrite;
					n++;
				}
				if ((Privileges & wdpUnlock) == wdpUnlock)
				{
					Result[n] = wdpUnlock;
					n++;
				}
			}
			if (IncludeRead)
			{
				if ((Privileges & wdpReadACL) == wdpReadACL)
				{
					Result[n] = wdpReadACL;
					n++;
				}
				if ((Privileges & wdpReadCurrUserPrivilegeSet) == wdpReadCurrUserPrivilegeSet)
				{
					Result[n] = wdpReadCurrUserPrivilegeSet;
					n++;
				}
			}
			if (IncludeWrite)
			{
				if ((Privileges & wdpWriteProps) == wdpWriteProps)
				{
					Result[n] = wdpWriteProps;
					n++;
				}
				if ((Privileges & wdpWriteContent) == wdpWriteContent)
				{
					Result[n] = wdpWriteContent;
					n++;
				}
				if ((Privileges & wdpWriteACL) == wdpWriteACL)
				{
					Result[n] = wdpWriteACL;
					n++;
				}
				if ((Privileges & wdpBind) == wdpBind)
				{
					Result[n] = wdpBind;
					n++;
				}
				if ((Privileges & wdpUnbind) == wdpUnbind)
				{
					Result[n] = wdpUnbind;
					n++;
				}
			}
			// Trims the array to the n filled entries, so the result is empty when nothing
			// matched.
			SBUtils.__Global.SetLength(ref Result, n);
			return Result;
		}
		
		/// <summary>
		/// Linear scan that returns the first lock whose Token is ordinally equal, or null for an
		/// empty list or no match. Every entry it visits is cast to TElWebDAVLock.
		/// </summary>
		public static TElWebDAVLock FindLockInList(ArrayList List, string Token)
		{
			TElWebDAVLock Result = null;
			int stopVar0 = List.Count - 1;
			int i = 0;
			if (i <= stopVar0)
			{
				int stopVar1 = stopVar0 + 1;
				do
				{
					if (((TElWebDAVLock)(List[i])).Token == Token)
					{
						Result = ((TElWebDAVLock)(List[i]));
						return Result;
					}
					++i;
				} while (!(i == stopVar1));
			}
			return Result;
		} // FindLockInList
		
		public const string SServerName = "WebDAV Server";
		
		public const string SAllowHeader = "Allow: OPTIONS,PUT,POST,GET,HEAD,DELETE,PROPFIND,PROPPATCH,COPY,MOVE,LOCK,UNLOCK";
		
		public const string SMsHeader = "MS-Author-Via: DAV";
		
		public const string SXMLContentType = "application/xml";
		
		/// <summary>
		/// SDAV12Header lists DAV classes 1, 2 and 3; SDAV1Header leaves out 2.
		/// </summary>
		public const string SDAV12Header = "DAV: 1,2,3";
		
		public const string SDAV1Header = "DAV: 1,3";
		
		/// <summary>
		/// The leading comma lets these be appended to an existing comma-separated value.
		/// </summary>
		public const string SACLHeader = ",access-control";
		
		public const string SCardDAVHeader = ",addressbook";
		
		public const string SCalDAVHeader = ",calendar-access";
		
		public const string SExtendedMkColHeader = "DAV: extended-mkcol";
		
		public const string SAllowACLHeader = ",REPORT,ACL";
		
		public const string SAllowCalDAVHeader = ",MKCALENDAR";
		
		public const string SDirContentType = "httpd/unix-directory";
		
		public const string SLockTokenPrefix = "opaquelocktoken";
		
		public const string SSerializeName = "WebDAVBlackbox";
		
		public const string SSerializeNS = "http://www.vendor.example/";
		
		public const string SLangEn = "en";
		
		public const string SWriteProperties = "Write properties";
		
		public const string SWriteResourceContent = "Write resource content";
		
		public const string SWriteACL = "Write ACL";
		
		public const string SBind = "Bind";
		
		public const string SUnbind = "Unbind";
		
		public const string SReadACL = "Read ACL";
		
		public const string SReadCurrentUserPrivilegeSetProperty = "Read current user privilege set property";
		
		public const string SUnlockResource = "Unlock resource";
		
		public const string SReadAnyObject = "Read any object";
		
		public const string SWriteAnyObject = "Write any object";
		
		public const string SAnyOperation = "Any operation";
		
		/// <summary>
		/// Each flag has its own bit, so flags can be tested with AND as PrivilegesArray does.
		/// </summary>
		public const System.Int16 wdpWriteProps = 0x1;
		
		public const System.Int16 wdpWriteContent = 0x2;
		
		public const System.Int16 wdpWriteACL = 0x4;
		
		public const System.Int16 wdpBind = 0x8;
		
		public const System.Int16 wdpUnbind = 0x10;
		
		public const System.Int16 wdpReadACL = 0x20;
		
		public const System.Int16 wdpReadCurrUserPrivilegeSet = 0x40;
		
		public const System.Int16 wdpUnlock = 0x80;
		
		/// <summary>
		/// Declared as int rather than Int16, and it has no name in either conversion method. It is
		/// used only inside wdpRead.
		/// </summary>
		public const int wdpCalReadFreeBusy = 0x100;
		
		public static System.Int16 wdpRead;
		
		public static System.Int16 wdpWrite;
		
		public static System.Int16 wdpAll;
		
		/// <summary>
		/// Runs before the class's static methods first execute, so the composites are never read
		/// while still 0.
		/// </summary>
		static __Global() { Initialize(); }

		/// <summary>
		/// Gives wdpRead 0x160, wdpWrite 0x1F and wdpAll 0x1FF; calling it again recomputes the
		/// same values.
		/// </summary>
		public static void Initialize()
		{
			wdpRead = wdpReadACL | wdpReadCurrUserPrivilegeSet | wdpCalReadFreeBusy;
			wdpWrite = wdpWriteProps | wdpWriteContent | wdpWriteACL | wdpBind | wdpUnbind;
			wdpAll = (short)(wdpRead | wdpWrite | wdpUnlock);
		}
		
	}
}
