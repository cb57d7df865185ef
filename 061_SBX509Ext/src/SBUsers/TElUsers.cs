using System;
using System.Collections;
using SBUtils;

namespace SBUsers
{
	/// <summary>
	/// A list of users, each known by its name (compared without regard to case).
	/// </summary>
	public class TElUsers : TSBComponentBase
	{
		protected internal ArrayList FUsers = new ArrayList();

		public TElUsers(TSBComponentBase AOwner) : base(AOwner)
		{
		}

		/// <summary>
		/// The user object a subclass keeps; used when users are read back.
		/// </summary>
		protected internal virtual TElCustomUser DoCreateNewUser()
		{
			return new TElCustomUser("");
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public void AddUser(TElCustomUser User)
		{
			if (FindUser(User.UserName) != null)
				throw new EElUserStorageError(141323, "User already exists");
			FUsers.Add(User);
		}

		public TElCustomUser FindUser(string UserName)
		{
			foreach (TElCustomUser u in FUsers)
				if (string.Compare(u.UserName, UserName, StringComparison.OrdinalIgnoreCase) == 0)
					return u;
			return null;
		}

		public void RemoveUser(string UserName)
		{
			TElCustomUser u = FindUser(UserName);
			if (u != null)
			{
				FUsers.Remove(u);
				u.Free();
			}
		}

		public void Clear()
		{
			foreach (TElCustomUser u in FUsers)
				u.Free();
			FUsers.Clear();
		}

		/// <summary>Holds the list for the calling thread until Unlock.</summary>
		public void Lock()
		{
			System.Threading.Monitor.Enter(FUsers);
		}

		public void Unlock()
		{
			System.Threading.Monitor.Exit(FUsers);
		}

		public TElCustomUser get_Users(int Index)
		{
			return (TElCustomUser)FUsers[Index];
		}

		public int Count { get { return FUsers.Count; } }
	}
}
