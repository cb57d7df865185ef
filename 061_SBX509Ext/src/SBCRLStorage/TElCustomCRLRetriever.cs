using System.ComponentModel;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCRL;

namespace SBCRLStorage
{
	/// <summary>
	/// Fetches the revocation list a certificate's distribution point names, from one kind of
	/// location (HTTP, LDAP, a file). Validators ask the CRL manager for one that supports the
	/// location.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class TElCustomCRLRetriever : TSBComponentBase
	{
		public abstract bool Supports(TSBGeneralName NameType, string Location);

		/// <summary>The list found at Location for Certificate issued by CACertificate, or null.</summary>
		public abstract TElAbstractCRL GetCRL(TElX509Certificate ACertificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location);
	}
}
