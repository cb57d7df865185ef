/*
 * Holds the list of image variants of a photo, built from a JSON array, and owns every
 * TElSkyDrivePhotoImage it contains. Load and Assign both start with Clear, which frees the
 * current images, so the list is always replaced rather than appended to. The Album, Full, Normal
 * and Small accessors search the list by image type string and return the first match, or null if
 * none matches.
 */
using System;
using System.Collections;
using SBConstants;
using SBUtils;
using SBJSON;
using TSBUtils = SBUtils.__Global;

namespace SBSkyDriveDataStorage
{
    #region Auxiliary types

    #endregion

    // Transient, no need to make it Data Storage Object

    [SBTypes.PopulateAsyncMethods(true)]
    public class TElSkyDrivePhotoImages : TSBDisposableBase
    {
        protected internal ArrayList FItems;

        protected internal TElSkyDrivePhotoImage GetAlbum()
        {
            return GetItemByType("album");
        }

        protected internal int GetCount()
        {
            return FItems.Count;
        }

        protected internal TElSkyDrivePhotoImage GetFull()
        {
            return GetItemByType("full");
        }

        /// <summary>
        /// There is no bounds check here; an Index outside 0..Count-1 makes the ArrayList indexer
        /// throw.
        /// </summary>
        protected internal TElSkyDrivePhotoImage GetItem(int Index)
        {
            return (TElSkyDrivePhotoImage)(FItems[Index]);
        }

        /// <summary>
        /// Searches in list order, so if two entries share a type the earlier one is returned.
        /// Returns null when no entry matches.
        /// </summary>
        protected internal TElSkyDrivePhotoImage GetItemByType(string ImageType)
        {
            int i;
            {
                for (i = 0; i <= FItems.Count - 1; i++)
                {
                    TElSkyDrivePhotoImage Result = (TElSkyDrivePhotoImage)(FItems[i]);
                    if (SBStrUtils.__Global.StringEquals(Result.FType, ImageType, true))
                        return Result;
                }
                return null;
            }
        }

        protected internal TElSkyDrivePhotoImage GetNormal()
        {
            return GetItemByType("normal");
        }

        /// <summary>
        /// Small maps to the "thumbnail" type, not to a type named small.
        /// </summary>
        protected internal TElSkyDrivePhotoImage GetSmall()
        {
            return GetItemByType("thumbnail");
        }

        protected internal void Load(TElJsonArray Data)
        {
            Clear();

            int i;
            TElJsonEntity Item;
            TElSkyDrivePhotoImage Image;
            {
                for (i = 0; i <= Data.Length - 1; i++)
                {
                    Item = Data[i];
                    // Entries that are null or are not JSON objects are skipped without error.
                    if (Item != null && Item is TElJsonObject)
                    {
                        Image = new TElSkyDrivePhotoImage();
                        try
                        {
                            Image.Load((TElJsonObject)(Item));
                            FItems.Add(Image);
                        }
                        catch (Exception E)
                        {
                            // When the handler returns true, the exception propagates and images
                            // already added stay in the list. Otherwise the failed image is freed
                            // and the loop continues, so one bad entry drops only itself. For
                            // example, with three objects where the second one fails, Count ends
                            // at 2.
                            if (TSBUtils.DefaultExceptionHandler(E))
                            {
                                throw;
                            }
                            object Obj = Image;
                            TSBUtils.FreeAndNil(ref Obj);
                        }
                    }
                }
            }
        }

        public TElSkyDrivePhotoImages()
        {
            FItems = new ArrayList();
        }

        public override void Destroy()
        {
            Clear();
            // FreeAndNil takes a ref object, so the list goes through a local variable and the
            // result is written back to FItems.
            object Items = FItems;
            TSBUtils.FreeAndNil(ref Items);
            FItems = (ArrayList)Items;
            base.Destroy();
        }

        public void Assign(TElSkyDrivePhotoImages Source)
        {
            // Each source image is cloned, so the two collections own separate images. Passing the
            // collection itself leaves it empty, because Clear runs before the copy loop reads
            // Source.FItems.
            Clear();
            int i;
            {
                for (i = 0; i <= Source.FItems.Count - 1; i++)
                    FItems.Add(((TElSkyDrivePhotoImage)(Source.FItems[i])).Clone());
            }
        }

        public void Clear()
        {
            int i;
            TElSkyDrivePhotoImage Image;
            {
                for (i = 0; i <= FItems.Count - 1; i++)
                {
                    Image = (TElSkyDrivePhotoImage)(FItems[i]);
                    // The slot is cleared before the image is freed, so the list never points at a
                    // freed image during the loop.
                    FItems[i] = null;
                    object Obj = Image;
                    TSBUtils.FreeAndNil(ref Obj);
                }
            }
            FItems.Clear();
        }

        public TElSkyDrivePhotoImage Album { get { return GetAlbum(); } }
        public int Count { get { return GetCount(); } }
        public TElSkyDrivePhotoImage Full { get { return GetFull(); } }
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public TElSkyDrivePhotoImage this[int Index] { get { return GetItem(Index); } }
        public TElSkyDrivePhotoImage Normal { get { return GetNormal(); } }
        public TElSkyDrivePhotoImage Small { get { return GetSmall(); } }
    }
}
