/*
 * Supplies an IComparer that orders DOM elements by ascending RelativeIndex; the interface method
 * forwards to Compare.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLAdESIntf
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TXMLElementSortByRelativeIndex : IComparer
	{
		internal int Compare(Object X, Object Y)
		{
			// RelativeIndex 3 against 5 yields -2, so X sorts first.
			return ((SBXMLCore.TElXMLDOMElement)(X)).RelativeIndex - ((SBXMLCore.TElXMLDOMElement)(Y)).RelativeIndex;
		}

		int IComparer.Compare(Object X, Object Y)
		{
			return Compare(X, Y);
		}
	}
}
