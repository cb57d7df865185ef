/*
 * Stores an owned, ordered collection of Include objects. Items are added or inserted, read by
 * position through the indexer, and freed when deleted, cleared or when the list is destroyed.
 */
using System;
using SBUtils;
using SBXMLDefs;
using static SBUtils.__Global;

namespace SBXMLAdES
{
    public class TElXMLIncludeList : TSBDisposableBase
    {
        /// <summary>
        /// The entries are owned: Delete, Clear and Destroy free them.
        /// </summary>
        protected ArrayList FIncludes;

        protected int GetCount()
        {
            return FIncludes.Count;
        }

        /// <summary>
        /// Indexes from 0 to Count-1 are accepted. Anything outside that range raises 724995; for
        /// example, index 2 with Count 2 fails.
        /// </summary>
        protected TElXMLInclude GetInclude(int Index)
        {
            if ((Index >= 0) && (Index < Count))
                return FIncludes[Index] as TElXMLInclude;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        public TElXMLIncludeList()
        {
            FIncludes = new ArrayList();
        }

        /// <summary>
        /// The includes are freed through Clear before the container itself is released.
        /// </summary>
        public override void Destroy()
        {
            this.Clear();
            object obj = FIncludes;
            FreeAndNil(ref obj);
            FIncludes = null;
            base.Destroy();
        }

        /// <summary>
        /// A null include is not stored and gives -1. Otherwise the result is the new position.
        /// </summary>
        public int Add(TElXMLInclude AInclude)
        {
            if (AInclude != null)
                return FIncludes.Add(AInclude);
            else
                return -1;
        }

        public void Insert(int Index, TElXMLInclude AInclude)
        {
            FIncludes.Insert(Index, AInclude);
        }

        /// <summary>
        /// The include is freed before removal, so references held elsewhere become invalid.
        /// </summary>
        public void Delete(int Index)
        {
            if ((Index >= 0) && (Index < Count))
            {
                (FIncludes[Index] as TElXMLInclude).Free();
                FIncludes.RemoveAt(Index);
            }
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        /// <summary>
        /// Every include is freed and its slot nulled before the list is emptied.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i <= FIncludes.Count - 1; i++)
            {
                (FIncludes[i] as TElXMLInclude).Free();
                FIncludes[i] = null;
            }

            FIncludes.Clear();
        }

        public int Count
        {
            get { return GetCount(); }
        }

        [System.Runtime.CompilerServices.IndexerName("Includes")]
        public TElXMLInclude this[int Index]
        {
            get { return GetInclude(Index); }
        }
    }
}
