/*
 * Keeps an ordered list of TSP client objects in an ArrayList, addressed by zero-based index,
 * where reads and deletes outside 0..Count-1 raise EElXMLAdESError.
 */
using System;
using SBXMLDefs;
using SBTSPClient;

namespace SBXMLAdES
{
	public class TElCustomTSPClientList
	{
		protected System.Collections.ArrayList FTSPClients;
		/// <summary>
		/// Set once by the constructor and only exposed through OwnItems; nothing in this class
		/// acts on it.
		/// </summary>
		protected bool FOwnItems;

		protected int GetCount() { return FTSPClients.Count; }

		protected TElCustomTSPClient GetTSPClient(Int32 Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FTSPClients[Index] as TElCustomTSPClient;
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public TElCustomTSPClientList(Boolean AOwnItems) : base()
		{
			FTSPClients = new System.Collections.ArrayList();
			FOwnItems = AOwnItems;
		}

		/// <summary>
		/// A null client is not stored and yields -1; otherwise the new item's index is returned,
		/// e.g. 0 for the first add.
		/// </summary>
		public int Add(TElCustomTSPClient ATSPClient)
		{
			if (ATSPClient != null)
				return FTSPClients.Add(ATSPClient);
			else
				return -1;
		}

		/// <summary>
		/// Takes any index ArrayList.Insert accepts (0..Count) and raises that call's own exception
		/// outside it, not EElXMLAdESError.
		/// </summary>
		public void Insert(Int32 Index, TElCustomTSPClient ATSPClient) { FTSPClients.Insert((int)Index, (object)ATSPClient); }

		public void Delete(Int32 Index)
		{
			if ((Index >= 0) && (Index < Count))
				FTSPClients.RemoveAt((int)Index);
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public void Clear() { FTSPClients.Clear(); }

		public Int32 Count { get { return GetCount(); } }
		public Boolean OwnItems { get { return FOwnItems; } }

		[System.Runtime.CompilerServices.IndexerName("TSPClients")]
		public TElCustomTSPClient this[Int32 Index] { get { return GetTSPClient(Index); } }
	}
}
