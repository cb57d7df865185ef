using System;
using SBConstants;
using SBUtils;
using SBJSON;
using SBDataStorage;
using TSBUtils = SBUtils.__Global;

namespace SBOneDriveDataStorageV1
{
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElOneDriveVideo : TElOneDriveTaggedObject
    {
        public class MetaClass : TElOneDriveTaggedObject.MetaClass
        {
            internal static readonly TElOneDriveVideo.MetaClass fInstance;

            public MetaClass()
                : base()
            {
            }

            public static TElOneDriveVideo.MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElOneDriveVideo); } }

            static MetaClass()
            {
                fInstance = new TElOneDriveVideo.MetaClass();
            }

            public override object @new(TElOneDriveDataStorageV1 Storage)
            {
                return new TElOneDriveVideo(Storage);
            }
        }

        protected internal int FBitrate;
        protected internal long FDuration;
        protected internal int FHeight;
        protected internal string FPicture;
        protected internal int FWidth;

        /// <summary>
        /// Each field falls back to its current value when its key is missing, so a partial reply
        /// leaves the other values as they were.
        /// </summary>
        protected internal override void Load(TElJsonObject Data, bool Update)
        {
            base.Load(Data, Update);
            // The JSON integer is narrowed to int by this cast, while Duration keeps the full
            // width as a long.
            FBitrate = (int)(Data.GetIntegerValue("bitrate", FBitrate));
            FDuration = Data.GetIntegerValue("duration", FDuration);
            FHeight = (int)(Data.GetIntegerValue("height", FHeight));
            FPicture = Data.GetStringValue("picture", FPicture);
            FWidth = (int)(Data.GetIntegerValue("width", FWidth));
        }

        public TElOneDriveVideo(TElOneDriveDataStorageV1 Storage)
            : base(Storage)
        {
            FType = "video";
            FBitrate = 0;
            FDuration = 0;
            FHeight = 0;
            FPicture = "";
            FWidth = 0;
        }

        public override void Destroy()
        {
            TSBUtils.ReleaseString(ref FPicture);
            base.Destroy();
        }

        public override void Assign(TElCustomDataStorageObject Source)
        {
            // The casts below require Source to be a TElOneDriveVideo; any other type is handed to
            // AssignError first.
            if (!(Source is TElOneDriveVideo))
            {
                AssignError(Source, this);
            }
            base.Assign(Source);
            FBitrate = ((TElOneDriveVideo)(Source)).FBitrate;
            FDuration = ((TElOneDriveVideo)(Source)).FDuration;
            FHeight = ((TElOneDriveVideo)(Source)).FHeight;
            FPicture = ((TElOneDriveVideo)(Source)).FPicture;
            FWidth = ((TElOneDriveVideo)(Source)).FWidth;
        }

        public override void Clear()
        {
            base.Clear();
            FBitrate = 0;
            FDuration = 0;
            FHeight = 0;
            FPicture = "";
            FWidth = 0;
        }

        public override TElCustomDataStorageObject Clone()
        {
            TElCustomDataStorageObject Result;
            // The clone is bound to the same storage and then filled through Assign.
            Result = new TElOneDriveVideo(FStorage);
            Result.Assign(this);
            return Result;
        }

        public int Bitrate { get { return FBitrate; } }
        public long Duration { get { return FDuration; } }
        public int Height { get { return FHeight; } }
        public string Picture { get { return FPicture; } }
        public int Width { get { return FWidth; } }

        public override TElOneDriveDataStorageObjectV1.MetaClass GetMetaClass()
        {
            return TElOneDriveVideo.MetaClass.fInstance;
        }
    }
}
