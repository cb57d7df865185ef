/*
 * Keeps an ordered ArrayList of TElXMLInclude items, where reads and deletes outside 0..Count-1
 * raise EElXMLAdESError; order matters because timestamps hash the items' data in list order.
 */
using System;
using SBXMLDefs;

namespace SBXMLAdES
{
	public class TElXMLIncludeList
	{
		protected System.Collections.ArrayList FIncludes;

		protected int GetCount() { return FIncludes.Count; }

		protected TElXMLInclude GetInclude(Int32 Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FIncludes[Index] as TElXMLInclude;
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public TElXMLIncludeList() : base()
		{
			FIncludes = new System.Collections.ArrayList();
		}

		/// <summary>
		/// A null include is skipped and yields -1; otherwise the index it was stored at is
		/// returned.
		/// </summary>
		public int Add(TElXMLInclude AInclude)
		{
			if (AInclude != null)
				return FIncludes.Add(AInclude);
			else
				return -1;
		}

		/// <summary>
		/// Relies on ArrayList.Insert for range checking, so its exception differs from the one
		/// Delete raises.
		/// </summary>
		public void Insert(Int32 Index, TElXMLInclude AInclude) { FIncludes.Insert((int)Index, (object)AInclude); }

		public void Delete(Int32 Index)
		{
			if ((Index >= 0) && (Index < Count))
				FIncludes.RemoveAt((int)Index);
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public void Clear() { FIncludes.Clear(); }

		public Int32 Count { get { return GetCount(); } }

		[System.Runtime.CompilerServices.IndexerName("Includes")]
		public TElXMLInclude this[Int32 Index] { get { return GetInclude(Index); } }
	}
}
