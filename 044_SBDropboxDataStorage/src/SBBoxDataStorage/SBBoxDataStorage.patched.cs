/*
 * Keeps local, lazily loaded lists of Box users, their email aliases and their group memberships
 * in step with the server, reaching TElBoxDataStorage through each object's owner. Each collection
 * leaves FList null until Count or the indexer is read. Refresh then asks the storage for the
 * list, reads the JSON "entries" array and rebuilds FList, reusing objects whose ID is already
 * cached and freeing the rest. Single items load from a JSON object in full or update mode and
 * check its "type" field first. Add, Join, SetRole and Discontinue call the server first and apply
 * the change to local objects only after that call returns.
 */
namespace SBBoxDataStorage {
	using System;
	using System.Collections;
	using SBUtils;
	using SBStrUtils;
	using SBJSON;

	/// <summary>
	/// Lazily loaded list of one user's email aliases; the list owns its alias objects and frees
	/// them in Clear and Destroy.
	/// </summary>
	public class TElBoxUserEmailAliases : TSBDisposableBase {
		/// <summary>
		/// Null means not loaded yet; an empty list means loaded with no aliases.
		/// </summary>
		protected internal ArrayList FList;
		protected internal TElBoxUser FOwner;

		/// <summary>
		/// Frees every alias and empties FList but keeps the list object itself, so the collection
		/// still counts as loaded. Each slot is nulled before its object is freed, so the list
		/// never holds a freed reference.
		/// </summary>
		protected internal void Clear() {
			if (FList != null) {
				if (FList.Count != 0) {
					object el;
					int last = FList.Count - 1;
					int i = 0;
					if (i <= last)
					do {
						el = FList[i];
						if (el != null) {
							FList[i] = null;
							SBUtils.__Global.FreeAndNil(ref el);
						}
						i++;
					} while (!(i == last + 1));
				}
				FList.Clear();
			}
		}

		/// <summary>
		/// Reading Count on an unloaded list costs a server round trip through Refresh.
		/// </summary>
		protected internal int GetCount() {
			if (FList == null) Refresh();
			return FList.Count;
		}

		protected internal TElBoxUserEmailAlias GetItem(int Index)
		{
			if (FList == null) Refresh();
			return FList[Index] as TElBoxUserEmailAlias;
		}

		/// <summary>
		/// Storage is reached through the owning user; a collection built with a null owner throws
		/// error 129043 here.
		/// </summary>
		protected internal TElBoxDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElBoxDataStorageError(129043, "Box data storage not found");
			return FOwner.GetStorage();
		}

		public TElBoxUserEmailAliases(TElBoxUser AOwner) : base() {
			FList = null;
			FOwner = AOwner;
		}

		public override void Destroy() {
			Clear();
			object list = FList;
			SBUtils.__Global.FreeAndNil(ref list);
			FList = null;
			base.Destroy();
		}

		public TElBoxUserEmailAlias Add(string Email)
		{
			// Loads the list first so it exists before the server call. The returned alias is
			// built from the reply and joins FList once it has loaded.
			if (FList == null) Refresh();
			// The alias is created on the server for the owner's ID; the reply is freed in the
			// finally block whether or not loading succeeds.
			TElJsonObject data = GetStorage().UserEmailAliasAdd(FOwner.ID, Email, SBStrUtils.__Global.EmptyString);
			try {
				TElBoxUserEmailAlias result = new TElBoxUserEmailAlias(FOwner);
				try {
					result.Load(data, false);
					FList.Add(result);
				} catch (Exception) {
					object obj = result;
					SBUtils.__Global.FreeAndNil(ref obj);
					throw;
				}
				return result;
			} finally {
				object obj = data;
				SBUtils.__Global.FreeAndNil(ref obj);
			}
		}

		/// <summary>
		/// Unlike IndexOf(string), this overload does not load the list and returns -1 while it is
		/// unloaded.
		/// </summary>
		public int IndexOf(TElBoxUserEmailAlias Alias) {
			if (FList == null) return -1;
			return FList.IndexOf(Alias);
		}

		/// <summary>
		/// Matches on alias ID and loads the list first if needed. Null slots are skipped, which
		/// Refresh relies on while it moves reused objects out of FList.
		/// </summary>
		public int IndexOf(string ID)
		{
			if (FList == null) Refresh();
			TElBoxUserEmailAlias item;
			int last = FList.Count - 1;
			int i = 0;
			if (i <= last)
			do {
				item = FList[i] as TElBoxUserEmailAlias;
				if ((item != null) && (SBStrUtils.__Global.StringEquals(item.ID, ID)))
					return i;
				i++;
			} while (!(i == last + 1));
			return -1;
		}

		/// <summary>
		/// Rebuilds the list from the server's "entries" array. Entries that are not objects, whose
		/// type is not "email_alias" or whose id is empty are skipped. An alias whose ID is already
		/// cached is moved into the new list and updated in place; others are created fresh. For
		/// example, with cached [A, B] and a reply of [B, C], B is reused, C is created, and the
		/// final Clear frees only A.
		/// </summary>
		public void Refresh()
		{
			TElJsonObject result = GetStorage().UserEmailAliasList(FOwner.ID, SBStrUtils.__Global.EmptyString);
			try {
			TElJsonObject data;
			TElJsonArray entries = result.GetArrayIfExists("entries");
			if (entries == null)
				throw new EElBoxDataStorageError(129069, "Invalid server response received");

			// A loaded list with an empty reply is just cleared. For an unloaded list the loop
			// runs zero times and an empty list is installed, so later reads do not fetch again.
			if ((FList != null) && (entries.Length == 0)) {
				Clear();
				return;
			}

			ArrayList newList = new ArrayList();
			newList.Capacity = entries.Length;
			String s;
			int idx;
			TElBoxUserEmailAlias item;
			object obj;
			int last = entries.Length - 1;
			int i = 0;
			if (i <= last)
			do {
				data = entries.GetObjectIfExists(i);
				if (data == null) { i++; continue; }

				s = data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(s, "email_alias")) { i++; continue; }

				s = data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(s)) { i++; continue; }

				// IndexOf is only called once FList exists, so it cannot recurse into Refresh.
				if (FList == null)
					idx = -1;
				else
					idx = IndexOf(s);

				if (idx < 0) {
					item = new TElBoxUserEmailAlias(FOwner);
					try {
						item.Load(data, false);
					} catch (Exception E) {
						// The global handler decides: when it returns true the exception
						// propagates, otherwise the entry is freed and left out of the new list.
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						// Drop the item
						obj = item;
						SBUtils.__Global.FreeAndNil(ref obj);
						i++; continue;
					}
				} else {
					// If the reply repeats an ID, this slot is already null by the second
					// occurrence, so IndexOf misses it and a second object is created.
					item = FList[idx] as TElBoxUserEmailAlias;
					FList[idx] = null; // Avoid releasing the object on FList.Clear
					try {
						item.Load(data, true);
					} catch (Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						// Drop the item
						obj = item;
						SBUtils.__Global.FreeAndNil(ref obj);
						i++; continue;
					}
				}
				newList.Add(item);
				i++;
			} while (!(i == last + 1));

			// Whatever is still in FList was not in the reply, so Clear frees it before the old
			// list object is freed and replaced.
			Clear();
			obj = FList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FList = newList;

			} finally {
				object resultObj = result;
				SBUtils.__Global.FreeAndNil(ref resultObj);
			}
		}

		public int Count {get { return GetCount(); }}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElBoxUserEmailAlias this[int Index] {get { return GetItem(Index); }}
	}

	/// <summary>
	/// One membership of the owning user in a group, filled from a "group_membership" JSON object;
	/// setting Role or calling Discontinue changes it on the server.
	/// </summary>
	public class TElBoxGroupMembership : TSBDisposableBase {
		protected internal String FGroupID;
		protected internal String FGroupName;
		protected internal String FID;
		protected internal DateTime FJoinedAt;
		protected internal TElBoxUser FOwner;
		protected internal TSBBoxGroupRole FRole;

		protected internal void Clear() {
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FGroupID);
			SBUtils.__Global.ReleaseString(ref FGroupName);
			FJoinedAt = SBUtils.__Global.EmptyDateTime();
			FRole = TSBBoxGroupRole.bgrUnknown;
		}

		protected internal TElBoxDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElBoxDataStorageError(129043, "Box data storage not found");
			return FOwner.GetStorage();
		}

		/// <summary>
		/// With Update false every field is reset first. With Update true, role and created_at
		/// change only when present and non-empty, and the group ID and name fall back to their
		/// current values. A null Data returns after the optional reset, and a wrong "type" throws
		/// error 129067.
		/// </summary>
		protected internal void Load(TElJsonObject Data, bool Update) {
			if (!Update) Clear();

			if (Data == null) return;

			String s = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringEquals(s, "group_membership"))
				throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", s, "group_membership");
			SBUtils.__Global.ReleaseString(ref s);

			FID = Data.GetStringValue("id");
			s = Data.GetStringValue("role", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(s)) {
				// A role string that is not recognised maps to bgrUnknown.
				FRole = __Global.StrToGroupRoleDef(s, TSBBoxGroupRole.bgrUnknown);
				SBUtils.__Global.ReleaseString(ref s);
			}

			s = Data.GetStringValue("created_at", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(s)) {
				FJoinedAt = __Global.ParseBoxDateTime(s);
				SBUtils.__Global.ReleaseString(ref s);
			}			

			// The nested group is optional: when it is missing or its type is not "group", Load
			// returns and the group ID and name keep their values.
			TElJsonObject groupData = Data.GetObjectIfExists("group");
			if (groupData == null) return;
			s = groupData.GetStringValue("type", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringEquals(s, "group")) return;
			SBUtils.__Global.ReleaseString(ref s);
			FGroupID = groupData.GetStringValue("id", FGroupID);
			FGroupName = groupData.GetStringValue("name", FGroupName);
		}

		/// <summary>
		/// Pushes the same server reply into the matching member object in the storage's group
		/// list, found first by FGroupID and then by this membership's ID, so both views agree. If
		/// either lookup misses, nothing happens.
		/// </summary>
		protected internal void NotifyMember(TElJsonObject Data) {
			TElBoxDataStorage storage = GetStorage();
			int idx = storage.Groups.IndexOf(FGroupID);
			if (idx < 0) return;
			TElBoxGroup group = storage.Groups[idx];
			idx = group.Members.IndexOf(FID);
			if (idx < 0) return;
			group.Members[idx].Load(Data, true);
		}

		/// <summary>
		/// Sends {"role": ...} to the server and applies the reply both here and, through
		/// NotifyMember, in the group's member list. If the server call throws, the local role
		/// stays unchanged. Both JSON objects are freed in either case.
		/// </summary>
		protected internal void SetRole(TSBBoxGroupRole Value) {
			TElJsonObject data = new TElJsonObject();
			try {
				data.SetStringValue("role", __Global.GroupRoleToStr(Value));
				TElJsonObject response = GetStorage().MembershipUpdate(FID, data);
				try {
					Load(response, true);
					NotifyMember(response);
				} finally {
					object responseObj = response;
					SBUtils.__Global.FreeAndNil(ref responseObj);
				}
			} finally {
				object dataObj = data;
				SBUtils.__Global.FreeAndNil(ref dataObj);
			}
		}

		public TElBoxGroupMembership(TElBoxUser AOwner) : base() {
			FOwner = AOwner;
			FGroupID = SBStrUtils.__Global.EmptyString;
			FGroupName = SBStrUtils.__Global.EmptyString;
			FJoinedAt = SBUtils.__Global.EmptyDateTime();
			FRole = TSBBoxGroupRole.bgrUnknown;
		}

		public override void Destroy() {
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FGroupID);
			SBUtils.__Global.ReleaseString(ref FGroupName);
			base.Destroy();
		}

		/// <summary>
		/// Deletes on the server first, so a failing call leaves the local list untouched. Remove
		/// only unlinks this object from the owner's list; it is not freed here.
		/// </summary>
		public void Discontinue() {
			GetStorage().MembershipDelete(FID);
			FOwner.FMemberships.Remove(this);
		}

		public String GroupID {get { return FGroupID; }}
		public String GroupName {get { return FGroupName; }}
		public String ID {get { return FID; }}
		public DateTime JoinedAt {get { return FJoinedAt; }}
		public TSBBoxGroupRole Role {get { return FRole; } set { SetRole(value); }}
	}

	/// <summary>
	/// Lazily loaded list of the owning user's group memberships, built and refreshed the same way
	/// as the email alias list.
	/// </summary>
	public class TElBoxGroupMemberships : TSBDisposableBase {
		protected internal ArrayList FList;
		protected internal TElBoxUser FOwner;

		/// <summary>
		/// Creates FList if needed, so it can run before any Refresh. A Load failure frees the new
		/// membership and rethrows.
		/// </summary>
		protected internal TElBoxGroupMembership AddMembership(TElJsonObject Data)
		{
			TElBoxGroupMembership result = new TElBoxGroupMembership(FOwner);
			try {
				result.Load(Data, false);
				if (FList == null)
					FList = new ArrayList();
				FList.Add(result);
				return result;
			} catch (Exception) {
				object obj = result;
				SBUtils.__Global.FreeAndNil(ref obj);
				throw;
			}
		}

		protected internal void Clear() {
			if ((FList == null) || (FList.Count == 0)) return;
			TElBoxGroupMembership el;
			int last = FList.Count - 1;
			int i = 0;
			if (i <= last)
			do {
				el = FList[i] as TElBoxGroupMembership;
				if (el != null) {
					FList[i] = null;
					object obj = el;
					SBUtils.__Global.FreeAndNil(ref obj);
				}
				i++;
			} while (!(i == last + 1));
			FList.Clear();
		}

		protected internal int GetCount() {
			if (FList == null) Refresh();
			return FList.Count;
		}

		protected internal TElBoxGroupMembership GetItem(int Index)
		{
			if (FList == null) Refresh();
			return FList[Index] as TElBoxGroupMembership;
		}

		protected internal TElBoxDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElBoxDataStorageError(129043, "Box data storage not found");
			return FOwner.GetStorage();
		}

		/// <summary>
		/// Does not load the list; returns -1 while it is unloaded, empty or has no match.
		/// </summary>
		protected internal int IndexOf(String ID)
		{
			if (FList == null || FList.Count == 0) return -1;
			TElBoxGroupMembership item;
			int last = FList.Count - 1;
			int i = 0;
			if (i <= last)
			do {
				item = FList[i] as TElBoxGroupMembership;
				if ((item != null) && (SBStrUtils.__Global.StringEquals(item.ID, ID)))
					return i;
				i++;
			} while (!(i == last + 1));
			return -1;
		}

		/// <summary>
		/// Only unlinks the membership; it is not freed.
		/// </summary>
		protected internal void Remove(TElBoxGroupMembership Membership)
		{
			if (FList != null)
				FList.Remove(Membership);
		}

		public TElBoxGroupMemberships(TElBoxUser AOwner) : base() {
			FOwner = AOwner;
			FList = null;
		}

		public override void Destroy() {
			Clear();
			object list = FList;
			SBUtils.__Global.FreeAndNil(ref list);
			FList = null;
			FOwner = null;
			base.Destroy();
		}

		/// <summary>
		/// Posts a request of the form {"user": {"id": owner}, "group": {"id": group}} and loads
		/// the reply twice: once as this user's membership and once into the group's member list
		/// through AddMember. Request and reply are freed in finally blocks.
		/// </summary>
		public TElBoxGroupMembership Join(TElBoxGroup Group) {
			TElJsonObject requestData = new TElJsonObject();
			try {
				TElJsonObject userData = new TElJsonObject();
				requestData.set_Value("user", userData);
				userData.SetStringValue("id", FOwner.ID);
				TElJsonObject groupData = new TElJsonObject();
				requestData.set_Value("group", groupData);
				groupData.SetStringValue("id", Group.ID);

				TElJsonObject responseData = GetStorage().MembershipCreate(requestData, SBStrUtils.__Global.EmptyString);
				try {
					TElBoxGroupMembership result = AddMembership(responseData);
					Group.Members.AddMember(responseData);
					return result;
				} finally {
					object responseObj = responseData;
					SBUtils.__Global.FreeAndNil(ref responseObj);
				}
			} finally {
				object requestObj = requestData;
				SBUtils.__Global.FreeAndNil(ref requestObj);
			}
		}

		/// <summary>
		/// Same rebuild as the alias list, using the user's memberships and entries of type
		/// "group_membership". Cached memberships are matched by ID and updated in place; old ones
		/// the reply no longer lists are freed by Clear.
		/// </summary>
		public void Refresh()
		{
			TElJsonObject responseData = GetStorage().MembershipListByUser(FOwner.ID, SBStrUtils.__Global.EmptyString);
			try {
			TElJsonObject data;
			TElJsonArray entries = responseData.GetArrayIfExists("entries");
			if (entries == null)
				throw new EElBoxDataStorageError(129069, "Invalid server response received");

			if ((FList != null) && (entries.Length == 0)) {
				Clear();
				return;
			}

			ArrayList newList = new ArrayList();
			newList.Capacity = entries.Length;
			String s;
			int idx;
			TElBoxGroupMembership item;
			object obj;
			int last = entries.Length - 1;
			int i = 0;
			if (i <= last)
			do {
				data = entries.GetObjectIfExists(i);
				if (data == null) { i++; continue; }

				s = data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(s, "group_membership")) { i++; continue; }

				s = data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(s)) { i++; continue; }

				if (FList == null)
					idx = -1;
				else
					idx = IndexOf(s);

				if (idx < 0) {
					item = new TElBoxGroupMembership(FOwner);
					try {
						item.Load(data, false);
					} catch (Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						// Drop the item
						obj = item;
						SBUtils.__Global.FreeAndNil(ref obj);
						i++; continue;
					}
				} else {
					// Nulling the slot hands the object over to newList, so the Clear below frees
					// only memberships the reply no longer lists.
					item = FList[idx] as TElBoxGroupMembership;
					FList[idx] = null; // Avoid releasing the object on FList.Clear
					try {
						item.Load(data, true);
					} catch (Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						// Drop the item
						obj = item;
						SBUtils.__Global.FreeAndNil(ref obj);
						i++; continue;
					}
				}
				newList.Add(item);
				i++;
			} while (!(i == last + 1));

			Clear();
			obj = FList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FList = newList;

			} finally {
				object responseObj = responseData;
				SBUtils.__Global.FreeAndNil(ref responseObj);
			}
		}

		public int Count {get { return GetCount(); }}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElBoxGroupMembership this[int Index] {get { return GetItem(Index); }}
	}

	/// <summary>
	/// Holds a user's ID, login and name loaded from a "user" JSON object; the three strings start
	/// as empty and reset to empty.
	/// </summary>
	public class TElBoxUserInfo : TSBDisposableBase {
		protected internal String FID;
		protected internal String FLogin;
		protected internal String FName;

		/// <summary>
		/// Resets every field to the empty string.
		/// </summary>
		protected internal virtual void Clear() {
			SBUtils.__Global.ReleaseString(ref FID);
			FID = SBStrUtils.__Global.EmptyString;
			SBUtils.__Global.ReleaseString(ref FLogin);
			FLogin = SBStrUtils.__Global.EmptyString;
			SBUtils.__Global.ReleaseString(ref FName);
			FName = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Update false clears first. ID and login are always read, while a reply without "name"
		/// keeps the previous name. A type other than "user" throws 129067.
		/// </summary>
		protected internal virtual void Load(TElJsonObject Data, bool Update) {
			if (!Update) Clear();

			if (Data == null) return;

			String s = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringEquals(s, "user"))
				throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", s, "user");
			SBUtils.__Global.ReleaseString(ref s);

			FID = Data.GetStringValue("id");
			FLogin = Data.GetStringValue("login");
			FName = Data.GetStringValue("name", FName);
		}

		public TElBoxUserInfo() : base() {
			FID = SBStrUtils.__Global.EmptyString;
			FLogin = SBStrUtils.__Global.EmptyString;
			FName = SBStrUtils.__Global.EmptyString;
		}

		public override void Destroy() {
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FLogin);
			SBUtils.__Global.ReleaseString(ref FName);
			base.Destroy();
		}

		/// <summary>
		/// Clears before copying, so a null Source leaves an empty object.
		/// </summary>
		public virtual void Assign(TElBoxUserInfo Source) {
			Clear();
			if (Source == null) return;

			FID = Source.FID;
			FLogin = Source.FLogin;
			FName = Source.FName;
		}

		/// <summary>
		/// Builds a TElBoxUserInfo and fills it through Assign; later changes to this object do not
		/// reach the copy.
		/// </summary>
		public virtual TElBoxUserInfo Clone() {
			TElBoxUserInfo result = new TElBoxUserInfo();
			result.Assign(this);
			return result;
		}

		public String ID {get { return FID; }}
		public String Login {get { return FLogin; }}
		public String Name {get { return FName; }}
	}

	/// <summary>
	/// Lazily loaded list of the users in the storage; unlike the other lists it holds the storage
	/// directly instead of an owner.
	/// </summary>
	public class TElBoxUsers : TSBDisposableBase {
		protected internal ArrayList FList;
		protected internal TElBoxDataStorage FStorage;

		/// <summary>
		/// Looks first in the cached list without loading it. On a miss it fetches the single user
		/// with UserGet, and that user is not added to FList. If fetching or loading fails and the
		/// handler does not rethrow, the partly built user is freed and null is returned.
		/// </summary>
		protected internal TElBoxUser Find(String ID) {
			TElJsonObject response = null;
			int idx;
			TElBoxUser result = null;
			object obj;

			idx = IndexOf(ID);
			if (idx >= 0) {
				result = FList[idx] as TElBoxUser;
				return result;
			}

			try {
				response = GetStorage().UserGet(ID, SBStrUtils.__Global.EmptyString, null);
				result = new TElBoxUser(FStorage);
				result.Load(response, false);
			} catch (Exception E) {
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				obj = result;
				SBUtils.__Global.FreeAndNil(ref obj);
				result = null;
			}
			obj = response;
			SBUtils.__Global.FreeAndNil(ref obj);
			return result;
		}

		protected internal int GetCount() {
			if (FList == null) Refresh();
			return FList.Count;
		}

		protected internal TElBoxUser GetItem(int Index) {
			if (FList == null) Refresh();
			return FList[Index] as TElBoxUser;
		}

		protected internal TElBoxDataStorage GetStorage() {
			if (FStorage == null)
				throw new EElBoxDataStorageError(129043, "Box data storage not found");
			return FStorage;
		}

		/// <summary>
		/// Only unlinks the user; it is not freed.
		/// </summary>
		protected internal void Remove(TElBoxUser User)
		{
			if (FList != null)
				FList.Remove(User);
		}

		public TElBoxUsers(TElBoxDataStorage AStorage) : base() {
			FStorage = AStorage;
			FList = null;
		}

		public override void Destroy() {
			Clear();
			object list = FList;
			SBUtils.__Global.FreeAndNil(ref list);
			FList = null;
			FStorage = null;
			base.Destroy();
		}

		/// <summary>
		/// Creates the user on the server from login and name, loads the reply into a new
		/// TElBoxUser and appends it, creating FList if needed. A failed load frees the user and
		/// rethrows; the request object is freed in the finally block.
		/// </summary>
		public TElBoxUser Add(String Login, String Name) {
			TElJsonObject data = new TElJsonObject();
			try {
				data.SetStringValue("login", Login);
				data.SetStringValue("name", Name);

				TElJsonObject response = GetStorage().UserCreate(data, SBStrUtils.__Global.EmptyString);
				TElBoxUser result = new TElBoxUser(FStorage);
				try {
					result.Load(response, false);

					if (FList == null)
						FList = new ArrayList();
					FList.Add(result);
					return result;
				} catch (Exception) {
					object obj = result;
					SBUtils.__Global.FreeAndNil(ref obj);
					throw;
				}
			} finally {
				object dataObj = data;
				SBUtils.__Global.FreeAndNil(ref dataObj);
			}
		}

		/// <summary>
		/// Frees every user and empties FList but keeps the list object, so the collection stays
		/// loaded.
		/// </summary>
		public void Clear() {
			if ((FList == null) || (FList.Count == 0)) return;
			TElBoxUser el;
			int last = FList.Count - 1;
			int i = 0;
			if (i <= last)
			do {
				el = FList[i] as TElBoxUser;
				if (el != null) {
					FList[i] = null;
					object obj = el;
					SBUtils.__Global.FreeAndNil(ref obj);
				}
				i++;
			} while (!(i == last + 1));
			FList.Clear();
		}

		public int IndexOf(TElBoxUser User) {
			if (FList == null) return -1;
			return FList.IndexOf(User);
		}

		/// <summary>
		/// Does not load the list; returns -1 when it is unloaded, empty or has no match. Null
		/// slots are skipped, which keeps lookups working while Refresh moves users out.
		/// </summary>
		public int IndexOf(String ID)
		{
			if (FList == null || FList.Count == 0) return -1;
			TElBoxUser user;
			int last = FList.Count - 1;
			int i = 0;
			if (i <= last)
			do {
				user = FList[i] as TElBoxUser;
				if ((user != null) && (SBStrUtils.__Global.StringEquals(user.ID, ID)))
					return i;
				i++;
			} while (!(i == last + 1));
			return -1;
		}

		/// <summary>
		/// Rebuilds from the "entries" of UserList, keeping only objects of type "user" with a
		/// non-empty id. Users already cached under the same ID are moved over and updated, so
		/// references to them stay valid; users no longer returned are freed.
		/// </summary>
		public void Refresh() {
			TElJsonObject responseData = GetStorage().UserList(SBStrUtils.__Global.EmptyString);
			try {
			TElJsonObject data;
			TElJsonArray entries = responseData.GetArrayIfExists("entries");
			if (entries == null)
				throw new EElBoxDataStorageError(129069, "Invalid server response received");

			// An empty reply on a loaded list just clears it.
			if ((FList != null) && (entries.Length == 0)) {
				Clear();
				return;
			}

			ArrayList newList = new ArrayList();
			newList.Capacity = entries.Length;
			String s;
			int idx;
			TElBoxUser item;
			object obj;
			int last = entries.Length - 1;
			int i = 0;
			if (i <= last)
			do {
				data = entries.GetObjectIfExists(i);
				if (data == null) { i++; continue; }

				s = data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(s, "user")) { i++; continue; }

				s = data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(s)) { i++; continue; }

				if (FList == null)
					idx = -1;
				else
					idx = IndexOf(s);

				if (idx < 0) {
					item = new TElBoxUser(FStorage);
					try {
						item.Load(data, false);
					} catch (Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						// Drop the item
						obj = item;
						SBUtils.__Global.FreeAndNil(ref obj);
						i++; continue;
					}
				} else {
					item = FList[idx] as TElBoxUser;
					FList[idx] = null; // Avoid releasing the object on FList.Clear
					try {
						item.Load(data, true);
					} catch (Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						// Drop the item
						obj = item;
						SBUtils.__Global.FreeAndNil(ref obj);
						i++; continue;
					}
				}
				newList.Add(item);
				i++;
			} while (!(i == last + 1));

			// The remaining FList entries are users absent from the reply; Clear frees them before
			// newList takes over.
			Clear();
			obj = FList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FList = newList;

			} finally {
				object responseObj = responseData;
				SBUtils.__Global.FreeAndNil(ref responseObj);
			}
		}

		public int Count {get { return GetCount(); }}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElBoxUser this[int Index] {get { return GetItem(Index); }}
	}
}
