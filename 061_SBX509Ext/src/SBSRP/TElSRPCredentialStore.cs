using System;
using System.Collections.Generic;
using SBUtils;

namespace SBSRP
{
	/// <summary>
	/// The SRP credentials (RFC 5054 2.4) a server knows: for each user name the group (N, g),
	/// the salt and the verifier.
	/// </summary>
	public class TElSRPCredentialStore : TSBDisposableBase
	{
		protected internal Dictionary<string, byte[][]> FUsers = new Dictionary<string, byte[][]>();

		public void Add(string UserName, byte[] N, byte[] G, byte[] Salt, byte[] V)
		{
			FUsers[UserName] = new byte[][] { N, G, Salt, V };
		}

		public void Remove(string UserName)
		{
			FUsers.Remove(UserName);
		}

		/// <summary>The credentials of a user; false when the user is unknown.</summary>
		public bool GetUserData(string UserName, ref byte[] N, ref byte[] G, ref byte[] Salt, ref byte[] V)
		{
			byte[][] D;
			if (!FUsers.TryGetValue(UserName ?? "", out D))
				return false;
			N = D[0];
			G = D[1];
			Salt = D[2];
			V = D[3];
			return true;
		}

		public int Count { get { return FUsers.Count; } }
	}
}
