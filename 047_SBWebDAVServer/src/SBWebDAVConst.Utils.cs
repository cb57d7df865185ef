/*
 * Sorts URL strings for WebDAV copy and delete batches by two keys: whether CollectionURL accepts
 * the URL, and then its SlashCount. TURLCopyCompare puts collections and smaller counts first, and
 * TURLDeleteCompare reverses both keys. The two static holder classes expose shared mutable
 * fields.
 */
using System;
using System.Collections;
using SBWebDAVCommon;

#pragma warning disable 219
#pragma warning disable 168

namespace SBWebDAVServer
{
	internal class TURLCopyCompare : IComparer
	{
		/// <summary>
		/// Collection status decides first, and depth only breaks ties between URLs of the same
		/// kind; for example, SlashCount 2 against 3 gives -1. Operands that are not strings throw.
		/// </summary>
		public int Compare(Object X, Object Y)
		{
			if (!(X is String) || !(Y is String))
				throw new Exception("Operands are not strings");
			String S1 = X as String;
			String S2 = Y as String;
			int res;
			if (SBWebDAVCommon.__Global.CollectionURL(S1) && (!SBWebDAVCommon.__Global.CollectionURL(S2)))
				res = -1;
			else if (SBWebDAVCommon.__Global.CollectionURL(S2) && (!SBWebDAVCommon.__Global.CollectionURL(S1)))
				res = 1;
			else
			{
				int d11 = __Global.SlashCount(S1);
				int d21 = __Global.SlashCount(S2);
				
				if (d11 > d21)
					res = 1;
				else if (d11 < d21)
					res = -1;
				else
					res = 0;
			}
			return res;
		}
	}

	internal class TURLDeleteCompare : IComparer
	{
		/// <summary>
		/// Mirrors the copy order: a collection against a non-collection gives 1, and for URLs of
		/// the same kind SlashCount 3 against 2 gives -1, so deeper entries sort first.
		/// </summary>
		public int Compare(Object X, Object Y)
		{
			if (!(X is String) || !(Y is String))
				throw new Exception("Operands are not strings");
			String S1 = X as String;
			String S2 = Y as String;
			int res;
			if (SBWebDAVCommon.__Global.CollectionURL(S1) && (!SBWebDAVCommon.__Global.CollectionURL(S2)))
				res = 1;
			else if (SBWebDAVCommon.__Global.CollectionURL(S2) && (!SBWebDAVCommon.__Global.CollectionURL(S1)))
				res = -1;
			else
			{
				int d11 = __Global.SlashCount(S1);
				int d21 = __Global.SlashCount(S2);	
				if (d11 > d21)
					res = -1;
				else if (d11 < d21)
					res = 1;
				else
					res = 0;
			}
			return res;
		}
	}

    internal static class TSBWebDAVPrivileges 
	{
		public static Int16 None;
    }

    internal static class TElWebDAVLockFindHandle
    {
        public static object Value;
    }
}
#pragma warning restore 168
#pragma warning restore 219
