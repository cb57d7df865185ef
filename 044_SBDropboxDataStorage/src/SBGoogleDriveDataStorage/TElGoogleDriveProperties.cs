/*
 * Holds the state of the property collection and its JSON loading: the ETag of the last list, the
 * list of property objects and the owning Drive object. Clear frees every property and the list.
 * Assign deep-copies another collection, and Load rebuilds the list from a drive#propertyList
 * response. GetStorage resolves the storage through the owner, so every server call needs the
 * owner to be set.
 */
using System;
using System.Collections;
using SBUtils;
using SBStrUtils;
using SBTypes;
using SBConstants;
using SBJSON;
using SBDataStorage;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBGoogleDriveDataStorage
{
    [PopulateAsyncMethods(true)]
    public partial class TElGoogleDriveProperties  : TSBDisposableBase
    {
        protected internal string FETag;

        /// <summary>
        /// Null until loaded or after Clear; the accessors treat null as the signal to fetch.
        /// </summary>
        protected internal ArrayList FList;

        protected internal TElGoogleDriveDataStorageObject FOwner;

        protected internal void Assign(TElGoogleDriveProperties Source)
        {
            Clear();
            // The ETag is copied even when the source list was never loaded.
            FETag = Source.FETag;
            if (Source.FList == null) return;
            FList = new ArrayList();
            var loopTo = Source.FList.Count - 1;
            for (int i = 0; i <= loopTo; i++)
                FList.Add(((TElGoogleDriveProperty)Source.FList[i]).Clone());
        }

        protected internal void Clear()
        {
            ReleaseString(ref FETag);
            if (FList != null)
            {
                TElGoogleDriveProperty t;
                if (FList.Count > 0)
                {
                    var loopTo = FList.Count - 1;
                    for (int i = 0; i <= loopTo; i++)
                    {
                        t = (TElGoogleDriveProperty)FList[i];
                        // The slot is nulled before freeing, so the list holds no freed object
                        // partway through the loop.
                        FList[i] = null;
                        object obj = t;
                        FreeAndNil(ref obj);
                    }
                }
                object list = FList;
                FreeAndNil(ref list);
                FList = (ArrayList)list;
            }
        }

        protected internal TElGoogleDriveDataStorage GetStorage()
        {
            if (FOwner == null)
                throw new EElGoogleDriveDataStorageError(129043, "Google Drive data storage not found");
            return FOwner.GetStorage();
        }

        protected internal void Load(TElJsonObject Data)
        {
            // Load always starts from an empty collection; a null Data returns here and leaves
            // FList null after Clear.
            Clear();
            if (Data == null)
                return;

            TElJsonObject propData;
            TElGoogleDriveProperty prop;

            string kind = Data.GetStringValue("kind", EmptyString);
            if (!StringIsEmpty(kind) && (!StringEquals(kind, "drive#propertyList", true)))
                throw new EElGoogleDriveDataStorageError(129067, "Unexpected object kind: {0}; expected: {1}", kind, "drive#propertyList");
            ReleaseString(ref kind);
            // The list is created even for zero items, so an empty property set counts as loaded.
            if (FList == null)
                FList = new ArrayList();

            // The list's etag is kept for the later PropertySet and PropertyList calls.
            FETag = Data.GetStringValue("etag", EmptyString);
            var properties = Data.GetArrayIfExists("items");
            if ((properties != null) && (properties.Length > 0))
            {
                var loopTo = properties.Length - 1;
                for (int i = 0; i <= loopTo; i++)
                {
                    propData = properties.GetObjectIfExists(i);
                    if (propData != null)
                    {
                        // Each property shares the collection's owner; one that fails to load is
                        // freed and the exception rethrown, while properties loaded before it stay
                        // in the list.
                        prop = new TElGoogleDriveProperty(FOwner);
                        try
                        {
                            prop.Load(propData, false);
                            FList.Add(prop);
                        }
                        catch (Exception)
                        {
                            object obj = prop;
                            FreeAndNil(ref obj);
                            throw;
                        }
                    }
                }
            }
        }
    }
}
