/*
 * Holds client-side SSL extension state: a list of acceptable CA names stored as relative
 * distinguished names, and a fallback-connection flag. Callers read the list through the
 * AcceptableCAs indexer and AcceptableCACount. This object owns the entries, freeing them in
 * ClearAcceptableCAs and again in Destroy before the list is released.
 */
using System;
using System.Collections;
using SBUtils;
using SBRDN;
using SBSSLCommon;

namespace SBSSLClient
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElClientSSLExtensions : SBSSLCommon.TElCustomSSLExtensions
	{
		
		internal ArrayList FAcceptableCAs;
		
		internal void ClearAcceptableCAs()
		{
			int I;
			{I = 0;
				int stop = FAcceptableCAs.Count - 1;
				// With an empty list, stop is -1, so the loop body is skipped and only Clear runs.
				if (I <= stop)
					do
					{
						((SBRDN.TElRelativeDistinguishedName) (FAcceptableCAs[I] as SBRDN.TElRelativeDistinguishedName)).Free();
						I++;
					} while (I != stop + 1);
			}
			FAcceptableCAs.Clear();
		}
		
		internal int GetAcceptableCACount()
		{
			int result = FAcceptableCAs.Count;
			return result;
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public SBRDN.TElRelativeDistinguishedName GetAcceptableCA(int Index)
		{
			SBRDN.TElRelativeDistinguishedName result;
			// With three entries, valid indices are 0 to 2; index 3 or -1 throws.
			if ((Index < 0) || (Index >= FAcceptableCAs.Count))
			{
				throw new SBUtils.ESecureBlackboxError("Index out of bounds");
			}
			result = FAcceptableCAs[Index] as SBRDN.TElRelativeDistinguishedName;
			return result;
		}

		internal bool FFallbackConnection;

		public TElClientSSLExtensions() : base()
		{
			FAcceptableCAs = new ArrayList();
			FFallbackConnection = false;
		}

		public override void Destroy()
		{
			// Entries are freed while the list still exists; afterwards FAcceptableCAs is nil, so
			// no member that reads it may be called.
			ClearAcceptableCAs();
			object CAs = FAcceptableCAs;
			SBUtils.__Global.FreeAndNil(ref CAs);
			FAcceptableCAs = CAs as ArrayList;

			base.Destroy();
		}

		[System.Runtime.CompilerServices.IndexerName("AcceptableCAs")]
		public SBRDN.TElRelativeDistinguishedName this[int Index]
		{
			get
			{
				return GetAcceptableCA(Index);
			}
		}

		public int AcceptableCACount
		{
			get
			{
				return GetAcceptableCACount();
			}
		}

		public bool FallbackConnection
		{
			get
			{
				return FFallbackConnection;
			}

			set
			{
				FFallbackConnection = value;
			}
		}
	}
}
