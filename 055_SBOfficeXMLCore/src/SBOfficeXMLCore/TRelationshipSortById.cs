/*
 * Orders relationships by an ordinal comparison of their ID strings, serving as an IComparer for
 * collections such as ArrayList.
 */
using System;

using System.Collections;





using SBStrUtils;
using SBUtils;
using SBX509;
using SBConstants;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLParser;
using SBXMLCore;
using SBXMLSec;



namespace SBOfficeXMLCore
{
	internal class TRelationshipSortById : System.Collections.IComparer
	{
		public int Compare(Object X, Object Y)
		{
			return String.CompareOrdinal((X as TElOfficeOpenXMLRelationship).ID, (Y as TElOfficeOpenXMLRelationship).ID);
		}
	}
}
