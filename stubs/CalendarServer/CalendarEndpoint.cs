// Stand-in for the calendar-B service on 127.0.0.1, for part 006 (GCalender): the OAuth2 sign-in
// of the OAuth2Server stand-in (/authorize, /token) and, for a bearer of a token it issued, the
// events of the user's primary calendar (GET /calendar/v3/calendars/primary/events) between
// timeMin and timeMax, ordered by start when orderBy=startTime.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Web;

namespace CalendarServer
{
	public class CalendarEvent
	{
		public string Summary;
		public DateTimeOffset Start;
		public DateTimeOffset End;
	}

	public class CalendarEndpoint : OAuth2Server.TokenEndpoint
	{
		/// <summary>The events of the signed-in user's primary calendar.</summary>
		public readonly List<CalendarEvent> Events = new List<CalendarEvent>();

		public CalendarEndpoint(int Port) : base(Port)
		{
		}

		/// <summary>The service URL that the calendar client is pointed at.</summary>
		public string CalendarURL { get { return BaseURL + "/calendar/v3/"; } }

		protected override void Handle(HttpListenerContext C)
		{
			if (C.Request.Url.AbsolutePath != "/calendar/v3/calendars/primary/events" || C.Request.HttpMethod != "GET")
			{
				base.Handle(C);
				return;
			}
			if (!Authorized(C.Request))
			{
				Reply(C, 401, "application/json", "{\"error\":{\"code\":401,\"message\":\"Invalid Credentials\"}}");
				return;
			}
			NameValueCollection Q = HttpUtility.ParseQueryString(C.Request.Url.Query);
			DateTimeOffset Min = Q["timeMin"] != null ? DateTimeOffset.Parse(Q["timeMin"], CultureInfo.InvariantCulture) : DateTimeOffset.MinValue;
			DateTimeOffset Max = Q["timeMax"] != null ? DateTimeOffset.Parse(Q["timeMax"], CultureInfo.InvariantCulture) : DateTimeOffset.MaxValue;
			List<CalendarEvent> Found;
			lock (Events)
				Found = Events.Where(E => E.End > Min && E.Start < Max).ToList();
			if (Q["orderBy"] == "startTime")
				Found = Found.OrderBy(E => E.Start).ToList();
			Reply(C, 200, "application/json", "{\"items\":[" + string.Join(",", Found.Select(E =>
				"{\"status\":\"confirmed\",\"summary\":\"" + HttpUtility.JavaScriptStringEncode(E.Summary) + "\",\"start\":{\"dateTime\":\"" + Time(E.Start) +
				"\"},\"end\":{\"dateTime\":\"" + Time(E.End) + "\"}}")) + "]}");
		}

		static string Time(DateTimeOffset T)
		{
			return T.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
		}
	}
}
