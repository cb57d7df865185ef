using System;

namespace SBOTPServer
{
	/// <summary>
	/// A user of a one-time-password server.
	/// </summary>
	public class TElOTPUser : SBUsers.TElCustomUser
	{
		public TElOTPUser(string UserName) : base(UserName)
		{
		}

		public override SBUsers.TElCustomUser.MetaClass GetMetaClass()
		{
			return TElOTPUser.MetaClass.fInstance;
		}

		public new class MetaClass : SBUsers.TElCustomUser.MetaClass
		{
			internal static readonly new TElOTPUser.MetaClass fInstance = new TElOTPUser.MetaClass();

			public override Type ActualType { get { return typeof(TElOTPUser); } }

			public override object @new(string UserName)
			{
				return new TElOTPUser(UserName);
			}
		}
	}
}
