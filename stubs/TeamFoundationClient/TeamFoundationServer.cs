// Stand-in for the work-item tracking client library: the server connection.
using System;
using System.Net;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
	/// <summary>
	/// A connection to a work-item server. Here a server is the XML file its URL names (a path or a file: URI),
	/// loaded into memory once per process; see <see cref="ServerData"/>.
	/// </summary>
	public class TeamFoundationServer
	{
		private readonly NetworkCredential _credentials;

		public TeamFoundationServer(string url, NetworkCredential credentials)
		{
			Name = url;
			_credentials = credentials;
		}

		public string Name { get; }

		internal ServerData Data => ServerData.Open(Name);

		/// <summary>Checks the credentials against the server's token, when it has one.</summary>
		public void Authenticate()
		{
			var token = Data.Token;
			if (!string.IsNullOrEmpty(token) && (_credentials == null || _credentials.Password != token))
				throw new UnauthorizedAccessException("TF30063: You are not authorized to access " + Name + ".");
		}
	}

	public static class TeamFoundationServerFactory
	{
		/// <summary>A connection with the current user's credentials, which this stand-in doesn't have.</summary>
		public static TeamFoundationServer GetServer(string url) => new TeamFoundationServer(url, null);
	}
}
