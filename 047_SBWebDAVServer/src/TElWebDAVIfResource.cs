/*
 * Groups the If-header states that apply to one resource URI in an ordered list. Code in the same
 * assembly appends states with Add, and callers read them through Count and the States indexer.
 * Destroy frees each state before freeing the list.
 */
using System;
using System.Collections;
using SBUtils;

namespace SBWebDAVServer
{
    public class TElWebDAVIfResource : TSBDisposableBase
    {
        protected internal string FURI;
        protected internal ArrayList FList;

        protected internal void Add(TElWebDAVIfState State)
        {
             // States keep insertion order, which is the order in which the indexer returns them.
             FList.Add(State);
        }

        protected internal TElWebDAVIfState GetStateByIndex(int Idx)
        {
            // An index outside 0..Count-1 makes ArrayList throw ArgumentOutOfRangeException.
            return (FList[Idx] as TElWebDAVIfState);
        }

        protected internal int GetStatesCount()
        {
            return FList.Count;
        }

        public TElWebDAVIfResource(string URI)
        {
            FURI = URI;
            FList = new ArrayList();
        }

        public override void Destroy()
        {
            TElWebDAVIfState _state;
            int i;
            object _obj;

            for (i = 0; i <= FList.Count - 1; i++)
            {
                _state = FList[i] as TElWebDAVIfState;
                _obj = _state;
                SBUtils.__Global.FreeAndNil(ref _obj);
                _state = (TElWebDAVIfState)_obj;
            }

            _obj = FList;
            SBUtils.__Global.FreeAndNil(ref _obj);
            FList = (ArrayList)_obj;
            base.Destroy();
        }

        public string URI { get { return FURI; } }

        /// <summary>
        /// IndexerName makes the indexer appear as States to languages that use named indexed
        /// properties.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("States")]
        public TElWebDAVIfState this[int Index]
        { 
            get 
            {
                return GetStateByIndex(Index);
            }
        }

        public int Count { get { return GetStatesCount(); } }
    }
}
