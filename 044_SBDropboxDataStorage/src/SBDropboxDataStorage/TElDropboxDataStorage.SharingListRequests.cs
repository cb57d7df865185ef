/*
 * Wraps the Dropbox sharing endpoints as methods of the data storage class. Each method builds a
 * JSON request object, posts it through PerformPost, checks that the reply is a JSON object, and
 * turns the reply's entries into folder, file or membership objects. The listing methods come in
 * pairs: the first call sends filters and a limit and returns a cursor, and the matching Continue
 * method takes that cursor to fetch the next page. HasMore is set from whether the returned cursor
 * is non-empty, so callers keep calling the Continue method until it is false. Request and
 * response objects are released in finally blocks, and LiberalMode decides whether an entry that
 * fails to load is skipped or aborts the call.
 */
using System;
using System.Collections;
using SBUtils;
using SBJSON;
using SBDataStorage;

namespace SBDropboxDataStorage
{
	public partial class TElDropboxDataStorage : TElCustomDataStorage
	{
		/// <summary>
		/// Lets generic references go through SBUtils.__Global.FreeAndNil, which takes a ref
		/// object. The value is put in an object local and released there, and whatever that call
		/// leaves in the local is cast back to T and written to the caller's variable.
		/// </summary>
		private static void FreeAndNilObject<T>(ref T obj) where T : class
		{
			object temp = obj;
			SBUtils.__Global.FreeAndNil(ref temp);
			// The as cast writes null back if the local no longer holds a T.
			obj = temp as T;
		}
		
		/// <summary>
		/// Fetches metadata for one shared folder. If OrigObject is given, it is filled in place
		/// and returned; otherwise a new shared-folder object is created for the caller. If loading
		/// fails and LiberalMode is set, no exception escapes: a caller-supplied object is returned
		/// as LoadFromJSON left it, and a new one is passed to FreeAndNilObject and whatever
		/// remains in folder is returned.
		/// </summary>
		protected internal TElDropboxDataStorageSharedFolder SharingGetFolderMetadata(string SharedFolderID, SBUtils.TElSet Actions, TElDropboxDataStorageSharedFolder OrigObject)
		{
			SBJSON.TElJsonEntity response;
			SBJSON.TElJsonArray actionsArray;
			TElDropboxDataStorageSharedFolder folder;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetStringValue("shared_folder_id", SharedFolderID);
				// Only inside this branch is an actions array built and attached under "actions";
				// the local actionsArray is released in the finally whether or not SetArray
				// throws.
				if (Actions != new object[]{})
				{
					actionsArray = __Global.SharedFolderActionsToJsonArray(Actions);
					try
					{
						request.SetArray("actions", actionsArray);
					}
					finally { FreeAndNilObject(ref actionsArray); }
				}
				// The response has its own try so it is released even when the shape check or the
				// load throws, while the outer finally still releases the request.
				response = PerformPost("https://api.dropboxapi.com/2/sharing/get_folder_metadata", request, "application/json", 200, true);
				try
				{
					// A reply that is not a JSON object, a null response included, fails with
					// error 129060 whatever LiberalMode says.
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					
					if (OrigObject != null)
					{
						folder = OrigObject;
					}
					else
					{
						folder = new TElDropboxDataStorageSharedFolder(this);
					}
					
					try
					{
						folder.LoadFromJSON(response as SBJSON.TElJsonObject);
					}
					catch (System.Exception )
					{
						// Only an object created here is released; a caller's OrigObject is left
						// for the caller to own.
						if (OrigObject == null)
						{
							FreeAndNilObject(ref folder);
						}
						
						// Unlike the list methods, this rethrows the original exception instead of
						// replacing it with the generic invalid-response error.
						if (!LiberalMode)
						{
							throw;
						}
					}
				}
				finally { FreeAndNilObject(ref response); }
				return folder;
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Fetches the first page of shared folders, or of mountable folders when
		/// ListMountableFoldersMode is true, and appends each parsed folder to List without
		/// clearing what List already holds. Limit is sent as given. The cursor for the next page
		/// comes back through Cursor, and HasMore is derived from it.
		/// </summary>
		protected internal void SharingListFolders(bool ListMountableFoldersMode, SBUtils.TElSet Actions, int Limit, TElDataStorageObjectList List, ref string Cursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			SBJSON.TElJsonArray actionsArray;
			string newCursor;
			SBJSON.TElJsonArray entries;
			TElDropboxDataStorageSharedFolder folder;
			string url;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetIntegerValue("limit", Limit);
				if (Actions != new object[]{})
				{
					actionsArray = __Global.SharedFolderActionsToJsonArray(Actions);
					try
					{
						request.SetArray("actions", actionsArray);
					}
					finally { FreeAndNilObject(ref actionsArray); }
				}
				
				if (ListMountableFoldersMode)
				{
					url = "https://api.dropboxapi.com/2/sharing/list_mountable_folders";
				}
				else
				{
					url = "https://api.dropboxapi.com/2/sharing/list_folders";
				}
				
				// Both modes send the same request body; only the URL differs.
				response = PerformPost(url, request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					// "entries" may be absent. GetArrayIfExists then yields null and nothing is
					// added, but the cursor is still read and returned.
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("entries");
					// A missing cursor falls back to "", which later makes HasMore false.
					newCursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							// Array elements that are not JSON objects are skipped silently, in
							// every mode.
							if (entries[i] is SBJSON.TElJsonObject)
							{
								folder = new TElDropboxDataStorageSharedFolder(this);
								try
								{
									folder.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									// If LoadFromJSON or AddToList throws, the folder is released.
									// In LiberalMode the loop moves on to the next entry;
									// otherwise the original exception is replaced by error
									// 129060.
									folder.AddToList(List);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref folder);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					// Cursor is written only after every entry is processed, so a throw leaves the
					// caller's Cursor and HasMore unchanged. For example, a reply with cursor
					// "abc" sets HasMore true, and a reply with no cursor sets Cursor to "" and
					// HasMore false.
					Cursor = newCursor;
					HasMore = Cursor != null && Cursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Fetches the next page for a cursor returned by SharingListFolders. The flag selects the
		/// continue endpoint that pairs with the listing the same flag selects there. The input
		/// Cursor is only read; the next one comes back through NewCursor.
		/// </summary>
		protected internal void SharingListFoldersContinue(bool ListMountableFoldersMode, string Cursor, TElDataStorageObjectList List, ref string NewCursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			string cursor;
			SBJSON.TElJsonArray entries;
			TElDropboxDataStorageSharedFolder folder;
			string url;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				// Only the cursor is sent, so limit and actions from the first call are not
				// repeated here.
				request.SetStringValue("cursor", Cursor);
				
				if (ListMountableFoldersMode)
				{
					url = "https://api.dropboxapi.com/2/sharing/list_mountable_folders/continue";
				}
				else
				{
					url = "https://api.dropboxapi.com/2/sharing/list_folders/continue";
				}
				
				response = PerformPost(url, request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("entries");
					cursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								folder = new TElDropboxDataStorageSharedFolder(this);
								try
								{
									folder.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									folder.AddToList(List);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref folder);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					// HasMore follows the same non-empty-cursor rule as the first-page call.
					NewCursor = cursor;
					HasMore = NewCursor != null && NewCursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Follows the flow of SharingListFolders for files received through sharing, with a single
		/// endpoint, and parses each entry into a shared-file object appended to List. Actions are
		/// converted by SharedFileActionsToJsonArray rather than by the folder variant.
		/// </summary>
		protected internal void SharingListReceivedFiles(SBUtils.TElSet Actions, int Limit, TElDataStorageObjectList List, ref string Cursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			SBJSON.TElJsonArray actionsArray;
			string newCursor;
			SBJSON.TElJsonArray entries;
			TElDropboxDataStorageSharedFile file;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetIntegerValue("limit", Limit);
				if (Actions != new object[]{})
				{
					actionsArray = __Global.SharedFileActionsToJsonArray(Actions);
					try
					{
						request.SetArray("actions", actionsArray);
					}
					finally { FreeAndNilObject(ref actionsArray); }
				}
				response = PerformPost("https://api.dropboxapi.com/2/sharing/list_received_files", request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("entries");
					newCursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								file = new TElDropboxDataStorageSharedFile(this);
								try
								{
									file.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									file.AddToList(List);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref file);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					Cursor = newCursor;
					HasMore = Cursor != null && Cursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Continues SharingListReceivedFiles from Cursor. Entries are appended to List after
		/// whatever it already holds, and the next cursor and HasMore come back through the ref
		/// parameters.
		/// </summary>
		protected internal void SharingListReceivedFilesContinue(string Cursor, TElDataStorageObjectList List, ref string NewCursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			string cursor;
			SBJSON.TElJsonArray entries;
			TElDropboxDataStorageSharedFile file;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetStringValue("cursor", Cursor);
				response = PerformPost("https://api.dropboxapi.com/2/sharing/list_received_files/continue", request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("entries");
					cursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								file = new TElDropboxDataStorageSharedFile(this);
								try
								{
									file.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									file.AddToList(List);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref file);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					NewCursor = cursor;
					HasMore = NewCursor != null && NewCursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Posts a shared-folder transfer to the given Dropbox user ID. The reply body is not
		/// inspected and is released at once, so the outcome rests only on what PerformPost accepts
		/// or throws.
		/// </summary>
		protected internal void SharingTransferFolder(string SharedFolderID, string DropboxUserID)
		{
			SBJSON.TElJsonEntity response;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetStringValue("shared_folder_id", SharedFolderID);
				request.SetStringValue("to_dropbox_id", DropboxUserID);
				response = PerformPost("https://api.dropboxapi.com/2/sharing/transfer_folder", request, "application/json", 200, true);
				// If PerformPost throws, response was never assigned, and only the request is
				// released by the finally.
				FreeAndNilObject(ref response);
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Lists the members of the file named by Identifier and collects user, group and invitee
		/// membership objects into one ArrayList, so the list holds mixed types and callers must
		/// test each item's type. Within one page the order is all users, then all groups, then all
		/// invitees, each appended after what List already holds.
		/// </summary>
		protected internal void SharingListFileMembers(string Identifier, SBUtils.TElSet Actions, bool IncludeInherited, int Limit, System.Collections.ArrayList List, ref string Cursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			SBJSON.TElJsonArray actionsArray;
			string newCursor;
			SBJSON.TElJsonArray entries;
			TElDropboxUserMembershipInfo userInfo;
			TElDropboxGroupMembershipInfo groupInfo;
			TElDropboxInviteeMembershipInfo inviteeInfo;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				// Identifier is sent unchanged as "file", and member actions are converted by
				// UserActionsToJsonArray.
				request.SetStringValue("file", Identifier);
				if (Actions != new object[]{})
				{
					actionsArray = __Global.UserActionsToJsonArray(Actions);
					try
					{
						request.SetArray("actions", actionsArray);
					}
					finally { FreeAndNilObject(ref actionsArray); }
				}
				// IncludeInherited is always sent, false included, along with the limit.
				request.SetBooleanValue("include_inherited", IncludeInherited);
				request.SetIntegerValue("limit", Limit);
				response = PerformPost("https://api.dropboxapi.com/2/sharing/list_file_members", request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					// The three arrays are handled alike. A missing array adds nothing, elements
					// that are not objects are skipped, and a failed load frees the item and then
					// either continues (LiberalMode) or throws 129060.
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("users");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								userInfo = new TElDropboxUserMembershipInfo();
								try
								{
									userInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(userInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref userInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("groups");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								groupInfo = new TElDropboxGroupMembershipInfo();
								try
								{
									groupInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(groupInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref groupInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("invitees");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								inviteeInfo = new TElDropboxInviteeMembershipInfo();
								try
								{
									inviteeInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(inviteeInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref inviteeInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					// The cursor is read after all three arrays, so a failure in any of them
					// leaves Cursor and HasMore untouched.
					newCursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					Cursor = newCursor;
					HasMore = Cursor != null && Cursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Continues a file member listing from Cursor with the same users, groups, invitees order.
		/// Only the cursor is sent, so actions, include_inherited and limit from the first call are
		/// not repeated.
		/// </summary>
		protected internal void SharingListFileMembersContinue(string Cursor, System.Collections.ArrayList List, ref string NewCursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			string cursor;
			SBJSON.TElJsonArray entries;
			TElDropboxUserMembershipInfo userInfo;
			TElDropboxGroupMembershipInfo groupInfo;
			TElDropboxInviteeMembershipInfo inviteeInfo;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetStringValue("cursor", Cursor);
				response = PerformPost("https://api.dropboxapi.com/2/sharing/list_file_members/continue", request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("users");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								userInfo = new TElDropboxUserMembershipInfo();
								try
								{
									userInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(userInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref userInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("groups");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								groupInfo = new TElDropboxGroupMembershipInfo();
								try
								{
									groupInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(groupInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref groupInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("invitees");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								inviteeInfo = new TElDropboxInviteeMembershipInfo();
								try
								{
									inviteeInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(inviteeInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref inviteeInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					// NewCursor and HasMore are set only after every array has been processed
					// without a throw.
					cursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					NewCursor = cursor;
					HasMore = NewCursor != null && NewCursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
		
		/// <summary>
		/// Same flow as SharingListFileMembers, but the target is sent as "shared_folder_id" and no
		/// include_inherited flag is sent.
		/// </summary>
		protected internal void SharingListFolderMembers(string SharedFolderID, SBUtils.TElSet Actions, int Limit, System.Collections.ArrayList List, ref string Cursor, ref bool HasMore)
		{
			SBJSON.TElJsonEntity response;
			SBJSON.TElJsonArray actionsArray;
			string newCursor;
			SBJSON.TElJsonArray entries;
			TElDropboxUserMembershipInfo userInfo;
			TElDropboxGroupMembershipInfo groupInfo;
			TElDropboxInviteeMembershipInfo inviteeInfo;
			
			SBJSON.TElJsonObject request = new SBJSON.TElJsonObject();
			try
			{
				request.SetStringValue("shared_folder_id", SharedFolderID);
				if (Actions != new object[]{})
				{
					actionsArray = __Global.UserActionsToJsonArray(Actions);
					try
					{
						request.SetArray("actions", actionsArray);
					}
					finally { FreeAndNilObject(ref actionsArray); }
				}
				request.SetIntegerValue("limit", Limit);
				response = PerformPost("https://api.dropboxapi.com/2/sharing/list_folder_members", request, "application/json", 200, false);
				try
				{
					if (!(response is SBJSON.TElJsonObject))
					{
						throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("users");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								userInfo = new TElDropboxUserMembershipInfo();
								try
								{
									userInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(userInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref userInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("groups");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								groupInfo = new TElDropboxGroupMembershipInfo();
								try
								{
									groupInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(groupInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref groupInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					entries = (response as SBJSON.TElJsonObject).GetArrayIfExists("invitees");
					if (entries != null)
					{
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] is SBJSON.TElJsonObject)
							{
								inviteeInfo = new TElDropboxInviteeMembershipInfo();
								try
								{
									inviteeInfo.LoadFromJSON(entries[i] as SBJSON.TElJsonObject);
									List.Add(inviteeInfo);
								}
								catch (System.Exception )
								{
									FreeAndNilObject(ref inviteeInfo);
									if (!LiberalMode)
									{
										throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
									}
								}
							}
						}
					}
					
					// An empty or missing cursor ends the paging, because HasMore becomes false.
					newCursor = (response as SBJSON.TElJsonObject).GetStringValue("cursor", "");
					Cursor = newCursor;
					HasMore = Cursor != null && Cursor.Length > 0;
				}
				finally { FreeAndNilObject(ref response); }
			}
			finally { FreeAndNilObject(ref request); }
		}
	}
}
