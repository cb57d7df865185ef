/*
 * Describes a video object as a tagged-object subtype that adds bitrate, duration, frame size and
 * a picture string to the inherited state. Load lets the base read its fields first, then reads
 * the video keys; each key falls back to the field's current value when it is missing. Assign and
 * Clear likewise run the base step first. The nested metaclass supplies a single shared instance
 * and a factory, and the constructor sets FType to "video".
 */
using System;
using SBConstants;
using SBUtils;
using SBJSON;
using SBDataStorage;
using TSBUtils = SBUtils.__Global;

namespace SBSkyDriveDataStorage
{
    [SBTypes.PopulateAsyncMethods(true)]
    public class TElSkyDriveVideo : TElSkyDriveTaggedObject
    {
        public class MetaClass : TElSkyDriveTaggedObject.MetaClass
        {
            /// <summary>
            /// The single shared metaclass, created once by the static constructor below.
            /// </summary>
            internal static readonly TElSkyDriveVideo.MetaClass fInstance;

            public MetaClass()
                : base()
            {
            }

            public static TElSkyDriveVideo.MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElSkyDriveVideo); } }

            static MetaClass()
            {
                fInstance = new TElSkyDriveVideo.MetaClass();
            }

            public override object @new(TElSkyDriveDataStorage Storage)
            {
                return new TElSkyDriveVideo(Storage);
            }
        }

        protected internal int FBitrate;
        protected internal long FDuration;
        protected internal int FHeight;
        protected internal string FPicture;
        protected internal int FWidth;

        protected internal override void Load(TElJsonObject Data)
        {
            base.Load(Data);
            // The casts narrow bitrate, height and width to int, while duration keeps the full
            // long value. For example, a missing height leaves FHeight at the value it had before
            // the call.
            FBitrate = (int)(Data.GetIntegerValue("bitrate", FBitrate));
            FDuration = Data.GetIntegerValue("duration", FDuration);
            FHeight = (int)(Data.GetIntegerValue("height", FHeight));
            FPicture = Data.GetStringValue("picture", FPicture);
            FWidth = (int)(Data.GetIntegerValue("width", FWidth));
        }

        public TElSkyDriveVideo(TElSkyDriveDataStorage Storage)
            : base(Storage)
        {
            // Set after the base constructor runs, so every instance has the type tag "video".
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
            // The casts below require Source to be a TElSkyDriveVideo; any other type is handed to
            // AssignError first.
            if (!(Source is TElSkyDriveVideo))
            {
                AssignError(Source, this);
            }
            // The base copies the shared fields first, then the video fields are taken from the
            // same Source.
            base.Assign(Source);
            FBitrate = ((TElSkyDriveVideo)(Source)).FBitrate;
            FDuration = ((TElSkyDriveVideo)(Source)).FDuration;
            FHeight = ((TElSkyDriveVideo)(Source)).FHeight;
            FPicture = ((TElSkyDriveVideo)(Source)).FPicture;
            FWidth = ((TElSkyDriveVideo)(Source)).FWidth;
        }

        /// <summary>
        /// Resets to the same values the constructor sets, after the base has cleared its own
        /// state.
        /// </summary>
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
            // The copy is bound to the same storage and filled by Assign, so it keeps the video
            // type and fields.
            Result = new TElSkyDriveVideo(FStorage);
            Result.Assign(this);
            return Result;
        }

        public int Bitrate { get { return FBitrate; } }
        public long Duration { get { return FDuration; } }
        public int Height { get { return FHeight; } }
        public string Picture { get { return FPicture; } }
        public int Width { get { return FWidth; } }

        public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
        {
            return TElSkyDriveVideo.MetaClass.fInstance;
        }
    }
}
