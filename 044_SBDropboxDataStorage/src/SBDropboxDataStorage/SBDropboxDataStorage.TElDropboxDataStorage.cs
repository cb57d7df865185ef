/*
 * Wraps Dropbox API v2 sharing endpoints for the storage class: each method builds a JSON request
 * object, sends it with PerformPost (or PerformContentPost for the file download), reads the reply
 * and releases both JSON objects in nested try/finally blocks. Folder share, unshare and
 * relinquish calls can answer with an async job ID instead of a result, and the check methods turn
 * the reply's ".tag" of "complete" or "in_progress" into a bool so the caller can poll again.
 * Shared link and shared file calls load the reply into a TElDropboxDataStorageSharedLink or
 * TElDropboxDataStorageSharedFile, either a new one or one the caller passes in. When that load
 * fails, LiberalMode decides whether the error is rethrown.
 */
using System;
using System.IO;
using SBUtils;
using SBStrUtils;
using SBJSON;
using SBDataStorage;

namespace SBDropboxDataStorage
{
	public partial class TElDropboxDataStorage : TElCustomDataStorage
	{
		/// <summary>
		/// Changes one member's access level on a shared folder, sending the member as a tagged
		/// union chosen from the form of User. The reply is not read; it is only released.
		/// </summary>
		internal protected void SharingUpdateFolderMember(string SharedFolderID, string User, TSBDropboxObjectAccessLevel AccessLevel)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("shared_folder_id", SharedFolderID);
				var x = new TElJsonObject();
				try
				{
					if (SBStrUtils.__Global.StringStartsWith(User, "dbid:") || SBStrUtils.__Global.StringIndexOf(User, '@') < 0)
					{
						x.SetStringValue(".tag", "dropbox_id");
						x.SetStringValue("dropbox_id", User);
					}
					else
					{
						x.SetStringValue(".tag", "email");
						x.SetStringValue("email", User);
					}
					j.SetObject("member", x);
				}
				finally
				{
					// The variable goes through an object temporary so that FreeAndNil can take it
					// by reference and write its result back to the typed variable. The same
					// pattern releases every JSON object and shared-link object in this class.
					object tmp = x;
					SBUtils.__Global.FreeAndNil(ref tmp);
					x = (TElJsonObject)tmp;
				}
				j.SetStringValue("access_level", __Global.ObjectAccessLevelToStr(AccessLevel));
				var e = this.PerformPost("https://api.dropboxapi.com/2/sharing/update_folder_member", j, "application/json", 200, true);
				try
				{
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Polls a remove-member job by its ID and returns true for "complete" and false for
		/// "in_progress". Any other tag, including a missing one (which reads as ""), throws
		/// 129035.
		/// </summary>
		internal protected bool SharingCheckRemoveMemberJobStatus(string AsyncJobID)
		{
			TElJsonObject j;
			TElJsonEntity e;
			string t;
			bool _result = false;

			j = new TElJsonObject();
			try
			{
				j.SetStringValue("async_job_id", AsyncJobID);
				e = PerformPost("https://api.dropboxapi.com/2/sharing/check_remove_member_job_status", j, "application/json", 200, false);
				try
				{
					// Every reply that is parsed must be a JSON object. An array or scalar throws
					// 129060 before any field is read, and the finally block still releases it.
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					t = ((TElJsonObject)e).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(t, "complete"))
						_result = true;
					else if (SBStrUtils.__Global.StringEquals(t, "in_progress"))
						_result = false;
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}

			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
			return _result;
		}

		/// <summary>
		/// Shares the folder at Path with the three policies turned into their API strings. On
		/// return, exactly one of the two ref outputs is non-empty: SharedFolderID when the server
		/// finished at once, or AsyncJobID when it queued a job that SharingCheckShareJobStatus can
		/// poll.
		/// </summary>
		internal protected void SharingShareFolder(string Path, TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy, bool ForceAsync, ref String AsyncJobID, ref String SharedFolderID)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("path", Path);
				j.SetStringValue("member_policy", __Global.ObjectUserPolicyToStr(UserPolicy));
				j.SetStringValue("acl_update_policy", __Global.ACLUpdatePolicyToStr(AclUpdatePolicy));
				j.SetStringValue("shared_link_policy", __Global.SharedLinkPolicyToStr(SharedLinkPolicy));
				// Sent in every case, so false is written explicitly rather than left to the
				// server's default.
				j.SetBooleanValue("force_async", ForceAsync);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/share_folder", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					var t = ((TElJsonObject)e).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(t, "complete"))
					{
						// The outputs are ref parameters, so the unused one is cleared here.
						// Otherwise a caller's old value would survive and look like a result.
						AsyncJobID = "";
						SharedFolderID = ((TElJsonObject)e).GetStringValue("shared_folder_id", "");
					}
					else if (SBStrUtils.__Global.StringEquals(t, "async_job_id"))
					{
						SharedFolderID = "";
						AsyncJobID = ((TElJsonObject)e).GetStringValue("async_job_id", "");
					}
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Stops sharing a folder. AsyncJobID comes back empty when the work is already complete,
		/// or holds the job ID to poll when it is not. Any other tag throws 129035 and leaves
		/// AsyncJobID unchanged.
		/// </summary>
		internal protected void SharingUnshareFolder(string SharedFolderID, bool LeaveACopy, ref string AsyncJobID)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("shared_folder_id", SharedFolderID);
				// Unlike SharingRelinquishFolderMembership, this always sends leave_a_copy,
				// including when it is false.
				j.SetBooleanValue("leave_a_copy", LeaveACopy);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/unshare_folder", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					var t = ((TElJsonObject)e).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(t, "complete"))
					{
						AsyncJobID = "";
					}
					else if (SBStrUtils.__Global.StringEquals(t, "async_job_id"))
					{
						AsyncJobID = ((TElJsonObject)e).GetStringValue("async_job_id", "");
					}
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Polls a share job. It returns true and fills SharedFolderID when the tag is "complete",
		/// and returns false with an empty SharedFolderID while the job is "in_progress".
		/// </summary>
		internal protected bool SharingCheckShareJobStatus(string AsyncJobID, ref string SharedFolderID)
		{
			TElJsonObject j;
			TElJsonEntity e;
			string t;
			bool _result = false;

			j = new TElJsonObject();
			try
			{
				j.SetStringValue("async_job_id", AsyncJobID);
				e = PerformPost("https://api.dropboxapi.com/2/sharing/check_share_job_status", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					t = ((TElJsonObject)e).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(t, "complete"))
					{
						_result = true;
						// This read uses GetStringValue without the empty-string default that the
						// other reads pass.
						SharedFolderID = ((TElJsonObject)e).GetStringValue("shared_folder_id");
					}
					else if (SBStrUtils.__Global.StringEquals(t, "in_progress"))
					{
						_result = false;
						SharedFolderID = "";
					}
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}

			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
			return _result;
		}

		/// <summary>
		/// Replaces the member, ACL-update and shared-link policies of an existing shared folder
		/// with the same string conversions SharingShareFolder uses. The reply is only released.
		/// </summary>
		internal protected void SharingUpdateFolderPolicy(string SharedFolderID, TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("shared_folder_id", SharedFolderID);
				j.SetStringValue("member_policy", __Global.ObjectUserPolicyToStr(UserPolicy));
				j.SetStringValue("acl_update_policy", __Global.ACLUpdatePolicyToStr(AclUpdatePolicy));
				j.SetStringValue("shared_link_policy", __Global.SharedLinkPolicyToStr(SharedLinkPolicy));
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/update_folder_policy", j, "application/json", 200, false);
				try
				{
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Mounts the shared folder with this ID into the account. The reply is released unread.
		/// </summary>
		internal protected void SharingMountFolder(string SharedFolderID)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("shared_folder_id", SharedFolderID);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/mount_folder", j, "application/json", 200, false);
				try
				{
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Unmounts the shared folder with this ID. Only the ID is sent, and the reply is released
		/// unread.
		/// </summary>
		internal protected void SharingUnmountFolder(string SharedFolderID)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("shared_folder_id", SharedFolderID);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/unmount_folder", j, "application/json", 200, true);
				try
				{
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Gives up membership of a shared file. Identifier goes into the "file" field unchanged,
		/// with no path or ID checks.
		/// </summary>
		internal protected void SharingRelinquishFileMembership(string Identifier)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("file", Identifier);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/relinquish_file_membership", j, "application/json", 200, true);
				try
				{
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Leaves a shared folder, with the same complete / async_job_id handling as
		/// SharingUnshareFolder.
		/// </summary>
		internal protected void SharingRelinquishFolderMembership(string SharedFolderID, bool LeaveACopy, ref string AsyncJobID)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("shared_folder_id", SharedFolderID);
				// leave_a_copy is added only when true, so a false value is left to the server's
				// default rather than sent.
				if (LeaveACopy)
					j.SetBooleanValue("leave_a_copy", LeaveACopy);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/relinquish_folder_membership", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					var t = ((TElJsonObject)e).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(t, "complete"))
					{
						AsyncJobID = "";
					}
					else if (SBStrUtils.__Global.StringEquals(t, "async_job_id"))
					{
						AsyncJobID = ((TElJsonObject)e).GetStringValue("async_job_id", "");
					}
					else
						throw new EElDropboxDataStorageError(129035, "Unexpected message");
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Creates a shared link for Path and returns it loaded from the reply. With LiberalMode
		/// on, a reply that fails to load gives null instead of an exception.
		/// </summary>
		internal protected TElDropboxDataStorageSharedLink SharingCreateSharedLinkWithSettings(string Path, TSBDropboxSharedObjectVisibility Visibility, string Password, DateTime Expires)
		{
			TElJsonObject j, x;
			TElJsonEntity e;
			// Visibility is checked before any JSON is allocated. Only public, team-only and
			// password are accepted, and any other value throws 129030 without making a request.
			switch (Visibility)
			{
				case TSBDropboxSharedObjectVisibility.sovPublic:
				case TSBDropboxSharedObjectVisibility.sovTeamOnly:
				case TSBDropboxSharedObjectVisibility.sovPassword:
				break;

				default:
					throw new EElDropboxDataStorageError(129030, "Unsupported object visibility value");
			}

			j = new TElJsonObject();
			try
			{
				j.SetStringValue("path", Path);
				x = new TElJsonObject();
				try
				{
					x.SetStringValue("requested_visibility", __Global.SharedObjectVisibilityToStr(Visibility));
					// Null and empty passwords are treated alike and left out of the settings.
					if (Password != null && Password.Length > 0)
						x.SetStringValue("link_password", Password);
					// An empty DateTime means no expiry, so the "expires" field is omitted rather
					// than sent as a zero date.
					if (!SBUtils.__Global.IsEmptyDateTime(Expires))
					{
						x.SetStringValue("expires", SBUtils.__Global.DateTimeToISO8601Time(Expires, false));
					}
					j.SetObject("settings", x);
				}
				finally
				{
					object tmp = x;
					SBUtils.__Global.FreeAndNil(ref tmp);
					x = (TElJsonObject)tmp;
				}

				e = PerformPost("https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					// A new link object is made for each call, so the caller owns the returned
					// object.
					var sh = new TElDropboxDataStorageSharedLink(this);
					try
					{
						sh.LoadFromJSON((TElJsonObject)e);
						return sh;
					}
					catch (Exception)
					{
						{
							// On a load failure the half-filled link is released before the error
							// is rethrown. In LiberalMode the exception is swallowed, control runs
							// through both finally blocks, and the method returns null.
							object tmp = sh;
							SBUtils.__Global.FreeAndNil(ref tmp);
							sh = (TElDropboxDataStorageSharedLink)tmp;
						}
						if (!LiberalMode)
							throw;
					}
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
			return null;
		}

		/// <summary>
		/// Reads a shared link's metadata, optionally for SubPath inside a shared folder and with a
		/// link password. When OrigObject is given, the reply is loaded into it and it is returned,
		/// so its identity is kept across refreshes.
		/// </summary>
		internal protected TElDropboxDataStorageSharedLink SharingGetSharedLinkMetadata(string Link, string SubPath, string Password, TElDropboxDataStorageSharedLink OrigObject)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("url", Link);
				if (SubPath != null && SubPath.Length > 0)
					j.SetStringValue("path", SubPath);
				if (Password != null && Password.Length > 0)
					j.SetStringValue("link_password", Password);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/get_shared_link_metadata", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					TElDropboxDataStorageSharedLink sh;
					if (OrigObject != null)
						sh = OrigObject;
					else
						sh = new TElDropboxDataStorageSharedLink(this);
					try
					{
						sh.LoadFromJSON((TElJsonObject)e);
						return sh;
					}
					catch (Exception)
					{
						// Only an object made here is released, because OrigObject belongs to the
						// caller. Unlike the other loaders, this method always rethrows, whatever
						// LiberalMode is set to.
						if (OrigObject == null)
						{
							object tmp = sh;
							SBUtils.__Global.FreeAndNil(ref tmp);
							sh = (TElDropboxDataStorageSharedLink)tmp;
						}
						throw;
					}
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Changes the settings of an existing link, identified by URL, with the same visibility
		/// check and optional password and expiry as SharingCreateSharedLinkWithSettings. It
		/// returns a new link object, or null in LiberalMode when loading fails.
		/// </summary>
		internal protected TElDropboxDataStorageSharedLink SharingModifySharedLinkSettings(string Link, TSBDropboxSharedObjectVisibility Visibility, string Password, DateTime Expires, bool RemoveExpiration)
		{
			TElJsonObject j, x;
			TElJsonEntity e;
			switch (Visibility)
			{
				case TSBDropboxSharedObjectVisibility.sovPublic:
				case TSBDropboxSharedObjectVisibility.sovTeamOnly:
				case TSBDropboxSharedObjectVisibility.sovPassword:
				break;

				default:
					throw new EElDropboxDataStorageError(129030, "Unsupported object visibility value");
			}

			j = new TElJsonObject();
			try
			{
				j.SetStringValue("url", Link);
				x = new TElJsonObject();
				try
				{
					x.SetStringValue("requested_visibility", __Global.SharedObjectVisibilityToStr(Visibility));
					if (Password != null && Password.Length > 0)
						x.SetStringValue("link_password", Password);
					if (!SBUtils.__Global.IsEmptyDateTime(Expires))
					{
						x.SetStringValue("expires", SBUtils.__Global.DateTimeToISO8601Time(Expires, false));
					}
					j.SetObject("settings", x);
				}
				finally
				{
					object tmp = x;
					SBUtils.__Global.FreeAndNil(ref tmp);
					x = (TElJsonObject)tmp;
				}
				// remove_expiration goes at the top level of the request, next to "settings", and
				// only when true. If both Expires and RemoveExpiration are set, both are sent and
				// the server decides.
				if (RemoveExpiration)
					j.SetBooleanValue("remove_expiration", true);

				e = PerformPost("https://api.dropboxapi.com/2/sharing/modify_shared_link_settings", j, "application/json", 200, false);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					var sh = new TElDropboxDataStorageSharedLink(this);
					try
					{
						sh.LoadFromJSON((TElJsonObject)e);
						return sh;
					}
					catch (Exception)
					{
						{
							object tmp = sh;
							SBUtils.__Global.FreeAndNil(ref tmp);
							sh = (TElDropboxDataStorageSharedLink)tmp;
						}
						if (!LiberalMode)
							throw;
					}
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
			return null;
		}

		/// <summary>
		/// Revokes the shared link with this URL. The reply is released unread.
		/// </summary>
		internal protected void SharingRevokeSharedLink(string Link)
		{
			TElJsonObject j = new TElJsonObject();
			try
			{
				j.SetStringValue("url", Link);
				var e = PerformPost("https://api.dropboxapi.com/2/sharing/revoke_shared_link", j, "application/json", 200, true);
				try
				{
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Lists shared links, either every link or only those for one item, and appends each
		/// parsed link to List. The cursor and has-more flag are copied to NewCursor and HasMore
		/// for paging.
		/// </summary>
		internal protected void SharingListSharedLinks(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, 
			bool DirectOnly, string Cursor, TElDataStorageObjectList List, ref string NewCursor, ref bool HasMore)
		{
			TElJsonObject j;
			TElJsonEntity e;
			TElJsonArray a;
			string p;
			int i;
			TElDropboxDataStorageSharedLink sh;
			string cur;
			bool more;

			j = new TElJsonObject();
			try
			{
				// With an empty Identifier no "path" is sent, IdentifierType is not checked, and
				// DirectOnly is ignored.
				if (Identifier != null && Identifier.Length > 0)
				{
					switch (IdentifierType)
					{
						case TSBDropboxDataStorageIdentifierType.sitPath:
							// A path must start with '/', so "docs/a" throws 129078 while
							// "/docs/a" is accepted.
							if (Identifier != null && Identifier.Length > 0 && Identifier[0] != '/')
								throw new EElDropboxDataStorageError(129078, "Invalid object identifier");
							p = Identifier;
							break;

						case TSBDropboxDataStorageIdentifierType.sitID:
							p = Identifier;
							break;

						case TSBDropboxDataStorageIdentifierType.sitRevision:
							// Revisions get the "rev:" prefix only when missing, so "abc" becomes
							// "rev:abc" and "rev:abc" stays as it is.
							if (SBStrUtils.__Global.StringStartsWith(Identifier, "rev:"))
								p = Identifier;
							else
								p = "rev:" + Identifier;
							break;

						default:
							throw new EElDropboxDataStorageError(129047, "Unsupported operation");
					}
					j.SetStringValue("path", p);
					if (DirectOnly)
						j.SetBooleanValue("direct_only", DirectOnly);
				}
				// A non-empty Cursor is sent together with any path set above. Neither this method
				// nor its callers here check that the two fit together.
				if (Cursor != null && Cursor.Length > 0)
					j.SetStringValue("cursor", Cursor);
				e = PerformPost("https://api.dropboxapi.com/2/sharing/list_shared_links", j, "application/json", 200, true);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					// A reply with no "links" array gives null here and is taken as zero links,
					// with the cursor and has_more still read.
					a = ((TElJsonObject)e).GetArrayIfExists("links");
					cur = ((TElJsonObject)e).GetStringValue("cursor", "");
					more = ((TElJsonObject)e).GetBooleanValue("has_more");
					if (a != null)
					{
						for (i = 0; i < a.Length; i++)
						{
							// Array entries that are not JSON objects are skipped without error.
							if (a[i] is TElJsonObject)
							{
								sh = new TElDropboxDataStorageSharedLink(this);
								try
								{
									sh.LoadFromJSON((TElJsonObject)a[i]);
									// Ownership moves to List only after a successful load and
									// add. Until then the catch below frees the object.
									sh.AddToList(List);
								}
								catch (Exception)
								{
									{
										object tmp = sh;
										SBUtils.__Global.FreeAndNil(ref tmp);
										sh = (TElDropboxDataStorageSharedLink)tmp;
									}
									// In strict mode any failure is turned into a 129060 error.
									// Links added before it stay in List, and NewCursor and
									// HasMore keep their old values. In LiberalMode the bad entry
									// is dropped and the loop goes on.
									if (!LiberalMode)
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
								}
							}
						}
					}
					// The outputs are written only after every entry has been handled.
					NewCursor = cur;
					HasMore = more;
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}

			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
		}

		/// <summary>
		/// Downloads the file behind a shared link into Stream and returns the link's metadata from
		/// the reply, reusing OrigObject when one is given. The request goes to the content host
		/// through PerformContentPost rather than PerformPost.
		/// </summary>
		internal protected TElDropboxDataStorageSharedLink SharingGetSharedLinkFile(string Link, string SubPath, string Password, Stream Stream, TElDropboxDataStorageSharedLink OrigObject)
		{
			TElJsonObject j;
			TElJsonEntity e;
			TElDropboxDataStorageSharedLink sh;

			j = new TElJsonObject();
			try
			{
				j.SetStringValue("url", Link);
				if (SubPath != null && SubPath.Length > 0)
					j.SetStringValue("path", SubPath);
				if (Password != null && Password.Length > 0)
					j.SetStringValue("link_password", Password);

				// Stream is passed in for the downloaded content, and the returned entity is still
				// expected to be a JSON object that describes the link.
				e = PerformContentPost("https://content.dropboxapi.com/2/sharing/get_shared_link_file", j, null, new int[] { 200 }, null, Stream);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					if (OrigObject != null)
						sh = OrigObject;
					else
						sh = new TElDropboxDataStorageSharedLink(this);
					try
					{
						sh.LoadFromJSON((TElJsonObject)e);
						return sh;
					}
					catch (Exception)
					{
						if (OrigObject == null)
						{
							object tmp = sh;
							SBUtils.__Global.FreeAndNil(ref tmp);
							sh = (TElDropboxDataStorageSharedLink)tmp;
						}
						// In LiberalMode the failure falls through to the final return. That gives
						// null when the object was made here and freed, or OrigObject, possibly
						// only partly loaded, when the caller passed one in.
						if (!LiberalMode)
							throw;
					}
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
			return sh;
		}

		/// <summary>
		/// Reads sharing metadata for one file, optionally asking about the given actions, and
		/// loads it into OrigObject or into a new TElDropboxDataStorageSharedFile.
		/// </summary>
		internal protected TElDropboxDataStorageSharedFile SharingGetFileMetadata(string Identifier, TElSet Actions, TElDropboxDataStorageSharedFile OrigObject)
		{
			TElJsonObject j;
			TElJsonEntity e;
			TElJsonArray a;
			TElDropboxDataStorageSharedFile sh;

			j = new TElJsonObject();
			try
			{
				j.SetStringValue("file", Identifier);
				if (Actions != new object[0])
				{
					// The action set is turned into a JSON array by a helper, attached as
					// "actions", and then released in its own finally block, just as the nested
					// settings objects are.
					a = __Global.SharedFileActionsToJsonArray(Actions);
					try
					{
						j.SetArray("actions", a);
					}
					finally
					{
						object tmp = a;
						SBUtils.__Global.FreeAndNil(ref tmp);
						a = (TElJsonArray)tmp;
					}
				}

				e = PerformPost("https://api.dropboxapi.com/2/sharing/get_file_metadata", j, "application/json", 200, true);
				try
				{
					if (!(e is TElJsonObject))
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					if (OrigObject != null)
						sh = OrigObject;
					else
						sh = new TElDropboxDataStorageSharedFile(this);
					try
					{
						sh.LoadFromJSON((TElJsonObject)e);
						return sh;
					}
					catch (Exception)
					{
						// The same ownership rule applies here as for links: only an object made
						// in this method is freed on failure. The final return then gives null for
						// that case, or OrigObject in LiberalMode.
						if (OrigObject == null)
						{
							object tmp = sh;
							SBUtils.__Global.FreeAndNil(ref tmp);
							sh = (TElDropboxDataStorageSharedFile)tmp;
						}
						if (!LiberalMode)
							throw;
					}
				}
				finally
				{
					object tmp = e;
					SBUtils.__Global.FreeAndNil(ref tmp);
					e = (TElJsonEntity)tmp;
				}
			}
			finally
			{
				object tmp = j;
				SBUtils.__Global.FreeAndNil(ref tmp);
				j = (TElJsonObject)tmp;
			}
			return sh;
		}
	}
}
