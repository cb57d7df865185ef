/*
 * Sends Dropbox API requests that move, restore and thumbnail files, save remote URLs, list Paper
 * documents and change file and folder sharing members. Each method fills a request JSON object,
 * sends it with PerformPost or PerformContentPost, checks that the reply is a JSON object, turns
 * it into a result, and frees the reply in a finally block on every path. Methods that take an
 * OrigObject load the reply's metadata into that caller's object, or else build a new one. The
 * shared LiberalMode flag decides whether a metadata or entry parse failure is rethrown or
 * skipped. Batch moves and URL saves can return an async job id, which the caller then passes to
 * the matching check method until it reports completion.
 */
using SBDropboxDataStorage;
using System.IO;
using SBDataStorage;
using SBStringList;
using SBUtils;
using SBJSON;
using SBMIME;




using SBSSLClient;


using System;




using SBTypes;
using SBStrUtils;
using SBSocket;

using SBSHA;
namespace SBDropboxDataStorage
{
	public partial class TElDropboxDataStorage : SBDataStorage.TElCustomDataStorage
	{
		/// <summary>
		/// Asks for a temporary link to Path and writes it to Link. Also returns the file metadata
		/// sent with it, loaded into OrigObject or into a new TElDropboxDataStorageFile, or null
		/// when the reply has no metadata.
		/// </summary>
		protected internal SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject FilesGetTemporaryLink(string Path, SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject OrigObject, ref string Link)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("path", Path);
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/get_temporary_link", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					// Link is set before the metadata is examined, so the caller gets the link
					// even when the method returns null. A reply without a "link" key leaves Link
					// as "".
					Link = (lResp as SBJSON.TElJsonObject).GetStringValue("link", "");

					SBJSON.TElJsonEntity lMetadata = (lResp as SBJSON.TElJsonObject).GetObjectIfExists("metadata");
					// A missing metadata object is not an error: the link alone is a valid result,
					// and null is returned.
					if (lMetadata != null)
					{

						if (! (lMetadata is SBJSON.TElJsonObject))
						{
							throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
						}

						SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject lObject;

						// A caller-supplied object is filled in place, so the caller keeps
						// ownership of it and receives the same reference back.
						if (OrigObject != null)
						{
							lObject = OrigObject;
						}
						else
						{
							lObject = new SBDropboxDataStorage.TElDropboxDataStorageFile(this);
						}

						try
						{
							lObject.LoadFromJSON(lMetadata as SBJSON.TElJsonObject);
						}
						catch (Exception E)
						{
							
							// Only an object this method created is freed. OrigObject belongs to
							// the caller and stays alive even though it may be half loaded.
							if (OrigObject == null)
							{
								object lTemp = lObject;
								SBUtils.__Global.FreeAndNil(ref lTemp);
								lObject = (SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject)lTemp;
							}

							// In LiberalMode the parse error is swallowed. The method then returns
							// either the partly loaded OrigObject or whatever FreeAndNil left in
							// lObject.
							if (! LiberalMode)
							{
								throw ;

							}
						}
						return lObject;
					}
					else
					{
						return null;
					}
				}
				finally
				{
					{
						// The reply entity is freed here on every exit, including the throws
						// above. The using statement separately disposes the request object.
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Requests a thumbnail of a file named by path or revision, in the given format and size,
		/// and returns the file metadata from the reply as an object. Stream is handed on to
		/// PerformContentPost, and the JSON parsed here is the entity that call returns.
		/// </summary>
		protected internal SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject FilesGetThumbnail(string Identifier, SBDropboxDataStorage.TSBDropboxDataStorageIdentifierType IdentifierType, string ImageFormat, SBDropboxDataStorage.TSBDropboxImageSize Size, Stream Stream, SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject OrigObject)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				string lID = Identifier;
				// Revision identifiers must carry the "rev:" prefix. With didtFileRev, "abc1"
				// becomes "rev:abc1" and "rev:abc1" stays as it is. Identifiers of any other type
				// are sent unchanged.
				if (IdentifierType == SBDropboxDataStorage.TSBDropboxDataStorageIdentifierType.didtFileRev && (! SBStrUtils.__Global.StringStartsWith(lID, "rev:")))
				{
					lID = "rev:" + lID;
				}
				lReq.SetStringValue("path", lID);
				lReq.SetStringValue("format", ImageFormat);
				lReq.SetStringValue("size", __Global.ImageSizeToStr(Size));
				
				// Unlike the other calls, this goes through the content endpoint, passes a list of
				// accepted status codes (only 200) and gives no content type.
				SBJSON.TElJsonEntity lResp = PerformContentPost("https://content.dropboxapi.com/2/files/get_thumbnail", lReq, null, new int[]{200}, null, Stream);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject lObject;

					if (OrigObject != null)
					{
						lObject = OrigObject;
					}
					else
					{
						lObject = new SBDropboxDataStorage.TElDropboxDataStorageFile(this);
					}
					try
					{
						// The whole reply object is treated as the metadata, not a nested
						// "metadata" member as in FilesGetTemporaryLink.
						lObject.LoadFromJSON(lResp as SBJSON.TElJsonObject);
					}
					catch (Exception E)
					{
						
						if (OrigObject == null)
						{
							object lTemp = lObject;
							SBUtils.__Global.FreeAndNil(ref lTemp);
							lObject = (SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject)lTemp;
						}

						if (! LiberalMode)
						{
							throw ;

						}
					}
					return lObject;
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Moves or renames SrcPath to DestPath and returns the moved entry's metadata as an
		/// object. AllowSharedFolder and AutoRename are sent as the request flags of the same
		/// meaning.
		/// </summary>
		protected internal SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject FilesMove(string SrcPath, string DestPath, bool AllowSharedFolder, bool AutoRename, SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject OrigObject)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("from_path", SrcPath);
				lReq.SetStringValue("to_path", DestPath);
				lReq.SetBooleanValue("allow_shared_folder", AllowSharedFolder);
				lReq.SetBooleanValue("autorename", AutoRename);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/move", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject lObject = default(SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject);
					try
					{
						// With OrigObject the reply is loaded into the caller's object. Without
						// it, the raw reply goes to CreateFileSystemObjectFromMetadataJSON instead
						// of always building a TElDropboxDataStorageFile, as the other methods
						// here do.
						if (OrigObject != null)
						{
							lObject = OrigObject;
							lObject.LoadFromJSON(lResp as SBJSON.TElJsonObject);
						}
						else
						{
							lObject = CreateFileSystemObjectFromMetadataJSON(lResp);
						}
					}
					catch (Exception E)
					{
						
						// If CreateFileSystemObjectFromMetadataJSON itself throws, lObject still
						// holds its default null, so the freeing step receives null.
						if (OrigObject == null)
						{
							object lTemp = lObject;
							SBUtils.__Global.FreeAndNil(ref lTemp);
							lObject = (SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject)lTemp;
						}

						if (! LiberalMode)
						{
							throw ;

						}
					}
					return lObject;
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Starts one batch move of pairs matched by index. It returns "" when the server finished
		/// at once, or an async job id to poll with FilesMoveBatchCheck.
		/// </summary>
		protected internal string FilesMoveBatch(SBStringList.TElStringList SourcePaths, SBStringList.TElStringList DestPaths, bool AllowSharedFolder, bool AutoRename)
		{
			// The two lists must be the same length. Three sources and two destinations throw
			// here, before any request is built or sent. Two empty lists pass and send an empty
			// "entries" array.
			if (SourcePaths.Count != DestPaths.Count)
			{
				throw new SBDropboxDataStorage.EElDropboxDataStorageError(129030, "Bad parameters");
			}

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				SBJSON.TElJsonArray lJsonList;
				using (lJsonList = new SBJSON.TElJsonArray())
				{
					// Entry i pairs SourcePaths[i] with DestPaths[i], so the order of both lists
					// decides which file goes where.
					for (int i = 0, loopTo = SourcePaths.Count - 1; i <= loopTo; i++)
					{
						SBJSON.TElJsonObject lEntry = new SBJSON.TElJsonObject();
						lEntry.SetStringValue("from_path", SourcePaths.get_Strings(i));
						lEntry.SetStringValue("to_path", DestPaths.get_Strings(i));
						lJsonList.Append(lEntry);
					}

					lReq.SetArray("entries", lJsonList);

				}
				lReq.SetBooleanValue("allow_shared_folder", AllowSharedFolder);
				lReq.SetBooleanValue("autorename", AutoRename);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/move_batch", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					// The ".tag" of the reply picks the outcome. "complete" gives "" and
					// "async_job_id" gives the id, read as "" if absent. Any other tag, or none at
					// all, throws "Unexpected message".
					string lTag = (lResp as SBJSON.TElJsonObject).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(lTag, "complete"))
					{
						return "";
					}
					else if (SBStrUtils.__Global.StringEquals(lTag, "async_job_id"))
					{
						return (lResp as SBJSON.TElJsonObject).GetStringValue("async_job_id", "");
					}
					else
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129035, "Unexpected message");
					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Polls a job id from FilesMoveBatch. It returns true for "complete" and false for
		/// "in_progress", so a caller loops until true. Any other tag throws.
		/// </summary>
		protected internal bool FilesMoveBatchCheck(string AsyncJobID)
		{


			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				bool result = false;

				lReq.SetStringValue("async_job_id", AsyncJobID);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/move_batch/check", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					// A failed-job tag also falls into the "Unexpected message" branch, so a
					// failed batch surfaces as an exception, not as false.
					string lTag = (lResp as SBJSON.TElJsonObject).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(lTag, "complete"))
					{
						result = true;
					}
					else if (SBStrUtils.__Global.StringEquals(lTag, "in_progress"))
					{
						result = false;
					}
					else
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129035, "Unexpected message");
					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
				return result;
			}
			
		}
		
		
		/// <summary>
		/// Restores the file at Path to revision Rev and returns its new metadata as a new
		/// TElDropboxDataStorageFile, or null.
		/// </summary>
		protected internal SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject FilesRestore(string Path, string Rev)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("path", Path);
				lReq.SetStringValue("rev", Rev);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/restore", lReq, "application/json", 200, false);
				try
				{
					// Unlike its sibling methods, a reply that is not a JSON object does not
					// throw. Control skips to the final return of null.
					if (lResp is SBJSON.TElJsonObject)
					{
						SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject lObject = default(SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject);
						try
						{
							lObject = new SBDropboxDataStorage.TElDropboxDataStorageFile(this);
							lObject.LoadFromJSON(lResp as SBJSON.TElJsonObject);
						}
						catch (Exception E)
						{
							
							// The object here is always created by this method, so it is always
							// freed on failure. LiberalMode then sets the result to null
							// explicitly; otherwise the error is rethrown.
							object lTemp = lObject;
							SBUtils.__Global.FreeAndNil(ref lTemp);
							lObject = (SBDropboxDataStorage.TElDropboxDataStorageFileSystemObject)lTemp;
							if (LiberalMode)
							{
								lObject = null;
							}
							else
							{
								throw ;

							}
						}

						return lObject;


					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
				// Reached only when the reply was not a JSON object; the finally block has already
				// freed it.
				return null;
			}
			
		}
		
		
		/// <summary>
		/// Asks Dropbox to download URL into Path. It returns "" if the save completed at once, or
		/// an async job id for FilesSaveURLCheckJobStatus. Other tags throw.
		/// </summary>
		protected internal string FilesSaveURL(string Path, string URL)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("path", Path);
				lReq.SetStringValue("url", URL);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/save_url", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					string lTag = (lResp as SBJSON.TElJsonObject).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(lTag, "complete"))
					{
						return "";
					}
					else if (SBStrUtils.__Global.StringEquals(lTag, "async_job_id"))
					{
						return (lResp as SBJSON.TElJsonObject).GetStringValue("async_job_id", "");
					}
					else
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129035, "Unexpected message");
					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
		
		}
		
		
		/// <summary>
		/// Polls a save_url job: true when "complete", false while "in_progress", and an exception
		/// for any other tag, including a failed job.
		/// </summary>
		protected internal bool FilesSaveURLCheckJobStatus(string AsyncJobID)
		{


			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				bool result = false;

				lReq.SetStringValue("async_job_id", AsyncJobID);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/files/save_url/check_job_status", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					string lTag = (lResp as SBJSON.TElJsonObject).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(lTag, "complete"))
					{
						result = true;
					}
					else if (SBStrUtils.__Global.StringEquals(lTag, "in_progress"))
					{
						result = false;
					}
					else
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129035, "Unexpected message");
					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
				return result;
			}
			
		}
		
		
		/// <summary>
		/// Fetches the first page of Paper document ids with the chosen filter and sort, appending
		/// them to ObjectIDs and returning the paging cursor and the has_more flag. Later pages
		/// come from PaperDocsListContinue with that cursor.
		/// </summary>
		protected internal void PaperDocsList(SBDropboxDataStorage.TSBDropboxDocumentFilter FilterBy, SBDropboxDataStorage.TSBDropboxDocumentSortMode SortBy, SBDropboxDataStorage.TSBDropboxDocumentSortOrder SortOrder, SBStringList.TElStringList ObjectIDs, int MaxCount, ref string Cursor, ref bool HasMore)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("filter_by", __Global.DocumentFilterToStr(FilterBy));
				lReq.SetStringValue("sort_by", __Global.DocumentSortModeToStr(SortBy));
				lReq.SetStringValue("sort_order", __Global.DocumentSortOrderToStr(SortOrder));
				// MaxCount is sent as the "limit" value with no range check here.
				lReq.SetIntegerValue("limit", MaxCount);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/paper/docs/list", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					// Ids, cursor and has_more are all read before any id is added, so a reply
					// missing one of them fails before ObjectIDs changes.
					SBJSON.TElJsonArray lIDs = (lResp as SBJSON.TElJsonObject).GetArray("doc_ids");
					SBJSON.TElJsonObject lCursor = (lResp as SBJSON.TElJsonObject).GetObject("cursor");
					string lCNext = lCursor.GetStringValue("value");
					bool lHasMore = (lResp as SBJSON.TElJsonObject).GetBooleanValue("has_more");

					// ObjectIDs is only appended to, never cleared, so ids from earlier pages or
					// calls are kept and duplicates are not removed.
					for (int i = 0, loopTo = lIDs.Length - 1; i <= loopTo; i++)
					{
						// Array items that are not plain JSON values, such as nested objects, are
						// skipped silently in both modes.
						if (lIDs[i] is SBJSON.TElJsonValue)
						{
							try
							{
								ObjectIDs.Add((lIDs[i] as SBJSON.TElJsonValue).AsString);
							}
							catch (Exception E)
							{
								
								// A value whose AsString fails is dropped in LiberalMode;
								// otherwise the whole call throws "Invalid JSON response".
								if (! LiberalMode)
								{
									throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
								}

							}
						}
					}

					// The out values are assigned only after every id is processed, so if the loop
					// throws, the caller's Cursor and HasMore keep their earlier values.
					Cursor = lCNext;
					HasMore = lHasMore;
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Fetches the next page for a cursor from PaperDocsList or from an earlier call of this
		/// method. Ids, skipping rules and LiberalMode work the same way as in the first page.
		/// </summary>
		protected internal void PaperDocsListContinue(string Cursor, SBStringList.TElStringList ObjectIDs, ref string NewCursor, ref bool HasMore)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("cursor", Cursor);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/paper/docs/list/continue", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					SBJSON.TElJsonArray lIDs = (lResp as SBJSON.TElJsonObject).GetArray("doc_ids");
					SBJSON.TElJsonObject lCursor = (lResp as SBJSON.TElJsonObject).GetObject("cursor");
					string lCNext = lCursor.GetStringValue("value");
					bool lHasMore = (lResp as SBJSON.TElJsonObject).GetBooleanValue("has_more");

					for (int i = 0, loopTo = lIDs.Length - 1; i <= loopTo; i++)
					{
						if (lIDs[i] is SBJSON.TElJsonValue)
						{
							try
							{
								ObjectIDs.Add((lIDs[i] as SBJSON.TElJsonValue).AsString);
							}
							catch (Exception E)
							{
								
								if (! LiberalMode)
								{
									throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
								}

							}
						}
					}

					// The cursor returned here replaces the input one for the next call. HasMore
					// false means there is no further page to request.
					NewCursor = lCNext;
					HasMore = lHasMore;
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Invites users to the file with the given id, at one access level, with an optional
		/// message and notification settings. The reply is only freed, never read.
		/// </summary>
		protected internal void SharingAddFileMember(string Identifier, SBStringList.TElStringList Users, string InvitationMessage, bool IsComment, bool Quiet, SBDropboxDataStorage.TSBDropboxObjectAccessLevel AccessLevel)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				// Only ids beginning with "id:" are accepted; a path throws "File ID expected"
				// before anything is sent.
				if (! SBStrUtils.__Global.StringStartsWith(Identifier, "id:"))
				{
					throw new SBDropboxDataStorage.EElDropboxDataStorageError(129030, "File ID expected");
				}
				lReq.SetStringValue("file", Identifier);
				SBJSON.TElJsonArray lMembers;
				using (lMembers = new SBJSON.TElJsonArray())
				{
					for (int i = 0, loopTo = Users.Count - 1; i <= loopTo; i++)
					{
						SBJSON.TElJsonObject lMember = new SBJSON.TElJsonObject();
						// A user string goes as a dropbox_id if it starts with "dbid:" or contains
						// no '@'; otherwise it goes as an email. "dbid:AB12" and "xyz" are ids,
						// "name@host" is an email.
						if (SBStrUtils.__Global.StringStartsWith(Users.get_Strings(i), "dbid:") || SBStrUtils.__Global.StringIndexOf(Users.get_Strings(i), '@') < 0)
						{
							lMember.SetStringValue(".tag", "dropbox_id");
							lMember.SetStringValue("dropbox_id", Users.get_Strings(i));
						}
						else
						{
							lMember.SetStringValue(".tag", "email");
							lMember.SetStringValue("email", Users.get_Strings(i));
						}
						lMembers.Append(lMember);
					}
					lReq.SetArray("members", lMembers);

				}
				// A null or empty message leaves "custom_message" out of the request altogether.
				if (InvitationMessage != null && InvitationMessage.Length > 0)
				{
					lReq.SetStringValue("custom_message", InvitationMessage);
				}
				lReq.SetBooleanValue("quiet", Quiet);
				// The access level is a plain string here, unlike SharingAddFolderMember, which
				// wraps it in a tagged object for each member.
				lReq.SetStringValue("access_level", __Global.ObjectAccessLevelToStr(AccessLevel));
				lReq.SetBooleanValue("add_message_as_comment", IsComment);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/sharing/add_file_member", lReq, "application/json", 200, false);
				try
				{
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Removes one user from a file's members, deciding between dropbox_id and email by the
		/// same rule as SharingAddFileMember.
		/// </summary>
		protected internal void SharingRemoveFileMember2(string Identifier, string User)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				// No "id:" check is made here, so whatever Identifier holds is sent as "file".
				lReq.SetStringValue("file", Identifier);
				SBJSON.TElJsonObject lJsonUser;
				using (lJsonUser = new SBJSON.TElJsonObject())
				{
					if (SBStrUtils.__Global.StringStartsWith(User, "dbid:") || SBStrUtils.__Global.StringIndexOf(User, '@') < 0)
					{
						lJsonUser.SetStringValue(".tag", "dropbox_id");
						lJsonUser.SetStringValue("dropbox_id", User);
					}
					else
					{
						lJsonUser.SetStringValue(".tag", "email");
						lJsonUser.SetStringValue("email", User);
					}
					lReq.SetObject("member", lJsonUser);

				}
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/sharing/remove_file_member_2", lReq, "application/json", 200, false);
				try
				{
					// The reply must be a JSON object, but its contents are not read.
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
		
		}
		
		
		/// <summary>
		/// Stops sharing the file named by Identifier. The reply is freed without being examined.
		/// </summary>
		protected internal void SharingUnshareFile(string Identifier)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("file", Identifier);
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/sharing/unshare_file", lReq, "application/json", 200, true);
				try
				{
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Changes one member's access level on a file; the identifier must start with "id:", as in
		/// SharingAddFileMember.
		/// </summary>
		protected internal void SharingUpdateFileMember(string Identifier, string User, SBDropboxDataStorage.TSBDropboxObjectAccessLevel AccessLevel)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				// The check runs before the member object is built, so a bad identifier sends no
				// request.
				if (! SBStrUtils.__Global.StringStartsWith(Identifier, "id:"))
				{
					throw new SBDropboxDataStorage.EElDropboxDataStorageError(129030, "File ID expected");
				}
				lReq.SetStringValue("file", Identifier);
				SBJSON.TElJsonObject lJsonUser;
				using (lJsonUser = new SBJSON.TElJsonObject())
				{
					if (SBStrUtils.__Global.StringStartsWith(User, "dbid:") || SBStrUtils.__Global.StringIndexOf(User, '@') < 0)
					{
						lJsonUser.SetStringValue(".tag", "dropbox_id");
						lJsonUser.SetStringValue("dropbox_id", User);
					}
					else
					{
						lJsonUser.SetStringValue(".tag", "email");
						lJsonUser.SetStringValue("email", User);
					}
					lReq.SetObject("member", lJsonUser);

				}
				// The access level is sent as a plain string.
				lReq.SetStringValue("access_level", __Global.ObjectAccessLevelToStr(AccessLevel));
				
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/sharing/update_file_member", lReq, "application/json", 200, true);
				try
				{
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
		
		/// <summary>
		/// Adds users to a shared folder, all at the same access level, with an optional message
		/// and the quiet flag. The reply is only freed.
		/// </summary>
		protected internal void SharingAddFolderMember(string SharedFolderID, SBStringList.TElStringList Users, SBDropboxDataStorage.TSBDropboxObjectAccessLevel AccessLevel, string InvitationMessage, bool Quiet)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("shared_folder_id", SharedFolderID);
				SBJSON.TElJsonArray lUsers;
				using (lUsers = new SBJSON.TElJsonArray())
				{
					for (int i = 0, loopTo = Users.Count - 1; i <= loopTo; i++)
					{
						// Each array entry nests the user object under "member" and an object
						// whose ".tag" is the access level under "access_level".
						SBJSON.TElJsonObject lOne = new SBJSON.TElJsonObject();
						using (SBJSON.TElJsonObject lJsonUser = new SBJSON.TElJsonObject())
						{
							if (SBStrUtils.__Global.StringStartsWith(Users.get_Strings(i), "dbid:") || SBStrUtils.__Global.StringIndexOf(Users.get_Strings(i), '@') < 0)
							{
								lJsonUser.SetStringValue(".tag", "dropbox_id");
								lJsonUser.SetStringValue("dropbox_id", Users.get_Strings(i));
							}
							else
							{
								lJsonUser.SetStringValue(".tag", "email");
								lJsonUser.SetStringValue("email", Users.get_Strings(i));
							}
							lOne.SetObject("member", lJsonUser);

						}
						// The same level string goes into every member's entry, since one
						// AccessLevel applies to the whole list.
						using (SBJSON.TElJsonObject lJsonAccessLevel = new SBJSON.TElJsonObject())
						{
							lJsonAccessLevel.SetStringValue(".tag", __Global.ObjectAccessLevelToStr(AccessLevel));
							lOne.SetObject("access_level", lJsonAccessLevel);

						}
						lUsers.Append(lOne);
					}
					lReq.SetArray("members", lUsers);

				}
				if (InvitationMessage != null && InvitationMessage.Length > 0)
				{
					lReq.SetStringValue("custom_message", InvitationMessage);
				}
				lReq.SetBooleanValue("quiet", Quiet);
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/sharing/add_folder_member", lReq, "application/json", 200, true);
				try
				{
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
		
		}
		
		
		/// <summary>
		/// Removes one user from a shared folder, with LeaveACopy sent as "leave_a_copy".
		/// AsyncJobID comes back "" when done at once, or as a job id otherwise.
		/// </summary>
		protected internal void SharingRemoveFolderMember(string SharedFolderID, string User, bool LeaveACopy, ref string AsyncJobID)
		{

			using (SBJSON.TElJsonObject lReq = new SBJSON.TElJsonObject())
			{
				lReq.SetStringValue("shared_folder_id", SharedFolderID);
				SBJSON.TElJsonObject lUser;
				using (lUser = new SBJSON.TElJsonObject())
				{
					if (SBStrUtils.__Global.StringStartsWith(User, "dbid:") || SBStrUtils.__Global.StringIndexOf(User, '@') < 0)
					{
						lUser.SetStringValue(".tag", "dropbox_id");
						lUser.SetStringValue("dropbox_id", User);
					}
					else
					{
						lUser.SetStringValue(".tag", "email");
						lUser.SetStringValue("email", User);
					}
					lReq.SetObject("member", lUser);

				}
				lReq.SetBooleanValue("leave_a_copy", LeaveACopy);
				SBJSON.TElJsonEntity lResp = PerformPost("https://api.dropboxapi.com/2/sharing/remove_folder_member", lReq, "application/json", 200, false);
				try
				{
					if (! (lResp is SBJSON.TElJsonObject))
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129060, "Invalid JSON response");
					}

					// Only "complete" and "async_job_id" are accepted; any other tag throws,
					// leaving AsyncJobID unchanged.
					string lTag = (lResp as SBJSON.TElJsonObject).GetStringValue(".tag", "");
					if (SBStrUtils.__Global.StringEquals(lTag, "complete"))
					{
						AsyncJobID = "";
					}
					else if (SBStrUtils.__Global.StringEquals(lTag, "async_job_id"))
					{
						AsyncJobID = (lResp as SBJSON.TElJsonObject).GetStringValue("async_job_id", "");
					}
					else
					{
						throw new SBDropboxDataStorage.EElDropboxDataStorageError(129035, "Unexpected message");
					}
				}
				finally
				{
					{
						object lTemp = lResp;
						SBUtils.__Global.FreeAndNil(ref lTemp);
						lResp = (SBJSON.TElJsonEntity)lTemp;
					}
				}
			}
			
		}
		
	}
}
