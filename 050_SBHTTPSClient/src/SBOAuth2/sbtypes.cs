/*
 * Defines the OAuth2 exception types and a holder for an outgoing OAuth2 request. EElOAuth2Error
 * passes its message, code and flags straight to the shared base error. EElOAuth2ServerError
 * exposes the server's error, description, state and URI through read-only properties over fields
 * it holds. TElOAuth2Request keeps a body, a header list, a method number and a URL, which outside
 * code reads but only Clear resets.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBOAuth2
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElOAuth2Error : SBUtils.ESecureBlackboxError
	{
		public EElOAuth2Error(string Message) : base(Message)
		{
		}

		public EElOAuth2Error(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}

		public EElOAuth2Error(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElOAuth2ServerError : SBUtils.ESecureBlackboxError
	{
		/// <summary>
		/// These fields are protected internal, so code in the same assembly fills them while
		/// callers only read them through the properties.
		/// </summary>
		protected internal string FDescription;
		protected internal string FError;
		protected internal string FState;
		protected internal string FURI;

		public string Description
		{
			get { return FDescription; }
		}

		public string Error
		{
			get { return FError; }
		}

		public string State
		{
			get { return FState; }
		}

		public string URI
		{
			get { return FURI; }
		}

		private static readonly string[] ErrorCodeNames = { "Access Denied", "Invalid Client", "Invalid Grant", "Invalid Request", "Invalid Scope", "Server Failure", "Temporarily Unavailable", "Unauthorized Client", "Unsupported Grant Type", "Unsupported Response Type" };
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElOAuth2Request : SBUtils.TSBDisposableBase
	{
		protected internal byte[] FBody;
		protected internal SBStringList.TElStringList FHeader;
		protected internal int FMethod;
		protected internal string FURL;

		public TElOAuth2Request()
		{
			TElOAuth2Request i = this;

			// The header list must exist before Clear runs, because Clear calls FHeader.Clear().
			FHeader = new SBStringList.TElStringList();

			i.Clear();
		}

		/// <summary>
		/// Resets to the empty state a new request starts in: a zero-length body, no headers,
		/// method 0 and an empty URL.
		/// </summary>
		public void Clear()
		{

			SBUtils.__Global.SetLength(ref FBody, 0);
			FHeader.Clear();
			FMethod = 0;
			FURL = SBStrUtils.__Global.EmptyString;
		}

		public byte[] Body { get { return FBody; } }
		public SBStringList.TElStringList Header { get { return FHeader; } }
		public int Method { get { return FMethod; } }
		public string URL { get { return FURL; } }
	}
}
