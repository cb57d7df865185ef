// Starts the OAuth2 authorization-server stand-in (TokenEndpoint.cs) on 127.0.0.1:PORT until Enter.
using System;

namespace OAuth2Server
{
	static class Program
	{
		static void Main(string[] Args)
		{
			int Port = Args.Length > 0 ? int.Parse(Args[0]) : 8089;
			using (TokenEndpoint E = new TokenEndpoint(Port))
			{
				Console.WriteLine("OAuth2 stand-in on " + E.BaseURL + " (client " + E.ClientID + "/" + E.ClientSecret + ", user " + E.UserName + "/" + E.Password + "); Enter stops it");
				Console.ReadLine();
			}
		}
	}
}
