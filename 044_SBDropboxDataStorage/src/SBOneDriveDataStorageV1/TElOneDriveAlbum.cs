using System;
using SBConstants;
using SBUtils;
using SBJSON;
using SBDataStorage;

namespace SBOneDriveDataStorageV1
{
    #region Auxiliary types

    #endregion
    /// <summary>
    /// Adds no fields to TElOneDriveFolderV1. It differs only in its metaclass and in what Clone
    /// builds.
    /// </summary>
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElOneDriveAlbum : TElOneDriveFolderV1
    {
        /// <summary>
        /// Overridden so that a clone is still an album and not a plain folder.
        /// </summary>
        public override TElCustomDataStorageObject Clone()
        {
            TElCustomDataStorageObject Result;
            Result = new TElOneDriveAlbum(FStorage);
            Result.Assign(this);
            return Result;
        }

        public override TElOneDriveDataStorageObjectV1.MetaClass GetMetaClass()
        {
            return TElOneDriveAlbum.MetaClass.fInstance;
        }

        public class MetaClass : TElOneDriveFolderV1.MetaClass
        {
            internal static readonly TElOneDriveAlbum.MetaClass fInstance;

            public MetaClass()
                : base()
            {
            }

            public static TElOneDriveAlbum.MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElOneDriveAlbum); } }

            static MetaClass()
            {
                fInstance = new TElOneDriveAlbum.MetaClass();
            }

            /// <summary>
            /// The factory used through the metaclass, so albums can be created without naming the
            /// class.
            /// </summary>
            public override object @new(TElOneDriveDataStorageV1 Storage)
            {
                return new TElOneDriveAlbum(Storage);
            }
        }

        public TElOneDriveAlbum(TElOneDriveDataStorageV1 Storage)
            : base(Storage)
        {
        }
    }
}
