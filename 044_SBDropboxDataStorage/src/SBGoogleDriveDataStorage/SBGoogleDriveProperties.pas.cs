/*
 * A lazily loaded collection of the custom properties attached to a Google Drive object. Every
 * read, and also Add, Exists and IndexOf, first calls Refresh when the list is null; Refresh
 * fetches the property list through the storage's PropertyList and loads it. A property is
 * identified by its key together with its visibility, so the same key can appear once as private
 * and once as public. Add asks the storage to set the property, passing the current ETag, and
 * appends the new object only if that call succeeds.
 */
using System;
using SBDataStorage;
using SBGoogleDriveDataStorage;
using SBJSON;
using SBStrUtils;
using SBUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBGoogleDriveDataStorage
{
public partial class TElGoogleDriveProperties
{
    protected internal int GetCount()
    {
        if (FList == null)
            Refresh();
        return FList.Count;
    }

    protected internal TElGoogleDriveProperty GetItem(int Index)
    {
        if (FList == null)
            Refresh();
        // The as cast yields null for an entry that is not a property; an out-of-range index
        // throws from the ArrayList.
        return FList[Index] as TElGoogleDriveProperty;
    }
    
    public TElGoogleDriveProperties(TElGoogleDriveDataStorageObject AOwner)
    {
        FETag = EmptyString;
        FOwner = AOwner;
    }

    public override void Destroy()
    {
        Clear();
        base.Destroy();
    }

    public int Add(string Key, TSBGoogleDrivePropertyVisibility Visibility, string Value)
    {
        if (FList == null)
            Refresh();

        TElGoogleDriveProperty prop = new TElGoogleDriveProperty(FOwner);
        try
        {
            // The new property is the target of PropertySet; if that call or the append throws,
            // the property is freed and the exception rethrown, so the list never holds a
            // half-built item.
            GetStorage().PropertySet(FOwner.ID, Key, Visibility, Value, FETag, "etag,key,kind,value,visibility", prop);
            return FList.Add(prop);
        }
        catch (Exception)
        {
            object obj = prop;
            FreeAndNil(ref obj);
            throw;
        }
    }

    public bool Exists(string Key, TSBGoogleDrivePropertyVisibility Visibility)
    {
        if (FList == null)
            Refresh();

        var loopTo = FList.Count - 1;
        for (int i = 0; i <= loopTo; i++)
        {
            // Linear scan in which the first entry matching both key and visibility wins; e.g. key
            // colour with gdpvPublic does not match a private colour entry.
            if (((FList[i] as TElGoogleDriveProperty).Key == Key) && ((FList[i] as TElGoogleDriveProperty).Visibility == Visibility))
                return true;
        }

        return false;
    }

    public int IndexOf(TElGoogleDriveProperty Prop)
    {
        if (FList == null)
            Refresh();
        return FList.IndexOf(Prop);
    }
    
    public int IndexOf(string Key, TSBGoogleDrivePropertyVisibility Visibility)
    {
        if (FList == null)
            Refresh();

        var loopTo = FList.Count - 1;
        for (int i = 0; i <= loopTo; i++)
        {
            if (((FList[i] as TElGoogleDriveProperty).Key == Key) && ((FList[i] as TElGoogleDriveProperty).Visibility == Visibility))
                return i;
        }

        return -1;
    }

    public void Refresh()
    {
        Clear();
        // The field list asks only for what Load reads: the list's kind and etag, plus each item's
        // etag, key, kind, value and visibility.
        TElJsonObject data = GetStorage().PropertyList(FOwner.ID, FETag, "kind,etag,items(etag,key,kind,value,visibility)");
        try
        {
            Load(data);
        }
        finally
        {
            // The JSON response is freed in the finally block whether or not Load throws.
            object obj = data;
            FreeAndNil(ref obj);
        }
    }

    public string ValueByKey(string Key, TSBGoogleDrivePropertyVisibility Visibility)
    {
            int index = IndexOf(Key, Visibility);
            if (index < 0)
            {
                string visText;
                // The visibility is turned into text only to fill the 129068 error message.
                if (Visibility == TSBGoogleDrivePropertyVisibility.gdpvPrivate)
                    visText = "private";
                else if (Visibility == TSBGoogleDrivePropertyVisibility.gdpvPublic)
                    visText = "public";
                else
                    visText = "unknown";
                throw new EElGoogleDriveDataStorageError(129068, "Property with key \"{0}\" and visibility \"{1}\" could not be found", Key, visText);
            }
            return (FList[index] as TElGoogleDriveProperty).Value;
    }
    public int Count { get { return GetCount(); }}

    public string ETag { get { return FETag; }}
    
    [System.Runtime.CompilerServices.IndexerName("Items")]
    public TElGoogleDriveProperty this[int Index] { get { return GetItem(Index); }}

    public TElGoogleDriveDataStorageObject Owner { get { return FOwner; }} 
}
}
