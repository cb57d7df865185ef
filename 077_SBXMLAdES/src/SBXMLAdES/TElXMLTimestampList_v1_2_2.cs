/*
 * Provides typed access to the inherited timestamp collection for the 1.2.2 timestamp type. Add
 * and Insert put values into the base FTimestamps list, and the indexer reads them back.
 */
namespace SBXMLAdES
{
    using System;

    using SBUtils;
    using SBXMLDefs;

    public class TElXMLTimestampList_v1_2_2 : TElXMLCustomTimestampList
    {
    #region Protected Members

        /// <summary>
        /// The as-cast returns null for an entry of another type; indexes outside 0 to Count-1
        /// raise error 724995.
        /// </summary>
        protected TElXMLTimestamp_v1_2_2 GetTimestamp(int Index)
        {
            TElXMLTimestamp_v1_2_2 result;
            if (Index >= 0 && Index < Count)
                result = FTimestamps[Index] as TElXMLTimestamp_v1_2_2;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
            return result;
        }

    #endregion
    #region Public Members

        /// <summary>
        /// Null is rejected with -1; otherwise the index of the new entry is returned.
        /// </summary>
        public int Add(TElXMLTimestamp_v1_2_2 ATimestamp)
        {
            int result;
            if (ATimestamp != null)
                result = FTimestamps.Add(ATimestamp);
            else
                result = -1;
            return result;
        }

        /// <summary>
        /// The value is inserted without a null or range check.
        /// </summary>
        public void Insert(int Index, TElXMLTimestamp_v1_2_2 ATimestamp)
        {
            FTimestamps.Insert(Index, ATimestamp);
        }

        [System.Runtime.CompilerServices.IndexerName("Timestamp")]
        public TElXMLTimestamp_v1_2_2 this[int Index]
        {
            get
            {
                return GetTimestamp(Index);
            }
        }
    #endregion

    }
}
