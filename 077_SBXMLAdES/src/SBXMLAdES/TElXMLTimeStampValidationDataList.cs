/*
 * Keeps an ordered list of timestamp validation data elements and frees them when they leave it.
 * Delete and Clear free the elements they remove, and Destroy clears the list before freeing it.
 * Reads by index are checked against Count and throw the XAdES index error otherwise.
 */
using System;
using SBXMLDefs;

namespace SBXMLAdES
{
/// <summary>
/// This class represents a list of XAdES timestamp validation data.
/// </summary>
public class TElXMLTimeStampValidationDataList : SBUtils.TSBDisposableBase
{
    /// <summary>
    /// Holds the elements in insertion order; the positions returned by Add are indexes into it.
    /// </summary>
    protected System.Collections.ArrayList FTSPValidationDataList;
    
    protected int GetCount()
    {
        return FTSPValidationDataList.Count;
    }

    protected TElXMLTimeStampValidationData GetTimeStampValidationData(int Index)
    {
        TElXMLTimeStampValidationData result;

        if (Index >= 0 && Index < Count)
            result = FTSPValidationDataList[Index] as TElXMLTimeStampValidationData;
        else
            throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);

        return result;
    }

    public TElXMLTimeStampValidationDataList() : base()
	{
        FTSPValidationDataList = new System.Collections.ArrayList();
	}

    public override void Destroy()
    {
        Clear();
        object obj = FTSPValidationDataList;
        SBUtils.__Global.FreeAndNil(ref obj);
        FTSPValidationDataList = (System.Collections.ArrayList)obj;
        base.Destroy();
    }

    /// <summary>
    /// Ignores null and returns -1 in that case; otherwise returns the new element's index, for
    /// example 0 for the first.
    /// </summary>
    public int Add(TElXMLTimeStampValidationData ATSPValidationData)
    {
        int result;

        if (ATSPValidationData != null)
            result = FTSPValidationDataList.Add(ATSPValidationData);
        else
            result = -1;

        return result;
    }

    /// <summary>
    /// Relies on ArrayList.Insert for range checking, which allows an Index equal to Count and then
    /// appends.
    /// </summary>
    public void Insert(int Index, TElXMLTimeStampValidationData ATSPValidationData)
    {
        FTSPValidationDataList.Insert(Index, ATSPValidationData);
    }
    
    /// <summary>
    /// Frees the element before removing it, so the caller must not keep using an item after
    /// deleting it.
    /// </summary>
    public void Delete(int Index)
    {
        if (Index >= 0 && Index < Count)
        {
            ((TElXMLTimeStampValidationData)FTSPValidationDataList[Index]).Free();
            FTSPValidationDataList.RemoveAt(Index);
        }
        else
            throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
    }

    /// <summary>
    /// Frees each element in index order and nulls its slot, then empties the list.
    /// </summary>
    public void Clear()
    {
        for (int i = 0, _stop = FTSPValidationDataList.Count - 1; i <= _stop; i++)
        {
            ((TElXMLTimeStampValidationData)FTSPValidationDataList[i]).Free();
            FTSPValidationDataList[i] = null;
        }
        
        FTSPValidationDataList.Clear();
    }

    public int Count
    {
        get
        {
            return GetCount();
        }        
    }
    
    [System.Runtime.CompilerServices.IndexerName("TimeStampValidationData")]
    public TElXMLTimeStampValidationData this[int Index]
    {
        get
        {
            return GetTimeStampValidationData(Index);
        }
    }
	
}
}
