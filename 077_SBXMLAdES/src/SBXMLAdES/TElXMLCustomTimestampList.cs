/*
 * Keeps an ordered list of timestamp objects that it owns. Callers put items in with Add or Insert
 * and read them back by position through the indexer. Delete, Clear and Destroy call Free on each
 * removed item. Once an item has been handed to the list, it must not be used again after it is
 * deleted or the list is cleared.
 */
using System;
using SBUtils;
using SBX509;
using SBHashFunction;
using SBCryptoProv;
using SBTSPCommon;
using SBTSPClient;
using SBXMLCore;
using SBXMLDefs;
using static SBUtils.__Global;

namespace SBXMLAdES
{
    public class TElXMLCustomTimestampList : TSBDisposableBase
    {
        /// <summary>
        /// Every item here is owned by the list. Delete, Clear and Destroy free items through this
        /// list.
        /// </summary>
        protected ArrayList FTimestamps;

        protected int GetCount()
        {
            return FTimestamps.Count;
        }

        /// <summary>
        /// Valid indexes run from 0 to Count-1. For example, with Count 3, index 3 or -1 raises
        /// error 724995. The `as` cast gives null for an entry that is not a TElXMLCustomTimestamp.
        /// </summary>
        protected virtual TElXMLCustomTimestamp GetTimestamp(int Index)
        {
            if ((Index >= 0) && (Index < Count))
                return FTimestamps[Index] as TElXMLCustomTimestamp;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        public TElXMLCustomTimestampList()
        {
            FTimestamps = new ArrayList();
        }

        /// <summary>
        /// Clear runs first so that each held timestamp is freed before the container itself is
        /// released.
        /// </summary>
        public override void Destroy()
        {
            this.Clear();
            object obj = FTimestamps;
            FreeAndNil(ref obj);
            FTimestamps = null;
            base.Destroy();
        }

        /// <summary>
        /// Returns the position from FTimestamps.Add. A null argument is not stored, and the method
        /// returns -1.
        /// </summary>
        public virtual int Add(TElXMLCustomTimestamp ATimestamp)
        {
            if (ATimestamp != null)
                return FTimestamps.Add(ATimestamp);
            else
                return -1;
        }

        /// <summary>
        /// No index or null check is made here; the value goes straight to FTimestamps.Insert.
        /// </summary>
        public virtual void Insert(int Index, TElXMLCustomTimestamp ATimestamp)
        {
            FTimestamps.Insert(Index, ATimestamp);
        }

        /// <summary>
        /// The item is freed before its slot is removed, so any outside reference to it is stale
        /// afterwards.
        /// </summary>
        public void Delete(int Index)
        {
            if ((Index >= 0) && (Index < Count))
            {
                (FTimestamps[Index] as TElXMLCustomTimestamp).Free();
                FTimestamps.RemoveAt(Index);
            }
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        /// <summary>
        /// Each element is freed and its slot set to null before the list is emptied. The list can
        /// then be reused.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i <= FTimestamps.Count - 1; i++)
            {
                (FTimestamps[i] as TElXMLCustomTimestamp).Free();
                FTimestamps[i] = null;
            }

            FTimestamps.Clear();
        }

        public int Count
        {
            get { return GetCount(); }
        }

        [System.Runtime.CompilerServices.IndexerName("Timestamp")]
        public TElXMLCustomTimestamp this[int Index]
        {
            get { return GetTimestamp(Index); }
        }
    }
}
