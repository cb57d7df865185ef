/*
 * Holds a list of encapsulated OCSP data elements and exposes them as parsed TElOCSPResponse
 * objects. The base list stores the raw encoded entries. FOCSPResponses is a parallel cache,
 * filled lazily by GetOCSPResponse when the OCSPResponses indexer first reads an index.
 * AddOCSPResponse works the other way, serializing a response into a new encapsulated element.
 * Clear and Destroy free the cached responses.
 */
using System;
using System.Text;
using SBXMLDefs;
using SBOCSPClient;

namespace SBXMLAdES
{
/// <summary>
/// This class represents an XML-Encoded list of OCSP responses, and provided
/// access to them.
/// </summary>
public class TElXMLOCSPValues : TElXMLEncapsulatedPKIDataList
{
    /// <summary>
    /// Parsed responses by index. A slot stays null until it is read, and this list frees the
    /// responses it holds.
    /// </summary>
    protected System.Collections.ArrayList FOCSPResponses;
    
    protected TElOCSPResponse GetOCSPResponse(int Index)
    {
        if (Index < 0 || Index >= Count)
            throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        
        // Pads the cache with nulls so any index below Count can be assigned; for example, a cache
        // of 1 slot and Index 3 grows to 4 slots.
        if (Index >= FOCSPResponses.Count)
            while (Index >= FOCSPResponses.Count)
                FOCSPResponses.Add(null);

        if (!(FOCSPResponses[Index] is TElOCSPResponse))
        {
            TElXMLEncapsulatedPKIData v = GetPKIData(Index);
            TElOCSPResponse ocsp = new TElOCSPResponse();
            try
            {
                // Parses the raw bytes of the matching element. On failure the half-built response
                // is freed, the slot is left empty and the error is rethrown.
                ocsp.Load(v.Data, 0, (v.Data != null) ? v.Data.Length : 0);
                FOCSPResponses[Index] = ocsp;
            }
            catch (Exception)
            {
                object obj = ocsp;
                SBUtils.__Global.FreeAndNil(ref obj);
                ocsp = (TElOCSPResponse)obj;
                throw;
            }
        }
        
        return (TElOCSPResponse)FOCSPResponses[Index];
    }

    public TElXMLOCSPValues() : base()
    {
        FOCSPResponses = new System.Collections.ArrayList();
    }

    public override void Destroy()
    {
        Clear();
        object obj = FOCSPResponses;
        SBUtils.__Global.FreeAndNil(ref obj);
        FOCSPResponses = (System.Collections.ArrayList)obj;
        base.Destroy();
    }

    public int AddOCSPResponse(TElOCSPResponse AOCSPResponse, short AXAdESVersion)
    {
        byte[] data = null;
        
        try
        {
            int dataLen = 0;
            // The first Save runs with a zero length, and the dataLen it leaves is used to size
            // the buffer before the second Save writes into it. The length is then set again to
            // what was written.
            AOCSPResponse.Save(ref data, 0, ref dataLen);
            SBUtils.__Global.SetLength(ref data, dataLen);
            AOCSPResponse.Save(ref data, 0, ref dataLen);
            SBUtils.__Global.SetLength(ref data, dataLen);

            TElXMLEncapsulatedOCSPValue pkiData = new TElXMLEncapsulatedOCSPValue(AXAdESVersion);
            pkiData.Data = data;
            // Version 1 keeps the element's default encoding; every other version sets Encoding to
            // 1.
            if (AXAdESVersion != 1)
                pkiData.Encoding = 1;
            
            return Add(pkiData);
        }
        finally
        {
            SBUtils.__Global.ReleaseArray(ref data);
        }
    }

    public override void Clear()
    {
        base.Clear();
        
        if (FOCSPResponses != null)
        {
            int i = 0;
            int _stop = FOCSPResponses.Count - 1;
            if (i <= _stop)
            {
                _stop++;
                do
                {
                    if (FOCSPResponses[i] != null)
                    {
                        ((TElOCSPResponse)FOCSPResponses[i]).Free();
                        FOCSPResponses[i] = null;
                    }
                    i++;
                } while (i != _stop);
            }
            FOCSPResponses.Clear();
        }
    }

    [System.Runtime.CompilerServices.IndexerName("OCSPResponses")]
    public TElOCSPResponse this[int Index]
    {
        get
        {
            return GetOCSPResponse(Index);
        }
    }
 
}
}
