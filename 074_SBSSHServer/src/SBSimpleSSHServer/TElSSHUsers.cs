using System;
using System.Collections;
using SBUtils;
using SBSSHKeyStorage;

namespace SBSimpleSSHServer
{
	/// <summary>
	/// A user account of the simple servers: the name, the password, the public keys it may log
	/// in with and the folder its files are served from.
	/// </summary>
	public class TElSSHUser
	{
		public string Name { get; set; } = "";
		public string Password { get; set; } = "";
		public TElSSHCustomKeyStorage Keys { get; set; }
		public string BasePath { get; set; } = "";
	}

	/// <summary>
	/// The accounts of a simple server, looked up by name; Lock and Unlock keep a lookup apart
	/// from changes made on another thread.
	/// </summary>
	public class TElSSHUsers : TSBControlBase
	{
		protected internal ArrayList FUsers = new ArrayList();
		protected internal SBSharedResource.TElSharedResource FLock = new SBSharedResource.TElSharedResource();

		public TElSSHUsers(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}

		public void Lock() => FLock.WaitToWrite();

		public void Unlock() => FLock.Done();

		public int Add(TElSSHUser User)
		{
			Lock();
			try
			{
				return FUsers.Add(User);
			}
			finally
			{
				Unlock();
			}
		}

		public void Remove(int Index)
		{
			Lock();
			try
			{
				FUsers.RemoveAt(Index);
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// The account of the given name, or null.
		/// </summary>
		public TElSSHUser FindSSHUser(string Name)
		{
			foreach (TElSSHUser U in FUsers)
				if (U.Name == Name)
					return U;
			return null;
		}

		public int Count => FUsers.Count;

		[System.Runtime.CompilerServices.SpecialName]
		public TElSSHUser get_Users(int Index) => (TElSSHUser)FUsers[Index];
	}
}
