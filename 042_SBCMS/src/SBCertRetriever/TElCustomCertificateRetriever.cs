using System.ComponentModel;
using SBUtils;
using SBX509;
using SBX509Ext;

namespace SBCertRetriever
{
	/// <summary>
	/// Fetches a CA certificate from the location a certificate names (an LDAP or HTTP URL, a
	/// directory name), for one kind of location.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class TElCustomCertificateRetriever : TSBComponentBase
	{
		public abstract bool SupportsLocation(TSBGeneralName NameType, string URI);

		/// <summary>The certificate found at URL for Certificate, or null.</summary>
		public abstract TElX509Certificate RetrieveCertificate(TElX509Certificate Certificate, TSBGeneralName NameType, string URL);
	}
}
