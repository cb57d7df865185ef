/*
 * Gives typed access to the inherited FTimestamps storage for v1.2.2 timestamps, with a
 * range-checked indexer that raises EElXMLAdESError.
 */
using System;
using SBXMLDefs;

namespace SBXMLAdES
{
	public class TElXMLTimestampList_v1_2_2 : TElXMLCustomTimestampList
	{
		protected TElXMLTimestamp_v1_2_2 GetTimestamp(Int32 Index)
		{
			// Count comes from the base list; the as cast gives null for an in-range entry of
			// another type.
			if ((Index >= 0) && (Index < Count))
				return FTimestamps[Index] as TElXMLTimestamp_v1_2_2;
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public int Add(TElXMLTimestamp_v1_2_2 ATimestamp)
		{
			// Null is not stored and yields -1.
			if (ATimestamp != null)
				return FTimestamps.Add(ATimestamp);
			else
				return -1;
		}

		public void Insert(Int32 Index, TElXMLTimestamp_v1_2_2 ATimestamp) { FTimestamps.Insert((int)Index, (object)ATimestamp); }

		public TElXMLTimestampList_v1_2_2() { }

		[System.Runtime.CompilerServices.IndexerName("Timestamp")]
		public TElXMLTimestamp_v1_2_2 this[Int32 Index] { get { return GetTimestamp(Index); } }
	}
}
