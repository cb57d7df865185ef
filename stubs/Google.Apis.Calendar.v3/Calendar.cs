// Stand-in for the calendar v3 client (Google.Apis.Calendar.v3): the events list of a calendar and
// its data types, sent through the served Google.Apis request base. The service URL is the
// initializer's BaseUri, else the GOOGLE_CALENDAR_BASE_URI environment setting, else the public
// service.
using System;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
	public class CalendarService : BaseClientService
	{
		public static class Scope
		{
			public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
		}

		private readonly string _baseUri;

		public CalendarService(Initializer initializer) : base(initializer)
		{
			_baseUri = initializer.BaseUri ?? Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI") ?? "https://www.googleapis.com/calendar/v3/";
			Events = new EventsResource(this);
		}

		public EventsResource Events { get; }

		public override string Name => "calendar";
		public override string BaseUri => _baseUri;
		public override string BasePath => "calendar/v3/";
		public override IList<string> Features => new string[0];
	}

	public class EventsResource
	{
		private readonly IClientService _service;

		public EventsResource(IClientService service)
		{
			_service = service;
		}

		public ListRequest List(string calendarId) => new ListRequest(_service, calendarId);

		public class ListRequest : ClientServiceRequest<Data.Events>
		{
			public enum OrderByEnum
			{
				[StringValue("startTime")]
				StartTime,
				[StringValue("updated")]
				Updated
			}

			public ListRequest(IClientService service, string calendarId) : base(service)
			{
				CalendarId = calendarId;
				InitParameters();
			}

			[RequestParameter("calendarId", RequestParameterType.Path)]
			public string CalendarId { get; private set; }

			[RequestParameter("timeMin", RequestParameterType.Query)]
			public string TimeMinRaw { get; private set; }

			[RequestParameter("timeMax", RequestParameterType.Query)]
			public string TimeMaxRaw { get; private set; }

			public DateTimeOffset? TimeMinDateTimeOffset
			{
				get => TimeMinRaw == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(TimeMinRaw);
				set => TimeMinRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz");
			}

			public DateTimeOffset? TimeMaxDateTimeOffset
			{
				get => TimeMaxRaw == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(TimeMaxRaw);
				set => TimeMaxRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz");
			}

			[RequestParameter("showDeleted", RequestParameterType.Query)]
			public bool? ShowDeleted { get; set; }

			[RequestParameter("singleEvents", RequestParameterType.Query)]
			public bool? SingleEvents { get; set; }

			[RequestParameter("orderBy", RequestParameterType.Query)]
			public OrderByEnum? OrderBy { get; set; }

			public override string MethodName => "list";
			public override string HttpMethod => "GET";
			public override string RestPath => "calendars/{calendarId}/events";

			protected override void InitParameters()
			{
				base.InitParameters();
				foreach (var name in new[] { "calendarId", "timeMin", "timeMax", "showDeleted", "singleEvents", "orderBy" })
				{
					RequestParameters.Add(name, new Parameter
					{
						Name = name,
						IsRequired = name == "calendarId",
						ParameterType = name == "calendarId" ? "path" : "query"
					});
				}
			}
		}
	}
}

namespace Google.Apis.Calendar.v3.Data
{
	public class Events : Google.Apis.Requests.IDirectResponseSchema
	{
		[JsonProperty("items")]
		public IList<Event> Items { get; set; }

		public string ETag { get; set; }
	}

	public class Event : Google.Apis.Requests.IDirectResponseSchema
	{
		[JsonProperty("status")]
		public string Status { get; set; }
		[JsonProperty("summary")]
		public string Summary { get; set; }
		[JsonProperty("iCalUID")]
		public string ICalUID { get; set; }
		[JsonProperty("start")]
		public EventDateTime Start { get; set; }
		[JsonProperty("end")]
		public EventDateTime End { get; set; }

		public string ETag { get; set; }
	}

	public class EventDateTime : Google.Apis.Requests.IDirectResponseSchema
	{
		[JsonProperty("dateTime")]
		public string DateTimeRaw { get; set; }

		[JsonIgnore]
		public DateTimeOffset? DateTimeDateTimeOffset
		{
			get => DateTimeRaw == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(DateTimeRaw);
			set => DateTimeRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
		}

		public string ETag { get; set; }
	}
}
