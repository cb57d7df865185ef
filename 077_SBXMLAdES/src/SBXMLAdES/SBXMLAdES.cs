/*
 * Keeps an owning list of qualifying-properties references and defines a file-based TSP client
 * subclass that forwards reply parsing to its base class. The list frees each item when it is
 * deleted or cleared, or when the list is destroyed. Indexed reads and deletes are checked against
 * Count and raise EElXMLAdESError when out of range.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBTSPClient;

#pragma warning disable
namespace SBXMLAdES
{
    #region TElXMLQualifyingPropertiesReferenceList

    public class TElXMLQualifyingPropertiesReferenceList : TSBDisposableBase
    {
        /// <summary>
        /// This is the backing store, and the list owns its items: anything removed through Delete
        /// or Clear is freed, not handed back.
        /// </summary>
        protected ArrayList FQualifyingPropertiesRefs;

        protected int GetCount()
        {
            return FQualifyingPropertiesRefs.Count;
        }

        protected TElXMLQualifyingPropertiesReference GetQualifyingPropertiesRef(int Index)
        {
            TElXMLQualifyingPropertiesReference result;
            // The valid range is 0 to Count-1, so with 3 items an Index of 3 or -1 raises error
            // 724995 instead of the ArrayList exception.
            if ((Index >= 0) && (Index < this.Count))
                result = FQualifyingPropertiesRefs[Index] as TElXMLQualifyingPropertiesReference;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);

            return result;
        }

        public TElXMLQualifyingPropertiesReferenceList()
        {
            FQualifyingPropertiesRefs = new ArrayList();
        }

        public override void Destroy()
        {
            // Clear must run first, so every held reference is freed while the ArrayList still
            // exists.
            this.Clear();
            object tempObject;
            // FreeAndNil takes an object by ref, so the field passes through a temporary and is
            // written back as null.
            tempObject = FQualifyingPropertiesRefs;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FQualifyingPropertiesRefs = (ArrayList)tempObject;

            base.Destroy();
        }

        public int Add(TElXMLQualifyingPropertiesReference AQualifyingPropertiesRef)
        {
            int result;
            // A null argument is not stored, and the caller gets -1 instead of an index, so Count
            // stays unchanged.
            if (AQualifyingPropertiesRef != null)
                result = FQualifyingPropertiesRefs.Add(AQualifyingPropertiesRef);
            else
                result = -1;

            return result;
        }

        public void Insert(int Index, TElXMLQualifyingPropertiesReference AQualifyingPropertiesRef)
        {
            // Bounds here are checked only by ArrayList, which raises its own exception rather
            // than EElXMLAdESError.
            FQualifyingPropertiesRefs.Insert(Index, AQualifyingPropertiesRef);
        }

        public void Delete(int Index)
        {
            // The item is freed before it is removed, so a reference obtained earlier through the
            // indexer must not be used afterwards.
            if ((Index >= 0) && (Index < this.Count))
            {
                (FQualifyingPropertiesRefs[Index] as TElXMLQualifyingPropertiesReference).Free();
                FQualifyingPropertiesRefs.RemoveAt(Index);
            }
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        public void Clear()
        {
            for (int Index = 0, stop = FQualifyingPropertiesRefs.Count - 1; Index <= stop; Index++)
            {
                (FQualifyingPropertiesRefs[Index] as TElXMLQualifyingPropertiesReference).Free();
                FQualifyingPropertiesRefs[Index] = null;
            }

            FQualifyingPropertiesRefs.Clear();
        }

        public int Count
        {
            get
            {
                return this.GetCount();
            }
        }

        /// <summary>
        /// This renames the compiled indexer from Item, so languages that see indexers as named
        /// properties get QualifyingPropertiesReference.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("QualifyingPropertiesReference")]
        public TElXMLQualifyingPropertiesReference this[int Index]
        {
            get
            {
                return this.GetQualifyingPropertiesRef(Index);
            }
        }
    }

    #endregion

    #region Auxiliary classes

    class TElFileTSPClientExt : TElFileTSPClient
    {
        /// <summary>
        /// Code in this assembly can call this method, which passes the reply bytes to the base
        /// parser; the parser fills in the server status, the failure info and the reply CMS.
        /// </summary>
        protected internal int ProcessReply(byte[] Reply, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
        {
            ServerResult = 0;
            FailureInfo = 0;
            ReplyCMS = null;
            int result = base.ProcessReply(Reply, out ServerResult, out FailureInfo, out ReplyCMS);

            // The base call's result is passed on: non-zero for a reply that can't be decoded.
            return result;
        }

        public TElFileTSPClientExt()
            : base()
        {
        }

        public TElFileTSPClientExt(TSBComponentBase Owner)
            : base(Owner)
        {
        }
    }

    #endregion
}
