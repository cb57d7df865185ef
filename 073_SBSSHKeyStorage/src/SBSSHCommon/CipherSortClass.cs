/*
 * Pairs an index with a priority and sorts such pairs highest priority first.
 */
using System;
using System.Collections;

namespace SBSSHCommon
{
	#region Sorting routines
	internal class TElSSHCipherSortHelper
	{
		protected internal int FIndex;
		protected internal int FPriority;
		
		public TElSSHCipherSortHelper(int Index, int Priority)
		{
			FIndex = Index;
			FPriority = Priority;
		}
	}

	internal class TSSHCipherSortFuncClass : IComparer
	{
		public int Compare(Object X, Object Y)
		{
			// X priority 5 and Y priority 2 give 2 - 5 = -3, so X sorts first.
			return (Y as TElSSHCipherSortHelper).FPriority - (X as TElSSHCipherSortHelper).FPriority;
		}
	}
	#endregion
}
