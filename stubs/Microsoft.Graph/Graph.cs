// Stand-in for the v4 Graph client (Microsoft.Graph): the signed-in user and the calendar view,
// fetched as JSON from the client's base URL with the bearer token the authentication provider
// sets on each request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
	public interface IAuthenticationProvider
	{
		Task AuthenticateRequestAsync(HttpRequestMessage request);
	}

	public class DelegateAuthenticationProvider : IAuthenticationProvider
	{
		private readonly Func<HttpRequestMessage, Task> _authenticate;

		public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
		{
			_authenticate = authenticate;
		}

		public Task AuthenticateRequestAsync(HttpRequestMessage request) => _authenticate(request);
	}

	public class ServiceException : Exception
	{
		public ServiceException(string message) : base(message)
		{
		}
	}

	public abstract class Option
	{
		protected Option(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public string Value { get; }
	}

	public class QueryOption : Option
	{
		public QueryOption(string name, string value) : base(name, value)
		{
		}
	}

	public class HeaderOption : Option
	{
		public HeaderOption(string name, string value) : base(name, value)
		{
		}
	}

	public class HttpProvider
	{
		public TimeSpan OverallTimeout { get; set; } = TimeSpan.FromSeconds(100);
	}

	public class GraphServiceClient
	{
		internal readonly string BaseUrl;
		internal readonly IAuthenticationProvider AuthenticationProvider;

		public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
		{
			BaseUrl = baseUrl.TrimEnd('/');
			AuthenticationProvider = authenticationProvider;
		}

		public HttpProvider HttpProvider { get; } = new HttpProvider();

		public UserRequestBuilder Me => new UserRequestBuilder(this);

		/// <summary>
		/// Sends a GET with the options; a status other than success throws ServiceException.
		/// </summary>
		internal async Task<JObject> GetAsync(string path, IEnumerable<Option> options)
		{
			options = options ?? new Option[0];
			var query = string.Join("&", options.OfType<QueryOption>().Select(o => Uri.EscapeDataString(o.Name) + "=" + Uri.EscapeDataString(o.Value)));
			var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + path + (query.Length > 0 ? "?" + query : ""));
			foreach (var header in options.OfType<HeaderOption>())
				request.Headers.TryAddWithoutValidation(header.Name, header.Value);
			await AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
			using (var http = new HttpClient { Timeout = HttpProvider.OverallTimeout })
			using (var response = await http.SendAsync(request).ConfigureAwait(false))
			{
				var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
					throw new ServiceException($"Code: {(int)response.StatusCode} Message: {body}");
				return JObject.Parse(body);
			}
		}
	}

	public class UserRequestBuilder
	{
		private readonly GraphServiceClient _client;

		internal UserRequestBuilder(GraphServiceClient client)
		{
			_client = client;
		}

		public UserRequest Request() => new UserRequest(_client);

		public CalendarViewRequestBuilder CalendarView => new CalendarViewRequestBuilder(_client);
	}

	public class UserRequest
	{
		private readonly GraphServiceClient _client;

		internal UserRequest(GraphServiceClient client)
		{
			_client = client;
		}

		public async Task<User> GetAsync() => (await _client.GetAsync("/me", null).ConfigureAwait(false)).ToObject<User>();
	}

	public class CalendarViewRequestBuilder
	{
		private readonly GraphServiceClient _client;

		internal CalendarViewRequestBuilder(GraphServiceClient client)
		{
			_client = client;
		}

		public CalendarViewRequest Request(IEnumerable<Option> options) => new CalendarViewRequest(_client, options.ToList());
	}

	public class CalendarViewRequest
	{
		private readonly GraphServiceClient _client;
		private readonly List<Option> _options;

		internal CalendarViewRequest(GraphServiceClient client, List<Option> options)
		{
			_client = client;
			_options = options;
		}

		public CalendarViewRequest OrderBy(string value)
		{
			_options.Add(new QueryOption("$orderby", value));
			return this;
		}

		public async Task<IUserCalendarViewCollectionPage> GetAsync()
		{
			var page = await _client.GetAsync("/me/calendarView", _options).ConfigureAwait(false);
			return new UserCalendarViewCollectionPage(page["value"]?.ToObject<List<Event>>() ?? new List<Event>());
		}
	}

	public interface IUserCalendarViewCollectionPage : IList<Event>
	{
	}

	internal class UserCalendarViewCollectionPage : List<Event>, IUserCalendarViewCollectionPage
	{
		public UserCalendarViewCollectionPage(IEnumerable<Event> events) : base(events)
		{
		}
	}

	public class User
	{
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("displayName")]
		public string DisplayName { get; set; }
	}

	public class Event
	{
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("iCalUId")]
		public string ICalUId { get; set; }
		[JsonProperty("subject")]
		public string Subject { get; set; }
		[JsonProperty("isCancelled")]
		public bool? IsCancelled { get; set; }
		[JsonProperty("start")]
		public DateTimeTimeZone Start { get; set; }
		[JsonProperty("end")]
		public DateTimeTimeZone End { get; set; }
	}

	public class DateTimeTimeZone
	{
		[JsonProperty("dateTime")]
		public string DateTime { get; set; }
		[JsonProperty("timeZone")]
		public string TimeZone { get; set; }
	}
}
