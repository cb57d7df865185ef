using System;
using SBUtils;

namespace SBFTPSServer {
	/// <summary>
	/// A user of the simple FTPS server: name and password, the folder the session starts in
	/// (empty: the server's root) and speed limits in bytes per second (0: the server's own).
	/// </summary>
	public class TElFTPSUser : SBUsers.TElCustomUser
	{
		protected internal string FBasePath = "";
		protected internal int FOutgoingSpeedLimit;
		protected internal int FIncomingSpeedLimit;

		public TElFTPSUser(string UserName) : base(UserName)
		{
		}

		public bool IsValidPassword(string Password)
		{
			return FPassword == (Password ?? "");
		}

		public string BasePath { get { return FBasePath; } set { FBasePath = value ?? ""; } }
		public int OutgoingSpeedLimit { get { return FOutgoingSpeedLimit; } set { FOutgoingSpeedLimit = value; } }
		public int IncomingSpeedLimit { get { return FIncomingSpeedLimit; } set { FIncomingSpeedLimit = value; } }

		public override SBUsers.TElCustomUser.MetaClass GetMetaClass()
		{
			return TElFTPSUser.MetaClass.fInstance;
		}

		public new class MetaClass : SBUsers.TElCustomUser.MetaClass
		{
			internal new static readonly TElFTPSUser.MetaClass fInstance = new TElFTPSUser.MetaClass();

			public static TElFTPSUser.MetaClass Instance { get { return fInstance; } }

			public override Type ActualType { get { return typeof(TElFTPSUser); } }

			public override object @new(string UserName)
			{
				return new TElFTPSUser(UserName);
			}

			public virtual void AddUser(SBUsers.TElUsers Users, string UserName, string Password)
			{
				AddUser(Users, UserName, Password, "", 0, 0);
			}

			public virtual void AddUser(SBUsers.TElUsers Users, string UserName, string Password, string BasePath)
			{
				AddUser(Users, UserName, Password, BasePath, 0, 0);
			}

			public virtual void AddUser(SBUsers.TElUsers Users, string UserName, string Password, string BasePath, int OutgoingSpeedLimit, int IncomingSpeedLimit)
			{
				TElFTPSUser NewUser = new TElFTPSUser(UserName);
				NewUser.SetPassword(Password);
				NewUser.BasePath = BasePath;
				NewUser.OutgoingSpeedLimit = OutgoingSpeedLimit;
				NewUser.IncomingSpeedLimit = IncomingSpeedLimit;
				Users.AddUser(NewUser);
			}
		}
	}
}
