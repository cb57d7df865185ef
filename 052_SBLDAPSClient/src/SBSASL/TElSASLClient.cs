using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SBUtils;

namespace SBSASL
{
	/// <summary>
	/// The client side of a SASL mechanism (RFC 4422): values (UserName, Password, AuthID,
	/// AccessToken) are set by name, then each server challenge gives the next response until
	/// Complete. This base serves PLAIN (RFC 4616); the other mechanisms derive from it.
	/// </summary>
	public class TElSASLClient : TSBDisposableBase
	{
		protected internal readonly Dictionary<string, string> FValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		protected internal bool FComplete;
		protected internal int FStep;

		public virtual string MechanismName { get { return "PLAIN"; } }

		public virtual TSBSASLSecurityLevel SecurityLevel { get { return TSBSASLSecurityLevel.saslAuthOnly; } }

		public bool Complete { get { return FComplete; } }

		public string get_Value(string Name)
		{
			string V;
			return FValues.TryGetValue(Name, out V) ? V : "";
		}

		public void set_Value(string Name, string Value)
		{
			FValues[Name] = Value ?? "";
		}

		/// <summary>
		/// PLAIN: one response, "authzid NUL username NUL password".
		/// </summary>
		public virtual void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			string AuthID = get_Value("AuthID");
			Response = Encoding.UTF8.GetBytes((AuthID == get_Value("UserName") ? "" : AuthID) + "\0" + get_Value("UserName") + "\0" + get_Value("Password"));
			FComplete = true;
		}
	}

	/// <summary>
	/// LOGIN: the user name, then the password, each asked for by the server.
	/// </summary>
	public class TElSASLLoginClient : TElSASLClient
	{
		public override string MechanismName { get { return "LOGIN"; } }

		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			Response = Encoding.UTF8.GetBytes(FStep == 0 ? get_Value("UserName") : get_Value("Password"));
			FStep++;
			FComplete = FStep >= 2;
		}
	}

	/// <summary>
	/// CRAM-MD5 (RFC 2195): "username SP hex(HMAC-MD5(password, challenge))".
	/// </summary>
	public class TElSASLCRAMMD5Client : TElSASLClient
	{
		public override string MechanismName { get { return "CRAM-MD5"; } }

		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			if (Challenge == null || Challenge.Length == 0)
			{
				// The first step has no challenge yet: the mechanism starts with an empty response.
				Response = new byte[0];
				return;
			}
			byte[] Mac;
			using (HMACMD5 H = new HMACMD5(Encoding.UTF8.GetBytes(get_Value("Password"))))
				Mac = H.ComputeHash(Challenge);
			StringBuilder S = new StringBuilder(get_Value("UserName")).Append(' ');
			foreach (byte B in Mac)
				S.Append(B.ToString("x2"));
			Response = Encoding.UTF8.GetBytes(S.ToString());
			FComplete = true;
		}
	}

	/// <summary>
	/// XOAUTH2: the user name and the bearer token (AccessToken) in one response.
	/// </summary>
	public class TElSASLXOAuth2Client : TElSASLClient
	{
		public override string MechanismName { get { return "XOAUTH2"; } }

		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			Response = Encoding.UTF8.GetBytes("user=" + get_Value("UserName") + "\u0001auth=Bearer " + get_Value("AccessToken") + "\u0001\u0001");
			FComplete = true;
		}
	}
}
