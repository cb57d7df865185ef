namespace SBSSLServer
{
	/// <summary>Ready-made server settings (TElSSLServer.Configure), the counterpart of the client's.</summary>
	public enum TSBServerSSLPredefinedConfiguration
	{
		sspcDefault,
		sspcComprehensive,
		sspcHighlySecure,
		sspcOld
	}

	public partial class TElSSLServer
	{
		/// <summary>The template's settings, its certificates among them (servers made per connection from one template).</summary>
		public override void AssignFromTemplate(SBSSLCommon.TElSSLClass Template)
		{
			base.AssignFromTemplate(Template);
			if (Template is TElSSLServer Server)
			{
				FCertStorage = Server.FCertStorage;
				FClientCertStorage = Server.FClientCertStorage;
			}
		}

		/// <summary>
		/// Sets the protocol versions of a predefined configuration: TLS 1.0-1.2 by default and
		/// comprehensive, TLS 1.2 alone highly secure, SSL 3.0 added for old peers.
		/// </summary>
		public void Configure(TSBServerSSLPredefinedConfiguration Configuration)
		{
			switch (Configuration)
			{
				case TSBServerSSLPredefinedConfiguration.sspcHighlySecure: Versions = 16; break;
				case TSBServerSSLPredefinedConfiguration.sspcOld: Versions = 30; break;
				default: Versions = 28; break;
			}
		}
	}
}
