/*
 * Represents an album as a folder subtype that keeps the folder's state and behavior but reports
 * its own metaclass. Code that creates or clones objects through the metaclass therefore gets an
 * album rather than a plain folder.
 */
using System;
using SBConstants;
using SBUtils;
using SBJSON;
using SBDataStorage;

namespace SBSkyDriveDataStorage
{
    #region Auxiliary types

    #endregion
    /// <summary>
    /// Adds no fields to TElSkyDriveFolder. It differs only in its metaclass and in what Clone
    /// builds.
    /// </summary>
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElSkyDriveAlbum : TElSkyDriveFolder
    {
        /// <summary>
        /// Builds the copy on the same storage and fills it through Assign, so the copy keeps the
        /// album type.
        /// </summary>
        public override TElCustomDataStorageObject Clone()
        {
            TElCustomDataStorageObject Result;
            Result = new TElSkyDriveAlbum(FStorage);
            Result.Assign(this);
            return Result;
        }

        public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
        {
            return TElSkyDriveAlbum.MetaClass.fInstance;
        }

        public class MetaClass : TElSkyDriveFolder.MetaClass
        {
            internal static readonly TElSkyDriveAlbum.MetaClass fInstance;

            public MetaClass()
                : base()
            {
            }

            public static TElSkyDriveAlbum.MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElSkyDriveAlbum); } }

            /// <summary>
            /// Creates the single shared instance once, when the metaclass is first used.
            /// </summary>
            static MetaClass()
            {
                fInstance = new TElSkyDriveAlbum.MetaClass();
            }

            /// <summary>
            /// Factory that returns a new album bound to the given storage.
            /// </summary>
            public override object @new(TElSkyDriveDataStorage Storage)
            {
                return new TElSkyDriveAlbum(Storage);
            }
        }

        public TElSkyDriveAlbum(TElSkyDriveDataStorage Storage)
            : base(Storage)
        {
        }
    }
}
