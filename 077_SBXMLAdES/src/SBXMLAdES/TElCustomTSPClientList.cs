/*
 * Keeps an ordered list of TSP clients, and the ownership flag fixed at construction decides
 * whether Delete and Clear also free the clients. Destroy runs Clear first, so owned clients are
 * freed along with the list.
 */
namespace SBXMLAdES
{
    using System;

    using SBUtils;
    using SBTSPClient;
    using SBXMLDefs;

    using static SBUtils.__Global;

    public class TElCustomTSPClientList : TSBDisposableBase
    {
    #region Protected Members

        protected  ArrayList   FTSPClients;
        protected  bool    FOwnItems;

        protected int GetCount()
        {
            return FTSPClients.Count;
        }

        protected TElCustomTSPClient GetTSPClient(int Index)
        {
            TElCustomTSPClient result;
            if (Index >= 0 && Index < Count)
                result = FTSPClients[Index] as TElCustomTSPClient;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
            return result;
        }

    #endregion
    #region Public Members

        /// <summary>
        /// AOwnItems cannot be changed after construction.
        /// </summary>
        public TElCustomTSPClientList( bool AOwnItems )
        {
            FTSPClients = new ArrayList();
            FOwnItems = AOwnItems;
        }

        public override void  Destroy()
        {
            Clear();
            FreeAndNil(ref FTSPClients);
            base.Destroy();
        }

        /// <summary>
        /// Null is rejected with -1 instead of being stored; otherwise the new index is returned.
        /// </summary>
        public int Add(TElCustomTSPClient ATSPClient)
        {
            int result;
            if (ATSPClient != null)
                result = FTSPClients.Add(ATSPClient);
            else
                result = -1;
            return result;
        }

        /// <summary>
        /// Unlike Add, this passes the value and index straight to the ArrayList without checks.
        /// </summary>
        public void Insert(int Index, TElCustomTSPClient ATSPClient)
        {
            FTSPClients.Insert(Index, ATSPClient);
        }

        /// <summary>
        /// Out-of-range indexes raise error 724995; an owned client is freed before its slot is
        /// removed.
        /// </summary>
        public void Delete(int Index)
        {
            if (Index >= 0 && Index < Count)
            {
                if (FOwnItems)
                    (FTSPClients[Index] as TElCustomTSPClient).Free();    
                FTSPClients.RemoveAt(Index);
            }
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        public void Clear()
        {
            if (FOwnItems)
                for (int i = 0, stop_ = FTSPClients.Count - 1; i <= stop_; i++)
                {
                    (FTSPClients[i] as TElCustomTSPClient).Free();
                    // Each slot is nulled after its client is freed, before the list itself is
                    // emptied.
                    FTSPClients[i] = null;
                }
            FTSPClients.Clear();
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        public bool OwnItems
        {
            get
            {
                return FOwnItems;
            }
        }

        /// <summary>
        /// Read-only; an index outside 0 to Count-1 raises error 724995.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("TSPClients")]
        public TElCustomTSPClient this[int Index]
        {
            get
            {
                return GetTSPClient(Index);
            }
        }
    #endregion
    }
}
