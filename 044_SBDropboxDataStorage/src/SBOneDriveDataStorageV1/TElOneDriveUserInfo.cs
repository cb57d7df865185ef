/*
 * Holds one OneDrive user's profile fields, which Load fills from a JSON object and Refresh
 * reloads. Refresh hands FID and this instance to the storage's UserGet. The storage reference is
 * set only in the constructor; Clone passes it on, while Assign copies only the profile fields.
 * Every string field starts as the empty string rather than null.
 */
using System;
using SBDataStorage;
using SBUtils;
using SBConstants;
using SBJSON;
using TSBUtils = SBUtils.__Global;

namespace SBSkyDriveDataStorage
{
    // Transient, no need to make it Data Storage Object

    [SBTypes.PopulateAsyncMethods(true)]
    public class TElSkyDriveUserInfo : TSBDisposableBase
    {
        #region Internal routines

        protected internal string FFirstName;
        protected internal string FGender;
        protected internal string FID;
        protected internal string FLastName;
        protected internal string FLink;
        protected internal string FLocale;
        protected internal string FName;
        protected internal TElSkyDriveDataStorage FStorage;
        protected internal DateTime FUpdatedTime;

        /// <summary>
        /// Throws 129043 when the object was built without a storage, so Refresh fails before
        /// UserGet is called.
        /// </summary>
        protected internal TElSkyDriveDataStorage GetStorage()
        {
            if (FStorage == null)
            {
                throw new EElSkyDriveDataStorageError(129043, "OneDrive data storage not found");
            }
            return FStorage;
        }

        // "id":"id","name":"name","first_name":"first","last_name":"last","link":"profile_url","gender":"gender","locale":"locale","updated_time":"timestamp"
        protected internal void Load(TElJsonObject Data)
        {
            // Clear does not reset FID, but the next line always overwrites it.
            Clear();

            FID = Data.GetStringValue("id", "");
            // An absent or empty id throws 129078 after Clear has already run. The object is then
            // left with FID and all other string fields empty.
            if (SBStrUtils.__Global.StringIsEmpty(FID))
                throw new EElSkyDriveDataStorageError(129078, "No object ID specified");
            // Missing keys fall back to the empty string, so id is the only required key.
            FName = Data.GetStringValue("name", "");
            FFirstName = Data.GetStringValue("first_name", "");
            FLastName = Data.GetStringValue("last_name", "");
            FGender = Data.GetStringValue("gender", "");
            FLocale = Data.GetStringValue("locale", "");
            FLink = Data.GetStringValue("link", "");
            // An absent updated_time passes an empty string to the parser, which writes its result
            // directly into FUpdatedTime.
            __Global.TrySkyDriveStrToDateTime(Data.GetStringValue("updated_time", ""), out FUpdatedTime);
        }

        #endregion

        public TElSkyDriveUserInfo(TElSkyDriveDataStorage AStorage)
            : base()
        {
            FStorage = AStorage;
            FFirstName = "";
            FGender = "";
            FID = "";
            FLastName = "";
            FLink = "";
            FLocale = "";
            FName = "";
            FUpdatedTime = TSBUtils.EmptyDateTime();
        }

        public override void Destroy()
        {
            TSBUtils.ReleaseString(ref FFirstName);
            TSBUtils.ReleaseString(ref FGender);
            TSBUtils.ReleaseString(ref FID);
            TSBUtils.ReleaseString(ref FLastName);
            TSBUtils.ReleaseString(ref FLink);
            TSBUtils.ReleaseString(ref FLocale);
            TSBUtils.ReleaseString(ref FName);
            base.Destroy();
        }

        public void Assign(TElSkyDriveUserInfo Source)
        {
            // This check also covers null: a null Source fails the type test and leaves this
            // object unchanged. FStorage is never copied.
            if (Source is TElSkyDriveUserInfo)
            {
                FFirstName = Source.FFirstName;
                FGender = Source.FGender;
                FID = Source.FID;
                FLastName = Source.FLastName;
                FLink = Source.FLink;
                FLocale = Source.FLocale;
                FName = Source.FName;
                FUpdatedTime = Source.FUpdatedTime;
            }
        }

        /// <summary>
        /// FID and FStorage are kept, so a cleared object can still be refreshed for the same user.
        /// </summary>
        public void Clear()
        {
            FFirstName = "";
            FGender = "";
            FLastName = "";
            FLink = "";
            FLocale = "";
            FName = "";
            FUpdatedTime = TSBUtils.EmptyDateTime();
        }

        public TElSkyDriveUserInfo Clone()
        {
            TElSkyDriveUserInfo Result;
            Result = new TElSkyDriveUserInfo(FStorage);
            Result.Assign(this);
            return Result;
        }

        /// <summary>
        /// Passes the current FID and this instance to UserGet, so setting ID beforehand chooses
        /// which user is requested.
        /// </summary>
        public void Refresh()
        {
            GetStorage().UserGet(FID, this);
        }

        public string FirstName { get { return FFirstName; } set { FFirstName = value; } }
        public string Gender { get { return FGender; } set { FGender = value; } }
        public string ID { get { return FID; } set { FID = value; } }
        public string LastName { get { return FLastName; } set { FLastName = value; } }
        public string Link { get { return FLink; } set { FLink = value; } }
        public string Locale { get { return FLocale; } set { FLocale = value; } }
        public string Name { get { return FName; } set { FName = value; } }
        public DateTime UpdatedTime { get { return FUpdatedTime; } set { FUpdatedTime = value; } }
    }
}
