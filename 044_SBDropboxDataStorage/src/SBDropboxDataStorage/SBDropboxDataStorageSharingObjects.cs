/*
 * Holds small sharing and media metadata records parsed from JSON, plus an abstract base that
 * declares Exists and Refresh. Each record is reset to defaults in its constructor and again at
 * the start of LoadFromJSON, so keys missing from the JSON give defaults rather than earlier
 * values. The folder sharing and media records can also copy another instance through Assign,
 * where a null source resets instead. Media records classify themselves as photo or video from the
 * parsed duration.
 */
using System;

using SBUtils;
using SBJSON;
using SBDataStorage;
using static SBUtils.__Global;

namespace SBDropboxDataStorage
{
	/// <summary>
	/// Sharing state of a file: read-only flag, parent shared folder ID and the modifier; missing
	/// keys give false or an empty string.
	/// </summary>
	public class TElDropboxFileSharingInfo : TSBDisposableBase
	{
		protected internal bool FReadOnly;
		protected internal string FParentSharedFolderID;
		protected internal string FModifiedBy;

		public TElDropboxFileSharingInfo() : base()
		{
			Reset();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public void LoadFromJSON(SBJSON.TElJsonObject Obj)
		{
			Reset();
			FReadOnly = Obj.GetBooleanValue("read_only", false);
			FParentSharedFolderID = Obj.GetStringValue("parent_shared_folder_id", "");
			FModifiedBy = Obj.GetStringValue("modified_by", "");
		}

		public void Reset()
		{
			FReadOnly = false;
			FParentSharedFolderID = "";
			FModifiedBy = "";
		}

		public bool ReadOnly
		{
			get
			{
				return FReadOnly;
			}
		}

		public string ParentSharedFolderID
		{
			get
			{
				return FParentSharedFolderID;
			}
		}

		public string ModifiedBy
		{
			get
			{
				return FModifiedBy;
			}
		}
	}
	
	/// <summary>
	/// Sharing state of a folder; its loader, Reset and Assign are protected internal, so only code
	/// in this assembly or in subclasses can change the values.
	/// </summary>
	public class TElDropboxFolderSharingInfo : TSBDisposableBase
	{
		protected internal bool FReadOnly;
		protected internal string FParentSharedFolderID;
		protected internal string FSharedFolderID;
		protected internal bool FTraverseOnly;
		protected internal bool FNoAccess;
		
		/// <summary>
		/// Copies all five fields; a null Source resets this object instead of throwing.
		/// </summary>
		protected internal void Assign(TElDropboxFolderSharingInfo Source)
		{
			if (Source == null)
			{
				Reset();
				return;
			}
			FReadOnly = Source.FReadOnly;
			FParentSharedFolderID = Source.FParentSharedFolderID;
			FSharedFolderID = Source.FSharedFolderID;
			FTraverseOnly = Source.FTraverseOnly;
			FNoAccess = Source.FNoAccess;
		}

		protected internal void LoadFromJSON(SBJSON.TElJsonObject Obj)
		{
			Reset();
			FReadOnly = Obj.GetBooleanValue("read_only", false);
			FParentSharedFolderID = Obj.GetStringValue("parent_shared_folder_id", "");
			FSharedFolderID = Obj.GetStringValue("shared_folder_id", "");
			FTraverseOnly = Obj.GetBooleanValue("traverse_only", false);
			FNoAccess = Obj.GetBooleanValue("no_access", false);
		}

		protected internal void Reset()
		{
			FReadOnly = false;
			FParentSharedFolderID = "";
			FSharedFolderID = "";
			FTraverseOnly = false;
			FNoAccess = false;
		}

		public TElDropboxFolderSharingInfo() : base()
		{
			Reset();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public bool ReadOnly
		{
			get
			{
				return FReadOnly;
			}
		}

		public string ParentSharedFolderID
		{
			get
			{
				return FParentSharedFolderID;
			}
		}

		public string SharedFolderID
		{
			get
			{
				return FSharedFolderID;
			}
		}

		public bool TraverseOnly
		{
			get
			{
				return FTraverseOnly;
			}
		}

		public bool NoAccess
		{
			get
			{
				return FNoAccess;
			}
		}
	}

	/// <summary>
	/// Photo or video metadata: dimensions, location, capture time and duration, with MetadataType
	/// recording how LoadFromJSON classified it.
	/// </summary>
	public class TElDropboxMediaInfo : TSBDisposableBase
	{
		protected internal TSBDropboxMetadataType FMetadataType;
		
		protected internal long FHeight;
		
		protected internal long FWidth;
		
		protected internal double FLatitude;
		
		protected internal double FLongitude;

		protected internal DateTime FTimeTaken;
		
		protected internal long FDuration;

		/// <summary>
		/// A null Source resets; the capture time is copied through DateTimeClone and the other
		/// fields directly.
		/// </summary>
		protected internal void Assign(TElDropboxMediaInfo Source)
		{
			if (Source == null)
			{
				Reset();
				return;
			}
			FMetadataType = Source.FMetadataType;
			FHeight = Source.FHeight;
			FWidth = Source.FWidth;
			FLatitude = Source.FLatitude;
			FLongitude = Source.FLongitude;
			FTimeTaken = DateTimeClone(Source.FTimeTaken);
			FDuration = Source.FDuration;
		}

		/// <summary>
		/// If the JSON has a pending object, every field stays reset and the type is not available.
		/// Otherwise dimensions, location and time are read when present, and the type comes from
		/// duration alone: a missing or zero duration gives photo, and any positive value such as
		/// 5000 gives video, even if no dimensions were sent.
		/// </summary>
		protected internal void LoadFromJSON(SBJSON.TElJsonObject Obj)
		{
			Reset();
            if (Obj.GetObjectIfExists("pending") != null)
            {
				FMetadataType = TSBDropboxMetadataType.dmtNotAvailable;
            }
            else
			{
				TElJsonObject tmpObj = Obj.GetObjectIfExists("dimensions");
				if (tmpObj != null)
				{
					FHeight = tmpObj.GetIntegerValue("height", 0);
					FWidth = tmpObj.GetIntegerValue("width", 0);
				}
				tmpObj = Obj.GetObjectIfExists("location");
				if (tmpObj != null)
				{
					FLatitude = tmpObj.GetDoubleValue("latitude", 0);
					FLongitude = tmpObj.GetDoubleValue("longitude", 0);
				}
				string tmpStr = Obj.GetStringValue("time_taken", "");
				if (!String.IsNullOrEmpty(tmpStr))
				{
					FTimeTaken = ISO8601TimeToDateTime(tmpStr);
				}
				FDuration = Obj.GetIntegerValue("duration", 0);
				if (FDuration > 0)
				{
					FMetadataType = TSBDropboxMetadataType.dmtVideo;
				}
				else
				{
					FMetadataType = TSBDropboxMetadataType.dmtPhoto;
				}
			}
		}

		protected internal void Reset()
		{
			FMetadataType = TSBDropboxMetadataType.dmtNotAvailable;
			FHeight = 0;
			FWidth = 0;
			FLatitude = 0;
			FLongitude = 0;
			FTimeTaken = EmptyDateTime();
			FDuration = 0;
		}

		public TElDropboxMediaInfo() : base()
		{
			Reset();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public TSBDropboxMetadataType MetadataType
		{
			get
			{
				return FMetadataType;
			}
		}

		public long Height
		{
			get
			{
				return FHeight;
			}
		}

		public long Width
		{
			get
			{
				return FWidth;
			}
		}

		public double Latitude
		{
			get
			{
				return FLatitude;
			}
		}

		public double Longitude
		{
			get
			{
				return FLongitude;
			}
		}

		public DateTime TimeTaken
		{
			get
			{
				return FTimeTaken;
			}
		}

		public long Duration
		{
			get
			{
				return FDuration;
			}
		}
	}

	/// <summary>
	/// Abstract base that adds an existence check and a reload to the generic storage object; each
	/// subclass decides how Exists and Refresh reach the storage.
	/// </summary>
	public abstract class TElDropboxDataStorageObject : TElCustomDataStorageObject
	{
        public abstract bool Exists();

        public abstract void Refresh();
	}

}
