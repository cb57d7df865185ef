using System;
using System.Collections;
using SBUtils;

namespace SBDC
{
	/// <summary>
	/// Orders the messages a request signature covers by their IDs, so that signer and verifier
	/// hash them in the same order.
	/// </summary>
	public class TElDCSigMessageSortComparer : TSBDisposableBase, IComparer
	{
		public int Compare(object X, object Y)
		{
			return string.CompareOrdinal(((TElDCBaseMessage)X).ID, ((TElDCBaseMessage)Y).ID);
		}
	}
}
