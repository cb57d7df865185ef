/*
 * Parameter objects that bundle the inputs of single OneDrive operations: listing, reading,
 * writing, creating, and copying or moving an object. TElSkyDriveOperationParams holds the object
 * ID and locale that all of them share. Each subclass adds the fields its own operation needs;
 * these are set once in the constructor and exposed only through getters. Each subclass's Destroy
 * releases its own string fields and then calls base.Destroy, so the shared strings are released
 * last. A subclass that adds no strings needs no override.
 */
using SBConstants;
using SBUtils;
using TSBUtils = SBUtils.__Global;

namespace SBSkyDriveDataStorage
{
    #region Auxiliary types

    internal class TElSkyDriveOperationParams : TSBDisposableBase
    {
        #region Private properties

        /// <summary>
        /// FObjectID and FLocale are protected internal, so code in this assembly can still change
        /// them after construction despite the getter-only properties.
        /// </summary>
        protected internal string FObjectID;
        protected internal string FLocale;

        #endregion

        public TElSkyDriveOperationParams(string AObjectID, string ALocale)
            : base()
        {
            FObjectID = AObjectID;
            FLocale = ALocale;
        }

        /// <summary>
        /// Releases the two shared strings before the base teardown. Subclasses call this last from
        /// their own Destroy.
        /// </summary>
        public override void Destroy()
        {
            TSBUtils.ReleaseString(ref FObjectID);
            TSBUtils.ReleaseString(ref FLocale);
            base.Destroy();
        }

        #region Properties

        public string ObjectID { get { return FObjectID; } }

        public string Locale { get { return FLocale; } }

        #endregion
    }

    /// <summary>
    /// Carries the listing options. Limit and Offset are stored as given, with no range check here.
    /// </summary>
    internal class TElSkyDriveListParams : TElSkyDriveOperationParams
    {
        protected string FFilter;
        protected int FLimit;
        protected int FOffset;
        protected string FSortBy;
        protected string FSortOrder;
        protected TSBSkyDriveListWhere FWhere;

        public TElSkyDriveListParams(string AObjectID, TSBSkyDriveListWhere AWhere,
            string AFilter, int ALimit, int AOffset, string ASortBy, string ASortOrder,
            string ALocale)
            : base(AObjectID, ALocale)
        {
            FFilter = AFilter;
            FLimit = ALimit;
            FOffset = AOffset;
            FSortBy = ASortBy;
            FSortOrder = ASortOrder;
            FWhere = AWhere;
        }

        /// <summary>
        /// Only the three string options are released here; FWhere is not touched.
        /// </summary>
        public override void Destroy()
        {
            TSBUtils.ReleaseString(ref FFilter);
            TSBUtils.ReleaseString(ref FSortBy);
            TSBUtils.ReleaseString(ref FSortOrder);
            base.Destroy();
        }

        public string Filter { get { return FFilter; } }

        public int Limit { get { return FLimit; } }

        public int Offset { get { return FOffset; } }

        public string SortBy { get { return FSortBy; } }

        public string SortOrder { get { return FSortOrder; } }


        public TSBSkyDriveListWhere Where { get { return FWhere; } }
    }

    /// <summary>
    /// Adds only a bool, so the inherited Destroy is enough.
    /// </summary>
    internal class TElSkyDriveReadParams : TElSkyDriveOperationParams
    {
        protected bool FReportProgress;
        public TElSkyDriveReadParams(string AObjectID,
            string ALocale, bool AReportProgress)
            : base(AObjectID, ALocale)
        {
            FReportProgress = AReportProgress;
        }

        public bool ReportProgress
        {
            get { return FReportProgress; }
        }
    }

    /// <summary>
    /// Overwrite and ReportProgress are plain flags, so no Destroy override is needed.
    /// </summary>
    internal class TElSkyDriveWriteParams : TElSkyDriveOperationParams
    {
        protected bool FOverwrite;
        protected bool FReportProgress;

        public TElSkyDriveWriteParams(string AObjectID,
            string ALocale, bool AOverwrite, bool AReportProgress)
            : base(AObjectID, ALocale)
        {
            FOverwrite = AOverwrite;
            FReportProgress = AReportProgress;
        }

        public bool Overwrite
        {
            get { return FOverwrite; }
        }

        public bool ReportProgress
        {
            get { return FReportProgress; }
        }
    }

    internal class TElSkyDriveCreateParams : TElSkyDriveOperationParams
    {
        protected string FName;
        protected bool FOverwrite;
        protected string FParentObjID;
        protected bool FReportProgress;

        /// <summary>
        /// The base ObjectID is always the empty string for a create operation. The object to
        /// create is described by ParentObjID plus Name instead of by an ID of its own.
        /// </summary>
        public TElSkyDriveCreateParams(string AParentObjID, string AName,
            string ALocale, bool AOverwrite, bool AReportProgress)
            : base("", ALocale)
        {
            FName = AName;
            FOverwrite = AOverwrite;
            FParentObjID = AParentObjID;
            FReportProgress = AReportProgress;
        }

        /// <summary>
        /// Releases Name and ParentObjID, then lets the base release the empty ObjectID and the
        /// locale.
        /// </summary>
        public override void Destroy()
        {
            TSBUtils.ReleaseString(ref FName);
            TSBUtils.ReleaseString(ref FParentObjID);
            base.Destroy();
        }

        public string Name
        {
            get { return FName; }
        }

        public bool Overwrite
        {
            get { return FOverwrite; }
        }

        public string ParentObjID
        {
            get { return FParentObjID; }
        }

        public bool ReportProgress
        {
            get { return FReportProgress; }
        }
    }

    internal class TElSkyDriveCopyParams : TElSkyDriveOperationParams
    {
        protected string FDestinationObjID;
        protected bool FIsFolder;
        protected bool FMoveObject;

        /// <summary>
        /// AMove is kept as MoveObject, so one parameter type covers both copy and move. AIsFolder
        /// records whether the source object is a folder.
        /// </summary>
        public TElSkyDriveCopyParams(string AObjectID, string ADestinationObjID,
            string ALocale, bool AIsFolder, bool AMove)
            : base(AObjectID, ALocale)
        {
            FDestinationObjID = ADestinationObjID;
            FIsFolder = AIsFolder;
            FMoveObject = AMove;
        }

        /// <summary>
        /// The destination ID is the only string this class adds, so it is the only extra string
        /// released.
        /// </summary>
        public override void Destroy()
        {
            TSBUtils.ReleaseString(ref FDestinationObjID);
            base.Destroy();
        }

        public string DestinationObjID
        {
            get { return FDestinationObjID; }
        }

        public bool IsFolder
        {
            get { return FIsFolder; }
        }

        public bool MoveObject
        {
            get { return FMoveObject; }
        }
    }

    #endregion
}
