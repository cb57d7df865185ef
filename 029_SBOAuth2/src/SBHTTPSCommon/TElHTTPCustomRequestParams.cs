using System;
using SBUtils;
using SBStringList;

namespace SBHTTPSCommon
{
	/// <summary>
	/// The request parameters that the HTTP client sends and the HTTP server fills from a request:
	/// the headers the client and server handle themselves, and the others as "Name: value" lines
	/// in CustomHeaders. A range field of -1 means no Content-Range.
	/// </summary>
	public class TElHTTPCustomRequestParams : TSBDisposableBase
	{
		protected internal TElStringList FCookies;
		protected internal TElStringList FCustomHeaders;
		protected internal TElHTTPRanges FAcceptRanges;
		protected internal string FContentType = "";
		protected internal string FIfMatch = "";
		protected internal string FIfNoneMatch = "";
		protected internal string FUsername = "";
		protected internal string FPassword = "";
		protected internal string FAuthorization = "";
		protected internal long FContentLength = -1;
		protected internal long FContentRangeStart = -1;
		protected internal long FContentRangeEnd = -1;
		protected internal long FContentRangeFullSize = -1;
		protected internal DateTime FDate = DateTime.MinValue;

		public TElHTTPCustomRequestParams()
		{
			FCookies = new TElStringList();
			FCustomHeaders = new TElStringList();
			FAcceptRanges = new TElHTTPRanges();
		}

		public override void Destroy()
		{
			FCookies.Clear();
			FCustomHeaders.Clear();
			base.Destroy();
		}

		public virtual void Assign(object Source)
		{
			TElHTTPCustomRequestParams S = Source as TElHTTPCustomRequestParams;
			if (S == null)
				return;
			FCookies.Assign(S.FCookies);
			FCustomHeaders.Assign(S.FCustomHeaders);
			FAcceptRanges.Assign(S.FAcceptRanges);
			FContentType = S.FContentType;
			FIfMatch = S.FIfMatch;
			FIfNoneMatch = S.FIfNoneMatch;
			FUsername = S.FUsername;
			FPassword = S.FPassword;
			FAuthorization = S.FAuthorization;
			FContentLength = S.FContentLength;
			FContentRangeStart = S.FContentRangeStart;
			FContentRangeEnd = S.FContentRangeEnd;
			FContentRangeFullSize = S.FContentRangeFullSize;
			FDate = S.FDate;
		}

		public virtual object Clone()
		{
			TElHTTPCustomRequestParams Result = (TElHTTPCustomRequestParams)Activator.CreateInstance(GetType());
			Result.Assign(this);
			return Result;
		}

		public TElStringList Cookies { get { return FCookies; } }
		public TElStringList CustomHeaders { get { return FCustomHeaders; } }
		/// <summary>
		/// The byte ranges of a Range header.
		/// </summary>
		public TElHTTPRanges AcceptRanges { get { return FAcceptRanges; } }
		public string ContentType { get { return FContentType; } set { FContentType = value; } }
		public string IfMatch { get { return FIfMatch; } set { FIfMatch = value; } }
		public string IfNoneMatch { get { return FIfNoneMatch; } set { FIfNoneMatch = value; } }
		public string Username { get { return FUsername; } set { FUsername = value; } }
		public string Password { get { return FPassword; } set { FPassword = value; } }
		/// <summary>
		/// A ready Authorization value; when set it is sent in place of one built from the credentials.
		/// </summary>
		public string Authorization { get { return FAuthorization; } set { FAuthorization = value; } }
		public long ContentLength { get { return FContentLength; } set { FContentLength = value; } }
		public long ContentRangeStart { get { return FContentRangeStart; } set { FContentRangeStart = value; } }
		public long ContentRangeEnd { get { return FContentRangeEnd; } set { FContentRangeEnd = value; } }
		public long ContentRangeFullSize { get { return FContentRangeFullSize; } set { FContentRangeFullSize = value; } }
		/// <summary>
		/// The Date header (UTC); DateTime.MinValue sends none.
		/// </summary>
		public DateTime Date { get { return FDate; } set { FDate = value; } }
	}
}
