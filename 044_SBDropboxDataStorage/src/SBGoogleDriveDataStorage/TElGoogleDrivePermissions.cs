using System;
using SBJSON;

namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Represents a collection of <see cref="TElGoogleDrivePermission"/> objects attached to an object in the storage.
	/// </summary>
	public class TElGoogleDrivePermissions : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Actual ETag value the collection is refreshed to.
		/// </summary>
		protected internal string FETag;

		/// <summary>
		/// The inner list of the items.
		/// </summary>
		protected internal System.Collections.ArrayList FList;

		/// <summary>
		/// The object owning this collection.
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject FOwner;

		/// <summary>
		/// Clear frees this collection's own items first; the items are then deep-cloned. The ETag
		/// is copied even when Source was never loaded, in which case FList stays null.
		/// </summary>
		protected internal void Assign(TElGoogleDrivePermissions Source)
		{
			Clear();

			FETag = Source.FETag;

			if (Source.FList == null)
				return;

			FList = new System.Collections.ArrayList();
			for (int i = 0; i <= Source.FList.Count - 1; i++)
				FList.Add((Source.FList[i] as TElGoogleDrivePermission).Clone());
		}

		protected internal void Clear()
		{
			// The ETag is released together with the items, so a cleared collection holds no ETag.
			SBUtils.__Global.ReleaseString(ref FETag);
			if (FList != null)
			{
				TElGoogleDrivePermission Permission;
				if (FList.Count != 0)
				{
					for (int i = 0; i <= FList.Count - 1; i++)
					{
						Permission = FList[i] as TElGoogleDrivePermission;
						// The slot is nulled before the permission is freed, so the list never
						// holds a freed object.
						FList[i] = null;
						object tmpVar = Permission;
						SBUtils.__Global.FreeAndNil(ref tmpVar);
						Permission = (TElGoogleDrivePermission) tmpVar;
					}
				}

				object tmpVar2 = FList;
				SBUtils.__Global.FreeAndNil(ref tmpVar2);
				FList = (System.Collections.ArrayList) tmpVar2;
			}

		}

		/// <summary>
		/// Gets the <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.
		/// </summary>
		/// <returns>The <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.</returns>
		/// <exception cref="EElGoogleDriveDataStorageError">Google Drive storage not found.</exception>
		protected internal TElGoogleDriveDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElGoogleDriveDataStorageError(129043,
					"Google Drive data storage not found");

			return FOwner.GetStorage();
		}

		/// <summary>
		/// Loads JSON representation of the collection into the current instance.
		/// </summary>
		/// <param name="Data">A JSON object representing collection of IDs.</param>
		/// <exception cref="EElGoogleDriveDataStorageError">Unexpected object kind.</exception>
		protected internal void Load(TElJsonObject Data)
		{
			// Unlike the comment list, Load replaces the whole list. Clear runs before the null
			// check, so a null Data leaves FList null and the ETag empty.
			Clear();
			if (Data == null)
				return;

			string Kind = Data.GetStringValue("kind", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(Kind) && !SBStrUtils.__Global.StringEquals(Kind, "drive#permissionList", true))
				throw new EElGoogleDriveDataStorageError(129067,
					"Unexpected object kind: {0}; expected: {1}", Kind, "drive#permissionList");
			SBUtils.__Global.ReleaseString(ref Kind);

			// The collection ETag stored here is sent with the next Refresh and Add.
			FETag = Data.GetStringValue("etag", SBStrUtils.__Global.EmptyString);

			if (FList == null)
				FList = new System.Collections.ArrayList();

			TElJsonArray Items = Data.GetArrayIfExists("items");
			if (Items == null || Items.Length == 0)
				return;

			for (int i = 0; i <= Items.Length - 1; i++)
			{
				// Entries that are not JSON objects are skipped.
				TElJsonObject ItemVal = Items.GetObjectIfExists(i);
				if (ItemVal != null)
				{
					TElGoogleDrivePermission Permission = new TElGoogleDrivePermission(FOwner);
					try
					{
						// If an item fails to load, only that permission is freed before the
						// rethrow. Earlier items stay in the list.
						Permission.Load(ItemVal, false);
						FList.Add(Permission);
					}
					catch (Exception)
					{
						object tmpVar = Permission;
						SBUtils.__Global.FreeAndNil(ref tmpVar);
						Permission = (TElGoogleDrivePermission) tmpVar;
						throw;
					}
				}
			}
		}

		protected internal int GetCount()
		{
			// The list is fetched from the cloud on first access if Refresh, Load or Assign has not run.
			if (FList == null)
				Refresh();
			return FList.Count;
		}

		protected internal TElGoogleDrivePermission GetItem(int Index)
		{
			if (FList == null)
				Refresh();
			return FList[Index] as TElGoogleDrivePermission;
		}

		public TElGoogleDrivePermissions(TElGoogleDriveDataStorageObject AOwner) 
		{
			FOwner = AOwner;
			FETag = SBStrUtils.__Global.EmptyString;
		}


		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		/// <summary>
		/// Grants access to an object in cloud storage to an account with the specified identifier.
		/// </summary>
		/// <param name="Role">The user role to apply to the new permission object.</param>
		/// <param name="AccountType">The account type of the new permission object.</param>
		/// <param name="Value">The email address of the user or the domain name to apply to the new permission object.</param>
		/// <param name="CanComment">Whether the commenter role should be applied to the new permission object.</param>
		/// <param name="WithLink">Whether an access link to the object should be enabled.</param>
		/// <param name="SendNotificationEMails">Whether a notification should be sent to users via email.</param>
		/// <param name="EMailMessage">A string representing a custom message to send to users via e-mail in case <paramref name="SendNotificationEMails"/> is set to <c>true</c>.</param>
		/// <returns>Index of the new permission in the list.</returns>
		public int Add(TSBGoogleDriveUserRole Role, TSBGoogleDrivePermissionScope AccountType, string Value, bool CanComment,
			bool WithLink, bool SendNotificationEMails, string EMailMessage)
		{
			string[] AddRoles = null;
			// CanComment true sends a single "commenter" role; false sends an empty array.
			if (CanComment)
			{
				SBUtils.__Global.SetLength(ref AddRoles, 1);
				AddRoles[0] = "commenter";
			}
			else
				SBUtils.__Global.SetLength(ref AddRoles, 0);

			if (FList == null)
				Refresh();

			int Result = -1;
			// The collection ETag from the last load goes with the insert.
			TElJsonObject ItemVal = GetStorage().PermissionInsert(FOwner.ID, FETag, Role, AccountType, Value,
				AddRoles, WithLink, EMailMessage, SendNotificationEMails,
				"additionalRoles,authKey,domain,emailAddress,etag,id,kind,name,photoLink,role,type,value,withLink");
			try
			{
				TElGoogleDrivePermission Permission = new TElGoogleDrivePermission(FOwner);
				try
				{
					Permission.Load(ItemVal, false);
				}
				catch (Exception)
				{
					object tmpVar = Permission;
					SBUtils.__Global.FreeAndNil(ref tmpVar);
					Permission = (TElGoogleDrivePermission) tmpVar;
					throw;
				}

				// The new permission is appended locally without a refresh, and the collection
				// ETag is not updated from the reply.
				Result = FList.Add(Permission);
			}
			finally
			{
				// The JSON reply is freed whether or not loading succeeded.
				object tmpVar2 = ItemVal;
				SBUtils.__Global.FreeAndNil(ref tmpVar2);
				ItemVal = (TElJsonObject) tmpVar2;
			}

			return Result;
		}

		/// <summary>
		/// Refreshes the permissions list with the data pulled from the cloud.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Refresh()
		{
			// The current collection ETag is sent with the request, and Load then replaces both
			// the list and the ETag.
			TElJsonObject Data = GetStorage().PermissionList(FOwner.ID, FETag,
				"kind,etag,items(additionalRoles,authKey,domain,emailAddress,etag,id,kind,name,photoLink,role,type,value,withLink)");
			try
			{
				Load(Data);
			}
			finally
			{
				object tmpVar = Data;
				SBUtils.__Global.FreeAndNil(ref tmpVar);
				Data = (TElJsonObject) tmpVar;
			}
		}

		/// <summary>
		/// Indicates the number of permissions stored in the list.
		/// </summary>
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// The ETag value of the collection.
		/// </summary>
		public string ETag
		{
			get
			{
				return FETag;
			}
		}

		/// <summary>
		/// Default property to access items in the list.
		/// </summary>
		/// <param name="Index">Index of the item.</param>
		/// <returns><see cref="TElGoogleDrivePermission"/> instance corresponding to the given index.</returns>
		/// <exception cref="EListError">The <paramref name="Index"/> has an invalid value.</exception>
		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElGoogleDrivePermission this[int Index]
		{
			get
			{
				return GetItem(Index);
			}
		}

		/// <summary>
		/// The owner of the collection.
		/// </summary>
		public TElGoogleDriveDataStorageObject Owner
		{
			get
			{
				return FOwner;
			}
		}
	}
}
